/*
 * A plain serializable record with no behaviour of its own: each field holds one slot's setup or
 * current state, set and read by code outside it. BulletsLeft against MaxBullets holds the
 * magazine, and BulletBoxCount against BulletBoxMax holds the spare boxes. BulletPerShot is 1
 * unless set.
 */
using UnityEngine;
using System;

/// <summary>
/// One slot of TPSA_WeaponController.Weapons: the weapon's objects, ammunition, fire and effects.
/// </summary>
[Serializable]
public class TPSA_WeaponConfig {

	public int WeaponId;
	public bool HasWeapon;
	public bool IsSelected;
	public Transform Weapon;
	public GameObject WeaponGM;

	public TPSA_BulletType.Type BulletType;
	public TPSA_FireType.Type FireType;
	public bool UseScope;
	public Texture Crosshair;
	public Texture Scope;

	public int BulletsLeft;
	public int MaxBullets;
	public int BulletBoxCount;
	public int BulletBoxMax;
	public int BulletPerShot = 1;
	public float ShootTimeout;
	public float ShootRange;
	public float Accuracy;
	public float Damage;
	public float Power;

	public Transform LeftHandIK;
	public Vector3 RightHandRotationAdjust;

	public GameObject MuzzleFlash;
	public Transform MuzzleFlashPosition;
	public GameObject Capsule;
	public Transform CapsulePosition;
	public float CapsuleForce;
	public AudioClip ShootSound;
	public AudioClip NoBulletsSound;
	public GameObject PhysicsFireObject;
	public Transform PhysicsFireObjectPosition;
}
