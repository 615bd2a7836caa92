/*
 * Drives startup, saving, loading and deleting against a per-test cloud folder, where each
 * account's saved games are files named by title plus ".snapshot". SignIn picks the account the
 * game sees. WriteCloud and ReadCloud put and read those files, and StartGame runs loading until
 * the main scene. Payloads are "key : value | " pairs, led by a CloudTimeStamp that is a DateTime
 * in ToBinary form.
 */
using System;
using System.IO;
using Billing;
using DeadShell;
using UnityEngine;
using Xunit;

public class CloudTests : GameTest
{
    [Fact]
    public void WithNoAccountTheSignInIsRefusedAndLoadingGoesOnOffline()
    {
        StartGame();

        // With no account set, the refusal popup is shown once, the status becomes
        // continue-without-saving and the cloud stays off. The first raid's map loading menu still
        // opens.
        Assert.Equal(1, Count("[popup shown] Юзер действительно отказался от логина"));
        Assert.Equal(Integration.CloudIntegrationStatus.continueWithoutSaving, Integration.cloudIntegrationStatus);
        Assert.False(Integration.cloudEnabled);
        Assert.True(Open<LoadingMapMenu>());
    }

    [Fact]
    public void WithNoInternetNoCloudStepIsWaitedFor()
    {
        // With NO_INTERNET set, the cloud save written below is never read. The raid stays at its
        // default of 1 although the cloud holds 9, and no load event is logged.
        Environment.SetEnvironmentVariable("NO_INTERNET", "1");
        SignIn("p1:Alice");
        WriteCloud("p1", "CloudTimeStamp : " + Stamp(DateTime.Now) + " | PlayerProgressManager.CurrentRaidId : 9 | ");
        StartGame();

        Assert.Equal(1, PlayerProgressManager.Instance.CurrentRaidId);
        Assert.Equal(0, Count("Cloud_Loaded"));
    }

    [Fact]
    public void FirstSignInClaimsTheLocalProgressAndSetsUpPurchases()
    {
        SignIn("p1:Alice");
        StartGame();

        Assert.Equal(Integration.CloudIntegrationStatus.newPlayerClaimProgress, Integration.cloudIntegrationStatus);
        // The account string is split as "id:name" into the profile's id and name.
        Assert.Equal("p1", PlayerProfile.accountId);
        Assert.Equal("Alice", PlayerProfile.accountName);
        // ReportPurchase only calls the PurchaseCompleted subscribers, so the count reaching 1
        // shows that startup subscribed a handler after the account claimed the progress.
        BillingService.ReportPurchase("gold_pack");
        Assert.Equal(1, PlayerPrefs.GetInt("PurchasesThisInstall"));
    }

    [Fact]
    public void SaveWritesThePayloadIntoTheSavedGameUnlessTheClockIsBehind()
    {
        SignIn("p1:Alice");
        StartGame();
        Credits.Instance.Value = 250;

        // Two saves give two Cloud_Saved events at level 1 and a progress file holding "2". The
        // snapshot starts with the local stamp and the raid, and carries the credits and the
        // account id.
        CloudSaver.Instance.Save();
        CloudSaver.Instance.Save();

        string payload = ReadCloud("p1", "DeadShellCloudSave.snapshot");
        Assert.StartsWith("CloudTimeStamp : " + PlayerPrefs.GetString("CloudTimeStamp") + " | PlayerProgressManager.CurrentRaidId : 1 | ", payload);
        Assert.Contains(" | Credits.data : 250 | ", payload);
        Assert.Contains(" | AccoundId : p1 | ", payload);
        Assert.Equal("2", ReadCloud("p1", "DeadShellCloudSave.progress"));
        Assert.Equal(2, Count("[analytics] Cloud_Saved level=1"));

        // Moving the local stamp an hour ahead of the clock makes the next save write nothing, so
        // the snapshot keeps the old payload although credits changed to 300.
        PlayerPrefs.SetString("CloudTimeStamp", Stamp(DateTime.Now.AddHours(1)));
        Credits.Instance.Value = 300;
        CloudSaver.Instance.Save();
        Assert.Equal(payload, ReadCloud("p1", "DeadShellCloudSave.snapshot"));
    }

    [Fact]
    public void NewDeviceOfTheSameAccountAppliesTheCloudBeforeTheMapCards()
    {
        SignIn("p1:Alice");
        WriteCloud("p1", "CloudTimeStamp : " + Stamp(DateTime.Now) + " | PlayerProgressManager.CurrentRaidId : 5 | Credits.data : 900 | GlobalInventory.weapons : Rifle=1 | AccoundId : p1 | ");
        WriteCloud("p1", "old", "OldSave");
        StartGame();

        // The cloud's raid 5 is applied before the map cards are given. The scull id becomes 4,
        // and the Shotgun from those cards sits beside the cloud's Rifle. The other saved game,
        // OldSave, is deleted.
        Assert.Equal(5, PlayerProgressManager.Instance.CurrentRaidId);
        Assert.Equal(4, PlayerProgressManager.Instance.CurrentScullId);
        Assert.Equal(900, Credits.Instance.Value);
        Assert.True(GlobalInventory.Instance.haveWeapon(Weapon.WpType.Rifle));
        Assert.True(GlobalInventory.Instance.haveWeapon(Weapon.WpType.Shotgun));
        Assert.Equal(1, Count("[analytics] Cloud_Loaded level=5"));
        Assert.Null(ReadCloud("p1", "OldSave.snapshot"));
        Assert.True(Open<MainMenu>());
    }

    [Theory]
    [InlineData("CloudTimeStamp : {new} | Credits.data : 900 | AccoundId : p2 | ")]
    [InlineData("CloudTimeStamp : {new} | Credits.data : 900 | PlayerProgressManager.CurrentRaidId : 2 | ")]
    [InlineData("CloudTimeStamp : {old} | Credits.data : 900 | ")]
    [InlineData("Credits.data : 900 | PlayerProgressManager.CurrentRaidId : 4 | ")]
    public void CloudPayloadIsNotAppliedUnlessItPassesEveryCheck(string payload)
    {
        // Local state is account p1 at raid 3 with 100 credits and a stamp a minute old. Each row
        // differs from payloads accepted elsewhere: another account's id, a raid behind the local
        // 3, a stamp no newer than the local one, or no stamp at all. The status still reads
        // same-player, and credits and raid stay local.
        DateTime localStamp = DateTime.Now.AddMinutes(-1);
        PlayerPrefs.SetString("AccoundId", "p1");
        PlayerPrefs.SetInt("PlayerProgressManager.CurrentRaidId", 3);
        PlayerPrefs.SetString("CloudTimeStamp", Stamp(localStamp));
        PlayerPrefs.SetString("Credits.data", "100");
        SignIn("p1:Alice");
        WriteCloud("p1", payload.Replace("{new}", Stamp(DateTime.Now)).Replace("{old}", Stamp(localStamp)));
        StartGame();

        Assert.Equal(Integration.CloudIntegrationStatus.samePlayer, Integration.cloudIntegrationStatus);
        Assert.Equal("100", PlayerPrefs.GetString("Credits.data"));
        Assert.Equal(3, PlayerProgressManager.Instance.CurrentRaidId);
    }

    [Fact]
    public void AnotherAccountWithACloudSaveClearsTheLocalProgressAndLoadsIt()
    {
        // Local progress belongs to p1, but p2 signs in and has a cloud save. The game clears
        // local prefs and restarts, so the mercenaries lose Heavy and the launch count starts
        // again at 1. Then p2's raid 2 and 50 credits are loaded.
        PlayerPrefs.SetString("AccoundId", "p1");
        PlayerPrefs.SetString("AccountName", "Alice");
        PlayerPrefs.SetInt("PlayerProgressManager.CurrentRaidId", 3);
        PlayerPrefs.SetString("Mercenaries.data", "Trooper=1,Heavy=1");
        SignIn("p2:Bob");
        WriteCloud("p2", "CloudTimeStamp : " + Stamp(DateTime.Now) + " | PlayerProgressManager.CurrentRaidId : 2 | Credits.data : 50 | ");
        StartGame();

        Assert.Equal(1, Count("Clearing local progress and restarting"));
        Assert.Equal(Integration.CloudIntegrationStatus.samePlayer, Integration.cloudIntegrationStatus);
        Assert.Equal("p2", PlayerProfile.accountId);
        Assert.Equal(2, PlayerProgressManager.Instance.CurrentRaidId);
        Assert.Equal(50, Credits.Instance.Value);
        Assert.DoesNotContain("Heavy", PlayerPrefs.GetString("Mercenaries.data"));
        Assert.Equal(1, PlayerProfile.LaunchCount);
    }

    [Theory]
    [InlineData("yes", Integration.CloudIntegrationStatus.samePlayer, "p2", 1)]
    [InlineData("no", Integration.CloudIntegrationStatus.continueWithoutSaving, "p1", 3)]
    public void AnotherAccountWithoutACloudSaveIsAskedWhatToDo(string answer, Integration.CloudIntegrationStatus status, string owner, int raid)
    {
        // Here p2 has no cloud save, so a popup names both players and the game waits. Three
        // seconds later the status is still unknown and a save writes nothing. "yes" adopts p2 and
        // resets the raid to 1; "no" keeps p1 at raid 3 and continues without saving.
        PlayerPrefs.SetString("AccoundId", "p1");
        PlayerPrefs.SetString("AccountName", "Alice");
        PlayerPrefs.SetInt("PlayerProgressManager.CurrentRaidId", 3);
        SignIn("p2:Bob");
        Scenes.BuildLoadingScene();
        RunUntil(() => Open<DSPopup>());

        Assert.Contains("[popup] Cloud save\nThis device holds the progress of <color=#fed004ff>Alice</color>.\nYou signed in as <color=#fed004ff>Bob</color>", log.ToString());
        Run(3f);
        Assert.Equal(Integration.CloudIntegrationStatus.unknown, Integration.cloudIntegrationStatus);
        CloudSaver.Instance.Save();
        Assert.Null(ReadCloud("p2", "DeadShellCloudSave.snapshot"));
        Scenes.Input(answer);
        RunUntil(() => IntroShown);

        Assert.Equal(status, Integration.cloudIntegrationStatus);
        Assert.Equal(owner, PlayerProfile.accountId);
        Assert.Equal(raid, PlayerProgressManager.Instance.CurrentRaidId);
    }

    [Fact]
    public void DeletingRemovesEverySavedGameAndTheSaversLocalKeys()
    {
        SignIn("p1:Alice");
        WriteCloud("p1", "one");
        StartGame();
        CloudSaver.Instance.Save();
        WriteCloud("p1", "two", "OtherSave");

        // DeleteSnapshot removes every snapshot in the account's folder, both the one written by
        // Save and OtherSave.
        CloudSaver.Instance.DeleteSnapshot();
        Assert.Empty(Directory.GetFiles(Path.Combine(cloud, "p1"), "*.snapshot"));

        // DeleteAll removes the saver's prefs, such as the account id and the launch count, but
        // leaves Game.version.
        CloudSaver.Instance.DeleteAll();
        Assert.False(PlayerPrefs.HasKey("AccoundId") || PlayerPrefs.HasKey("Game.LaunchCount"));
        Assert.True(PlayerPrefs.HasKey("Game.version"));

        // Reset(true) drops the in-progress flag and marks the last operation as failed.
        CloudSaver.Instance.savingRightNow = true;
        CloudSaver.Instance.Reset(true);
        Assert.False(CloudSaver.Instance.savingRightNow);
        Assert.True(CloudSaver.Instance.errorOnLastOperation);
    }

    [Fact]
    public void AchievementsAreShownWhenSignedInAndOtherwiseTheSignInStarts()
    {
        StartGame();
        // Without an account, asking for achievements starts a sign-in. The failed sign-in line
        // therefore appears twice, once from startup and once from this call.
        Integration.Instance.ShowAchievementsUI();
        Assert.Equal(2, Count("SignIn IsSucceeded: False"));

        SignIn("p1:Alice");
        // Once an account exists, the first call does not show the screen yet and the second does.
        // Closing it shows one popup.
        Integration.Instance.ShowAchievementsUI();
        Assert.Equal(0, Count("[play games] shown achievements screen"));
        Integration.Instance.ShowAchievementsUI();
        Assert.Equal(1, Count("[play games] shown achievements screen"));
        Assert.Equal(1, Count("[popup shown] Achievements window closed"));
    }
}
