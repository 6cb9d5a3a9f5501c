/*
 * Places four box colliders just outside the visible camera area as walls at Start, using each
 * transform's scale as its size.
 */
using UnityEngine;

public class BorderController : MonoBehaviour {

	public BoxCollider2D upCollider2D;
	public BoxCollider2D downCollider2D;
	public BoxCollider2D leftCollider2D;
	public BoxCollider2D rightCollider2D;
	
	// Use this for initialization
	void Start () {

		// The top and bottom walls span the camera width and the side walls span its height, each
		// 100 units thick.
		upCollider2D.transform.localScale = new Vector2(UsefulFeatures.CameraSize.x, 100f);
		downCollider2D.transform.localScale = new Vector2(UsefulFeatures.CameraSize.x, 100f);
		leftCollider2D.transform.localScale = new Vector2(100f, UsefulFeatures.CameraSize.y);
		rightCollider2D.transform.localScale = new Vector2(100f, UsefulFeatures.CameraSize.y);

		// Each wall's centre sits half its thickness beyond the screen edge, so its inner face
		// lines up with that edge. Example: CameraSize (10, 20) puts the top wall's centre at y =
		// 10 + 50 = 60 and its lower face at y = 10.
		upCollider2D.transform.position = new Vector3(0f, UsefulFeatures.CameraSize.y/2*1f + upCollider2D.transform.localScale.y/2, 0f);
		downCollider2D.transform.position = new Vector3(0f, -UsefulFeatures.CameraSize.y/2*1f - downCollider2D.transform.localScale.y/2, 0f);
		leftCollider2D.transform.position = new Vector3(-UsefulFeatures.CameraSize.x/2*1f - leftCollider2D.transform.localScale.x/2 , 0f, 0f);
		rightCollider2D.transform.position = new Vector3(UsefulFeatures.CameraSize.x/2*1f + rightCollider2D.transform.localScale.x/2 , 0f, 0f);

	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
