// Stand-in for R2API, the modding helper library: prefab clones, and the registration of skills, buffs
// and language strings in the game's catalogs.
using System;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        /// <summary>
        /// A copy kept as a prefab of its own under the given name, outside the scene.
        /// </summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            GameObject clone = UnityEngine.Object.Instantiate(g);
            clone.name = nameToSet;
            clone.MakeAsset();
            return clone;
        }
    }

    public static class LoadoutAPI
    {
        public static bool AddSkill(Type t)
        {
            EntityStateCatalog.stateTypes.Add(t);
            return true;
        }

        public static bool AddSkillDef(SkillDef s)
        {
            SkillCatalog.skillDefs.Add(s);
            return true;
        }
    }

    public class CustomBuff
    {
        public CustomBuff(BuffDef buffDef)
        {
            this.BuffDef = buffDef;
        }

        public BuffDef BuffDef { get; }
    }

    public static class BuffAPI
    {
        public static BuffIndex Add(CustomBuff buff) => BuffCatalog.Add(buff.BuffDef);
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value)
        {
            Language.Add(key, value);
        }
    }

    // Submodules that the plug-in names among its dependencies; nothing else of them is called.
    public static class SurvivorAPI
    {
    }

    public static class SoundAPI
    {
    }

    public static class EffectAPI
    {
    }
}

namespace R2API.Utils
{
    [AttributeUsage(AttributeTargets.Class)]
    public class R2APISubmoduleDependency : Attribute
    {
        public R2APISubmoduleDependency(params string[] submodulesNeeded)
        {
        }
    }
}
