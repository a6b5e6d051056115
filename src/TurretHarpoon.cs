using System.Linq;
using R2API;
using RoR2;
using R2API.Utils;
using EntityStates;

using MonoMod.Cil;
using Mono.Cecil.Cil;

using UnityEngine;
using UnityEngine.AddressableAssets;


namespace IxneVio
{
    public class TurretHarpoon : MonoBehaviour
    {

        public GameObject turretMasterPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Engi/EngiTurretMaster.prefab").WaitForCompletion();
        public CharacterBody character;
        public MinionOwnership characterEngi;
        public EntityStates.EngiTurret.EngiTurretWeapon.FireGauss gauss;
        public EntityStates.EngiTurret.EngiTurretWeapon.FireBeam beam;
        /// <summary>
        /// Starting far above the interval lets the first missile fire on the first eligible tick.
        /// </summary>
        public float cooldown = 1000;
        public float damageStat;
        public bool isGauss;
        public bool vanquisher = false;
        /// <summary>
        /// Resolved in Awake. This requires the BepInEx_Manager object to exist and to carry an
        /// EngiTweaks component.
        /// </summary>
        public EngiTweaks mainScript;
        public void Awake()
        {
            mainScript = GameObject.Find("BepInEx_Manager").GetComponent<EngiTweaks>();
            RoR2.Skills.SkillDef beamSkill = Addressables.LoadAssetAsync<RoR2.Skills.SkillDef>("RoR2/Base/Engi/EngiTurretFireBeam.asset").WaitForCompletion();
            RoR2.Skills.SkillDef gaussSkill = Addressables.LoadAssetAsync<RoR2.Skills.SkillDef>("RoR2/Base/Engi/EngiTurretBodyTurret.asset").WaitForCompletion();

            character = GetComponent<CharacterBody>();

            if (gameObject.GetComponent<RoR2.SkillLocator>().primary.skillDef == mainScript.vanquisherGunSkill)
            {

            }
            else if (gameObject.GetComponent<RoR2.SkillLocator>().primary.skillDef == beamSkill)
            {

            }

        }

        public void FixedUpdate()
        {
            // Only the elapsed time is added here. Calls to HarpoonFire compare it against the
            // interval and reset it.
            cooldown += Time.deltaTime;
        }






        // For harpoon, called from the beam and gauss hooks in EngiTweaks.
        public void HarpoonFire(bool rollCrit, float damageStat)
        {
            //This sets the fire rate from the turret. Starts at one every 10 seconds
            float fireRate = 0.1f * character.attackSpeed;

            //Conversion of fire rate to time between shots
            float timeBetweenShots = 1 / fireRate;

            //Whether the turret can shoot the missile
            if (cooldown > timeBetweenShots)
            {
                cooldown = 0;

                // The missile has no target and starts pointing up, and it does 4 times the damage
                // stat passed in by the hook.
                MissileUtils.FireMissile(character.aimOrigin, character, new ProcChainMask(), null, 4f * damageStat, rollCrit, EntityStates.Engi.EngiMissilePainter.Fire.projectilePrefab, DamageColorIndex.Default, Vector3.up, 0f, false);
            }
        }


    }
}
