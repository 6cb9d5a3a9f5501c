/*
 * Records an overlapping item: the impulse computed for it, its collider's object and script, and
 * the fixed time when the record was made.
 */
using UnityEngine;

[System.Serializable]
public class ItemPentrationStruct {

	public ItemPentrationStruct(Vector2 _pentrationVelocity, ItemPhysics _pentrationScript)
	{
		pentrationVelocity = _pentrationVelocity;
		pentrationScript = _pentrationScript;
		pentrationObj = _pentrationScript.selfCollider.gameObject;
		timeStayColision = Time.fixedTime;
	}
	public Vector2 pentrationVelocity;
	public GameObject pentrationObj;
	public ItemPhysics pentrationScript;
	public float timeStayColision;
}
