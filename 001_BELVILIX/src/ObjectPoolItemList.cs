/*
 * Stores the owning pool and prefab index that the pool's getNewObject sets on each instance it
 * creates.
 */
using UnityEngine;

public class ObjectPoolItemList : MonoBehaviour {
	ObjectPoolControllerList objectPool;
	int objectPrefabId;

	public int ObjectPrefabId {
		get {
			return objectPrefabId;
		}
		set {
			objectPrefabId = value;
		}
	}

	public ObjectPoolControllerList ObjectPool{
		get{
			return objectPool;
		}
		set{
			objectPool = value;
		}
	}

}
