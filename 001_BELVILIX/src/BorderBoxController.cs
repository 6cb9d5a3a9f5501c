/*
 * Tints a plane on Start. When Show runs, it nudges the plane 0.075 units toward the world origin
 * for half a second, and then Hide puts it back at the box's centre.
 */
using UnityEngine;

public class BorderBoxController : MonoBehaviour {
	
	public MeshRenderer planeMeshRender;
	public Color32 planeColor;
	
	void Hide(){
		planeMeshRender.transform.localPosition = Vector2.zero;
	}
	
	void Show(){
		
		float maxDist = 0.075f;
		Vector2 dist = Vector2.zero;
		
		// The x sign is tested before y, so a box that is off both axes moves only horizontally,
		// and a box at the origin stays put.
		if (transform.position.x < 0){
			dist = new Vector2(maxDist, 0f);
		}else
		if (transform.position.x > 0){
			dist = new Vector2(-maxDist, 0f);
		}else
		if (transform.position.y > 0){
			dist = new Vector2(0f, -maxDist);
		}else
		if (transform.position.y < 0){
			dist = new Vector2(0f, maxDist);
		} 
		
		planeMeshRender.transform.localPosition = dist;
		
		// Cancelling first restarts the half-second timer on repeated calls.
		CancelInvoke("Hide");
		Invoke("Hide",0.5f);
	}
	
	void OnCollisionEnter2D(Collision2D collision){
	}
	
	// Use this for initialization
	void Start () {
		planeMeshRender.material.color = planeColor;
	}
}
