/*
 * Runs the mod end to end through a Host, which takes text commands (placing enemies, stepping
 * time with skills or moves held) and returns a text line per command. Each test checks those
 * lines and then reads health, mana, drive and positions from the components the Host spawned.
 * xUnit builds a new class instance for each test, so the field initializer gives every test a
 * fresh Host. Parallel runs are switched off for the assembly because the stub engine keeps its
 * scene, pending destroys and fixed time in static fields that every Host shares.
 */
using System.Linq;
using System.Reflection;
using EntityStates;
using EntityStates.SoraStates;
using Example;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using SoraKH2;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each thing the mod does, run as the example runs it: the plug-in loaded, its survivor spawned.</summary>
public class SoraTests
{
    readonly Host host = new Host();

    ManaHandler Mana => host.Get<ManaHandler>();
    SkillLocator Skills => host.Get<SkillLocator>();
    EntityState Weapon => host.Body.GetComponents<EntityStateMachine>()[1].state;
    /// <summary>
    /// Reads the first enemy placed; the expected values such as 1000f - 12f * 35f assume it starts
    /// at 1000 health.
    /// </summary>
    float EnemyHealth => host.Enemies[0].GetComponent<HealthComponent>().health;

    /// <summary>
    /// Joins the output of each command with newlines, in order, so a single Contains check can
    /// match text from any of the commands.
    /// </summary>
    string Run(params string[] lines) => string.Join("\n", lines.Select(host.Run));

    /// <summary>
    /// Single throws when no match or more than one match is found, so each use also asserts that
    /// exactly one such clone exists; the stub's FindObjectsOfType lists only active objects
    /// reachable from a root.
    /// </summary>
    GameObject Spawned(string name) => Object.FindObjectsOfType<GameObject>().Single(g => g.name == name);

    /// <summary>Drives the menu's form change, as a player does.</summary>
    void ChangeForm(string button)
    {
        // Five drive is above the 3.0 that FormChangeNeedsThreeDrive shows is enough (2.9 is not).
        // Skill4 opens the drive menu, the button picks the form, and the 1.5 s run lets the
        // change finish.
        Mana.GainDrive(5f, 0f);
        Run("run 0.1 skill4", "run 0.1 " + button, "run 1.5");
    }

    [Fact]
    public void PluginLoadsItsAssetsAndRegistersTheSurvivorAndItsSkills()
    {
        // Every public field of Assets must hold a value once the plug-in has loaded.
        foreach (FieldInfo field in typeof(Assets).GetFields()) Assert.NotNull(field.GetValue(null));
        AssetBundle bundle = Assets.MainAssetBundle;
        Assets.PopulateAssets();
        // A second PopulateAssets must keep the bundle already loaded rather than load a new one.
        Assert.Same(bundle, Assets.MainAssetBundle);
        // "@" paths go through R2API's providers in the stub Resources. The name must resolve to
        // the same sprite object, and asking for the wrong type (Material) must give null.
        Assert.Same(Assets.iconFire, Resources.Load<Sprite>("@SoraKH2:Mfire"));
        Assert.Null(Resources.Load<Material>("@SoraKH2:Mfire"));
        Assert.Null(Resources.Load<Sprite>("@SoraKH2:NoSuchAsset"));

        SkillLocator locator = SurvivorAPI.SurvivorDefinitions.Single().bodyPrefab.GetComponent<SkillLocator>();
        Assert.Equal(new[] { typeof(AttackCommand), typeof(M2Select), typeof(MagicMenu), typeof(DriveMenu) },
            new[] { locator.primary, locator.secondary, locator.utility, locator.special }.Select(s => s.skillDef.activationState.stateType));
        SkillDef[] spells = new[] { "Fire", "Blizzard", "Thunder", "Magnet" }.Select(n => locator.FindSkill(n).skillDef).ToArray();
        Assert.Equal(new[] { typeof(Fire), typeof(Blizzard), typeof(Thunder), typeof(Magnet) }, spells.Select(s => s.activationState.stateType));
        // xUnit's Subset takes the superset first: all four spells and the three form-change defs
        // must be in the catalog.
        Assert.Subset(SkillCatalog.allSkillDefs.ToHashSet(), spells.Concat(new[] { global::SoraKH2.SoraKH2.valourFormChange, global::SoraKH2.SoraKH2.wisdomFormChange, global::SoraKH2.SoraKH2.masterFormChange }).ToHashSet());
    }

    [Fact]
    public void ExampleAnswersAnUnreadableLineWithAnErrorAndReadsOn()
    {
        host.Run("enemy 0 0 2");
        string attack = host.Run("run 0.5 skill1");
        Assert.Contains("Weapon=AttackCommand anim=[FullBody, Override:Ground1]", attack);
        Assert.True(EnemyHealth < 1000f && Mana.driveAmount > 0f);
        // Malformed commands each give a line starting "error:", and the later run 1.0 shows the
        // host still steps afterwards and the weapon returns to Idle.
        Assert.StartsWith("error:", host.Run("jump now"));
        Assert.StartsWith("error:", host.Run("run 0.1 fly"));
        Assert.StartsWith("error:", host.Run("enemy 0 x 2"));
        Assert.Contains("Weapon=Idle", host.Run("run 1.0"));
    }

    [Fact]
    public void ComboStepSurvivesSerialization()
    {
        var writer = new NetworkWriter();
        // Both states write into one writer, and the reads use one reader in the same order, so
        // each OnDeserialize must take exactly the bytes its OnSerialize wrote.
        new AttackCommand { comboState = AttackCommand.ComboState.Combo3 }.OnSerialize(writer);
        new Fire { comboState = Fire.ComboState.Combo2 }.OnSerialize(writer);
        var reader = new NetworkReader(writer.ToArray());
        var attack = new AttackCommand();
        var fire = new Fire();
        attack.OnDeserialize(reader);
        fire.OnDeserialize(reader);
        Assert.Equal(AttackCommand.ComboState.Combo3, attack.comboState);
        Assert.Equal(Fire.ComboState.Combo2, fire.comboState);
    }

    [Fact]
    public void GroundComboStepsTowardTheTargetAndPaysDriveAndMana()
    {
        host.Run("enemy 3 0 4");
        // Spending 50 first lets the test see mana rise above 50 from the hits. The enemy at
        // (3,0,4) is 5 units away and the body must end within 2 of it.
        Mana.SpendMana(50f);
        string line = host.Run("run 4.0 skill1");
        Assert.Contains("anim=[FullBody, Override:Ground1 | FullBody, Override:Ground2 | FullBody, Override:GuardBreak | FullBody, Override:Explosion]", line);
        Assert.True((host.Body.transform.position - new Vector3(3f, 0f, 4f)).magnitude < 2f);
        Assert.True(EnemyHealth < 800f && Mana.driveAmount > 20f && Mana.mana > 50f);
    }

    [Fact]
    public void AirComboRunsToItsFinisherAndAMissedOpenerBlocksAttacksUntilLanding()
    {
        host.Run("enemy 0 5 2");
        Assert.Contains("anim=[FullBody, Override:Air1 | FullBody, Override:Air2 | FullBody, Override:Air3 | FullBody, Override:AerialFinish", Run("run 0.3 jump", "run 4.9 skill1"));

        // A second Host in the same test: after a jump and secondary, Air1 plays, then the primary
        // shows an empty animation list until 3 more seconds pass, when it plays Ground1.
        var missed = new Host();
        Assert.Contains("Override:Air1", missed.Run("run 0.3 jump") + missed.Run("run 0.3 skill2") + missed.Run("run 0.1 skill1"));
        Assert.Contains("anim=[]", missed.Run("run 0.9") + missed.Run("run 0.1 skill1"));
        Assert.Contains("Override:Ground1", missed.Run("run 3.0") + missed.Run("run 0.1 skill1"));
    }

    [Fact]
    public void ValourComboJumpsToItsFinisherOnSecondary()
    {
        host.Run("enemy 0 0 2");
        ChangeForm("skill1");
        Assert.Equal(ManaHandler.Formchange.ValourForm, Mana.currentForm);
        float start = EnemyHealth;
        Assert.Contains("anim=[FullBody, Override:ValourGround3 | FullBody, Override:ValourGround1]", host.Run("run 0.9 skill1"));
        // The secondary jumps straight to the Valour finisher; drive is expected to stay at the 5
        // that ChangeForm gave.
        Assert.Contains("anim=[FullBody, Override:ValourGroundFinish]", host.Run("run 1.2 skill2"));
        Assert.True(EnemyHealth < start);
        Assert.Equal(5f, Mana.driveAmount);
    }

    [Fact]
    public void WisdomPrimaryFiresHomingOrbsAndItsFinisherNineShots()
    {
        host.Run("enemy 0 0 30");
        ChangeForm("skill2");
        float start = EnemyHealth;
        Assert.Contains("Body:AtckGroundWisdom", host.Run("run 0.1 skill1") + host.Run("run 1.0"));
        // One hit of 12 × 3.2 = 38.4. The precision of 3 decimals absorbs float rounding in the
        // sums.
        Assert.Equal(start - 12f * 3.2f, EnemyHealth, 3);
        Assert.Contains("Body:AtckFinishWisdom", host.Run("run 1.7 skill1") + host.Run("run 2.7"));
        // Total after the finisher: 12 × (3 × 3.2 + 12.5) = 12 × 22.1 = 265.2 below the start.
        Assert.Equal(start - 12f * (3 * 3.2f + 12.5f), EnemyHealth, 3);

        // A missed aerial opener blocks attacking, and the blocked primary fires no orbs.
        Mana.ToBase();
        Run("run 0.3 jump", "run 0.3 skill2", "run 0.1 skill1", "run 1.0");
        Mana.ToWisdom(host.Model, host.Animator);
        start = EnemyHealth;
        Assert.Contains("anim=[]", Run("run 0.1 skill1", "run 0.9"));
        Assert.Equal(start, EnemyHealth);
    }

    [Fact]
    public void MasterComboEndsInDisasterWithTheSphereFollowing()
    {
        host.Run("enemy 0 0 2");
        ChangeForm("skill3");
        // The form change swaps the first renderer's default material to the Master one.
        Assert.Equal("MasterForm000", host.Model.baseRendererInfos[0].defaultMaterial.name);
        Assert.Contains("anim=[FullBody, Override:MasterAir1 | FullBody, Override:MasterAir2 | FullBody, Override:MasterStrike | FullBody, Override:Disaster]", host.Run("run 5.3 skill1"));
        host.Run("run 1.0");
        // One second after Disaster the sphere must sit 0.65 above the body, within 0.01.
        Assert.True((host.Body.transform.position + Vector3.up * 0.65f - Spawned("GravSphere(Clone)").transform.position).magnitude < 0.01f);
        Assert.True(EnemyHealth < 1000f - 12f * 35f);
    }

    [Fact]
    public void AerialDodgeLiftsOncePerLandingInBaseOrMasterForm()
    {
        // Jump then secondary in base form dodges and lifts the body to an upward velocity of at
        // least 11; a second secondary before landing gives nothing.
        Assert.Contains("anim=[Body:AerialDodge]", Run("run 0.3 jump", "run 0.3 skill2"));
        Assert.True(host.Get<CharacterMotor>().velocity.y >= 11f);
        Assert.Contains("anim=[]", host.Run("run 0.3 skill2"));
        host.Run("run 2.0");
        Mana.ToWisdom(host.Model, host.Animator);
        // After landing, Wisdom form gets no dodge, and Master form gets it again.
        Assert.Contains("anim=[]", Run("run 0.3 jump", "run 0.3 skill2"));
        host.Run("run 2.0");
        Mana.ToMaster(host.Model, host.Animator);
        Assert.Contains("anim=[Body:AerialDodge]", Run("run 0.3 jump", "run 0.3 skill2"));
    }

    [Fact]
    public void QuickRunDashesAlongTheInputInBaseOrWisdomForm()
    {
        // Holding forward, the secondary dashes, taking the body past z = 10; Master form gets no
        // dash from the same input.
        Assert.Contains("anim=[Body:QuickRun]", Run("run 0.3 move:0,1", "run 0.4 move:0,1 skill2"));
        Assert.True(host.Body.transform.position.z > 10f);
        Mana.ToMaster(host.Model, host.Animator);
        Assert.Contains("anim=[]", host.Run("run 0.4 move:0,1 skill2"));

        // Released stick: the dash still starts at full speed along the facing.
        Mana.ToBase();
        host.Run("run 0.3 move:0,1");
        float z = host.Body.transform.position.z;
        Assert.Contains("anim=[Body:QuickRun]", host.Run("run 0.4 skill2"));
        Assert.True(host.Body.transform.position.z > z + 10f);
    }

    [Fact]
    public void ReflectStoresDamageThenBurstsThreeTimesItAndSecondaryDoesNothingInValour()
    {
        host.Run("enemy 0 0 3");
        // Reflect plays first, then a 50 hit is taken while it holds: the body is expected at 110
        // health.
        Assert.Contains("FullBody, Override:MagicReflect", host.Run("run 0.3 skill2"));
        host.Run("hit 50");
        Assert.Equal(110f, host.Get<HealthComponent>().health);
        host.Run("run 1.5");
        // 850 is 1000 minus 150, three times the 50 stored. The drive expected is 50 × 50 / 110 ≈
        // 22.727.
        Assert.Equal(850f, EnemyHealth);
        Assert.Equal(50f * 50f / 110f, Mana.driveAmount, 3);
        host.Run("hit 10");
        // Once reflect has ended, a 10 hit lands in full.
        Assert.Equal(100f, host.Get<HealthComponent>().health);

        Mana.ToValour(host.Model, host.Animator);
        // In Valour the secondary leaves the weapon Idle, and mana is expected at 80.
        Assert.Contains("Weapon=Idle anim=[]", host.Run("run 0.3 skill2"));
        Assert.Equal(80f, Mana.mana);
    }

    [Fact]
    public void MagicMenuPutsTheSpellsOnTheSlotsUntilActionEighteenClosesIt()
    {
        host.Run("run 0.1 skill3");
        // Opening the magic menu puts the four spells on the four slots in this order.
        Assert.Equal(new[] { "Fire", "Blizzard", "Thunder", "Magnet" }, new[] { Skills.primary, Skills.secondary, Skills.utility, Skills.special }.Select(s => s.skillName));
        // Action 18 closes the menu and puts the attack back on the primary.
        Assert.Contains("Weapon=Idle", host.Run("run 0.1 action:18"));
        Assert.Equal("AttackCommand", Skills.primary.skillName);
        Assert.Contains("Override:Ground1", host.Run("run 0.1 skill1"));

        // A body with no player controller keeps the menu open instead of failing.
        host.Get<CharacterBody>().master = new GameObject("AIMaster").AddComponent<CharacterMaster>();
        Assert.Contains("Weapon=MagicMenu", Run("run 1.0", "run 0.1 skill3", "run 0.1 action:18"));
    }

    [Fact]
    public void FireChainsThreeStepsOfFourTimedHitsAndEndsAtOnceWithoutMana()
    {
        host.Run("enemy 0 0 2");
        string line = Run("run 0.1 skill3", "run 0.1 skill1", "run 0.8", "run 0.1 skill1", "run 0.8", "run 0.1 skill1", "run 1.6");
        Assert.Contains("Override:MagicFire]", line);
        Assert.Contains("Override:MagicFireFinish]", line);
        // Three Fire steps hit for 12 × (10 + 10 + 15) = 420, leaving 580; drive is expected at 40
        // and mana at 70.
        Assert.Equal(1000f - 12f * (10f + 10f + 15f), EnemyHealth);
        Assert.Equal(40f, Mana.driveAmount);
        Assert.Equal(70f, Mana.mana);

        Mana.SpendMana(100f);
        // With all mana spent, Fire ends at once and the enemy stays at 580.
        Assert.Contains("Weapon=Idle anim=[]", Run("run 0.1 skill3", "run 0.02 skill1", "run 0.1"));
        Assert.Equal(1000f - 12f * 35f, EnemyHealth);
    }

    [Fact]
    public void BlizzardFiresItsProjectileAtTheTargetWithSixTimesDamage()
    {
        host.Run("enemy 3 0 4");
        Run("run 0.1 skill3", "run 0.1 skill2", "run 0.5");
        GameObject projectile = Spawned("BlizzardProjectile(Clone)");
        // 72 is 6 × 12. The forward (0.6, 0, 0.8) is the unit direction from the origin toward the
        // enemy at (3, 0, 4), as 3/5 and 4/5.
        Assert.Equal(72f, projectile.GetComponent<ProjectileDamage>().damage);
        Assert.Same(host.Body, projectile.GetComponent<ProjectileController>().owner);
        Assert.Equal(new Vector3(0.6f, 0f, 0.8f), projectile.transform.forward);
        Assert.Equal(88f, Mana.mana);
    }

    [Fact]
    public void ThunderStrikesTheMagicTargetAndWithoutOneDoesNothing()
    {
        // With no enemy placed, and then with one 60 units away, Thunder plays nothing and mana
        // stays at 100.
        Assert.Contains("anim=[]", Run("run 0.1 skill3", "run 0.1 skill3"));
        host.Run("enemy 0 0 60");
        Assert.Contains("anim=[]", Run("run 1.0", "run 0.1 skill3", "run 0.1 skill3"));
        Assert.Equal(100f, Mana.mana);

        host.Run("enemy 3 0 4");
        Assert.Contains("Override:MagicThunder]", Run("run 1.0", "run 0.1 skill3", "run 0.1 skill3"));
        // With a second enemy at (3, 0, 4), that enemy (index 1) loses 60 and mana drops to 85.
        Assert.Equal(1000f - 60f, host.Enemies[1].GetComponent<HealthComponent>().health);
        Assert.Equal(85f, Mana.mana);
    }

    [Fact]
    public void MagnetFiresTheGravSphereAboveTheBody()
    {
        Run("run 0.1 skill3", "run 0.1 skill4", "run 1.4");
        // The sphere spawns 2.5 above the body, and Magnet costs 35 (100 to 65).
        Assert.Equal(host.Body.transform.position + new Vector3(0f, 2.5f, 0f), Spawned("GravSphere(Clone)").transform.position);
        Assert.Equal(65f, Mana.mana);
    }

    [Fact]
    public void SpellsChainOneStepHigherUntilAFinisherAndMagnetChainsIntoOne()
    {
        host.Run("enemy 3 0 4");
        string line = Run("run 0.1 skill3", "run 0.1 skill1", "run 0.8", "run 0.1 skill2", "run 0.6", "run 0.1 skill3", "run 1.1", "run 0.1 skill1", "run 0.5");
        Assert.Contains("anim=[FullBody, Override:MagicBlizzard]", line);
        Assert.Contains("anim=[FullBody, Override:MagicThunderFinish]", line);
        // Fire, Blizzard and Thunder in a chain leave 100 - 10 - 12 - 15 = 63 mana; Thunder, third
        // in the chain, plays its finisher.
        Assert.Equal(100f - 10f - 12f - 15f, Mana.mana);

        // Magnet chains into Fire's finisher step.
        Assert.Contains("FullBody, Override:MagicFireFinish", Run("run 0.1 skill3", "run 0.1 skill4", "run 1.05", "run 0.1 skill1"));
    }

    [Fact]
    public void DriveMenuOffersTheFormsInBaseFormAndReturnsToBaseFromAForm()
    {
        host.Run("run 0.1 skill4");
        // In base form the drive menu puts the three form changes on primary, secondary and
        // utility.
        Assert.Equal(new[] { global::SoraKH2.SoraKH2.valourFormChange, global::SoraKH2.SoraKH2.wisdomFormChange, global::SoraKH2.SoraKH2.masterFormChange },
            new[] { Skills.primary, Skills.secondary, Skills.utility }.Select(s => s.skillDef));
        Mana.ToWisdom(host.Model, host.Animator);
        // From a form, skill4 goes back to base form, restores its material and controller, and
        // puts the attack back on the primary.
        string line = host.Run("run 0.1 skill4");
        Assert.Contains("form=BaseForm", line);
        Assert.Contains("material=BaseForm000 controller=BaseFormAnimator", line);
        Assert.Equal(typeof(AttackCommand), Skills.primary.skillDef.activationState.stateType);
    }

    [Fact]
    public void FormChangeNeedsThreeDriveThenExplodesAndChangesMaterialsAndController()
    {
        host.Run("enemy 0 0 2");
        Mana.GainDrive(2.9f, 0f);
        // 2.9 drive is short: the form stays BaseForm and the enemy is untouched. Adding 0.1
        // reaches 3.0, and the change explodes for 12.
        Assert.Contains("form=BaseForm", Run("run 0.1 skill4", "run 0.1 skill2", "run 1.5"));
        Assert.Equal(1000f, EnemyHealth);

        Mana.GainDrive(0.1f, 0f);
        Assert.Contains("anim=[Body:Drive Explosion]", Run("run 0.1 skill4", "run 0.1 skill2"));
        string line = host.Run("run 1.5");
        Assert.Contains("form=WisdomForm", line);
        Assert.Contains("material=WisdomForm000 controller=WisdomFormAnimator", line);
        Assert.Equal(1000f - 12f, EnemyHealth);
    }

    [Fact]
    public void SpellsSpendManaAndAtNoneEndAtOnceUntilHitsGiveItBack()
    {
        host.Run("enemy 0 0 2");
        // Three Magnets at 35 each: 100 to 65 to 30, and the third leaves 0 rather than -5, with
        // manaState off.
        for (int i = 0; i < 3; i++) Run("run 0.1 skill3", "run 0.1 skill4", "run 1.4");
        Assert.Equal(0f, Mana.mana);
        Assert.False(Mana.manaState);
        // With no mana, no spell plays any override animation, and the enemy keeps full health.
        Assert.DoesNotContain("Override:", Run("run 0.1 skill3", "run 0.1 skill4", "run 0.1 skill2", "run 0.1 skill3", "run 0.1 skill3"));
        Assert.Equal(1000f, EnemyHealth);

        // Closing the menu and landing an attack brings mana back to 1 and turns manaState on
        // again.
        Run("run 0.1 action:18", "run 0.1 skill1", "run 1.0");
        Assert.Equal(1f, Mana.mana);
        Assert.True(Mana.manaState);
    }
}
