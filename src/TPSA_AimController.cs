using UnityEngine;

/// <summary>
/// While Active, after the animation each frame, turns the upper body toward the camera's AimTarget
/// and adds RightHandRotationAdjust, set per weapon, to the right hand.
/// </summary>
public class TPSA_AimController : MonoBehaviour {

	public bool Active;
	public Transform Character;
	public Transform Spine;
	public Transform RightHand;
	public Transform AimTarget;
	public Vector3 RightHandRotationAdjust;

	void LateUpdate () {
		if ( !Active )
			return;

		Spine.rotation = Quaternion.FromToRotation( Character.forward, AimTarget.position - Spine.position ) * Spine.rotation;
		RightHand.localRotation = RightHand.localRotation * Quaternion.Euler( RightHandRotationAdjust );
	}
}
