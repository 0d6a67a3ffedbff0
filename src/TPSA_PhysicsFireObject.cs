using UnityEngine;

/// <summary>
/// A fired projectile. When it hits something, it sends ReceiveDamage up the hit object's hierarchy
/// with DamageInformation, once, and is gone.
/// </summary>
public class TPSA_PhysicsFireObject : MonoBehaviour {

	public Rigidbody SelfRigidBody;
	public TPSA_Damage DamageInformation;

	private bool hasHit;

	void Awake () {
		SelfRigidBody = GetComponent<Rigidbody>();
	}
	void OnCollisionEnter( Collision collision ){
		if ( hasHit )
			return;

		hasHit = true;
		collision.collider.SendMessageUpwards("ReceiveDamage", DamageInformation, SendMessageOptions.DontRequireReceiver);
		Destroy(gameObject);
	}
}
