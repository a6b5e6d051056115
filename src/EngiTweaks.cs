/*
 * Reworks Engineer content at plugin load. It clones the walker turret into a Vanquisher body and
 * master with a new primary, appends a Vanquisher special to the Engineer's special family, and
 * attaches TurretHarpoon to the turret bodies so the gauss and beam hooks can fire missiles from
 * them. It also changes two 45-degree angles inside MissileUtils.FireMissile to 15 degrees, and
 * makes each painter missile shot add two harpoon copies. Awake runs these steps in a fixed order
 * because later steps read vanquisherPrefab, which only AddTurretHarpoon assigns. The two missile
 * hooks share missileAxis: the FireMissile hook records the shooter's aim, and the painter hook
 * reads it to tilt its extra shots.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using R2API;
using R2API.Utils;
using UnityEngine;
using UnityEngine.AddressableAssets;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2.Skills;
using RoR2;
using EntityStates.EngiTurret.EngiTurretWeapon;
using Mono.Cecil.Cil;
using MonoMod.Cil;


namespace IxneVio
{
    /// <summary>
    /// Makes the plugin load after r2api, and requests the R2API submodules whose APIs this class
    /// calls.
    /// </summary>
    [BepInDependency("com.bepis.r2api")]
    [R2APISubmoduleDependency(nameof(LoadoutAPI), nameof(ContentAddition), nameof(LanguageAPI), nameof(PrefabAPI), nameof(ItemAPI))]

    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class EngiTweaks : BaseUnityPlugin
    {
        // We need these variables
        public const string PluginGUID = "AlteLio.IxneVio";
        public const string PluginAuthor = "AlteLio";
        public const string PluginName = "IxneVio";
        public const string PluginVersion = "1.1.0";

        /// <summary>
        /// Written by the FireMissile hook on every missile fired through that overload, and read
        /// by the painter hook right after orig returns, so it holds the aim of the most recent
        /// shooter.
        /// </summary>
        public Vector3 missileAxis;
        /// <summary>
        /// Field initializers run when the component is constructed, before Awake, and each
        /// WaitForCompletion blocks until its asset is loaded.
        /// </summary>
        public GameObject turretMasterPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Engi/EngiTurretMaster.prefab").WaitForCompletion();
        /// <summary>
        /// A renamed clone of the vanilla harpoon, so the proc coefficient change in
        /// TripleHarpoonMissiles applies only to the extra missiles fired from this copy.
        /// </summary>
        public GameObject mainHarpoon = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Engi/EngiHarpoon.prefab").WaitForCompletion(), "EditedHarpoon");
        public GameObject engiBodyPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Engi/EngiBody.prefab").WaitForCompletion();
        /// <summary>
        /// Index 6 of this sprite array becomes the Vanquisher special's icon.
        /// </summary>
        public Sprite[] skillIcon = Addressables.LoadAssetAsync<Sprite[]>("RoR2/Base/Engi/texEngiSkillIcons.png").WaitForCompletion();
        /// <summary>
        /// Null until AddTurretHarpoon clones the walker turret into it; both Vanquisher skill
        /// methods dereference it.
        /// </summary>
        public GameObject vanquisherPrefab;
        public GameObject vanquisherMasterPrefab;
        /// <summary>
        /// TurretHarpoon.Awake finds this plugin through the BepInEx_Manager object and compares a
        /// body's primary skill against this value.
        /// </summary>
        public SkillDef vanquisherGunSkill;
        public SkillDef vanquisherSpecialSkill;

        /// <summary>
        /// AddTurretHarpoon must run first because it assigns vanquisherPrefab. The gun skill runs
        /// after the turret skill, so the cloned body gets TurretHarpoon before its primary is
        /// replaced.
        /// </summary>
        public void Awake()
        {
            // These are the functions that do everything in the mod
            AddTurretHarpoon();
            AddVanquisherTurretSkill();
            AddVanquisherGunSkill();
            EditICBMAngle();
            TripleHarpoonMissiles();


            // The Log wrappers dereference the stored source, so calling them before this point
            // would throw.
            Log.Init(Logger);
        }

        private void AddVanquisherGunSkill() // VanquishMode
        {
            //Add names
            LanguageAPI.Add("ENGI_VANQUISHER_PRIMARY_NAME", "TR-40 Vanquisher Auto-Turret");
            LanguageAPI.Add("ENGI_VANQUISHER_PRIMARY_DESCRIPTION", "Fire a piercing ballista arrow for <style=cIsDamage>600% damage</style>.");



            //Create the SkillDef
            var v = ScriptableObject.CreateInstance<SkillDef>();
            v.activationState = new EntityStates.SerializableEntityStateType(typeof(MyEntityStates.VanquisherGun));
            v.activationStateMachineName = "Weapon";
            v.baseMaxStock = 1;
            // With a zero interval and one stock restocked per recharge, the shot becomes
            // available again as soon as the cooldown starts, which happens when the firing state
            // ends.
            v.baseRechargeInterval = 0;
            v.beginSkillCooldownOnSkillEnd = true;
            v.canceledFromSprinting = false;
            v.cancelSprintingOnActivation = false;
            v.fullRestockOnAssign = true;
            v.interruptPriority = EntityStates.InterruptPriority.Any;
            v.isCombatSkill = false;
            v.mustKeyPress = false;
            v.rechargeStock = 1;
            v.requiredStock = 1;
            v.stockToConsume = 1;
            v.icon = null; // The description says no cooldown so not sure if we'll give it an icon, the turret health bar would be really cool for this.
            v.skillDescriptionToken = "ENGI_VANQUISHER_PRIMARY_DESCRIPTION";
            v.skillName = "ENGI_VANQUISHER_PRIMARY_NAME";
            v.skillNameToken = "ENGI_VANQUISHER_PRIMARY_NAME";

            ContentAddition.AddSkillDef(v);
            vanquisherGunSkill = v;





            // The clone carries the walker turret's GenericSkill, which is removed here so the
            // component added next can serve as the primary.
            UnityEngine.Object.Destroy(vanquisherPrefab.GetComponent<GenericSkill>()); // Vanish old Primary


            var gs = vanquisherPrefab.AddComponent<GenericSkill>(); // Add new Primary
            gs.skillName = vanquisherPrefab.name + "Burst";



            var fam = ScriptableObject.CreateInstance<SkillFamily>();
            fam.name = vanquisherPrefab.name + "PrimaryFamily";
            // Writes the new family into the private _skillFamily field through R2API reflection,
            // so this GenericSkill resolves its skill from fam.
            gs.SetFieldValue("_skillFamily", fam);

            // Starting from an empty array and growing it by one leaves exactly one variant, the
            // VanquisherGun skill.
            fam.variants = new SkillFamily.Variant[0];
            Array.Resize(ref fam.variants, fam.variants.Length + 1);
            fam.variants[fam.variants.Length - 1] = new SkillFamily.Variant
            {
                skillDef = v,
                unlockableDef = new UnlockableDef(),
                viewableNode = new ViewablesCatalog.Node(v.skillNameToken, false, null)
            };
            ContentAddition.AddSkillFamily(fam);

            // Actually give the skill to the prefab
            var vs = vanquisherPrefab.GetComponent<SkillLocator>();
            // Pointing the locator's primary at the new GenericSkill makes the body fire
            // VanquisherGun as its primary.
            vs.primary = gs;
        }

        private void AddVanquisherTurretSkill() //Vanquish action
        {

            vanquisherPrefab.AddComponent<TurretHarpoon>();


            //Add names
            LanguageAPI.Add("ENGI_SPECIAL_VANQUISHER_NAME", "TR-40 Vanquisher Auto-Turret");
            LanguageAPI.Add("ENGI_SPECIAL_VANQUISHER_DESCRIPTION", "Place a turret that <style=cIsUtility>inherits all your items.</style> Fires a cannon for <style=cIsDamage>6x20%damage</style>. <style=cIsUtility>bounces between targets.</style> and fires missiles for <style=cIsDamage>3x30%damage</style>.");


            //Create the SkillDef
            var v = ScriptableObject.CreateInstance<SkillDef>();
            v.activationState = new EntityStates.SerializableEntityStateType(typeof(MyEntityStates.Vanquisher));
            v.activationStateMachineName = "Weapon";
            // Two charges, and each charge comes back 10 seconds after the skill ends.
            v.baseMaxStock = 2;
            v.baseRechargeInterval = 10f;
            v.beginSkillCooldownOnSkillEnd = true;
            v.canceledFromSprinting = false;
            v.cancelSprintingOnActivation = false;
            v.fullRestockOnAssign = true;
            v.interruptPriority = EntityStates.InterruptPriority.Any;
            v.isCombatSkill = false;
            v.mustKeyPress = false;
            v.rechargeStock = 1;
            v.requiredStock = 1;
            // With zero consumed, activating spends no stock: the Vanquisher state spends one when
            // it places the turret.
            v.stockToConsume = 0;
            v.icon = skillIcon[6];
            v.skillDescriptionToken = "ENGI_SPECIAL_VANQUISHER_DESCRIPTION";
            v.skillName = "ENGI_SPECIAL_VANQUISHER_NAME";
            v.skillNameToken = "ENGI_SPECIAL_VANQUISHER_NAME";

            ContentAddition.AddSkillDef(v);
            vanquisherSpecialSkill = v;



            // The skill is appended to the Engineer's existing special family, so the vanilla
            // specials stay selectable and the Vanquisher becomes one more variant.
            var a = engiBodyPrefab.GetComponent<RoR2.SkillLocator>();
            var fam = a.special.skillFamily;
            Array.Resize(ref fam.variants, fam.variants.Length + 1);
            fam.variants[fam.variants.Length - 1] = new SkillFamily.Variant
            {
                skillDef = v,
                unlockableDef = new RoR2.UnlockableDef(),
                viewableNode = new RoR2.ViewablesCatalog.Node(v.skillNameToken, false, null)
            };

            R2API.ContentAddition.AddSkillDef(v);
        }

        private void TripleHarpoonMissiles()
        {
            // Only the cloned harpoon gets 0.2, so the two extra missiles proc at a fifth of the
            // normal rate while the painter's own missile is unchanged.
            mainHarpoon.GetComponent<RoR2.Projectile.ProjectileController>().procCoefficient = 0.2f;

            On.RoR2.MissileUtils.FireMissile_Vector3_CharacterBody_ProcChainMask_GameObject_float_bool_GameObject_DamageColorIndex_Vector3_float_bool += (orig,
                position,
                attackerBody,
                procChainMask,
                victim,
                missileDamage,
                isCrit,
                projectilePrefab,
                damageColorIndex,
                initialDirection,
                force,
                addMissileProc) =>
            {
                // Every missile fired through this overload runs this hook, including the extra
                // missiles from the painter hook below, so missileAxis is overwritten on each
                // call.
                InputBankTest inputBank = attackerBody.GetComponent<InputBankTest>();
                if (inputBank)
                {
                    missileAxis = inputBank.aimDirection;
                }
                else
                {
                    // Without an input bank, the body's world position is stored instead of an aim
                    // direction.
                    missileAxis = attackerBody.transform.position;
                }

                // All arguments are passed through unchanged; the hook only records missileAxis.
                orig(position, attackerBody, procChainMask, victim, missileDamage, isCrit, projectilePrefab, damageColorIndex, initialDirection, force, addMissileProc);
            };

            On.EntityStates.Engi.EngiMissilePainter.Fire.FireMissile += (orig, self, target, position) =>
            {
                // This field is static, so setting it before orig gives this shot and every later
                // painter shot, from any Engineer, the 1.6 coefficient.
                EntityStates.Engi.EngiMissilePainter.Fire.damageCoefficient = 1.6f;
                // orig fires the normal missile through MissileUtils.FireMissile, so missileAxis
                // has already been refreshed with this shooter's aim when the rotations below read
                // it.
                orig(self, target, position);
                // Rotates world up by -45 degrees around the aim. With an aim of (0,0,1), +45
                // gives about (-0.71, 0.71, 0) and -45 gives about (0.71, 0.71, 0), so the two
                // extra missiles leave up and to either side.
                Vector3 aimedDirection1 = Quaternion.AngleAxis(-45, missileAxis) * Vector3.up;
                Quaternion orientation1 = RoR2.Util.QuaternionSafeLookRotation(aimedDirection1);


                Vector3 aimedDirection3 = Quaternion.AngleAxis(45, missileAxis) * Vector3.up;
                Quaternion orientation3 = RoR2.Util.QuaternionSafeLookRotation(aimedDirection3);

                // Both extra missiles use a fresh ProcChainMask and addMissileProc false, and each
                // deals damageStat × 1.6 with its own crit roll.
                MissileUtils.FireMissile(self.inputBank.aimOrigin, self.characterBody, new ProcChainMask(), target.gameObject, self.damageStat * EntityStates.Engi.EngiMissilePainter.Fire.damageCoefficient, self.RollCrit(), mainHarpoon, DamageColorIndex.Default, orientation1 * Vector3.forward, 0f, false);


                MissileUtils.FireMissile(self.inputBank.aimOrigin, self.characterBody, new ProcChainMask(), target.gameObject, self.damageStat * EntityStates.Engi.EngiMissilePainter.Fire.damageCoefficient, self.RollCrit(), mainHarpoon, DamageColorIndex.Default, orientation3 * Vector3.forward, 0f, false);


            };
        }

        private void AddTurretHarpoon()
        {

            #region Variable declaration
            GameObject turretPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Engi/EngiTurretBody.prefab").WaitForCompletion();
            GameObject walkerTurretPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Engi/EngiWalkerTurretBody.prefab").WaitForCompletion();
            GameObject walkerMasterPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Engi/EngiWalkerTurretMaster.prefab").WaitForCompletion();
            #endregion

            //Clone stuff
            #region Clone stuff
            vanquisherPrefab = PrefabAPI.InstantiateClone(walkerTurretPrefab, "Vanquisher");

            // The cloned master's bodyPrefab points at the Vanquisher clone, so spawning this
            // master produces a Vanquisher body.
            vanquisherMasterPrefab = PrefabAPI.InstantiateClone(walkerMasterPrefab, "VanquisherMaster");
            vanquisherMasterPrefab.GetComponent<RoR2.CharacterMaster>().bodyPrefab = vanquisherPrefab;
            ContentAddition.AddMaster(vanquisherMasterPrefab);

            // vanquisherPrefab was cloned before this line, so it does not inherit this component;
            // AddVanquisherTurretSkill adds one to it separately.
            walkerTurretPrefab.AddComponent<TurretHarpoon>();
            turretPrefab.AddComponent<TurretHarpoon>();
            #endregion

            #region Gauss
            //Different value for Gauss because gauss fires beyond fixed update.
            On.EntityStates.EngiTurret.EngiTurretWeapon.FireGauss.FixedUpdate += (orig, self) =>
            {
                orig(self);
                // This value is set after orig on a static field, so it applies to the next gauss
                // shot from any turret.
                EntityStates.EngiTurret.EngiTurretWeapon.FireGauss.damageCoefficient = 0.56666666f; //Fix the damage to be higher
                // Every body that runs FireGauss or FireBeam needs a TurretHarpoon, or the
                // HarpoonFire call dereferences null. Calling it every tick is acceptable because
                // HarpoonFire only fires once its timer passes 1/(0.1 × attack speed), for example
                // 10 seconds at attack speed 1.
                TurretHarpoon harpoon = self.GetComponent<TurretHarpoon>();
                bool rollCrit = self.RollCrit();
                harpoon.HarpoonFire(rollCrit, self.damageStat);
            };
            #endregion
            #region Beam
            On.EntityStates.EngiTurret.EngiTurretWeapon.FireBeam.FixedUpdate += (orig, self) =>
            {
                orig(self);
                // Unlike gauss, this sets the coefficient on the state instance, so it affects
                // only this beam, from the next tick onward.
                self.damageCoefficient = 1.6f;//Fix the damage to be higher
                
                TurretHarpoon harpoon = self.GetComponent<TurretHarpoon>();
                bool rollCrit = self.RollCrit();
                harpoon.HarpoonFire(rollCrit, self.damageStat);
            };
            #endregion
        }
        private void EditICBMAngle()
        {
            IL.RoR2.MissileUtils.FireMissile_Vector3_CharacterBody_ProcChainMask_GameObject_float_bool_GameObject_DamageColorIndex_Vector3_float_bool += (il) =>
            {
                // GotoNext stops at the first match in the patched method and throws if the
                // sequence is absent, so a changed method body fails at load.
                ILCursor c = new ILCursor(il);
                c.GotoNext(
                                x => x.MatchLdloca(9), //this is the low distance angle
                                x => x.MatchLdcR4(45f),
                                x => x.MatchLdloc(8),
                                x => x.MatchCallOrCallvirt(out _),//get_forward
                                x => x.MatchLdarg(out _),//force
                                x => x.MatchCallOrCallvirt(out _),//op_Multiplier
                                x => x.MatchCallOrCallvirt(out _),
                                x => x.MatchStfld(out _),//velocity
                                x => x.MatchCallOrCallvirt(out _)//Rotate
                                );
                // The match leaves the cursor before the ldloca. One step forward makes Next the
                // 45f load, and its operand becomes 15f, so the rotation that follows it uses 15
                // degrees.
                c.Index++;
                c.Next.Operand = 15f;


                // The search resumes from the current cursor, so it finds the later sequence that
                // loads -45f, which is then replaced by -15f.
                c.GotoNext(
                                x => x.MatchLdloca(10),
                                x => x.MatchLdcR4(-45f),
                                x => x.MatchLdloc(8),
                                x => x.MatchCallOrCallvirt(out _),//get_forward
                                x => x.MatchLdarg(out _),//force
                                x => x.MatchCallOrCallvirt(out _),//op_Multiplier
                                x => x.MatchCallOrCallvirt(out _),
                                x => x.MatchStfld(out _),//velocity
                                x => x.MatchCallOrCallvirt(out _)//Rotate
                                );
                c.Index++;
                c.Next.Operand = -15f;

            };
        }
    }
}
