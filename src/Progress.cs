/*
 * Player progress stored in PlayerPrefs under CloudSaver keys: raid and skull ids, the account,
 * launch count, wallets, respawn and speed-up timers, spaceship state, quests and achievements.
 * Properties read prefs on each access, while other types cache them in Init or Load, and setters
 * write through at once. Times are read back with DateTime.FromBinary from long values kept in
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DeadShell
{
    public class PlayerProgressManager : Singleton<PlayerProgressManager>
    {
        public int CurrentRaidId
        {
            // Reads 1 when no raid has been saved.
            get { return PlayerPrefs.GetInt(CloudSaver.currentRaidId, 1); }
            set { PlayerPrefs.SetInt(CloudSaver.currentRaidId, value); }
        }

        public int CurrentScullId
        {
            // Reads -1 when no id has been saved.
            get { return PlayerPrefs.GetInt(CloudSaver.currentScullId, -1); }
            set { PlayerPrefs.SetInt(CloudSaver.currentScullId, value); }
        }
    }

    public static class PlayerProfile
    {
        public static bool firstLaunchAfterUpdate;
        public static bool firstLaunchAfterUpdate10140;
        public static bool firstLaunchAfterUpdate10153;
        public static bool firstLaunchAfterUpdate10220;

        public static string accountId
        {
            // An empty string when no account has been stored.
            get { return PlayerPrefs.GetString(CloudSaver.accountId, string.Empty); }
        }

        public static string accountName
        {
            get { return PlayerPrefs.GetString(CloudSaver.accountName, string.Empty); }
        }

        public static int LaunchCount
        {
            get { return PlayerPrefs.GetInt(CloudSaver.launchCount, 0); }
            set { PlayerPrefs.SetInt(CloudSaver.launchCount, value); }
        }

        /// <summary>
        /// Local progress now belongs to the signed-in account.
        /// </summary>
        public static void SetCurrentPlayer()
        {
            // Copies the integration's current id and display name, so accountId and accountName
            // report them from now on.
            PlayerPrefs.SetString(CloudSaver.accountId, Integration.CurrentId);
            PlayerPrefs.SetString(CloudSaver.accountName, Integration.CurrentDisplayName);
        }
    }

    /// <summary>
    /// A wallet kept in its string pref.
    /// </summary>
    public abstract class Wallet<T> : Singleton<T> where T : class, new()
    {
        /// <summary>
        /// The cached amount; it reads 0 until Init runs.
        /// </summary>
        private int value;

        protected abstract string Key { get; }

        public void Init()
        {
            // Anything that is not an integer leaves the amount at 0.
            int.TryParse(PlayerPrefs.GetString(Key, "0"), out value);
        }

        public int Value
        {
            get { return value; }
            set
            {
                this.value = value;
                // Written as a string, the form Init reads back.
                PlayerPrefs.SetString(Key, value.ToString());
            }
        }
    }

    public class Credits : Wallet<Credits>
    {
        protected override string Key { get { return CloudSaver.credits; } }
    }

    public class DNAs : Wallet<DNAs>
    {
        protected override string Key { get { return CloudSaver.dna; } }
    }

    public class Timers : Singleton<Timers>
    {
        private PrefsMap<Mercenarie.MercType, long> deathTimes;
        private DateTime speedUpEnd;

        public void Init()
        {
            // Each mercenary mapped to the binary DateTime of its death.
            deathTimes = new PrefsMap<Mercenarie.MercType, long>(CloudSaver.deathTimes);
            speedUpEnd = loadTimePref(CloudSaver.speedUpTime);
        }

        /// <summary>
        /// Seconds until a mercenary that died at its saved death time is back; 0 when it is alive.
        /// </summary>
        public int secondsTillRespawn(Mercenarie.MercType type)
        {
            long deathTime;
            // A mercenary with no saved death time is treated as alive.
            if (!deathTimes.TryGetValue(type, out deathTime))
                return 0;
            // RespawnTime comes from ParseAll, and it is 0 before that runs.
            int respawnTime = Mercenaries.Instance.GetAll().First(m => m.Type == type).RespawnTime;
            // A death at 12:00:00 with a respawn time of 300 gives 12:05:00; at 12:03:20.5 this
            // returns 100.
            return SecondsTill(DateTime.FromBinary(deathTime).AddSeconds(respawnTime));
        }

        public int speedTimeLeft
        {
            get { return SecondsTill(speedUpEnd); }
        }

        private static int SecondsTill(DateTime time)
        {
            // Past times clamp to 0, and Ceiling counts any part of a second as a whole one, so
            // 0.2 s left shows as 1.
            return Math.Max(0, (int)Math.Ceiling((time - DateTime.Now).TotalSeconds));
        }

        public static DateTime dateFromString(string value)
        {
            long binary;
            // A missing or unreadable value gives FromBinary(0), the earliest DateTime, so it
            // counts as long past and its timer reads 0.
            long.TryParse(value, out binary);
            return DateTime.FromBinary(binary);
        }

        public static DateTime loadTimePref(string key)
        {
            return dateFromString(PlayerPrefs.GetString(key, "0"));
        }
    }

    public class Spaceship : ConfigParser<Spaceship>
    {
        public enum SpaceshipState
        {
            Idle,
            Exploring
        }

        public SpaceshipState State { get; private set; }
        public DateTime FinishExplorationTime { get; private set; }

        public void Load()
        {
            SpaceshipState state;
            // A missing or unknown state leaves the default, Idle.
            Enum.TryParse(PlayerPrefs.GetString(CloudSaver.spaceship1), out state);
            State = state;
            FinishExplorationTime = Timers.loadTimePref(CloudSaver.spaceship2);
        }

        public void Clear()
        {
            // Resets the values in memory only; the prefs are left as they were.
            State = SpaceshipState.Idle;
            FinishExplorationTime = default(DateTime);
        }
    }

    public class Quests : ConfigParser<Quests>
    {
        public List<string> SavedProgress { get; private set; }

        public void Load()
        {
            // The three quest prefs in a fixed order, with an empty string for any that is
            // missing.
            SavedProgress = new[] { CloudSaver.quests1, CloudSaver.quests2, CloudSaver.quests3 }.Select(key => PlayerPrefs.GetString(key)).ToList();
        }
    }

    public class AchievManager : Singleton<AchievManager>
    {
        public List<string> Unlocked { get; private set; }

        public void Init()
        {
            // A comma-separated pref; an empty one gives an empty list.
            Unlocked = PlayerPrefs.GetString(CloudSaver.achiev).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// Forgets what Init loaded; the saved achievements stay.
        /// </summary>
        public void Clear()
        {
            Unlocked = null;
        }
    }
}
