/*
 * Animates the eyes. The pupils follow the mouse or first touch while held and glide back to
 * centre on release. A timer plays a blink clip every 2 to 5 seconds, and Start picks a random
 * pupil sprite and eye style. The blink clip depends on FaceType, which FaceController sets.
 */
using UnityEngine;
using SmoothMoves;
using System;

public class Face_Eyes : MonoBehaviour {
	
	public BoneAnimation selfAnim;

	bool isButtonDown;
	
	bool isFamale;

	FaceController.FACE_TYPE faceType;

	public FaceController.FACE_TYPE FaceType{
		get{
			return faceType;
		}set{
			faceType = value;
		}
	}
	
	string GetEyeClipAnimStr(){
		
		switch (faceType) {

			case FaceController.FACE_TYPE.mini:
				return "OneEye_Clip";
			
			default:
				return "Eye_Clip";
			
		}
		
	}
	
	void PupilMove(Vector3 pos, TouchPhase tType){

		// Both branches set 16. This is both the pupil's offset from its rest point and the radius
		// around each pupil in which the pointer is ignored.
		float DIST = 22;
		
		if (isFamale) {
			DIST = 16f;
		}else{
			DIST = 16f;
		}

		AnimationBone boneL = SmoothMoviesController.GetBone (selfAnim, "PupilL");
		AnimationBone boneR = SmoothMoviesController.GetBone (selfAnim, "PupilR");


		// On release the rotations reset at once and the pupils tween back to local origin at
		// speed 150.
		if (tType == TouchPhase.Ended) {
			
			boneL.boneTransform.eulerAngles = Vector3.zero;
			boneR.boneTransform.eulerAngles = Vector3.zero;

			iTween.MoveTo (boneL.gameObject, iTween.Hash(
				"speed", 150,
				"x", 0,
				"y", 0,
				"islocal", true,
				"easetype", iTween.EaseType.linear
			));
			
			iTween.MoveTo (boneR.gameObject, iTween.Hash(
				"speed", 150,
				"x",0,
				"y",0,
				"islocal", true,
				"easetype", iTween.EaseType.linear
			));

			return;
		}

		// Stopping any return tween keeps it from pulling against the new position.
		iTween.Stop (boneL.gameObject);
		iTween.Stop (boneR.gameObject);

			
		float distL = Vector2.Distance (pos, boneL.boneTransform.position);
		float distR = Vector2.Distance (pos, boneR.boneTransform.position);

		// If the pointer is within 16 units of either pupil, both pupils stay as they are.
		if (distL < DIST || distR < DIST) {
			return;
		}

		//	find angle
		float angleL = Mathf.Atan2(pos.y - boneL.boneTransform.position.y, pos.x - boneL.boneTransform.position.x) 
			- (transform.eulerAngles.z*Mathf.Deg2Rad);
		
		// As for the left pupil, the face's own Z rotation is subtracted to get the angle in the
		// face's local frame.
		float angleR = Mathf.Atan2(pos.y - boneR.boneTransform.position.y, pos.x - boneR.boneTransform.position.x) 
			- (transform.eulerAngles.z*Mathf.Deg2Rad);
			

		// The sign of the face's scale mirrors the offset for a flipped face. Example: a pointer
		// straight to the right of an unrotated, unflipped face gives angle 0, so the pupil moves
		// to local (16, 0) and turns to -130 degrees.
		boneL.boneTransform.localPosition = new Vector3 (
			DIST * Mathf.Cos (angleL) * Mathf.Sign (transform.localScale.x),
			DIST * Mathf.Sin (angleL) * Mathf.Sign (transform.localScale.y),
			boneL.boneTransform.localPosition.z
		);

		boneR.boneTransform.localPosition = new Vector3 (
			DIST * Mathf.Cos (angleR) * Mathf.Sign (transform.localScale.x),
			DIST * Mathf.Sin (angleR) * Mathf.Sign (transform.localScale.y),
			boneR.boneTransform.localPosition.z
		);
		
		boneL.boneTransform.eulerAngles = new Vector3(0,0,angleL*Mathf.Rad2Deg-130);
		boneR.boneTransform.eulerAngles = new Vector3(0,0,angleR*Mathf.Rad2Deg-130);


	}
	
	public void EyeClipTimerStatus(bool flag = true){
		
		if (flag) {
			// EyeClip re-arms this timer before playing, so blinking repeats until this is called
			// with false.
			Invoke("EyeClip", UnityEngine.Random.Range(2f, 5f) );
		}else{
			CancelInvoke("EyeClip");
		}
		
	}
	
	void EyeClip(){
		
		EyeClipTimerStatus();
		
		string animClipStr = GetEyeClipAnimStr();
		
		SmoothMoviesController.PlayAnimation (selfAnim, animClipStr);
		
	}
	
	void SetRndEyes(){
		
		// The upper bound is exclusive, so this picks pupil_1 to pupil_7.
		int indexEye = UnityEngine.Random.Range(1, 8);
		
		selfAnim.RestoreBoneTexture("PupilL");
		selfAnim.RestoreBoneTexture("PupilR");
		
		SmoothMoviesController.ChangeImages(selfAnim, "PupilL", "pupil_1", "pupil_"+indexEye);
		SmoothMoviesController.ChangeImages(selfAnim, "PupilR", "pupil_1", "pupil_"+indexEye);
		
		string[] arrAreaAnimBones = {"EyeL", "EyeR"};

		// True for draws of 51 to 99, which is 49 of 100.
		isFamale = UnityEngine.Random.Range(0, 100) > 50;
		
		foreach (string areaAnimName in arrAreaAnimBones) {
			
			// Restored for both styles, so only the female variant swaps the eye white and
			// closed-eye images.
			selfAnim.RestoreBoneTexture(areaAnimName);
			
			if (!isFamale) {
				continue;
			}
			
			SmoothMoviesController.ChangeImages(selfAnim, areaAnimName, "white_eye_small", "white_eye_small_female");
			SmoothMoviesController.ChangeImages(selfAnim, areaAnimName, "eye_close", "eye_close_female");

		}
		
	}
	
	void Start(){
		
		SetRndEyes();
	}
	
	protected virtual void Update(){
		
		if(SystemInfo.deviceType == DeviceType.Desktop) {

			// On desktop the pupils track the pointer while the left button is held.
			if (Input.GetMouseButtonDown(0)) {
				isButtonDown = true;
			}else
			if(Input.GetMouseButtonUp(0)){
				isButtonDown = false;
				PupilMove(Camera.main.ScreenToWorldPoint(Input.mousePosition), TouchPhase.Ended);  
			}
			
			if (isButtonDown) {
				PupilMove(Camera.main.ScreenToWorldPoint(Input.mousePosition), TouchPhase.Moved);
			}
			
		}else{

			// Only the first touch is read, because of the break. Touches in other phases do
			// nothing.
			foreach(Touch tch in Input.touches){
				if(tch.phase == TouchPhase.Moved){
					PupilMove(Camera.main.ScreenToWorldPoint(tch.position), TouchPhase.Moved);
				}else	
				if(tch.phase == TouchPhase.Ended){
					PupilMove(Camera.main.ScreenToWorldPoint(tch.position), TouchPhase.Ended);  
				}
				break;
			}
		}
	}
}
