/*
 * Tests its own GameObject against mouse or touch input each frame and reports presses and
 * releases, both on the object and outside it. Each event calls the matching public delegate with
 * this GameObject when one is set, and otherwise calls the matching virtual hook, so subclasses
 * override the hooks while other code assigns the delegates. It also keeps the screen positions of
 * the last press on the object and of the last release.
 */
using UnityEngine;

public class touchableItem : MonoBehaviour {


    public actionTouches OnTouchUp;
    public actionTouches OnTouchUpOutside;
    public actionTouches OnTouchDown;
    public actionTouches OnTouchDownOutside;
    public touchType useTouchBy;
    /// <summary>
    /// This is the screen position of the last press that hit the object.
    /// </summary>
    Vector3 touchPosition;
    /// <summary>
    /// This is the screen position of the last release, whether inside or outside.
    /// </summary>
    Vector3 unTouchPosition;

    public Vector3 UnTouchPosition
    {
        get
        {
            return unTouchPosition;
        }
    }

    public Vector3 TouchPosition
    {
        get
        {
            return touchPosition;
        }
    }



    protected virtual void Awake()
    {

    }

    /// <summary>
    /// On touch devices the loop breaks after its first pass, so only the first touch is read. A
    /// press and a release in the same frame both fire.
    /// </summary>
    protected virtual void Update()
    {

        if (SystemInfo.deviceType == DeviceType.Desktop)
        {
            if (Input.GetMouseButtonDown(0) && isTouched(Input.mousePosition))
            {
                touchPosition = Input.mousePosition;
                if (OnTouchDown == null)
                    touchDown();
                else
                    OnTouchDown(gameObject);
            }
            else if (Input.GetMouseButtonDown(0))
            {
                // A press that misses leaves touchPosition unchanged.
                if (OnTouchDownOutside == null)
                    touchDownOutside();
                else
                    OnTouchDownOutside(gameObject);

            }

            if (Input.GetMouseButtonUp(0) && isTouched(Input.mousePosition))
            {
                unTouchPosition = Input.mousePosition;
                if (OnTouchUp == null)
                    touchUp();
                else
                    OnTouchUp(gameObject);
            }
            else if (Input.GetMouseButtonUp(0))
            {
                unTouchPosition = Input.mousePosition;
                if (OnTouchUpOutside == null)
                    touchUpOutside();
                else
                    OnTouchUpOutside(gameObject);
            }
        }
        else
        {

            foreach (Touch touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Began && isTouched(touch.position))
                {
                    touchPosition = touch.position;
                    if (OnTouchDown == null)
                        touchDown();
                    else
                        OnTouchDown(gameObject);
                }
                else if (touch.phase == TouchPhase.Began)
                {
                    if (OnTouchDownOutside == null)
                        touchDownOutside();
                    else
                        OnTouchDownOutside(gameObject);
                }
                if (touch.phase == TouchPhase.Ended && isTouched(touch.position))
                {
                    unTouchPosition = touch.position;
                    if (OnTouchUp == null)
                        touchUp();
                    else
                        OnTouchUp(gameObject);
                }
                else if (touch.phase == TouchPhase.Ended)
                {
                    unTouchPosition = touch.position;
                    if (OnTouchUpOutside == null)
                        touchUpOutside();
                    else
                        OnTouchUpOutside(gameObject);
                }


                break;
            }
        }
    }

    /// <summary>
    /// Builds an x and y world rect from the transform position plus the collider center, using
    /// size as stored without the transform's scale or rotation. Position (2,1), center (0,0.5) and
    /// size (4,2) give Rect(0,0.5,4,2); a null collider gives an empty rect at the origin.
    /// </summary>
    public static Rect CalculateBoxColliderRect(BoxCollider bc)
    {
        if (bc == null)
            return new Rect(0, 0, 0, 0);
        return new Rect(bc.gameObject.transform.position.x + bc.center.x - bc.size.x / 2, bc.gameObject.transform.position.y + bc.center.y - bc.size.y / 2, bc.size.x, bc.size.y);
    }

    public static bool MeshContains(Bounds bounds, Vector3 v3Point)
    {
        return bounds.Contains(new Vector3(v3Point.x, v3Point.y, bounds.center.z));
    }

    /// <summary>
    /// Tests a screen point according to useTouchBy; touchTestBy_objectSizeGetter and any type not
    /// handled here return false.
    /// </summary>
    bool isTouched(Vector3 v3Point)
    {
        if (useTouchBy == touchType.touchTestBy_non)
            return false;
        if (useTouchBy == touchType.touchTestBy_collider)
        {
            // When time is stopped and the object has a 2D collider, a bounds containment test on
            // x and y replaces the physics query.
            if (Time.timeScale == 0 && GetComponent<Collider2D>() != null)
            {
                v3Point = Camera.main.ScreenToWorldPoint(v3Point);
                Bounds bounds = GetComponent<Collider2D>().bounds;
                // checks if mouse position corresponds to object  
                return bounds.Contains(new Vector3(v3Point.x, v3Point.y, transform.position.z));
            }
            else if (GetComponent<Collider2D>())
            {
                Vector3 wp = Camera.main.ScreenToWorldPoint(v3Point);
                // A 2D raycast with zero direction reports a collider at the point itself; only
                // the first one counts, so a collider on top blocks this object.
                RaycastHit2D hit = Physics2D.Raycast(wp, Vector2.zero);
                if (hit.collider != null && hit.transform == transform)
                {
                    return true;
                }
            }
            else if (GetComponent<Collider>())
            {

                // In the 3D case, the result is true only if this object is the first thing the
                // camera ray hits.
                Ray ray = Camera.main.ScreenPointToRay(v3Point);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit))
                {
                    if (hit.transform != transform)
                        return false;
                    return true;

                }
            }
        }
        else if (useTouchBy == touchType.touchTestBy_mesh)
        {
            // Uses the first MeshRenderer found on this object or its children.
            MeshRenderer mesh = gameObject.GetComponentInChildren<MeshRenderer>();
            if (mesh == null)
                return false;
            v3Point = Camera.main.ScreenToWorldPoint(v3Point);
            return MeshContains(mesh.bounds, v3Point);
        }
        else if (useTouchBy == touchType.touchTestBy_skinnedmesh)
        {
            SkinnedMeshRenderer mesh = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
            if (mesh == null)
                return false;
            v3Point = Camera.main.ScreenToWorldPoint(v3Point);
            return MeshContains(mesh.bounds, v3Point);
        }
        return false;


    }



    /// <summary>
    /// The delegate type for the public events; it receives this item's GameObject.
    /// </summary>
    public delegate void actionTouches(GameObject self);

    void OnDrawGizmos()
    {
    }

    /// <summary>
    /// The default hooks do nothing, and each one runs only when its delegate is null.
    /// </summary>
    protected virtual void touchUp()
    {

    }
    protected virtual void touchDown()
    {

    }
    protected virtual void touchUpOutside()
    {

    }

    protected virtual void touchDownOutside()
    {

    }


}
