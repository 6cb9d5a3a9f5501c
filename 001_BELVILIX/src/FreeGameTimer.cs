/*
 * In the free build, shows a countdown from ConfigMain.FREE_GAME_COUNT that drops by one each
 * second. One second after it reaches 0, the game pauses and the free game menu appears. Otherwise
 * the timer is hidden.
 */
using UnityEngine;

public class FreeGameTimer : MonoBehaviour {
	
	public GameObject textContainerGO;
	public EasyFontTextMesh textTimer;
	public FreeGameMenu script_FreeGameMenu;

	int timeLeft = -1;
	
	void TimeDecrease(){
		
		// Example: a count of 3 shows 3, 2, 1, 0, then pauses on the next tick.
		if (timeLeft == 0) {
			Time.timeScale = 0;
			script_FreeGameMenu.Show();
			return;
		}
		
		timeLeft--;
		
		textTimer.Text = timeLeft.ToString();
		
		Invoke("TimeDecrease", 1f);
	}

	// Use this for initialization
	void Start () {
	
		if(!ConfigMain.IsGameFree()){
			textContainerGO.SetActive(false);
			return;
		}

		timeLeft = ConfigMain.FREE_GAME_COUNT;

		textTimer.Text = timeLeft.ToString();

		Invoke("TimeDecrease", 1f);

	}
}
