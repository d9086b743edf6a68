/*
 * Runs a short airborne dash. On entry it checks a one-use flag on AerialDodgeHandler and the
 * current ManaHandler form. Each fixed tick then drives the motor along the entry direction with a
 * fixed upward boost until the duration ends. If the entry check fails, duration drops to zero and
 * the state returns to main on its first tick. The handler's flag is cleared on every exit, so
 * another dodge needs it set true again.
 */
using RoR2;
using UnityEngine;
using EntityStates;

namespace EntityStates.SoraStates {
    public class AerialDodge : BaseSkillState {
        private float duration = 0.3f;
        public float initialSpeedCoefficient = 3f;
        public float finalSpeedCoefficient = 3f;
        private ManaHandler manaHandler;
        private bool canDodge;
        private float dodgeSpeed;
        private Vector3 forwardDirection;
        private Vector3 previousPosition;

        public override void OnEnter() {
            base.OnEnter();
            manaHandler = GetComponent<ManaHandler>();
            // Only BaseForm and MasterForm may dodge; any other form, or a cleared handler flag,
            // makes the state do nothing.
            canDodge = GetComponent<AerialDodgeHandler>().canDodge && (manaHandler.currentForm == ManaHandler.Formchange.BaseForm || manaHandler.currentForm == ManaHandler.Formchange.MasterForm);

            if (canDodge) {
                PlayAnimation("Body", "AerialDodge", "QuickRun.playbackRate", duration);
                AkSoundEngine.PostEvent(2086919588U, base.characterBody.gameObject); //playsound

                if (base.isAuthority && base.inputBank && base.characterDirection) {
                    forwardDirection = ((base.inputBank.moveVector == Vector3.zero) ? base.characterDirection.forward : base.inputBank.moveVector).normalized; //moving or not moving?
                }
                
                Vector3 entryVelocity = characterMotor ? characterMotor.velocity : Vector3.zero; //save velocity upon state start
                // This point is set only here, so every tick measures its shift from the same
                // spot, one entry-velocity step behind the start.
                previousPosition = transform.position - entryVelocity; //gives previous location

            } else {
                this.duration = 0f;
            }
        }

        private void RecalculateDodgeSpeed() {
            // With both coefficients at 3 the lerp is constant, giving 7 × 3 = 21 at any age.
            dodgeSpeed = 7f * Mathf.Lerp(initialSpeedCoefficient, finalSpeedCoefficient, fixedAge / duration);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();

            if (canDodge) {
                Vector3 shiftDirection = (transform.position - previousPosition).normalized; //location - previous location: shift in position

                RecalculateDodgeSpeed();
                Vector3 velocity = shiftDirection * (dodgeSpeed); //applying shift as movement

                float verticalSpeed = velocity.y; //velocity can't be 0 because of Gravity calculations
                velocity.y = 11f;
                float speedCap = Mathf.Max(Vector3.Dot(velocity, forwardDirection), 0f);
                velocity = forwardDirection * speedCap; //movement based on input direction
                // Example: shift and forward both (1,0,0) give (21,0,0), then (21,11,0). A shift
                // pointing away from forward zeroes speedCap, leaving only the upward 11.
                velocity.y += Mathf.Max(verticalSpeed, 11f);

                base.characterMotor.velocity = velocity; //sets velocity to the calculations
            }

            // && binds first, so non-authority copies leave here only when canDodge is false.
            if (fixedAge >= duration && base.isAuthority || !canDodge) {
                outer.SetNextStateToMain();
            }
        }
        public override void OnExit() {
            base.GetComponent<AerialDodgeHandler>().canDodge = false;
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            return InterruptPriority.PrioritySkill;
        }
    }
}
