/*
 * Singleton that tweens the main camera's background between colors from list_Color. Setting
 * CurrentColor starts a 0.25 s linear tween from the current background to that entry, and
 * OnColorUpdate applies each step. SetRndColor, which also runs at Start, chooses the next index.
 */
using UnityEngine;
using System.Collections.Generic;

public class BgColorController : MonoBehaviour {
	
	public static BgColorController instance;

	public List<Color> list_Color;
	int currentColor = -1;
	
	bool isChangeColorAccept = true;
	public bool IsChangeColorAccept{
		
		//установить флаг, определяющий можно ли в данный момент менять цвет
		get{return isChangeColorAccept;}
		set{isChangeColorAccept = value;}
		
	}

	public int CurrentColor{
		get{
			return currentColor;
		}
		set{
			currentColor = value;
			ChangeColor(currentColor);
		}

	}

	void OnColorUpdate(Color c){
		Camera.main.backgroundColor = c;
	}
	
	void ChangeColor(int colorId){
		
		// Out-of-range indices, including the initial -1, fall back to the first color.
		if (colorId < 0 || colorId >= list_Color.Count) {
			colorId = 0;
		}

		// Stopping the running tween first lets the new change start from the color that is on
		// screen now.
		iTween.Stop (gameObject);

		iTween.ValueTo(gameObject,iTween.Hash(
			"time", 0.25f,
			"from", Camera.main.backgroundColor,
			"to", list_Color[colorId],
			"easetype", iTween.EaseType.linear,
			"onupdate","OnColorUpdate"
			)
		);
	}
	
	public void SetRndColor(){
		
		if (Time.timeScale == 0) {
			return;
		}

		if (!isChangeColorAccept) {
			return;
		}
		
		// From any index other than 3 the next color is index 3. From 3, or the unset -1, a random
		// index different from the current one is drawn. Example: 1 goes to 3, then 3 goes to,
		// say, 0.
		int i = 3;
		
		if (CurrentColor != -1) {
			AudioController.instance.PlaySoundEffect(SOUND_TYPE.BACK);
		}
		
		if (CurrentColor == 3 || CurrentColor == -1) {
			do{
				i = Random.Range(0, list_Color.Count);
			}while(i == CurrentColor);
		}

		CurrentColor = i;
	}

	// Use this for initialization
	void Start () {
		SetRndColor();
	}
	
	void Awake(){
		instance = this;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
