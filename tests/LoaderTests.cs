/*
 * Runs the loading scene alone and checks what it does before the main scene: reading saved prefs
 * into the game's singletons, raising update flags, counting launches, giving map-card rewards and
 * timing the intro. LoadUntilIntro stops once the intro's Animator appears. A tap or the intro's
 * own end then lets the main scene start.
 */
using System.Collections.Generic;
using System.Linq;
using DeadShell;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LoaderTests : GameTest
{
    [Fact]
    public void StartupLoadsSavedProgressAndActivatesTheMainSceneOnlyAfterTheIntro()
    {
        // With the prefs for the four earlier updates already set, only the flag for the newest is
        // raised.
        foreach (string update in new[] { "1.1", "1.1.30", "1.1.40", "1.1.53" })
            PlayerPrefs.SetInt("FirstLaunchAfrerUpdate" + update, 1);
        PlayerPrefs.SetString("Credits.data", "250");
        PlayerPrefs.SetString("DNA.data", "7");
        PlayerPrefs.SetString("Mercenaries.data", "Sniper=1");
        PlayerPrefs.SetString("GlobalInventory.weapons", "Rifle=2");
        PlayerPrefs.SetString("Spaceship.data1", "Exploring");

        Loader loader = LoadUntilIntro();

        Assert.True(PlayerProfile.firstLaunchAfterUpdate10220);
        Assert.False(PlayerProfile.firstLaunchAfterUpdate || PlayerProfile.firstLaunchAfterUpdate10140 || PlayerProfile.firstLaunchAfterUpdate10153);
        Assert.Equal(250, Credits.Instance.Value);
        Assert.Equal(7, DNAs.Instance.Value);
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Locations.Instance.GetAll().Select(l => l.Id));
        Assert.Equal(new[] { Mercenarie.MercType.Trooper, Mercenarie.MercType.Sniper }, Mercenaries.Instance.GetAllUnlocked().Select(m => m.Type));
        Assert.True(GlobalInventory.Instance.haveWeapon(Weapon.WpType.Rifle));
        Assert.Equal(Spaceship.SpaceshipState.Exploring, Spaceship.Instance.State);
        // The bar is full once the intro shows, yet the main scene stays inactive through five
        // more seconds until a tap.
        Assert.Equal(1f, SceneField<Image>(loader, "loadingBar").fillAmount);
        Run(5f);
        Assert.False(Open<GameManager>());
        Engine.Tap();
        RunUntil(() => Open<GameManager>());
    }

    [Fact]
    public void LoadingProgressRisesAtMostAFifthAStepAndStopsAtOne()
    {
        Loader loader = Scenes.BuildLoadingScene();
        // The list starts at 0 so the first rise is measured from the scene's start. A value is
        // recorded only when it changes.
        List<float> steps = new List<float> { 0f };
        RunUntil(() =>
        {
            float progress = SceneField<float>(loader, "_progress");
            if (progress != steps.Last())
                steps.Add(progress);
            return IntroShown;
        });
        // Each recorded rise is at most a fifth, with a small margin for float error, and the last
        // value is exactly 1.
        Assert.All(steps.Zip(steps.Skip(1), (before, after) => after - before), rise => Assert.True(rise <= 0.2001f, "rise " + rise));
        Assert.Equal(1f, steps.Last());
        Assert.Equal(1f, SceneField<Image>(loader, "loadingBar").fillAmount);
    }

    [Fact]
    public void EveryStartCountsALaunchAndOnlyTheFirstIsLoggedAndRaisesTheUpdateFlags()
    {
        // Two launches give a launch count of 2, but the first-start event and the version line
        // appear only once. The second launch raises no update flags.
        LoadUntilIntro();
        NewProcess();
        LoadUntilIntro();

        Assert.Equal(2, PlayerProfile.LaunchCount);
        Assert.Equal(1, Count("[analytics] App_First_Start"));
        Assert.Equal(1, Count("1.2.20</color>"));
        Assert.False(PlayerProfile.firstLaunchAfterUpdate || PlayerProfile.firstLaunchAfterUpdate10220);
    }

    [Fact]
    public void MapCardsOfPassedNodesAreGivenOnceEach()
    {
        // Raid 5 sets the scull id to 4 and gives the cards of the passed nodes, and loading again
        // gives nothing twice. Raid 10 moves the scull to 10 and appends only the new cards after
        // the ones already held.
        PlayerPrefs.SetInt("PlayerProgressManager.CurrentRaidId", 5);
        LoadUntilIntro();

        Assert.Equal(4, PlayerProgressManager.Instance.CurrentScullId);
        Assert.Equal("2=1", PlayerPrefs.GetString("Locations.data"));
        Assert.Equal("Brute=1", PlayerPrefs.GetString("Monsters.data"));
        Assert.Equal("Shotgun=1", PlayerPrefs.GetString("GlobalInventory.weapons"));
        Assert.Equal("Shells=8", PlayerPrefs.GetString("GlobalInventory.data1"));
        Assert.Equal("Trooper=1,Medic=1", PlayerPrefs.GetString("Mercenaries.data"));

        NewProcess();
        LoadUntilIntro();

        Assert.Equal(4, PlayerProgressManager.Instance.CurrentScullId);
        Assert.Equal("2=1", PlayerPrefs.GetString("Locations.data"));
        Assert.Equal("Shells=8", PlayerPrefs.GetString("GlobalInventory.data1"));

        PlayerProgressManager.Instance.CurrentRaidId = 10;
        NewProcess();
        LoadUntilIntro();

        Assert.Equal(10, PlayerProgressManager.Instance.CurrentScullId);
        Assert.Equal("2=1,3=1,4=1", PlayerPrefs.GetString("Locations.data"));
        Assert.Equal("Shotgun=1,Rifle=1,Pistol=1", PlayerPrefs.GetString("GlobalInventory.weapons"));
        Assert.Equal("Shells=8,Light=30", PlayerPrefs.GetString("GlobalInventory.data1"));
        Assert.Equal("Trooper=1,Medic=1,Sniper=1", PlayerPrefs.GetString("Mercenaries.data"));
    }

    [Fact]
    public void RaidPastTheLastNodeUnlocksEverythingOnce()
    {
        // One raid past the last node unlocks every mercenary, weapon and monster and sets
        // UnlockedAll. After the monsters key is deleted, a new launch leaves it empty, so the
        // unlock is not repeated.
        PlayerPrefs.SetInt("PlayerProgressManager.CurrentRaidId", MapCards.lastNod + 1);
        LoadUntilIntro();

        Assert.Equal(1, PlayerPrefs.GetInt("UnlockedAll"));
        Assert.Equal(4, Mercenaries.Instance.GetAllUnlocked().Count);
        Assert.All(WeaponsNew.Instance.GetAll(), w => Assert.True(GlobalInventory.Instance.haveWeapon(w.Type)));
        Assert.Equal("Crawler=1,Spitter=1,Brute=1,Stalker=1", PlayerPrefs.GetString("Monsters.data"));

        PlayerPrefs.DeleteKey("Monsters.data");
        NewProcess();
        LoadUntilIntro();

        Assert.Equal(string.Empty, PlayerPrefs.GetString("Monsters.data"));
    }

    [Fact]
    public void IntroEndsByItselfAfter27Seconds()
    {
        LoadUntilIntro();
        // The intro is still up at 26.5 seconds and is gone, with the main scene active, by 30.5.
        Run(26.5f);
        Assert.True(IntroShown);

        Run(4f);
        Assert.False(IntroShown);
        Assert.True(Open<GameManager>());
    }

    [Fact]
    public void TapSkipsTheIntroThenFadesAndActivatesTheMainScene()
    {
        Image fade = SceneField<Image>(LoadUntilIntro(), "fade");
        // A tap starts a fade that is fully opaque by 0.7 seconds while the intro is still shown.
        // By 1.8 seconds the intro is gone and the main scene is active.
        Engine.Tap();
        Run(0.7f);
        Assert.Equal(1f, fade.color.a);
        Assert.True(IntroShown);

        Run(1.1f);
        Assert.False(IntroShown);
        Assert.True(Open<GameManager>());
    }
}
