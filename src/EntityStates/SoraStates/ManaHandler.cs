/*
 * Holds one body's mana, drive and form. SpendMana floors mana at 0 and GainDrive clamps it to
 * maxMana, while drive has no cap. Each To* method hands its form's controller and five materials
 * to ChangeForm, which writes them over the model's renderer slots and the animator. ToBase finds
 * the model and animator through ModelLocator, while the other three take them from the caller.
 */
using RoR2;
using UnityEngine;
using SoraKH2;

namespace EntityStates.SoraStates {
    /// <summary>
    /// Keeps the body's mana, drive and current form. A form change puts that form's five materials
    /// into the model's renderer slots and its controller on the animator.
    /// </summary>
    public class ManaHandler : MonoBehaviour {
        public enum Formchange { BaseForm, ValourForm, WisdomForm, MasterForm }

        public Formchange currentForm = Formchange.BaseForm;
        public float maxMana = 100f;
        public float mana = 100f;
        public float driveAmount = 0f;

        // Spells may be cast while any mana is left; a cast that costs more than is left empties it.
        public bool manaState => mana > 0f;

        public void SpendMana(float cost) {
            // Mana 30 with a cost of 50 ends at 0, which turns manaState false.
            mana = Mathf.Max(mana - cost, 0f);
        }

        public void GainDrive(float drive, float mana) {
            driveAmount += drive;
            // The parameter hides the field, hence this.mana. Mana 95 gaining 10 ends at 100.
            this.mana = Mathf.Clamp(this.mana + mana, 0f, maxMana);
        }

        public void ToBase() {
            Transform model = GetComponent<ModelLocator>().modelTransform;
            ChangeForm(Formchange.BaseForm, model.GetComponent<CharacterModel>(), model.GetComponent<Animator>(), Assets.BaseController,
                Assets.BaseMaterial000, Assets.BaseMaterial001, Assets.BaseMaterial002, Assets.BaseMaterial003, Assets.BaseMaterial004);
        }

        public void ToValour(CharacterModel model, Animator animator) {
            ChangeForm(Formchange.ValourForm, model, animator, Assets.ValourController,
                Assets.ValourMaterial000, Assets.ValourMaterial001, Assets.ValourMaterial002, Assets.ValourMaterial003, Assets.ValourMaterial004);
        }

        public void ToWisdom(CharacterModel model, Animator animator) {
            ChangeForm(Formchange.WisdomForm, model, animator, Assets.WisdomController,
                Assets.WisdomMaterial000, Assets.WisdomMaterial001, Assets.WisdomMaterial002, Assets.WisdomMaterial003, Assets.WisdomMaterial004);
        }

        public void ToMaster(CharacterModel model, Animator animator) {
            ChangeForm(Formchange.MasterForm, model, animator, Assets.MasterController,
                Assets.MasterMaterial000, Assets.MasterMaterial001, Assets.MasterMaterial002, Assets.MasterMaterial003, Assets.MasterMaterial004);
        }

        private void ChangeForm(Formchange form, CharacterModel model, Animator animator, RuntimeAnimatorController controller, params Material[] materials) {
            currentForm = form;
            // Array elements are variables, so this assignment changes the stored struct itself. A
            // form with more materials than baseRendererInfos has slots would throw; CreateBody
            // makes exactly five.
            for (int i = 0; i < materials.Length; i++) {
                model.baseRendererInfos[i].defaultMaterial = materials[i];
            }
            animator.runtimeAnimatorController = controller;
        }
    }
}
