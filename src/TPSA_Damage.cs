using UnityEngine;

/// <summary>
/// What a weapon sends with ReceiveDamage.
/// </summary>
public class TPSA_Damage {

	public RaycastHit hit;
	public Collider collider;
	public Ray ray;
	public float Damage;
	public float Power;
}
