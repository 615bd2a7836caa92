using System;
using System.Collections.Generic;
using System.Linq;
using Billing;
using DG.Tweening;
using Notifications;
using UnityEngine;

namespace DeadShell
{
    public class DSPopup : MonoBehaviour
    {
        public Action YesCallback, NoCallback, AnyCallback;

        /// <summary>
        /// A system message is always logged; show also puts it on the screen.
        /// </summary>
        public static void CreateSystem(string title, string message, bool show)
        {
            Debug.Log((show ? "[popup shown] " : "[popup log] ") + title + "\n" + message);
        }

        public static DSPopup Create(string title, string message, string yesText, string noText, bool show)
        {
            GameObject go = new GameObject("popup " + title);
            go.SetActive(false);
            DSPopup popup = go.AddComponent<DSPopup>();
            Debug.Log("[popup] " + title + "\n" + message + "\n[" + yesText + "] [" + noText + "]");
            go.SetActive(show);
            return popup;
        }

        public void OnYesClick()
        {
            Answer(YesCallback);
        }

        public void OnNoClick()
        {
            Answer(NoCallback);
        }

        private void Answer(Action callback)
        {
            if (callback != null)
                callback();
            if (AnyCallback != null)
                AnyCallback();
            Destroy(gameObject);
        }
    }

    public static class InternetChecker
    {
        public static bool InternetIsON
        {
            get { return Application.internetReachability != NetworkReachability.NotReachable; }
        }
    }

    public static class NotificationManager
    {
        public static bool IsEnabled
        {
            get { return PlayerPrefs.GetInt("NotificationManager.IsEnabled", 1) == 1; }
        }

        public static void CancelAllNotifications()
        {
            LocalNotifications.CancelAll();
        }

        public static void SendNotification(string key, TimeSpan delay)
        {
            LocalNotifications.Schedule(Singleton<LocalizationManager>.Instance.Get(key), delay);
        }
    }

    public class SoundManager : SingletonMonoBehaviour<SoundManager>
    {
        public float MusicVolume
        {
            get { return PlayerPrefs.GetFloat(CloudSaver.musicVolume, 1f); }
            set { PlayerPrefs.SetFloat(CloudSaver.musicVolume, value); }
        }

        public float SoundVolume
        {
            get { return PlayerPrefs.GetFloat(CloudSaver.soundVolume, 1f); }
            set { PlayerPrefs.SetFloat(CloudSaver.soundVolume, value); }
        }

        public void PlayMusic()
        {
            AudioSource music = GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>();
            music.volume = MusicVolume;
            music.Play();
        }
    }

    /// <summary>
    /// The loading scene's borders; Instance is null where the scene has none.
    /// </summary>
    public class StartupBorders : MonoBehaviour
    {
        public static StartupBorders Instance { get; private set; }
        private float height;

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        public void animateHeightTo(float targetHeight, bool fast)
        {
            DOTween.Kill(this);
            DOTween.To(() => height, h => height = h, targetHeight, fast ? 0.2f : 0.5f).SetEase(Ease.InOutSine).SetTarget(this);
        }
    }

    public class ShopHandler : Singleton<ShopHandler>
    {
        public void SetupPurchaseCallbacks()
        {
            BillingService.PurchaseCompleted -= OnPurchaseCompleted;
            BillingService.PurchaseCompleted += OnPurchaseCompleted;
        }

        private void OnPurchaseCompleted(string productId)
        {
            PlayerPrefs.SetInt(CloudSaver.purchasesTotal, PlayerPrefs.GetInt(CloudSaver.purchasesTotal, 0) + 1);
        }
    }
}

namespace DeadShell.Analytics
{
    public class AnalyticsWrapper : Singleton<AnalyticsWrapper>
    {
        public void LogEvent(string name, Dictionary<string, object> parameters)
        {
            Debug.Log("[analytics] " + name + (parameters == null ? string.Empty : " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value))));
        }
    }

    public static class Events
    {
        public const string Cloud_Loaded = "Cloud_Loaded";
        public const string Cloud_Saved = "Cloud_Saved";
    }
}
