/*
 * Drives the face's SmoothMoves bone animation: random emotions with matching mouth sprites, a
 * laugh, switching between the two-eye and one-eye face, and visibility. Each emotion change
 * stores prevEmotion. A new random pick therefore never repeats it, and the end of a laugh can
 * restore it. Face type changes are passed on to Face_Eyes.
 */
using UnityEngine;
using SmoothMoves;
using System;

public class FaceController : MonoBehaviour {
	
	public BoneAnimation selfAnim;
	public Face_Eyes script_Face_Eyes;
	public bool isShow;
	
	public bool IsLaught{
		get{

			return selfAnim.IsPlaying("Laught");

		}
	}
	
	public void Laught(){
		
		// A laugh already playing is not restarted and does not play its sound again.
		if(IsLaught) {
		 
			return;
		}
		
		selfAnim.Play("Laught");
		
		string[] arrStr = new string[3]{"eat_2","happy_2","happy_4"};
		
		// The mouth bone is restored before each swap so the swap finds its source image: eat_2
		// here and happy_1 in SetEmotion.
		selfAnim.RestoreBoneTexture("Mouth");
		SmoothMoviesController.ChangeImages(selfAnim, "Mouth", "eat_2", arrStr[UnityEngine.Random.Range(0, arrStr.Length)]);
		AudioController.instance.PlaySoundEffect(SOUND_TYPE.LAUGHT);
		
	}
	
	
	public enum EMOTION_TYPE{
		none,
		normal,
		sad,
		agly,
		think,
		COUNT
	}

	EMOTION_TYPE prevEmotion;

	public void SetEmotion(){
		
		EMOTION_TYPE emotionType = EMOTION_TYPE.none;
		
		do{
			// Range's upper bound is exclusive, so this draws normal, sad, agly or think, never
			// none or COUNT.
			emotionType = (EMOTION_TYPE)UnityEngine.Random.Range(1, (int)EMOTION_TYPE.COUNT);
		}while (emotionType == prevEmotion);
		
		SetEmotion(emotionType);
	}


	void SetEmotion(EMOTION_TYPE emotionType){
		
		string boneAnimClipStr = string.Empty;
		string mouthClip = string.Empty;
		
		switch (emotionType) {
			
			case EMOTION_TYPE.normal:
				boneAnimClipStr = "Normal";
				// Mouth variants are happy_1 to happy_4, sad_2 or sad_3, and think_1 to think_3.
				mouthClip = "happy_"+UnityEngine.Random.Range(1, 5);
				break;
			
			case EMOTION_TYPE.sad:
				boneAnimClipStr = "Sad";
				mouthClip = "sad_"+UnityEngine.Random.Range(2, 4);
				break;
			
			case EMOTION_TYPE.agly:
				boneAnimClipStr = "Agly";
				mouthClip = "agly";
				break;
			
			case EMOTION_TYPE.think:
				boneAnimClipStr = "Think";
				mouthClip = "think_"+UnityEngine.Random.Range(1, 4);
				break;
			
		}
		
		selfAnim.RestoreBoneTexture("Mouth");
		selfAnim.Stop("Laught");		
		selfAnim.Play(boneAnimClipStr);
		
		if (mouthClip != string.Empty) {
			SmoothMoviesController.ChangeImages(selfAnim, "Mouth", "happy_1", mouthClip);
		}

		prevEmotion = emotionType;

	}
	
	FACE_TYPE currentFaceType; 
	public FACE_TYPE CurrentFaceType{
		
		get{ return currentFaceType; }
		
		set{
			
			// The field starts as normal, so the first assignment of normal does nothing.
			if(currentFaceType == value) return;
			
			currentFaceType = value;
			
			switch (currentFaceType) {

			case FACE_TYPE.normal:
				selfAnim.Play("Normal");
				SetEmotion();
				break;

			case FACE_TYPE.mini:
				selfAnim.Play("OneEye");
				break;
			
			}
			
			script_Face_Eyes.FaceType = currentFaceType;
			
		}
		
	}
	
	public enum FACE_TYPE{
		normal,
		mini
	}
	
	public void Show(bool flag){
		
		if (isShow == flag) {
			return;
		}
		
		isShow = flag;
		
		selfAnim.mRenderer.enabled = flag;
		
		script_Face_Eyes.EyeClipTimerStatus(flag);
		
		if (isShow) {
			SetEmotion();
		}
	}
	
	void OnUserTriggerDelegate(SmoothMoves.UserTriggerEvent triggerEvent){
		
		// Raised by the laugh animation's trigger; it returns the face to the emotion shown before
		// the laugh.
		if(triggerEvent.tag == "OnLaughtComplete"){
			SetEmotion(prevEmotion);
		}
		
	}

	void Start(){
		
		SpriteTexturesController.ChangeMaterials(gameObject);
		
		selfAnim.RegisterUserTriggerDelegate(OnUserTriggerDelegate);
		
	}
	
}
