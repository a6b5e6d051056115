// Stand-in for Unity's Addressables: a small table of the game's assets that the plug-in loads,
// built as plain prefabs outside the scene.
using System.Collections.Generic;
using System.Linq;
using R2API.Utils;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private const string Engi = "RoR2/Base/Engi/";
        private static readonly Dictionary<string, object> assets = Load();

        /// <summary>
        /// The handle comes back already holding the object from the table, whereas Addressables
        /// loads the asset in the background. A key missing from the table throws
        /// KeyNotFoundException at once here.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(string key) => new AsyncOperationHandle<T> { result = (T)assets[key] };

        private static Dictionary<string, object> Load()
        {
            SkillDef gauss = new SkillDef(), beam = new SkillDef();
            GameObject turretBody = Body("EngiTurretBody", "primary", gauss), walkerBody = Body("EngiWalkerTurretBody", "primary", beam);
            return new Dictionary<string, object>
            {
                [Engi + "EngiBody.prefab"] = Body("EngiBody", "special", new SkillDef { skillNameToken = "ENGI_SPECIAL_NAME" }),
                [Engi + "EngiTurretBody.prefab"] = turretBody,
                [Engi + "EngiWalkerTurretBody.prefab"] = walkerBody,
                [Engi + "EngiTurretMaster.prefab"] = Master("EngiTurretMaster", turretBody),
                [Engi + "EngiWalkerTurretMaster.prefab"] = Master("EngiWalkerTurretMaster", walkerBody),
                [Engi + "EngiHarpoon.prefab"] = new GameObject("EngiHarpoon", false).AddComponent<ProjectileController>().gameObject,
                [Engi + "texEngiSkillIcons.png"] = Enumerable.Range(0, 7).Select(_ => new Sprite()).ToArray(),
                [Engi + "EngiTurretFireBeam.asset"] = beam,
                [Engi + "EngiTurretBodyTurret.asset"] = gauss,
                [Engi + "MuzzleflashEngiTurret.prefab"] = new GameObject("MuzzleflashEngiTurret", false),
                ["RoR2/DLC1/DroneWeapons/ChainGunOrbEffect.prefab"] = new GameObject("ChainGunOrbEffect", false),
            };
        }

        // A body whose skill slot holds a family of the one skill.
        private static GameObject Body(string name, string slot, SkillDef skill)
        {
            var body = new GameObject(name, false);
            body.AddComponent<CharacterBody>();
            body.AddComponent<InputBankTest>();
            body.AddComponent<TeamComponent>();
            body.AddComponent<EntityStateMachine>().customName = "Weapon";
            var family = ScriptableObject.CreateInstance<SkillFamily>();
            family.variants = new[] { new SkillFamily.Variant { skillDef = skill } };
            var generic = body.AddComponent<GenericSkill>();
            generic.SetFieldValue("_skillFamily", family);
            body.AddComponent<SkillLocator>().SetFieldValue(slot, generic);
            return body;
        }

        private static GameObject Master(string name, GameObject body)
        {
            var master = new GameObject(name, false);
            master.AddComponent<CharacterMaster>().bodyPrefab = body;
            return master;
        }
    }
}
