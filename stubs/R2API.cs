// Stand-in for R2API, the game's modding library: resource providers behind "@prefix:name" paths,
// survivor and skill registration, and prefab clones that never run. Not R2API's code.
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using Object = UnityEngine.Object;

namespace R2API
{
    public interface IResourceProvider
    {
        string ModPrefix { get; }
        Object Load(string path, Type type);
    }

    public class AssetBundleResourcesProvider : IResourceProvider
    {
        readonly AssetBundle bundle;

        public AssetBundleResourcesProvider(string prefix, AssetBundle bundle)
        {
            ModPrefix = prefix;
            this.bundle = bundle;
        }

        public string ModPrefix { get; }
        public Object Load(string path, Type type) => bundle.LoadAsset(path.Substring(path.IndexOf(':') + 1), type);
    }

    public static class ResourcesAPI
    {
        static readonly Dictionary<string, IResourceProvider> providers = new Dictionary<string, IResourceProvider>();

        public static void AddProvider(IResourceProvider provider) => providers[provider.ModPrefix] = provider;

        internal static Object Load(string path, Type type)
        {
            int colon = path.IndexOf(':');
            return colon > 0 && providers.TryGetValue(path.Substring(0, colon), out IResourceProvider p) ? p.Load(path, type) : null;
        }
    }

    public static class SurvivorAPI
    {
        public static readonly List<SurvivorDef> SurvivorDefinitions = new List<SurvivorDef>();

        public static bool AddSurvivor(SurvivorDef survivor)
        {
            SurvivorDefinitions.Add(survivor);
            return true;
        }
    }

    public static class LoadoutAPI
    {
        public static bool AddSkillDef(SkillDef s)
        {
            SkillCatalog.skillDefs.Add(s);
            return true;
        }
    }

    public static class PrefabAPI
    {
        /// <summary>A copy that stands under an inactive holder, so it never runs; copies of it do.</summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            // registerNetwork is ignored in this stub, while R2API's InstantiateClone registers
            // the clone for networking when it is true.
            GameObject clone = Object.Instantiate(g, Object.PrefabRoot);
            clone.name = nameToSet;
            return clone;
        }
    }
}
