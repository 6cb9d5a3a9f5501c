using UnityEngine;

public class EfectAutoDelete : MonoBehaviour {
	
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
		// Effects are removed as soon as the game is paused through a zero time scale.
		if (Time.timeScale == 0) {
			Destroy(gameObject);
		}
		
	}
}
