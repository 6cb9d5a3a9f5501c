/*
 * Gate menu that asks a simple addition before opening the purchase, rating or other-app link.
 * SetMenuDownload, SetMenuRate or SetMenuOther records which link was tapped, and OnButtonAnswer
 * acts on it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LockMenu_Controller : MonoBehaviour {

	public beffio.OneMinuteGUI.MenuManager script_MenuManager;

	public Text sampleText;

	int number1;
	int number2;

	public enum MENU_TYPE{
		download,
		rate,
		other
	}

	MENU_TYPE tapMenu;

	public void SetSample(){

		if (sampleText == null) {
			return;
		}

		// r is 3 to 9 and number1 is 1 to r-1, so both addends are at least 1 and the answer is r.
		// Example: r 7 and number1 3 give 3+4=.
		int r = Random.Range (3, 10);

		number1 = Random.Range(1, r);
		number2 = r - number1;

		sampleText.text = string.Format("{0}+{1}=", number1, number2);

	}

	public void OnButtonAnswer(int answer){


		if (answer == (number1 + number2)) {
			
			switch(tapMenu){
				case MENU_TYPE.download:
					ConfigMain.BuyApp ();
					break;
				case MENU_TYPE.other:
					ConfigMain.OtherApp ();
					break;
				case MENU_TYPE.rate:
					ConfigMain.RateApp ();
					break;

			}

		}
		// Returns to the previous menu whether or not the answer was right.
		script_MenuManager.GoBack ();
	}

	public void SetMenuDownload(){
		tapMenu = MENU_TYPE.download;
	}

	public void SetMenuRate(){
		tapMenu = MENU_TYPE.rate;
	}

	public void SetMenuOther(){
		tapMenu = MENU_TYPE.other;
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
