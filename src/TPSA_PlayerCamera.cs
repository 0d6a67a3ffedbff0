using UnityEngine;

/// <summary>
/// Orbit camera over the shoulder of LookAt. Its yaw, AimX * -0.8, is the one the character turns
/// to; AimTarget stays on its line of sight ahead.
/// </summary>
public class TPSA_PlayerCamera : MonoBehaviour {

	public Transform LookAt;
	public Transform AimTarget;
	public bool CanControll = true;
	public float AimX;
	public bool IsAimed;
	public bool IsCrouched;
	public GameObject MCamera;
	public Camera CameraObject;

	public float Sensitivity = 5;
	public float MinPitch = -40;
	public float MaxPitch = 60;
	public float Distance = 3;
	public float AimDistance = 1.5f;
	public float SideOffset = 0.7f;
	public float CrouchHeight = 0.5f;
	public float AimRange = 100;

	private float pitch;
	private float freeYaw;
	private bool freeRotation;

	void Awake () {
		MCamera = gameObject;
		CameraObject = GetComponent<Camera>();
	}
	public void SetFreeRotation( bool free ){
		freeRotation = free;
		// Leaving free rotation brings the camera back behind the character.
		if ( !free )
			freeYaw = 0;
	}
	void Update () {
		if ( !CanControll )
			return;

		// While free rotation is on, the camera orbits on its own and AimX, which turns the
		// character, stays as it was.
		float turn = Input.GetAxis("Mouse X") * Sensitivity;
		if ( freeRotation )
			freeYaw += turn * 0.8f;
		else
			AimX -= turn;
		pitch = Mathf.Clamp( pitch - Input.GetAxis("Mouse Y") * Sensitivity, MinPitch, MaxPitch );
	}
	void LateUpdate () {
		Quaternion rotation = Quaternion.Euler( pitch, AimX * -0.8f + freeYaw, 0 );
		// Beside the character, so that the ray from the screen's centre passes it by.
		Vector3 offset = new Vector3( SideOffset, IsCrouched ? -CrouchHeight : 0, IsAimed ? -AimDistance : -Distance );
		transform.position = LookAt.position + rotation * offset;
		transform.rotation = rotation;

		RaycastHit hit;
		if ( Physics.Raycast( transform.position, transform.forward, out hit, AimRange ) )
			AimTarget.position = hit.point;
		else
			AimTarget.position = transform.position + transform.forward * AimRange;
	}
}
