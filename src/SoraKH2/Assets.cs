/*
 * Loads an asset bundle that is embedded in the mod's own assembly, then copies named sprites, a
 * portrait texture, prefabs, materials and animator controllers out of it into public static
 * fields that the rest of the mod reads. PopulateAssets is the only method, and the fields stay
 * null until it runs, so it must be called before any of them are read. The bundle and its
 * provider are created only while MainAssetBundle is still null. Every individual asset is looked
 * up again on each call, so a repeated call reassigns all fields from the same bundle instance.
 */
using BepInEx;
using R2API;
using RoR2;
using RoR2.Skills;
using System.Reflection;
using UnityEngine;
using System.Runtime.CompilerServices;
using UnityEngine.Networking;

namespace SoraKH2
{
    public static class Assets
    {
        /// <summary>
        /// Serves both as the loaded bundle and as the load-once guard in PopulateAssets; setting
        /// it back to null would make the next call read the embedded resource again and build a
        /// new provider.
        /// </summary>
        public static AssetBundle MainAssetBundle = null;

        public static AssetBundleResourcesProvider Provider;

        /// <summary>
        /// Typed as Texture rather than Sprite because PopulateAssets keeps only the texture behind
        /// the portrait sprite.
        /// </summary>
        public static Texture charPortrait;

        public static Sprite iconPassive;
        public static Sprite iconPrimary;
        public static Sprite iconSecondary;
        public static Sprite iconUtility;
        public static Sprite iconSpecial;

        public static Sprite iconFire;
        public static Sprite iconBlizzard;
        public static Sprite iconThunder;
        public static Sprite iconMagnet;
        public static Sprite iconReflect;
        public static Sprite iconCure;

        public static Sprite iconValour;
        public static Sprite iconWisdom;
        public static Sprite iconMaster;
        public static Sprite iconFinal;

        public static Sprite TargetAttack;
        public static Sprite TargetMagic;

        public static Sprite soraSkinIcon1;

        public static GameObject SoraUI;
        public static GameObject GuardBreakEffect;
        public static GameObject ExplosionEffect;
        public static GameObject AerialFinishEffect;
        public static GameObject FireEffect;
        public static GameObject ReflectEffect;
        public static GameObject ReflectBurst;
        public static GameObject DriveExplosion1;
        public static GameObject DriveExplosion2;

        /// <summary>
        /// Each form has five materials numbered 000 to 004 plus one controller, and the number in
        /// each field name matches the suffix of the asset it is loaded from, for example
        /// BaseMaterial003 from "BaseForm003".
        /// </summary>
        public static Material BaseMaterial000;
        public static Material BaseMaterial001;
        public static Material BaseMaterial002;
        public static Material BaseMaterial003;
        public static Material BaseMaterial004;
        public static RuntimeAnimatorController BaseController;

        public static Material ValourMaterial000;
        public static Material ValourMaterial001;
        public static Material ValourMaterial002;
        public static Material ValourMaterial003;
        public static Material ValourMaterial004;
        public static RuntimeAnimatorController ValourController;

        public static Material WisdomMaterial000;
        public static Material WisdomMaterial001;
        public static Material WisdomMaterial002;
        public static Material WisdomMaterial003;
        public static Material WisdomMaterial004;
        public static RuntimeAnimatorController WisdomController;

        public static Material MasterMaterial000;
        public static Material MasterMaterial001;
        public static Material MasterMaterial002;
        public static Material MasterMaterial003;
        public static Material MasterMaterial004;
        public static RuntimeAnimatorController MasterController;

        public static void PopulateAssets()
        {
            // Only the bundle creation is guarded; all the LoadAsset calls below run on every
            // call.
            if(MainAssetBundle == null)
            {
                // An embedded resource is named by the default namespace followed by the file
                // name, so renaming the project namespace or the bundle file changes the string
                // this lookup needs.
                using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("SoraKH2.sorakh2bundle"))
                {
                    // The bundle is read inside the using block, and the stream is disposed when
                    // the block exits.
                    MainAssetBundle = AssetBundle.LoadFromStream(assetStream);
                    Provider = new AssetBundleResourcesProvider("@SoraKH2", MainAssetBundle);
                }
            }

            // If no sprite with this name exists, LoadAsset returns null and reading texture
            // throws, which stops the method before any later field is assigned.
            charPortrait = MainAssetBundle.LoadAsset<Sprite>("sora_v3").texture;

            // The five skill-slot icons come first; Unity's LoadAsset returns null for a missing
            // name, so a typo here leaves that field null without an error.
            iconPassive = MainAssetBundle.LoadAsset<Sprite>("BPassive");

            iconPrimary = MainAssetBundle.LoadAsset<Sprite>("Battack");

            iconSecondary = MainAssetBundle.LoadAsset<Sprite>("Bsecondary");

            iconUtility = MainAssetBundle.LoadAsset<Sprite>("Bmagic");

            iconSpecial = MainAssetBundle.LoadAsset<Sprite>("BDrive");

            // Spell icons take the "M" prefix and form icons below take the "D" prefix, and these
            // prefixed names are what the bundle lookup requires.
            iconFire = MainAssetBundle.LoadAsset<Sprite>("Mfire");

            iconBlizzard = MainAssetBundle.LoadAsset<Sprite>("Mblizzard");

            iconThunder = MainAssetBundle.LoadAsset<Sprite>("Mthunder");

            iconMagnet = MainAssetBundle.LoadAsset<Sprite>("Mmagnet");

            iconReflect = MainAssetBundle.LoadAsset<Sprite>("Mreflect");

            iconCure = MainAssetBundle.LoadAsset<Sprite>("Mcure");

            iconValour = MainAssetBundle.LoadAsset<Sprite>("Dvalour");

            iconWisdom = MainAssetBundle.LoadAsset<Sprite>("Dwisdom");

            iconMaster = MainAssetBundle.LoadAsset<Sprite>("Dmaster");

            iconFinal = MainAssetBundle.LoadAsset<Sprite>("Dfinal");

            TargetAttack = MainAssetBundle.LoadAsset<Sprite>("TargetAttack");

            TargetMagic = MainAssetBundle.LoadAsset<Sprite>("TargetMagic");

            soraSkinIcon1 = MainAssetBundle.LoadAsset<Sprite>("Acharicon");

            // Loaded as a prefab GameObject, so anything that shows it on screen has to
            // instantiate it first.
            SoraUI = MainAssetBundle.LoadAsset<GameObject>("SoraUI");

            // Some asset names differ from the field names, as FireEffect loads "FiragaEffect" and
            // ReflectBurst loads "ReflectBurstEffect", so a rename in the bundle must be matched
            // to these strings rather than to the field names.
            GuardBreakEffect = MainAssetBundle.LoadAsset<GameObject>("GuardBreak");
            ExplosionEffect = MainAssetBundle.LoadAsset<GameObject>("ExplosionEffect");
            AerialFinishEffect = MainAssetBundle.LoadAsset<GameObject>("AerialFinishEffect");
            FireEffect = MainAssetBundle.LoadAsset<GameObject>("FiragaEffect");
            ReflectEffect = MainAssetBundle.LoadAsset<GameObject>("ReflectEffect");
            ReflectBurst = MainAssetBundle.LoadAsset<GameObject>("ReflectBurstEffect");
            DriveExplosion1 = MainAssetBundle.LoadAsset<GameObject>("DriveExplosion1");
            DriveExplosion2 = MainAssetBundle.LoadAsset<GameObject>("DriveExplosion2");

            // The four form blocks follow the same pattern of five materials then one animator
            // controller, so adding a form means adding six fields and six matching loads.
            BaseMaterial000 = MainAssetBundle.LoadAsset<Material>("BaseForm000");
            BaseMaterial001 = MainAssetBundle.LoadAsset<Material>("BaseForm001");
            BaseMaterial002 = MainAssetBundle.LoadAsset<Material>("BaseForm002");
            BaseMaterial003 = MainAssetBundle.LoadAsset<Material>("BaseForm003");
            BaseMaterial004 = MainAssetBundle.LoadAsset<Material>("BaseForm004");
            BaseController = MainAssetBundle.LoadAsset<RuntimeAnimatorController>("BaseFormAnimator");

            ValourMaterial000 = MainAssetBundle.LoadAsset<Material>("ValourForm000");
            ValourMaterial001 = MainAssetBundle.LoadAsset<Material>("ValourForm001");
            ValourMaterial002 = MainAssetBundle.LoadAsset<Material>("ValourForm002");
            ValourMaterial003 = MainAssetBundle.LoadAsset<Material>("ValourForm003");
            ValourMaterial004 = MainAssetBundle.LoadAsset<Material>("ValourForm004");
            ValourController = MainAssetBundle.LoadAsset<RuntimeAnimatorController>("ValourFormAnimator");

            WisdomMaterial000 = MainAssetBundle.LoadAsset<Material>("WisdomForm000");
            WisdomMaterial001 = MainAssetBundle.LoadAsset<Material>("WisdomForm001");
            WisdomMaterial002 = MainAssetBundle.LoadAsset<Material>("WisdomForm002");
            WisdomMaterial003 = MainAssetBundle.LoadAsset<Material>("WisdomForm003");
            WisdomMaterial004 = MainAssetBundle.LoadAsset<Material>("WisdomForm004");
            WisdomController = MainAssetBundle.LoadAsset<RuntimeAnimatorController>("WisdomFormAnimator");

            MasterMaterial000 = MainAssetBundle.LoadAsset<Material>("MasterForm000");
            MasterMaterial001 = MainAssetBundle.LoadAsset<Material>("MasterForm001");
            MasterMaterial002 = MainAssetBundle.LoadAsset<Material>("MasterForm002");
            MasterMaterial003 = MainAssetBundle.LoadAsset<Material>("MasterForm003");
            MasterMaterial004 = MainAssetBundle.LoadAsset<Material>("MasterForm004");
            // Master is the last block loaded, so if this call returns without an exception, every
            // earlier assignment has run.
            MasterController = MainAssetBundle.LoadAsset<RuntimeAnimatorController>("MasterFormAnimator");
        }
    }
}
