/*
 * Drives sign-in to the platform game service and decides what happens to local progress once a
 * player is known. Init checks Google Play services availability and, if needed, asks for them to
 * be made available before StartIntegration signs in. Success raises OnSuccessfulConnection, while
 * a failure or a null player goes through UserRefused, which switches to offline play and raises
 * OnUserRefused. checkNames compares the stored account id with the signed-in one and sets the
 * static cloudIntegrationStatus. When the account changed and no cloud save was available on
 * start, it opens a repeating dialog instead. The state lives in static fields, so it outlasts the
 * instance until Clear resets it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using SA.Android.App;
using SA.Android.Content;
using SA.Android.GMS.Common;
using SA.Android.GMS.Games;
using SA.CrossPlatform.GameServices;
using UnityEngine.SceneManagement;
using SA.Foundation.Events;
using SA.Foundation.Templates;
using System;

namespace DeadShell
{
public class Integration : SingletonMonoBehaviour<Integration>
{

    /// <summary>
    /// Set by UserRefused and reset only by Clear.
    /// </summary>
    public static bool userRefused = false;
    public System.Action OnSuccessfulConnection, OnUnsuccessfulConnection, OnUserRefused;
    /// <summary>
    /// Written only by OnPlayerChanged; CurrentId and CurrentDisplayName read it and fall back to
    /// an empty string while it is null.
    /// </summary>
    static UM_iPlayer currentPlayer = null; //collect player data when connected

    #region CloudIntegrationStatus
    public enum CloudIntegrationStatus
    {
        unknown,
        samePlayer, //все ок, играем
        newPlayerClaimProgress, //первый вход пользователя, сохраняем имя и аккаунт и играем
        newPlayerClearProgress, //сменился аккаунт - кравно удаляем старый - начинаем игру с нуля
        continueWithoutSaving //отказ от облачных сохранений
    }
    /// <summary>
    /// Stays unknown until a refusal, checkNames or the cloud dialog sets it; cloudEnabled reads
    /// it.
    /// </summary>
    public static CloudIntegrationStatus cloudIntegrationStatus = CloudIntegrationStatus.unknown;
    #endregion

    /// <summary>
    /// Non-null while the cloud dialog is open; its AnyCallback clears it so CloudUserDialog can
    /// build a new one.
    /// </summary>
    DSPopup popup;
    public static bool connectionAttempted = false;
    bool userAnswered = false;

	/// <summary>
	/// Resets the static sign-in state and the cloud saver and achievement managers, and detaches
	/// the player listener so a later StartIntegration starts clean.
	/// </summary>
	public void Clear()
    {
        cloudIntegrationStatus = CloudIntegrationStatus.unknown;
        connectionAttempted = false;
        userRefused = false;
        Singleton<CloudSaver>.Instance.Clear();
        Singleton<AchievManager>.Instance.Clear();
        UM_GameService.SignInClient.OnPlayerUpdated.RemoveListener(OnPlayerChanged);
    }

    void DestroyIntegrationObjectsAndStatics()
    {
        DSPopup.CreateSystem("", "DestroyIntegrationObjectsAndStatics", false);
    }

    public void Init()
    {
        int availability = AN_GoogleApiAvailability.IsGooglePlayServicesAvailable();

        // Any value other than 0 takes the resolve path; a failed resolve counts as a refusal, so
        // the game continues offline.
        if (availability == 0)
        {
            StartIntegration();
        }
        else
        {

            Debug.Log("Google Api not avaliable on current device, trying to resolve");
            AN_GoogleApiAvailability.MakeGooglePlayServicesAvailable(delegate (SA_Result result)
            {
                if (result.IsSucceeded)
                {
                    StartIntegration();
                }
                else
                {
                    UserRefused();
                }
        
            });
        }
    }

    public void StartIntegration()
    {
        // Removing first keeps OnPlayerChanged attached only once even when sign-in is retried,
        // for example from ShowAchievementsUI.
        UM_GameService.SignInClient.OnPlayerUpdated.RemoveListener(OnPlayerChanged); //удаляем, если был
        UM_GameService.SignInClient.OnPlayerUpdated.AddListener(OnPlayerChanged);

        UM_GameService.SignInClient.SingIn(delegate (SA_Result result)
        {
            Debug.Log("SignIn IsSucceeded: " + result.IsSucceeded);
            if (result.IsSucceeded)
            {
                Debug.Log("SignIn Succeeded " + CurrentDisplayName);
                ActionPlayerConnected();
            }
            else
            {
                // These two error codes only add a system popup; every failure, whatever its code,
                // ends in UserRefused.
                if (result.Error.Code == 12501||result.Error.Code == 16)
                {
                    DSPopup.CreateSystem("Юзер действительно отказался от логина", "Продолжаем игру оффлайн", true);
                }
                UserRefused();
            }

            // Both branches have already set this flag through their helpers.
            connectionAttempted = true;
        });
        // Runs right after the sign-in request is made, not inside the callback.
        AndroidJNIHelper.debug = false;
    }

    void ActionPlayerConnected()
    {
        connectionAttempted = true;
        // Unlike UserRefused, success does not touch cloudIntegrationStatus; checkNames sets it.
        if (OnSuccessfulConnection != null) OnSuccessfulConnection();
    }

    void UserRefused()
    {
        connectionAttempted = true;
        userRefused = true;
        cloudIntegrationStatus = CloudIntegrationStatus.continueWithoutSaving; //играешь оффлайн
        if (OnUserRefused != null) OnUserRefused();
    }

    void OnPlayerChanged()
    {
        currentPlayer = UM_GameService.SignInClient.PlayerInfo.Player; //запоминаем кто эта фигня
        // A null player after an update is treated like a refused login and moves the game to
        // offline play.
        if (currentPlayer != null)
        {
            DSPopup.CreateSystem("OnPlayerChanged!", CurrentDisplayName+" : "+CurrentId, true);
        }
        else
        {
            connectionAttempted = true;
            DSPopup.CreateSystem("OnPlayerChanged!", "NO LOGIN!", true);
                UserRefused();
        }
    }

    public static string CurrentId
    {
        get
        {
            if (currentPlayer == null) return string.Empty;
            else return currentPlayer.Id;
        }
    }

    public static string CurrentDisplayName
    {
        get
        {
            if (currentPlayer == null) return string.Empty;
            else return currentPlayer.DisplayName;
        }
    }

    public void ShowAchievementsUI()
    {
        // When not signed in, this only restarts Init; the call does not open the achievements
        // screen afterwards.
        if (IsConnected)//if user is connected
        {
            AN_AchievementsClient client = AN_Games.GetAchievementsClient();
            client.GetAchievementsIntent(delegate (AN_IntentResult result)
            {
                if (result.IsSucceeded)
                {
                    AN_Intent intent = result.Intent;
                    AN_ProxyActivity proxy = new AN_ProxyActivity();
                    proxy.StartActivityForResult(intent, delegate (AN_ActivityResult intentResult)
                    {
                        proxy.Finish();
                        DSPopup.CreateSystem("Achievements window closed: ", "previously logged user\n"+CurrentDisplayName, true);
                    });
                }
                else
                {
                    Debug.Log("Failed to Get Achievements Intent " + result.Error.FullMessage);
                }
            });
            // Logged as soon as the intent is requested, which may be before the callback above
            // has run.
            Debug.Log("Showing Achievements UI");
        }
        else
        {
            Init();
        }
    }

	public static bool IsConnected
	{
		// Reads the sign-in client's live state, not currentPlayer or connectionAttempted.
		get { return UM_GameService.SignInClient.PlayerInfo.State == UM_PlayerState.SignedIn; }
	}

	public void checkNames()
	{
		Debug.Log("Checking names!");
        string oldId = PlayerProfile.accountId;
		DSPopup.CreateSystem("Checking names", oldId + " и " + CurrentId, false);
		// The equality test comes first, so when the stored id and CurrentId are both empty the
		// result is samePlayer, not newPlayerClaimProgress.
		if (oldId == Integration.CurrentId)
		{
			Debug.Log(@"Local Player Id == Google Player Id. Everything is good to go.");
            cloudIntegrationStatus = CloudIntegrationStatus.samePlayer;
            DSPopup.CreateSystem("OK", "Текущий локальный прогресс принадлежит " + PlayerProfile.accountName, true);
		}
        else if(oldId.Equals(string.Empty))
        {
            DSPopup.CreateSystem("Attention", "Текущий локальный прогресс никому не принадлежит. Присваиваем для " + CurrentDisplayName, true);
            cloudIntegrationStatus = CloudIntegrationStatus.newPlayerClaimProgress;
        }
		else
		{
            DSPopup.CreateSystem("Integration : Check Names " + Time.time, "Аккаунт сменился! \n" 
                + PlayerProfile.accountName + " на " + CurrentDisplayName + "\ncloudSaveAvailableOnStart = " + CloudSaver.cloudSaveAvailableOnStart, true);
            // With a cloud save available at start, the old progress is marked for clearing
            // without asking; otherwise the player chooses in CloudUserDialog.
            if (CloudSaver.cloudSaveAvailableOnStart)
            {
                cloudIntegrationStatus = CloudIntegrationStatus.newPlayerClearProgress;
            }
            else
            {
                StartCoroutine(CloudUserDialog());
            }
		}

	}

    IEnumerator CloudUserDialog()
    {
        // Builds the dialog only when none is open, so the repeated calls below do not stack
        // popups.
        if (popup == null)
        {
            // The localized text takes the stored account name and the current display name as its
            // two format arguments, both highlighted, and each ## becomes a line break.
            string m = string.Format(Singleton<LocalizationManager>.Instance.Get("cloud_message"), "<color=#fed004ff>" + PlayerProfile.accountName + "</color>", "<color=#fed004ff>" + CurrentDisplayName + "</color>");
            m = m.Replace("##", "\n");
            popup = DSPopup.Create(Singleton<LocalizationManager>.Instance.Get("cloud_title"), m, Singleton<LocalizationManager>.Instance.Get("cloud_clear"), Singleton<LocalizationManager>.Instance.Get("ui.gameover.continue"), true);
            // Yes clears the old progress for the new account; No keeps playing without cloud
            // saves.
            popup.YesCallback = () =>
            {
                DSPopup.CreateSystem("YES", "answered yes. sooooo.....", false);
                cloudIntegrationStatus = CloudIntegrationStatus.newPlayerClearProgress;
            };
            popup.NoCallback = () =>
            {
                cloudIntegrationStatus = CloudIntegrationStatus.continueWithoutSaving;
            };
            popup.AnyCallback = () =>
            {
                popup = null;
            };
        }
        // Polls once a second and re-enters itself while the status is still unknown, building a
        // fresh dialog if the last one closed without setting it.
        yield return new UnityEngine.WaitForSeconds(1.0f);
        if (cloudIntegrationStatus == CloudIntegrationStatus.unknown) yield return StartCoroutine(CloudUserDialog());
    }
	public static bool cloudEnabled
    {
        get
        {
            // Every status except continueWithoutSaving counts as enabled, unknown included.
            return cloudIntegrationStatus != CloudIntegrationStatus.continueWithoutSaving;
        }
    }
}
}
