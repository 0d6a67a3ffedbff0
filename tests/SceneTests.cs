using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

/// <summary>
/// One test for each thing the player or the menu does, through the example's scene driven with
/// the example's input lines, then the rules and error paths that these rest on.
/// </summary>
public class SceneTests {

	/// <summary>
	/// Read once, after the scene is built. After a reload (R) ExampleScene.Player is a different
	/// object, so a test that reloads must read it again.
	/// </summary>
	TPSA_PlayerController player;
	TPSA_WeaponConfig[] weapons;

	public SceneTests () {
		// StandInHost.Start does not touch this static flag, so it is cleared here to make each
		// test start as if no StayAwake had been created yet.
		typeof( StayAwake ).GetField( "created", BindingFlags.NonPublic | BindingFlags.Static ).SetValue( null, false );
		// Every test starts with an ad that is ready and finishes; the ad tests change these
		// values per click.
		AdServiceStandIn.Ready = true;
		AdServiceStandIn.Result = ShowResult.Finished;
		// A fixed seed makes random choices in the scripts come out the same on every run.
		UnityEngine.Random.InitState( 1 );
		StandInHost.Start( ExampleScene.Build );
		player = ExampleScene.Player;
		weapons = player.PWController.Weapons;
	}

	// The player drops onto the floor at the start; this waits until it has landed.
	void Settle () { Run( "*60" ); }
	// The status line of the last line.
	static string Run ( params string[] lines ) {
		string status = null;
		foreach ( string line in lines )
			status = Program.Run( line );
		return status;
	}
	string[] Playing { get { return StandInHost.Playing( player.PAnimator ); } }
	/// <summary>
	/// Passes when the points are less than 0.01 apart, which absorbs rounding in the transform and
	/// physics math.
	/// </summary>
	static void Near ( Vector3 expected, Vector3 actual ) { Assert.True( Vector3.Distance( expected, actual ) < 0.01f, expected + " != " + actual ); }

	[Fact]
	public void FallsOffTheGroundAndLands () {
		// Two frames in, the player is already falling. Ten more frames, 0.2 s at 0.02 s a frame,
		// bring it to y 0 within three decimals.
		Run( "*2" );
		Assert.True( player.PAnimator.GetBool( "Fall" ) );
		Assert.Contains( "Fall", Playing );
		Assert.True( player.transform.position.y < 2 );
		Run( "*10" );
		Assert.Equal( 0, player.transform.position.y, 3 );
		Assert.True( player.IsGrounded );
		Run( "*20" );
		Assert.Contains( "Land", Playing );
	}

	[Fact]
	public void MoveAxesDriveTheAnimatorAndTheMouseTurnsInPlace () {
		Settle();
		Run( "VerticalChar=1 HorizontalChar=-1 *40" );
		Assert.True( player.PAnimator.GetFloat( "VerticalSpeed" ) > 0.9f );
		Assert.True( player.PAnimator.GetFloat( "HorizontalSpeed" ) < -0.9f );
		// The mouse value comes on its own line once the player stands still. TurnRate is set in
		// that frame but Turn only in the next, after which the character and the camera both face
		// +x.
		Run( "*60", "Mouse_X=22.5" );
		Assert.True( player.PAnimator.GetFloat( "TurnRate" ) > 0 );
		Run( "" );
		Assert.True( player.PAnimator.GetBool( "Turn" ) );
		Near( Vector3.right, player.transform.forward );
		Near( Vector3.right, player.PCamera.transform.forward );
	}

	[Fact]
	public void AimsWithAWeaponOnlyAndCrouchesWhileAimed () {
		Settle();
		// Aim clicked with empty hands leaves the player unaimed. After 2 takes a weapon, the
		// player is aimed without another click.
		Run( "click:Aim", "" );
		Assert.False( player.IsAimed );
		Run( "2", "", "" );
		Assert.True( player.IsAimed && player.PCamera.IsAimed );
		Tuple<Texture, Rect> crosshair = StandInHost.Drawn.Single();
		Assert.Equal( "Crosshair", crosshair.Item1.name );
		Assert.Equal( Screen.width / 2, crosshair.Item2.x + crosshair.Item2.width / 2, 3 );
		Assert.Equal( Screen.height / 2, crosshair.Item2.y + crosshair.Item2.height / 2, 3 );
		Run( "C" );
		Assert.True( player.IsCrouched && player.PCamera.IsCrouched );
		// Clicking Aim again ends both the aim and the crouch that C started.
		Run( "click:Aim", "" );
		Assert.False( player.IsAimed || player.IsCrouched );
	}

	[Fact]
	public void TheScopeZoomsWhileAimedAndLeavingAimRestoresTheView () {
		Settle();
		// Mouse2 while aimed switches to the scope: the field of view drops to 8 and the scope
		// texture is drawn screen-wide instead of the crosshair. Leaving aim brings back 60 and an
		// empty draw list.
		Run( "2", "click:Aim", "", "Mouse2", "" );
		Assert.Equal( 8, player.PCamera.CameraObject.fieldOfView );
		Assert.Equal( "Scope", StandInHost.Drawn.Single().Item1.name );
		Assert.Equal( Screen.width, StandInHost.Drawn.Single().Item2.width );
		Run( "click:Aim", "*2" );
		Assert.Equal( 60, player.PCamera.CameraObject.fieldOfView );
		Assert.Empty( StandInHost.Drawn );
	}

	[Fact]
	public void AShotHitsTheTargetAtTheScreensCentre () {
		Settle();
		Run( "2", "click:Aim", "*2" );
		// One Fire1 frame spends one of the 12 rounds, deals 25, pushes the target along +z and
		// spawns sparks, a muzzle flash and a casing.
		string status = Run( "Fire1" );
		Assert.Equal( 11, weapons[0].BulletsLeft );
		Assert.Equal( 25, ExampleScene.Target.DamageTaken );
		Assert.True( ExampleScene.Target.GetComponent<Rigidbody>().velocity.z > 0 );
		Assert.NotNull( GameObject.Find( "Sparks(Clone)" ) );
		Assert.NotNull( GameObject.Find( "MuzzleFlash(Clone)" ) );
		Assert.NotNull( GameObject.Find( "Casing(Clone)" ) );
		Assert.Contains( "MetalHit", status );
	}

	[Fact]
	public void HoldingFireShootsAtTheWeaponsRate () {
		Settle();
		Run( "2", "click:Aim", "*2", "Fire1 *25" );
		// ShootTimeout 0.1 s: five shots in half a second.
		Assert.Equal( 12 - 5, weapons[0].BulletsLeft );
	}

	[Fact]
	public void AnEmptyMagazineReloadsFromABox () {
		Settle();
		Run( "2", "click:Aim", "*2" );
		// One Fire1 line per frame until the magazine is empty. The next Fire1 takes a box instead
		// of shooting, so rounds return to 12 and boxes drop from 2 to 1.
		while ( weapons[0].BulletsLeft > 0 )
			Run( "Fire1" );
		Assert.Equal( 2, weapons[0].BulletBoxCount );
		Run( "Fire1" );
		Assert.Equal( 12, weapons[0].BulletsLeft );
		Assert.Equal( 1, weapons[0].BulletBoxCount );
	}

	[Fact]
	public void AnEmptyMagazineWithNoBoxesOnlyClicks () {
		Settle();
		Run( "2", "click:Aim", "*2" );
		while ( weapons[0].BulletsLeft + weapons[0].BulletBoxCount > 0 )
			Run( "Fire1" );
		// The damage taken once magazine and boxes are both empty is the baseline that the last 60
		// frames must not change.
		float damage = ExampleScene.Target.DamageTaken;
		// The click sounds at most once a second.
		Assert.EndsWith( "heard EmptyClick", Run( "Fire1 *60" ) );
		Assert.Equal( damage, ExampleScene.Target.DamageTaken );
	}

	[Fact]
	public void ButtonsOneAndTwoStepThroughTheOwnedWeapons () {
		Settle();
		// Each press is followed by an empty frame, because Input counts a button as down only
		// when it was not held in the frame before.
		Run( "2", "", "2", "" );
		Assert.Equal( 2, player.WeaponId );
		Run( "1", "" );
		Assert.Equal( 1, player.WeaponId );
		Assert.True( weapons[0].WeaponGM.activeSelf && !weapons[1].WeaponGM.activeSelf );
	}

	[Fact]
	public void CyclingPastEitherEndGivesEmptyHands () {
		Settle();
		Run( "2", "", "1", "" );
		Assert.Equal( 0, player.WeaponId );
		// From empty hands, 1 takes the last owned slot: the knife is not owned yet.
		Run( "1", "" );
		Assert.Equal( 3, player.WeaponId );
		Run( "2", "" );
		Assert.Equal( 0, player.WeaponId );
		Assert.Null( player.PWController.CurrentSelectedWeapon );
		// From empty hands, 2 takes the first owned slot.
		weapons[0].HasWeapon = false;
		Run( "2", "" );
		Assert.Equal( 2, player.WeaponId );
	}

	[Fact]
	public void PickingUpGrantsAmmoAndThenAWeaponAtTheHandsReach () {
		Settle();
		// Sixteen frames after E, PickMiddle is playing and the boxes are still 2. Fifteen frames
		// later the ammo pickup has raised them to 4.
		Run( "E", "*15" );
		Assert.Contains( "PickMiddle", Playing );
		Assert.Equal( 2, weapons[0].BulletBoxCount );
		Run( "*15" );
		Assert.Equal( 4, weapons[0].BulletBoxCount );
		// A second E picks up the knife: the fourth slot becomes owned and selected as weapon 4,
		// and both pickups are removed from the scene.
		Run( "*30", "E", "*30" );
		Assert.True( weapons[3].HasWeapon );
		Assert.Equal( 4, player.WeaponId );
		Assert.Null( GameObject.Find( "KnifePickup" ) );
		Assert.Null( GameObject.Find( "RifleAmmoPickup" ) );
	}

	[Fact]
	public void AnAmmoBoxStopsAtEachWeaponsMaximumAndReachesOnlyItsBulletType () {
		Settle();
		Run( "E", "*40" );
		// 2 boxes and 3 more, capped at BulletBoxMax 4.
		Assert.Equal( 4, weapons[0].BulletBoxCount );
		Assert.Equal( 1, weapons[1].BulletBoxCount );
		Assert.Equal( 0, weapons[2].BulletBoxCount );
	}

	[Fact]
	public void EFacingTheJumpObjectVaultsIt () {
		Settle();
		// A Mouse_X line turns the player toward the jump object before E. During the vault the
		// capsule shrinks to 0.15 tall and the player rises off the floor.
		Run( "Mouse_X=22.5", "", "E", "*5" );
		Assert.Contains( "JumpOver", Playing );
		Assert.Equal( 0.15f, player.PCollider.height );
		Assert.True( player.transform.position.y > 0.1f );
		// The camera turns on its own meanwhile, the character does not.
		Run( "Mouse_X=-22.5" );
		Near( Vector3.right, player.transform.forward );
		// Once the vault is over, the capsule is back to 2, and the same negative turn brings the
		// character back to +z.
		Run( "*40", "Mouse_X=-22.5" );
		Assert.Equal( 2, player.PCollider.height );
		Near( Vector3.forward, player.transform.forward );
	}

	[Fact]
	public void XFacingTheWallTakesCoverAndWLeavesItAtTheEdge () {
		Settle();
		Run( "Mouse_X=-22.5", "", "X", "*20" );
		Assert.True( player.IsInCover );
		Assert.Contains( "InCover", Playing );
		Near( -Vector3.right, player.transform.forward );
		// The wall ends 0.5 to the character's left.
		Assert.Equal( -1, player.PAnimator.GetInteger( "CoverSide" ) );
		Run( "W" );
		Assert.False( player.IsInCover );
	}

	[Fact]
	public void LeavingCoverAwayFromTheEdgeTakesSAndAtTheEdgeJumpEvades () {
		Settle();
		// Three frames moving right, away from the edge, then W leave the player in cover; S is
		// what leaves it there.
		Run( "Mouse_X=-22.5", "", "X", "*20", "HorizontalChar=1 *3", "HorizontalChar=1 W" );
		Assert.True( player.IsInCover );
		Run( "HorizontalChar=1 S" );
		Assert.False( player.IsInCover );
		// Back in cover, two frames moving left toward the edge, then Jump, make the player evade
		// to that side.
		Run( "*60", "X", "*20", "HorizontalChar=-1 *2", "HorizontalChar=-1 Jump" );
		Assert.False( player.IsInCover );
		Assert.Equal( -1, player.PAnimator.GetInteger( "EvadeSide" ) );
	}

	[Fact]
	public void JumpRollsToTheSideOfTheSidewaysInput () {
		Settle();
		// The empty frame after the jump lets the animator start the Roll state.
		Run( "HorizontalChar=1 Jump", "" );
		Assert.Equal( 1, player.PAnimator.GetInteger( "RollSide" ) );
		Assert.Contains( "Roll", Playing );
	}

	[Fact]
	public void GHealsHalfOfMaxHealthWithOneBandage () {
		Settle();
		// Twenty-six frames (0.52 s) after G, Heal is playing and health still reads 50. Five
		// frames later it is 100, and one of the two bandages is used.
		Run( "G", "*25" );
		Assert.Equal( 50, player.Health );
		Assert.Contains( "Heal", Playing );
		Run( "*5" );
		Assert.Equal( 100, player.Health );
		Assert.Equal( 1, player.Bandages );
	}

	[Fact]
	public void HealingIsRefusedAtFullHealthAndWithNoBandages () {
		Settle();
		// At full health the heal is refused and both bandages are kept. At 50 health with no
		// bandages, health stays at 50.
		player.Health = player.MaxHealth;
		Run( "G", "*30" );
		Assert.Equal( 2, player.Bandages );
		Assert.DoesNotContain( "Heal", Playing );
		player.Health = 50;
		player.Bandages = 0;
		Run( "G", "*30" );
		Assert.Equal( 50, player.Health );
	}

	[Fact]
	public void AGrenadeFollowsThePredictionLineOntoTheTarget () {
		Settle();
		// Three presses of 2 step to the grenade. Aiming then enables the prediction line, which
		// starts at the camera's LookAt point.
		Run( "2", "", "2", "", "2", "click:Aim", "*2" );
		LineRenderer line = player.PredictionLine;
		Assert.True( player.IsHoldingGrenade && line.enabled );
		Near( player.PCamera.LookAt.position, line.GetPosition( 0 ) );
		// The line is cut where it meets the target's front.
		Assert.Equal( 9.75f, line.GetPosition( line.positionCount - 1 ).z, 2 );
		// The grenade is not out four frames after Fire1, but two frames later it is, with the
		// velocity GetStartingVelocity reports. Within 60 more frames it hits the target for 80
		// and is destroyed.
		Run( "Fire1", "*3" );
		Assert.Null( GameObject.Find( "GrenadeProjectile(Clone)" ) );
		Run( "*2" );
		Assert.Equal( player.GetStartingVelocity(), GameObject.Find( "GrenadeProjectile(Clone)" ).GetComponent<Rigidbody>().velocity );
		Run( "*60" );
		Assert.Equal( 80, ExampleScene.Target.DamageTaken );
		Assert.Null( GameObject.Find( "GrenadeProjectile(Clone)" ) );
	}

	[Fact]
	public void TheTrajectoryVelocityLandsTheArcOnItsTarget () {
		Vector3 start = new Vector3( 0, 2, 0 ), target = new Vector3( 3, 1, 12 ), gravity = new Vector3( 0, -9.8f, 0 );
		Vector3 velocity = TPSA_PlayerController.GetTrajectoryVelocity( start, target, 1, gravity );
		// One second of physics steps, as the engine integrates them.
		for ( int step = 0; step < 50; step++ ) {
			velocity += gravity * Time.fixedDeltaTime;
			start += velocity * Time.fixedDeltaTime;
		}
		Near( target, start );
	}

	[Fact]
	public void ThePhysicsWeaponsProjectileFliesIntoTheTarget () {
		Settle();
		// Two presses of 2 reach the physics weapon. One Fire1 leaves 2 rounds and spawns a
		// rocket, which within 60 frames hits for 60 and is destroyed.
		Run( "2", "", "2", "click:Aim", "*2", "Fire1" );
		Assert.Equal( 2, weapons[1].BulletsLeft );
		Assert.NotNull( GameObject.Find( "Rocket(Clone)" ) );
		Run( "*60" );
		Assert.Equal( 60, ExampleScene.Target.DamageTaken );
		Assert.Null( GameObject.Find( "Rocket(Clone)" ) );
	}

	[Fact]
	public void AMeleeHitCountsOnlyDuringTheAttack () {
		Settle();
		// Two E pickups, 60 frames apart, take the ammo and then the knife. The raycast from
		// beside the player supplies a real hit on the target for the direct calls below.
		Run( "E", "*60", "E", "*60" );
		GameObject enemy = ExampleScene.Target.gameObject;
		RaycastHit hit;
		Assert.True( Physics.Raycast( new Vector3( 0.7f, 1, 0 ), Vector3.forward, out hit, 20 ) );
		player.HitEnemyWithMelee( enemy, hit );
		Assert.Equal( 0, ExampleScene.Target.DamageTaken );
		Run( "Fire1" );
		Assert.Contains( "Attack", Playing );
		player.HitEnemyWithMelee( enemy, hit );
		Assert.Equal( 30, ExampleScene.Target.DamageTaken );
		Assert.NotNull( GameObject.Find( "Sparks(Clone)" ) );
	}

	[Fact]
	public void AimingAtANearSurfaceBlocksTheShot () {
		Settle();
		// Turned toward the near surface, the aimed weapon reports the minimum distance reached
		// and CantAim. Ten frames of Fire1 then leave all 12 rounds.
		Run( "Mouse_X=-22.5", "", "2", "click:Aim", "*2" );
		Assert.True( player.PWController.ReachMinimumDistance );
		Assert.True( player.PAnimator.GetBool( "CantAim" ) );
		Run( "Fire1 *10" );
		Assert.Equal( 12, weapons[0].BulletsLeft );
	}

	[Fact]
	public void DamageReactsFromTheShotsSideAndAtZeroTheRagdollTakesOver () {
		Settle();
		// A 20-damage hit along a ray from z -5 toward +z takes health from 50 to 30 and sets
		// HitSide -1. A second hit one frame later, while GetHit plays, changes nothing.
		player.ReceiveDamage( new TPSA_Damage { Damage = 20, ray = new Ray( new Vector3( 0, 1, -5 ), Vector3.forward ) } );
		Assert.Equal( 30, player.Health );
		Assert.Equal( -1, player.PAnimator.GetInteger( "HitSide" ) );
		Run( "" );
		Assert.Contains( "GetHit", Playing );
		player.ReceiveDamage( new TPSA_Damage { Damage = 20 } );
		Assert.Equal( 30, player.Health );

		// After 60 frames, a 40-damage hit takes health below zero. The player object is
		// deactivated, camera control stops, and a ragdoll clone appears with its hips where the
		// player's were.
		Run( "*60" );
		Vector3 hips = GameObject.Find( "Hips" ).transform.position;
		player.ReceiveDamage( new TPSA_Damage { Damage = 40 } );
		Assert.True( player.IsDead );
		Assert.False( player.gameObject.activeSelf );
		Assert.False( player.PCamera.CanControll );
		Assert.NotNull( GameObject.Find( "RagDoll(Clone)" ) );
		// The player is disabled, so this is the ragdoll's bone.
		Near( hips, GameObject.Find( "Hips" ).transform.position );
	}

	[Fact]
	public void TheMenuLogsItsScreenAndCountsClicks () {
		// Debug.Log writes through Console, so redirecting Console captures the WCSdk lines.
		// Standard output is restored before the asserts run.
		System.IO.StringWriter log = new System.IO.StringWriter();
		Console.SetOut( log );
		Run( "", "click:Button", "click:Button" );
		Console.SetOut( new System.IO.StreamWriter( Console.OpenStandardOutput() ) { AutoFlush = true } );
		Assert.Contains( "WCSdk screen: Main Menu", log.ToString() );
		Assert.Contains( "WCSdk event: sequence 0", log.ToString() );
		Assert.Equal( " Button Clicked 2", ExampleScene.Menu.text.text );
	}

	[Fact]
	public void AFinishedRewardedAdAddsOneToTheMoney () {
		Run( "click:Reward", "" );
		Assert.Equal( "1", ExampleScene.Menu.txtRewarded.text );
	}

	[Fact]
	public void ASkippedFailedOrNotReadyAdRewardsNothing () {
		// Result goes back to Finished before Ready is set false, so the last click tests only the
		// not-ready case.
		AdServiceStandIn.Result = ShowResult.Skipped;
		Run( "click:Reward" );
		AdServiceStandIn.Result = ShowResult.Failed;
		Run( "click:Reward" );
		AdServiceStandIn.Result = ShowResult.Finished;
		AdServiceStandIn.Ready = false;
		Run( "click:Reward", "" );
		Assert.Equal( "0", ExampleScene.Menu.txtRewarded.text );
	}

	[Fact]
	public void RReloadsTheSceneAndOneStayAwakeSurvives () {
		GameObject stayAwake = GameObject.Find( "StayAwake" );
		// The Button and Reward clicks change the menu first, so the blank text and money 0 after
		// R show that the menu was built again.
		Run( "click:Button", "click:Reward", "", "R", "" );
		Assert.Equal( "", ExampleScene.Menu.text.text );
		Assert.Equal( "0", ExampleScene.Menu.txtRewarded.text );
		Assert.NotSame( player, ExampleScene.Player );
		// The scene's new StayAwake is gone; the first one is kept.
		Assert.Same( stayAwake, GameObject.Find( "StayAwake" ) );
		Assert.Equal( SleepTimeout.NeverSleep, Screen.sleepTimeout );
	}
}
