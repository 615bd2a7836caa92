/*
 * Checks what the main scene's manager does once startup ends: picking the tutorial raid or the
 * main menu, reacting to hidden screens, running a raid session, covering rewarded videos, and
 * scheduling notifications on pause. Each test reaches the main scene through StartGame and reads
 * the open menus, the prefs and the printed lines. NewProcess followed by StartGame stands for a
 * later launch.
 */
using System;
using System.IO;
using System.Linq;
using DeadShell;
using DeadShell.AttackScene;
using UnityEngine;
using Xunit;

public class GameManagerTests : GameTest
{
    [Fact]
    public void FirstRaidStartsTheTutorialAndALaterRaidTheMainMenu()
    {
        GameManager game = StartGame();

        // On raid 1 the raid is built in code: location 1, a Trooper given a Pistol, and three
        // enemies, each paired with 100 and drawn from Crawler and Spitter, with video ads for
        // reloads. The tutorial is also marked passed.
        RaidData raid = game.GetRaidData();
        Assert.Equal(1, raid.Location.Id);
        Assert.Equal(Mercenarie.MercType.Trooper, raid.Mercenarie.Type);
        Assert.Equal("Pistol", PlayerPrefs.GetString("GlobalInventory.trooper"));
        Assert.Equal(3, raid.Enemies.Count);
        Assert.All(raid.Enemies, e => Assert.Equal(100f, e.First));
        Assert.All(raid.Enemies, e => Assert.Contains(e.Second.Type, new[] { Monster.MnType.Crawler, Monster.MnType.Spitter }));
        Assert.True(raid.VideoAdsForReload);
        Assert.Equal(1, PlayerPrefs.GetInt("Tutorial1.passed"));
        Assert.True(Open<LoadingMapMenu>());
        Assert.False(Open<MainMenu>());

        // Raising the raid to 2 and launching again opens the main menu instead of the map loading
        // menu.
        PlayerProgressManager.Instance.CurrentRaidId = 2;
        NewProcess();
        StartGame();
        Assert.True(Open<MainMenu>());
        Assert.False(Open<LoadingMapMenu>());
    }

    [Fact]
    public void ClosingTheIntroScreenPlaysTheMusicAndRunsTheStartAgain()
    {
        StartGame();
        ScreenManager screens = UnityEngine.Object.FindObjectOfType<ScreenManager>();
        UnityEngine.Object.FindObjectOfType<MenuManager>().CloseMenu<LoadingMapMenu>();

        // Hiding the raid screen plays music without restarting. Hiding the intro screen plays it
        // again and reruns the start, which on raid 1 reopens the map loading menu.
        screens.ShowScreen<RaidScreen>();
        screens.HideScreen<RaidScreen>();
        Assert.Equal(1, Count("[audio] SoundManager plays"));
        Assert.False(Open<LoadingMapMenu>());

        screens.ShowScreen<IntroScreen>();
        screens.HideScreen<IntroScreen>();
        Assert.Equal(2, Count("[audio] SoundManager plays"));
        Assert.True(Open<LoadingMapMenu>());
    }

    [Fact]
    public void RaidSessionShowsTheRaidScreenAndEndsOnTheMainMenu()
    {
        GameManager game = StartGame();
        // An empty enemy list is enough for the session to start and end.
        RaidData data = new RaidData(Locations.Instance.GetAll()[1], Mercenaries.Instance.GetAll()[1], new System.Collections.Generic.List<Pair<float, Monster>>());

        // InitSession stores the data, StartSession swaps the map loading menu for the raid
        // screen, and EndSession swaps the raid screen for the main menu.
        game.InitSession(data);
        game.StartSession();
        Assert.Same(data, game.GetRaidData());
        Assert.True(Open<RaidScreen>());
        Assert.False(Open<LoadingMapMenu>());

        game.EndSession();
        Assert.False(Open<RaidScreen>());
        Assert.True(Open<MainMenu>());
    }

    [Fact]
    public void LoadingAdMenuIsOpenOverTheOthersWhileARewardedVideoPlays()
    {
        GameManager game = StartGame();

        // The rewarded video reports watched after 30 seconds. At 29 seconds the manager still
        // waits and the ad loading menu sits over the map menu; 1.1 seconds more closes it.
        UnityEngine.Object.FindObjectOfType<AdsManager>().ShowRewardedVideo();
        Run(29f);
        Assert.True(game.IsRewardVideoShowWaiting);
        Assert.True(Open<LoadingAdMenu>() && Open<LoadingMapMenu>());

        Run(1.1f);
        Assert.False(game.IsRewardVideoShowWaiting);
        Assert.False(Open<LoadingAdMenu>());
        Assert.True(Open<LoadingMapMenu>());
    }

    [Fact]
    public void PauseSavesThePrefsAndSchedulesTheNotifications()
    {
        StartGame();
        PlayerPrefs.SetString("Spaceship.data1", "Exploring");
        PlayerPrefs.SetString("Spaceship.data2", Stamp(DateTime.Now.AddHours(2)));
        PlayerPrefs.SetString("Timers.deathTimes", "Trooper=" + Stamp(DateTime.Now.AddSeconds(-100)));
        Spaceship.Instance.Load();
        Timers.Instance.Init();

        Scenes.Input("pause");

        // These are the lines logged after the pause. The first cancels all notifications before
        // any is scheduled, and the prefs file already holds the death times.
        string[] lines = log.ToString().Split('\n').SkipWhile(l => !l.StartsWith("Application pause True")).Skip(1).ToArray();
        Assert.StartsWith("[notifications] all cancelled", lines[0]);
        Assert.Contains("string Timers.deathTimes = Trooper=", File.ReadAllText(Environment.GetEnvironmentVariable("PLAYER_PREFS")));
        // Six notifications are scheduled: two fixed reminders at one and fourteen days, the
        // spaceship return one second short of its two hours, the energy one, and two more. A
        // mercenary dead 100 seconds ago makes the energy one due in 500 seconds, 00:08:20.
        Assert.Equal(1, Count("scheduled in 1.00:00:00: Your squad is waiting for orders, commander!"));
        Assert.Equal(1, Count("scheduled in 14.00:00:00: Come back and clear the station, commander!"));
        Assert.Equal(6, Count("scheduled in "));
        Assert.Equal(1, Count("scheduled in 01:59:59"));
        Assert.Equal(1, Count("scheduled in 00:08:20: All your mercenaries are back and ready to fight!"));
    }

    [Theory]
    [InlineData(100, "00:06:40")]
    [InlineData(300, "00:04:10")]
    public void SpeedUpShortensTheEnergyNotification(int speedUpSeconds, string energyIn)
    {
        StartGame();
        PlayerPrefs.SetString("Timers.deathTimes", "Trooper=" + Stamp(DateTime.Now.AddSeconds(-100)));
        PlayerPrefs.SetString("Timers.speedUpTime", Stamp(DateTime.Now.AddSeconds(speedUpSeconds)));
        Timers.Instance.Init();

        Scenes.Input("pause");

        // The boost notification comes when the boost ends. The energy times fit a doubled rate
        // while the boost lasts. With 100 boosted seconds, those cover 200 of the 500 and 300
        // remain, 400 in all, 06:40. With 300 seconds of boost, the 500 are covered in 250, 04:10.
        Assert.Equal(1, Count("scheduled in " + TimeSpan.FromSeconds(speedUpSeconds) + ": The cloning boost has ended."));
        Assert.Equal(1, Count("scheduled in " + energyIn + ": All your mercenaries"));
    }

    [Fact]
    public void NoEnergyNotificationWhileNoMercenaryWaitsAndNoneAtAllWhenDisabled()
    {
        StartGame();
        Scenes.Input("pause");
        // With no spaceship return and no mercenary waiting, only four are scheduled. After
        // disabling, the next pause still cancels but schedules none.
        Assert.Equal(4, Count("scheduled in "));

        PlayerPrefs.SetInt("NotificationManager.IsEnabled", 0);
        Scenes.Input("resume");
        Scenes.Input("pause");
        Assert.Equal(4, Count("scheduled in "));
        Assert.Equal(3, Count("[notifications] all cancelled"));
    }

    [Fact]
    public void ResumeLoadsTheCloudOneSecondLater()
    {
        SignIn("p1:Alice");
        WriteCloud("p1", "CloudTimeStamp : " + Stamp(DateTime.Now.AddMinutes(-1)) + " | PlayerProgressManager.CurrentRaidId : 2 | ");
        StartGame();
        WriteCloud("p1", "CloudTimeStamp : " + Stamp(DateTime.Now) + " | PlayerProgressManager.CurrentRaidId : 8 | ");

        // After resume the cloud is loaded a second later: at 0.9 seconds the raid is still 2, and
        // at 1.1 it is the newer cloud's 8.
        Scenes.Input("pause");
        Scenes.Input("resume");
        Run(0.9f);
        Assert.Equal(2, PlayerProgressManager.Instance.CurrentRaidId);
        Run(0.2f);
        Assert.Equal(8, PlayerProgressManager.Instance.CurrentRaidId);
    }
}
