/*
 * Registers the Sora survivor when the plug-in's Awake runs. Awake loads the assets and their
 * resource provider first, then clones the prefab at Prefabs/Projectiles/MageIceBolt as
 * BlizzardProjectile and builds the three form-change SkillDefs. Last, it adds a SurvivorDef whose
 * prefab comes from CreateBody. CreateBody builds the body from components: stats, input, team and
 * health, a model child with Animator and five renderer slots, state machines named Body and
 * Weapon, the mana, dodge and lock-on handlers, and one GenericSkill per skill. Skill makes each
 * SkillDef run on the Weapon machine at Skill priority and catalogs it; AddSkill also attaches it
 * to the body.
 */
using BepInEx;
using EntityStates;
using EntityStates.SoraStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace SoraKH2
{
    /// <summary>
    /// The plug-in: loads the assets, builds the body prefab, its skills and the Blizzard projectile,
    /// and registers the survivor with the game.
    /// </summary>
    [BepInPlugin("com.SoraKH2.SoraKH2", "SoraKH2", "1.0.0")]
    public class SoraKH2 : BaseUnityPlugin
    {
        public static GameObject BlizzardProjectile;

        /// <summary>
        /// Built and catalogued by Skill, but attached to no GenericSkill here; they are only held
        /// in these public static fields.
        /// </summary>
        public static SkillDef valourFormChange;
        public static SkillDef wisdomFormChange;
        public static SkillDef masterFormChange;

        public void Awake()
        {
            Assets.PopulateAssets();
            ResourcesAPI.AddProvider(Assets.Provider);

            BlizzardProjectile = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("Prefabs/Projectiles/MageIceBolt"), "BlizzardProjectile", true);

            valourFormChange = Skill<ValourFormchange>("ValourFormChange", Assets.iconValour, true);
            wisdomFormChange = Skill<WisdomFormchange>("WisdomFormChange", Assets.iconWisdom, true);
            masterFormChange = Skill<MasterFormchange>("MasterFormChange", Assets.iconMaster, true);

            // Added last, after every skill exists; Host spawns the last definition in
            // SurvivorAPI's list.
            SurvivorAPI.AddSurvivor(new SurvivorDef { bodyPrefab = CreateBody() });
        }

        /// <summary>
        /// Menus and spells start on a fresh press, so the press that opens a menu does not also pick
        /// from it; the primary attack goes on while held.
        /// </summary>
        private static SkillDef Skill<T>(string name, Sprite icon, bool mustKeyPress) where T : EntityState
        {
            // A new SkillDef is made on each call, so each GenericSkill gets its own definition.
            SkillDef skillDef = ScriptableObject.CreateInstance<SkillDef>();
            skillDef.skillName = name;
            skillDef.activationState = new SerializableEntityStateType(typeof(T));
            // Must match weaponMachine's customName. ExecuteIfReady finds the machine by this
            // string, so the skill runs alongside GenericCharacterMain on Body.
            skillDef.activationStateMachineName = "Weapon";
            // Skill outranks Idle's Any, so a skill starts whenever Weapon idles, but not while a
            // state whose minimum priority is above Skill is running.
            skillDef.interruptPriority = InterruptPriority.Skill;
            skillDef.mustKeyPress = mustKeyPress;
            skillDef.icon = icon;
            LoadoutAPI.AddSkillDef(skillDef);
            return skillDef;
        }

        private static GenericSkill AddSkill<T>(GameObject body, string name, Sprite icon, bool mustKeyPress) where T : EntityState
        {
            GenericSkill skill = body.AddComponent<GenericSkill>();
            skill.skillName = name;
            // The component's skillName matches the SkillDef's, and SkillLocator.FindSkill
            // searches by this name.
            skill.SetBaseSkill(Skill<T>(name, icon, mustKeyPress));
            return skill;
        }

        private static GameObject CreateBody()
        {
            // Components are added to this clone, which is the prefab Host later instantiates.
            GameObject body = PrefabAPI.InstantiateClone(new GameObject("SoraBody"), "SoraBody", true);

            CharacterBody characterBody = body.AddComponent<CharacterBody>();
            characterBody.baseMaxHealth = 110f;
            characterBody.baseMoveSpeed = 7f;
            characterBody.baseDamage = 12f;
            characterBody.baseAttackSpeed = 1f;
            characterBody.baseCrit = 1f;
            characterBody.baseJumpPower = 15f;
            body.AddComponent<InputBankTest>();
            body.AddComponent<TeamComponent>().teamIndex = TeamIndex.Player;
            body.AddComponent<HealthComponent>();

            GameObject model = new GameObject("mdlSora");
            model.transform.parent = body.transform;
            Animator animator = model.AddComponent<Animator>();
            animator.runtimeAnimatorController = Assets.BaseController;
            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            // Five slots, matching the five materials that ManaHandler writes for each form.
            characterModel.baseRendererInfos = new CharacterModel.RendererInfo[]
            {
                new CharacterModel.RendererInfo { defaultMaterial = Assets.BaseMaterial000 },
                new CharacterModel.RendererInfo { defaultMaterial = Assets.BaseMaterial001 },
                new CharacterModel.RendererInfo { defaultMaterial = Assets.BaseMaterial002 },
                new CharacterModel.RendererInfo { defaultMaterial = Assets.BaseMaterial003 },
                new CharacterModel.RendererInfo { defaultMaterial = Assets.BaseMaterial004 },
            };
            body.AddComponent<ModelLocator>().modelTransform = model.transform;

            // The main state keeps reading the skill slots while a skill, menu or spell runs on the
            // second machine.
            EntityStateMachine bodyMachine = body.AddComponent<EntityStateMachine>();
            bodyMachine.customName = "Body";
            bodyMachine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            EntityStateMachine weaponMachine = body.AddComponent<EntityStateMachine>();
            weaponMachine.customName = "Weapon";
            // Weapon idles until ExecuteIfReady hands it a skill state.
            weaponMachine.mainStateType = new SerializableEntityStateType(typeof(Idle));

            body.AddComponent<CharacterDirection>().modelAnimator = animator;
            body.AddComponent<CharacterMotor>();
            body.AddComponent<ManaHandler>();
            body.AddComponent<AerialDodgeHandler>();
            body.AddComponent<AttackLockOn>();
            body.AddComponent<MagicLockOn>();

            SkillLocator skillLocator = body.AddComponent<SkillLocator>();
            skillLocator.primary = AddSkill<AttackCommand>(body, "AttackCommand", Assets.iconPrimary, false);
            skillLocator.secondary = AddSkill<M2Select>(body, "M2Select", Assets.iconSecondary, true);
            skillLocator.utility = AddSkill<MagicMenu>(body, "MagicMenu", Assets.iconUtility, true);
            skillLocator.special = AddSkill<DriveMenu>(body, "DriveMenu", Assets.iconSpecial, true);
            // These four fill no SkillLocator slot, so GenericCharacterMain never runs them;
            // FindSkill can still reach them by name.
            AddSkill<Fire>(body, "Fire", Assets.iconFire, true);
            AddSkill<Blizzard>(body, "Blizzard", Assets.iconBlizzard, true);
            AddSkill<Thunder>(body, "Thunder", Assets.iconThunder, true);
            AddSkill<Magnet>(body, "Magnet", Assets.iconMagnet, true);
            return body;
        }
    }
}
