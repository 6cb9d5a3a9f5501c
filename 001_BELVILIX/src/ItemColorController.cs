/*
 * Colours an item's sprites and fades a pattern overlay in and out. Colours come from list_Colors:
 * ChangeColor paints the body, spot and border sprites. The pattern sprite takes its RGB from the
 * current entry, and an iTween value tween drives its alpha by calling OnPatternChangeColor on
 * each update. ChangePattern builds a texture name from the figure type and pattern id. Start
 * assigns a random colour if none was set.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemColorController : MonoBehaviour {

	public SmoothMoves.Sprite selfSprite;
	public  SmoothMoves.Sprite spotSprite;
	public SmoothMoves.Sprite borderSprite;
	public SmoothMoves.Sprite patternSprite;

	public List<ItemColorStruct> list_Colors;
	public static int MAX_PATTERN_COUNT = 2;

	/// <summary>
	/// -1 means no colour is chosen yet, and Start picks a random one. OnPatternChangeColor indexes
	/// list_Colors with this value, so a valid colour must be set before any pattern call.
	/// </summary>
	private int currentColor = -1;
	/// <summary>
	/// The setter also applies the colour. Out-of-range ids fall back to colour 0, which is stored.
	/// </summary>
	public int CurrentColor{get{return currentColor;} set{currentColor = value < 0 || value >= list_Colors.Count ? 0 : value; ChangeColor (currentColor);}}

	private int currentPatternID;	
	public int CurrentPatternID{get{return currentPatternID;}}

	void OnPatternChangeColor(float val)
	{
		// patternColor channels are on a 0–255 scale and are divided down to Unity's 0–1 range;
		// only alpha comes from the caller.
		patternSprite.SetColor (new Color (list_Colors[currentColor].patternColor.r/255f
			, list_Colors[currentColor].patternColor.g/255f
			, list_Colors[currentColor].patternColor.b/255f
			, val));
	}
	public void PatternShow(bool flag)
	{
		float start = patternSprite.color.a;
		float end = flag?1f:0f;


		if(start == end)
		{
			return;
		}
		iTween.ValueTo(patternSprite.gameObject
			, iTween.Hash("time", 0.25f 
				, "from", start
				, "to", end
				, "easetype", iTween.EaseType.linear
				, "onupdate", "OnPatternChangeColor"
				, "onupdatetarget", this.gameObject)
		);

	}
	public void HidePatternImmediately()
	{
		currentPatternID = 0;
		OnPatternChangeColor (0f);
	}
	public void ShowPatternImmediately(int paternId)
	{
		currentPatternID = paternId;
		OnPatternChangeColor (1f);
	}
	public void ChangePattern(int pattrenId, ItemPhysics.FIGURE_TYPE figureType)
	{
		if(currentPatternID == pattrenId)
		{
			return;
		}
		// Ids above MAX_PATTERN_COUNT (2) fall back to 0, which hides the pattern; e.g. id 3
		// becomes 0. The early return above compares the raw id, before this fallback.
		if(pattrenId > MAX_PATTERN_COUNT) pattrenId = 0;
		currentPatternID = pattrenId;
		if(currentPatternID == 0)
		{
			PatternShow (false);
			return;
		}
		string textureName = string.Empty;
		switch (figureType) {
		case ItemPhysics.FIGURE_TYPE.circle:
			textureName = "circle_pattern_";
			break;
		case ItemPhysics.FIGURE_TYPE.hart:
			textureName = "heart_pattern_";
			break;
		case ItemPhysics.FIGURE_TYPE.square:
			textureName = "square_pattern_";
			break;
		case ItemPhysics.FIGURE_TYPE.triangle:
			textureName = "triangle_pattern_";
			break;
		case ItemPhysics.FIGURE_TYPE.star:
			textureName = "star_pattern_";
			break;
		case ItemPhysics.FIGURE_TYPE.bean:
			textureName = "bean_pattern_";
			break;
		case ItemPhysics.FIGURE_TYPE.flower:
			textureName = "flower_pattern_";
			break;
		}
		// The id is appended to the prefix, e.g. a star with id 2 gets "star_pattern_2".
		textureName += pattrenId;
		patternSprite.SetTextureName (textureName);
		PatternShow (true);
	}
	public void ChangeColor(int colorId)
	{
		if(colorId < 0 || colorId >= list_Colors.Count)
			colorId = 0;
		ChangeColor (list_Colors [colorId]);
	}
	void ChangeColor(ItemColorStruct colorStruct)
	{
		selfSprite.SetColor (colorStruct.outerColor);
		spotSprite.SetColor (colorStruct.innerColor);
		borderSprite.SetColor (colorStruct.borderColor	);
	}
	public void SetRndColor()
	{
		int rndColorId = 0;
		// Rerolls until the id differs from CurrentColor; assigning through the property then
		// applies the colour.
		do
		{
			rndColorId = Random.Range (0, list_Colors.Count);
		} while(rndColorId == CurrentColor);
		CurrentColor = rndColorId;
	}
	// Use this for initialization
	void Start () {
		SpriteTexturesController.ChangeTexturesAllChild (this.gameObject);
		if(currentColor == -1)
			SetRndColor ();
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
