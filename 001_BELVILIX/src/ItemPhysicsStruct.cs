/*
 * Pairs an ItemPhysics with a touch distance, which stays -1 until a caller sets one.
 */
using UnityEngine;

public class ItemPhysicsStruct {

	ItemPhysics item;
	
	float touchDist;

	//----------------------------------
	public ItemPhysicsStruct(ItemPhysics _item){

		item = _item;
		touchDist = -1;

	}
	
	//----------------------------------
	public float TouchDist{
		
		set{ touchDist = value; }
		
		get{ return touchDist; }
		
	}
	
	//----------------------------------
	public ItemPhysics Item{
		
		get{ return item; }
		
	}

}
