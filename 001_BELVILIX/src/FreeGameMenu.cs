using UnityEngine;

public class FreeGameMenu : MonoBehaviour {

	public GameObject guiMenu;
	
	public void Show(){
		guiMenu.gameObject.SetActive(true);
		iTween.MoveTo(gameObject, iTween.Hash(
			"time", 1f,
			"y", 0,
			"easetype", iTween.EaseType.easeOutSine,
			"ignoretimescale", true,
			"oncomplete", "OnShowComplete"
			));
	}
	
	// Use this for initialization
	void Start () {
		// Starts the menu off screen at y 1024; Show slides it to y 0 with time scale ignored,
		// since the game is paused then.
		transform.position = new Vector3(transform.position.x, 1024f, transform.position.z);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
