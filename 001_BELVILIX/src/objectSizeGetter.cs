/*
 * Measures an object's 2D world-space extent and exposes it as a Rect and as an offset from this
 * transform's position. The size comes from the BoneAnimation renderer's bounds when selfAnim is
 * set, otherwise from the combined box around all sprites in spritesArray. Both ObjectRect and
 * Offset recompute on every access unless isUpdateCalculation is false, in which case the first
 * result is kept until ReInit. The Scene view draws the rect as a half-transparent yellow wire
 * box.
 */
using UnityEngine;
using SmoothMoves;

public class objectSizeGetter : MonoBehaviour {
	public SmoothMoves.BoneAnimation selfAnim;

	public SmoothMoves.Sprite[] spritesArray;
	Vector2 center;
	Vector2 size = Vector2.zero;
	Vector2 offset = Vector2.zero;

	Rect objectRect;
	public bool isUpdateCalculation = true;

	public Rect ObjectRect {
		get {
			
			GetObjectSize ();
			return objectRect;
		}
	}

	public Vector2 Offset {
		get {
			
			GetObjectSize ();
			return offset;
		}
	}

	void SprtesArraySize()
	{
		float m_minX = float.MaxValue;
		float m_maxX = float.MinValue;
		float m_maxY = float.MinValue;
		float m_minY = float.MaxValue;

		foreach (SmoothMoves.Sprite s in spritesArray) {


			// The sprite's position is shifted back by size times pivot times scale, e.g. x 5,
			// size 2, pivot 0.5, scale 1 gives 4, then bounds 3..5.
			Vector2 centerPoint = new Vector2 (s.gameObject.transform.position.x - s.size.x * s.pivotOffsetOverride.x * s.transform.lossyScale.x,
				s.gameObject.transform.position.y - s.size.y * s.pivotOffsetOverride.y * s.transform.lossyScale.y);

			// Sign(size) times half-size gives |size|/2, and both axes take Abs of scale, so min
			// stays below max for negative sizes and flipped sprites.
			float minX = centerPoint.x - (s.size.x / 2) * Mathf.Sign(s.size.x) * Mathf.Abs((s.transform.lossyScale.x));
			float maxX = centerPoint.x + (s.size.x / 2) * Mathf.Sign(s.size.x) * Mathf.Abs(s.transform.lossyScale.x);
			float maxY = centerPoint.y + (s.size.y / 2) * Mathf.Sign(s.size.y) * Mathf.Abs(s.transform.lossyScale.y);
			float minY = centerPoint.y - (s.size.y / 2) * Mathf.Sign(s.size.y) * Mathf.Abs(s.transform.lossyScale.y);

			if(minX<m_minX)
			{
				m_minX = minX;
			}
			if(maxX>m_maxX)
			{
				m_maxX = maxX;
			}
			if(maxY>m_maxY)
			{
				m_maxY = maxY;
			}
			if(minY<m_minY)
			{
				m_minY = minY;
			}
		}
		size = new Vector2 (Mathf.Abs (m_maxX - m_minX), Mathf.Abs (m_maxY - m_minY));
		center = new Vector2(m_minX + size.x / 2, m_minY + size.y / 2);

		// With no sprites, offset keeps its previous value.
		if (spritesArray.Length > 0) {
			offset = new Vector2 (center.x-this.transform.position.x,center.y-this.transform.position.y);
		}
			
	}

	bool isInit =false;

	public void ReInit()
	{
		isInit = false;
		GetObjectSize ();
	}

	void GetObjectSize()
	{
		
		if (isInit) {
			return;
		}
		// Only this path sets isInit, so with isUpdateCalculation true every access recomputes.
		if (!isUpdateCalculation) {
			isInit = true;
		}

		if(selfAnim != null)
		{
			// Size and centre both come from the world bounds.
			size = selfAnim.mRenderer.bounds.size;
			center = selfAnim.mRenderer.bounds.center;
			offset = new Vector2 (center.x-this.transform.position.x,center.y-this.transform.position.y);
		}else if(spritesArray!=null)
		{
			SprtesArraySize ();
		}

		// The rect's corner is the centre minus half the size, e.g. centre (4,2), size (2,6) gives
		// x 3, y -1.
		objectRect = new Rect (center.x - size.x / 2, center.y - size.y / 2, size.x, size.y);
	}

	void OnDrawGizmos()
	{
		Gizmos.color = new Color (Color.yellow.r, Color.yellow.g, Color.yellow.b, .5f);
		Rect r = ObjectRect;
		// The box uses a fixed depth of 10 on z, since the measured rect is only 2D.
		Gizmos.DrawWireCube(r.center, new Vector3(r.size.x,r.size.y,10f));
	}
}
