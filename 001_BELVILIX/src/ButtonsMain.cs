/*
 * Touch button built on touchableItem's touchDown, touchUp and touchUpOutside callbacks. Pressing
 * scales it up to 1.15 and releasing scales it back. OnButtonClick fires on release only after a
 * press on this button. With IsAnimation set, Start also runs an endless pulse: X and Y each tween
 * between 0.95 and 1.0 in opposite phase, and each tween's oncomplete starts the reverse one. A
 * press pauses that pulse, and the release tween resumes it when done.
 */
using UnityEngine;

public class ButtonsMain : touchableItem {

	public delegate void actionButtonsEvent(GameObject self);
	public actionButtonsEvent OnButtonClick; 
	
	public bool IsAnimation;
	
	bool isTouchDown;
	
	//Disable button
	bool isDisable;
	public bool IsDisable{
		get{ return isDisable; }
		set{ isDisable = value; }
	}
	
	//ScaleInOut
	bool isScaleIn;
	/// <summary>
	/// The press and release tweens ignore time scale in every case, so this flag affects only the
	/// pulse.
	/// </summary>
	public bool IsIngnoreTimeScale = true;
	float scaleTo = 1.15f;
	/// <summary>
	/// These hold the last values set by the pulse and are the release target, so the button
	/// returns to the pulse's current size.
	/// </summary>
	float curScaleX = 1.0f;
	float curScaleY = 1.0f;
	float timeScale = 0.15f;
	
	void ScaleIn(){

		isScaleIn = true;

		float chScale = scaleTo - transform.localScale.x;

		// The duration is proportional to the distance left. With scaleTo 1.15 and timeScale 0.15
		// the factor is 1, so starting from scale 1.0 takes 0.15 s and starting from 1.1 takes
		// 0.05 s.
		float t = chScale * timeScale / (scaleTo - 1f);

		iTween.Pause(gameObject);

		iTween.ScaleTo(gameObject, iTween.Hash(
			"ignoretimescale", true,
			"time", t,
			"x", scaleTo,
			"y", scaleTo,
			"easetype", iTween.EaseType.easeOutQuint
			));
	}
	
	void OnScaleOutComplete(){
		iTween.Resume (gameObject);
	}
	
	void ScaleOut(){

		if (!isScaleIn) {
			return;
		}
		
		isScaleIn = false;

		// This uses world scale. Below 1 the time would be negative, so 0.05 s is used instead.
		float chScale = transform.lossyScale.x - 1f;
		
		float t = chScale * timeScale/(scaleTo - 1f);

		if (t < 0) {
			t = 0.05f;
		}

		iTween.ScaleTo(gameObject, iTween.Hash(
			"ignoretimescale", true,
			"time", t,
			"x", curScaleX,
			"y", curScaleY,
			"easetype", iTween.EaseType.easeOutQuint,
			"oncomplete", "OnScaleOutComplete"
			));
	}

	float scaleUp = 1.0f;
	float scaleDown = 0.95f;
	float time = 1.0f;
	
	protected override void touchUp(){

		// Scales back on every release, even one that did not follow a press.
		ScaleOut();
		
		if (!isTouchDown) {
			return;
		}
		
		if (OnButtonClick != null) {
			OnButtonClick(gameObject);
		}
		
		isTouchDown = false;
	}

	protected override void touchDown(){

		// A disabled button neither scales nor records a press, so its release fires nothing.
		if(isDisable) return;
		
		isTouchDown = true;
		
		ScaleIn ();
	}
	
	protected override void touchUpOutside(){
		ScaleOut();
		isTouchDown = false;
	}
	
	public void StartAnimation(){
		ScaleXDown();
		ScaleYUp();
	}
	
	void ScaleXUp(){
		
		iTween.ValueTo(gameObject, iTween.Hash(
			"ignoretimescale", IsIngnoreTimeScale,
			"time", time,
			"from", scaleDown,
			"to", scaleUp,
			"easetype", iTween.EaseType.easeInSine,
			"onupdate", "UpdateScaleX",
			"oncomplete", "ScaleXDown"
			));
		
	}
	
	void ScaleXDown(){
		
		iTween.ValueTo(gameObject, iTween.Hash(
			"ignoretimescale", IsIngnoreTimeScale,
			"time", time,
			"from", scaleUp,
			"to", scaleDown,
			"easetype", iTween.EaseType.easeOutSine,
			"onupdate", "UpdateScaleX",
			"oncomplete", "ScaleXUp"
			));
		
	}
	
	void ScaleYUp(){
		
		iTween.ValueTo(gameObject, iTween.Hash(
			"ignoretimescale", IsIngnoreTimeScale,
			"time", time,
			"from", scaleDown,
			"to", scaleUp,
			"easetype", iTween.EaseType.easeInSine,
			"onupdate", "UpdateScaleY",
			"oncomplete", "ScaleYDown"
			));
		
	}
	
	void ScaleYDown(){
		
		iTween.ValueTo(gameObject, iTween.Hash(
			"ignoretimescale", IsIngnoreTimeScale,
			"time", time,
			"from", scaleUp,
			"to", scaleDown,
			"easetype", iTween.EaseType.easeOutSine,
			"onupdate", "UpdateScaleY",
			"oncomplete", "ScaleYUp"
			));
	}
	
	void UpdateScaleX(float val){
		
		transform.localScale = new Vector3(val, transform.localScale.y, transform.localScale.z);
		
		curScaleX = val;
		
	}
	
	void UpdateScaleY(float val){
		
		transform.localScale = new Vector3(transform.localScale.x, val, transform.localScale.z);
		
		curScaleY = val;
		
	}
	
	void Start(){
		
		if (!IsAnimation) {
			return;
		}
		
		ScaleXDown();
		ScaleYUp();
	}
}
