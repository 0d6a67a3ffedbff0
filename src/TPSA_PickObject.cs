using UnityEngine;

/// <summary>
/// A weapon or ammo box to pick up, with a trigger collider. While the player is inside the
/// trigger, it hands itself to the player; when the player leaves, CanPickup is cleared.
/// </summary>
public class TPSA_PickObject : MonoBehaviour {

	public TPSA_Object.Type type;
	public int WeaponId;
	public int Quantity;
	public TPSA_BulletType.Type BulletType;
	public TPSA_PickPosition.Position PickPosition;

	void OnTriggerStay( Collider other ){
		TPSA_PlayerController player = other.GetComponent<TPSA_PlayerController>();
		if ( player == null )
			return;

		player.CanPickup = true;
		player.SetPickObject( this );
	}
	void OnTriggerExit( Collider other ){
		TPSA_PlayerController player = other.GetComponent<TPSA_PlayerController>();
		if ( player != null )
			player.CanPickup = false;
	}
}
