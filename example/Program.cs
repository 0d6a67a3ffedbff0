using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start: does the host's part for the example scene. Each input line is a frame (or *N frames)
/// with the keys and buttons it names held, Axis=value settings ('_' for a space in a name) and
/// click:Name clicks on the UI buttons; after each line it prints what a player would see.
/// </summary>
public static class Program {

	public static void Main () {
		StandInHost.Start( ExampleScene.Build );
		string line;
		while ( ( line = Console.ReadLine() ) != null )
			Console.WriteLine( Run( line ) );
	}

	public static string Run ( string line ) {
		List<string> held = new List<string>();
		Dictionary<string, float> axes = new Dictionary<string, float>();
		int frames = 1;
		foreach ( string token in line.Split( new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries ) ) {
			string[] axis = token.Replace( '_', ' ' ).Split( '=' );
			if ( token.StartsWith( "*" ) )
				frames = int.Parse( token.Substring( 1 ) );
			else if ( token.StartsWith( "click:" ) )
				ExampleScene.Buttons[token.Substring( 6 )]();
			else if ( axis.Length == 2 )
				axes[axis[0]] = float.Parse( axis[1], CultureInfo.InvariantCulture );
			else
				held.Add( token );
		}
		for ( int i = 0; i < frames; i++ )
			StandInHost.Frame( held, axes );
		return Status();
	}

	static string Status () {
		TPSA_PlayerController p = ExampleScene.Player;
		Animator animator = p.PAnimator;
		TPSA_WeaponConfig weapon = p.PWController.CurrentSelectedWeapon;
		Vector3 forward = p.transform.forward;
		var flags = new[] { Tuple.Create( p.IsAimed, "aimed" ), Tuple.Create( p.IsCrouched, "crouched" ), Tuple.Create( p.IsInCover, "in-cover" ),
			Tuple.Create( p.IsHoldingGrenade, "grenade-line" ), Tuple.Create( p.PWController.ReachMinimumDistance, "too-close" ), Tuple.Create( p.IsDead, "dead" ) };
		return string.Format( CultureInfo.InvariantCulture,
			"hp {0}/{1} bandages {2} | weapon {3} ammo {4} | {5} | yaw {6:F0} speed {7:F2}/{8:F2} turn {9:F2} | anim {10} | fov {11} | gui {12} | menu \"{13}\" money {14} | heard {15}",
			p.Health, p.MaxHealth, p.Bandages, p.WeaponId, weapon == null ? "-" : weapon.BulletsLeft + "+" + weapon.BulletBoxCount,
			string.Join( " ", flags.Where( f => f.Item1 ).Select( f => f.Item2 ) ),
			Math.Atan2( forward.x, forward.z ) * 180 / Math.PI, animator.GetFloat( "VerticalSpeed" ), animator.GetFloat( "HorizontalSpeed" ), animator.GetFloat( "TurnRate" ),
			string.Join( ",", StandInHost.Playing( animator ) ), p.PCamera.CameraObject.fieldOfView,
			string.Join( ",", StandInHost.Drawn.Select( d => string.Format( CultureInfo.InvariantCulture, "{0}@{1:F0},{2:F0} {3:F0}x{4:F0}", d.Item1.name, d.Item2.x, d.Item2.y, d.Item2.width, d.Item2.height ) ) ),
			ExampleScene.Menu.text.text, ExampleScene.Menu.txtRewarded.text, string.Join( ",", StandInHost.TakeHeard() ) );
	}
}
