/*
 * Switches UI panels by type. PanelManager keeps one object per panel type, made inactive the
 * first time that type is asked for; MenuManager and ScreenManager turn those objects on and off,
 * and ScreenManager raises ScreenDeactivated after each hide. AdsManager wraps a rewarded video
 * with an event before it is shown and another with the result when it ends.
 */
using System;
using System.Collections.Generic;
using Ads;
using UnityEngine;

namespace DeadShell
{
    /// <summary>
    /// Keeps one object for each kind of panel, made the first time it is asked for.
    /// </summary>
    public class PanelManager : MonoBehaviour
    {
        private readonly Dictionary<Type, MonoBehaviour> panels = new Dictionary<Type, MonoBehaviour>();

        protected T Get<T>() where T : MonoBehaviour, new()
        {
            MonoBehaviour panel;
            if (!panels.TryGetValue(typeof(T), out panel))
            {
                GameObject go = new GameObject(typeof(T).Name);
                // Made inactive, so a new panel stays hidden and its component does not wake until
                // it is opened.
                go.SetActive(false);
                panels[typeof(T)] = panel = go.AddComponent<T>();
            }
            return (T)panel;
        }

        protected IEnumerable<MonoBehaviour> All
        {
            // Holds only the panels made so far; closing all of them never creates one.
            get { return panels.Values; }
        }
    }

    public class MenuManager : PanelManager
    {
        public void OpenMenu<T>() where T : MonoBehaviour, new()
        {
            // Closing the others first leaves T as the only active menu this manager has made.
            CloseAllMenus();
            OpenMenuSavingOthers<T>();
        }

        public void OpenMenuSavingOthers<T>() where T : MonoBehaviour, new()
        {
            // Leaves any other open menus as they are.
            Get<T>().gameObject.SetActive(true);
        }

        public void CloseMenu<T>() where T : MonoBehaviour, new()
        {
            Get<T>().gameObject.SetActive(false);
        }

        public void CloseAllMenus()
        {
            foreach (MonoBehaviour menu in All)
                menu.gameObject.SetActive(false);
        }
    }

    public class MainMenu : MonoBehaviour { }

    public class LoadingMapMenu : MonoBehaviour { }

    public class LoadingAdMenu : MonoBehaviour { }

    public class CommonScreen : MonoBehaviour { }

    public class IntroScreen : CommonScreen { }

    public class ScreenManager : PanelManager
    {
        /// <summary>
        /// The empty handler lets the event be raised when nothing has subscribed.
        /// </summary>
        public event Action<CommonScreen> ScreenDeactivated = delegate { };

        public void ShowScreen<T>() where T : CommonScreen, new()
        {
            Get<T>().gameObject.SetActive(true);
        }

        public void HideScreen<T>() where T : CommonScreen, new()
        {
            T screen = Get<T>();
            screen.gameObject.SetActive(false);
            // Raised after the screen is switched off.
            ScreenDeactivated(screen);
        }
    }

    public class AdsManager : MonoBehaviour
    {
        public event Action OnRewardedVideoStart = delegate { };
        public event Action<bool> OnRewardedVideoEnded = delegate { };

        public void ShowRewardedVideo()
        {
            // Raised before the video is shown; the end event carries the bool that the callback
            // passes.
            OnRewardedVideoStart();
            RewardedVideo.Show(watched => OnRewardedVideoEnded(watched));
        }
    }
}
