// Stand-in for R2API, the game's modding library: prefab clones, language tokens and content
// registration, each kept in plain lists and tables.
using System;
using System.Collections.Generic;
using System.Reflection;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        // A copy outside the scene, named as given.
        public static GameObject InstantiateClone(GameObject original, string name) => original.Copy(name, false);
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) => Language.strings[key] = value;
    }

    public static class ContentAddition
    {
        // Each piece of content is registered once; a second add is refused.
        public static readonly HashSet<SkillDef> skillDefs = new HashSet<SkillDef>();
        public static readonly HashSet<SkillFamily> skillFamilies = new HashSet<SkillFamily>();
        public static readonly HashSet<GameObject> masters = new HashSet<GameObject>();

        public static bool AddSkillDef(SkillDef skillDef) => skillDefs.Add(skillDef);
        public static bool AddSkillFamily(SkillFamily skillFamily) => skillFamilies.Add(skillFamily);
        public static bool AddMaster(GameObject master) => masters.Add(master);
    }

    public static class LoadoutAPI { }

    public static class ItemAPI { }
}

namespace R2API.Utils
{
    [AttributeUsage(AttributeTargets.Class)]
    public class R2APISubmoduleDependency : Attribute
    {
        public R2APISubmoduleDependency(params string[] submodules) { }
    }

    public static class Reflection
    {
        public static void SetFieldValue<T>(this object instance, string fieldName, T value) =>
            instance.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(instance, value);
    }
}

namespace R2API.Networking
{
    public static class NetworkingAPI { }
}

namespace R2API.Networking.Interfaces
{
    public interface INetMessage { }
}
