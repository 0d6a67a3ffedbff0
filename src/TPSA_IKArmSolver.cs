using UnityEngine;

/// <summary>
/// Two-bone IK for the left arm. While active with a target, after the animation each frame, it
/// bends the elbow and turns the upper arm so that the hand reaches the target, as far as the arm
/// reaches, and gives the hand the target's rotation.
/// </summary>
public class TPSA_IKArmSolver : MonoBehaviour {

	public bool IsActive;
	public Transform Target;
	public Transform UpperArm;
	public Transform Forearm;
	public Transform Hand;

	void LateUpdate () {
		if ( !IsActive || Target == null )
			return;

		Vector3 shoulder = UpperArm.position;
		Vector3 elbow = Forearm.position;
		float upperLength = Vector3.Distance( shoulder, elbow );
		float lowerLength = Vector3.Distance( elbow, Hand.position );
		float reach = Mathf.Clamp( Vector3.Distance( shoulder, Target.position ), 0.01f, upperLength + lowerLength - 0.001f );

		// Law of cosines: the elbow angle that puts the hand reach away from the shoulder.
		float cos = ( upperLength * upperLength + lowerLength * lowerLength - reach * reach ) / ( 2 * upperLength * lowerLength );
		float elbowAngle = Mathf.Acos( Mathf.Clamp( cos, -1, 1 ) ) * Mathf.Rad2Deg;
		Vector3 toShoulder = shoulder - elbow;
		Vector3 toHand = Hand.position - elbow;
		Forearm.rotation = Quaternion.AngleAxis( elbowAngle - Vector3.Angle( toShoulder, toHand ), Vector3.Cross( toShoulder, toHand ) ) * Forearm.rotation;

		UpperArm.rotation = Quaternion.FromToRotation( Hand.position - shoulder, Target.position - shoulder ) * UpperArm.rotation;
		Hand.rotation = Target.rotation;
	}
}
