/*
 * Opens a form-change menu. In BaseForm it overrides the primary, secondary and utility skills
 * with the three form-change skills for as long as the state lasts; in any other form it calls
 * ToBase instead. OnExit removes the overrides using the same source, skill and priority they were
 * set with.
 */
using RoR2;
using EntityStates;

namespace EntityStates.SoraStates {
    public class DriveMenu : BaseSkillState {
        private ManaHandler manaHandler;
        public override void OnEnter() {
            manaHandler = GetComponent<ManaHandler>();
            
            // The overrides use this state as their source, so they stay in force only until
            // OnExit unsets them.
            if (manaHandler.currentForm == ManaHandler.Formchange.BaseForm) {
                skillLocator.primary.SetSkillOverride(this, SoraKH2.SoraKH2.valourFormChange, GenericSkill.SkillOverridePriority.Contextual);
                skillLocator.secondary.SetSkillOverride(this, SoraKH2.SoraKH2.wisdomFormChange, GenericSkill.SkillOverridePriority.Contextual);
                skillLocator.utility.SetSkillOverride(this, SoraKH2.SoraKH2.masterFormChange, GenericSkill.SkillOverridePriority.Contextual);
            } else {
                manaHandler.ToBase();
            }
        }

        public override void FixedUpdate() {
            if (manaHandler.currentForm == ManaHandler.Formchange.BaseForm) { base.FixedUpdate(); }
        }

        public override void OnExit() {
            skillLocator.primary.UnsetSkillOverride(this, SoraKH2.SoraKH2.valourFormChange, GenericSkill.SkillOverridePriority.Contextual);
            skillLocator.secondary.UnsetSkillOverride(this, SoraKH2.SoraKH2.wisdomFormChange, GenericSkill.SkillOverridePriority.Contextual);
            skillLocator.utility.UnsetSkillOverride(this, SoraKH2.SoraKH2.masterFormChange, GenericSkill.SkillOverridePriority.Contextual);
            base.OnExit();
        }
    }
}
