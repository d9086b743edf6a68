/*
 * Runs a short grounded dash for BaseForm and WisdomForm. Entry consumes the handler's canRun flag
 * and launches the body at full dash speed along the input or facing direction. Each fixed tick
 * keeps only the part of the last tick's motion that points along that direction. Facing stays
 * locked to the entry direction, and the motor is stopped when the state ends. A failed entry
 * check sets duration to zero, so the state ends on its first tick.
 */
using RoR2;
using UnityEngine;
using EntityStates;

namespace EntityStates.SoraStates {
    public class QuickRun : BaseSkillState {
        private float duration = 0.3f;
        public float initialSpeedCoefficient = 4f;
        public float finalSpeedCoefficient = 4f;
        private ManaHandler manaHandler;
        private bool canRun;
        private float runSpeed;
        private Vector3 forwardDirection;
        private Vector3 previousPosition;
        private Vector3 initialRotation;

        public override void OnEnter() {
            base.OnEnter();
            manaHandler = GetComponent<ManaHandler>();
            canRun = GetComponent<AerialDodgeHandler>().canRun && (manaHandler.currentForm == ManaHandler.Formchange.BaseForm || manaHandler.currentForm == ManaHandler.Formchange.WisdomForm);
            if (canRun) {
                PlayAnimation("Body", "QuickRun", "QuickRun.playbackRate", duration);
                AkSoundEngine.PostEvent(1775514257U, base.characterBody.gameObject); //playsound

                if (base.isAuthority && base.inputBank && base.characterDirection) {
                    forwardDirection = ((base.inputBank.moveVector == Vector3.zero) ? base.characterDirection.forward : base.inputBank.moveVector).normalized; //moving or not moving?
                }

                // Starts the dash at full speed, so previousPosition lies one velocity step behind
                // along forwardDirection.
                RecalculateRunSpeed();
                base.characterMotor.velocity = forwardDirection * runSpeed;
                initialRotation = forwardDirection;

                Vector3 entryVelocity = characterMotor ? characterMotor.velocity : Vector3.zero; //save velocity upon state start
                previousPosition = transform.position - entryVelocity; //gives previous location

                // The flag is cleared on entry, so a second dash needs it set true again first.
                GetComponent<AerialDodgeHandler>().canRun = false;
            } else {
                this.duration = 0f;
            }
        }

        private void RecalculateRunSpeed() {
            // Example: moveSpeed 7, sprintingSpeedMultiplier 1.45, not sprinting gives 7 × 1.45 ×
            // 4 = 40.6, since the equal coefficients make the lerp a constant 4.
            runSpeed =
                (base.characterBody.isSprinting
                    ? base.characterBody.moveSpeed
                    : (base.characterBody.moveSpeed * base.characterBody.sprintingSpeedMultiplier))
                 * Mathf.Lerp(initialSpeedCoefficient, finalSpeedCoefficient, fixedAge / duration);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            if (canRun) {
                RecalculateRunSpeed();
                Vector3 shiftDirection = (transform.position - previousPosition).normalized; //location - previous location: shift in position
                Vector3 velocity = shiftDirection * (runSpeed); //applying shift as movement

                float verticalSpeed = velocity.y; //velocity can't be 0 because of Gravity calculations
                velocity.y = 0f;
                float speedCap = Mathf.Max(Vector3.Dot(velocity, forwardDirection), 0f);
                velocity = forwardDirection * speedCap; //movement based on input direction
                // Example: shift (0.6,0,0.8), forward (0,0,1) and runSpeed 10 give (6,0,8) and
                // speedCap 8, so the result is (0,0,8). Sideways drift is dropped, and only upward
                // shift is added back.
                velocity.y += Mathf.Max(verticalSpeed, 0f);

                base.characterMotor.velocity = velocity; //sets velocity to the calculations

                base.characterDirection.moveVector = initialRotation;
            }

            // This is updated every tick after the velocity is set, so the next shift is this
            // tick's actual motion.
            previousPosition = transform.position;
            if (fixedAge >= duration || !canRun) {
                // Zeroing the motor ends the dash without carrying its speed into the main state.
                // This check has no authority test, so every copy exits.
                characterMotor.velocity *= 0f;
                outer.SetNextStateToMain();
            }
        }
        public override void OnExit() {
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            return InterruptPriority.PrioritySkill;
        }
    }
}
