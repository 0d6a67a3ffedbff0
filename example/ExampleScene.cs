/*
 * Build lays out a small test range around the origin through the helpers below, which make bare
 * objects, sized boxes, placeholder prefabs and clips, pickups, projectiles and weapon slots.
 * Components are wired by direct assignment, so a value must exist before it is copied: the
 * skeleton before the aim and arm solvers, the camera's AimTarget before the aim controller, and
 * the weapons before the player controller. Build leaves Player, Menu, Target and Buttons in
 * static fields for the host loop, and every scenery box has its bottom on the floor's top at y 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds scene 0 in code: what the Unity scene and the animator controller asset would hold, with
/// blank placeholders for prefabs, textures and clips. The player drops onto the floor at the origin,
/// facing +z: the target ahead, the jump object to the right, the cover wall to the left and the
/// pickups at its feet.
/// </summary>
public static class ExampleScene {

	/// <summary>
	/// Layer 8; the player gets it as the mask 1 &lt;&lt; 8 = 256.
	/// </summary>
	public const int WalkableLayer = 8;

	// The UI buttons by the name that click:Name types, wired to their methods.
	public static readonly Dictionary<string, Action> Buttons = new Dictionary<string, Action>();
	public static TPSA_PlayerController Player;
	public static Sample Menu;
	public static Target Target;

	/// <summary>
	/// Handed to StandInHost.Start. A second call would duplicate every object and repoint the
	/// static fields, while the Buttons indexer overwrites its entries rather than throwing.
	/// </summary>
	public static void Build () {
		// A slab 1 thick centred at y -0.5 spans y -1 to 0, so its top is the ground.
		Box( "Floor", null, new Vector3( 0, -0.5f, 0 ), new Vector3( 100, 1, 100 ) ).layer = WalkableLayer;

		// Height 6 centred at 3 puts it on y 0 to 6, with its front face at z 9.75.
		GameObject target = Box( "Target", null, new Vector3( 0.7f, 3, 10 ), new Vector3( 4, 6, 0.5f ) );
		// Metal is HitTags[0] below, so hits here select MetalHit and Sparks.
		target.tag = "Metal";
		target.AddComponent<Rigidbody>().mass = 20;
		Target = target.AddComponent<Target>();
		// Spans x -0.95 to -0.45 and y 0 to 2.5; Concrete selects ConcreteHit and Dust.
		Box( "CoverWall", null, new Vector3( -0.7f, 1.25f, 0.75f ), new Vector3( 0.5f, 2.5f, 2.5f ) ).tag = "Concrete";
		Box( "JumpObject", null, new Vector3( 0.95f, 0.5f, 0 ), new Vector3( 0.5f, 1, 2 ) ).AddComponent<TPSA_JumpObject>().JumpType = TPSA_Jump.Type.JumpOver;

		// Id 4 matches the knife slot's WeaponId, and that slot starts with HasWeapon false.
		Pickup( "KnifePickup", TPSA_Object.Type.Weapon, TPSA_PickPosition.Position.Down ).WeaponId = 4;
		// Both pickups are unit trigger boxes at the origin, overlapping the player's start.
		TPSA_PickObject ammo = Pickup( "RifleAmmoPickup", TPSA_Object.Type.BulletBox, TPSA_PickPosition.Position.Middle );
		ammo.BulletType = TPSA_BulletType.Type.Rifle;
		ammo.Quantity = 3;

		GameObject sounds = Make( "Sounds", null, Vector3.zero );
		TPSA_Sounds soundList = sounds.AddComponent<TPSA_Sounds>();
		soundList.FxAudios = new[] { Clip( "Ricochet" ) };
		soundList.HitTags = new[] { "Metal", "Concrete" };
		soundList.HitAudios = new[] { Clip( "MetalHit" ), Clip( "ConcreteHit" ) };
		TPSA_HitParticle particles = Make( "HitParticles", null, Vector3.zero ).AddComponent<TPSA_HitParticle>();
		// The same array object as HitTags, so Particles must follow its order, and a change to
		// one is a change to both.
		particles.Tags = soundList.HitTags;
		particles.Particles = new[] { Prefab( Make( "Sparks", null, Vector3.zero ) ), Prefab( Make( "Dust", null, Vector3.zero ) ) };

		// The player
		GameObject player = Make( "Player", null, new Vector3( 0, 2, 0 ) );
		CapsuleCollider capsule = player.AddComponent<CapsuleCollider>();
		capsule.center = new Vector3( 0, 1, 0 );
		capsule.radius = 0.3f;
		// The controller applies its own gravity.
		player.AddComponent<Rigidbody>().useGravity = false;
		StandInHost.SetController( player.AddComponent<Animator>(),
			new StandInHost.State( "Heal", "Heal", 2 ),
			new StandInHost.State( "JumpOver", "Jump" ), new StandInHost.State( "StepUp", "Jump" ), new StandInHost.State( "JumpWall", "Jump" ),
			new StandInHost.State( "PickDown", "PickObject" ), new StandInHost.State( "PickMiddle", "PickObject" ), new StandInHost.State( "PickUp", "PickObject" ),
			new StandInHost.State( "Roll", "Roll" ), new StandInHost.State( "StartCover", "StartCover", 0, 0.25f ), new StandInHost.State( "InCover", "Cover" ),
			new StandInHost.State( "GetHit", "Hit" ), new StandInHost.State( "Fall", "Fall", 0, 0.5f ), new StandInHost.State( "Land", "Land", 0, 0.5f ),
			new StandInHost.State( "Attack", "Attack" ) );
		Transform[] bones = Skeleton( player.transform );
		Transform lookAt = Make( "LookAt", player.transform, new Vector3( 0, 2.2f, 0 ) ).transform;

		GameObject cameraObject = Make( "MainCamera", null, Vector3.zero );
		cameraObject.tag = "MainCamera";
		cameraObject.AddComponent<Camera>();
		TPSA_PlayerCamera playerCamera = cameraObject.AddComponent<TPSA_PlayerCamera>();
		playerCamera.LookAt = lookAt;
		// Created once and shared: the aim controller copies this Transform below, so it must be
		// set first.
		playerCamera.AimTarget = Make( "AimTarget", null, Vector3.zero ).transform;

		TPSA_AimController aim = player.AddComponent<TPSA_AimController>();
		aim.Character = player.transform;
		// Index 0 is the spine and 4 the right hand; 1 to 3 are the left arm for the IK solver.
		aim.Spine = bones[0];
		aim.RightHand = bones[4];
		aim.AimTarget = playerCamera.AimTarget;
		TPSA_IKArmSolver arm = player.AddComponent<TPSA_IKArmSolver>();
		arm.UpperArm = bones[1];
		arm.Forearm = bones[2];
		arm.Hand = bones[3];

		Transform weaponRoot = Make( "WeaponRoot", bones[4], new Vector3( 0.2f, 0.15f, 0.55f ) ).transform;
		// After the bullet type: 12 per magazine, 2 spare boxes of at most 4, 0.1 s between shots,
		// 25 damage, 50 power.
		TPSA_WeaponConfig rifle = Weapon( "Rifle", weaponRoot, 1, TPSA_FireType.Type.Raycast, TPSA_BulletType.Type.Rifle, 12, 2, 4, 0.1f, 25, 50 );
		rifle.UseScope = true;
		rifle.Accuracy = 0.01f;
		rifle.MuzzleFlash = Prefab( Make( "MuzzleFlash", null, Vector3.zero ) );
		rifle.Capsule = Box( "Casing", null, Vector3.zero, Vector3.one * 0.05f );
		rifle.Capsule.AddComponent<Rigidbody>();
		Prefab( rifle.Capsule );
		rifle.CapsuleForce = 20;
		TPSA_WeaponConfig launcher = Weapon( "Launcher", weaponRoot, 2, TPSA_FireType.Type.Physics, TPSA_BulletType.Type.Rocket, 3, 1, 3, 0.5f, 60, 30 );
		launcher.PhysicsFireObject = Projectile( "Rocket", 0.2f, false );
		launcher.PhysicsFireObjectPosition = launcher.MuzzleFlashPosition;
		TPSA_WeaponConfig grenade = Weapon( "Grenade", weaponRoot, 3, TPSA_FireType.Type.Trajectory, TPSA_BulletType.Type.Grenade, 3, 0, 3, 1, 80, 10 );
		grenade.PhysicsFireObject = Projectile( "GrenadeProjectile", 0.1f, true );
		// Grenades leave from the head-height LookAt point instead of a muzzle.
		grenade.PhysicsFireObjectPosition = lookAt;
		TPSA_WeaponConfig knife = Weapon( "Knife", weaponRoot, 4, TPSA_FireType.Type.Raycast, TPSA_BulletType.Type.Melee, 0, 0, 0, 0.5f, 30, 5 );
		knife.HasWeapon = false;

		TPSA_WeaponController weapons = player.AddComponent<TPSA_WeaponController>();
		weapons.Weapons = new[] { rifle, launcher, grenade, knife };
		weapons.WeaponRoot = weaponRoot;
		weapons.Crosshair = new Texture { name = "Crosshair" };
		weapons.ScopeTexture = new Texture { name = "Scope" };

		GameObject ragDoll = Prefab( Make( "RagDoll", null, Vector3.zero ) );
		Skeleton( ragDoll.transform );

		// Added last, so every reference assigned to it below already exists.
		Player = player.AddComponent<TPSA_PlayerController>();
		Player.Health = 50;
		Player.PCollider = capsule;
		Player.IKArmSolver = arm;
		Player.PWController = weapons;
		Player.PCamera = playerCamera;
		Player.RagDoll = ragDoll;
		Player.WalkableLayer = 1 << WalkableLayer;
		Player.PredictionLine = player.AddComponent<LineRenderer>();
		// Set after Player exists; the two controllers point at each other.
		weapons.PController = Player;

		// The menu and its buttons
		GameObject menu = Make( "Menu", null, Vector3.zero );
		Menu = menu.AddComponent<Sample>();
		Menu.text = Make( "ClickText", menu.transform, Vector3.zero ).AddComponent<Text>();
		Menu.txtRewarded = Make( "MoneyText", menu.transform, Vector3.zero ).AddComponent<Text>();
		Make( "StayAwake", null, Vector3.zero ).AddComponent<StayAwake>();
		// Keys are what click:Name names in an input line: click:Reward calls Menu.btnReward.
		Buttons["Aim"] = Player.btnFire2PressState;
		Buttons["Button"] = Menu.ButtonClick;
		Buttons["Reward"] = Menu.btnReward;
		// The ad zone set up in the ad service's dashboard
		UnityEngine.Advertisements.AdServiceStandIn.Zones = new[] { "rewardedVideoZone" };
	}

	/// <summary>
	/// The parent is set before the local position, so the position is relative to the parent, or
	/// to the world with null; in Unity, parenting afterwards would keep the world position
	/// instead.
	/// </summary>
	static GameObject Make ( string name, Transform parent, Vector3 localPosition ) {
		GameObject o = new GameObject( name );
		o.transform.parent = parent;
		o.transform.localPosition = localPosition;
		return o;
	}
	// A cube of that size, as Unity's primitive: the scale gives the size.
	static GameObject Box ( string name, Transform parent, Vector3 position, Vector3 size ) {
		// The default unit BoxCollider scales with the object; no caller parents anything under a
		// box, which would inherit the scale.
		GameObject o = Make( name, parent, position );
		o.transform.localScale = size;
		o.AddComponent<BoxCollider>();
		return o;
	}
	static GameObject Prefab ( GameObject o ) {
		StandInHost.Prefab( o );
		return o;
	}
	static AudioClip Clip ( string name ) {
		// 22050 mono samples at 44100 Hz make a half-second clip.
		return AudioClip.Create( name, 22050, 1, 44100, false );
	}
	static TPSA_PickObject Pickup ( string name, TPSA_Object.Type type, TPSA_PickPosition.Position position ) {
		GameObject o = Box( name, null, new Vector3( 0, 0.5f, 0 ), Vector3.one );
		// A trigger, so TPSA_PickObject's OnTriggerStay and OnTriggerExit run and the player
		// passes through.
		o.GetComponent<Collider>().isTrigger = true;
		TPSA_PickObject pick = o.AddComponent<TPSA_PickObject>();
		pick.type = type;
		pick.PickPosition = position;
		return pick;
	}
	static GameObject Projectile ( string name, float size, bool useGravity ) {
		// Edge 0.2 for the rocket and 0.1 for the grenade; only the grenade gets gravity.
		GameObject o = Box( name, null, Vector3.zero, Vector3.one * size );
		o.GetComponent<Collider>().isTrigger = true;
		Rigidbody body = o.AddComponent<Rigidbody>();
		body.isKinematic = true;
		body.useGravity = useGravity;
		o.AddComponent<TPSA_PhysicsFireObject>();
		return Prefab( o );
	}
	/// <summary>
	/// bullets fills both BulletsLeft and MaxBullets, so each weapon starts full; ShootRange is 100
	/// for all.
	/// </summary>
	static TPSA_WeaponConfig Weapon ( string name, Transform root, int id, TPSA_FireType.Type fire, TPSA_BulletType.Type bullet, int bullets, int boxes, int boxMax, float timeout, float damage, float power ) {
		GameObject weapon = Make( name, root, Vector3.zero );
		// Grip and muzzle are children 0.3 and 0.6 ahead along the weapon's z.
		return new TPSA_WeaponConfig {
			WeaponId = id, HasWeapon = true, Weapon = weapon.transform, WeaponGM = weapon, FireType = fire, BulletType = bullet,
			BulletsLeft = bullets, MaxBullets = bullets, BulletBoxCount = boxes, BulletBoxMax = boxMax,
			ShootTimeout = timeout, ShootRange = 100, Damage = damage, Power = power,
			LeftHandIK = Make( name + "Grip", weapon.transform, new Vector3( 0, 0, 0.3f ) ).transform,
			MuzzleFlashPosition = Make( name + "Muzzle", weapon.transform, new Vector3( 0, 0, 0.6f ) ).transform,
			ShootSound = Clip( name + "Shot" ), NoBulletsSound = Clip( "EmptyClick" )
		};
	}
	// Spine, left upper arm, forearm and hand, right hand.
	static Transform[] Skeleton ( Transform root ) {
		// Hips 1 above the root put the spine at 1.2 and the chest at 1.5.
		Transform spine = Make( "Spine", Make( "Hips", root, new Vector3( 0, 1, 0 ) ).transform, new Vector3( 0, 0.2f, 0 ) ).transform;
		Transform chest = Make( "Chest", spine, new Vector3( 0, 0.3f, 0 ) ).transform;
		Make( "Head", chest, new Vector3( 0, 0.4f, 0 ) );
		List<Transform> bones = new List<Transform> { spine };
		foreach ( string side in new[] { "Left", "Right" } ) {
			Transform upperArm = Make( side + "UpperArm", chest, new Vector3( side == "Left" ? -0.2f : 0.2f, 0.2f, 0 ) ).transform;
			Transform forearm = Make( side + "Forearm", upperArm, new Vector3( 0, -0.3f, 0.05f ) ).transform;
			// Each side appends three bones: the left at indices 1 to 3, the right at 4 to 6.
			bones.AddRange( new[] { upperArm, forearm, Make( side + "Hand", forearm, new Vector3( 0, -0.25f, 0.1f ) ).transform } );
		}
		// bones[6] is the right hand; the right upper arm and forearm are not returned.
		return new[] { spine, bones[1], bones[2], bones[3], bones[6] };
	}
}

/// <summary>
/// The example scene's practice target: it takes the damage that the weapons send.
/// </summary>
public class Target : MonoBehaviour {

	public float DamageTaken;

	/// <summary>
	/// Reached by name: TPSA_PhysicsFireObject sends ReceiveDamage with SendMessageUpwards, which
	/// looks on the hit object and its parents.
	/// </summary>
	void ReceiveDamage( TPSA_Damage damage ){
		DamageTaken += damage.Damage;
		Debug.Log( name + " takes " + damage.Damage + " damage" );
	}
}
