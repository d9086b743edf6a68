/*
 * Swaps the four skill slots for the skills named Fire, Blizzard, Thunder and Magnet while the
 * state is active, unless the body is in ValourForm. The saved slots are put back on exit.
 */
using RoR2;
using EntityStates;

namespace EntityStates.SoraStates {
    public class MagicMenu : BaseSkillState {
        private GenericSkill originalPrimarySkill;
        private GenericSkill originalSecondarySkill;
        private GenericSkill originalUtilitySkill;
        private GenericSkill originalSpecialSkill;
        private ManaHandler manaHandler;
        public override void OnEnter() {
            // The slots are saved before any swap so OnExit can restore them. In ValourForm
            // nothing is replaced, and OnExit writes back the same skills.
            originalPrimarySkill = skillLocator.primary;
            originalSecondarySkill = skillLocator.secondary;
            originalUtilitySkill = skillLocator.utility;
            originalSpecialSkill = skillLocator.special;

            manaHandler = GetComponent<ManaHandler>();
            
            if (manaHandler.currentForm != ManaHandler.Formchange.ValourForm) {
                skillLocator.primary = skillLocator.FindSkill("Fire");
                skillLocator.secondary = skillLocator.FindSkill("Blizzard");
                skillLocator.utility = skillLocator.FindSkill("Thunder");
                skillLocator.special = skillLocator.FindSkill("Magnet");
            }
        }
        public override void FixedUpdate() {
            if (manaHandler.currentForm != ManaHandler.Formchange.ValourForm) {
                base.FixedUpdate();
            }

            // Closes the menu on a Rewired action press of the local player with authority; a body
            // with no player controller has no such button.
            PlayerCharacterMasterController playerController = characterBody.master ? characterBody.master.playerCharacterMasterController : null;
            if (base.isAuthority && playerController && playerController.networkUser.inputPlayer.GetButtonDown(18)) {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit() {
            // Restoring runs before base.OnExit, so the body leaves the state with its own skills
            // back in place.
            skillLocator.primary = originalPrimarySkill;
            skillLocator.secondary = originalSecondarySkill;
            skillLocator.utility = originalUtilitySkill;
            skillLocator.special = originalSpecialSkill;

            base.OnExit();
        }
    }
}
