/*
 * Keeps one pool of reusable instances for each prefab in prefabObjectList, indexed by the
 * prefab's position in that list. getObject hands out a pooled instance when that index has one,
 * or instantiates a new one, and always returns it active. Callers give instances back through
 * addObject, which by default deactivates them and queues them for reuse under the given index.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectPoolControllerList : MonoBehaviour {
	public List<ObjectPoolItemList> prefabObjectList;

	List<ObjectPoolItemList>[] list_ObjectArray;

	public List<ObjectPoolItemList>[] List_ObjectArray{
		get{
			// Built lazily on first access, so its length is fixed to prefabObjectList.Count at
			// that moment.
			if(list_ObjectArray == null){
				list_ObjectArray = new List<ObjectPoolItemList>[prefabObjectList.Count];
				
				for(int i=0;i<prefabObjectList.Count; i++){
					list_ObjectArray[i] = new List<ObjectPoolItemList>();
				}			
			}
			return list_ObjectArray;
		}
	}


	public ObjectPoolItemList getObject()
	{
		// The int overload of Random.Range excludes its maximum, so the index falls in 0..Count-1.
		return getObject(Random.Range(0, prefabObjectList.Count));
	}

	public ObjectPoolItemList getObject(int objectId)
	{
		ObjectPoolItemList newObject = null;

		if (List_ObjectArray[objectId].Count > 0) {
			newObject = getExistObject(objectId);
		} else {
			newObject = getNewObject(objectId);
		}

		if(!newObject.gameObject.activeSelf)
		{
			newObject.gameObject.SetActive(true);
		}
		return newObject;
	}

	protected virtual ObjectPoolItemList getExistObject(int objectId)
	{
		// Taking from the front while addObject appends makes reuse first-in, first-out.
		ObjectPoolItemList newObject = List_ObjectArray[objectId][0];
		List_ObjectArray[objectId].RemoveAt(0);
		return newObject;
	}

	protected virtual ObjectPoolItemList getNewObject(int objectId)
	{
		ObjectPoolItemList newObject = Instantiate(prefabObjectList[objectId]);
		// The back-reference and prefab index let the holder later return this instance to the
		// right list.
		newObject.ObjectPool = this;
		newObject.ObjectPrefabId = objectId;
		return newObject;
	}

	public virtual void addObject(ObjectPoolItemList obj, int objectId, bool isActive)
	{
		// SetActive is called only when the state differs.
		if (obj.gameObject.activeSelf != isActive) 
		{
			obj.gameObject.SetActive (isActive);
		}
		List_ObjectArray [objectId].Add (obj);

	}

	public virtual void addObject(ObjectPoolItemList obj, int objectId)
	{
		addObject (obj, objectId, false);
	}
	
}
