/*
 * Performs a fire spell in up to three combo steps. OnEnter spends mana and picks the duration,
 * animation, sound, invulnerability, lunge window and four timed sphere hits from the form, the
 * combo step and whether the animator reports the body grounded. FixedUpdate steers toward the
 * lock-on target, moves the body and fires each sphere once when its time is reached. Near the end
 * it can chain into the next step of Fire, Blizzard or Thunder. comboState travels over the
 * network as one byte, and without mana the state ends or chains on its first tick without
 * hitting.
 */
using RoR2;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using EntityStates;
using UnityEngine.Networking;

namespace EntityStates.SoraStates {
    public class Fire : BaseSkillState {
        /// <summary>
        /// Values are serialized as a byte and passed as numbers into Blizzard and Thunder when
        /// chaining, so the order Combo1, Combo2, Combo3 matters.
        /// </summary>
        public enum ComboState : int { Combo1, Combo2, Combo3 }
        /// <summary>
        /// The last 0.1 s of each attack is the cancel window, and it is left out of the base-form
        /// grounded invulnerability.
        /// </summary>
        public float earlyExitDuration = 0.1f;
        /// <summary>
        /// Each flag makes its sphere fire only once per state, even though its time check stays
        /// true on later ticks.
        /// </summary>
        private bool fired1 = false;
        private bool fired2 = false;
        private bool fired3 = false;
        private bool fired4 = false;

        private GameObject FiragaEffect;
        private ManaHandler manaHandler;
        public float duration;
        public float stopwatch;
        private Animator animator;
        private bool grounded;
        /// <summary>
        /// Holds attackSpeedStat, which scales every damage and proc coefficient set in OnEnter;
        /// durations and hit times do not scale with it.
        /// </summary>
        private float ASCM;
        private Vector3 initialForwardDirection;
        public ComboState comboState;
        private GameObject spawnedFireEffect;
        private HurtBox lockOn;
        /// <summary>
        /// Spent once on each entry while manaState is true.
        /// </summary>
        public static float cost = 10f;

        public override void OnSerialize(NetworkWriter writer) {
            base.OnSerialize(writer);
            // Sent as one byte, so a chained step set before SetNextState reaches the other copies
            // of the state.
            writer.Write((byte)comboState);
        }

        public override void OnDeserialize(NetworkReader reader) {
            base.OnDeserialize(reader);
            comboState = (ComboState)reader.ReadByte();
        }

        public override void OnEnter() {
            base.OnEnter();
            lockOn = base.GetComponent<MagicLockOn>().GetTrackingTarget();
            initialForwardDirection = forwardDirection;

            FiragaEffect = SoraKH2.Assets.FireEffect;
            
            ASCM = 1f * attackSpeedStat;
            stopwatch = 0f;
            animator = GetModelAnimator();
            // Grounded status comes from the animator parameter, not the motor, and is fixed for
            // the whole state.
            grounded = animator.GetBool("isGrounded");
            manaHandler = GetComponent<ManaHandler>();

            if (manaHandler.manaState) {
                manaHandler.SpendMana(cost);

                switch (manaHandler.currentForm) {
                case ManaHandler.Formchange.BaseForm:
                    switch (comboState) {
                    case ComboState.Combo1:
                    case ComboState.Combo2:
                        if (grounded) {
                            duration = 1.0f;
                            PlayAnimation("FullBody, Override", "MagicFire", "Fire.playbackRate", this.duration);
                            AkSoundEngine.PostEvent(4078968427U, base.characterBody.gameObject); //PlaySound
                            
                            // Example: 1.0 − 0.1 gives 0.9 s of invulnerability, ending when the
                            // cancel window opens.
                            characterBody.AddTimedBuff(RoR2.BuffIndex.HiddenInvincibility, this.duration - this.earlyExitDuration);

                            // Hits land at 0.2, 0.4, 0.6 and 0.8 s, the last for double damage. At
                            // attack speed 1.5 the coefficients become 3, 3, 3 and 6 with proc
                            // 1.5, and each enemy hit gives drive 2.5.
                            SphereSetup1(3.0f, 0f, 2f * ASCM, 1.0f * ASCM, 0.2f, 2.5f);
                            SphereSetup2(3.0f, 0f, 2f * ASCM, 1.0f * ASCM, 0.4f, 2.5f);
                            SphereSetup3(3.0f, 0f, 2f * ASCM, 1.0f * ASCM, 0.6f, 2.5f);
                            SphereSetup4(3.0f, 0f, 4f * ASCM, 1.0f * ASCM, 0.8f, 2.5f);

                        } else {
                            // In the air there is no invulnerability, and the same hits spread
                            // over 1.5 s, so the cancel window opens at 1.4 s.
                            duration = 1.5f;
                            PlayAnimation("FullBody, Override", "MagicFireAir", "Fire.playbackRate", this.duration);
                            AkSoundEngine.PostEvent(4078968427U, base.characterBody.gameObject); //PlaySound

                            SphereSetup1(3.0f, 0f, 2f * ASCM, 1.0f * ASCM, 0.2f, 2.5f);
                            SphereSetup2(3.0f, 0f, 2f * ASCM, 1.0f * ASCM, 0.4f, 2.5f);
                            SphereSetup3(3.0f, 0f, 2f * ASCM, 1.0f * ASCM, 0.6f, 2.5f);
                            SphereSetup4(3.0f, 0f, 4f * ASCM, 1.0f * ASCM, 0.8f, 2.5f);
                        }
                        break;
                    case ComboState.Combo3:
                        if (grounded) {
                            duration = 1.5f;
                            PlayAnimation("FullBody, Override", "MagicFireFinish", "Fire.playbackRate", this.duration);
                            AkSoundEngine.PostEvent(1829587354U, base.characterBody.gameObject); //PlaySound

                            characterBody.AddTimedBuff(RoR2.BuffIndex.HiddenInvincibility, this.duration - this.earlyExitDuration);

                            // The grounded finisher's spheres are wider (radius 4 against 3), and
                            // each enemy hit yields drive 5 instead of 2.5.
                            SphereSetup1(4.0f, 0f, 3f * ASCM, 1.0f * ASCM, 0.4f, 5f);
                            SphereSetup2(4.0f, 0f, 3f * ASCM, 1.0f * ASCM, 0.6f, 5f);
                            SphereSetup3(4.0f, 0f, 3f * ASCM, 1.0f * ASCM, 0.8f, 5f);
                            SphereSetup4(4.0f, 0f, 6f * ASCM, 1.0f * ASCM, 1.0f, 5f);

                        } else {
                            duration = 1.5f;
                            PlayAnimation("FullBody, Override", "MagicFireAir", "Fire.playbackRate", this.duration);
                            AkSoundEngine.PostEvent(1829587354U, base.characterBody.gameObject); //PlaySound

                            SphereSetup1(4.0f, 0f, 3f * ASCM, 1.0f * ASCM, 0.4f, 2.5f);
                            SphereSetup2(4.0f, 0f, 3f * ASCM, 1.0f * ASCM, 0.6f, 2.5f);
                            SphereSetup3(4.0f, 0f, 3f * ASCM, 1.0f * ASCM, 0.8f, 2.5f);
                            SphereSetup4(4.0f, 0f, 6f * ASCM, 1.0f * ASCM, 1.0f, 2.5f);
                        }
                        break;
                    }
                    break;
                case ManaHandler.Formchange.WisdomForm:
                    switch (comboState) {
                    case ComboState.Combo1:
                    case ComboState.Combo2:
                        if (grounded) { // ON THE GROUND ANIMATIONS HERE
                            duration = 1.0f;
                            PlayAnimation("FullBody, Override", "MagicFire", "Fire.playbackRate", this.duration);
                            PlayAnimation("Body", "AtckGroundWisdom", "GroundAttack.playbackRate", this.duration);
                            AkSoundEngine.PostEvent(4078968427U, base.characterBody.gameObject); //PlaySound

                            // Wisdom grants a flat 0.7 s of invulnerability, matching the end of
                            // the lunge window set next.
                            characterBody.AddTimedBuff(RoR2.BuffIndex.HiddenInvincibility, 0.7f);

                            // The lunge runs from 0.1 s to 0.7 s, its speed falling from 10 × 5 =
                            // 50 toward 10 × 1 = 10.
                            MoveSetup(0.1f, 0.7f, 5f, 1f); //(float start, float stop, float speed1, float speed2)

                            // Wisdom hits give no drive.
                            SphereSetup1(3.0f, 0f, 2f * ASCM, 1.0f * ASCM, 0.2f, 0f);
                            SphereSetup2(3.0f, 0f, 2f * ASCM, 1.0f * ASCM, 0.4f, 0f);
                            SphereSetup3(3.0f, 0f, 2f * ASCM, 1.0f * ASCM, 0.6f, 0f);
                            SphereSetup4(3.0f, 0f, 4f * ASCM, 1.0f * ASCM, 0.8f, 0f);

                        } else { //IN AIR ANIMATIONS HERE
                            duration = 1.5f;
                            PlayAnimation("FullBody, Override", "MagicFireAir", "Fire.playbackRate", this.duration);
                            PlayAnimation("Body", "AtckAirWisdom", "GroundAttack.playbackRate", this.duration);
                            AkSoundEngine.PostEvent(4078968427U, base.characterBody.gameObject); //PlaySound

                            MoveSetup(0.1f, 0.7f, 5f, 1f);

                            SphereSetup1(3.0f, 0f, 2f * ASCM, 1.0f * ASCM, 0.2f, 0f);
                            SphereSetup2(3.0f, 0f, 2f * ASCM, 1.0f * ASCM, 0.4f, 0f);
                            SphereSetup3(3.0f, 0f, 2f * ASCM, 1.0f * ASCM, 0.6f, 0f);
                            SphereSetup4(3.0f, 0f, 4f * ASCM, 1.0f * ASCM, 0.8f, 0f);
                        }
                        break;
                    case ComboState.Combo3:
                        if (grounded) { // ON THE GROUND ANIMATIONS HERE
                            duration = 1.5f;
                            PlayAnimation("FullBody, Override", "MagicFireFinish", "Fire.playbackRate", this.duration);
                            PlayAnimation("Body", "AtckGroundWisdom", "GroundAttack.playbackRate", this.duration);
                            AkSoundEngine.PostEvent(1829587354U, base.characterBody.gameObject); //PlaySound

                            characterBody.AddTimedBuff(RoR2.BuffIndex.HiddenInvincibility, 0.7f);

                            // The grounded finisher lunges harder, from 75 falling toward 13, and
                            // its spheres widen to radius 5.
                            MoveSetup(0.1f, 0.7f, 7.5f, 1.3f);

                            SphereSetup1(5.0f, 0f, 3f * ASCM, 1.0f * ASCM, 0.4f, 0f);
                            SphereSetup2(5.0f, 0f, 3f * ASCM, 1.0f * ASCM, 0.6f, 0f);
                            SphereSetup3(5.0f, 0f, 3f * ASCM, 1.0f * ASCM, 0.8f, 0f);
                            SphereSetup4(5.0f, 0f, 6f * ASCM, 1.0f * ASCM, 1.0f, 0f);

                        } else { //IN AIR ANIMATIONS HERE
                            duration = 1.5f;
                            PlayAnimation("FullBody, Override", "MagicFireAir", "Fire.playbackRate", this.duration);
                            PlayAnimation("Body", "AtckAirWisdom", "GroundAttack.playbackRate", this.duration);
                            AkSoundEngine.PostEvent(1829587354U, base.characterBody.gameObject); //PlaySound

                            MoveSetup(0.1f, 0.7f, 7.5f, 1f);

                            SphereSetup1(4.0f, 0f, 3f * ASCM, 1.0f * ASCM, 0.4f, 0f);
                            SphereSetup2(4.0f, 0f, 3f * ASCM, 1.0f * ASCM, 0.6f, 0f);
                            SphereSetup3(4.0f, 0f, 3f * ASCM, 1.0f * ASCM, 0.8f, 0f);
                            SphereSetup4(4.0f, 0f, 6f * ASCM, 1.0f * ASCM, 1.0f, 0f);
                        }
                        break;
                    }
                    break;
                case ManaHandler.Formchange.MasterForm:
                    // Master form ignores the combo step and the grounded flag. It always uses one
                    // set: 1.0 s, hits at 0.2 to 0.8 s with no drive, and a lunge from 75 falling
                    // toward 10.
                    duration = 1.0f;
                    PlayAnimation("FullBody, Override", "MagicFire", "Fire.playbackRate", this.duration);
                    AkSoundEngine.PostEvent(4078968427U, base.characterBody.gameObject); //PlaySound

                    characterBody.AddTimedBuff(RoR2.BuffIndex.HiddenInvincibility, 0.7f);

                    MoveSetup(0.1f, 0.7f, 7.5f, 1.0f);

                    SphereSetup1(3.0f, 0f, 2f * ASCM, 1.0f * ASCM, 0.2f, 0f);
                    SphereSetup2(3.0f, 0f, 2f * ASCM, 1.0f * ASCM, 0.4f, 0f);
                    SphereSetup3(3.0f, 0f, 2f * ASCM, 1.0f * ASCM, 0.6f, 0f);
                    SphereSetup4(3.0f, 0f, 4f * ASCM, 1.0f * ASCM, 0.8f, 0f);

                    // Because the step is reset on every entry, a chained master Fire always
                    // passes Combo2 onward, so the Combo3 block on chaining never applies here.
                    comboState = ComboState.Combo1;
                    break;
                }
            } else {
                // With no mana, duration 0 opens the cancel window on the first tick, so a held
                // key still chains. Otherwise the state returns to main before any hit, and the 99
                // s timers are never reached.
                duration = 0f;
                SphereSetup1(0.1f, 0f, 1.5f, 1f, 99f, 0f);
                SphereSetup2(0.1f, 0f, 1.5f, 1f, 99f, 0f);
                SphereSetup3(0.1f, 0f, 1.5f, 1f, 99f, 0f);
                SphereSetup4(0.1f, 0f, 1.5f, 1f, 99f, 0f);
            }
        }

        //setup movement
        float MoveStartTime;
        /// <summary>
        /// MoveStopTime ends the lunge window and is also the span of the speed lerp. These stay 0
        /// in base form, which never lunges.
        /// </summary>
        float MoveStopTime;
        float MoveSpeed;
        float initialSpeedCoefficient;
        float finalSpeedCoefficient;
        public void MoveSetup(float start, float stop, float speed1, float speed2) {
            MoveStartTime = start;
            MoveStopTime = stop;
            initialSpeedCoefficient = speed1;
            finalSpeedCoefficient = speed2;
        }

        private void RecalculateMoveSpeed() {
            // Mathf.Lerp clamps its fraction to 0..1. Example with 5 and 1 over 0.7 s: at 0.35 s
            // the fraction is 0.5 and the lerp gives 3, so MoveSpeed is 30.
            MoveSpeed = 10f * Mathf.Lerp(initialSpeedCoefficient, finalSpeedCoefficient, base.fixedAge / MoveStopTime);
        }

        /// <summary>
        /// Set every tick in FixedUpdate and used as the lunge direction, while the hit spheres use
        /// characterDirection.forward.
        /// </summary>
        private Vector3 forwardDirection;

        /// <summary>
        /// Hit slot 1 is filled by SphereSetup1 with the time after entry it fires, then the values
        /// SphereAttack receives for it. Slots 2 to 4 follow the same layout.
        /// </summary>
        private float timer1;
        private float radiu1;
        private float dista1;
        private float damge1;
        private float procc1;
        private float DRrec1;

        private float timer2;
        private float radiu2;
        private float dista2;
        private float damge2;
        private float procc2;
        private float DRrec2;

        private float timer3;
        private float radiu3;
        private float dista3;
        private float damge3;
        private float procc3;
        private float DRrec3;

        private float timer4;
        private float radiu4;
        private float dista4;
        private float damge4;
        private float procc4;
        private float DRrec4;
        public override void FixedUpdate() {
            base.FixedUpdate();

            // With a target the body turns toward it each tick and lunges straight at it,
            // including any height difference.
            if (lockOn != null) {
                forwardDirection = (lockOn.transform.position - base.transform.position).normalized;
                base.characterDirection.moveVector = forwardDirection;
            } else {
                forwardDirection = base.characterDirection.forward;
                base.characterDirection.moveVector = initialForwardDirection;
            }

            // Unity's == null turns true once the effect is destroyed after its 1 s lifetime, so
            // it stops following the body then.
            if (spawnedFireEffect != null) {
                spawnedFireEffect.transform.position = base.transform.position;
            }

            switch (manaHandler.currentForm) {
            case ManaHandler.Formchange.WisdomForm:
                if (base.fixedAge >= MoveStartTime && base.fixedAge <= MoveStopTime && base.characterMotor && base.characterDirection) { //move in stuff here
                    RecalculateMoveSpeed();

                    //movespeed increase
                    Vector3 velocity = forwardDirection * MoveSpeed;
                    float verticalSpeed = velocity.y;
                    velocity.y = 0f;
                    float speedCap = Mathf.Max(Vector3.Dot(velocity, forwardDirection), 0f);
                    velocity = forwardDirection * speedCap;
                    // Vertical speed is the target-directed lift floored at 3, so the lunge never
                    // drives downward. Example: forward (0,0,1) and MoveSpeed 30 give (0,3,30).
                    // Forward (0,0.6,0.8) gives horizontal 30 × 0.64 × 0.8 = 15.36 and vertical
                    // max(18, 3) = 18.
                    velocity.y = Mathf.Max(verticalSpeed, 3f);

                    base.characterMotor.velocity = velocity;
                }
                break;
            case ManaHandler.Formchange.MasterForm:
                // Same lunge as Wisdom, driven by Master's MoveSetup values.
                if (base.fixedAge >= MoveStartTime && base.fixedAge <= MoveStopTime && base.characterMotor && base.characterDirection) { //move in stuff here
                    RecalculateMoveSpeed();

                    Vector3 velocity = forwardDirection * MoveSpeed;
                    float verticalSpeed = velocity.y;
                    velocity.y = 0f;
                    float speedCap = Mathf.Max(Vector3.Dot(velocity, forwardDirection), 0f);
                    velocity = forwardDirection * speedCap;
                    velocity.y = Mathf.Max(verticalSpeed, 3f);

                    base.characterMotor.velocity = velocity;
                }
                break;
            default:
                // Forms without a lunge case, such as BaseForm, pin vertical speed to 0 and
                // horizontal speed to at most 1 per axis every tick. This holds the body nearly
                // still in the air or on the ground.
                base.characterMotor.velocity.y = 0f;
                base.characterMotor.velocity.x = Mathf.Clamp(base.characterMotor.velocity.x, -1f, 1f);
                base.characterMotor.velocity.z = Mathf.Clamp(base.characterMotor.velocity.z, -1f, 1f);
                break;
            }

            // The cancel window runs on authority only and opens earlyExitDuration before the end,
            // for example at 0.9 s of a 1.0 s attack.
            if (base.isAuthority && base.fixedAge >= duration - earlyExitDuration) { //canceling into the next attack
                // Inputs are checked in the order primary, secondary, utility, so with several
                // held the next Fire wins; Combo3 never chains.
                if (base.inputBank.skill1.down && comboState != ComboState.Combo3) {
                    Fire fire = new Fire();
                    fire.comboState = comboState + 1;
                    outer.SetNextState(fire);
                    return;
                }
                if (base.inputBank.skill2.down && comboState != ComboState.Combo3) { //skipping to other strand
                    Blizzard blizzard = new Blizzard();
                    // The cast carries the step's number, so Combo1 (0) becomes value 1 of
                    // Blizzard's enum.
                    blizzard.comboState = (Blizzard.ComboState)(comboState + 1);
                    outer.SetNextState(blizzard);
                    return;
                }
                if (base.inputBank.skill3.down && comboState != ComboState.Combo3) { //skipping to other strand
                    Thunder thunder = new Thunder();
                    thunder.comboState = (Thunder.ComboState)(comboState + 1);
                    outer.SetNextState(thunder);
                    return;
                }
            }

            // Once fixedAge reaches duration the state returns to main before this tick's hit
            // checks, so a hit timed at or after duration never fires.
            if (base.fixedAge >= duration) {
                outer.SetNextStateToMain(); //attack is done
            } else if (stopwatch <= duration) {
                // The first hit also spawns the fire effect facing the body, destroyed after 1 s,
                // and plays the hit sound; later hits only deal damage.
                if (!fired1 && base.fixedAge >= timer1) {
                    spawnedFireEffect = UnityEngine.Object.Instantiate<GameObject>(SoraKH2.Assets.FireEffect, base.transform.position, Util.QuaternionSafeLookRotation(base.characterDirection.forward));
                    UnityEngine.Object.Destroy(spawnedFireEffect, 1f);

                    AkSoundEngine.PostEvent(209149842U, base.characterBody.gameObject); //PlaySound
                    SphereAttack(radiu1, dista1, damge1, procc1, DRrec1);
                    fired1 = true;
                }
                // Each check is independent, so a long tick can fire several spheres at once, in
                // slot order.
                if (!fired2 && base.fixedAge >= timer2) {
                    SphereAttack(radiu2, dista2, damge2, procc2, DRrec2);
                    fired2 = true;
                }
                if (!fired3 && base.fixedAge >= timer3) {
                    SphereAttack(radiu3, dista3, damge3, procc3, DRrec3);
                    fired3 = true;
                }
                if (!fired4 && base.fixedAge >= timer4) {
                    SphereAttack(radiu4, dista4, damge4, procc4, DRrec4);
                    fired4 = true;
                }
            }
        }

        /// <summary>
        /// The fifth argument is the hit time in seconds after entry, and the sixth is the drive
        /// gained per enemy hit.
        /// </summary>
        public void SphereSetup1(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer, float driveRecovery) {
            timer1 = timer;
            radiu1 = radius;
            dista1 = distance;
            damge1 = DamageCoefficient;
            procc1 = ProcCoefficient;
            DRrec1 = driveRecovery;
        }
        public void SphereSetup2(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer, float driveRecovery) {
            timer2 = timer;
            radiu2 = radius;
            dista2 = distance;
            damge2 = DamageCoefficient;
            procc2 = ProcCoefficient;
            DRrec2 = driveRecovery;
        }
        public void SphereSetup3(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer, float driveRecovery) {
            timer3 = timer;
            radiu3 = radius;
            dista3 = distance;
            damge3 = DamageCoefficient;
            procc3 = ProcCoefficient;
            DRrec3 = driveRecovery;
        }
        public void SphereSetup4(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer, float driveRecovery) {
            timer4 = timer;
            radiu4 = radius;
            dista4 = distance;
            damge4 = DamageCoefficient;
            procc4 = ProcCoefficient;
            DRrec4 = driveRecovery;
        }
        /// <summary>
        /// The sphere is centered 0.8 above the motor's position and distance along the facing.
        /// Every call shown passes distance 0, so it centers on the body.
        /// </summary>
        public void SphereAttack(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float DriveRecovery) { //basically an overlap AoE
            // This list lives for one call only, so each of the four spheres can hit the same
            // enemy once, up to four hits per state.
            List<HurtBoxGroup> AlreadyHit = new List<HurtBoxGroup>();
            Vector3 position = base.characterMotor.transform.position + Vector3.up * 0.8f + base.characterDirection.forward * distance;
            Collider[] colliders = Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask);
            foreach (Collider collider in colliders) {
                HurtBox hurtbox = collider.GetComponentInChildren<HurtBox>();
                // A body with several hurtbox colliders inside the sphere is found once per
                // collider; matching on hurtBoxGroup keeps it to one hit.
                if (AlreadyHit.Where(x => x == hurtbox.hurtBoxGroup).Count() > 0) { //if my hurtbox has already been hit, don't hit it again. prevent infinite damage
                } else {
                    // Hurtboxes on the caster's own team are skipped and not recorded.
                    if (hurtbox.GetComponent<RoR2.HurtBox>().teamIndex != base.teamComponent.teamIndex) {
                        AlreadyHit.Add(hurtbox.hurtBoxGroup); // add my hurtbox to the list of hit things, to prevent multiple colliders from hitting from the same enemy

                        DamageInfo damageinfo = new DamageInfo();
                        damageinfo.damage = this.damageStat * DamageCoefficient;
                        damageinfo.attacker = this.gameObject;
                        damageinfo.procCoefficient = ProcCoefficient;
                        damageinfo.position = hurtbox.transform.position;
                        // Crit is rolled separately for each enemy hit.
                        damageinfo.crit = RollCrit();
                        damageinfo.damageType = DamageType.Stun1s;

                        HealthComponent healthComponent = hurtbox.healthComponent;
                        healthComponent.TakeDamage(damageinfo);
                        // Reporting the hit to GlobalEventManager lets on-hit and all-hit item
                        // effects trigger, scaled by procCoefficient.
                        GlobalEventManager.instance.OnHitEnemy(damageinfo, healthComponent.gameObject);
                        GlobalEventManager.instance.OnHitAll(damageinfo, healthComponent.gameObject);

                        // Drive is gained once per enemy hit, so three enemies in one sphere of a
                        // base Combo1 give three gains of 2.5.
                        manaHandler.GainDrive(DriveRecovery, 0f);
                    }
                }
            }
        }

        public override void OnExit() {
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            // Only interruptions at PrioritySkill or above can cut the attack short.
            return InterruptPriority.PrioritySkill;
        }
    }
}
