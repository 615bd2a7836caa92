/*
 * Acts as the scene's entry point. Awake wires ad and screen events, records the game version,
 * publishes the static instance and picks a start type from the player's current raid id. Start
 * then either opens the main menu or builds the first raid directly. A raid lives in one
 * RaidSession created by InitSession, which GetRaidData, StartSession and EndSession all read, so
 * InitSession must run first. Rewarded-video callbacks toggle a loading overlay and a waiting
 * flag. On pause it saves preferences and schedules reminder notifications, and on resume it
 * starts a delayed cloud load.
 */
using UnityEngine; using DeadShell.AttackScene; using System; using System.Collections; using System.Collections.Generic; using System.Text; using System.Linq; using DG.Tweening;
using UnityEngine.SceneManagement;
namespace DeadShell
{
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// Returns null until Awake has run on the scene's instance.
        /// </summary>
        public static GameManager Instance { get { return instance; } }
        [SerializeField]
        private MenuManager menuManager;
        [SerializeField]
        private AdsManager adsManager;
        [SerializeField]
        private ScreenManager screenManager;
        [SerializeField]

        private GameObject fpsDebugLabel;
        private static GameManager instance;
        /// <summary>
        /// True between the ad manager's video-start and video-ended callbacks, while LoadingAdMenu
        /// is shown.
        /// </summary>
        public bool IsRewardVideoShowWaiting { get; private set; }
        /// <summary>
        /// Null until InitSession or StartFirstRaid runs; the three session methods below
        /// dereference it without a check and throw NullReferenceException before that.
        /// </summary>
        private RaidSession raidSession;
        public RaidData GetRaidData()
        {
            return raidSession.Data;
        }
        public void InitSession(RaidData data)
        {
            // Replaces any earlier session without calling End on it; the new session receives the
            // screen and menu managers.
            raidSession = new RaidSession(data, screenManager, menuManager);
        }
        public void StartSession()
        {
            raidSession.Start();
        }
        public void EndSession()
        {
            raidSession.End();
        }


        void Awake()
        {
            // Each handler is removed before it is added, so running Awake again on the same
            // managers cannot subscribe it twice; OnDestroy undoes the same three subscriptions.
            adsManager.OnRewardedVideoStart -= OnRewardedVideoStart;
            adsManager.OnRewardedVideoEnded -= OnRewardedVideoEnded;
            adsManager.OnRewardedVideoStart += OnRewardedVideoStart;
            adsManager.OnRewardedVideoEnded += OnRewardedVideoEnded;
            screenManager.ScreenDeactivated -= OnScreenDeactivated;
            screenManager.ScreenDeactivated += OnScreenDeactivated;

            PlayerPrefs.SetString("Game.version", BuildConfiguration.CurrentVersion);
            instance = this;
            // Raid id 1 selects the first-raid path and any other id starts normally; the field is
            // static, so OnScreenDeactivated reads the same choice later.
            if (Singleton<PlayerProgressManager>.Instance.CurrentRaidId == 1)
                startType = GameStartType.FirstRaid;
            else
                startType = GameStartType.NormalStart;
            if (BuildConfiguration.Release)
                fpsDebugLabel.SetActive(false);
            SingletonMonoBehaviour<SoundManager>.Instance.PlayMusic();
        }

        void Start()
        {
            // Also re-reads the raid id, so the first raid is built only when startType is
            // FirstRaid and the id is still 1 or less.
            if (startType == GameStartType.NormalStart || Singleton<PlayerProgressManager>.Instance.CurrentRaidId > 1)
                NormalStart();
            else
                StartFirstRaid();
        }
        /// <summary>
        /// Starts with an empty delegate so Invoke in Update never hits a null event; subscribers
        /// are called once per frame.
        /// </summary>
        public static event Action Updated = delegate { };

        void Update()
        {
            Updated.Invoke();
        }

        void OnDestroy()
        {
            adsManager.OnRewardedVideoStart -= OnRewardedVideoStart;
            adsManager.OnRewardedVideoEnded -= OnRewardedVideoEnded;
            screenManager.ScreenDeactivated -= OnScreenDeactivated;
        }
        public static GameStartType startType;

        public void NormalStart()
        {
            menuManager.OpenMenu<MainMenu>();
        }

        public void StartFirstRaid()
        {
            // First throws InvalidOperationException if no location has id 1 or no mercenary is a
            // Trooper.
            Location firstLocation = Singleton<Locations>.Instance.GetAll().First(l => l.Id == 1);
            Mercenarie troopMerc = Singleton<Mercenaries>.Instance.GetAll().First(m => m.Type == Mercenarie.MercType.Trooper);
            List<Pair<float, Monster>> enemies = new List<Pair<float, Monster>>();
            Singleton<Mercenaries>.Instance.EquipStartWeapon(troopMerc.Type,true);
            // Builds three enemies, each from the weighted random pick among unlocked monster
            // types and paired with 100; a type may repeat, and First throws if no monster matches
            // the drawn type.
            for (int i = 0; i < 3; i++)
            {
                Monster.MnType rndMonster = Singleton<Monsters>.Instance.GetRandomUnlockedMonsterTypeConsideringWeight();
                enemies.Add(new Pair<float, Monster>(100, Singleton<Monsters>.Instance.GetAll().First(m => m.Type == rndMonster)));
            }
            // The session must exist before the next line, which changes its data.
            InitSession(new RaidData(firstLocation, troopMerc, enemies));
            raidSession.Data.UseVideoAdsForReload();
            // Marks the tutorial as passed as soon as the first raid is set up, before it is
            // played.
            PlayerPrefs.SetInt("Tutorial1.passed", 1);
            menuManager.OpenMenu<LoadingMapMenu>();
        }

        void OnScreenDeactivated(CommonScreen screen)
        {
            // Only the intro screen's closing matters here; unlike Start, this branch looks at
            // startType alone and not at the raid id.
            if (screen is IntroScreen)
            {
                SingletonMonoBehaviour<SoundManager>.Instance.PlayMusic();
                if (startType == GameStartType.NormalStart)
                    NormalStart();
                else
                    StartFirstRaid();
            }
        }

		public static event Action<bool> Paused = delegate { };

        void OnRewardedVideoStart()
        {
            IsRewardVideoShowWaiting = true;
            menuManager.OpenMenuSavingOthers<LoadingAdMenu>();
        }

        void OnRewardedVideoEnded(bool isSuccess)
        {
            // Runs on success and failure alike; isSuccess is not used.
            menuManager.CloseMenu<LoadingAdMenu>();
            IsRewardVideoShowWaiting = false;
        }



        public void OnApplicationPause(bool pause)
        {
            Debug.Log("Application pause " + pause + " on " + Time.time + " seconds");
            // Clears every scheduled notification on both pause and resume, so pausing schedules a
            // fresh set and resuming leaves none pending.
            NotificationManager.CancelAllNotifications();
            if (pause == true)
            {
                PlayerPrefs.Save();
                SendNotifications();
            }
            else
            {
                // On resume the cloud load waits one second through a DOTween delayed call instead
                // of running inside the pause callback.
                DOVirtual.DelayedCall(1.0f, () =>
                {
                    Singleton<CloudSaver>.Instance.Load(forced: false);
                });
            }
        }
        void OnApplicationQuit()
        {
            Debug.Log("Application ending on " + Time.time + " seconds");
        }

        void SendNotifications()
        {
            Debug.Log("<color=cyan> Send Notifications </color>");
            // Nothing is scheduled, not even the launch reminders, when notifications are
            // disabled.
            if (NotificationManager.IsEnabled == false)
                return;

            TimeSpan day = TimeSpan.FromDays(1);

            NotificationManager.SendNotification("notification.launchreminder_1day", day);
            // Reminders fire 1, 3, 7 and 14 days after the pause, each built from the one-day
            // span.
            NotificationManager.SendNotification("notification.launchreminder_3day", TimeSpan.FromTicks(day.Ticks * 3));
            NotificationManager.SendNotification("notification.launchreminder_7day", TimeSpan.FromTicks(day.Ticks * 7));
            NotificationManager.SendNotification("notification.launchreminder_14day", TimeSpan.FromTicks(day.Ticks * 14));

            if (Singleton<Spaceship>.Instance.State == Spaceship.SpaceshipState.Exploring)
            {
                TimeSpan timeToEnd = Singleton<Spaceship>.Instance.FinishExplorationTime - DateTime.Now;
                NotificationManager.SendNotification("notification.explorationended", timeToEnd);
            }

            // Takes the longest respawn wait across unlocked mercenaries, so the energy
            // notification fires when the last of them is back; it stays 0 and sends nothing if
            // none is waiting.
            int maxRespawnTime = 0;
            foreach (Mercenarie merc in Singleton<Mercenaries>.Instance.GetAllUnlocked())
            {
                int mTimeToRespawn = Singleton<Timers>.Instance.secondsTillRespawn(merc.Type);
                if (mTimeToRespawn > maxRespawnTime)
                    maxRespawnTime = mTimeToRespawn;
            }
            if (maxRespawnTime > 0)
            {
                int speedTime = Singleton<Timers>.Instance.speedTimeLeft;
                if (speedTime > 0)
                {
                    // Treats time as running at double rate while the boost lasts. With 100 s left
                    // and an 80 s boost, 100 < 160, so the wait halves to 50 s. With 300 s left,
                    // 300 >= 160, so the boost saves its own 80 s and the wait becomes 220 s.
                    if (maxRespawnTime < speedTime * 2)
                        maxRespawnTime /= 2;
                    else
                        maxRespawnTime -= speedTime;
                    TimeSpan timeToEndSpeedTime = TimeSpan.FromSeconds(speedTime);
                    NotificationManager.SendNotification("notification.cloning_boost", timeToEndSpeedTime);
                }

                TimeSpan timeRespawn = TimeSpan.FromSeconds(maxRespawnTime);
                NotificationManager.SendNotification("notification.energyrestored", timeRespawn);

            }

            Debug.Log("<color=cyan> время до восстановления всех наемников </color> " + maxRespawnTime + "\nspan = " + day.TotalMinutes);
        }
    }
}
