/*
 * Drives a pooled physics item's size, overlaps, absorption and collision reactions. SetSize
 * tweens from the body sprite's scale to a target, and OnScaleUpdate runs on each step to rescale
 * sprites, colliders and face and to recompute mass. Overlapping items are kept in
 * list_PentrationObjects, with collisions between each pair ignored and a force applied while the
 * triggers stay; entries are dropped on trigger exit. Absorbed items are reparented and tweened to
 * the centre, after which OnItemPhysicsAbsorbComplete fires.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ItemPhysics : ObjectPoolItemList {

	public delegate void actionItemPhysicsAbsorb(ItemPhysics item);
	public delegate void actionItemPhysicsCollision(ItemPhysics item, Collision2D col);

	public ItemPhysics.actionItemPhysicsCollision OnItemPhysicsCollision;
	public ItemPhysics.actionItemPhysicsAbsorb OnItemPhysicsAbsorbComplete;

	public Rigidbody2D selfRig2D;
	public Collider2D selfCollider;
	public PolygonCollider2D selfTriger;

	public ItemColorController script_ItemColorController;
	public FaceController script_FaceController;

	public enum FIGURE_TYPE
	{
		circle,
		hart,
		triangle,
		square,
		star,
		bean,
		flower
	}
	public FIGURE_TYPE selfFigureType;


	public GameObject prefab_Explosion;
	public FaceController pfefab_FaceController;

	private static Vector2 startItemScale = Vector2.zero;
	private static Vector2 minItemScale = Vector2.zero;
	private static Vector2 faceNormalItemScale = Vector2.zero;

	public static Vector2 StartItemScale
	{
		get{return startItemScale;}
		set
		{
			startItemScale = value;
			// The derived scales are set only on the first assignment, while minItemScale is still
			// zero. Each sqrt 2 step halves the area; e.g. start 1 gives min ≈0.354 and
			// face-normal 0.5.
			if(minItemScale == Vector2.zero)
			{
				int divideK = 3;
				int divideKFaceNormal = 2;

				minItemScale = startItemScale / Mathf.Pow(Mathf.Pow(2f, 0.5f), divideK);
				faceNormalItemScale = startItemScale / Mathf.Pow(Mathf.Pow(2f, 0.5f), divideKFaceNormal);
			}
		}
	}

	private bool isCanAbsorb = false;
	public bool IsCanAbsorb{get{return isCanAbsorb;} set{isCanAbsorb = value;}}

	private List<ItemPentrationStruct> list_PentrationObjects = new List<ItemPentrationStruct> ();
	public List<ItemPentrationStruct> List_PentrationObjects{get{return list_PentrationObjects;}}


	private Vector2 spriteItemScale = Vector2.zero;
	public Vector2 SpriteItemScale{get{return spriteItemScale;} set{spriteItemScale = value;}}


	private bool Physics2DIgnoreCollision(Collider2D col1, Collider2D col2, bool flag)
	{
		// Returns false, leaving physics untouched, when the pair already has the requested ignore
		// state.
		if(Physics2D.GetIgnoreCollision(col1, col2) == flag)
		{
			return false;
		}
		Physics2D.IgnoreCollision(col1, col2, flag);
		return true;
	}
	public bool IsCanDisintegrationBySize()
	{
		// Compares x scales as integers to four decimal places, so an item exactly at the minimum
		// cannot split.
		int nowScale = (int) (spriteItemScale.x * 10000);
		int minScale =	 (int) (minItemScale.x * 10000);
		return nowScale > minScale;
	}
	public void AddPentrationObject(ItemPhysics _pentrationScript)
	{
		// Each overlapping item is recorded once; a repeat call does nothing.
		for(int i = 0; i < list_PentrationObjects.Count; i++)
		{
			if(list_PentrationObjects[i].pentrationScript == _pentrationScript)
				return;
		}
		Vector2 pentrationVelocity = Game_General.GetImpulse(this.transform.position, _pentrationScript.transform.position,  0.5f * selfRig2D.mass, 0f);
		ItemPentrationStruct pentrationStruct = new ItemPentrationStruct (pentrationVelocity, _pentrationScript);
		list_PentrationObjects.Add (pentrationStruct);

		// Collisions between the pair stay ignored until OnTriggerExit2D restores them.
		Physics2DIgnoreCollision (selfCollider, _pentrationScript.selfCollider, true);
	}

	public void AddAbsorbObject(ItemPhysics _absorbScript)
	{
		// The absorbed item stops simulating and loses its collider and trigger objects. It is
		// then parented here at z 0.1 and moves to the local origin over 0.2 s, and the completion
		// handler receives it as a parameter.
		_absorbScript.selfRig2D.isKinematic = true;
		_absorbScript.selfCollider.gameObject.SetActive (false);
		_absorbScript.selfTriger.gameObject.SetActive (false);
		_absorbScript.transform.parent = this.transform;
		_absorbScript.transform.localPosition = new Vector3 (_absorbScript.transform.localPosition.x, _absorbScript.transform.localPosition.y, 0.1f);
		iTween.MoveTo (_absorbScript.gameObject, iTween.Hash("time", 0.2f
			, "x", 0
			, "y", 0
			, "islocal", true
			, "easetype", iTween.EaseType.linear
			, "oncompletetarget", this.gameObject
			, "oncompleteparams", _absorbScript
			, "oncomplete", "OnAbsorbObjecComplete"));

	}
	private void OnAbsorbObjecComplete(ItemPhysics _absorbScript)
	{
		if(OnItemPhysicsAbsorbComplete != null)
			OnItemPhysicsAbsorbComplete(_absorbScript);
	}


	public void CopyItemParam(ItemPhysics copyItem)
	{
		// Takes the other item's scale, pose and kinematic state, and applies the scale at once
		// without a tween.
		this.selfCollider.gameObject.SetActive (true);
		spriteItemScale = copyItem.SpriteItemScale;
		transform.position = copyItem.transform.position;
		transform.eulerAngles = copyItem.transform.eulerAngles;
		selfRig2D.isKinematic = copyItem.selfRig2D.isKinematic;
		OnScaleUpdate (spriteItemScale);
	}


	public float OnTouch(Vector2 touchPos)
	{
		Vector2 worldTouchPos = Camera.main.ScreenToWorldPoint (touchPos);
		Vector2 centerPos = transform.position;

		// Casts from the touch point toward the centre and returns the distance to the first hit
		// on this object, or 0 if none.
		RaycastHit2D[] hits = Physics2D.RaycastAll (worldTouchPos, centerPos - worldTouchPos);
		foreach(RaycastHit2D hit in hits)
		{
			if(hit.transform.gameObject != this.gameObject) continue;
			return hit.distance;
		}
		return 0f;
	}
	void CheckFaceType()
	{
		int nowScale = (int) (spriteItemScale.x * 10000);
		int minNormalScale =	 (int) (faceNormalItemScale.x * 10000);

		// Uses the same four-decimal comparison against the face-normal scale; with start 1,
		// exactly 0.5 gives mini.
		if(nowScale > minNormalScale)
			script_FaceController.CurrentFaceType = FaceController.FACE_TYPE.normal;
		else
			script_FaceController.CurrentFaceType = FaceController.FACE_TYPE.mini;

	}
	void OnScaleComplete()
	{
		CheckFaceType ();

	}
	public void OnScaleUpdate(Vector2 val)
	{
		script_ItemColorController.selfSprite.SetScale (val * 0.98f);
		script_ItemColorController.spotSprite.SetScale (val * 4f);
		script_ItemColorController.patternSprite.SetScale (val * 2f);
		script_ItemColorController.borderSprite.SetScale (val);
		script_FaceController.transform.localScale = val;

		selfCollider.transform.localScale = val;
		selfTriger.transform.localScale = val;

		// Mass is twice the body sprite's x scale after the 0.98 factor; e.g. val.x 0.5 gives
		// 0.98.
		selfRig2D.mass = script_ItemColorController.selfSprite.scale.x * 2;

		CheckFaceType ();
	}

	void UpdateScale()
	{
		// Stopping every iTween on this object first makes a new size replace any size change in
		// progress.
		iTween.Stop (this.gameObject);
		iTween.ValueTo (this.gameObject, iTween.Hash("time", 0.75f
			, "from", script_ItemColorController.selfSprite.scale
			, "to", SpriteItemScale
			, "onupdate", "OnScaleUpdate"
			, "oncomplete", "OnScaleComplete"
			, "easetype", iTween.EaseType.linear));
	}
	public void SetSize(Vector2 size)
	{
		spriteItemScale = size;
		UpdateScale ();
	}
	public void IncreaseSize(ItemPhysics absorbItem)
	{
		// Adds areas: the new scale is the square root of the summed squares, e.g. 0.3 and 0.4
		// give 0.5.
		float pow = Mathf.Pow(spriteItemScale.x, 2f) + Mathf.Pow(absorbItem.SpriteItemScale.x, 2f);
		float newItemScale = Mathf.Pow(pow, 0.5f);
		SetSize (Vector2.one * newItemScale);
	}
	public void DecreaseSize()
	{

		float pow = 2;
		script_ItemColorController.PatternShow (false);
		// Dividing by sqrt 2 halves the area.
		SetSize (spriteItemScale / Mathf.Pow(pow, 0.5f));
	}

	public void AddImpulse(Vector2 impulse)
	{
		AddImpulse (impulse, ForceMode2D.Impulse);
	}
	public void AddImpulse(Vector2 impulse, ForceMode2D forceMode)
	{
		if(impulse == Vector2.zero) return;
		selfRig2D.AddForce (impulse, forceMode);
	}
	public void Explode()
	{
		GameObject explode = Instantiate (prefab_Explosion);
		explode.transform.position = this.transform.position;
	}

	void OnTriggerExit2D(Collider2D other)
	{
		// Iterates backwards so RemoveAt keeps earlier indices valid.
		for(int i = list_PentrationObjects.Count - 1; i >= 0; i--)
		{
			if(i >= list_PentrationObjects.Count) continue;
			// An entry is dropped when its own object leaves or when the two triggers no longer
			// intersect, which restores normal collisions for that pair.
			if(list_PentrationObjects[i].pentrationObj == other.gameObject || BELVILIX.Geometry.CheckIntersection.Check(this.selfTriger, list_PentrationObjects[i].pentrationScript.selfTriger) == false)
			{
				Physics2DIgnoreCollision (selfCollider, list_PentrationObjects[i].pentrationScript.selfCollider, false);
				list_PentrationObjects.RemoveAt (i);
			}
		}
	}
	void  OnTriggerStay2D(Collider2D other)
	{
		for(int i = list_PentrationObjects.Count - 1; i >= 0; i--)
		{
			// Only the entry for the object still inside gets a continuous force; the loop stops
			// at the first match.
			if(list_PentrationObjects[i].pentrationObj != other.gameObject) continue;

			Vector2 impulse = Game_General.GetImpulse(this.transform.position, list_PentrationObjects[i].pentrationObj.transform.position,  0.5f * selfRig2D.mass, 0f);
			selfRig2D.AddForce (impulse, ForceMode2D.Force);
			break;
		}
	}


	int GetScaleK()
	{
		float pow = Mathf.Pow(2, 0.5f);
		int ret = 0;
		for(int i = 0; i < 5; i++)
		{
			// Returns the first step i (0–4) where the start scale divided by sqrt 2 to the power
			// i is at or below the current scale. E.g. start 1 and current 0.6 gives 2, and 0 is
			// returned if no step matches.
			if(startItemScale.x / Mathf.Pow(pow, i) <= spriteItemScale.x)
			{
				ret = i;
				break;
			}
		}
		return ret;
	}

	public SOUND_TYPE GetSound()
	{
		// ALL remains only if the figure type matches no case.
		SOUND_TYPE soundType = SOUND_TYPE.ALL;
		switch (selfFigureType) {
		case FIGURE_TYPE.circle:
			soundType = SOUND_TYPE.CIRCLE;
			break;
		case FIGURE_TYPE.hart:
			soundType = SOUND_TYPE.HART;
			break;
		case FIGURE_TYPE.square:
			soundType = SOUND_TYPE.SQUARE;
			break;
		case FIGURE_TYPE.triangle:
			soundType = SOUND_TYPE.TRIANGLE;
			break;
		case FIGURE_TYPE.star:
			soundType = SOUND_TYPE.STAR;
			break;
		case FIGURE_TYPE.bean:
			soundType = SOUND_TYPE.BEAN;
			break;
		case FIGURE_TYPE.flower:
			soundType = SOUND_TYPE.FLOWER;
			break;
		}
		return soundType;
	}
	void OnCollisionEnter2D(Collision2D collision)
	{

		if(script_ItemColorController.patternSprite.color.a != 0f &&	collision.gameObject.layer ==  LayerMask.NameToLayer("Border"))
		{
			Handheld.Vibrate ();
		}
		if(script_FaceController.IsLaught)
		{
			AddImpulse (-collision.relativeVelocity * 0.25f);
		}


		// Reporting needs absorbing enabled, a listener and a relative speed above 50.
		if(isCanAbsorb)
		{
			if(OnItemPhysicsCollision != null)
			{
				if(collision.relativeVelocity.magnitude > 50f)
				{
					OnItemPhysicsCollision (this, collision);
				}
			}
		}

		// Sounds need a speed of at least 200, and a same-type sound added within 0.1 s suppresses
		// this one.
		if(collision.relativeVelocity.magnitude < 200f) return;
		SOUND_TYPE soundType = GetSound ();
		foreach(PlaySoundClass psc in AudioController.instance.ListPlaySound)
		{
			if(psc.selfSoundType != soundType) continue;
			if(Time.fixedTime - psc.timeAdded > 0.1f) continue;

			return;
		}
		AudioController.instance.PlaySoundEffect (soundType);
	}
	public void GenerateFace()
	{
		script_FaceController = Instantiate (pfefab_FaceController);
		script_FaceController.transform.parent = this.transform;
		script_FaceController.transform.localPosition = new Vector3 (0, 0, -0.0002f);

	}
	// Use this for initialization
	void Start () {

		// A size set before Start is kept; otherwise the body sprite's scale becomes the logical
		// size.
		if(spriteItemScale == Vector2.zero)
		{
			spriteItemScale = script_ItemColorController.selfSprite.scale;
		}
	}
}
