/*
 * UI Button that accepts pointer input only when its canvas is the last entry in MenuManager's
 * navigation history, so buttons on canvases lower in the stack ignore touches. Pointer down and
 * up set animator bools for the pressed look. Enter and exit re-apply those bools while a press is
 * held. Clicks reach Button only through the same gate.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using beffio.OneMinuteGUI;

public class ButtonUpdateMy : Button, IPointerDownHandler, IPointerUpHandler,IPointerExitHandler,IPointerEnterHandler {

	private bool _pressed;
	
	/// <summary>
	/// Walks up the hierarchy recursively and returns the nearest object with a Canvas, or null
	/// once the root is passed.
	/// </summary>
	GameObject GetParentCanvas(GameObject parent)
	{
		var t = parent.GetComponent<Canvas>();
		if (t == null) {
			if (parent.transform.parent == null)
				return null;
			return GetParentCanvas(parent.transform.parent.gameObject);
		}else
		{
			return t.gameObject;	
		}
	}

	bool CheckClick(){

		var count = MenuManager.instance.NavigationHistory.Count;

		// An empty history blocks every input.
		if(count <= 0) return false;

		// The search starts at the parent, so the button needs a parent transform.
		var canvasGO = GetParentCanvas(gameObject.transform.parent.gameObject);
		if(canvasGO == null) return false;


		if(MenuManager.instance.NavigationHistory [count - 1] == canvasGO) 
			return true;

		return false;

	}

	void AnimDown()
	{
		animator.SetBool ("isDown",false);
		animator.SetBool ("isUp",true);
	}

	void AnimUp()
	{
		animator.SetBool ("isDown",true);
		animator.SetBool ("isUp",false);

	}

	public void OnPointerDown(PointerEventData eventData){

		if (!CheckClick()) {
			return;
		}

		_pressed = true;
		AnimDown ();
	}

	public void OnPointerUp(PointerEventData eventData){

		if (!CheckClick()) {
			return;
		}

		_pressed = false;
		AnimUp ();
	}


	public void OnPointerEnter(PointerEventData eventData){

		if (!CheckClick()) {
			return;
		}

		// This applies only while pressed, so dragging off and back on switches the look without a
		// new press.
		if (_pressed) {
			AnimDown ();
		}

	}

	public void OnPointerExit(PointerEventData eventData){

		if (!CheckClick()) {
			return;
		}

		if (_pressed) {
			AnimUp ();
		}

	}

	public override void OnPointerClick(PointerEventData eventData) {

		if (!CheckClick()) {
			return;
		}

		base.OnPointerClick (eventData);
	}


	public void SetButtonActive(bool flag){

		// Buttons whose normal trigger is anything else are left alone.
		if (animationTriggers.normalTrigger != "ButtonStartAnim") {
			return;
		}

		if (flag) {
			animator.Play (animationTriggers.normalTrigger);
		} else {
			animator.Play ("Normal");
		}

	}

	void SetAinm()
	{
		


	}
		

	void Start() {

		animator.Play (animationTriggers.normalTrigger);

		animator.SetBool ("isButtonAnim",animationTriggers.normalTrigger != "ButtonStartAnim");
		animator.SetBool ("isButtonNormal",animationTriggers.normalTrigger != "Normal");

	}

	void Update(){

	}

}
