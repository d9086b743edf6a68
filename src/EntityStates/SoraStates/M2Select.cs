/*
 * Routes the secondary input to a movement state chosen on entry: ValourForm goes straight back to
 * main, an airborne body dodges, a moving grounded body runs, and a still one reflects.
 */
using EntityStates;

namespace EntityStates.SoraStates {
    public class M2Select : BaseSkillState {
        public override void OnEnter() {
            base.OnEnter();

            bool airborne = !GetModelAnimator().GetBool("isGrounded");

            if (GetComponent<ManaHandler>().currentForm == ManaHandler.Formchange.ValourForm) {
                outer.SetNextStateToMain();
            } else if (airborne) {
                outer.SetNextState(new AerialDodge());
            } else if (characterMotor.velocity.magnitude > 0.1f) {
                outer.SetNextState(new QuickRun());
            } else {
                outer.SetNextState(new Reflect());
            }
        }
        public override void FixedUpdate() {
            base.FixedUpdate();
        }
        public override void OnExit() {
            base.OnExit();
        }
    }
}
