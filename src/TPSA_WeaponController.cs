/*
 * Manages a player's weapon slots: which are owned and selected, cycling between them, ammunition
 * and reloading, and firing by raycast, by a pushed physics projectile or by a trajectory launch.
 * It also draws the crosshair and scope over the screen. Selecting a weapon writes its id,
 * left-hand IK target and right-hand aim adjustment into the shared TPSA_PlayerController. Update
 * and OnGUI read the player's aimed state to shrink the crosshair and switch the camera field of
 * view, and WhileShooting grows the crosshair again. LateUpdate measures the distance to whatever
 * lies under the screen centre, and FixedUpdate keeps pushing the most recent physics projectile.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class TPSA_WeaponController : MonoBehaviour
{
    public TPSA_PlayerController PController;

    /// <summary>
    /// Slot order defines next and previous cycling; HasWeapon marks ownership and IsSelected the
    /// current choice. Most loops read each entry directly, so every slot must be assigned.
    /// </summary>
    public TPSA_WeaponConfig[] Weapons;

    public Transform WeaponRoot;
    [HideInInspector]
    public TPSA_WeaponConfig CurrentSelectedWeapon;

    /// <summary>
    /// Distance from the character to the last tagged surface under the screen centre, or the full
    /// range of 800 when the centre ray hits nothing.
    /// </summary>
    public float DistanceToTarget = 800f;
    public float MinimumDistanceToAim = 4f;
    /// <summary>
    /// True while aiming at a tagged surface closer than MinimumDistanceToAim, e.g. a distance of
    /// 2.5 against the default of 4.
    /// </summary>
    public bool ReachMinimumDistance = false;


    /// <summary>
    /// Scope view only applies while aiming; Update clears this flag as soon as the player stops
    /// aiming.
    /// </summary>
    public bool ActivateScope = false;
    public Texture Crosshair;
    public Texture ScopeTexture;
    [HideInInspector]
    public float crosshairAnimSpeed;
    public bool DrawCrosshair = true;
    public float CrosshairSmoothTime = 0.04f;
    /// <summary>
    /// Crosshair side length in pixels: aiming shrinks it toward crosshairMinSize and each shot
    /// grows it toward crosshairMaxSize, which gives the spread effect.
    /// </summary>
    public float crosshairCurretSize = 0f;
    public float crosshairMaxSize = 120f;
    public float crosshairMinSize = 80f;



    private GameObject go;
    /// <summary>
    /// Earliest Time.time at which the next effect sound may play; the empty-magazine click and the
    /// random impact sound share this one-second gate.
    /// </summary>
    private float lastTimePlayedFX = 0f;
    /// <summary>
    /// Same kind of gate for hit sounds, with a 0.3 second spacing.
    /// </summary>
    private float lastTimePlayedHit = 0f;
    private RaycastHit currentRaycastHit;
    /// <summary>
    /// Field of view captured at Start and restored whenever the scope is not in use.
    /// </summary>
    private float fieldOfViewOriginal;

    private void Start()
    {

        if (PController.PCamera != null)
        {
            fieldOfViewOriginal = PController.PCamera.MCamera.GetComponent<Camera>().fieldOfView;
        }
        // Every slot starts hidden and CurrentSelectedWeapon starts null.
        DeactivateAllWeapons();
    }

    private void LateUpdate()
    {
        if (PController == null)
        {
            return;
        }
        // Runs after every Update of the frame, so any movement made there is already applied when
        // the distance is measured.
        CalculateDistance(800f);
    }
    private void Update()
    {
        if (PController.IsAimed)
        {
            DrawCrosshair = true;

            //update crosshair animation
            crosshairCurretSize = Mathf.SmoothDamp(crosshairCurretSize, crosshairMinSize, ref crosshairAnimSpeed, CrosshairSmoothTime);

            if (CurrentSelectedWeapon != null && CurrentSelectedWeapon.UseScope && ActivateScope)
            {
                // Zooms to 8 degrees only when the held weapon supports a scope and the scope is
                // toggled on.
                PController.PCamera.CameraObject.fieldOfView = 8;
            }
            else
            {
                if (PController.PCamera.CameraObject.fieldOfView != fieldOfViewOriginal)
                {
                    PController.PCamera.CameraObject.fieldOfView = fieldOfViewOriginal;
                }
            }

        }
        else
        {
            ActivateScope = false;
            if (PController.PCamera != null)
            {
                if (PController.PCamera.CameraObject.fieldOfView != fieldOfViewOriginal)
                {
                    PController.PCamera.CameraObject.fieldOfView = fieldOfViewOriginal;
                }
            }


            DrawCrosshair = false;
        }
    }

    GameObject physicsObjects;
    private void FixedUpdate()
    {
        // Only the most recent projectile from PhysicsFire is pushed; each new shot overwrites
        // this reference, so older projectiles receive no further force.
        if (physicsObjects != null && physicsObjects.activeSelf)
        {
            TPSA_PhysicsFireObject fireObject = physicsObjects.GetComponent<TPSA_PhysicsFireObject>();

            if (fireObject == null || CurrentSelectedWeapon == null) return;

            if (CurrentSelectedWeapon.PhysicsFireObjectPosition != null)
            {
                // Force is applied on every physics step while the object is active, along the
                // spawn point's current forward. Its size is Power plus a random whole number from
                // 1 to 49, so Power 500 gives 501 to 549 per step.
                fireObject.SelfRigidBody.AddForce(CurrentSelectedWeapon.PhysicsFireObjectPosition.forward * (CurrentSelectedWeapon.Power + UnityEngine.Random.Range(1, 50)));
            }

        }
    }

    private void OnGUI()
    {
        // Nothing is drawn without a default crosshair texture, even when the weapon has its own.
        if (Crosshair == null || !DrawCrosshair)
        {
            return;
        }

        Color colorStandard = GUI.color;
        GUI.depth = 0;
        // Skips drawing before game time has advanced and while the game is paused with a
        // timeScale of 0.
        if (Time.time != 0 && Time.timeScale != 0)
        {
            if (DrawCrosshair)
            {
                if (!ActivateScope)
                {
                    // The weapon's own crosshair, when set, overrides the default one.
                    Texture ctxTexture = Crosshair;
                    if(CurrentSelectedWeapon !=null)
                    {
                        if(CurrentSelectedWeapon.Crosshair!=null)
                        {
                            ctxTexture = CurrentSelectedWeapon.Crosshair;
                        }
                    }

                    GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, 0.5f);
                    // Draws a square of crosshairCurretSize centred on the screen; on 1920x1080
                    // with a size of 80 it starts at (920, 500).
                    GUI.DrawTexture(new Rect(Screen.width / 2 - crosshairCurretSize * 0.5f, Screen.height / 2 - crosshairCurretSize * 0.5f, crosshairCurretSize, crosshairCurretSize), ctxTexture, ScaleMode.ScaleToFit, true, 0f);
                }
                // Restores the original colour so the scope overlay is not drawn half transparent.
                GUI.color = colorStandard;
                if (ActivateScope && ScopeTexture != null && CurrentSelectedWeapon != null && CurrentSelectedWeapon.UseScope)
                {
                    Texture ctxTexture = ScopeTexture;
                    if (CurrentSelectedWeapon != null)
                    {
                        if (CurrentSelectedWeapon.Scope != null)
                        {
                            ctxTexture = CurrentSelectedWeapon.Scope;
                        }
                    }
                    // The scope covers the whole screen, cropped to keep its aspect ratio.
                    GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), ctxTexture, ScaleMode.ScaleAndCrop, true, 1f);
                }
            }
        }
    }


    public void SelectNextWeapon()
    {
        // With no owned weapon, cycling just holsters everything.
        if (HasAnyWeapon())
        {
            WeaponsForward();
        }
        else
        {
            DeactivateAllWeapons();
        }
    }

    public void SelectPrevWeapon()
    {
        if (HasAnyWeapon())
        {
            WeaponsBackward();
        }
        else
        {
            DeactivateAllWeapons();
        }

    }




    private void WeaponsForward()
    {
        //first check player has a weapon already
        if (HasWeaponSelected())
        {
            int countWp = Weapons.Length;
            int currWp = GetCurrentWeaponIndex();
            int nextWp = currWp + 1;


            // Must run while IsSelected is still true, because DeactivateSelectedWeapon only hides
            // a selected weapon and SelectWeapon clears the flag.
            DeactivateSelectedWeapon();
            // Stepping past the last slot holsters all weapons instead of wrapping. With three
            // slots and slot 2 selected, the next press leaves the hands empty and the press after
            // that picks the first owned slot.
            if (nextWp > countWp - 1)
            {
                DeactivateAllWeapons();
            }
            else
            {
                //get next weapon if the next is not Avaliable
                bool isAvaliable = false;
                // Skips unowned slots; e.g. from slot 0, with slot 1 unowned and slot 2 owned,
                // slot 2 is chosen.
                for (int i = nextWp; i < countWp; i++)
                {
                    if (Weapons[i].HasWeapon)
                    {
                        isAvaliable = true;
                        SelectWeaponByIndex(i);
                        return;
                    }
                }

                if (isAvaliable == false)
                {
                    DeactivateAllWeapons();
                }
            }
        }
        else
        {
            // With no weapon selected, cycling forward selects the first owned slot.
            for (int i = 0; i < Weapons.Length && !HasWeaponSelected(); i++)
            {
                // SelectWeaponByIndex ignores unowned slots, so the loop stops at the first slot
                // that actually becomes selected.
                SelectWeaponByIndex(i);
            }
        }
    }


    private void WeaponsBackward()
    {
        //first check player has a weapon already
        if (HasWeaponSelected())
        {
            int currWp = GetCurrentWeaponIndex();
            int prevWp = currWp - 1;

            DeactivateSelectedWeapon();
            // Stepping back from slot 0 holsters instead of wrapping to the last slot.
            if (prevWp >= 0)
            {
                bool isAvaliable = false;
                for (int i = prevWp; i >= 0; i--)
                {
                    if (Weapons[i].HasWeapon)
                    {
                        isAvaliable = true;
                        SelectWeaponByIndex(i);
                        return;
                    }
                }

                if (isAvaliable == false)
                {
                    DeactivateAllWeapons();
                }
            }
            else
            {
                DeactivateAllWeapons();
            }
        }
        else
        {
            // With no weapon selected, cycling backward selects the last owned slot.
            for (int i = Weapons.Length - 1; i >= 0 && !HasWeaponSelected(); i--)
            {
                SelectWeaponByIndex(i);
            }
        }
    }

    public void SelectWeaponByIndex(int weaponIndex)
    {
        // Returns early when nothing is owned; otherwise weaponIndex must lie within Weapons.
        if (HowManyWeaponsPlayerHas() == 0)
        {
            return;
        }

        if (Weapons[weaponIndex] != null && Weapons[weaponIndex].HasWeapon)
        {
            SelectWeapon(Weapons[weaponIndex].WeaponId);
        }
    }

    public void SelectWeapon(int weaponId)
    {
        if (HowManyWeaponsPlayerHas() == 0)
        {
            return;
        }

        int weaponCount = Weapons.Length;

        // Walks every slot: each owned slot with a matching id is selected and activated, and
        // every other slot is flagged unselected. If ids repeat, the last match becomes
        // CurrentSelectedWeapon. Hiding the previously shown weapon object is left to the caller,
        // as WeaponsForward and WeaponsBackward do before calling in.
        for (int i = 0; i < weaponCount; i++)
        {
            if (Weapons[i].HasWeapon && Weapons[i].WeaponId == weaponId)
            {
                Weapons[i].IsSelected = true;
                CurrentSelectedWeapon = Weapons[i];

                //Setup character's weaponId
                PController.WeaponId = Weapons[i].WeaponId;

                //Setup character's IK
                PController.IKArmSolver.Target = Weapons[i].LeftHandIK;

                //Setup character;s orientation towards right hand when aiming
                PController.AimController.RightHandRotationAdjust = Weapons[i].RightHandRotationAdjust;

                //activate it
                ActivateSelectedWeapon();
            }
            else
            {
                //deslect it's just safetly
                Weapons[i].IsSelected = false;

            }
        }
    }



    public int GetCurrentWeaponIndex()
    {
        // Returns the last owned slot flagged as selected, or 0 when none is. Callers therefore
        // check HasWeaponSelected first to tell slot 0 from an empty hand.
        int idx = 0;
        int c = Weapons.Length;
        for (int i = 0; i < c; i++)
        {
            if (Weapons[i].HasWeapon && Weapons[i].IsSelected)
            {
                idx = i;
            }
        }
        return idx;
    }


    public bool HasAnyWeapon()
    {
        bool has = false;
        if (HowManyWeaponsPlayerHas() > 0)
        {
            has = true;
        }

        return has;
    }

    /// <summary>
    /// How many weapons player has exists
    /// </summary>
    /// <returns></returns>
    public int HowManyWeaponsPlayerHas()
    {
        int qtd = 0;

        // Counts owned slots. An empty array gives 0, which makes HasAnyWeapon false and makes the
        // selection methods return early.
        int c = Weapons.Length;
        if (c > 0)
        {
            for (int i = 0; i < c; i++)
            {
                if (Weapons[i].HasWeapon)
                {
                    qtd++;
                }
            }
        }

        return qtd;
    }
    public void ActivateSelectedWeapon()
    {
        if (CurrentSelectedWeapon != null)
        {
            if (CurrentSelectedWeapon.IsSelected)
            {
                if (CurrentSelectedWeapon.WeaponGM.activeSelf == false)
                {
                    CurrentSelectedWeapon.WeaponGM.SetActive(true);

                }
            }
        }
    }

    public void DeactivateSelectedWeapon()
    {
        if (CurrentSelectedWeapon != null)
        {
            if (CurrentSelectedWeapon.IsSelected)
            {
                if (CurrentSelectedWeapon.WeaponGM.activeSelf)
                {
                    CurrentSelectedWeapon.WeaponGM.SetActive(false);

                }
            }
        }
    }

    //Deactivate all weapons
    public void DeactivateAllWeapons()
    {
        int c = Weapons.Length;
        for (int i = 0; i < c; i++)
        {
            if (Weapons[i] != null)
            {
                if (Weapons[i].Weapon != null)
                {
                    Weapons[i].IsSelected = false;
                    // Hides each slot's Weapon transform object. Slots without a Weapon transform
                    // are skipped, and their IsSelected flag stays as it was.
                    Weapons[i].Weapon.gameObject.SetActive(false);
                }
            }
        }
        CurrentSelectedWeapon = null;
        // Weapon id 0 is what the player controller receives for empty hands.
        PController.WeaponId = 0;
    }


    public bool HasWeaponSelected()
    {
        if (CurrentSelectedWeapon != null && CurrentSelectedWeapon.IsSelected)
        {
            return true;
        }
        return false;
    }

    void createMuzzleFlash()
    {
        if (CurrentSelectedWeapon.MuzzleFlashPosition == null || CurrentSelectedWeapon.MuzzleFlash == null)
        {
            return;
        }

        // Adds a random roll of 0 to 359 whole degrees around the barrel axis on each shot. The
        // rotation accumulates on the flash point itself, so each flash starts from a new angle.
        CurrentSelectedWeapon.MuzzleFlashPosition.transform.localRotation = CurrentSelectedWeapon.MuzzleFlashPosition.transform.localRotation * Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0, 360));
        Quaternion rotation = CurrentSelectedWeapon.MuzzleFlashPosition.transform.rotation;
        Vector3 position = CurrentSelectedWeapon.MuzzleFlashPosition.transform.position;

        GameObject flash = (GameObject)Instantiate(CurrentSelectedWeapon.MuzzleFlash, position, rotation);
        // Parenting keeps the flash attached to the muzzle as the weapon moves.
        TPSA_Utils.SetParentToObject(flash, CurrentSelectedWeapon.MuzzleFlashPosition);



    }

    // A weapon without a muzzle flash point sounds and pushes from the character.
    Transform MuzzleOrCharacter()
    {
        return CurrentSelectedWeapon.MuzzleFlashPosition != null ? CurrentSelectedWeapon.MuzzleFlashPosition : transform;
    }

    void createCapsule()
    {
        if (CurrentSelectedWeapon.Capsule == null) { return; }

        // The shell spawns 0.2 units above the weapon with a random orientation; the prefab must
        // have a Rigidbody.
        GameObject capsule = (GameObject)Instantiate(CurrentSelectedWeapon.Capsule, CurrentSelectedWeapon.Weapon.position + new Vector3(0f, 0.2f, 0f), UnityEngine.Random.rotation);

        if (CurrentSelectedWeapon.CapsulePosition == null)
        {
            // Without an ejection point, the shell is thrown along the weapon's right axis with a
            // force of CapsuleForce plus a random 1 to 49.
            capsule.GetComponent<Rigidbody>().AddForce(CurrentSelectedWeapon.Weapon.right * (CurrentSelectedWeapon.CapsuleForce + UnityEngine.Random.Range(1, 50)));
        }
        else
        {
            capsule.GetComponent<Rigidbody>().AddForce(CurrentSelectedWeapon.CapsulePosition.right * (CurrentSelectedWeapon.CapsuleForce + UnityEngine.Random.Range(1, 50)));
        }
    }


    void createBulletMark(RaycastHit hit)
    {

    }



    public void WhileShooting()
    {
        // Resolved before the ammo check because both branches play sound from it.
        Transform muzzle = MuzzleOrCharacter();
        // Each call with ammo left fires one shot and spends exactly one bullet, even when
        // BulletPerShot sends several rays.
        if (CurrentSelectedWeapon.BulletsLeft > 0)
        {
            //update crosshair animation
            crosshairCurretSize = Mathf.SmoothDamp(crosshairCurretSize, crosshairMaxSize, ref crosshairAnimSpeed, CrosshairSmoothTime);

            if (CurrentSelectedWeapon.ShootSound != null)
            {
                TPSA_Utils.PlaySoundAtPosition(CurrentSelectedWeapon.ShootSound, muzzle.position, 0.5f, muzzle, 1f);
            }

            // Ammo drops before the effects and the fire-type dispatch, so a FireType outside the
            // three handled values still uses a bullet.
            CurrentSelectedWeapon.BulletsLeft--;
            createCapsule();
            createMuzzleFlash();

            if (CurrentSelectedWeapon.FireType == TPSA_FireType.Type.Raycast)
            {
                RaycastFire();
            }
            else if (CurrentSelectedWeapon.FireType == TPSA_FireType.Type.Physics)
            {

                PhysicsFire();
            }
            else if (CurrentSelectedWeapon.FireType == TPSA_FireType.Type.Trajectory)
            {
                TrajectoryFire();
            }
        }
        else
        {

            // The empty click plays at most once per second however often this is called; called
            // at 10.2 s, it is next allowed after 11.2 s.
            if (lastTimePlayedFX < Time.time)
            {
                lastTimePlayedFX = Time.time + 1f;
                if (CurrentSelectedWeapon.NoBulletsSound != null)
                {
                    TPSA_Utils.PlaySoundAtPosition(CurrentSelectedWeapon.NoBulletsSound, muzzle.position, 0.5f, muzzle, 1f);
                }
            }
        }
    }

    public void WhileReloading()
    {
        // Reloading does nothing without a spare box.
        if (CurrentSelectedWeapon.BulletBoxCount > 0)
        {
            UseBulletBox();
        }
    }

    public void UseBulletBox()
    {

        if (CurrentSelectedWeapon.BulletBoxCount <= 0)
        {
            CurrentSelectedWeapon.BulletBoxCount = 0;
            return;
        }
        CurrentSelectedWeapon.BulletBoxCount--;
        // A reload replaces the magazine, so leftover rounds are discarded: 3 left with a
        // MaxBullets of 30 becomes 30, and one box is spent.
        CurrentSelectedWeapon.BulletsLeft = CurrentSelectedWeapon.MaxBullets;
    }

    public void PickUpWeapon(int weaponId)
    {
        foreach (TPSA_WeaponConfig wp in Weapons)
        {
            // Every slot with this id becomes owned and selected; an id that matches no slot
            // changes nothing.
            if (wp.WeaponId == weaponId)
            {
                wp.HasWeapon = true;
                SelectWeapon(weaponId);
            }
        }
    }

    public void PickBulletBox(int qtd, TPSA_BulletType.Type tp)
    {
        foreach (TPSA_WeaponConfig wp in Weapons)
        {
            // Every weapon using this bullet type gets the full amount, each capped at its own
            // BulletBoxMax: 3 boxes plus 4 with a maximum of 5 gives 5.
            if (wp.BulletType == tp)
            {
                wp.BulletBoxCount += qtd;
                if (wp.BulletBoxCount > wp.BulletBoxMax)
                {
                    wp.BulletBoxCount = wp.BulletBoxMax;
                }
            }
        }
    }


    private void CalculateDistance(float _range)
    {
        // Measures only while aiming with a weapon that has a muzzle point; otherwise
        // DistanceToTarget and ReachMinimumDistance keep their last values.
        if (PController.IsAimed == false || CurrentSelectedWeapon == null || CurrentSelectedWeapon.MuzzleFlashPosition == null)
        {
            return;
        }
        RaycastHit hit;
        // Casts through the centre of Camera.main, not through the player camera that firing uses.
        Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));

        bool hittedRaycast = false;
        //Get distance
        if (Physics.Raycast(ray, out hit, _range))
        {
            // Only tagged hits count. A hit on an Untagged collider leaves DistanceToTarget
            // unchanged and ReachMinimumDistance false.
            if (hit.collider != null && hit.collider.tag != null && hit.collider.tag != string.Empty && hit.collider.tag != "Untagged")
            {
                // Copies the surface's tag onto this controller's own GameObject.
                this.tag = hit.collider.tag;
                hittedRaycast = true;
                // Measured from the character, not the camera, so a wall 3 units from the
                // character sets ReachMinimumDistance under the default minimum of 4.
                DistanceToTarget = Vector3.Distance(hit.point, PController.AimController.Character.position);
            }
        }
        else
        {
            hittedRaycast = false;
            DistanceToTarget = _range;
        }


        if (DistanceToTarget > 0f && DistanceToTarget < MinimumDistanceToAim && hittedRaycast)
        {
            ReachMinimumDistance = true;
        }
        else
        {
            ReachMinimumDistance = false;
        }
    }




    GameObject InstantiateParticle(RaycastHit hit, GameObject particle)
    {
        //create impact
        Quaternion rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
        Vector3 position = hit.point;

        GameObject go = (GameObject)Instantiate(particle, position, rotation);
        // The particle is parented to what was hit, so it moves with that object and is destroyed
        // along with it.
        go.transform.parent = hit.transform;
        return go;
    }


    public void MeleeAttack(GameObject gm, RaycastHit hit)
    {
        // Melee damage carries an empty ray and the weapon's current Damage and Power. gm must
        // have a Collider, because its tag also picks the hit particle.
        TPSA_Damage dmg = new TPSA_Damage();

        dmg.hit = hit;
        dmg.collider = gm.GetComponent<Collider>();
        dmg.ray = new Ray();
        dmg.Damage = CurrentSelectedWeapon.Damage;
        dmg.Power = CurrentSelectedWeapon.Power;
        // SendMessageUpwards reaches ReceiveDamage on the collider's object and its parents;
        // DontRequireReceiver makes a target without that method a no-op.
        gm.GetComponent<Collider>().SendMessageUpwards("ReceiveDamage", dmg, SendMessageOptions.DontRequireReceiver);
        GameObject go = TPSA_HitParticle.Instance.SelectHitParticle(gm.GetComponent<Collider>().tag);
        if (go != null)
        {
            InstantiateParticle(hit, go);
        }
    }

    void RaycastFire()
    {
        if (!HasWeaponSelected())
        {
            return;
        }

        // Each bullet of a shot gets its own randomly spread ray.
        for (int i = 0; i < CurrentSelectedWeapon.BulletPerShot; ++i)
        {
            Vector3 direction;
            RaycastHit hit;
            // Spread is a uniform offset of up to Accuracy in viewport units around the screen
            // centre; an Accuracy of 0.02 aims anywhere from 0.48 to 0.52 on each axis.
            Ray ray = PController.PCamera.CameraObject.ViewportPointToRay(new Vector3(0.5f + UnityEngine.Random.Range(-CurrentSelectedWeapon.Accuracy, CurrentSelectedWeapon.Accuracy), 0.5f + UnityEngine.Random.Range(-CurrentSelectedWeapon.Accuracy, CurrentSelectedWeapon.Accuracy), 0));
            if (Physics.Raycast(ray, out hit, CurrentSelectedWeapon.ShootRange))
            {
                // Points from the hit back toward the muzzle, so negating it below pushes the body
                // away from the shooter.
                direction = -(hit.point - MuzzleOrCharacter().position).normalized;
                // Any rigidbody hit is pushed, tagged or not; the sounds, particles and damage
                // below need a tag.
                if (hit.rigidbody)
                {
                    hit.rigidbody.AddForceAtPosition(-CurrentSelectedWeapon.Power * direction, hit.point);
                }
                if (hit.collider != null && hit.collider.tag != null && hit.collider.tag != string.Empty && hit.collider.tag != "Untagged")
                {
                    //play sound fx
                    int rndSound = UnityEngine.Random.Range(0, 6);
                    // A random roll gates an extra impact sound, which the one-second
                    // lastTimePlayedFX gate throttles further.
                    if (rndSound == 0 || rndSound == 3 || rndSound == 6)
                    {
                        if (lastTimePlayedFX < Time.time)
                        {
                            lastTimePlayedFX = Time.time + 1f;
                            TPSA_Utils.PlaySoundAtPosition(TPSA_Sounds.Instance.SelectRandomFxAudio(), hit.point, 1f, hit.transform, 1f);
                        }
                    }


                    GameObject go = TPSA_HitParticle.Instance.SelectHitParticle(hit.collider.tag);
                    if(go!=null)
                    {
                        InstantiateParticle(hit, go);
                    }
                    

                    // Plays the hit sound for the tag no more than once every 0.3 seconds, across
                    // all rays.
                    if (lastTimePlayedHit < Time.time)
                    {
                        lastTimePlayedHit = Time.time + 0.3f;
                        TPSA_Utils.PlaySoundAtPosition(TPSA_Sounds.Instance.SelectHitAudio(hit.collider.tag), hit.point, 1f, hit.transform, 1.6f);
                    }

                    

                    //Damage
                    TPSA_Damage dmg = new TPSA_Damage();
                    dmg.hit = hit;
                    dmg.collider = hit.collider;
                    dmg.ray = ray;
                    dmg.Damage = CurrentSelectedWeapon.Damage;
                    dmg.Power = CurrentSelectedWeapon.Power;
                    // ReceiveDamage goes to the hit collider and its parents; hit, ray and
                    // collider tell the receiver where it was struck.
                    hit.collider.SendMessageUpwards("ReceiveDamage", dmg, SendMessageOptions.DontRequireReceiver);
                    go = null;

                    Debug.Log("Ray : " + hit.transform.name);
                    // Soldier and population targets also get a flat ApplyDamage of 50 on top of
                    // ReceiveDamage. It goes to hit.transform, which is the rigidbody's object
                    // when there is one.
                    if (hit.transform.CompareTag("Soldier")) {
                        hit.transform.gameObject.SendMessage("ApplyDamage", 50, SendMessageOptions.DontRequireReceiver);
                    }
                    else if (hit.transform.CompareTag("population")){
                        
                        hit.transform.gameObject.SendMessage("ApplyDamage", 50, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }
    }

    void PhysicsFire()
    {
        // Needs both a projectile prefab and a spawn point; otherwise no projectile is made,
        // although WhileShooting has already spent the bullet.
        if (CurrentSelectedWeapon.PhysicsFireObject != null && CurrentSelectedWeapon.PhysicsFireObjectPosition != null)
        {
            // Projectile damage has no hit or ray yet; the projectile component carries it in
            // DamageInformation.
            TPSA_Damage dmg = new TPSA_Damage();
            dmg.hit = new RaycastHit();
            dmg.collider = null;
            dmg.ray = new Ray();
            dmg.Damage = CurrentSelectedWeapon.Damage;
            dmg.Power = CurrentSelectedWeapon.Power;

            RaycastHit hit;
            Ray ray = PController.PCamera.CameraObject.ViewportPointToRay(new Vector3(0.5f + UnityEngine.Random.Range(-CurrentSelectedWeapon.Accuracy, CurrentSelectedWeapon.Accuracy), 0.5f + UnityEngine.Random.Range(-CurrentSelectedWeapon.Accuracy, CurrentSelectedWeapon.Accuracy), 0));
            Physics.Raycast(ray, out hit, CurrentSelectedWeapon.ShootRange);

            GameObject phy = (GameObject)Instantiate(CurrentSelectedWeapon.PhysicsFireObject, CurrentSelectedWeapon.PhysicsFireObjectPosition.position, CurrentSelectedWeapon.PhysicsFireObjectPosition.rotation);
            TPSA_PhysicsFireObject fireObject = phy.GetComponent<TPSA_PhysicsFireObject>();
            fireObject.DamageInformation = dmg;
            Rigidbody body = phy.GetComponent<Rigidbody>();

            // Making the body non-kinematic and its collider solid lets physics move the
            // projectile and collide it; the Collider must sit on the Rigidbody's object.
            body.isKinematic = false;
            body.GetComponent<Collider>().isTrigger = false;

            // Stored so FixedUpdate keeps pushing it; a later shot replaces it.
            physicsObjects = phy;
        }

    }

    void TrajectoryFire()
    {
        //Prepare damage
        TPSA_Damage dmg = new TPSA_Damage();
        dmg.hit = new RaycastHit();
        dmg.collider = null;
        dmg.ray = new Ray();
        dmg.Damage = CurrentSelectedWeapon.Damage;
        dmg.Power = CurrentSelectedWeapon.Power;

        // Nothing is checked here, so trajectory weapons must have PhysicsFireObject and
        // PhysicsFireObjectPosition set.
        GameObject phy = (GameObject)Instantiate(CurrentSelectedWeapon.PhysicsFireObject, CurrentSelectedWeapon.PhysicsFireObjectPosition.position, CurrentSelectedWeapon.PhysicsFireObjectPosition.rotation);
        TPSA_PhysicsFireObject fireObject = phy.GetComponent<TPSA_PhysicsFireObject>();
        fireObject.DamageInformation = dmg;
        Rigidbody body = phy.GetComponent<Rigidbody>();

        body.isKinematic = false;
        body.GetComponent<Collider>().isTrigger = false;
        // Velocity is zeroed and then VelocityChange adds the player's computed launch velocity,
        // so the projectile starts at exactly that velocity regardless of its mass.
        body.GetComponent<Rigidbody>().velocity = Vector3.zero;
        body.GetComponent<Rigidbody>().AddForce(PController.GetStartingVelocity(), ForceMode.VelocityChange);
    }



}
