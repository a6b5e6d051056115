// Stand-in for the game's entity states (EntityStates): the state base classes, the Engineer's
// turret weapons and its missile painter. The members the plug-in calls are public here.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill }

    public struct SerializableEntityStateType
    {
        public Type stateType;
        public SerializableEntityStateType(Type stateType) => this.stateType = stateType;
        internal EntityState Create() => (EntityState)Activator.CreateInstance(stateType);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;
        public GameObject gameObject => outer.gameObject;
        /// <summary>
        /// This is always true here. In the game it depends on whether this client has authority
        /// over the object.
        /// </summary>
        public bool isAuthority => true;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();

        public T GetComponent<T>() => outer.GetComponent<T>();
        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.deltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        /// <summary>
        /// This does nothing here, while the game plays the named animation state.
        /// </summary>
        public void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration) { }
    }

    public class BaseState : EntityState
    {
        public float damageStat, attackSpeedStat, critStat;

        public override void OnEnter()
        {
            damageStat = characterBody.damage;
            attackSpeedStat = characterBody.attackSpeed;
            critStat = characterBody.crit;
        }

        public bool RollCrit() => Random.Shared.NextDouble() * 100 < critStat;
    }

    public class Idle : EntityState { }
}

namespace EntityStates.EngiTurret.EngiTurretWeapon
{
    public class FireGauss : BaseState
    {
        public static float damageCoefficient = 0.7f;
        public override void FixedUpdate() => On.EntityStates.EngiTurret.EngiTurretWeapon.FireGauss.run(this);
        internal void OrigFixedUpdate() => base.FixedUpdate();
    }

    public class FireBeam : BaseState
    {
        public float damageCoefficient = 2f;
        public override void FixedUpdate() => On.EntityStates.EngiTurret.EngiTurretWeapon.FireBeam.run(this);
        internal void OrigFixedUpdate() => base.FixedUpdate();
    }
}

namespace EntityStates.Engi.EngiMissilePainter
{
    // Fires a harpoon at each painted target, then returns to the main state.
    public class Fire : BaseState
    {
        public static float damageCoefficient = 1f;
        public static GameObject projectilePrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Engi/EngiHarpoon.prefab").WaitForCompletion();
        public List<HurtBox> targetsList = new List<HurtBox>();

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Every target is fired at within a single tick here, while the game spaces the
            // missiles out over the state's duration.
            foreach (var target in targetsList) FireMissile(target, inputBank.aimOrigin);
            outer.SetNextStateToMain();
        }

        public void FireMissile(HurtBox target, Vector3 position) => On.EntityStates.Engi.EngiMissilePainter.Fire.run(this, target, position);

        internal void OrigFireMissile(HurtBox target, Vector3 position) =>
            MissileUtils.FireMissile(position, characterBody, new ProcChainMask(), target.gameObject, damageStat * damageCoefficient, RollCrit(), projectilePrefab, DamageColorIndex.Default, Vector3.up, 0f, false);
    }
}
