/*
 * Plays the game through the example's scene with xUnit and checks what the player would see. The
 * constructor rebuilds the scene before each test. Each test then clicks named spots and buttons
 * through Scene.Click, lets time pass with Scene.Wait or PlayUntil, and asserts on the text of
 * Scene.Screen or on units, creeps and managers reached through static Instance properties.
 * Because that scene and those managers are static and shared, the assembly attribute turns off
 * parallel test runs. Most tests start from Buy, which places a Rifleman on the first spot.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game, played through the example's scene
/// </summary>
public class GameTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from a freshly built scene.
    /// </summary>
    public GameTests()
    {
        Scene.Build();
    }

    /// <summary>
    /// Selects Spot1, opens the Rifleman's details and buys it, then returns the unit on Spots[0],
    /// the spot the screen names Spot1.
    /// </summary>
    static UnitAI Buy()
    {
        Scene.Click("Spot1");
        Scene.Click("Rifleman");
        Scene.Click("Purchase");
        return SpotManager.Instance.Spots[0].Unit;
    }

    /// <summary>
    /// Steps frames of Scene.FrameTime until done holds, for at most 900 frames, so an unmet
    /// condition ends the loop and the caller's asserts report it.
    /// </summary>
    static void PlayUntil(System.Func<bool> done)
    {
        for (int frame = 0; frame < 900 && !done(); frame++)
            Engine.Frame(Scene.FrameTime);
    }

    [Fact]
    public void EmptySpotOpensTheBuildPanelWithEveryUnit()
    {
        // Closing and reopening the panel checks that the entries are not listed twice; the count
        // assert below requires exactly one entry per database unit.
        Scene.Click("Spot1");
        Scene.Click("Close");
        Scene.Click("Spot1");
        string screen = Scene.Screen();
        foreach (UnitsDB unit in GameDatabase.GetUnitsDB())
            Assert.Contains($"UnitEntry/UnitName: {unit.UnitName}\nUnitEntry/UnitPrice: {unit.UnitAttributes.Price}\n", screen);
        Assert.Equal(GameDatabase.GetUnitsDB().Count, Regex.Matches(screen, "UnitEntry/UnitName").Count);
    }

    [Fact]
    public void UnitDetailsShowItsStatsAndPurchaseOnlyWhenAffordable()
    {
        Scene.Click("Spot1");
        Scene.Click("Rifleman");
        Assert.Contains("UnitDetailsPanel/Health: 100\nUnitDetailsPanel/Speed: 3 ft/s", Scene.Screen());
        Assert.Contains("buttons: Purchase, Close", Scene.Screen());
        // The Marksman costs 250, more than the 200 starting coins (100 left after buying a
        // 100-coin Rifleman, see below), so Purchase stays disabled.
        Scene.Click("Marksman");
        Assert.Contains("UnitDetailsPanel/UnitCost: 250", Scene.Screen());
        Assert.Equal("Purchase is not clickable", Scene.Click("Purchase"));
        Scene.Click("Close");
        Assert.DoesNotContain("UnitDetailsPanel", Scene.Screen());
    }

    [Fact]
    public void PurchasePlacesTheUnitAndTakesItsPrice()
    {
        Buy();
        string screen = Scene.Screen();
        // 200 starting coins minus the Rifleman's 100 leaves 100, and one slot is taken.
        Assert.Contains("Canvas/Coins: 100\nCanvas/Slots: 1", screen);
        Assert.Contains("UnitCurrentStatsPanel/UnitName: Rifleman", screen);
        // The range indicator sits on the spot, at (6, 0, 0).
        Assert.Contains("range indicator at (6.0, 0.0, 0.0), 16 wide", screen);
        Assert.Contains("unit Rifleman at (6.0, 0.0, 0.0)", screen);
    }

    [Fact]
    public void PlacedUnitShowsItsCurrentStatsRankAndRange()
    {
        Buy().ReceiveDamage(30);
        // Reopening an occupied spot shows the current-stats panel, not the build panel; 100
        // health minus 30 damage gives 70.
        Scene.Click("Close");
        Assert.DoesNotContain("UnitCurrentStatsPanel", Scene.Screen());
        Scene.Click("Spot1");
        Assert.Contains("UnitCurrentStatsPanel/Health: 70", Scene.Screen());
        Assert.Contains("UnitCurrentStatsPanel/Rank: rank 0", Scene.Screen());
        Assert.Contains("range indicator at (6.0, 0.0, 0.0), 16 wide", Scene.Screen());
    }

    [Fact]
    public void UpgradeMultipliesTheStatsUntilTheLastUpgrade()
    {
        Buy();
        // With no coins, Confirm is disabled.
        DAManager.Instance.GameCoins = 0;
        Scene.Click("Upgrade");
        Assert.Contains("Confirm (not clickable)", Scene.Screen());
        DAManager.Instance.GameCoins = 100;
        Scene.Click("Upgrade");
        // Each upgrade multiplies by 1.5: health goes from 100 to 150 and range width from 16 to
        // 24. The first upgrade costs 25 (100 to 75).
        Assert.Contains("UpgradeUnitPanel/Health: 100\nUpgradeUnitPanel/HealthIncreased: 150", Scene.Screen());
        Scene.Click("Confirm");
        Assert.Contains("Canvas/Coins: 75", Scene.Screen());
        Assert.Contains("UnitCurrentStatsPanel/Health: 150", Scene.Screen());
        Assert.Contains("UnitCurrentStatsPanel/Rank: rank 1", Scene.Screen());
        Assert.Contains("24 wide", Scene.Screen());
        Scene.Click("Upgrade");
        Scene.Click("Confirm");
        // The second upgrade costs 50 (75 to 25). After it, a third is refused with a notice and
        // no charge, so the coins stay at 25.
        Scene.Click("Upgrade");
        Assert.Contains("Notification: no upgrade left !", Scene.Screen());
        Assert.DoesNotContain("UpgradeUnitPanel", Scene.Screen());
        Assert.Contains("Canvas/Coins: 25", Scene.Screen());
    }

    [Fact]
    public void HealAddsAQuarterOfMaxHealthWhenDamagedAndAffordable()
    {
        UnitAI unit = Buy();
        // At full health the heal is refused.
        Scene.Click("Heal");
        Assert.Contains("Notification: health already maxed !", Scene.Screen());
        unit.ReceiveDamage(50);
        // From 50 health, a heal adds a quarter of the 100 maximum, giving 75 and a bar of 0.75.
        // It costs 20 coins (100 to 80).
        Scene.Click("Heal");
        Assert.Equal(75, unit.CurrentHealth);
        Assert.Equal(0.75f, unit.HealthBar.ValueF);
        Assert.Contains("Canvas/Coins: 80", Scene.Screen());
        DAManager.Instance.GameCoins = 0;
        Scene.Click("Heal");
        Assert.Contains("Notification: not enough resources !", Scene.Screen());
        Assert.Equal(75, unit.CurrentHealth);
    }

    [Fact]
    public void SellRefundsSixtyPercentAndFreesTheSlot()
    {
        UnitAI unit = Buy();
        // Selling refunds 60 percent of the 100 price: 100 + 60 = 160. The unit is set dead at
        // once, and its spot shows empty after 3 seconds.
        Scene.Click("Sell");
        Assert.Contains("Canvas/Coins: 160\nCanvas/Slots: 0", Scene.Screen());
        Assert.Equal(UnitAI.UnitStates.Dead, unit.UnitState);
        Scene.Wait(3);
        Assert.Contains("spots: Spot1 empty", Scene.Screen());
    }

    [Fact]
    public void PlacedUnitWalksToTheEmptySpotClicked()
    {
        UnitAI unit = Buy();
        // With the unit's spot selected, clicking an empty spot sends the unit walking there; 3
        // seconds are enough to arrive.
        Scene.Click("Spot2");
        Assert.Equal(UnitAI.UnitStates.Moving, unit.UnitState);
        Scene.Wait(3);
        Assert.Equal(SpotManager.Instance.Spots[1].transform.position, unit.transform.position);
        Assert.NotEqual(UnitAI.UnitStates.Moving, unit.UnitState);
        Assert.Contains("spots: Spot1 empty, Spot2 Rifleman", Scene.Screen());
    }

    [Fact]
    public void UnitShootsTheCreepsAndReloadsAfterItsAmmo()
    {
        UnitAI unit = Buy();
        PlayUntil(() => unit.UnitState == UnitAI.UnitStates.Reloading);
        Assert.Equal(0, unit.CurrentAmmoSize);
        float damage = Object.FindObjectsOfType<CreepAI>().Sum(c => c.CreepAttributes.Health - c.CurrentHealth);
        // The damage summed over creeps equals the ammo size times the damage per shot, so every
        // shot fired before reloading hit a creep.
        Assert.Equal(unit.UnitData.UnitAttributes.AmmoSize * unit.CurrentDamage, damage);
        // One second into the reload the ammo is still 0; after 2.1 seconds it is refilled.
        Scene.Wait(1);
        Assert.Equal(0, unit.CurrentAmmoSize);
        Scene.Wait(1.1f);
        Assert.Equal(unit.UnitData.UnitAttributes.AmmoSize, unit.CurrentAmmoSize);
        CreepAI killed = unit.TargetAI;
        killed.ApplyDamage(1000);
        // After its target dies, the unit takes a live creep as its next target.
        Scene.Wait(0.2f);
        Assert.False(unit.TargetAI.IsAIDead());
        foreach (CreepAI creep in Object.FindObjectsOfType<CreepAI>())
            creep.ApplyDamage(1000);
        Scene.Wait(0.2f);
        // With every creep dead, the unit is left with no target.
        Assert.Null(unit.Target);
    }

    [Fact]
    public void CreepsComeInAWaveChaseAndHitTheUnit()
    {
        // Building the scene has already spawned one wave of CreepsPerWave creeps.
        Assert.Equal(WaveManager.Instance.CreepsPerWave, Object.FindObjectsOfType<CreepAI>().Length);
        UnitAI unit = Buy();
        PlayUntil(() => unit.CurrentHealth < unit.MaxHealth);
        Assert.Contains(Object.FindObjectsOfType<CreepAI>(), c => c.CreepState == CreepAI.CreepStates.Attacking);
        // The range check shows the first hit damages the unit without killing it; the bar then
        // equals health over maximum.
        Assert.InRange(unit.CurrentHealth, 1, unit.MaxHealth - 1);
        Assert.Equal(unit.CurrentHealth / unit.MaxHealth, unit.HealthBar.ValueF);
    }

    [Fact]
    public void DeadCreepPaysSinksIsRemovedAndAClearedWaveBringsTheNext()
    {
        CreepAI[] creeps = Object.FindObjectsOfType<CreepAI>();
        creeps[0].ApplyDamage(1000);
        // A kill pays 25 coins: 200 becomes 225.
        Assert.Contains("Canvas/Coins: 225", Scene.Screen());
        Assert.Equal(creeps.Length - 1, WaveManager.Instance.CreepsAlive);
        Scene.Wait(2);
        // A dead creep sinks below the ground within 2 seconds and is destroyed by 3 seconds.
        // Unity's overloaded == makes a destroyed object compare equal to null.
        Assert.True(creeps[0].transform.position.y < 0);
        Scene.Wait(1);
        Assert.True(creeps[0] == null);
        foreach (CreepAI creep in creeps.Skip(1))
            creep.ApplyDamage(1000);
        // Killing the last creep of wave 1 starts wave 2 at once, with as many live creeps as the
        // first wave.
        Assert.Equal(2, WaveManager.Instance.CurrentWave);
        Assert.Equal(creeps.Length, Object.FindObjectsOfType<CreepAI>().Count(c => !c.IsAIDead()));
    }

    [Fact]
    public void UnitAtZeroHealthDiesAndLosesItsBarAndSlot()
    {
        UnitAI unit = Buy();
        // Damage beyond the unit's health kills it within 0.1 seconds, destroys its health bar and
        // frees its slot.
        unit.ReceiveDamage(1000);
        Scene.Wait(0.1f);
        Assert.Equal(UnitAI.UnitStates.Dead, unit.UnitState);
        Assert.True(unit.HealthBar == null);
        Assert.Contains("Canvas/Slots: 0", Scene.Screen());
        Assert.Equal(0, DAManager.Instance.UnitCount);
    }
}
