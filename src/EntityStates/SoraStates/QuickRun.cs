using RoR2;
using UnityEngine;
using EntityStates;

namespace EntityStates.SoraStates {
    /// <summary>
    /// Ground dash along the input or facing direction, allowed only in base or wisdom form with
    /// AerialDodgeHandler.canRun set.
    /// </summary>
    public class QuickRun : BaseSkillState {
        private float duration = 0.3f;
        public float initialSpeedCoefficient = 4f;
        public float finalSpeedCoefficient = 4f;
        private ManaHandler manaHandler;
        private bool canRun;
        private float rollSpeed;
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
                base.characterMotor.velocity = forwardDirection * rollSpeed;
                // Facing is locked to the starting direction for the whole dash.
                initialRotation = forwardDirection;

                Vector3 rhs = characterMotor ? characterMotor.velocity : Vector3.zero; //save velocity upon state start
                previousPosition = transform.position - rhs; //gives previous location

                // The flag is consumed at entry, so a dash cannot chain until something sets it
                // again.
                GetComponent<AerialDodgeHandler>().canRun = false;
            } else {
                this.duration = 0f;
            }
        }

        private void RecalculateRunSpeed() {
            // Non-sprinting adds the sprint multiplier so the dash speed is the same either way;
            // e.g. speed 7, multiplier 1.45, coefficient 4 gives about 40.6.
            rollSpeed =
                (base.characterBody.isSprinting
                    ? base.characterBody.moveSpeed
                    : (base.characterBody.moveSpeed * base.characterBody.sprintingSpeedMultiplier))
                 * Mathf.Lerp(initialSpeedCoefficient, finalSpeedCoefficient, fixedAge / duration);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            if (canRun) {
                RecalculateRunSpeed();
                Vector3 vector3 = (transform.position - previousPosition).normalized; //location - previous location: shift in position
                Vector3 vector31 = vector3 * (rollSpeed); //applying shift as movement

                float vectoryStore = vector31.y; //velocity can't be 0 because of Gravity calculations
                // Unlike the dodge, vertical is zeroed and only upward motion kept, so the dash
                // never pushes downward.
                vector31.y = 0f;
                float speedCap = Mathf.Max(Vector3.Dot(vector31, forwardDirection), 0f);
                vector31 = forwardDirection * speedCap; //movement based on input direction
                vector31.y += Mathf.Max(vectoryStore, 0f);

                base.characterMotor.velocity = vector31; //sets velocity to the calculations

                base.characterDirection.moveVector = initialRotation;
            }

            // Updated every tick so the next direction is the last tick's real displacement.
            previousPosition = transform.position;
            if (fixedAge >= duration || !canRun) {
                // Stops the character dead at the end so the dash speed does not carry into the
                // main state.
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
