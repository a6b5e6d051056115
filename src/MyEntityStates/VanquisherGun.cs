/*
 * Runs a timed firing state: entry scales the state's length by attack speed, splits it into ten
 * shot intervals and plays the firing gesture. FixedUpdate calls Shoot once an interval has passed
 * and shots remain, then returns to the main state when the scaled duration ends. PickNextTarget
 * returns the nearest enemy hurt box within bounceRange of a point, reusing one search object.
 */
using EntityStates;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Orbs;
using System.Linq;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine;

namespace IxneVio.MyEntityStates
{

    [RequireComponent(typeof(InputBankTest))]
    [RequireComponent(typeof(TeamComponent))]
    public partial class VanquisherGun : BaseState
    {
        public float baseDuration = 1f;
        public GameObject orbEffectObject = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/DroneWeapons/ChainGunOrbEffect.prefab").WaitForCompletion();
        public float damageCoefficient = 0.2f;
        public float orbSpeed = 500f;
        public int shotCount = 6;
        public int currentShotCount = 0;
        public float procCoefficient = 1f;
        public int additionalBounces = 2;
        public float bounceRange = 50;
        public float damageCoefficientPerBounce = 0.5f;
        public int targetsToFindPerBounce = 1;
        public bool canBounceOnSameTarget = true;
        public string muzzleName = "Muzzle";
        public GameObject muzzleFlashPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Engi/MuzzleflashEngiTurret.prefab").WaitForCompletion();
        public string fireSoundString = "Play_engi_R_turret_shot";


        private BullseyeSearch search;

        private HurtBox targetHurtBox;
        private float duration;
        private float shotDuration;
        public float timer = 0f;
        public float shotTimer = 0f;
        public bool missileAlt = false;

        public override void OnEnter()
        {
            timer = 0;
            base.OnEnter();
            missileAlt = false;
            targetHurtBox = null;
            // Faster attack speed shortens everything: with baseDuration 1 and attackSpeedStat 2,
            // duration is 0.5 s and each shot interval 0.05 s.
            duration = baseDuration / attackSpeedStat;
            shotDuration = duration / 10;
            // The gesture is sized to one shot interval rather than the whole state.
            base.PlayAnimation("Gesture", "FireGauss", "FireGauss.playbackRate", shotDuration);
        }
        public override void OnExit()
        {
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Both checks must hold; once currentShotCount reaches shotCount, Shoot is no longer
            // called from here.
            if (shotTimer >= shotDuration && shotCount > currentShotCount)
            {
                this.Shoot();
            }
            // Inside FixedUpdate, Time.deltaTime gives the fixed step, so both timers keep pace
            // with fixedAge.
            timer += Time.deltaTime;
            shotTimer += Time.deltaTime;
            // Only the authoritative instance requests the return to the main state.
            if (base.fixedAge >= duration && base.isAuthority)
            {
                this.outer.SetNextStateToMain();
                return;
            }
        }


        public void Shoot()
        {
            targetHurtBox = PickNextTarget(base.characterBody.corePosition);
            if (targetHurtBox)
            {
                OrbManager.instance.AddOrb(new ChainGunOrb(orbEffectObject)
                {
                    origin = base.characterBody.corePosition,
                    target = targetHurtBox,
                    attacker = base.gameObject,
                    teamIndex = TeamComponent.GetObjectTeam(base.gameObject),
                    damageValue = damageCoefficient * damageStat,
                    isCrit = base.RollCrit(),
                    procCoefficient = procCoefficient,
                    speed = orbSpeed,
                    bouncesRemaining = additionalBounces,
                    bounceRange = bounceRange,
                    damageCoefficientPerBounce = damageCoefficientPerBounce,
                    targetsToFindPerBounce = targetsToFindPerBounce,
                    canBounceOnSameTarget = canBounceOnSameTarget
                });
            }
            EffectManager.SimpleMuzzleFlash(muzzleFlashPrefab, base.gameObject, muzzleName, false);
            Util.PlaySound(fireSoundString, base.gameObject);
            currentShotCount++;
            shotTimer = 0f;
        }

        public HurtBox PickNextTarget(Vector3 position)
        {
            // Built once, then reused on later calls.
            if (search == null)
            {
                search = new BullseyeSearch();
            }

            search.searchOrigin = position;
            search.searchDirection = UnityEngine.Vector3.zero;
            search.teamMaskFilter = TeamMask.allButNeutral;
            // Dropping the attacker's own team leaves every other non-neutral team as a candidate.
            search.teamMaskFilter.RemoveTeam(TeamComponent.GetObjectTeam(base.characterBody.gameObject));
            search.filterByLoS = false;
            search.sortMode = BullseyeSearch.SortMode.Distance;
            search.maxDistanceFilter = bounceRange;
            search.RefreshCandidates();
            // Results are sorted by distance, so this is the nearest one, or null when nothing is
            // in range.
            return search.GetResults().FirstOrDefault();
        }


        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }

    }
}
