/*
 * Keeps a list of GameObjects, tests mouse or touch input against them each frame, reports presses
 * and releases through delegate callbacks, and drags the objects marked as movable. Each
 * WatchTouchableObjects entry holds one object, the component its touch type tests against, and
 * the state a press records for a later drag. Update first moves the drags held by each pointer.
 * On a press or release it then runs the hit test, which rebuilds the touched and untouched lists,
 * can narrow the hits to one object, and starts or ends drags. Those lists therefore reflect the
 * latest press or release whenever a callback runs.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Holds one watched object, the single component its touch type resolved at construction, and the
/// state that a press writes and a drag reads and updates.
/// </summary>
public class WatchTouchableObjects
{
    GameObject selfObj;
    BoxCollider2D selfBoxCollider2D;
    BoxCollider selfBoxCollider;
    SkinnedMeshRenderer selfSkinnedMeshRenderer;
    MeshRenderer selfMeshRenderer;
    touchType selfTouchType;
    MonoBehaviour selfComponent;
    objectSizeGetter selfObjectSizeGetter;

    /// <summary>
    /// This is the screen-space point of the latest hit, stored on every phase.
    /// </summary>
    Vector3 pointTouchDown;                         //Vector3 position
    Vector3 pointTouchUp;                           //Vector3 position
    /// <summary>
    /// This is the object's world position when the last press on it began.
    /// </summary>
    Vector3 pointStartPosition;                     //Vector3 position
    /// <summary>
    /// This is the world-space pointer point from the previous drag step; OnMove measures each step
    /// from it.
    /// </summary>
    Vector3 pointPrevPosition;                      //Vector3 position
    /// <summary>
    /// This is the finger that pressed the object; the mouse path always uses 0.
    /// </summary>
    int touchFingerId;
    /// <summary>
    /// When true, a press on the object starts a drag.
    /// </summary>
    bool isMoving = false;

    public WatchTouchableObjects(GameObject obj, touchType _touchType, MonoBehaviour _component, bool _isMove)
    {
        selfObj = obj;
        selfTouchType = _touchType;
        selfComponent = _component;
        isMoving = _isMove;

        // Only the component for the chosen type is looked up and the rest stay null;
        // touchTestBy_non looks up nothing.
        switch (selfTouchType)
        {
            case touchType.touchTestBy_collider:
                selfBoxCollider = obj.GetComponent<BoxCollider>();
                // A 3D BoxCollider takes priority, and the 2D one is fetched only when there is no
                // 3D one, so at most one of the two is set.
                if (selfBoxCollider == null)
                    selfBoxCollider2D = obj.GetComponent<BoxCollider2D>();
                break;
            case touchType.touchTestBy_mesh:
                selfMeshRenderer = obj.GetComponent<MeshRenderer>();

                break;
            case touchType.touchTestBy_skinnedmesh:
                selfSkinnedMeshRenderer = obj.GetComponent<SkinnedMeshRenderer>();
                break;
            case touchType.touchTestBy_objectSizeGetter:
                selfObjectSizeGetter = obj.GetComponent<objectSizeGetter>();
                break;
        }
    }
    public Vector3 PointTouchUp
    {
        get
        {
            // Built from the object's current x and y plus the z saved at press time, not from a
            // stored release point.
            return new Vector3(selfObj.transform.position.x, selfObj.transform.position.y, PointStartPosition.z);
        }
    }
    public Vector3 PointPrevPosition
    {
        get
        {
            return pointPrevPosition;
        }
        set
        {
            pointPrevPosition = value;
        }
    }
    public int TouchFingerId
    {
        get
        {
            return touchFingerId;
        }
        set
        {
            touchFingerId = value;
        }


    }
    public Vector3 PointStartPosition
    {
        get
        {
            return pointStartPosition;
        }
        set
        {
            pointStartPosition = value;
        }
    }
    public bool IsMoving
    {
        get
        {
            return isMoving;
        }
        set
        {
            isMoving = value;
        }
    }
    public Vector3 PointTouchDown
    {
        get
        {
            return pointTouchDown;
        }
        set
        {
            pointTouchDown = value;
        }
    }
    public MonoBehaviour SelfComponent
    {
        get
        {
            return selfComponent;
        }
    }
    public touchType SelfTouchType
    {
        get
        {
            return selfTouchType;
        }
    }
    public GameObject SelfObj
    {
        get
        {
            return selfObj;
        }
    }
    public BoxCollider2D SelfBoxCollider2D
    {
        get
        {
            return selfBoxCollider2D;
        }
    }
    public BoxCollider SelfBoxCollider
    {
        get
        {
            return selfBoxCollider;
        }
    }
    public MeshRenderer SelfMeshRenderer
    {
        get
        {
            return selfMeshRenderer;
        }
    }
    public SkinnedMeshRenderer SelfSkinnedMeshRenderer
    {
        get
        {
            return selfSkinnedMeshRenderer;
        }
    }

    public objectSizeGetter SelfObjectSizeGetter
    {
        get
        {
            return selfObjectSizeGetter;
        }
    }
}

public class TouchableObjectController : MonoBehaviour
{
    /// <summary>
    /// Chooses what a hit test keeps when several objects lie under the pointer: every hit, only
    /// the one with the smallest z, or only the one whose center is nearest the pointer in x and y.
    /// </summary>
    public enum TOUCH_OBJECT_RETURN
    {
        all,
        z_order_front,
        distance_min
    }
    public delegate void actionOnTouchAction();
    public actionOnTouchAction OnTouchDown;
    public actionOnTouchAction OnTouchUp;
    public actionOnTouchAction OnTouchUpOutside;
    public actionOnTouchAction OnMoveObject;
    public delegate Vector3 actionOnMoveObjectPosition(Vector3 newPos);
    /// <summary>
    /// An optional hook that receives the proposed drag position; whatever it returns is applied,
    /// so it can clamp or snap the move.
    /// </summary>
    public actionOnMoveObjectPosition OnMoveObjectToPosition;
    public touchType useTouchBy;
    public TOUCH_OBJECT_RETURN touchObjectReturn;
    /// <summary>
    /// When false, only the first entry of Input.touches is processed each frame.
    /// </summary>
    public bool isUseMultyTouch = false;

    //view
    public float defZorder = -10;

    /// <summary>
    /// While true, Update returns at once, so no drags move and no callbacks fire.
    /// </summary>
    bool isWait = false;


    /// <summary>
    /// The list of watched objects, with at most one entry per GameObject when filled through
    /// AddWatchObject.
    /// </summary>
    List<WatchTouchableObjects> list_objects = new List<WatchTouchableObjects>();
    /// <summary>
    /// Holds the hits from the latest hit test and is replaced each time; it is narrowed to one
    /// entry unless touchObjectReturn is all.
    /// </summary>
    List<WatchTouchableObjects> list_touched_objects = new List<WatchTouchableObjects>();
    /// <summary>
    /// Holds the drags ended during the latest hit test, plus any ended by a cancelled touch since
    /// then.
    /// </summary>
    List<WatchTouchableObjects> list_untouched_objects = new List<WatchTouchableObjects>();
    /// <summary>
    /// Holds the active drags; each one follows the finger stored in its TouchFingerId.
    /// </summary>
    List<WatchTouchableObjects> list_moving_objects = new List<WatchTouchableObjects>();

    public bool IsWait
    {
        get
        {
            return isWait;
        }
        set
        {
            isWait = value;
        }
    }

    /// <summary>
    /// The setter replaces the whole list and skips the duplicate check that AddWatchObject does.
    /// </summary>
    public List<WatchTouchableObjects> List_objects
    {
        get
        {
            return list_objects;
        }
        set
        {
            list_objects = value;
        }
    }

    /// <summary>
    /// The overloads fill in whatever is left out: no component, the controller's useTouchBy as the
    /// touch type, and no dragging.
    /// </summary>
    public void AddWatchObject(GameObject obj, touchType touchType)
    {
        AddWatchObject(obj, null, touchType, false);
    }

    public void AddWatchObject(GameObject obj)
    {
        AddWatchObject(obj, null, useTouchBy, false);
    }

    public void AddWatchObject(GameObject obj, bool isMoving)
    {
        AddWatchObject(obj, null, useTouchBy, isMoving);
    }

    public void AddWatchObject(GameObject obj, MonoBehaviour component)
    {
        AddWatchObject(obj, component, useTouchBy, false);
    }
    public void AddWatchObject(GameObject obj, MonoBehaviour component, bool isMoving)
    {
        AddWatchObject(obj, component, useTouchBy, isMoving);
    }

    public void AddWatchObject(GameObject obj, MonoBehaviour component, touchType touchType)
    {
        AddWatchObject(obj, component, touchType, false);
    }

    public void AddWatchObject(GameObject obj, MonoBehaviour component, touchType touchType, bool isMove)
    {

        AddWatchObject(new WatchTouchableObjects(obj, touchType, component, isMove));
    }


    /// <summary>
    /// Ignores an object whose GameObject is already listed, so the first registration's settings
    /// stay in force.
    /// </summary>
    public void AddWatchObject(WatchTouchableObjects touchObj)
    {
        foreach (WatchTouchableObjects obj in list_objects)
        {
            if (obj.SelfObj == touchObj.SelfObj)
                return;
        }
        list_objects.Add(touchObj);
    }


    /// <summary>
    /// Empties only the watched list; entries already dragging stay in list_moving_objects and keep
    /// following their finger.
    /// </summary>
    public void RemoveAllWatchObject()
    {
        for (int i = list_objects.Count - 1; i >= 0; i--)
        {
            list_objects.RemoveAt(i);
        }
    }

    /// <summary>
    /// Removes the first entry for the GameObject and returns at once, so the foreach never
    /// continues over the list it just changed; does nothing if the object is absent.
    /// </summary>
    public void RemoveWatchObject(GameObject obj)
    {
        foreach (WatchTouchableObjects item in list_objects)
        {
            if (item.SelfObj == obj)
            {
                list_objects.Remove(item);
                return;
            }
        }
    }

    public List<WatchTouchableObjects> List_touched_objects
    {
        get
        {
            return list_touched_objects;
        }
    }

    public List<WatchTouchableObjects> List_moving_objects
    {
        get
        {
            return list_moving_objects;
        }
    }

    public List<WatchTouchableObjects> List_untouched_objects
    {
        get
        {
            return list_untouched_objects;
        }
    }

    /// <summary>
    /// Tests x and y only, because the point's z is replaced by the bounds center z. For example,
    /// bounds centered at (0,0,5) with size 2 contain (0.5,-0.5,-10).
    /// </summary>
    public static bool MeshContains(Bounds bounds, Vector3 v3Point)
    {
        return bounds.Contains(new Vector3(v3Point.x, v3Point.y, bounds.center.z));
    }

    /// <summary>
    /// Gives the reference point for distance_min: the BoxCollider center, the BoxCollider2D
    /// offset, a renderer's bounds center or ObjectRect's center, each cut to x and y. It returns
    /// zero for touchTestBy_non or when the component is missing.
    /// </summary>
    Vector2 GetCenterObject(WatchTouchableObjects obj)
    {
        if (obj.SelfTouchType == touchType.touchTestBy_non)
            return Vector2.zero;
        else if (obj.SelfTouchType == touchType.touchTestBy_collider)
        {
            BoxCollider boxCol3D = obj.SelfBoxCollider;
            if (boxCol3D != null)
                return boxCol3D.center;
            else
            {
                BoxCollider2D boxCol2D = obj.SelfBoxCollider2D;
                if (boxCol2D != null)
                    return boxCol2D.offset;
            }
        }
        else if (obj.SelfTouchType == touchType.touchTestBy_mesh)
        {
            MeshRenderer mesh = obj.SelfMeshRenderer;
            if (mesh != null)
                return mesh.bounds.center;
        }
        else if (obj.SelfTouchType == touchType.touchTestBy_skinnedmesh)
        {
            SkinnedMeshRenderer mesh = obj.SelfSkinnedMeshRenderer;
            if (mesh != null)
                return mesh.bounds.center;
        }
        else if (obj.SelfTouchType == touchType.touchTestBy_objectSizeGetter)
        {
            objectSizeGetter objectSize = obj.SelfObjectSizeGetter;
            if (objectSize != null)
                return objectSize.ObjectRect.center;
        }
        return Vector2.zero;

    }

    /// <summary>
    /// Ends every drag held by fingerId and moves it to list_untouched_objects; it walks backwards
    /// so RemoveAt never skips the next entry.
    /// </summary>
    void RemoveMovingObjectFromList(int fingerId)
    {
        for (int i = list_moving_objects.Count - 1; i >= 0; i--)
        {
            if (list_moving_objects[i].TouchFingerId == fingerId)
            {
                list_untouched_objects.Add(list_moving_objects[i]);
                list_moving_objects.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// An object that is already dragging only takes the new finger id and keeps its z. A new drag
    /// is appended and set to defZorder minus 0.01 times the drag count, so the latest drag gets
    /// the smallest z.
    /// </summary>
    public void AddMovingObjectToList(WatchTouchableObjects obj)
    {
        for (int i = 0; i < list_moving_objects.Count; i++)
        {
            if (list_moving_objects[i].SelfObj == obj.SelfObj)
            {
                list_moving_objects[i].TouchFingerId = obj.TouchFingerId;
                return;
            }
        }
        list_moving_objects.Add(obj);
        obj.SelfObj.transform.position = new Vector3(obj.SelfObj.transform.position.x, obj.SelfObj.transform.position.y, defZorder - (0.01f * list_moving_objects.Count));
    }

    /// <summary>
    /// Tests one object against a screen point, using the object's touch type.
    /// </summary>
    bool isTouched(Vector3 v3Point, WatchTouchableObjects obj)
    {
        if (obj.SelfTouchType == touchType.touchTestBy_non)
        {
            return false;
        }
        else
        if (obj.SelfTouchType == touchType.touchTestBy_collider)
        {
            // Only the first thing the main camera's ray hits counts, so another collider in front
            // blocks the object.
            Ray ray = Camera.main.ScreenPointToRay(v3Point);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit))
            {
                if (hit.transform != obj.SelfObj.transform)
                    return false;
                return true;

            }
        }
        else if (obj.SelfTouchType == touchType.touchTestBy_mesh)
        {
            MeshRenderer mesh = obj.SelfMeshRenderer;
            if (mesh == null)
                return false;
            // The screen point is converted to world space; only its x and y matter to
            // MeshContains.
            v3Point = Camera.main.ScreenToWorldPoint(v3Point);
            return MeshContains(mesh.bounds, v3Point);
        }
        else if (obj.SelfTouchType == touchType.touchTestBy_skinnedmesh)
        {
            SkinnedMeshRenderer mesh = obj.SelfSkinnedMeshRenderer;
            if (mesh == null)
                return false;
            v3Point = Camera.main.ScreenToWorldPoint(v3Point);
            return MeshContains(mesh.bounds, v3Point);
        }
        else if (obj.SelfTouchType == touchType.touchTestBy_objectSizeGetter)
        {
            objectSizeGetter objectSize = obj.SelfObjectSizeGetter;
            if (objectSize == null)
                return false;
            v3Point = Camera.main.ScreenToWorldPoint(v3Point);
            // The cast to Vector2 drops z, so only x and y are tested against ObjectRect.
            return objectSize.ObjectRect.Contains((Vector2)v3Point);
        }
        return false;
    }

    /// <summary>
    /// Runs the hit test for one pointer event and returns true when at least one watched object is
    /// under the point, leaving the hits in list_touched_objects. A press also records each hit's
    /// start state and starts drags for movable hits, while a release only ends this finger's
    /// drags.
    /// </summary>
    bool isTouched(Vector3 v3Point, int fingerId, TouchPhase touchPhase)
    {
        // Both lists are replaced rather than cleared, so a list a caller fetched earlier keeps
        // the previous results.
        list_touched_objects = new List<WatchTouchableObjects>();
        list_untouched_objects = new List<WatchTouchableObjects>();
		// Drags held by this finger end before the hit test, so a release anywhere stops them,
		// even with no watched objects left.
		if (touchPhase == TouchPhase.Ended)
		RemoveMovingObjectFromList (fingerId);

        // An empty watched list yields false, after this finger's drags have already been released
        // above.
        if (list_objects.Count == 0)
            return false;

        foreach (var item in list_objects)
        {
            if (isTouched(v3Point, item) == true)
            {
                item.PointTouchDown = v3Point;
                if (touchPhase == TouchPhase.Began)
                {
                    item.PointStartPosition = item.SelfObj.transform.position;
                    // Only a press sets these, so a release by another finger leaves a drag alone.
                    // Stored in world space as the reference point for the first drag step in OnMove.
                    item.PointPrevPosition = Camera.main.ScreenToWorldPoint(v3Point);
                    item.TouchFingerId = fingerId;
                }
                list_touched_objects.Add(item);
                
            }
        }

        if (list_touched_objects.Count == 0)
            return false;

        // Narrowing keeps a single object. z_order_front keeps the smallest z, and the strict <
        // lets ties keep the earlier entry; hits at z -1 and -3 keep the -3 one. distance_min
        // keeps the object whose GetCenterObject point is closest in x and y to the world touch
        // point.
        if (touchObjectReturn != TOUCH_OBJECT_RETURN.all)
        {
            float distMin = float.MaxValue;
            float zOrder = float.MaxValue;
            WatchTouchableObjects returnItem = null;
            foreach (var item in list_touched_objects)
            {
                if (touchObjectReturn == TOUCH_OBJECT_RETURN.z_order_front)
                {
                    if (item.SelfObj.transform.position.z < zOrder)
                    {
                        returnItem = item;
                        zOrder = item.SelfObj.transform.position.z;
                    }
                }
                else if (touchObjectReturn == TOUCH_OBJECT_RETURN.distance_min)
                {

                    float distbetween = Vector2.Distance(Camera.main.ScreenToWorldPoint(v3Point), GetCenterObject(item));

                    if (distbetween < distMin)
                    {
                        returnItem = item;
                        distMin = distbetween;
                    }
                }
            }
            list_touched_objects = new List<WatchTouchableObjects>();
            list_touched_objects.Add(returnItem);
        }
        // A release stops here, so it never starts a drag.
        if (touchPhase == TouchPhase.Ended)
            return true;
        // Hits marked IsMoving become drags; one that is already dragging just takes this finger.
        for (int i = list_touched_objects.Count - 1; i >= 0; i--)
        {
            if (list_touched_objects[i].IsMoving == true)
            {
                AddMovingObjectToList(list_touched_objects[i]);
            }
        }

        return true;
    }

    /// <summary>
    /// Runs before the hit test in Update, so an object grabbed this frame starts moving on the
    /// next frame.
    /// </summary>
    void MoveObjects(Vector2 inputPosition, int fingerId)
    {
        foreach (var obj in list_moving_objects)
        {
            if (obj.TouchFingerId == fingerId)
                OnMove(inputPosition, obj);
        }
    }

    /// <summary>
    /// Moves an object by the pointer's world-space change since the last step. With a previous
    /// point of (1,1) and the pointer now at (1.5,0.8), the offset is (-0.5,0.2), so an object at
    /// (3,3) goes to (3.5,2.8) with its z kept.
    /// </summary>
    void OnMove(Vector2 inputPosition, WatchTouchableObjects obj)
    {

        // A destroyed GameObject compares equal to null in Unity, so its entry is skipped.
        if (obj.SelfObj == null)
            return;
        // The screen z passed to ScreenToWorldPoint is this controller's own z position.
        Vector3 v3pos = Camera.main.ScreenToWorldPoint(new Vector3(inputPosition.x, inputPosition.y, gameObject.GetComponent<Transform>().position.z));

        //передвижение объекта
        Vector2 touchOffset = new Vector2(obj.PointPrevPosition.x - v3pos.x, obj.PointPrevPosition.y - v3pos.y);
        // If the pointer has not moved, nothing moves and OnMoveObject is not called.
        if (touchOffset.x == 0 && touchOffset.y == 0)
            return;

        Vector3 newPosition = new Vector3(obj.SelfObj.transform.position.x - touchOffset.x, obj.SelfObj.transform.position.y - touchOffset.y, obj.SelfObj.transform.position.z);

        if (OnMoveObjectToPosition != null)
            newPosition = OnMoveObjectToPosition(newPosition);
        obj.SelfObj.transform.position = newPosition;
        // The stored point is the pointer's, not the object's, so the next step is measured from
        // the pointer even if the hook changed the position.
        obj.PointPrevPosition = v3pos;

        if (OnMoveObject != null)
            OnMoveObject();
    }


    /// <summary>
    /// The mouse acts as finger 0. On release the hit test runs with Ended even off any object,
    /// which ends that finger's drags before OnTouchUp or OnTouchUpOutside is chosen.
    /// </summary>
    void Update()
    {
        if (isWait)
            return;

        if (SystemInfo.deviceType == DeviceType.Desktop)
        {
            MoveObjects(Input.mousePosition, 0);
            if (Input.GetMouseButtonDown(0) && isTouched(Input.mousePosition, 0, TouchPhase.Began))      //если нажатие мыши на объект
            {
                if (OnTouchDown != null)
                    OnTouchDown();
            }
            if (Input.GetMouseButtonUp(0) && isTouched(Input.mousePosition, 0, TouchPhase.Ended))
            {
                if (OnTouchUp != null)
                    OnTouchUp();
            }
            else if (Input.GetMouseButtonUp(0))
            {
                if (OnTouchUpOutside != null)
                    OnTouchUpOutside();
            }
        }
        else
        {
            // Each touch first moves its own drags; after that, a Began touch may start new drags
            // and an Ended one ends them.
            foreach (Touch touch in Input.touches)
            {
                MoveObjects(touch.position, touch.fingerId);
                if (touch.phase == TouchPhase.Began && isTouched(touch.position, touch.fingerId, touch.phase))      //если нажатие мыши на объект
                {
                    if (OnTouchDown != null)
                        OnTouchDown();
                }
                if (touch.phase == TouchPhase.Ended && isTouched(touch.position, touch.fingerId, touch.phase))
                {
                    if (OnTouchUp != null)
                        OnTouchUp();
                }
                else if (touch.phase == TouchPhase.Ended)
                {
                    if (OnTouchUpOutside != null)
                        OnTouchUpOutside();
                }
                else if (touch.phase == TouchPhase.Canceled)
                    RemoveMovingObjectFromList(touch.fingerId);
                if (!isUseMultyTouch)
                    break;
            }
        }
    }

}
