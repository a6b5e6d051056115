/*
 * Tests the plugin against the stub engine in one shared scene. The plugin component is added
 * once. Each test copies its prefabs with Spawn, places HurtBox targets, starts a state on the
 * body's Weapon state machine and advances fixed steps. Results are read from the shared fired
 * list and from the targets' health. Nothing is removed from the scene between tests, so each test
 * works at its own z coordinate.
 */
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using EntityStates.Engi.EngiMissilePainter;
using EntityStates.EngiTurret.EngiTurretWeapon;
using IxneVio;
using IxneVio.MyEntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

// One class, so the tests run one at a time in the one scene.
public class PluginTests
{
    // Loaded once, as the mod loader does: its hooks are static and its IL edit applies once.
    static readonly EngiTweaks plugin = new GameObject("BepInEx_Manager").AddComponent<EngiTweaks>();
    /// <summary>
    /// The one projectile record shared by every test; only Weapon and the ICBM test clear it, so a
    /// count covers everything since the last clear.
    /// </summary>
    static readonly List<FireProjectileInfo> fired = ProjectileManager.instance.fired;

    static GameObject Prefab(string name) => Addressables.LoadAssetAsync<GameObject>($"RoR2/Base/Engi/{name}.prefab").WaitForCompletion();

    /// <summary>
    /// Sets team Player, damage 10 and the given attack speed on the copy, and the expected damages
    /// below are multiples of that 10. Tests pass z values at least 1000 apart because bodies and
    /// targets from earlier tests stay in the scene.
    /// </summary>
    static GameObject Spawn(GameObject prefab, float z, float attackSpeed = 1f)
    {
        GameObject spawned = UnityEngine.Object.Instantiate(prefab);
        spawned.transform.position = new Vector3(0, 0, z);
        spawned.GetComponent<TeamComponent>().teamIndex = TeamIndex.Player;
        spawned.GetComponent<CharacterBody>().damage = 10f;
        spawned.GetComponent<CharacterBody>().attackSpeed = attackSpeed;
        return spawned;
    }

    /// <summary>
    /// A bare target with only a TeamComponent and a HurtBox, on the Monster team unless told
    /// otherwise; the gun test reads its health as starting at 100.
    /// </summary>
    static HurtBox Target(float x, float z, TeamIndex team = TeamIndex.Monster)
    {
        var target = new GameObject("Target");
        target.transform.position = new Vector3(x, 0, z);
        target.AddComponent<TeamComponent>().teamIndex = team;
        return target.AddComponent<HurtBox>();
    }

    /// <summary>
    /// Clears fired first, so the projectiles counted afterwards are those of this state only.
    /// </summary>
    static EntityStateMachine Weapon(GameObject body, EntityState state)
    {
        fired.Clear();
        EntityStateMachine machine = EntityStateMachine.FindByCustomName(body, "Weapon");
        machine.SetState(state);
        return machine;
    }

    static void Step(float seconds)
    {
        // Runs seconds / 0.02 fixed steps, rounded: 0.48 s gives 24, 10 s gives 500, 10.1 s gives
        // 505 and 5.1 s gives 255.
        for (int i = 0; i < System.Math.Round(seconds / Time.deltaTime); i++) Time.FixedStep();
    }

    /// <summary>
    /// The projectile's travel direction, Vector3.forward turned by its rotation.
    /// </summary>
    static Vector3 Direction(FireProjectileInfo projectile) => projectile.rotation * Vector3.forward;

    /// <summary>
    /// Fires from z -1000 and ends the state with Idle before counting, so only shots within the
    /// stepped time count.
    /// </summary>
    static int HarpoonsFired(string prefab, EntityState weapon, float attackSpeed, float seconds)
    {
        EntityStateMachine machine = Weapon(Spawn(Prefab(prefab), -1000, attackSpeed), weapon);
        Step(seconds);
        machine.SetState(new Idle());
        return fired.Count;
    }

    [Fact]
    public void Load_AddsVanquisherSkillsTurretHarpoonsAndHarpoonClone()
    {
        // The second special variant must be the Vanquisher skill, with the plugin's seventh icon.
        var special = plugin.engiBodyPrefab.GetComponent<SkillLocator>().special.skillFamily.variants[1].skillDef;
        Assert.Equal("TR-40 Vanquisher Auto-Turret", Language.GetString(special.skillNameToken));
        Assert.Same(plugin.skillIcon[6], special.icon);
        Assert.Contains(plugin.vanquisherMasterPrefab, ContentAddition.masters);
        Assert.Same(plugin.vanquisherPrefab, plugin.vanquisherMasterPrefab.GetComponent<CharacterMaster>().bodyPrefab);
        GenericSkill primary = plugin.vanquisherPrefab.GetComponent<SkillLocator>().primary;
        Assert.Same(plugin.vanquisherPrefab.GetComponent<GenericSkill>(), primary);
        Assert.Equal(typeof(VanquisherGun), Assert.Single(primary.skillFamily.variants).skillDef.activationState.stateType);
        Assert.NotNull(Prefab("EngiTurretBody").GetComponent<TurretHarpoon>());
        Assert.NotNull(Prefab("EngiWalkerTurretBody").GetComponent<TurretHarpoon>());
        Assert.Equal(0.2f, plugin.mainHarpoon.GetComponent<ProjectileController>().procCoefficient);
        Assert.NotNull(Log._logSource);
    }

    [Fact]
    public void VanquisherSpecial_PlacesTurretsWithItemsAndTeamWhileStockLasts()
    {
        GameObject engi = Spawn(plugin.engiBodyPrefab, 1000);
        engi.AddComponent<Inventory>().GiveItem("Hoof");
        GenericSkill special = engi.GetComponent<SkillLocator>().special;
        special.SetBaseSkill(plugin.vanquisherSpecialSkill);
        var before = UnityEngine.Object.FindObjectsOfType<CharacterBody>();
        // Stock starts at 2 and drops by one per use: two executions succeed, and the third, at
        // stock 0, returns false. A fixed step follows each.
        for (int stock = 2; stock >= 0; stock--)
        {
            Assert.Equal(stock, special.stock);
            Assert.Equal(stock > 0, special.ExecuteIfReady());
            Time.FixedStep();
        }
        // Only bodies that were not in the scene before the skill ran.
        var placed = UnityEngine.Object.FindObjectsOfType<CharacterBody>().Except(before);
        Assert.Equal(2, placed.Count());
        Assert.All(placed, body =>
        {
            Assert.Equal("Vanquisher(Clone)", body.gameObject.name);
            Assert.Equal(TeamIndex.Player, TeamComponent.GetObjectTeam(body.gameObject));
            Assert.Equal(1, body.inventory.GetItemCount("Hoof"));
        });
    }

    [Fact]
    public void VanquisherGun_ShootsNearestEnemyInRangeUntilScaledDurationEnds()
    {
        GameObject turret = Spawn(plugin.vanquisherPrefab, 2000, 2f);
        HurtBox ally = Target(5, 2000, TeamIndex.Player), near = Target(10, 2000), far = Target(30, 2000), outside = Target(0, 2051);
        EntityStateMachine machine = Weapon(turret, new Idle());
        Assert.True(turret.GetComponent<SkillLocator>().primary.ExecuteIfReady());
        // 24 steps (0.48 s) at attack speed 2 leave the gun running; 5 more (0.58 s in all) must
        // end it.
        Step(0.48f);
        Assert.IsType<VanquisherGun>(machine.state);
        Step(0.1f);
        Assert.IsType<Idle>(machine.state);
        // shotCount 6 shots, each damageCoefficient 0.2 x damage 10.
        Assert.Equal(88f, near.health, 3);
        // 100 each for the three targets that are never hit: the ally by its team, far because
        // near stays the nearest, and outside at 51 from the turret.
        Assert.Equal(300f, ally.health + far.health + outside.health);
    }

    [Fact]
    public void VanquisherGun_WithoutEnemyInRangePicksNoneAndStillCountsTheShot()
    {
        var gun = new VanquisherGun();
        Weapon(Spawn(plugin.vanquisherPrefab, 3000), gun);
        // No enemy is near z 3000, since other tests work at other z values.
        Assert.Null(gun.PickNextTarget(new Vector3(0, 0, 3000)));
        gun.Shoot();
        Assert.Equal(1, gun.currentShotCount);
    }

    [Fact]
    public void TurretHarpoons_FireOnFirstTickThenEveryTenSecondsOverAttackSpeed()
    {
        // 500 steps give one harpoon, so it fires on the first tick and not again within 10 s; 505
        // steps give a second.
        Assert.Equal(1, HarpoonsFired("EngiTurretBody", new FireGauss(), 1f, 10f));
        FireProjectileInfo harpoon = fired[0];
        Assert.Same(Fire.projectilePrefab, harpoon.projectilePrefab);
        // 40 is four times the body's damage of 10.
        Assert.Equal(40f, harpoon.damage);
        Assert.Equal(0f, Vector3.Angle(Vector3.up, Direction(harpoon)), 1);
        Assert.Equal(0.5666667f, FireGauss.damageCoefficient, 5);
        Assert.Equal(2, HarpoonsFired("EngiTurretBody", new FireGauss(), 1f, 10.1f));
        var beam = new FireBeam();
        Assert.Equal(1, HarpoonsFired("EngiWalkerTurretBody", beam, 1f, 10f));
        Assert.Equal(1.6f, beam.damageCoefficient);
        // HarpoonFire's rate rule: doubling attack speed halves the wait.
        Assert.Equal(2, HarpoonsFired("EngiTurretBody", new FireGauss(), 2f, 5.1f));
    }

    [Fact]
    public void PainterShot_FiresHarpoonAndTwoEditedClonesTurnedAboutTheAim()
    {
        GameObject engi = Spawn(plugin.engiBodyPrefab, 4000);
        var aim = new Vector3(1, 0, 0);
        engi.GetComponent<InputBankTest>().aimDirection = aim;
        var fire = new Fire();
        fire.targetsList.Add(Target(0, 4100));
        Weapon(engi, fire);
        Time.FixedStep();
        // The painter's own projectile comes first, then the two plugin harpoon clones.
        Assert.Equal(new[] { Fire.projectilePrefab, plugin.mainHarpoon, plugin.mainHarpoon }, fired.Select(f => f.projectilePrefab));
        // 16 is 1.6 times the damage of 10.
        Assert.All(fired, harpoon => Assert.Equal(16f, harpoon.damage, 3));
        // With the aim along x, the clones point up, turned -45 and +45 degrees about the aim.
        Assert.Equal(0f, Vector3.Angle(Quaternion.AngleAxis(-45f, aim) * Vector3.up, Direction(fired[1])), 1);
        Assert.Equal(0f, Vector3.Angle(Quaternion.AngleAxis(45f, aim) * Vector3.up, Direction(fired[2])), 1);
    }

    [Fact]
    public void IcbmMissiles_FanAtFifteenDegrees()
    {
        var attacker = new GameObject("Attacker");
        attacker.AddComponent<Inventory>().GiveItem(MissileUtils.ICBM);
        fired.Clear();
        MissileUtils.FireMissile(Vector3.zero, attacker.AddComponent<CharacterBody>(), new ProcChainMask(), null, 10f, false, Fire.projectilePrefab, DamageColorIndex.Default, Vector3.forward, 0f, false);
        // Three missiles: one straight ahead and two at 15 degrees. The next check puts those two
        // 30 degrees apart, so they lie on opposite sides.
        Assert.Equal(new[] { 0f, 15f, 15f }, fired.Select(f => System.MathF.Round(Vector3.Angle(Vector3.forward, Direction(f)), 1)));
        Assert.Equal(30f, Vector3.Angle(Direction(fired[1]), Direction(fired[2])), 1);
    }
}
