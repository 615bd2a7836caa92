/*
 * Mirrors a chosen set of PlayerPrefs entries into one Google Play Games snapshot and restores
 * them from it. Init builds the key lists and starts an asynchronous snapshot listing that records
 * whether the named save exists and removes every other snapshot. Load needs that result, and Save
 * and Load both need the lists. Save flattens the keys into "key : value | " text with a timestamp
 * and raid id first; Load reads that text back through parseLoad, which can reject the whole
 * payload on an account, raid or timestamp mismatch before writing anything. After an accepted
 * load, refreshEverything makes game singletons reread PlayerPrefs, and static and instance flags
 * expose the progress of the asynchronous calls.
 */
using DeadShell;
using DeadShell.Analytics;
using SA.Android.GMS.Games;
using SA.Android.GMS.Common;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace DeadShell {
    public class CloudSaver : Singleton<CloudSaver> {
        /// <summary>
        /// Read only by Init: when true, one string key per mercenary type is added, so it must be
        /// set before Init runs for Save to include those keys.
        /// </summary>
        public static bool includeMercsPersonalData = true;

        /// <summary>
        /// Each constant is both a PlayerPrefs key and the key name written into the cloud text, so
        /// changing a string strands values already stored locally or in the cloud under the old
        /// name. accountId is the only key that parseLoad compares with the signed-in player.
        /// </summary>
        public const string accountId = "AccoundId";
        /// <summary>
        /// accountName is in none of the three key lists, so Save never sends it and DeleteAll
        /// never removes it.
        /// </summary>
        public const string accountName = "AccountName";

        public const string weapons = "GlobalInventory.weapons";
        public const string levels = "GlobalInventory.levels";

        public const string credits = "Credits.data";
        public const string dna = "DNA.data";

        public const string inventory1 = "GlobalInventory.data1";
        public const string inventory2 = "GlobalInventory.data2";
        public const string mercUnlocks = "Mercenaries.data";

        public const string mercsData = "GlobalInventory.data4";

        public const string equipped = "GlobalInventory.equipped";

        public const string monsters1 = "Monsters.data";
        public const string monsters2 = "Monsters.data2";

        public const string achiev = "AchievManager.data1";

        public const string quests1 = "Quests.data1";
        public const string quests2 = "Quests.data2";
        public const string quests3 = "Quests.data3";

        public const string deathTimes = "Timers.deathTimes";
        public const string doubleExpTime = "Timers.doubleExpTime";
        public const string speedUpTime = "Timers.speedUpTime";
        public const string speedUpCacheTime = "Timers.lastSpeedUpCacheTime";

        public const string map1 = "WorldMapController.data1";
        public const string map2 = "WorldMapController.data2";
        public const string map3 = "WorldMapController.data3";
        public const string points = "WorldMapController.data4";
        public const string mapMenu = "WorldMapMenu.data";

        public const string spaceship1 = "Spaceship.data1";
        public const string spaceship2 = "Spaceship.data2";
        public const string spaceship3 = "Spaceship.data3";

        public const string locations = "Locations.data";

        public const string lastDailyRewardTime = "DailyRewards.data1";

        /// <summary>
        /// cloudTimeStamp is in no key list: Save writes it explicitly as the first pair, and on
        /// load insert stores it as a plain string, which is the same ToBinary text the
        /// currentTimeStamp setter writes.
        /// </summary>
        public const string cloudTimeStamp = "CloudTimeStamp";

        public const string totalRoomsExplored = "StatManager.TotalRoomsExplored";
        public const string totalKills = "StatManager.TotalKills";
        public const string totalQuests = "StatManager.TotalQuests";
        public const string totalCasesOpened = "StatManager.TotalCasesOpened";

        public const string premuimGoldBoxes = "Game.PremuimGoldBoxes";
        public const string currentScullId = "PlayerProgressManager.CurrentScullId";
        /// <summary>
        /// Save writes currentRaidId second, and parseLoad compares it so that a payload with a
        /// lower raid id does not replace further local progress.
        /// </summary>
        public const string currentRaidId = "PlayerProgressManager.CurrentRaidId";

        public const string updateDnaRewarded = "UpdateDnaRewarded";
        public const string updateGoldRewarded = "UpdateGoldRewarded";
        public const string endlessEnergy = "EndlessEnergy";
        public const string adsLocked = "AdsLocked";
        public const string gameWasRated = "GameWasRated";

        public const string nextDailyRewardId = "DailyRewards.data2";

        public const string launchCount = "Game.LaunchCount";

        public const string upd10100 = "FirstLaunchAfrerUpdate1.1";
        public const string upd10130 = "FirstLaunchAfrerUpdate1.1.30";
        public const string upd10140 = "FirstLaunchAfrerUpdate1.1.40";
        public const string upd10153 = "FirstLaunchAfrerUpdate1.1.53";
        public const string upd10220 = "FirstLaunchAfrerUpdate1.2.20";
        public const string InitialVersionUser = "InitialVersionUser";
        public const string UnlockedAll = "UnlockedAll";
        public const string tutorialUltra = "TutorialUltra.passed";
        public const string tutorialSwapWeapon = "TutorialSwapWeapon.passed";
        public const string purchasesTotal = "PurchasesThisInstall";

        /// <summary>
        /// The two volume keys are the only float keys; refreshEverything pushes their values into
        /// SoundManager.
        /// </summary>
        public const string musicVolume = "SoundManager.MusicVolume";
        public const string soundVolume = "SoundManager.SoundVolume";

        /// <summary>
        /// The three lists decide which PlayerPrefs getter Save uses and which setter insert uses.
        /// They stay null until Init runs.
        /// </summary>
        private List<string> stringKeys;
        private List<string> intKeys;
        private List<string> floatKeys;

        /// <summary>
        /// Set by the callback of Init's snapshot listing. checkedCloudSavesAvailability becomes
        /// true when the listing returns, whether or not it succeeded, and
        /// cloudSaveAvailableOnStart becomes true only when a snapshot titled cloudName was found.
        /// Load does nothing while cloudSaveAvailableOnStart is false.
        /// </summary>
        public static bool cloudSaveAvailableOnStart = false;
        public static bool checkedCloudSavesAvailability = false;
        /// <summary>
        /// Lets Load show its final popup only for the first result it receives.
        /// </summary>
        public static bool firstCloudResultLoaded = false;

        /// <summary>
        /// True after the last Load opened the snapshot and false after a failed open; it does not
        /// say whether parseLoad accepted the data.
        /// </summary>
        public static bool cloudSuccessfullyLoaded = false;

        /// <summary>
        /// Title used both to open the snapshot and to decide in Init which snapshots to keep.
        /// </summary>
        private string cloudName = "DeadShellCloudSave";

        /// <summary>
        /// Save emits each pair as key, smallSeparator, value, bigSeparator. A value that contains
        /// either separator is split differently by parseLoad.
        /// </summary>
        private string bigSeparator = " | ";
        private string smallSeparator = " : ";

        /// <summary>
        /// Unlike the other two flags, this one has a public setter, so code outside this class can
        /// change it.
        /// </summary>
        public bool savingRightNow { get; set; }
        public bool loadingRightNow { get; private set; }
        public bool errorOnLastOperation { get; private set; }

        private string lastCloudMessage = string.Empty;

        /// <summary>
        /// Sets every static availability flag and every busy and error flag to false, so Load
        /// stays inert until Init's listing runs again. The key lists are kept.
        /// </summary>
        public void Clear() {
            cloudSaveAvailableOnStart = checkedCloudSavesAvailability = firstCloudResultLoaded = cloudSuccessfullyLoaded = false;

            savingRightNow = loadingRightNow = errorOnLastOperation = false;
        }

        /// <summary>
        /// Builds the key lists, then lists snapshots asynchronously. The callback runs later, so
        /// cloudSaveAvailableOnStart is still false when Init returns. Calling Init again rebuilds
        /// the lists and repeats the listing.
        /// </summary>
        public void Init() {
            Debug.Log("Cloud Saver Init !!!!");

            stringKeys = new List<string>() {
                CloudSaver.accountId,
                CloudSaver.weapons, CloudSaver.levels,
                CloudSaver.credits, CloudSaver.dna,
                CloudSaver.inventory1, CloudSaver.inventory2, CloudSaver.mercUnlocks,
                CloudSaver.mercsData,
                CloudSaver.equipped,
                CloudSaver.monsters1, CloudSaver.monsters2,
                CloudSaver.achiev,
                CloudSaver.doubleExpTime,
                CloudSaver.speedUpTime, CloudSaver.speedUpCacheTime,
                CloudSaver.quests1, CloudSaver.quests2, CloudSaver.quests3,
                CloudSaver.deathTimes,
                CloudSaver.map1, CloudSaver.map2, CloudSaver.map3, CloudSaver.points, CloudSaver.mapMenu,
                CloudSaver.spaceship1, CloudSaver.spaceship2, CloudSaver.spaceship3,
                CloudSaver.locations,
                CloudSaver.lastDailyRewardTime
            };

            // Keys take the form GlobalInventory.<type in lower case>; a type that prints as
            // Sniper gives GlobalInventory.sniper.
            if (includeMercsPersonalData) {
                foreach (var merc in Mercenaries.Instance.GetAll()) {
                    stringKeys.Add("GlobalInventory." + merc.Type.ToString().ToLower());
                }
            }

            intKeys = new List<string>() {
                CloudSaver.totalRoomsExplored,
                CloudSaver.totalKills,
                CloudSaver.totalQuests,
                CloudSaver.totalCasesOpened,
                CloudSaver.premuimGoldBoxes,
                CloudSaver.currentScullId,
                CloudSaver.currentRaidId,
                CloudSaver.updateDnaRewarded,
                CloudSaver.updateGoldRewarded,
                CloudSaver.endlessEnergy,
                CloudSaver.adsLocked,
                CloudSaver.gameWasRated,
                CloudSaver.nextDailyRewardId,
                CloudSaver.launchCount,
                CloudSaver.upd10100,
                CloudSaver.upd10130,
                CloudSaver.upd10140,
                CloudSaver.upd10153,
                CloudSaver.upd10220,
                CloudSaver.InitialVersionUser,
                CloudSaver.UnlockedAll,
                CloudSaver.tutorialSwapWeapon,
                CloudSaver.tutorialUltra,
                CloudSaver.purchasesTotal
            };

            floatKeys = new List<string>() { CloudSaver.musicVolume, CloudSaver.soundVolume };

            DSPopup.CreateSystem("Cloud Saver Init", "AN_Games.GetSnapshotsClient().Load()", false);

            var client = AN_Games.GetSnapshotsClient();
            client.Load(result => {
                // Set before the success check, so this flag means the listing finished, not that
                // it succeeded.
                checkedCloudSavesAvailability = true;
                if (result.IsSucceeded) {
                    Debug.Log("Load Snapshots Succeeded, count: " + result.Snapshots.Count);
                    foreach (var meta in result.Snapshots) {
                        PrintMeta(meta);

                        DSPopup.CreateSystem(meta.Title, "cloud meta description:\n" + meta.Description, false);

                        // Every snapshot with another title is deleted, which leaves at most the
                        // named save. Deletions run asynchronously, and their results are only
                        // logged.
                        if (meta.Title.Equals(cloudName)) {
                            cloudSaveAvailableOnStart = true;
                            DSPopup.CreateSystem(cloudName, "there is cloud save " + cloudName + " available for this user " + Integration.CurrentDisplayName + "\nCloudSaver.cloudSaveAvailableOnStart=" + cloudSaveAvailableOnStart, false);
                        } else {
                            client.Delete(meta, deleteResult => {
                                if(deleteResult.IsSucceeded) {
                                    Debug.Log("deleteResult.SnapshotId: " + deleteResult.SnapshotId);
                                } else {
                                    Debug.Log(deleteResult.Error.FullMessage);
                                }
                            });
                        }
                    }

                    // Reached only when the listing succeeded.
                    Integration.Instance.checkNames();
                }

                else Debug.Log("Load Snapshots Failed: " + result.Error.FullMessage);
                // Shown for both outcomes, after cloudSaveAvailableOnStart has its final value for
                // this listing.
                DSPopup.CreateSystem("checkedCloudSavesAvailability", "CloudSaver.cloudSaveAvailableOnStart " + cloudSaveAvailableOnStart.ToString(), true);
            });
        }

        /// <summary>
        /// Writes the snapshot metadata fields to the log; it has no other effect.
        /// </summary>
        private void PrintMeta(AN_SnapshotMetadata meta) {
            Debug.Log("meta.CoverImageUri: " + meta.CoverImageUri);
            Debug.Log("meta.Title: " + meta.Title);
            Debug.Log("meta.Description: " + meta.Description);
            Debug.Log("meta.DeviceName: " + meta.DeviceName);
            Debug.Log("meta.PlayedTime: " + meta.PlayedTime);
            Debug.Log("meta.ProgressValue: " + meta.ProgressValue);

            Debug.Log("------------------------------------------------");
        }

        /// <summary>
        /// Each guard returns silently and leaves the busy and error flags unchanged.
        /// </summary>
        public void Load(bool forced = false) {
            if (!InternetChecker.InternetIsON) return;
            if (!Integration.cloudEnabled) return;
            if (!cloudSaveAvailableOnStart) return;

            loadingRightNow = true;
            errorOnLastOperation = false;

            var client = AN_Games.GetSnapshotsClient();

            // Passes false for the create-if-missing flag that Save sets to true, so Load does not
            // create an empty snapshot.
            client.Open(cloudName, false, AN_SnapshotsClient.ResolutionPolicy.LAST_KNOWN_GOOD, result => {
                if (result.IsSucceeded) {
                    // Set as soon as the open succeeds, before parseLoad decides whether to apply
                    // the data.
                    cloudSuccessfullyLoaded = true;
                    Debug.Log("We have snapshot, reading data...");
                    var snapshot = result.Data;

                    // The bytes are decoded with the platform default encoding before parsing.
                    var loadedDataArray = snapshot.ReadFully();
                    string loadedString = System.Text.Encoding.Default.GetString(loadedDataArray);

                    Debug.Log("Snapshot data: " + loadedString);
                    Debug.Log("Snapshot progress: " + snapshot.GetMetadata().ProgressValue);
                    Debug.Log("Snapshot played time: " + snapshot.GetMetadata().PlayedTime);


                    DSPopup.CreateSystem("Loaded: " + snapshot.GetMetadata().Title + " " + cloudSuccessfullyLoaded, loadedString, false);

                    // parseLoad may reject the payload and return without changes; the analytics
                    // event and the commit below run in either case.
                    parseLoad(loadedString);

                    Singleton<AnalyticsWrapper>.Instance.LogEvent(Events.Cloud_Loaded, new Dictionary<string, object> { { "level", PlayerProgressManager.Instance.CurrentRaidId } });

                    // Commits with an empty change, which closes the snapshot without altering its
                    // metadata.
                    client.CommitAndClose(snapshot, AN_SnapshotMetadataChange.EMPTY_CHANGE, commitResult => {
                        if (commitResult.IsSucceeded) {
                            PrintMeta(commitResult.Metadata);
                        } else {
                            Debug.Log("CommitAndClose Snapshots Failed: " + commitResult.Error.FullMessage);
                        }
                    });
                } else {
                    cloudSuccessfullyLoaded = false;
                    errorOnLastOperation = true;
                    Debug.Log("Open Snapshots Failed: " + result.Error.FullMessage);
                }

                // The flags are updated for both outcomes, and loadingRightNow is cleared last.
                if (!firstCloudResultLoaded)
                    DSPopup.CreateSystem("Loaded Cloud", "Level : " + PlayerProgressManager.Instance.CurrentRaidId, true);
                firstCloudResultLoaded = true;

                loadingRightNow = false;
            });
        }

        /// <summary>
        /// Works in two passes. A scan collects the pairs and may reject the whole payload, and
        /// only if a timestamp was seen and nothing was rejected does the apply pass run. Checks
        /// happen in token order, and Save writes the timestamp and raid id first, so those two are
        /// checked before the other keys in a payload that Save produced.
        /// </summary>
        private void parseLoad(string message) {
            // For "CloudTimeStamp : 123 | Key : v | " the split gives "CloudTimeStamp : 123", "Key
            // : v" and a trailing empty token. The empty token splits into one part and is
            // skipped.
            var tokens = message.Split(new string[] { bigSeparator }, StringSplitOptions.None);
            List<KeyValuePair<string, string>> metaPrefs = new List<KeyValuePair<string, string>>();
            bool timestampFound = false;
            DateTime loadedStamp = DateTime.MinValue;

            if (tokens.Length > 0) {
                foreach (var token in tokens) {
                    var parts = token.Split(new string[] { smallSeparator }, StringSplitOptions.None);
                    if (parts.Length > 1) {
                        // Parts are paired two at a time. A token with three parts, such as one
                        // whose value contains " : ", keeps only its first two parts.
                        for (int i = 0; i < parts.Length - 1; i += 2) {
                            var key = parts[i];
                            var value = parts[i + 1];
                            metaPrefs.Add(new KeyValuePair<string, string>(key, value));

                            // A payload whose account id differs from the signed-in id is dropped
                            // whole, even when earlier pairs already passed.
                            if (key == CloudSaver.accountId) {
                                if (!Integration.CurrentId.Equals(value)) {
                                    Debug.Log("PARSELOAD: Это сохранение принадлежит другому игроку. Не применяем" + value);
                                    return;
                                }
                            }

                            if (key == CloudSaver.currentRaidId) {
                                Debug.Log("PARSELOAD: !currentRaidId! в загруженном сохранении " + value);
                                // When the value fails to parse, TryParse sets loadedRaid to 0,
                                // which rejects the payload whenever the local raid id is
                                // positive. Equal ids pass; a cloud id of 3 against a local id of
                                // 5 is rejected.
                                int loadedRaid = 1;
                                int.TryParse(value, out loadedRaid);
                                if (loadedRaid < PlayerProgressManager.Instance.CurrentRaidId)
                                    return;
                            }

                            // Only the first timestamp is checked. The cloud stamp must be
                            // strictly newer than the local one unless the local stamp has zero
                            // ticks, so a stamp equal to the one this device last wrote is
                            // rejected.
                            if (key == CloudSaver.cloudTimeStamp && !timestampFound) {
                                timestampFound = true;
                                var cloudTimeStamp = Timers.dateFromString(value);
                                var currentStamp = currentTimeStamp;
                                if (cloudTimeStamp.Ticks > currentStamp.Ticks || currentStamp.Ticks == 0) {
                                    Debug.Log("PARSELOAD: все хорошо. можно продолжать");
                                    // The local stamp is moved forward only once the whole
                                    // payload has passed, so a rejected payload leaves it as it is.
                                    loadedStamp = cloudTimeStamp;
                                } else {
                                    Debug.Log("PARSELOAD: загруженная версия старее той, что уже была отправлена из данной версии. Не применяем!");
                                    DSPopup.CreateSystem("Cloud Load Conflict", "Data timestamp conflict\ncloud time:\n" + cloudTimeStamp.ToLongDateString() + "\nless or equal than current:\n" + currentStamp.ToLongDateString(), false);
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            // A payload without any timestamp is ignored entirely.
            if (!timestampFound)
                return;
            // The local stamp advances before the pairs are written. Because the insert loop then
            // writes the cloud timestamp pair, the local value ends as that raw text.
            currentTimeStamp = loadedStamp;

            // Every collected pair is written, including keys absent from the lists, which insert
            // stores as strings. When a key appears twice, the last value wins.
            foreach (var pair in metaPrefs) {
                this.insert(pair.Key, pair.Value);
            }

            // Must follow the writes so that the singletons reread the new values.
            refreshEverything();

            Debug.Log("CLOUDSAVER: Cloud Loaded." +
                      " Credits " + Credits.Instance.Value +
                      "\n raid id = " + PlayerProgressManager.Instance.CurrentRaidId);

            // Flushes the written PlayerPrefs to disk.
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Makes each game singleton reload its state from PlayerPrefs. Load calls it through
        /// parseLoad, and it is public for other callers.
        /// </summary>
        public void refreshEverything() {
            Credits.Instance.Init();
            DNAs.Instance.Init();

            GlobalInventory.Instance.Init();
            // Assigning GoldBoxes to itself runs its setter with the current value.
            GlobalInventory.Instance.GoldBoxes = GlobalInventory.Instance.GoldBoxes;

            Timers.Instance.Init();
            Mercenaries.Instance.Load();

            GlobalInventory.Instance.LoadPrevouslyEquippedWeapons();

            Spaceship.Instance.Load();

            Quests.Instance.Load();

            // Volumes default to 1 when their keys are absent. The step is skipped when no
            // SoundManager instance exists.
            if (SoundManager.Instance != null) {
                SoundManager.Instance.MusicVolume = PlayerPrefs.GetFloat(CloudSaver.musicVolume, 1);
                SoundManager.Instance.SoundVolume = PlayerPrefs.GetFloat(CloudSaver.soundVolume, 1);
            }
        }


        /// <summary>
        /// Local record of the last stamp written or accepted. The setter stores DateTime.ToBinary
        /// text, which is the same form Save puts into the cloud text; the getter reads it through
        /// Timers.loadTimePref.
        /// </summary>
        private System.DateTime currentTimeStamp {
            get {
                return Timers.loadTimePref(CloudSaver.cloudTimeStamp);
            }
            set {
                PlayerPrefs.SetString(CloudSaver.cloudTimeStamp, value.ToBinary().ToString());
            }
        }

        /// <summary>
        /// The guards run in this order: connectivity, cloud switch, clock, account. The open and
        /// commit finish asynchronously, and savingRightNow is cleared in their callbacks.
        /// </summary>
        public void Save() {
            if (!InternetChecker.InternetIsON) return;
            if (!Integration.cloudEnabled) return;

            errorOnLastOperation = false;

            // Save can run before Init; in that case it starts Init here, which also starts Init's
            // snapshot listing.
            if (stringKeys == null) {
                this.Init();
            }

            var lastMessageStamp = currentTimeStamp;
            // If the device clock reads earlier than the stored stamp, for example after the clock
            // was set back, nothing is saved, because the new stamp would be older than the stored
            // one.
            if (DateTime.Now.Ticks < lastMessageStamp.Ticks) {
                Debug.Log("Local time  <<< cloud time stamp.  NOT SAVING");
                savingRightNow = false;
                return;
            }

            if(!Integration.CurrentId.Equals(PlayerProfile.accountId)) {
                Debug.Log("Это сохранение принадлежит другому игроку. Не сохраняем");
                return;
            }

            savingRightNow = true;

            // The stamp is stored locally before the upload. If the upload then fails, the local
            // stamp is already advanced, and parseLoad rejects any cloud copy that is not newer
            // than it.
            currentTimeStamp = DateTime.Now;

            // The timestamp and raid id come first, so the text begins "CloudTimeStamp : <binary>
            // | PlayerProgressManager.CurrentRaidId : 5 | " for raid 5.
            string message = cloudTimeStamp + separate(currentTimeStamp.ToBinary().ToString());
            message += currentRaidId + separate(PlayerProgressManager.Instance.CurrentRaidId.ToString());

            // Only keys present in PlayerPrefs are sent, each read with the getter matching its
            // list. Keys that are absent are left untouched on load.
            foreach (var key in this.floatKeys) {
                if (PlayerPrefs.HasKey(key))
                    message += key + separate(PlayerPrefs.GetFloat(key).ToString());
            }

            foreach (var key in this.stringKeys) {
                if (PlayerPrefs.HasKey(key))
                    message += key + separate(PlayerPrefs.GetString(key));
            }

            foreach (var key in this.intKeys) {
                if (PlayerPrefs.HasKey(key))
                    message += key + separate(PlayerPrefs.GetInt(key).ToString());
            }

            DSPopup.CreateSystem("To the Cloud", message, false);

            var client = AN_Games.GetSnapshotsClient();
            // Passing true creates the named snapshot if it does not exist yet.
            client.Open(cloudName, true, AN_SnapshotsClient.ResolutionPolicy.LAST_KNOWN_GOOD, result => {
                if (result.IsSucceeded) {
                    Debug.Log("We have snapshot, reading data...");
                    var snapshot = result.Data;

                    // The progress value goes up by one on each successful save; 7 read here is
                    // committed as 8.
                    var progress = snapshot.GetMetadata().ProgressValue;

                    Debug.Log("Snapshot progress: " + snapshot.GetMetadata().ProgressValue);

                    // Write data
                    Debug.Log("Writing data...");

                    byte[] data = message.ToBytes();

                    snapshot.WriteBytes(data);

                    var metaChange = new AN_SnapshotMetadataChange.Builder().SetProgressValue(++progress).Build();

                    // savingRightNow is cleared before the outcome is checked, so it is false
                    // after both success and failure.
                    client.CommitAndClose(snapshot, metaChange, commitResult => {
                        savingRightNow = false;
                        if (commitResult.IsSucceeded) {
                            PrintMeta(commitResult.Metadata);
                            Singleton<AnalyticsWrapper>.Instance.LogEvent(Events.Cloud_Saved, new Dictionary<string, object> { { "level", PlayerProgressManager.Instance.CurrentRaidId } });
                        } else {
                            Debug.Log("CommitAndClose Snapshots Failed: " + commitResult.Error.FullMessage);
                            errorOnLastOperation = true;
                        }
                    });


                } else {
                    Debug.Log("Open Snapshots Failed: " + result.Error.FullMessage);
                    // On open failure, the busy flag is cleared here because no commit callback
                    // will run.
                    savingRightNow = false;
                    errorOnLastOperation = true;
                }
            });
        }

        /// <summary>
        /// Wraps its argument as " : value | ", so key plus separate(v) yields one complete pair
        /// with its trailing separator.
        /// </summary>
        private string separate(string key) {
            return smallSeparator + key + bigSeparator;
        }

        /// <summary>
        /// Picks the PlayerPrefs type by list membership: int first, then float, otherwise string.
        /// A value that fails to parse is stored as 0. The lists must already be built.
        /// </summary>
        private string insert(string key, string value) {
            int intVal = 0;
            float floatVal = 0f;

            if (intKeys.Contains(key)) {
                int.TryParse(value, out intVal);
                PlayerPrefs.SetInt(key, intVal);
            }
            else if (floatKeys.Contains(key)) {
                float.TryParse(value, out floatVal);
                PlayerPrefs.SetFloat(key, floatVal);
            }
            else {
                PlayerPrefs.SetString(key, value);
            }

            return key;
        }


        /// <summary>
        /// Deletes every listed snapshot, including cloudName, which Init keeps. The
        /// cloudSaveAvailableOnStart flag is not changed here.
        /// </summary>
        public void DeleteSnapshot() {
            var client = AN_Games.GetSnapshotsClient();
            client.Load(result => {
                if (result.IsSucceeded) {
                    if (result.Snapshots.Count == 0) {
                        Debug.LogWarning("There are no spanpshot's. Can't test delete action");
                        return;
                    }

                    foreach (var meta in result.Snapshots) {
                        client.Delete(meta, deleteResult => {
                            if (deleteResult.IsSucceeded) {
                                Debug.Log("deleteResult.SnapshotId: " + deleteResult.SnapshotId);
                            } else {
                                Debug.Log(deleteResult.Error.FullMessage);
                            }
                        });
                    }
                }
            });
        }

        /// <summary>
        /// Clears only the busy flags and sets errorOnLastOperation to the argument; the static
        /// availability flags are untouched.
        /// </summary>
        public void Reset(bool error = false) {
            savingRightNow = loadingRightNow = false;
            errorOnLastOperation = error;
        }

        /// <summary>
        /// Removes only the local PlayerPrefs entries named in the lists, not the snapshot, and the
        /// lists must already have been built by Init. The timestamp key is in no list, so it
        /// remains.
        /// </summary>
        public void DeleteAll() {
            foreach (var key in this.floatKeys) {
                PlayerPrefs.DeleteKey(key);
            }
            foreach (var key in this.stringKeys) {
                PlayerPrefs.DeleteKey(key);
            }
            foreach (var key in this.intKeys) {
                PlayerPrefs.DeleteKey(key);
            }
        }

    }

}
