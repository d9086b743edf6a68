/*
 * Runs one step of a melee combo as a skill state. OnEnter reads the form from ManaHandler,
 * whether the character is grounded and the comboState step, then fills up to seven timed hit
 * slots, a movement window, an optional particle and sounds. FixedUpdate fires each slot once as
 * its time passes, as an overlap-sphere hit or, in WisdomForm, as homing orbs; it also steers
 * toward a lock-on target and drives velocity. Near the end of the step it may start a new
 * AttackCommand for the next step. OnExit tells AerialDodgeHandler whether the swing landed, which
 * gates the next swing.
 */
using RoR2;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.Orbs;



namespace EntityStates.SoraStates
{
    /// <summary>
    /// Each instance plays one combo step. Chaining creates a fresh instance, so every per-swing
    /// field below starts again from its initializer.
    /// </summary>
    public class AttackCommand : BaseState
    {
        /// <summary>
        /// Step index within the combo. It travels as a single byte, and FixedUpdate advances it
        /// with comboState + 1, so the order of the members matters.
        /// </summary>
        public enum ComboState
        {
            Combo1,
            Combo2,
            Combo3,
            Combo4
        }

        /// <summary>
        /// Seconds before duration at which input may chain into the next step; for example,
        /// duration 1 opens the window at 0.8 s. The immune and armor buffs are shortened by the
        /// same amount. The field is static, so a change affects every instance.
        /// </summary>
        public static float baseEarlyExitDuration = 0.2f;
        public static float forceMagnitude = 1f;
        public static string comboAttackSoundString;
        public static string finisherAttackSoundString;
        /// <summary>
        /// Set only when AerialDodgeHandler allowed the swing. OnExit writes canAttack back only in
        /// that case.
        /// </summary>
        private bool hasSwung = false;
        /// <summary>
        /// Records whether a lock-on target was found on entry.
        /// </summary>
        private bool HasLockOn = false;
        /// <summary>
        /// Attack speed stat captured on entry. It multiplies sphere damage and the mana and drive
        /// gains, and it sets how many on-hit passes run.
        /// </summary>
        private float ASCM;

        public static GameObject comboHitEffectPrefab;
        public static GameObject finisherHitEffectPrefab;
        public static GameObject comboSwingEffectPrefab;
        public static GameObject finisherSwingEffectPrefab;

        /// <summary>
        /// Movement window in seconds after entry, and the speed coefficients lerped across it.
        /// MoveSetup fills these and RecalculateMoveSpeed turns them into MoveSpeed.
        /// </summary>
        public float MoveStartTime = 0f;
        public float MoveStopTime = 0f;
        public float initialSpeedCoefficient = 0f;
        public float finalSpeedCoefficient = 0f;
        private float MoveSpeed = 0f;

        /// <summary>
        /// Set only by the grounded BaseForm finisher. It makes the particle spin instead of facing
        /// forward.
        /// </summary>
        private bool isExplosion = false;

        /// <summary>
        /// Seconds until delayVoice is posted. The default of 15 is later than every duration set
        /// here, so the voice only plays when a move lowers it.
        /// </summary>
        private float voiceDelay = 15f;
        private uint delayVoice = 0;
        private bool hasSpoken = false;

        /// <summary>
        /// Particle spawned at ParticleSpawnTimer seconds and kept for ParticleDuration. Because
        /// the default timer is 15, FixedUpdate never reaches the spawn branch unless EffectSetup
        /// has run.
        /// </summary>
        private GameObject ParticleEffect = null;
        private float ParticleSpawnTimer = 15f;
        private float ParticleDuration = 0;

        /// <summary>
        /// Sound event IDs, posted once per target hit and once per fired sphere slot. Some moves
        /// overwrite them on entry.
        /// </summary>
        private uint hitSound = 381936178;
        private uint swingSound = 3253491221;

        /// <summary>
        /// A finisher ends the chain. FixedUpdate will not offer the next step or the skill2 jump,
        /// and in WisdomForm it switches to the nine-shot pattern.
        /// </summary>
        private bool isFinisher = false;

        /// <summary>
        /// One-shot flags for the seven sphere slots. In WisdomForm the first three also guard the
        /// three normal orbs.
        /// </summary>
        private bool fired1 = false;
        private bool fired2 = false;
        private bool fired3 = false;
        private bool fired4 = false;
        private bool fired5 = false;
        private bool fired6 = false;
        private bool fired7 = false;

        /// <summary>
        /// Times of the nine WisdomForm finisher orbs, in seconds from entry. The last one, at 1.5
        /// s, falls well inside that move's 2.6 s duration.
        /// </summary>
        private float shot1 = 0.1f;
        private float shot2 = 0.25f;
        private float shot3 = 0.4f;
        private float shot4 = 0.55f;
        private float shot5 = 0.7f;
        private float shot6 = 1f;
        private float shot7 = 1.1f;
        private float shot8 = 1.2f;
        private float shot9 = 1.5f;

        /// <summary>
        /// One-shot flags for the nine finisher orbs, so each fires on only one tick.
        /// </summary>
        private bool shotFired1 = false;
        private bool shotFired2 = false;
        private bool shotFired3 = false;
        private bool shotFired4 = false;
        private bool shotFired5 = false;
        private bool shotFired6 = false;
        private bool shotFired7 = false;
        private bool shotFired8 = false;
        private bool shotFired9 = false;

        private float stopwatch;
        /// <summary>
        /// Length of the step in seconds. Hits fire only while fixedAge is at most this value, and
        /// reaching it returns to the main state.
        /// </summary>
        private float duration;
        private float earlyExitDuration;
        private Animator animator;
        /// <summary>
        /// Gates chaining: it must be true when the early-exit window opens for skill1 or skill2 to
        /// start a new step. OnExit also copies it into AerialDodgeHandler.canAttack. Many moves
        /// preset it to true; the others only get it when SphereAttack lands a hit.
        /// </summary>
        private bool hasHit;
        public ComboState comboState;
        private bool isGrounded;
        
        /// <summary>
        /// Target the character turns toward each tick. AttackLockOn supplies it on entry, and
        /// WisdomForm replaces it with MagicLockOn's target.
        /// </summary>
        private HurtBox lockOn;
        private GameObject CurrentParticle = null;
        /// <summary>
        /// GravSphere instance spawned by the MasterForm finisher and kept at the character's
        /// position each tick.
        /// </summary>
        private GameObject DisasterMagnet = null;
        /// <summary>
        /// Direction used for movement on this tick: toward the lock-on target if there is one,
        /// otherwise the character's facing.
        /// </summary>
        private Vector3 forwardDirection;
        private Vector3 initialRotation;

        /// <summary>
        /// Supplies the form on entry and receives the drive and mana gained from hits.
        /// </summary>
        private ManaHandler manaHandler;
        private ManaHandler.Formchange currentFormchange;

        //Attack Specifics/Values
        private float timer1;
        /// <summary>
        /// Seven parallel slots, each filled by the matching SphereSetupN. The timer field holds
        /// the fire time in seconds after entry; the rest hold the radius, forward offset, damage
        /// coefficient, proc coefficient, drive gain and mana gain passed to SphereAttack.
        /// </summary>
        private float radiu1;
        private float dista1;
        private float damge1;
        private float procc1;
        private float DRrec1;
        private float MPrec1;
        private float timer2;
        private float radiu2;
        private float dista2;
        private float damge2;
        private float procc2;
        private float DRrec2;
        private float MPrec2;
        private float timer3;
        private float radiu3;
        private float dista3;
        private float damge3;
        private float procc3;
        private float DRrec3;
        private float MPrec3;
        private float timer4;
        private float radiu4;
        private float dista4;
        private float damge4;
        private float procc4;
        private float DRrec4;
        private float MPrec4;
        private float timer5;
        private float radiu5;
        private float dista5;
        private float damge5;
        private float procc5;
        private float DRrec5;
        private float MPrec5;
        private float timer6;
        private float radiu6;
        private float dista6;
        private float damge6;
        private float procc6;
        private float DRrec6;
        private float MPrec6;
        private float timer7;
        private float radiu7;
        private float dista7;
        private float damge7;
        private float procc7;
        private float DRrec7;
        private float MPrec7;
        //End of Attack Specifics/Values

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Sets the lowest interrupt priority another state needs to cut this swing short.
            return InterruptPriority.PrioritySkill;
        }

        /// <summary>
        /// Writes comboState as one byte so that the copy of this state on other peers plays the
        /// same step. OnDeserialize reads it back in the same order.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write((byte)this.comboState);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            this.comboState = (ComboState)reader.ReadByte();
        }

        /// <summary>
        /// Configures the whole step before any tick runs. First everything is reset to defaults:
        /// seven idle slots at 15 s, a time no duration here reaches, and a zeroed movement setup.
        /// The form and step switch overwrites these only when AerialDodgeHandler.canAttack is
        /// true; otherwise the state runs its default one second and deals no hits.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            this.stopwatch = 0f;
            this.isFinisher = false;
            // For example, attack speed 1.5 gives ASCM 1.5.
            this.ASCM = 1f * this.attackSpeedStat;
            this.earlyExitDuration = AttackCommand.baseEarlyExitDuration;
            this.animator = base.GetModelAnimator();
            // Grounded state is read once from the animator, so landing or leaving the ground
            // mid-swing does not change the move.
            this.isGrounded = this.animator.GetBool("isGrounded");
            this.hasHit = false;
            this.duration = 1f;
            this.isExplosion = false;
            // The default target comes from AttackLockOn. If there is none, the current facing is
            // stored instead.
            this.lockOn = base.GetComponent<AttackLockOn>().GetTrackingTarget();
            if (lockOn)
            {
                this.HasLockOn = true;
            }
            else
            {
                this.HasLockOn = false;
                initialRotation = base.characterDirection.forward;
            }
            this.manaHandler = base.GetComponent<ManaHandler>();
            // The form stays fixed for the whole step, even if ManaHandler changes it later.
            currentFormchange = this.manaHandler.currentForm;

            // Resets every slot to timer 15 so that only the slots a move sets will fire.
            SphereSetup1(1f, 0f, 1f, 1f, 15f, 0f, 0f);
            SphereSetup2(1f, 0f, 1f, 1f, 15f, 0f, 0f);
            SphereSetup3(1f, 0f, 1f, 1f, 15f, 0f, 0f);
            SphereSetup4(1f, 0f, 1f, 1f, 15f, 0f, 0f);
            SphereSetup5(1f, 0f, 1f, 1f, 15f, 0f, 0f);
            SphereSetup6(1f, 0f, 1f, 1f, 15f, 0f, 0f);
            SphereSetup7(1f, 0f, 1f, 1f, 15f, 0f, 0f);
            MoveSetup(0f, 0f, 0f, 0f);

            // Without permission to attack, no move is set up and hasSwung stays false.
            if (base.GetComponent<AerialDodgeHandler>().canAttack)
            {
                this.hasSwung = true;
                switch (currentFormchange)
                {
                    case ManaHandler.Formchange.BaseForm:
                        switch (this.comboState)
                        {
                            // The empty case falls through to default. Combo1 and any unlisted
                            // value both play the opener and normalize comboState to Combo1.
                            case ComboState.Combo1:

                            default:
                                this.comboState = ComboState.Combo1;
                                if (!isGrounded)
                                {
                                    duration = 1f;
                                    base.PlayAnimation("FullBody, Override", "Air1", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    // Moves from 0.1 to 0.5 s at 10 × 1.5 = 15 units per second
                                    // along forwardDirection.
                                    MoveSetup(0.1f, 0.5f, 1.5f, 1.5f);
                                    
                                    // Arguments are radius, forward offset, damage, proc, fire
                                    // time, mana gain and drive gain. This slot hits a 1.3-unit
                                    // sphere centered 1 unit ahead at 0.25 s, giving mana 1 and
                                    // drive 5 per target (times ASCM). hasHit is not preset, so
                                    // the air opener chains only if this lands.
                                    SphereSetup1(1.3f, 1f, 1f, 1f, 0.25f, 1f, 5f);
                                } 
                                else
                                {
                                    duration = 1f;
                                    base.PlayAnimation("FullBody, Override", "Ground1", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    MoveSetup(0.2f, 0.5f, 2.5f, 2.5f);

                                    SphereSetup1(1.3f, 1f, 1f, 1f, 0.4f, 0.5f, 2.5f);
                                    SphereSetup2(1.3f, 1f, 1f, 1f, 0.7f, 0.5f, 2.5f);
                                    // The grounded opener chains even on a miss, because hasHit is
                                    // preset.
                                    hasHit = true;
                                }
                                break;


                            case ComboState.Combo2:
                                if (!isGrounded)
                                {
                                    duration = 1f;
                                    base.PlayAnimation("FullBody, Override", "Air2", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    MoveSetup(0.1f, 0.5f, 1f, 1f);

                                    SphereSetup1(1.3f, 1f, 2.5f, 1f, 0.2f, 1f, 5f);
                                    hasHit = true;
                                }
                                else
                                {
                                    duration = 1f;
                                    base.PlayAnimation("FullBody, Override", "Ground2", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    MoveSetup(0.1f, 0.75f, 1f, 1f);

                                    SphereSetup1(1.3f, 1f, 2.5f, 1f, 0.4f, 1f, 5f);
                                    hasHit = true;
                                }
                                break;

                            case ComboState.Combo3:
                                if (!isGrounded)
                                {
                                    duration = 1.3f;
                                    base.PlayAnimation("FullBody, Override", "Air3", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(1691652110, base.characterBody.gameObject);

                                    MoveSetup(0.1f, 0.8f, 1f, 1f);

                                    SphereSetup1(1.3f, 1f, 5f, 1f, 0.4f, 2f, 8f);
                                    hasHit = true;
                                } 
                                else
                                {
                                    duration = 1.3f;
                                    base.PlayAnimation("FullBody, Override", "GuardBreak", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(1691652110, base.characterBody.gameObject);

                                    // Guard break swaps both sounds and adds a particle that
                                    // appears 0.5 s in and lasts 1 s.
                                    this.hitSound = 4248817241;
                                    this.swingSound = 2896398689;
                                    this.EffectSetup(SoraKH2.Assets.GuardBreakEffect, 0.5f, 1f);

                                    MoveSetup(0.6f, 0.8f, 2f, 2f);

                                    // A larger, later hit: radius 2, centered 3 units ahead, at
                                    // 0.6 s, with damage coefficient 7.
                                    SphereSetup1(2f, 3f, 7f, 1f, 0.6f, 2.5f, 8f);
                                    hasHit = true;
                                }
                                break;


                            case ComboState.Combo4:
                                // Finisher, so FixedUpdate will not chain out of this step.
                                isFinisher = true;

                                if (!isGrounded)
                                {
                                    duration = 1.9f;
                                    base.PlayAnimation("FullBody, Override", "AerialFinish", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(1691652110, base.characterBody.gameObject);
                                    // Voice event posted 1.2 s in, inside the 1.9 s duration.
                                    this.voiceDelay = 1.2f;
                                    this.delayVoice = 1374903997;
                                    this.hitSound = 4248817241;
                                    this.EffectSetup(SoraKH2.Assets.AerialFinishEffect, 0.4f, 1.5f);

                                    MoveSetup(0.1f, 1.8f, 0.5f, 0.5f);

                                    SphereSetup1(2.6f, 0f, 2f, 1f, 0.4f, 1f, 5f);
                                    SphereSetup2(2.6f, 0f, 2f, 1f, 0.6f, 1f, 5f);
                                    SphereSetup3(2.6f, 0f, 2f, 1f, 0.8f, 1f, 5f);
                                    // Three light hits at 0.4, 0.6 and 0.8 s, then a heavier one
                                    // at 1.4 s with coefficient 4.
                                    SphereSetup4(2.6f, 0f, 4f, 1f, 1.4f, 1.5f, 6.5f);
                                    hasHit = true;
                                }
                                else
                                {
                                    duration = 1.35f;
                                    base.PlayAnimation("FullBody, Override", "Explosion", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(1374903997, base.characterBody.gameObject);
                                    this.hitSound = 4248817241;
                                    this.swingSound = 2339422931;
                                    // Immunity lasts until the chain window opens: 1.35 − 0.2 =
                                    // 1.15 s.
                                    base.characterBody.AddTimedBuff(BuffIndex.Immune, duration - earlyExitDuration);
                                    this.EffectSetup(SoraKH2.Assets.ExplosionEffect, 0.4f, 1f);
                                    // Makes the explosion particle spin in FixedUpdate.
                                    this.isExplosion = true;

                                    // Both speed coefficients are negative, so the horizontal
                                    // forwardSpeed works out to 0. From 0.6 to 0.8 s only the vertical
                                    // floor in FixedUpdate applies.
                                    MoveSetup(0.6f, 0.8f, -0.5f, -0.5f);

                                    // Spheres centered on the character (offset 0) with radius
                                    // 4.5, so the hits land all around the character.
                                    SphereSetup1(4.5f, 0f, 2f, 1f, 0.4f, 1f, 5.5f);
                                    SphereSetup2(4.5f, 0f, 2f, 1f, 0.6f, 1f, 5.5f);
                                    SphereSetup3(4.5f, 0f, 2f, 1f, 0.8f, 1f, 5.5f);
                                    SphereSetup4(4.5f, 0f, 5f, 1f, 1f, 1.5f, 10f);
                                    hasHit = true;
                                }
                                break;
                        }
                        break;

                    case ManaHandler.Formchange.ValourForm:
                        switch (this.comboState)
                        {
                            case ComboState.Combo1:


                            default:
                                this.comboState = ComboState.Combo1;
                                if (!isGrounded)
                                {
                                    duration = 1f;
                                    base.PlayAnimation("FullBody, Override", "ValourAir1", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    MoveSetup(0.1f, 0.5f, 2.5f, 2.5f);

                                    // ValourForm hits pass zero for both mana and drive, so they
                                    // give neither.
                                    SphereSetup1(1.5f, 1f, 1f, 1f, 0.25f, 0f, 0f);
                                    SphereSetup2(1.5f, 1f, 1f, 1f, 0.5f, 0f, 0f);
                                }
                                else
                                {
                                    duration = 1f;
                                    base.PlayAnimation("FullBody, Override", "ValourGround3", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    // Coefficient 10 gives a burst of 100 units per second between
                                    // 0.2 and 0.5 s.
                                    MoveSetup(0.2f, 0.5f, 10f, 10f);

                                    SphereSetup1(2.2f, 1f, 1f, 1f, 0.4f, 0f, 0f);
                                    SphereSetup2(2.2f, 1f, 1f, 1f, 0.42f, 0f, 0f);
                                    hasHit = true;
                                }
                                break;

                            case ComboState.Combo2:
                                if (!isGrounded)
                                {
                                    duration = 1f;
                                    base.PlayAnimation("FullBody, Override", "ValourAir2", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    MoveSetup(0.1f, 0.5f, 2.5f, 2.5f);

                                    SphereSetup1(1.5f, 1f, 2.5f, 1f, 0.2f, 0f, 0f);
                                    SphereSetup2(1.5f, 1f, 1f, 1f, 0.45f, 0f, 0f);
                                    hasHit = true;

                                }
                                else
                                {
                                    duration = 1f;
                                    base.PlayAnimation("FullBody, Override", "ValourGround1", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    MoveSetup(0.1f, 0.8f, 2f, 2f);

                                    SphereSetup1(2f, 1f, 2.5f, 1f, 0.3f, 0f, 0f);
                                    SphereSetup2(2f, 1f, 2.5f, 1f, 0.5f, 0f, 0f);
                                    hasHit = true;
                                }
                                break;

                            case ComboState.Combo3:
                                if (!isGrounded)
                                {
                                    duration = 1f;
                                    base.PlayAnimation("FullBody, Override", "ValourAirFinish", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(1691652110, base.characterBody.gameObject);
                                    MoveSetup(0.15f, 0.45f, 6f, 6f);
                                    SphereSetup1(4f, 3.5f, 6.5f, 1f, 0.3f, 0f, 0f);
                                    hasHit = true;
                                }
                                else
                                {
                                    duration = 1.3f;
                                    base.PlayAnimation("FullBody, Override", "ValourGround2", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    MoveSetup(0.55f, 0.8f, 4f, 4f);

                                    SphereSetup1(2f, 2f, 7f, 1f, 0.1f, 0f, 0f);
                                    SphereSetup2(2f, 2f, 1f, 1f, 0.2f, 0f, 0f);
                                    SphereSetup3(2f, 2f, 1f, 1f, 0.6f, 0f, 0f);
                                    hasHit = true;

                                }


                                break;

                            case ComboState.Combo4:
                                // Same animation, timing and hit as the air Combo3 step; only the
                                // sound and the finisher flag differ.
                                isFinisher = true;
                                if (!isGrounded)
                                {
                                    duration = 1f;
                                    base.PlayAnimation("FullBody, Override", "ValourAirFinish", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(1374903997, base.characterBody.gameObject);
                                    MoveSetup(0.15f, 0.45f, 6f, 6f);
                                    SphereSetup1(4f, 3.5f, 6.5f, 1f, 0.3f, 0f, 0f);
                                    hasHit = true;
                                }
                                else
                                {
                                    duration = 1.35f;
                                    base.PlayAnimation("FullBody, Override", "ValourGroundFinish", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(1374903997, base.characterBody.gameObject);

                                    // Same immunity window as the BaseForm explosion, 1.15 s.
                                    base.characterBody.AddTimedBuff(BuffIndex.Immune, duration - earlyExitDuration);

                                    // Negative coefficients give no forward push, just as in the
                                    // explosion.
                                    MoveSetup(0.6f, 0.8f, -0.5f, -0.5f);

                                    // All four slots fire at 0.6 s, centered 6, 12, 18 and 24
                                    // units ahead, forming a line of spheres that reaches forward.
                                    SphereSetup1(4f, 6f, 8f, 1f, 0.6f, 0f, 0f);
                                    SphereSetup2(4f, 12f, 8f, 1f, 0.6f, 0f, 0f);
                                    SphereSetup3(4f, 18f, 8f, 1f, 0.6f, 0f, 0f);
                                    SphereSetup4(4f, 24f, 8f, 1f, 0.6f, 0f, 0f);
                                    hasHit = true;
                                }
                                break;
                        }
                        break;


                    case ManaHandler.Formchange.WisdomForm:
                        // WisdomForm uses MagicLockOn and replaces the target found above.
                        this.lockOn = base.GetComponent<MagicLockOn>().GetTrackingTarget();
                        if (lockOn)
                        {
                            HasLockOn = true;
                        }
                        else
                        {
                            HasLockOn = false;
                            initialRotation = base.characterDirection.forward;
                        }

                        // No sphere slots are set, because FixedUpdate fires orbs for this form.
                        // Grounded steps are the only ones that can chain.
                        if (isGrounded)
                        {
                            switch (this.comboState)
                            {
                                // default keeps comboState, so chaining climbs from Combo1 through
                                // Combo2 to the Combo3 finisher.
                                default:
                                    duration = 1f;
                                    base.PlayAnimation("Body", "AtckGroundWisdom", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    MoveSetup(0f, 0f, 0f, 0f);
                                    hasHit = true;
                                    break;

                                case ComboState.Combo3:
                                    duration = 2.6f;
                                    base.PlayAnimation("Body", "AtckFinishWisdom", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(1691652110, base.characterBody.gameObject);

                                    MoveSetup(0f, 0f, 0f, 0f);

                                    
                                    isFinisher = true;
                                    hasHit = true;
                                    break;
                            }
                        }
                        else
                        {
                            duration = 1f;
                            base.PlayAnimation("Body", "AtckAirWisdom", "GroundAttack.playbackRate", duration);
                            AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);
                            MoveSetup(0f, 0.4f, 0f, 0f);
                            // Air Wisdom resets the step and presets no hit, and orbs never set
                            // hasHit. As a result it cannot chain through skill1, and OnExit
                            // leaves canAttack false.
                            comboState = ComboState.Combo1;
                            hasHit = false;
                        }
                        break;

                    case ManaHandler.Formchange.MasterForm:
                        switch (this.comboState)
                        {
                            case ComboState.Combo1:

                            default:
                                this.comboState = ComboState.Combo1;
                                
                                    // MasterForm ignores the grounded flag for which move plays.
                                    // isGrounded still decides the vertical floor during movement.
                                    duration = 1.3f;
                                    base.PlayAnimation("FullBody, Override", "MasterAir1", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    // The window ends at 2 s, later than the 1.3 s duration, so
                                    // the dash lasts until the step ends or chains.
                                    MoveSetup(0.2f, 2f, 2.5f, 2.5f);
                                    // MasterForm hits give 0.5 mana each and no drive.
                                    SphereSetup1(2.2f, 1f, 1f, 1f, 0.26f, 0.5f, 0f);
                                    SphereSetup2(2.2f, 1f, 1f, 1f, 0.58f, 0.5f, 0f);
                                    SphereSetup3(2.3f, 1f, 1f, 1f, 0.7f, 0.5f, 0f);
                                    hasHit = true;

                                break;

                            case ComboState.Combo2:
                                    duration = 1.3f;
                                    base.PlayAnimation("FullBody, Override", "MasterAir2", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    MoveSetup(0.1f, 0.8f, 2f, 2f);

                                    SphereSetup1(2.2f, 1f, 1f, 1f, 0.26f, 0.5f, 0f);
                                    SphereSetup2(2.2f, 1f, 1f, 1f, 0.58f, 0.5f, 0f);
                                    SphereSetup3(2.3f, 1f, 1f, 1f, 0.7f, 0.5f, 0f);
                                    hasHit = true;

                                break;

                            case ComboState.Combo3:
                                duration = 2.6f;
                                    base.PlayAnimation("FullBody, Override", "MasterStrike", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    MoveSetup(0f, 2.6f, 2f, 2f);

                                    // Seven hits spread over 2.15 s in 10-unit spheres. The first
                                    // has coefficient 7, and the later ones grant more mana.
                                    SphereSetup1(10f, 0f, 7f, 1f, 0.19f, 0.5f, 0f);
                                    SphereSetup2(10f, 0f, 1f, 1f, 0.65f, 0.5f, 0f);
                                    SphereSetup3(10f, 0f, 1f, 1f, 0.81f, 0.5f, 0f);
                                    SphereSetup4(10f, 0f, 1f, 1f, 0.97f, 0.5f, 0f);

                                    SphereSetup5(10f, 0f, 1f, 1f, 1.23f, 1f, 0f);
                                    SphereSetup6(10f, 0f, 1f, 1f, 1.62f, 1f, 0f);
                                    SphereSetup7(10f, 0f, 1f, 1f, 2.15f, 1.5f, 0f);
                                hasHit = true;


                            break;

                            case ComboState.Combo4:


                                isFinisher = true;

                                    duration = 5f;
                                    base.PlayAnimation("FullBody, Override", "Disaster", "GroundAttack.playbackRate", duration);
                                    AkSoundEngine.PostEvent(1374903997, base.characterBody.gameObject);
                                    // Armor buff lasts 5 − 0.2 = 4.8 s.
                                    base.characterBody.AddTimedBuff(BuffIndex.ElephantArmorBoost, duration - earlyExitDuration);

                                    // The start (15) comes after the stop (0), so the movement
                                    // window never opens. Instead, FixedUpdate sets velocity.y to
                                    // 0.25 every tick.
                                    MoveSetup(15f, 0f, 0f, 0f);

                                    // GravSphere prefab loaded by resource path, spawned 0.65
                                    // above the character and destroyed after 4 s. FixedUpdate
                                    // keeps it on the character.
                                    this.DisasterMagnet = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Projectiles/GravSphere"), base.transform.position + Vector3.up * 0.65f, Util.QuaternionSafeLookRotation(base.characterDirection.forward));
                                    Object.Destroy(this.DisasterMagnet, 4f);



                                    // Slots fire at intervals from 0.5 to 4 s, all within the 5 s
                                    // duration.
                                    SphereSetup1(10f, 0f, 8f, 1f, 0.5f, 1f, 0f);
                                    SphereSetup2(10f, 0f, 8f, 1f, 1f, 1f, 0f);
                                    SphereSetup3(10f, 0f, 8f, 1f, 2f, 1f, 0f);
                                    SphereSetup4(10f, 0f, 8f, 1f, 2.5f, 1f, 0f);
                                    SphereSetup5(10f, 0f, 1f, 1f, 3f, 1f, 0f);
                                    SphereSetup6(10f, 0f, 1f, 1f, 3.5f, 1f, 0f);
                                    SphereSetup7(10f, 0f, 1f, 1f, 4f, 1f, 0f);
                                    hasHit = true;

                                    break;
                        }
                        break;
                }
            
            }
        }
        
        /// <summary>
        /// Stores the particle to show. FixedUpdate creates it once fixedAge reaches Spawn, and the
        /// clone is destroyed Duration seconds after creation.
        /// </summary>
        public void EffectSetup(GameObject obj, float Spawn, float Duration)
        {
            ParticleEffect = obj;
            ParticleSpawnTimer = Spawn;
            ParticleDuration = Duration;
            
        }
        /// <summary>
        /// Spawns a copy at the character, facing the character's direction, and schedules its
        /// destruction after Duration seconds.
        /// </summary>
        public GameObject EffectCreate(GameObject Obj, float Duration)
        {
            GameObject Gobj = Object.Instantiate(Obj, base.transform.position, Util.QuaternionSafeLookRotation(base.characterDirection.forward));
            Object.Destroy(Gobj, Duration);
            return Gobj;
        }
        /// <summary>
        /// Times are seconds after entry. RecalculateMoveSpeed multiplies both speeds by 10.
        /// </summary>
        public void MoveSetup(float start, float stop, float speed1, float speed2)
        {
            MoveStartTime = start;
            MoveStopTime = stop;
            initialSpeedCoefficient = speed1;
            finalSpeedCoefficient = speed2;
        }
        /// <summary>
        /// The fraction fixedAge / MoveStopTime counts from entry, not from MoveStartTime, and
        /// Mathf.Lerp clamps it to 0..1. Every call here passes equal coefficients, so the result
        /// is a constant 10 × coefficient; for example, 2.5 gives 25.
        /// </summary>
        private void RecalculateMoveSpeed()
        {
            MoveSpeed = 10f * Mathf.Lerp(initialSpeedCoefficient, finalSpeedCoefficient, (base.fixedAge / MoveStopTime));
        }

        /// <summary>
        /// Fills slot 1. The parameter order is fire time, mana gain, drive gain, while
        /// SphereAttack takes drive before mana. FixedUpdate passes DRrec and MPrec in
        /// SphereAttack's order, so the values still line up.
        /// </summary>
        public void SphereSetup1(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer, float ManaRecovery, float DriveRecovery)
        {
            timer1 = timer;
            radiu1 = radius;
            dista1 = distance;
            damge1 = DamageCoefficient;
            procc1 = ProcCoefficient;
            DRrec1 = DriveRecovery;
            MPrec1 = ManaRecovery;
        }
        /// <summary>
        /// Same as SphereSetup1, for slot 2.
        /// </summary>
        public void SphereSetup2(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer, float ManaRecovery, float DriveRecovery)
        {
            timer2 = timer;
            radiu2 = radius;
            dista2 = distance;
            damge2 = DamageCoefficient;
            procc2 = ProcCoefficient;
            DRrec2 = DriveRecovery;
            MPrec2 = ManaRecovery;
        }
        public void SphereSetup3(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer, float ManaRecovery, float DriveRecovery)
        {
            timer3 = timer;
            radiu3 = radius;
            dista3 = distance;
            damge3 = DamageCoefficient;
            procc3 = ProcCoefficient;
            DRrec3 = DriveRecovery;
            MPrec3 = ManaRecovery;
        }
        public void SphereSetup4(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer, float ManaRecovery, float DriveRecovery)
        {
            timer4 = timer;
            radiu4 = radius;
            dista4 = distance;
            damge4 = DamageCoefficient;
            procc4 = ProcCoefficient;
            DRrec4 = DriveRecovery;
            MPrec4 = ManaRecovery;
        }
        public void SphereSetup5(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer, float ManaRecovery, float DriveRecovery)
        {
            timer5 = timer;
            radiu5 = radius;
            dista5 = distance;
            damge5 = DamageCoefficient;
            procc5 = ProcCoefficient;
            DRrec5 = DriveRecovery;
            MPrec5 = ManaRecovery;
        }
        public void SphereSetup6(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer, float ManaRecovery, float DriveRecovery)
        {
            timer6 = timer;
            radiu6 = radius;
            dista6 = distance;
            damge6 = DamageCoefficient;
            procc6 = ProcCoefficient;
            DRrec6 = DriveRecovery;
            MPrec6 = ManaRecovery;
        }
        public void SphereSetup7(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer, float ManaRecovery, float DriveRecovery)
        {
            timer7 = timer;
            radiu7 = radius;
            dista7 = distance;
            damge7 = DamageCoefficient;
            procc7 = ProcCoefficient;
            DRrec7 = DriveRecovery;
            MPrec7 = ManaRecovery;
        }

        /// <summary>
        /// Deals one burst of damage in a sphere ahead of the character. The center is 0.8 up and
        /// distance units along characterDirection.forward, not forwardDirection. Each HurtBoxGroup
        /// is hit at most once per call, so an enemy with several colliders takes a single hit;
        /// same-team boxes are skipped.
        /// </summary>
        public void SphereAttack(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float DriveRecovery, float ManaRecovery)
        {
            List<HurtBoxGroup> alreadyHit = new List<HurtBoxGroup>();
            Vector3 position = this.characterMotor.transform.position + Vector3.up * 0.8f + base.characterDirection.forward * distance;
            // Gathers only colliders on the precise entity layer.
            Collider[] colliders = Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask);
            foreach (Collider collider in colliders)
            {
                HurtBox hurtBox = collider.GetComponentInChildren<HurtBox>();
                // The alreadyHit list lives only for this call, so a later slot can hit the same
                // enemy again.
                if (alreadyHit.Where(x => x == hurtBox.hurtBoxGroup).Count() <= 0 && hurtBox.GetComponent<HurtBox>().teamIndex != base.teamComponent.teamIndex)
                {
                    alreadyHit.Add(hurtBox.hurtBoxGroup);
                    DamageInfo damageInfo = new DamageInfo();
                    // For example, damageStat 12 × coefficient 2.5 × ASCM 1.5 gives 45.
                    damageInfo.damage = this.damageStat * DamageCoefficient * ASCM;
                    damageInfo.attacker = base.gameObject;
                    damageInfo.procCoefficient = ProcCoefficient;
                    damageInfo.position = hurtBox.transform.position;
                    // Each target rolls crit separately, and every hit stuns for one second.
                    damageInfo.crit = base.RollCrit();
                    damageInfo.damageType = DamageType.Stun1s;
                    HealthComponent healthComponent = hurtBox.healthComponent;
                    healthComponent.TakeDamage(damageInfo);
                    int pass = 0;
                    // Rounds ASCM to the nearest whole number. Attack speed 1.5 runs the on-hit
                    // events twice, 1.4 runs them once, and anything below 0.5 runs them not at
                    // all. TakeDamage still runs once either way.
                    int passes = Mathf.FloorToInt(ASCM + 0.5f);
                    while (pass < passes)
                    {
                        GlobalEventManager.instance.OnHitEnemy(damageInfo, healthComponent.gameObject);
                        GlobalEventManager.instance.OnHitAll(damageInfo, healthComponent.gameObject);
                        pass++;
                    }
                    AkSoundEngine.PostEvent(hitSound, hurtBox.gameObject);
                    // Landing on any target lets the step chain and keeps canAttack true on exit.
                    hasHit = true;

                    // Gains are per target hit and scale with attack speed. For example, drive 5
                    // and mana 1 at ASCM 1.2 give 6 drive and 1.2 mana.
                    manaHandler.GainDrive(DriveRecovery * ASCM, ManaRecovery * ASCM);
                }
            }
        }
        /// <summary>
        /// Launches one homing orb at the lock-on target. With no target it asks MagicLockOn again;
        /// if there is still none, the shot is dropped, though the caller still marks it fired.
        /// Damage is characterBody.damage × damageCo with no attack-speed scaling, and crit uses
        /// the body's crit chance.
        /// </summary>
        private void FireOrbArrow(float damageCo)
        {
            if (this.lockOn == null)
            {
                this.lockOn = base.GetComponent<MagicLockOn>().GetTrackingTarget();
            }
            // A HuntressArrowOrb, set up through the GenericDamageOrb fields.
            GenericDamageOrb genericDamageOrb = new HuntressArrowOrb();
            genericDamageOrb.damageValue = base.characterBody.damage * damageCo;
            genericDamageOrb.isCrit = Util.CheckRoll(base.characterBody.crit, base.characterBody.master);
            genericDamageOrb.teamIndex = TeamComponent.GetObjectTeam(base.gameObject);
            genericDamageOrb.attacker = base.gameObject;
            genericDamageOrb.procCoefficient = 1f;
            if (this.lockOn)
            {
                genericDamageOrb.origin = base.transform.position;
                genericDamageOrb.target = this.lockOn;
                OrbManager.instance.AddOrb(genericDamageOrb);
            }
        }

        /// <summary>
        /// Only a real swing writes back. A hit keeps further attacks allowed; a miss sets
        /// canAttack false until something else sets it again.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();
            if (this.hasSwung)
            {
                base.GetComponent<AerialDodgeHandler>().canAttack = this.hasHit;
            }
        }

        /// <summary>
        /// On each tick: chain or end the step on authority, fire any hits that are due, steer
        /// toward the target, apply movement, and move attached effects.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority decides transitions. For example, duration 1.3 with early exit
            // 0.2 opens the window at 1.1 s.
            if (base.isAuthority && base.fixedAge >= duration - earlyExitDuration)
            {
                if (base.inputBank.skill1.down && hasHit && !isFinisher)
                {
                    AttackCommand attackCommand = new AttackCommand();
                    // The next step is comboState + 1, which the new instance reads in OnEnter.
                    attackCommand.comboState = comboState + 1;
                    outer.SetNextState(attackCommand);
                    return;
                }
                // ValourForm can jump straight to the Combo4 finisher with skill2 from any step
                // that is not a finisher.
                if (currentFormchange == ManaHandler.Formchange.ValourForm && base.inputBank.skill2.down && hasHit && !isFinisher)
                {
                    AttackCommand attackCommand = new AttackCommand();
                    attackCommand.comboState = ComboState.Combo4;
                    outer.SetNextState(attackCommand);
                    return;
                }
                // If neither input is held, the step ends at full duration.
                if (base.fixedAge >= this.duration)
                {
                    outer.SetNextStateToMain();
                    return;
                }
            }

            // Non-Wisdom forms fire sphere slots. Each fires at most once, on the first tick
            // fixedAge passes its time and only while fixedAge ≤ duration, so the 15 s default
            // keeps unused slots silent.
            if (currentFormchange != ManaHandler.Formchange.WisdomForm)
            {

                if (base.fixedAge <= this.duration)
                {
                    if (!this.fired1 && base.fixedAge >= timer1)
                    {
                        SphereAttack(radiu1, dista1, damge1, procc1, DRrec1, MPrec1);
                        AkSoundEngine.PostEvent(swingSound, base.gameObject);
                        fired1 = true;
                    }
                    if (!this.fired2 && base.fixedAge >= timer2)
                    {
                        
                        SphereAttack(radiu2, dista2, damge2, procc2, DRrec2, MPrec2);
                        AkSoundEngine.PostEvent(swingSound, base.gameObject);
                        fired2 = true;
                    }
                    if (!this.fired3 && base.fixedAge >= timer3)
                    {

                        SphereAttack(radiu3, dista3, damge3, procc3, DRrec3, MPrec3);
                        AkSoundEngine.PostEvent(swingSound, base.gameObject);
                        fired3 = true;
                    }
                    if (!this.fired4 && base.fixedAge >= timer4)
                    {

                        SphereAttack(radiu4, dista4, damge4, procc4, DRrec4, MPrec4);
                        AkSoundEngine.PostEvent(swingSound, base.gameObject);
                        fired4 = true;
                    }
                    if (!this.fired5 && base.fixedAge >= timer5)
                    {

                        SphereAttack(radiu5, dista5, damge5, procc5, DRrec5, MPrec5);
                        AkSoundEngine.PostEvent(swingSound, base.gameObject);
                        fired5 = true;
                    }
                    if (!this.fired6 && base.fixedAge >= timer6)
                    {

                        SphereAttack(radiu6, dista6, damge6, procc6, DRrec6, MPrec6);
                        AkSoundEngine.PostEvent(swingSound, base.gameObject);
                        fired6 = true;
                    }
                    if (!this.fired7 && base.fixedAge >= timer7)
                    {

                        SphereAttack(radiu7, dista7, damge7, procc7, DRrec7, MPrec7);
                        AkSoundEngine.PostEvent(swingSound, base.gameObject);
                        fired7 = true;
                    }
                    // Posts the delayed voice once, if voiceDelay falls inside the step.
                    if (!this.hasSpoken && base.fixedAge >= this.voiceDelay)
                    {
                        AkSoundEngine.PostEvent(delayVoice, base.characterBody.gameObject);
                        hasSpoken = true;
                    }
                }
            }

            else
            {
                // Like the sphere slots, no orb fires when attacking was blocked on entry.
                if (base.fixedAge <= this.duration && this.hasSwung)
                {
                    // Three orbs at 0.2, 0.35 and 0.5 s, with damage coefficients 1, 1 and 1.2.
                    if (!isFinisher)
                    {
                        if (!fired1 && base.fixedAge >= 0.2f)
                        {
                            FireOrbArrow(1f);
                            fired1 = true;
                        }
                        if (!fired2 && base.fixedAge >= 0.35f)
                        {
                            FireOrbArrow(1f);
                            fired2 = true;
                        }
                        if (!fired3 && base.fixedAge >= 0.5f)
                        {
                            FireOrbArrow(1.2f);
                            fired3 = true;
                        }
                    } else
                    {
                        // Finisher volley: five orbs at 1×, three at 1.5×, then a 3× shot at 1.5
                        // s.
                        if (base.fixedAge >= shot1 && !shotFired1)
                        {
                            FireOrbArrow(1f);
                            shotFired1 = true;
                        }
                        if (base.fixedAge >= shot2 && !shotFired2)
                        {
                            FireOrbArrow(1f);
                            shotFired2 = true;
                        }
                        if (base.fixedAge >= shot3 && !shotFired3)
                        {
                            FireOrbArrow(1f);
                            shotFired3 = true;
                        }
                        if (base.fixedAge >= shot4 && !shotFired4)
                        {
                            FireOrbArrow(1f);
                            shotFired4 = true; 
                        }
                        if (base.fixedAge >= shot5 && !shotFired5)
                        {
                            FireOrbArrow(1f);
                            shotFired5 = true;
                        }
                        if (base.fixedAge >= shot6 && !shotFired6)
                        {
                            FireOrbArrow(1.5f);
                            shotFired6 = true;
                        }
                        if (base.fixedAge >= shot7 && !shotFired7) 
                        {
                            FireOrbArrow(1.5f);
                            shotFired7 = true;
                        }
                        if (base.fixedAge >= shot8 && !shotFired8)
                        {
                            FireOrbArrow(1.5f);
                            shotFired8 = true;
                        }
                        if (base.fixedAge >= shot9 && !shotFired9)
                        {
                            FireOrbArrow(3f);
                            shotFired9 = true;
                        }
                    }
                }
            }

            // lockOn is fixed at entry, or refreshed by FireOrbArrow. While it exists, the
            // character turns toward it every tick and movement follows.
            if (this.lockOn != null)
            {
                base.characterDirection.moveVector = (this.lockOn.transform.position - base.transform.position).normalized;
                forwardDirection = base.characterDirection.moveVector;
            } else if (this.lockOn == null)
            {
                forwardDirection = base.characterDirection.forward;
            }

            // The Master finisher sets a small upward velocity every tick for the whole step.
            if (currentFormchange == ManaHandler.Formchange.MasterForm && isFinisher)
            {
                base.characterMotor.velocity.y = 0.25f;
            }

            // Movement applies only inside the MoveSetup window and only when a motor and
            // direction are present.
            if (base.fixedAge >= this.MoveStartTime && base.fixedAge <= this.MoveStopTime && base.characterMotor && base.characterDirection)
            {
                if (!isGrounded)
                {
                    // In the air, the forward component is clamped to at least 0 and the vertical
                    // part to at least 1. For example, coefficient 1.5 along a flat facing gives
                    // MoveSpeed 15 and velocity 15 forward with y = 1.
                    this.RecalculateMoveSpeed();
                    Vector3 velocity = forwardDirection * this.MoveSpeed;
                    float verticalSpeed = velocity.y;
                    velocity.y = 0;
                    float forwardSpeed = Mathf.Max(Vector3.Dot(velocity, forwardDirection), 0f);
                    velocity = forwardDirection * forwardSpeed;
                    velocity.y += Mathf.Max(verticalSpeed, 1f);
                    base.characterMotor.velocity = velocity;
                }
                else
                {
                    // On the ground the same steps run, but the vertical floor is −0.5. A flat
                    // dash at coefficient 2.5 therefore moves 25 forward with y = 0.
                    this.RecalculateMoveSpeed();
                    Vector3 velocity = forwardDirection * this.MoveSpeed;
                    float verticalSpeed = velocity.y;
                    velocity.y = 0;
                    float forwardSpeed = Mathf.Max(Vector3.Dot(velocity, forwardDirection), 0f);
                    velocity = forwardDirection * forwardSpeed;
                    velocity.y += Mathf.Max(verticalSpeed, -0.5f);
                    base.characterMotor.velocity = velocity;
                }
            }


            // Keeps the gravity sphere 0.65 above the character until it is destroyed.
            if (DisasterMagnet)
            {
                DisasterMagnet.transform.position = base.transform.position + Vector3.up * 0.65f;
            }

            // Once the spawn time passes, creates the clone if no live one exists. Otherwise it
            // pins the clone to the character and either spins it (explosion, 300 degrees per
            // second about the down axis) or faces it along the character.
            if (base.fixedAge >= ParticleSpawnTimer)
            {

                if (CurrentParticle == null && ParticleEffect != null)
                {
                    CurrentParticle = EffectCreate(ParticleEffect, ParticleDuration);

                }
                else
                {
                    CurrentParticle.transform.position = base.transform.position;
                    if (this.isExplosion)
                    {
                        CurrentParticle.transform.Rotate(Vector3.down, 300f * Time.fixedDeltaTime);
                    }
                    else CurrentParticle.transform.forward = base.characterDirection.forward;
                }

            }


        }
    }
}
