// Stand-in for the game's own code (RoR2): bodies, masters, skills, teams, targeting, orbs and
// projectiles, as plain objects that do the bookkeeping and no physics, network or rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2
{
    public class CharacterBody : MonoBehaviour
    {
        /// <summary>
        /// These are fixed values here, while the game recomputes them from level, items and buffs.
        /// </summary>
        public float damage = 12f, attackSpeed = 1f, crit = 1f;
        public Vector3 aimOrigin => transform.position;
        public Vector3 corePosition => transform.position;
        public Inventory inventory => GetComponent<Inventory>();
    }

    public class CharacterMaster : MonoBehaviour { public GameObject bodyPrefab; }

    public class MinionOwnership : MonoBehaviour { }

    public class Inventory : MonoBehaviour
    {
        private readonly List<string> items = new List<string>();
        public void GiveItem(string item) => items.Add(item);
        public int GetItemCount(string item) => items.Count(i => i == item);
        public void CopyItemsFrom(Inventory other) => items.AddRange(other.items);
    }

    // Places a master and its body in the scene, on the summoner's team, with a copy of the items.
    public class MasterSummon
    {
        public GameObject masterPrefab, summonerBodyObject;
        public Vector3 position;
        public Inventory inventoryToCopy;

        /// <summary>
        /// This only instantiates the prefabs. In the game, Perform runs on the server, spawns the
        /// master over the network and lets the master spawn its body.
        /// </summary>
        public CharacterMaster Perform()
        {
            var master = Object.Instantiate(masterPrefab).GetComponent<CharacterMaster>();
            var body = Object.Instantiate(master.bodyPrefab);
            body.transform.position = position;
            body.GetComponent<TeamComponent>().teamIndex = TeamComponent.GetObjectTeam(summonerBodyObject);
            if (inventoryToCopy) body.AddComponent<Inventory>().CopyItemsFrom(inventoryToCopy);
            return master;
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 aimDirection;
        public Vector3 aimOrigin => transform.position;
    }

    public enum TeamIndex { Neutral, Player, Monster }

    public struct TeamMask
    {
        private int mask;
        public static TeamMask allButNeutral => new TeamMask { mask = ~(1 << (int)TeamIndex.Neutral) };
        public void RemoveTeam(TeamIndex team) => mask &= ~(1 << (int)team);
        public bool HasTeam(TeamIndex team) => (mask & 1 << (int)team) != 0;
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex;
        public static TeamIndex GetObjectTeam(GameObject gameObject) => gameObject.GetComponent<TeamComponent>()?.teamIndex ?? TeamIndex.Neutral;
    }

    public class HurtBox : MonoBehaviour { public float health = 100f; }

    public class BullseyeSearch
    {
        public enum SortMode { None, Distance }
        public Vector3 searchOrigin, searchDirection;
        public TeamMask teamMaskFilter;
        public bool filterByLoS;
        public SortMode sortMode;
        public float maxDistanceFilter = float.PositiveInfinity;
        private List<HurtBox> candidates;

        public void RefreshCandidates()
        {
            var mask = teamMaskFilter;
            // searchDirection and filterByLoS are ignored here, while the game can also filter
            // candidates by angle and by line of sight.
            var found = Object.FindObjectsOfType<HurtBox>().Where(h => mask.HasTeam(TeamComponent.GetObjectTeam(h.gameObject)) && Distance(h) <= maxDistanceFilter);
            candidates = (sortMode == SortMode.Distance ? found.OrderBy(Distance) : found).ToList();
        }

        private float Distance(HurtBox hurtBox) => Vector3.Distance(hurtBox.transform.position, searchOrigin);

        public IEnumerable<HurtBox> GetResults() => candidates;
    }

    public class SkillLocator : MonoBehaviour { public GenericSkill primary, special; }

    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        private SkillFamily _skillFamily;
        public SkillFamily skillFamily => _skillFamily;
        public SkillDef skillDef { get; private set; }
        public int stock;

        public void Awake() => SetBaseSkill(skillFamily.variants[0].skillDef);

        // The loadout's choice among the family's variants.
        public void SetBaseSkill(SkillDef skill)
        {
            skillDef = skill;
            if (skill.fullRestockOnAssign) stock = skill.baseMaxStock;
        }

        public bool ExecuteIfReady()
        {
            // Stock never recharges here, since nothing counts down baseRechargeInterval. The game
            // refills the stock over time.
            if (stock < skillDef.requiredStock) return false;
            EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName).SetNextState(skillDef.activationState.Create());
            DeductStock(skillDef.stockToConsume);
            return true;
        }

        public void DeductStock(int count) => stock = Math.Max(0, stock - count);
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType mainStateType = new SerializableEntityStateType(typeof(Idle));
        public EntityState state;
        private EntityState nextState;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName) =>
            gameObject.components.OfType<EntityStateMachine>().FirstOrDefault(m => m.customName == customName);

        public void Awake() => SetState(mainStateType.Create());
        public void SetNextState(EntityState newState) => nextState = newState;
        public void SetNextStateToMain() => nextState = mainStateType.Create();

        public void SetState(EntityState newState)
        {
            nextState = null;
            state?.OnExit();
            state = newState;
            state.outer = this;
            state.OnEnter();
        }

        public void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state.FixedUpdate();
        }
    }

    public struct ProcChainMask { }

    public enum DamageColorIndex { Default }

    public static class MissileUtils
    {
        public const string ICBM = "MoreMissile";
        internal static On.RoR2.MissileUtils.orig_FireMissile edited;

        public static void FireMissile(Vector3 position, CharacterBody attackerBody, ProcChainMask procChainMask, GameObject victim, float missileDamage, bool isCrit, GameObject projectilePrefab, DamageColorIndex damageColorIndex, Vector3 initialDirection, float force, bool addMissileProc) =>
            On.RoR2.MissileUtils.run(position, attackerBody, procChainMask, victim, missileDamage, isCrit, projectilePrefab, damageColorIndex, initialDirection, force, addMissileProc);

        // One missile, and with ICBM two more turned 45 degrees each way: locals 8 to 10 are the ones the IL edit looks for.
        internal static void FireMissileBody(Vector3 position, CharacterBody attackerBody, ProcChainMask procChainMask, GameObject victim, float missileDamage, bool isCrit, GameObject projectilePrefab, DamageColorIndex damageColorIndex, Vector3 initialDirection, float force, bool addMissileProc)
        {
            Inventory inventory = attackerBody.inventory;
            int icbmCount = inventory ? inventory.GetItemCount(ICBM) : 0;
            GameObject owner = attackerBody.gameObject;
            Quaternion rotation = Util.QuaternionSafeLookRotation(initialDirection);
            // procChainMask, damageColorIndex, force and addMissileProc never reach the projectile
            // here, while the game's FireProjectileInfo also carries the proc mask, damage colour
            // and force.
            FireProjectileInfo info = new FireProjectileInfo
            {
                projectilePrefab = projectilePrefab,
                position = position,
                rotation = rotation,
                owner = owner,
                target = victim,
                damage = missileDamage,
                crit = isCrit,
            };
            ProjectileManager.instance.FireProjectile(info);
            bool fanned = icbmCount > 0;
            if (fanned)
            {
                Vector3 axis = Vector3.up;
                FireProjectileInfo left = info;
                left.rotation = Util.QuaternionSafeLookRotation(Quaternion.AngleAxis(45f, axis) * initialDirection);
                ProjectileManager.instance.FireProjectile(left);
                FireProjectileInfo right = info;
                right.rotation = Util.QuaternionSafeLookRotation(Quaternion.AngleAxis(-45f, axis) * initialDirection);
                ProjectileManager.instance.FireProjectile(right);
            }
        }
    }

    public static class Util
    {
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) =>
            Vector3.Distance(forward, Vector3.zero) == 0 ? Quaternion.identity : Quaternion.LookRotation(forward);

        /// <summary>
        /// This is silent here, while the game plays the named sound on the object.
        /// </summary>
        public static void PlaySound(string soundString, GameObject gameObject) { }
    }

    public static class EffectManager
    {
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit) { }
    }

    public static class Language
    {
        internal static readonly Dictionary<string, string> strings = new Dictionary<string, string> { ["ENGI_SPECIAL_NAME"] = "TR12 Gauss Auto-Turret" };
        public static string GetString(string token) => strings.TryGetValue(token, out var text) ? text : token;
    }

    public class UnlockableDef : ScriptableObject { }

    public static class ViewablesCatalog
    {
        public class Node { public Node(string name, bool isFolder, Node parent) { } }
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public int baseMaxStock = 1;
        public float baseRechargeInterval;
        public bool beginSkillCooldownOnSkillEnd, canceledFromSprinting, cancelSprintingOnActivation, fullRestockOnAssign, isCombatSkill, mustKeyPress;
        public InterruptPriority interruptPriority;
        public int rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public Sprite icon;
        public string skillDescriptionToken, skillName, skillNameToken;
    }

    public class SkillFamily : ScriptableObject
    {
        public Variant[] variants;

        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
            public ViewablesCatalog.Node viewableNode;
        }
    }
}

namespace RoR2.Orbs
{
    public class Orb
    {
        public Vector3 origin;
        public HurtBox target;
        public virtual void OnArrival() { }
    }

    // Deals its damage to the target on arrival; the bounce fields are kept, not followed.
    public class ChainGunOrb : Orb
    {
        public GameObject orbEffectPrefab, attacker;
        public TeamIndex teamIndex;
        public float damageValue, procCoefficient, speed, bounceRange, damageCoefficientPerBounce;
        public bool isCrit, canBounceOnSameTarget;
        public int bouncesRemaining, targetsToFindPerBounce;

        public ChainGunOrb(GameObject orbEffectPrefab) => this.orbEffectPrefab = orbEffectPrefab;

        /// <summary>
        /// This lowers a plain health field here, while the game applies the damage through the
        /// target's health component.
        /// </summary>
        public override void OnArrival() => target.health -= damageValue;
    }

    public class OrbManager
    {
        public static OrbManager instance { get; } = new OrbManager();
        /// <summary>
        /// The orb arrives at once here. The game moves it toward its target over time and calls
        /// OnArrival on arrival.
        /// </summary>
        public void AddOrb(Orb orb) => orb.OnArrival();
    }
}

namespace RoR2.Projectile
{
    public class ProjectileController : MonoBehaviour { public float procCoefficient = 1f; }

    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner, target;
        public Vector3 position;
        public Quaternion rotation;
        public float damage;
        public bool crit;
    }

    public class ProjectileManager
    {
        public static ProjectileManager instance { get; } = new ProjectileManager();
        public readonly List<FireProjectileInfo> fired = new List<FireProjectileInfo>();
        /// <summary>
        /// This only records the launch here, for the caller to inspect, while the game spawns the
        /// projectile.
        /// </summary>
        public void FireProjectile(FireProjectileInfo fireProjectileInfo) => fired.Add(fireProjectileInfo);
    }
}
