/// <summary>
/// How a touch component tests whether a touch hits its object.
/// </summary>
public enum touchType
{
	touchTestBy_non,
	touchTestBy_collider,
	touchTestBy_mesh,
	touchTestBy_skinnedmesh,
	touchTestBy_objectSizeGetter
}
