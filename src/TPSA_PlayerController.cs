/*
 * Drives a third-person character: each Update reads input, turns it into flags and Animator
 * parameters, then polls the current Animator state tags to finish timed actions such as cover,
 * vaulting, picking up, rolling, healing and hit reactions. Many of these actions start by setting
 * an Animator bool and end in a Wait method once the matching tagged state is reached and its
 * normalized time passes a threshold. Private flags like isPassingOver, wasFalling and wasHealing
 * are shared across those methods and feed canInteract, which blocks new actions while one is
 * running. FixedUpdate adds extra downward force, LateUpdate sets the body yaw from the camera,
 * and a grenade arc is predicted and drawn while a grenade is held.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class TPSA_PlayerController : MonoBehaviour {

	public float Health = 100;
	public float MaxHealth = 100;

	public int Bandages = 2; // MAX:5
	public int MaxBandages = 5;

	public CapsuleCollider PCollider;
	public TPSA_AimController AimController;
	public TPSA_IKArmSolver IKArmSolver;
	public TPSA_WeaponController PWController;
	public TPSA_PlayerCamera PCamera;
	public Animator PAnimator;
	public GameObject RagDoll;
	public LayerMask WalkableLayer;
	public float GravityForce = 70;

	public float CurrentSpeed;
	public float CurrentHorizontalSpeed;
	public float TurnRate;
	public int WeaponId;
	public bool IsDead;
	public bool IsAimed;
	public bool IsCrouched;
	public bool CanTurn;
	public bool CanPickup;
	public bool IsHoldingWeapon;
	public bool IsShooting;
	public bool IsReloading;
	public bool IsGrounded;
	public bool IsAttacking;
	public bool IsHealing;
	public bool UseMelee;
	public bool IsInCover;
	public bool IsHoldingGrenade;

	private Transform PTransform;
	private Rigidbody PRigidBody;
	private bool startedJump;
	private bool isPassingOver;
	private bool isRolling;
	private bool RollingStarted;
	private bool isPickingObject;
	private bool wasFalling;
	private bool wasHealing;
	private bool wasUncovering;
	/// <summary>
	/// Stored by SetPickObject and consumed, then nulled, by PickUpEnd.
	/// </summary>
	private TPSA_PickObject objectToPickup;
	/// <summary>
	/// Earliest Time.time at which the next shot or throw may fire; each shot sets it to now plus
	/// the weapon's ShootTimeout.
	/// </summary>
	private float lastShootTime;
	/// <summary>
	/// Collider height captured in Start, restored by StepOverEnd after a vault shrinks the
	/// collider to 0.15.
	/// </summary>
	private float oldColliderHeight;
	/// <summary>
	/// World Y the body is eased toward at the start of a jump animation; computed by
	/// CheckOrPassOverObstacle.
	/// </summary>
	private float jumpHeight;
	private bool landed;
	private float cameraX;
	/// <summary>
	/// Written by LimitCoverMovement at the end of Update and read by HandleInput on the next frame
	/// to choose which keys leave cover.
	/// </summary>
	private bool reachCoverLimit;
	private RaycastHit coverHit;
	public bool ForceAimForTesting;

	/// <summary>
	/// These hashes are compared with AnimatorStateInfo.tagHash, so they match state tags rather
	/// than state names.
	/// </summary>
	int NoWeaponHashTag = Animator.StringToHash("NoWeapon");
	int PickObjectHashTag = Animator.StringToHash("PickObject");
	int JumpHashTag = Animator.StringToHash("Jump");
	int FallHashTag = Animator.StringToHash("Fall");
	int LandHashTag = Animator.StringToHash("Land");
	int RollHashTag = Animator.StringToHash("Roll");
	int HealHashTag = Animator.StringToHash("Heal");
	int StartCoverHashTag = Animator.StringToHash("StartCover");
	int CoverHashTag = Animator.StringToHash("Cover");
	int HitHashTag = Animator.StringToHash("Hit");
	int GrenadeHashTag = Animator.StringToHash("Grenade");
	int AttackHashTag = Animator.StringToHash("Attack");
	/// <summary>
	/// Holds the enum name of the obstacle's jump type and doubles as the Animator bool parameter
	/// name that starts the vault.
	/// </summary>
	string jumpType = string.Empty;

	/// <summary>
	/// When false, LateUpdate leaves the body rotation alone; cover and vaulting clear it, and
	/// their end steps and WaitHit set it again.
	/// </summary>
	bool processCharRotation = true;
	public LineRenderer PredictionLine;

	/// <summary>
	/// Ray origins at three heights in front of the body, refreshed by setPlayerPoints before each
	/// obstacle or cover probe.
	/// </summary>
	private Vector3 pTop = Vector3.zero;
	private Vector3 pMiddle = Vector3.zero;
	private Vector3 pDown = Vector3.zero;

	/// <summary>
	/// Grenade launch velocity in units per second, recomputed every frame a grenade is held.
	/// </summary>
	private Vector3 startingVelocity = Vector3.zero;
	/// <summary>
	/// Flight time in seconds: GetTrajectoryVelocity multiplies it by the fixed steps per second,
	/// so 0.75 means the arc reaches the target after about 0.75 s.
	/// </summary>
	private float lob = 0.75f;

	void Start () {
		if ( PCollider != null )
			oldColliderHeight = PCollider.height;		

		if ( PRigidBody == null )
			PRigidBody = GetComponent<Rigidbody>();

		PTransform = transform;

		PredictionLine.SetWidth(0.2F, 0.2F);
		startingVelocity = PTransform.position;
	}
	/// <summary>
	/// Awake runs before Start, so the AimController and Animator lookups here are ready for Start
	/// and the first Update. The point maths matches setPlayerPoints: with lossyScale.y = 1, pTop
	/// sits 3 units above the pivot, pMiddle 2 and pDown 0.5.
	/// </summary>
	void Awake () {		
		if ( AimController == null )
			AimController = gameObject.GetComponent<TPSA_AimController>();
		if ( PAnimator == null )
			PAnimator = gameObject.GetComponent<Animator>();

		PTransform = transform;

		float localScaleY = PTransform.lossyScale.y;
		float splitLocalScale = localScaleY / 2;

		Vector3 vTop = new Vector3(0, localScaleY + 1, 0);		
		Vector3 vDown = new Vector3(0, 0.5f, 0);		
		Vector3 vMiddle = new Vector3(0, splitLocalScale+0.5f, 0);		

		pTop = PTransform.position + Vector3.up + vTop;		
		pMiddle = PTransform.position  + Vector3.up + vMiddle;		
		pDown = PTransform.position  + Vector3.up  - vDown;		
	}
	/// <summary>
	/// Order matters: input is handled before the Wait pollers so a request set this frame is
	/// visible to them, and grounding is refreshed afterwards, so HandleInput sees last frame's
	/// IsGrounded.
	/// </summary>
	void Update () {
		// Health at or below zero also sets IsDead here, even if Die did not run.
		if ( Health <= 0 )
			IsDead = true;

		if ( IsDead ){ 
			PCamera.CanControll = false;
			return;
		}

		// Update Animator Parameters
		ApplySpeed();
		WeaponCheck();

		HandleInput();
	
		WaitStartCover();
		WaitPickObject();
		WaitStepOver();
		WaitUncover();
		WaitRoll();
		WaitHeal();
		WaitHit();

		if ( PAnimator.GetBool("Aim") != IsAimed)
			PAnimator.SetBool("Aim", IsAimed);

		if ( PAnimator.GetBool("Grenade") != IsHoldingGrenade ){
			PAnimator.SetBool("Grenade", IsHoldingGrenade );
		}

		if ( IsHoldingGrenade ) {
			if(!PredictionLine.enabled)
				PredictionLine.enabled = true;
			
			// The velocity is computed before the clamp, so the clamped lob only affects later
			// frames.
			startingVelocity = GetTrajectoryVelocity( PCamera.LookAt.position, GetTargetPosition(), lob, new Vector3(0.0f, -9.8f, 0.0f));
			lob = Mathf.Clamp(lob, 0.1f , 1.5f);
			UpdatePredictionLine();
		}
		else {
			if(PredictionLine.enabled)
				PredictionLine.enabled = false;
		}

		if (PAnimator.GetBool("Turn") != CanTurn){
			PAnimator.SetBool("Turn", CanTurn );
		}

		// Check Is Grounded
		IsGrounded = checkIsGrounded();

		AimController.Active = IsAimed;
		if ( IKArmSolver != null )
			IKArmSolver.IsActive = IsHoldingWeapon;
		// Update Camera
		if ( PCamera != null ){
			PCamera.IsAimed = IsAimed;
			PCamera.IsCrouched = IsCrouched;
		}

		LimitCoverMovement();


	}
	void LateUpdate(){
		
		if ( !IsDead && PCamera != null ){

			
			// Yaw follows the camera's AimX at a factor of -0.8; for example AimX 50 gives a local
			// Y angle of -40 degrees.
			cameraX  = PCamera.AimX;

			if ( processCharRotation )
				ProcessCharacterRotation();		
			
			
		}

	}
	bool checkIsGrounded(){
		// The capsule runs from the collider centre to 0.98 below its bottom with radius 0.22, so
		// walkable ground up to about 1.2 units below the collider bottom still counts as
		// grounded.
		return Physics.CheckCapsule(PCollider.bounds.center, new Vector3( PCollider.bounds.center.x, PCollider.bounds.min.y - 0.98f, PCollider.bounds.center.z)  ,0.22f, WalkableLayer);
	}
	void setPlayerPoints(){
		float localScaleY = PTransform.lossyScale.y;
		float splitLocalScale = localScaleY / 2;

		Vector3 vTop = new Vector3(0, localScaleY + 1, 0);		
		Vector3 vDown = new Vector3(0, 0.5f, 0);		
		Vector3 vMiddle = new Vector3(0, splitLocalScale+0.5f, 0);		

		pTop = PTransform.position + Vector3.up + vTop;		
		pMiddle = PTransform.position  + Vector3.up + vMiddle;		
		pDown = PTransform.position  + Vector3.up  - vDown;	

	}

	/// <summary>
	/// While a jump is running, gravity is held off until 65% of the Jump-tagged animation; once
	/// the animator leaves that state the jump flag is dropped.
	/// </summary>
	void FixedUpdate(){
		if ( IsDead ) return;

		if ( startedJump ){
			if ( currentStateInfoTag(0) == JumpHashTag ){
				float animTime = currentAnimationTime(0);
				if ( animTime > 0.65f )
					ApplyGravity();
			}
			else
				startedJump=false;
		}
		else if ( !IsGrounded ){
			ApplyGravity();
			FallLand();
		}
		else
			FallLand();

		// Moving forward adds another gravity pass, so an airborne step while moving applies it
		// twice.
		if ( !startedJump && CurrentSpeed > 0 )
			ApplyGravity();
	}

	void ProcessCharacterRotation(){
		if ( PTransform == null )
			return;

		if ( processCharRotation ){
			Vector3 EulerRotation = new Vector3(0, cameraX * -0.8f, 0);
			PTransform.localEulerAngles = EulerRotation;
		}
	}
	
	/// <summary>
	/// Outside turn-in-place, forward speed eases 9% of the gap per frame and snaps to zero inside
	/// ±0.01; for example 1.0 with no input becomes 0.91, then 0.828. When turning in place the raw
	/// axis is used.
	/// </summary>
	void ApplySpeed(){
		float ax = UnitySampleAssets.CrossPlatformInput.CrossPlatformInputManager.GetAxis("VerticalChar") ;

		if ( !CanTurn ){
			if ( ax != 0 )
				CurrentSpeed = Mathf.Lerp(CurrentSpeed, ax, 0.09f);
			else if ( CurrentSpeed < -0.01f || CurrentSpeed > 0.01f)
				CurrentSpeed = Mathf.Lerp(CurrentSpeed, 0, 0.09f);
			else
				CurrentSpeed = 0;
		}
		else
			CurrentSpeed = ax;
		
		// Sideways speed eases 20% per frame and TurnRate below eases 10% per frame toward the
		// mouse axis.
		CurrentHorizontalSpeed = Mathf.Lerp(CurrentHorizontalSpeed, UnitySampleAssets.CrossPlatformInput.CrossPlatformInputManager.GetAxis("HorizontalChar"), 0.2f);		
		
		// Update Animator
		PAnimator.SetFloat("VerticalSpeed", CurrentSpeed);
		PAnimator.SetFloat("HorizontalSpeed", CurrentHorizontalSpeed);

		TurnRate = Mathf.Lerp(TurnRate, UnitySampleAssets.CrossPlatformInput.CrossPlatformInputManager.GetAxis("Mouse X"), 0.1f);
		PAnimator.SetFloat("TurnRate", TurnRate);

		if ( PAnimator.GetBool("Crouch") != IsCrouched)
			PAnimator.SetBool("Crouch", IsCrouched);
	}
	void ApplyGravity(){
		
		// In the Fall state the force keeps the current X velocity and pushes forward by
		// CurrentSpeed*3; with GravityForce 70 and CurrentSpeed 1 the vector is (70·vx, -70, 210),
		// applied once in world space and once relative to the body.
		if ( currentStateInfoTag(0) == FallHashTag ){

			Vector3 dir = new Vector3( PRigidBody.velocity.x, -1, CurrentSpeed * 3 );
			PRigidBody.AddForce(dir * GravityForce);
			PRigidBody.AddRelativeForce(dir * GravityForce);
		}
		else {

			Vector3 dir = new Vector3( 0, -1, 0 );
			PRigidBody.AddForce(dir * GravityForce);
			if ( CurrentSpeed > 0 )
				PRigidBody.AddRelativeForce(dir * GravityForce);
		}
	}

	/// <summary>
	/// wasFalling latches on the first airborne frame (unless rolling) and stays set until the
	/// Land-tagged state is reached; landed makes sure the Land bool is raised only once per fall.
	/// </summary>
	void FallLand(){
		bool fall = false;
		if ( !IsGrounded && currentStateInfoTag(0) != RollHashTag){
			landed=false;
			fall=true;
		}
		if ( fall && !wasFalling )
			wasFalling = true;

		
		// Fall
		if ( PAnimator.GetBool("Fall") != fall)
			PAnimator.SetBool("Fall", fall );

		// Land
		if ( wasFalling && IsGrounded){
			if ( !landed && !PAnimator.GetBool("Land") ){
				landed = true;
				PAnimator.SetBool("Land", true);
				
			}

			if ( currentStateInfoTag(0) == LandHashTag ){
				PAnimator.SetBool("Land", false);
				wasFalling = false;
			}
		}
	}

	bool btnFire2State = false;
	/// <summary>
	/// Each call flips the aim request, so it acts as a toggle rather than a hold.
	/// </summary>
	public void btnFire2PressState(){
			btnFire2State = !btnFire2State;
		
	}

	void HandleInput(){
		if ( IsDead ) return;
		// Aiming or holding a grenade is allowed only with a weapon, on the ground and outside
		// vault, cover, roll and heal states; otherwise crouch, aim and grenade are all cleared.
		if ( btnFire2State && WeaponId > 0 && !wasFalling && IsGrounded && !isPassingOver && !IsInCover && currentStateInfoTag(0) != RollHashTag && !isRolling && currentStateInfoTag(2) != HealHashTag && currentStateInfoTag(0) != CoverHashTag ){
		
			if ( Input.GetKeyDown(KeyCode.C) )
				IsCrouched = !IsCrouched;
			
			if ( PWController.CurrentSelectedWeapon != null && PWController.CurrentSelectedWeapon.BulletType != TPSA_BulletType.Type.Melee ) {
				if ( Input.GetMouseButtonDown(2) )
					if ( PWController.CurrentSelectedWeapon.UseScope )
						PWController.ActivateScope = !PWController.ActivateScope;

				// A grenade weapon replaces aiming with holding the grenade, which in turn enables
				// the arc preview in Update.
				if ( PWController.CurrentSelectedWeapon.BulletType == TPSA_BulletType.Type.Grenade ){
					IsAimed = false;
					IsHoldingGrenade = true;
				}
				else {
					IsHoldingGrenade = false;
					IsAimed = true;
				}
				
			}
			else {
				IsHoldingGrenade = false;
				IsAimed = false;
			}
		}
		else {
			IsCrouched = false;
			IsAimed = false;
			IsHoldingGrenade = false;
		}


		if ( PWController.CurrentSelectedWeapon != null &&  ( PWController.CurrentSelectedWeapon.BulletType == TPSA_BulletType.Type.Melee || PWController.CurrentSelectedWeapon.BulletType == TPSA_BulletType.Type.Grenade))
			UseMelee = true;
		else 
			UseMelee = false;


		// Crouching only survives while aiming.
		if ( !IsAimed )
			IsCrouched = false;
		// Aim
		if ( IsAimed && !IsInCover && !PWController.ReachMinimumDistance && UnitySampleAssets.CrossPlatformInput.CrossPlatformInputManager.GetButton("Fire1") && currentStateInfoTag(0) != RollHashTag && currentStateInfoTag(0) != CoverHashTag && currentStateInfoTag(2) != HealHashTag ){

			// Fire rate: with ShootTimeout 0.1 and a shot at 5.0 s, the next shot is accepted
			// after 5.1 s. An empty magazine reloads when boxes remain, else the call goes to
			// WhileShooting.
			if ( PWController.CurrentSelectedWeapon.BulletsLeft > 0 ){

				if ( lastShootTime < Time.time ){
					lastShootTime = Time.time + PWController.CurrentSelectedWeapon.ShootTimeout;
					PWController.WhileShooting();
					IsShooting = true;
				}
			}
			else {
				IsShooting = false;
				if ( PWController.CurrentSelectedWeapon.BulletBoxCount > 0 ){
					Debug.Log("Reload");
					PWController.WhileReloading();
				}
				else
					PWController.WhileShooting();
			}

		}
		else {
			IsShooting = false;

			if ( !IsAimed && PWController.CurrentSelectedWeapon != null && UseMelee && UnitySampleAssets.CrossPlatformInput.CrossPlatformInputManager.GetButton("Fire1") ){
				if ( PWController.CurrentSelectedWeapon.BulletType == TPSA_BulletType.Type.Grenade ){
					// A throw starts only once per timeout and not while the Grenade state is
					// already playing; the actual release is delayed by waitThrowGrenade.
					if ( lastShootTime < Time.time && IsHoldingGrenade ){
						if ( currentStateInfoTag(0) != GrenadeHashTag ){
							lastShootTime = Time.time + PWController.CurrentSelectedWeapon.ShootTimeout;
							IsAttacking = true;
							StartCoroutine( waitThrowGrenade() );
						}
					}
					else
						IsAttacking = false;
				}
				else {
					IsAttacking = true;
				}
			}
			else 
				IsAttacking = false;
		}



		if ( PAnimator.GetBool("UseMelee") != UseMelee )
			PAnimator.SetBool("UseMelee", UseMelee );

		// Shoot
		if ( IsHoldingGrenade ){
			if ( PAnimator.GetBool("Shoot") != IsAttacking)
				PAnimator.SetBool("Shoot", IsAttacking);
		}
		else {
			if ( PAnimator.GetBool("Shoot") != IsShooting)
				PAnimator.SetBool("Shoot", IsShooting);
		}
		
		
		// Attack
		if ( PAnimator.GetBool("Attack") != IsAttacking )
			PAnimator.SetBool("Attack", IsAttacking);


		// Heal
		if ( PAnimator.GetBool("Heal") != IsHealing )
			PAnimator.SetBool("Heal", IsHealing );


		if(UnitySampleAssets.CrossPlatformInput.CrossPlatformInputManager.GetButtonDown("1")){
			PWController.SelectPrevWeapon();
		}
		if(UnitySampleAssets.CrossPlatformInput.CrossPlatformInputManager.GetButtonDown("2")){
			PWController.SelectNextWeapon();
		}

		
		// Action
		if(UnitySampleAssets.CrossPlatformInput.CrossPlatformInputManager.GetButtonDown("E")){
		
			// Pick Object
			if ( CanPickup  && canInteract() ){
				PickObject();
			}


			// Jump Over
			if ( canInteract() ){
					StepOver();
			}
		}
		if ( UnitySampleAssets.CrossPlatformInput.CrossPlatformInputManager.GetButtonDown("X") && canInteract() ){
			Cover();
		}
		// Cover Out Aim ele
		if ( IsInCover ){

			// At a cover edge W leaves cover and Jump leaves with an evade toward the sideways
			// input; away from an edge only S leaves.
			if ( reachCoverLimit ) {

				// Evade OverWall
				if (CurrentHorizontalSpeed != 0){

					if ( Input.GetKeyDown(KeyCode.W) )
						Uncover(false);
					else if ( UnitySampleAssets.CrossPlatformInput.CrossPlatformInputManager.GetButtonDown("Jump") )
						Uncover(true);
				}
				else {

					if ( Input.GetKeyDown(KeyCode.W) )
						Uncover(false);

					if ( UnitySampleAssets.CrossPlatformInput.CrossPlatformInputManager.GetButtonDown("Jump") )
						Uncover(true);

				}

			}
			else {
				if ( Input.GetKeyDown(KeyCode.S) )
					Uncover(false);

			}
		}
		
		
		
		// Heal
		if ( UnitySampleAssets.CrossPlatformInput.CrossPlatformInputManager.GetButtonDown("G") && canInteract() ){
			Heal();
		}

		
		
		
		
		// Roll			
		if ( UnitySampleAssets.CrossPlatformInput.CrossPlatformInputManager.GetButtonDown("Jump") && canInteract() ){
			Roll();
		}


		// Turn
		if ( !IsAimed ){
			// Turning in place needs mouse movement, no attack and both speeds within ±0.1; moving
			// backward while holding LeftShift also allows it.
			if ( TurnRate != 0 && !IsAttacking && ( CurrentSpeed < 0.1f && CurrentSpeed > -0.1f) && ( CurrentHorizontalSpeed < 0.1f && CurrentHorizontalSpeed > -0.1f ) )
				CanTurn = true;
			else {
				if ( CurrentSpeed < 0 && Input.GetKey(KeyCode.LeftShift) )
					CanTurn = true;
				else
					CanTurn = false;				
			}
		}
		else
			CanTurn = false;
	}
	/// <summary>
	/// A ray 0.5 units forward from chest height must hit a surface; the body then faces the wall
	/// by taking the negated surface normal as its forward.
	/// </summary>
	void Cover(){
		if ( IsInCover )
			return;

		setPlayerPoints();

		if ( Physics.Raycast( pMiddle , PTransform.forward, out coverHit, 0.5f )) {

			PTransform.forward = -coverHit.normal;
			processCharRotation = false;
			PCamera.SetFreeRotation(true);
			IsInCover = true;
			// StartCover is a one-shot trigger cleared by WaitStartCover once the
			// StartCover-tagged state plays.
			PAnimator.SetBool("StartCover", true);
			PAnimator.SetBool("InCover", true);
			PAnimator.SetInteger("EvadeSide", 0);
		
		}

	}
	/// <summary>
	/// wasUncovering keeps LimitCoverMovement off and lets WaitUncover hand rotation back to the
	/// camera after 15% of the Cover-tagged state.
	/// </summary>
	void Uncover(bool Evade){

		if ( !IsInCover )
			return;
		
		wasUncovering = true;
		IsInCover = false;
		int evadeSide = 0;
		if ( Evade ){
			// Evade side needs sideways speed beyond ±0.1; anything smaller leaves side 0.
			if (CurrentHorizontalSpeed > 0.1f)
				evadeSide=1;
			if (CurrentHorizontalSpeed < -0.1f)
				evadeSide=-1;
		}
		PAnimator.SetInteger("EvadeSide", evadeSide);
		PAnimator.SetBool("InCover", false);
	}
	void WaitStartCover(){
		if ( !IsInCover || IsDead) return;

		if ( StartCoverHashTag == currentStateInfoTag(0) ){

			// Vertical speed is damped toward zero with a 5 s damp time while entering cover.
			PAnimator.SetFloat("VerticalSpeed", 0, 5, Time.deltaTime);
			if ( PAnimator.GetBool("StartCover") ) {
				PAnimator.SetBool("StartCover", false);
			}
		}
	}
	void WaitUncover(){
		if ( IsInCover || !wasUncovering || IsDead) return;
		if ( CoverHashTag == currentStateInfoTag(0) ){
			
			float animTime = currentAnimationTime(0);
			if ( animTime > 0.15f){
				wasUncovering = false;
				processCharRotation = true;
				PCamera.SetFreeRotation(false);
			}
			
		}
	}

	void LimitCoverMovement(){
		
		if ( !IsInCover || wasUncovering ) return;

	
		
		// Side probes start 0.9 units to each side and 0.8 up and look 1 unit forward; a miss
		// means the wall ends on that side.
		Vector3 right = PTransform.position + PTransform.right * 0.9f;
		right.y +=0.8f;
		Vector3 left = PTransform.position + -PTransform.right * 0.9f;
		left.y +=0.8f;
		
		bool limit = false;
		RaycastHit hit;
		if (!Physics.Raycast(right, PTransform.forward, out hit, 1.0f)) {		
			limit = true;
			
			PAnimator.SetFloat("HorizontalSpeed", 0, 0.9f, Time.deltaTime);
			PAnimator.SetInteger("CoverSide", 1);

			// Moving back away from the edge clears the limit so the character can slide off it;
			// the left probe runs second and wins when both miss.
			if ( CurrentHorizontalSpeed < -0.05f )
				limit = false;
		} 
		if (!Physics.Raycast(left, PTransform.forward, out hit, 1.0f)) {
			
			limit = true;
			
			PAnimator.SetFloat("HorizontalSpeed", 0, 0.9f, Time.deltaTime);
			PAnimator.SetInteger("CoverSide", -1);
			if ( CurrentHorizontalSpeed > 0.05f )
				limit = false;
		}

		setPlayerPoints();
		if ( Physics.Raycast( pMiddle , PTransform.forward, out coverHit, 1.5f )) {

			// Distance is measured from the transform origin, not the ray origin, so it includes
			// pMiddle's height above the pivot; beyond 2.778 the body creeps toward the wall at
			// 1.2 units per second.
			float distanceFromPlayer = Vector3.Distance( PTransform.position, coverHit.point );
			if ( distanceFromPlayer > 2.778f )
				PTransform.Translate( new Vector3(0,0, 1.2f ) * Time.deltaTime);
		}

		if ( !limit ){
			PAnimator.SetInteger("CoverSide", 0);


		}
		
		

		
		reachCoverLimit = limit;
		

	}

	IEnumerator waitThrowGrenade(){
		// Release happens 0.09 s after the throw starts, so it lines up with the animation rather
		// than the button press.
		yield return new WaitForSeconds( 0.09f );
		ThrowGrenade();
	}

	void ThrowGrenade(){
		PWController.WhileShooting();
	}

	public Vector3 GetStartingVelocity(){
		return startingVelocity;
	}

	/// <summary>
	/// Samples up to 180 fixed physics steps (3.6 s at a 0.02 s step) and raycasts between
	/// consecutive points; the first hit ends the line there, trimming the vertex count to i + 1.
	/// </summary>
	void UpdatePredictionLine(){
		const int segmentCount = 180;
		PredictionLine.SetVertexCount(segmentCount);
		Vector3 prevPos = PCamera.LookAt.position;
		for( int i = 0; i < segmentCount; i++){
			Vector3 pointPos = GetTrajectoryPoint( PCamera.LookAt.position, startingVelocity, i, 1.0f, new Vector3(0.0f, -9.8f, 0.0f) );
			Vector3 direction = pointPos - prevPos;
			direction.Normalize();
			float distance = Vector3.Distance( pointPos, prevPos);
			RaycastHit hit = new RaycastHit();
			if(Physics.Raycast( prevPos, direction, out hit, distance) ) {
				
				PredictionLine.SetPosition(i, hit.point);
				PredictionLine.SetVertexCount(i + 1);
				break;
			}
			prevPos = pointPos;
			PredictionLine.SetPosition( i, pointPos);
		}
	}

	Vector3 GetTargetPosition(){
		// Aim target offset by 1.8 on every world axis.
		return new Vector3( PCamera.AimTarget.position.x + 1.8f, PCamera.AimTarget.position.y +1.8f, PCamera.AimTarget.position.z +1.8f );
	}
	/// <summary>
	/// Position after n fixed steps when velocity is updated before position each step: p + n·v·dt
	/// + (n²+n)/2·g·dt², where (n²+n)/2 is the sum 1+…+n of gravity increments.
	/// </summary>
	Vector3 GetTrajectoryPoint( Vector3 startingPosition, Vector3 initialVelocity, float timestep, float lob, Vector3 gravity){
		float physicsTimestep = Time.fixedDeltaTime;
		Vector3 stepVelocity = initialVelocity * physicsTimestep;
		Vector3 stepGravity = gravity * physicsTimestep * physicsTimestep;
		return startingPosition + ( timestep  * stepVelocity) + ( ( timestep * timestep + timestep ) * stepGravity / 2 ) ;
	}
	/// <summary>
	/// Inverts GetTrajectoryPoint for the velocity that reaches the target after n = lob·ceil(1/dt)
	/// steps. With dt 0.02 and lob 0.75, n = 37.5, (n²+n)/2 = 721.875 and g·dt² = -0.00392, so the
	/// Y velocity gains about 2.83/37.5/0.02 ≈ 3.77 units per second of lift.
	/// </summary>
	public static Vector3 GetTrajectoryVelocity( Vector3 startingPosition, Vector3 targetPosition, float lob, Vector3 gravity){
		float physicsTimestep = Time.fixedDeltaTime;
		float stepCount = Mathf.Ceil( 1.0f / physicsTimestep );
		float timestep = lob * stepCount;
		Vector3 stepGravity = physicsTimestep * physicsTimestep * gravity;
		Vector3 requiredStepVelocity = ( startingPosition + ( ( timestep* timestep + timestep ) * stepGravity  ) / 2 - targetPosition ) * -1.0f /timestep; 
		requiredStepVelocity /= physicsTimestep;
		return requiredStepVelocity;
	}

	/// <summary>
	/// Rolling with sideways input drops aim and the weapon hold and rolls to that side; without it
	/// the roll uses side 0.
	/// </summary>
	void Roll(){
		if ( isRolling || IsInCover )
			return;

		int side = 0;
		isRolling = true;
		RollingStarted = isRolling;

		if ( CurrentHorizontalSpeed != 0 ){
			IsAimed = false;
			IsHoldingWeapon = false;

			if ( CurrentHorizontalSpeed < -0.1f)
				side = -1;
			else if (CurrentHorizontalSpeed > 0.1f)
				side = 1;
		}

		IsInCover = false;
		PAnimator.SetInteger("RollSide", side );

		// Roll
		PAnimator.SetBool("Roll", isRolling);

	}
	/// <summary>
	/// RollingStarted stays true from the request until the Roll-tagged state starts, so
	/// WeaponCheck keeps the weapon lowered through the transition.
	/// </summary>
	void WaitRoll(){
		if ( isRolling && currentStateInfoTag(0) == RollHashTag ){
			isRolling = false;
			PAnimator.SetBool("Roll", isRolling);
			RollingStarted = false;
		}
		else if ( isRolling ){
			RollingStarted = true;
		}
	}

	
	/// <summary>
	/// The obstacle check also turns the body to face it, so camera-driven rotation is suspended
	/// until StepOverEnd.
	/// </summary>
	void StepOver(){
		if ( isPassingOver ) return;
		bool StepedOverOrPassedOver = CheckOrPassOverObstacle();

		if ( !StepedOverOrPassedOver  ) return;

		processCharRotation = false;
		PCamera.SetFreeRotation(true);
		isPassingOver = StepedOverOrPassedOver;
		PAnimator.SetBool(jumpType, StepedOverOrPassedOver);
	}
	bool CheckOrPassOverObstacle(){
		if ( isPassingOver )
			return false;
		
		RaycastHit hit;
		float distance = 1f;

		float localScaleY = PTransform.lossyScale.y;
		float splitLocalScale = localScaleY / 2;

		setPlayerPoints();

		// Only obstacles carrying a TPSA_JumpObject at knee height within 1 unit qualify.
		if (Physics.Raycast(pDown, PTransform.forward, out hit, distance)) {
			
			if ( hit.collider == null ) return false;

			TPSA_JumpObject jumpID = hit.transform.GetComponent<TPSA_JumpObject>();
			if ( jumpID == null ) return false;

			string jumpType = Enum.GetName( typeof( TPSA_Jump.Type ), jumpID.JumpType );
			jumpID = null;

			if ( jumpType.Length > 1 ){

				Transform hitTransform = hit.transform;
				// The normal is saved because the later raycasts reuse hit.
				Vector3 obstacleNormal = hit.normal;

				float obstacleScaleY = hitTransform.lossyScale.y / 2;
				// Target height is half the body scale minus half the obstacle scale above the
				// pivot; with both scales 1 it is the current Y, then +0.8 for JumpOver or +0.2
				// for StepUp.
				jumpHeight = splitLocalScale - obstacleScaleY;
				jumpHeight = PTransform.position.y + jumpHeight;
				this.jumpType = jumpType;

				// JumpOver and StepUp need clear space at chest height; JumpWall needs chest
				// height blocked and head height clear.
				bool upperBodyHit = Physics.Raycast(pMiddle, PTransform.forward, out hit, distance);
				if ( !upperBodyHit && this.jumpType == "JumpOver" ){
					jumpHeight += 0.8f;
					PTransform.forward = -obstacleNormal;
					return true;
				}
				else if ( !upperBodyHit && this.jumpType == "StepUp"){
					jumpHeight += 0.2f;
					PTransform.forward = -obstacleNormal;
					return true;
				}

				bool jumpWallHit = Physics.Raycast(pTop, PTransform.forward, out hit, distance);
				if ( !jumpWallHit && upperBodyHit && this.jumpType == "JumpWall" ){
					PTransform.forward = -obstacleNormal;
					return true;
				}
				

			}
		}

		return false;
	}
	/// <summary>
	/// Runs every frame the Jump-tagged state plays: lifts the body, marks the jump as started
	/// (StepUp waits for the clip to advance), clears the trigger bool and checks for the end.
	/// </summary>
	void WaitStepOver(){
		
		if ( currentStateInfoTag(0) == JumpHashTag ){
			ApplyJumpHeight();

			if ( !startedJump ){
				if ( jumpType == "StepUp" ){
					float animTime = currentAnimationTime(0);
					if ( animTime > 0 )
						startedJump = true;
				}
				else
					startedJump = true;
			}
			isPassingOver = true;
			PAnimator.SetBool(jumpType, false);

			StepOverEnd();
		}
	}
	void ApplyJumpHeight(){
		float animTime = currentAnimationTime(0);
		// Only the first 10% of the clip lifts the body, 9% of the remaining gap per frame.
		if ( animTime > 0 && animTime < 0.1f)  {
			Vector3 target = new Vector3(PTransform.position.x, jumpHeight, PTransform.position.z );
			PTransform.position = Vector3.Lerp( PTransform.position, target, 0.09f);
		}
	}
	void StepOverEnd(){
		if ( currentStateInfoTag(0) == JumpHashTag ){

			float animTime = currentAnimationTime(0);
			// The collider is shrunk during the first 30% so it clears the obstacle, and restored
			// after 60% together with camera rotation.
			if ( animTime > 0 && animTime < 0.3f )
				PCollider.height = 0.15f;

			if ( animTime > 0.6f ){
				if ( isPassingOver )
					isPassingOver = false;

				PCollider.height = oldColliderHeight;
				processCharRotation = true;
				PCamera.SetFreeRotation(false);
			}
		}
	}

	public void SetPickObject( TPSA_PickObject obj ){
		// Offers are ignored mid-pickup, and a null offer keeps the previous object.
		if ( isPickingObject )
			return;

		if ( obj != null ){
			objectToPickup = obj;
		}

	}
	void PickObject(){

		if ( !CanPickup )
			return;

		
		string pos = "Down";
		if ( objectToPickup != null ){

			 // The Animator bool is "Pick" plus the object's position name, matching the PickDown,
			 // PickMiddle and PickUp bools that WaitPickObject clears.
			 pos = Enum.GetName( typeof( TPSA_PickPosition.Position ), objectToPickup.PickPosition );
			
			if ( !PAnimator.GetBool( "Pick" + pos ) )
				PAnimator.SetBool("Pick" + pos, true);
		} 

	}

	void WaitPickObject(){

		if ( currentStateInfoTag(0) == PickObjectHashTag ){

			isPickingObject = true;

			// Close
			PAnimator.SetBool("PickDown", false);
			PAnimator.SetBool("PickMiddle", false);
			PAnimator.SetBool("PickUp", false);

			PickUpEnd();
		}
		else if ( isPickingObject){
			isPickingObject=false;
		}

	}
	void PickUpEnd(){
		// Past 42% of the pickup clip the item is applied and destroyed; objectToPickup is nulled
		// so later frames of the same clip only reset CanPickup.
		if ( currentStateInfoTag(0) == PickObjectHashTag && currentAnimationTime(0) > 0.42f ){

			if ( objectToPickup != null && objectToPickup.type == TPSA_Object.Type.Weapon ){
				PWController.DeactivateAllWeapons();
				PWController.PickUpWeapon( objectToPickup.WeaponId );
				Destroy(objectToPickup.gameObject);
			}
			else if ( objectToPickup != null ){
				
				if ( objectToPickup.type == TPSA_Object.Type.BulletBox ){
				
					PWController.PickBulletBox( objectToPickup.Quantity, objectToPickup.BulletType );
				}
				
				Destroy(objectToPickup.gameObject);
			}

			
			CanPickup = false;
			objectToPickup = null;
		}
	}

	void Heal(){

		// No heal when out of bandages or already at full health; wasHealing blocks a second
		// request during the same heal.
		if ( Bandages <=0 || Health == MaxHealth )
			return;

		if ( wasHealing )
			return;

		wasHealing = true;

		IsHealing = true;

	}
	void WaitHeal(){

		// Entering the Heal-tagged state on layer 2 clears the request; the bandage is spent once
		// after 53% of the clip, since wasHealing is cleared right after.
		if ( currentStateInfoTag(2) == HealHashTag ){
			IsHealing = false;

			float animTime = currentAnimationTime(2);
			if ( animTime > 0.53f ){
				if ( wasHealing )
					UseBandage();

				wasHealing = false;
			}
			else 
				wasHealing = true;
		}
	}
	void UseBandage(){
		if ( Bandages > 0 ){
			Bandages --;
			// Restores half of MaxHealth, capped; for example 70 of 100 becomes 100 and Bandages
			// drops by one.
			Health += MaxHealth / 2;
			if ( Health > MaxHealth )
				Health = MaxHealth;
		}
	}


	void WeaponCheck(){
		
		// Weapon 0 tells the Animator to lower the weapon while busy or rolling.
		if ( !canInteract() || currentStateInfoTag(0) == RollHashTag)
			PAnimator.SetInteger("Weapon", 0 );
		else if ( PAnimator.GetInteger("Weapon") != WeaponId )		
			PAnimator.SetInteger("Weapon", WeaponId );

		// The arm IK is only switched on when every busy state is clear and the weapon has a
		// left-hand IK target.
		if ( WeaponId > 0 && currentStateInfoTag(1) != NoWeaponHashTag && !isPickingObject && !isPassingOver && !wasFalling && IsGrounded && !wasHealing && currentStateInfoTag(2) != HealHashTag && !RollingStarted && currentStateInfoTag(0) != RollHashTag  ) {
			if ( PWController.CurrentSelectedWeapon != null && PWController.CurrentSelectedWeapon.LeftHandIK != null )
				IsHoldingWeapon = true;
			else
				IsHoldingWeapon = false;
		}
		else
			IsHoldingWeapon = false;

		
		if ( PAnimator.GetBool("CantAim") != PWController.ReachMinimumDistance ){
			PAnimator.SetBool("CantAim", PWController.ReachMinimumDistance );
		}
			

	}
	bool canInteract(){
		if ( IsDead ) return false;
		// State tags are checked as well as flags, so interaction stays blocked in frames where
		// the animator is already in a pickup or heal state.
		if ( isPickingObject || isPassingOver || wasFalling || !IsGrounded || wasHealing || IsHealing )
			return false;
		if ( currentStateInfoTag(0) == PickObjectHashTag ||  currentStateInfoTag(2) == HealHashTag )
			return false;

		return true;
	}
	int currentStateInfoTag(int layer){
		return PAnimator.GetCurrentAnimatorStateInfo(layer).tagHash;
	}
	/// <summary>
	/// normalizedTime counts loops in its integer part, so thresholds like &gt; 0.6 also hold on
	/// later loops.
	/// </summary>
	float currentAnimationTime(int layer){
		return PAnimator.GetCurrentAnimatorStateInfo(layer).normalizedTime;
	}
	public void HitEnemyWithMelee( GameObject gm, RaycastHit hit ){
		// Melee hits count only while attacking or once fully inside the Attack-tagged state, not
		// during its transition.
		if ( IsAttacking || (currentStateInfoTag(0) == AttackHashTag &&  !PAnimator.IsInTransition(0)))
			PWController.MeleeAttack(gm, hit);
	}

	public void ReceiveDamage( TPSA_Damage dmg ){
		
		if ( IsDead ) return;
		// Damage is ignored while the Hit-tagged state plays.
		if ( currentStateInfoTag(0) == HitHashTag ) return;
		
		if ( Health > 0 ){

			Health -= dmg.Damage;
			// The reversed ray direction is turned into local space, jittered by up to 0.2 and
			// flattened; an attacker in front gives positive Z and HitSide 1, one behind gives -1,
			// and exactly zero keeps 1.
			Vector3 vec = -dmg.ray.direction;
			
			vec = PTransform.InverseTransformDirection(vec);
			vec += UnityEngine.Random.insideUnitSphere * 0.2f;
			vec.y = 0;
			vec = vec.normalized;
			
			float z = vec.z;
			int hitSide = 1;
			if ( z > 0 )
				hitSide = 1;
			else if ( z < 0 )
				hitSide = -1;
			
			if ( !PAnimator.GetBool("GetHit") && currentStateInfoTag(0) != HitHashTag){
				PAnimator.SetInteger("HitSide", hitSide);
				PAnimator.SetBool("GetHit", true);
			}

			if ( Health <= 0 )
				Die();
		}
		else
			Die();
	}

	void WaitHit(){
		if ( currentStateInfoTag(0) == HitHashTag ){
			// A hit cancels grenade, aim, pending heal, attack and cover, and clears the GetHit
			// trigger so it fires once per hit.
			IsHoldingGrenade = false;
			IsAimed = false;
			wasHealing = false;
			wasUncovering = false;
			IsAttacking = false;
			IsInCover = false;
			processCharRotation = true;
			PCamera.SetFreeRotation(false);

			PAnimator.SetBool("Grenade", false);
			PAnimator.SetBool("StartCover", false);
			PAnimator.SetBool("InCover", false);
			PAnimator.SetBool("GetHit", false);

		}
	}

	void Die(){
		if ( !IsDead ){
			IsDead = true;
			// Update no longer runs once the character is disabled below, so the camera is released here.
			PCamera.CanControll = false;

		// The ragdoll copies each bone's pose by matching transform names against the character's,
		// taking the first match.
		GameObject rag = (GameObject)Instantiate(RagDoll, PTransform.position, PTransform.rotation);

		Transform[] ragdollBones = rag.GetComponentsInChildren<Transform>();  
		Transform[] characterBones = PTransform.GetComponentsInChildren<Transform>();  

		for (int i = 0; i < ragdollBones.Length; i++) {
			for (int j = 0; j < characterBones.Length; j++) {
				if (characterBones[j].name.CompareTo(ragdollBones[i].name) == 0) {
					ragdollBones[i].position = characterBones[j].position;
					ragdollBones[i].rotation = characterBones[j].rotation;
					break; // we found this ragdoll bone among the character bones, so continue with the next one
				}
			}
		}
		gameObject.SetActive(false);
		}
	}
}
