/*
 * Drives the app's startup as one long Unity coroutine. It sets frame rate and orientation and may
 * halve the resolution. It then runs one-time version flags, initialises and parses the game's
 * data singletons, and starts loading the "deadshell" scene asynchronously with activation held
 * back. Two self-rescheduling coroutines then take over: AnimateLoader nudges the bar bonus each
 * second, and Check polls the scene load and, at 0.9, runs lastPreparations. That step waits
 * through connection and cloud-save stages, grants map cards for past raids, and then starts the
 * intro; the intro's end fades out and finally lets the scene activate. The coroutines share
 * additLoadingBonus, delimeter and abortLoading, and a failed connection or cleared progress sets
 * abortLoading and runs Start again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DeadShell.Analytics;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DeadShell
{
	public class Loader : MonoBehaviour
	{
	    /// <summary>
	    /// Filled only through DOFillAmount tweens, from the progress setter and from Check's final
	    /// fill; fillAmount stays within 0..1.
	    /// </summary>
	    [SerializeField] private Image loadingBar = null;
        [SerializeField] private GameObject logoHCObject = null;
	    [SerializeField] private Image fade = null;
	    [SerializeField] private Transform introTransform = null;
	    [SerializeField] private AudioSource audioSource = null;
	    [SerializeField] private RectTransform splashImage = null;
	    [SerializeField] private Text loadingStatus = null;

	    /// <summary>
	    /// Created once by Start and reused when Start runs again; Check and addProgress read its
	    /// progress, and introFinished releases activation.
	    /// </summary>
	    private AsyncOperation sceneLoading = null;
	    /// <summary>
	    /// Reset by AnimateLoader each time a full second has passed, so it measures time since the
	    /// last bonus tick.
	    /// </summary>
	    private DateTime startLoadingTime;
        
	    /// <summary>
	    /// True only between startIntro and introFinished; Update reads it to allow tap-to-skip.
	    /// </summary>
	    private bool introInProgress = false;
		/// <summary>
		/// Set when the connection fails or local progress is cleared; both paths also start Start
		/// again, and the running chains stop with yield break when they see it.
		/// </summary>
		private bool abortLoading = false;
	    /// <summary>
	    /// Screen size captured before any resolution change, so it holds the full size even after
	    /// halving.
	    /// </summary>
	    public static Vector2 defaultResolution = Vector2.zero;
	    /// <summary>
	    /// Numerator bonus for the bar: +1 per addProgress call and +0.01 per second from
	    /// AnimateLoader.
	    /// </summary>
	    private float additLoadingBonus;
	    /// <summary>
	    /// Last value accepted by the progress setter; once it reaches 1, later sets are ignored.
	    /// </summary>
	    private float _progress;
	    private float firstProgress;
	    private float targetProgress;
		// Use this for initialization
		private IEnumerator Start()
		{
			// With the label inactive, setLoadingStatus writes nothing, because it only updates an
			// active label.
			loadingStatus.gameObject.SetActive(false);
		    setLoadingStatus(String.Empty, "#ffffffff");
		    Application.targetFrameRate = 60;
		    Screen.orientation = ScreenOrientation.Portrait;
		    Screen.sleepTimeout = SleepTimeout.SystemSetting;

            yield return new WaitForSeconds(0.5f);

            string supportedResString = string.Empty;
            foreach(Resolution res in Screen.resolutions)
            {
                supportedResString += "[" + res.width + ":" + res.height + "]\n";
            }
           
            defaultResolution = new Vector2(Screen.width, Screen.height);
            // Half of the current size. Example: 1440x2560 becomes 720x1280.
            Resolution smallerResolution = new Resolution();
            smallerResolution.width = (int)defaultResolution.x / 2;
            smallerResolution.height = (int)defaultResolution.y / 2;
            smallerResolution.refreshRate = Application.targetFrameRate;

            yield return new WaitForEndOfFrame();
            bool needToChange = false;
            // A saved setting wins, and 0 means reduced resolution. With no saved key, the size is
            // halved only if half the height is at least 1024: 2560 gives 1280, which is halved,
            // while 1920 gives 960, which stays full.
            if (PlayerPrefs.HasKey("Settings.FullResolution"))
            {
                needToChange = PlayerPrefs.GetInt("Settings.FullResolution") == 0;
            }
            else if (smallerResolution.height >= 1024)
            {
                needToChange = true; 
            }

			if (needToChange)
            { 
			    // Fullscreen at half size, using the 60 set as targetFrameRate above as the
			    // refresh rate.
			    Screen.SetResolution(smallerResolution.width, smallerResolution.height, true, smallerResolution.refreshRate);
			    Debug.Log("<color=white>Set new resolution </color>" + smallerResolution);

                yield return new WaitForSeconds(0.3f);
			}

		    yield return new WaitForEndOfFrame();


            // Subtracting the current alpha leaves the fade image fully transparent and keeps its
            // RGB.
            fade.color -= new Color(0, 0, 0, fade.color.a);
            // Landscape is locked out and both portrait directions are allowed before switching
            // from fixed Portrait to auto-rotation.
            Screen.autorotateToLandscapeRight = Screen.autorotateToLandscapeLeft = false;
            Screen.autorotateToPortraitUpsideDown = Screen.autorotateToPortrait = true;
		    Screen.orientation = ScreenOrientation.AutoRotation;
            yield return new WaitForSeconds(0.35f);
		    Time.timeScale = 1f;

        
		    introInProgress = false;
		    // The intro stays hidden during loading; startIntro shows it again.
		    introTransform.gameObject.SetActive(false);

		    yield return new WaitForSeconds(0.1f);
            yield return new WaitForEndOfFrame();

		    // Runs before the data inits and before restoreMapCards, which reads the
		    // firstLaunchAfterUpdate flags set here.
		    checkVersions();

		    setLoadingStatus("loading older configs", "ffffff");
			// Each short wait yields at least one frame between init calls, so the loading screen
			// keeps updating.
			yield return new WaitForSeconds(0.05f);
			Credits.Instance.Init();
			DNAs.Instance.Init();

		    yield return new WaitForSeconds(0.05f);
			Locations.Instance.Init();

		    yield return new WaitForSeconds(0.05f);
			Monsters.Instance.Init();


			yield return new WaitForSeconds(0.05f);
			GlobalInventory.Instance.Init();
            yield return new WaitForSeconds(0.1f);
            Timers.Instance.Init();
            yield return new WaitForSeconds(0.05f);


		    setLoadingStatus("loading new configs", "ff00ff");
			// Yielded so the weapons and mercenaries config steps finish before the parsers below
			// run.
			yield return StartCoroutine(loadNewConfigs());

			// Start can run more than once, so the registered parser list is cleared before the
			// same parsers are added again.
			ConfigLoader.Instance.Clear();
			List<IConfigParser> parsers = new List<IConfigParser> {
				Locations.Instance,
				Spaceship.Instance,
				Monsters.Instance,
				Quests.Instance,
				Cards.Instance,
				Items.Instance,
				AmmoTerminalData.Instance,
				GlobalParamsManager.Instance,
                MapCards.Instance,
                Store.Instance,
                Offers.Instance,
			};

			foreach (IConfigParser iParser in parsers) {
				ConfigLoader.Instance.AddParser (iParser);
			} ConfigLoader.Instance.Load ();

			yield return new WaitForSeconds (0.15f);

		    // Saved state is restored only after ConfigLoader.Load has parsed the configs:
		    // mercenaries first, then equipped weapons, then the spaceship.
		    Mercenaries.Instance.Load();


		    yield return new WaitForSeconds(0.1f);

		    GlobalInventory.Instance.LoadPrevouslyEquippedWeapons();
            yield return new WaitForSeconds(0.05f);
		    Spaceship.Instance.Load();
		    yield return new WaitForSeconds(0.05f);

            setLoadingStatus("ready", "ffffff");

            yield return new WaitForSeconds(0.1f);
			StartupBorders borders = StartupBorders.Instance;
			// The borders collapse to 0 and then open to 280 around swapping the logo for the
			// splash image.
			if (borders != null) borders.animateHeightTo(0f, true);

			yield return new WaitForSeconds(0.5f);
            splashImage.gameObject.SetActive(true);
            logoHCObject.SetActive(false);
            StartupBorders.Instance.animateHeightTo(280f, false);

            yield return new WaitForSeconds(0.5f);


            // The bar restarts from empty for the scene-loading phase.
            loadingBar.fillAmount = 0f;
			firstProgress = targetProgress;

            // When Start runs again after an abort, the existing scene load is kept and only the
            // status and polling coroutines start again.
            if (sceneLoading == null)
            {
                setLoadingStatus("loading deadshell", "ffffff");
                sceneLoading = SceneManager.LoadSceneAsync("deadshell");
                // With activation off, the load stops at 0.9 and waits; introFinished sets this
                // back to true.
                sceneLoading.allowSceneActivation = false;
	            startLoadingTime = DateTime.Now;
            }
            
			// Neither coroutine loops; each schedules a fresh copy of itself after its wait.
			StartCoroutine(Check());
			StartCoroutine(AnimateLoader());
		}
	    /// <summary>
	    /// Called by Check once the scene load reaches 0.9. It connects the integration, waits for
	    /// the cloud stages, restores map cards and records the launch, then returns so Check can
	    /// start the intro.
	    /// </summary>
	    private IEnumerator lastPreparations()
	    {
			// Cleared so a flag left from an earlier aborted attempt does not stop this one.
			abortLoading = false;
			yield return new WaitForSeconds(0.05f);
			setLoadingStatus("starting integration", "EDFFC0");
			Integration.Instance.Clear();
			// Both callbacks are assigned before Init, so they are in place whenever Init reports
			// a result.
			Integration.Instance.OnSuccessfulConnection = () => {
				setLoadingStatus("connected", "EDFFC0");
				DSPopup.CreateSystem("Connected " + Integration.CurrentDisplayName, "CloudSaver.Instance.Init();\nAchievManager.Instance.Init();", true);
				Singleton<CloudSaver>.Instance.Init();
				Singleton<AchievManager>.Instance.Init();
			};
			Integration.Instance.OnUnsuccessfulConnection = () => {
				DSPopup.CreateSystem("On UNSUCCESSFUL Connection "  + Integration.CurrentDisplayName, "abortLoading = true\nstart over", true);
				// The flag stops this chain after WaitForLatestPreparations returns, while the new
				// Start begins a fresh Check chain.
				abortLoading = true;
				StartCoroutine(Start());
			};
			Integration.Instance.Init();
			// This may set abortLoading through the connection or cloud-status stages, which is
			// checked right after.
			yield return StartCoroutine (WaitForLatestPreparations ());
			if (abortLoading) {
				yield break;
			}

			if (Integration.IsConnected) {
				ShopHandler.Instance.SetupPurchaseCallbacks ();
            }

			yield return new WaitForSeconds (0.05f);
			// Each addMoreTotalTime/addProgress pair adds one to both the denominator and the
			// bonus, so the bar moves forward without reaching 1 before the final call.
			addMoreTotalTime();
			// Runs after any cloud load above, so card grants use the loaded raid and skull ids.
			restoreMapCards();
			addProgress();
			yield return new WaitForSeconds(0.1f);
			if (CloudSaver.cloudSaveAvailableOnStart && CloudSaver.cloudSuccessfullyLoaded) {
                Debug.Log ("LOADER: Cloud Loaded. Credits " + Credits.Instance.Value);
			    setLoadingStatus("cloud LOADed", "7CFF00");
            }


            Quests.Instance.Load();
		    yield return new WaitForSeconds(0.05f);

            // Counted once per completed load; the first-start event fires only when the count
            // becomes 1.
            PlayerProfile.LaunchCount++;
            if (PlayerProfile.LaunchCount == 1)
            {
                AnalyticsWrapper.Instance.LogEvent("App_First_Start", null);
            }
            PlayerPrefs.Save();
            // last=true asks for 1, but the setter still caps each jump at +0.2. From 0.5 the bar
            // goes only to 0.7, and Check then fills it to 1 directly.
            addProgress(true);
        }

        private void OnDestroy()
        {
        }

        /// <summary>
        /// colorHex gets "ff" appended as alpha, so "EDFFC0" becomes "#EDFFC0ff" inside a rich-text
        /// color tag.
        /// </summary>
        private void setLoadingStatus(string text, string colorHex)
        {
            if (loadingStatus.gameObject.activeSelf)
            {
                loadingStatus.text = "<color=#" + colorHex +"ff>" + text + "</color>";
            }
        }
        //--------waiting for connection-------------
        private IEnumerator WaitForLatestPreparations ()
		{

			// Every stage below runs only when internet is on; without it the method returns after
			// this wait with no extra progress steps.
			yield return new WaitForSeconds (0.15f);
			if (InternetChecker.InternetIsON) {
				abortLoading = false;
				addMoreTotalTime ();
				yield return StartCoroutine (WaitForConnectionAttempted ());
				addProgress ();
				if (abortLoading) {
					yield break;
				} 

				if (Integration.IsConnected) {
					addMoreTotalTime ();
					// Reached only when connected; the status and cloud-load stages also require
					// that the user did not refuse.
					yield return StartCoroutine (WaitForCloudAvailability ());
					addProgress ();

					if (!Integration.userRefused) {
						addMoreTotalTime ();
						yield return StartCoroutine (WaitForCloudIntegrationStatus ());
						addProgress ();
						if (abortLoading) {
							yield break;
						}
						if (Integration.cloudEnabled) {
							// Cloud loading is awaited only when cloud is enabled, and no progress
							// step is added for it.
							yield return StartCoroutine (WaitForCloudLoad ());
						}
					}
				}
			}
		}

	    private void addMoreTotalTime()
	    {
			// delimeter is the bar's denominator, so each extra stage makes the bar's total larger
			// by one step.
			delimeter++;
	    }

        private void addProgress(bool last = false)
        {
            additLoadingBonus += 1f;
            if (last)
            {
                progress = 1;
            } else {
 
				// The bonus is added before dividing. Example: scene progress 0.9, bonus 2 and
				// delimeter 3 give (0.9+2)/3 ≈ 0.97, which the setter may then cap.
				progress = (sceneLoading.progress + additLoadingBonus) / delimeter;
            }
        }
		private IEnumerator WaitForConnectionAttempted()
		{

			setLoadingStatus("Waiting connection", "FF8323");
            // Stops when already connected, or once a connection attempt has been made whatever
            // its result.
            if (Integration.IsConnected)
            {

            }
            else if (!Integration.connectionAttempted)
            {
                if (abortLoading) {
                    yield break;
                }
                Debug.Log("waiting for connection attempt");
                yield return new WaitForSeconds(0.5f);
				// Polls every 0.5 s by nesting a new copy of itself; the outer call finishes when
				// the innermost one returns.
				yield return StartCoroutine (WaitForConnectionAttempted ());
            } 
		}

		private IEnumerator WaitForCloudAvailability()
		{
			setLoadingStatus(Time.time + " Waiting cloud availability", "58E6FF");


            // Stops once the availability check has run or the user refused; otherwise polls every
            // 0.5 s.
            if (CloudSaver.checkedCloudSavesAvailability || Integration.userRefused) {

            }
			else {
				Debug.Log ("waiting for cloud availability" + "\nIntegration.IsConnected = " + Integration.IsConnected + "\nCloudSaver.checkedCloudSavesAvailability = " + CloudSaver.checkedCloudSavesAvailability + "\nIntegration.userRefused = " + Integration.userRefused);
                yield return new WaitForSeconds(0.5f);
                yield return StartCoroutine(WaitForCloudAvailability());
			} 
		}
        private IEnumerator WaitForCloudIntegrationStatus()
		{
			setLoadingStatus(Time.time + " Waiting cloud integration status " + PlayerProfile.accountName, "EEFF58");
			// Polls every 0.35 s until the status leaves unknown.
			if (Integration.cloudIntegrationStatus != Integration.CloudIntegrationStatus.unknown) {
				Debug.Log ("Integration status changed " + Integration.cloudIntegrationStatus.ToString ());
                // Deletes the local progress keys, clears achievements, spaceship and cloud data,
                // then starts again with abortLoading set, so the waiting chain above stops.
                if (Integration.cloudIntegrationStatus == Integration.CloudIntegrationStatus.newPlayerClearProgress)
                {
                    DSPopup.CreateSystem("Restart", "Clearing local progress and restarting\n!!!!!!!!!!!!!!!",false);
                    PlayerPrefs.DeleteKey("PlayerProgressManager.CurrentRaidId"); 
                    PlayerPrefs.DeleteKey("CloudTimeStamp");
                    PlayerPrefs.DeleteKey("GlobalInventory.data4");
                    PlayerPrefs.DeleteKey("Mercenaries.data");

                    AchievManager.Instance.Clear();
					Spaceship.Instance.Clear ();
                    CloudSaver.Instance.DeleteAll();

                    PlayerProfile.SetCurrentPlayer();

                    yield return new WaitForSeconds(0.3f);
					abortLoading = true;
					StartCoroutine(Start());
					yield break;

                }

				switch (Integration.cloudIntegrationStatus) {

                case Integration.CloudIntegrationStatus.continueWithoutSaving:
						DSPopup.CreateSystem (Integration.cloudIntegrationStatus.ToString (), "Continue without cloud saves.\nLocal progress belongs to:\n\n" + PlayerProfile.accountName, true);
						break;

					case Integration.CloudIntegrationStatus.newPlayerClaimProgress:
                        PlayerProfile.SetCurrentPlayer();
						break;

					case Integration.CloudIntegrationStatus.newPlayerClearProgress:
						AchievManager.Instance.Clear ();
						PlayerProfile.SetCurrentPlayer ();
						break;

					case Integration.CloudIntegrationStatus.samePlayer:
						//done nothing at all
						break;
				}
                // Runs for every known status that reaches this point, after the status-specific
                // handling above.
                CloudSaver.Instance.Load(false);
            } else {
                yield return new WaitForSeconds(0.35f);
                yield return StartCoroutine(WaitForCloudIntegrationStatus());
            }
        }

	    private IEnumerator WaitForCloudLoad()
	    {
	        setLoadingStatus("cloud LOADing", "FBFFD3");
	        // While a load is running it polls every 0.15 s.
	        if (CloudSaver.Instance.loadingRightNow)
	        {
	            yield return new WaitForSeconds(0.15f);
                yield return StartCoroutine(WaitForCloudLoad());
	        } else  if (CloudSaver.checkedCloudSavesAvailability && CloudSaver.firstCloudResultLoaded || (CloudSaver.cloudSaveAvailableOnStart == false || Integration.cloudEnabled == false)) {
                Debug.Log("Cloud loaded. or no saves yet. Continuing");
            } else {
                Debug.Log("waiting for cloud result");
                yield return new WaitForSeconds(0.15f);
                yield return StartCoroutine(WaitForCloudLoad());
            }
   
		}

		//------------------------
		private IEnumerator AnimateLoader ()
		{
			// Random wait of 0.02 to 0.10 s.
			yield return new WaitForSeconds (0.05f + UnityEngine.Random.Range (-0.03f, 0.05f));

			// Adds 0.01 to the bonus per elapsed second, so the bar still creeps forward during
			// long waits. It has no exit and keeps running while this component is alive.
			if ((DateTime.Now - startLoadingTime).TotalSeconds >= 1) {
                startLoadingTime = DateTime.Now;
				additLoadingBonus += 0.01f;
			}
			StartCoroutine (AnimateLoader ());
		}
		private IEnumerator Check ()
		{


			// Random wait of 0.12 to 0.20 s.
			yield return new WaitForSeconds (0.15f + UnityEngine.Random.Range (-0.03f, 0.05f));
			if (sceneLoading != null) {

				progress = (sceneLoading.progress + additLoadingBonus) / delimeter;

				// 0.9 is where an async load stops while allowSceneActivation is false, so this
				// marks "loaded, waiting to activate".
				if (sceneLoading.progress >= 0.9f) {
					yield return StartCoroutine (lastPreparations());
					if (abortLoading) {
						// The chain ends here on abort; the restarted Start has already begun its
						// own Check.
						yield break;
					}
					loadingBar.DOFillAmount(1f, 0.01f).SetEase(Ease.InOutSine);
					yield return new WaitForSeconds (0.1f);
					StartupBorders.Instance.animateHeightTo(0f, true);
					Debug.Log("LOADED");
					yield return new WaitForSeconds (0.5f);
					// Completes and kills every running tween, including the border collapse just
					// started, before the intro begins.
					DOTween.KillAll (true);
					startIntro ();

					yield break;
				}
			}

			// Schedules the next poll instead of looping.
			StartCoroutine (Check ());

		
		}

        private void Update()
        {
            if (Input.GetMouseButtonDown(0) && introInProgress)
            {
                skipIntro();
            }
        }

        /// <summary>
        /// Starts at 1 and grows by one per addMoreTotalTime; it divides scene progress plus bonus.
        /// </summary>
        private float delimeter = 1f;
	    public void startIntro()
	    {
	        introInProgress = true;
	        introTransform.gameObject.SetActive(true);
            // This call has no target, so skipIntro's Kill on this gameObject does not cancel it.
            DOVirtual.DelayedCall(0.4f, () =>
            {
                StartupBorders.Instance.animateHeightTo(240f, false);
            });
	        audioSource.volume = PlayerPrefs.GetFloat("SoundManager.MusicVolume", 1f);
            // Targeted at this gameObject so skipIntro can cancel it before calling introFinished
            // itself, which keeps introFinished from running twice.
            DOVirtual.DelayedCall(27f, () =>
            {
                introFinished();
            }).SetTarget(this.gameObject);
        }

	    public void skipIntro()
	    {
            Debug.Log("Skip Intr0");
            DOTween.Kill(this.gameObject);
	        introFinished(true);
	    }

        public void introFinished(bool fast = false)
        {
            introInProgress = false;
			// Normal end: fade 2 s, audio 2.4 s, intro destroyed at 3 s, scene activated at 3.1 s.
			// A skip uses 0.6 s, with activation at 1.7 s.
			var time = fast ? 0.6f : 2f;
            introTransform.GetComponent<Animator>().StopPlayback();
            fade.DOFade(1f, time);
	        audioSource.DOFade(0, time + 0.4f);
            DOVirtual.DelayedCall(time + 1f, () =>
            {
                Destroy(introTransform.gameObject);
            });

            DOVirtual.DelayedCall(time + 1.1f, () =>
            {
                 // Lets the held scene load finish and switch scenes; the screen is already faded
                 // to black by then.
                 sceneLoading.allowSceneActivation = true;
            });
            DSPopup.CreateSystem("Last loading status", loadingStatus.text + "\n raid id = " + PlayerProgressManager.Instance.CurrentRaidId 
                + "\n integration status  = " + Integration.cloudIntegrationStatus.ToString(),false);
            Debug.Log("Last loading status " + loadingStatus.text);
        }

		private void restoreMapCards ()
		{
			int raidId = PlayerProgressManager.Instance.CurrentRaidId;
			// Raid 1 sets skull id 1 and grants no cards; raids below 1 change nothing.
			if (raidId == 1) {
				PlayerProgressManager.Instance.CurrentScullId = 1;
			} else if (raidId > 1) {
				// Groups raids in threes: raids 2 to 4 give 4 and raids 5 to 7 give 7. toId-3 is
				// the first id of the current group.
				int toId = (raidId - 1) / 3 * 3 + 4;
                if (raidId > MapCards.lastNod)
                {
                    // The UnlockedAll pref makes the unlock-everything step run once per install.
                    if (PlayerPrefs.GetInt("UnlockedAll", 0) == 0)
                    {
                        PlayerPrefs.SetInt("UnlockedAll", 1);
                        Debug.Log("<color=white>Рейд игрока " + raidId + " выше " + MapCards.lastNod + "</color> Разблокируем все");
                        Singleton<Mercenaries>.Instance.UnlockAll();
                        Singleton<Monsters>.Instance.UnlockAll();
                        Singleton<Locations>.Instance.UnlockAll();
                        Singleton<GlobalInventory>.Instance.UnlockAllWeapons(true);
                    }
                } else
                {

                    // A skull id of -1 means no cards were given yet, so cards from 1 up to the
                    // current group are given. Example: raid 5 gives id 1.
                    if (PlayerProgressManager.Instance.CurrentScullId == -1)
                    {
                        LoadMapCards(1, toId - 3, false); //если идет впервые, загружаем все карты за прошедшие локации
                                                          //ничего обьединять не надо
                    }
                    else
                    {
                        // On the first launch after either tracked update, cards are granted again
                        // from 1; otherwise granting starts from the saved skull id.
                        LoadMapCards(PlayerProfile.firstLaunchAfterUpdate || PlayerProfile.firstLaunchAfterUpdate10220 ? 1 : PlayerProgressManager.Instance.CurrentScullId, toId - 3, false);
                    }
                }
				// Stores where the next grant starts. Raid 5 stores 4, so the next launch calls
				// LoadMapCards(4, 4) and returns without granting anything.
				PlayerProgressManager.Instance.CurrentScullId = toId - 3;


				GlobalInventory.Instance.SaveWeapon ();
				GlobalInventory.Instance.SaveMercsData ();
				Mercenaries.Instance.Save ();



			}
		}

    private IEnumerator loadNewConfigs()
    {
			// Weapons are set up first; the mercenaries config is loaded next, and only then are
			// mercenaries initialised and parsed.
			Singleton<WeaponsNew>.Instance.Init ();

			yield return new WaitForSeconds(0.1f);
			ConfigLoaderNew.Instance.loadMercs ();
			yield return new WaitForSeconds(0.1f);
			Singleton<Mercenaries>.Instance.Init (false);
			Singleton<Mercenaries>.Instance.ParseAll();

		}

	    private static TweenCallback tq;
	    private float progress
	    {
		    set
		    {
                // Once the bar value has reached 1, it never changes again.
                if (_progress >= 1f)
                {
                    return;
                }
                // Caps each rise at 0.2; lower values are accepted. Example: at 0.3, asking for
                // 0.9 stores 0.5.
                if (value > _progress + 0.2f)
                {
                    value = _progress + 0.2f;
                }
			    _progress = value;
                // Kills the previous bar tween, tagged with the bar's gameObject, so only the
                // newest fill runs.
                DOTween.Kill(loadingBar.gameObject);
				
				loadingBar.DOFillAmount(value, 0.2f).SetEase(Ease.InOutQuad).SetTarget(loadingBar.gameObject);
		    }
	    }

	    private void LoadMapCards(int fromId, int toId, bool allCards)
	    {
            // fromId is inclusive and toId exclusive; an empty or reversed range grants nothing.
            if (fromId >= toId)
            {
                return;
            }
				Debug.Log ("<color=white>Выдача ключевых карт с </color>" + fromId + " по " + toId);

            // Reads card groups at fromId, fromId+3 and so on below toId. Example: (1, 7) reads
            // groups 1 and 4, with each group's cards from the last index down.
            for (int i = fromId; i < toId; i+=3)
			{
				int numCardsOnLocation = MapCards.GetCardsCnt(i);
				for (int j = numCardsOnLocation - 1; j >= 0; j--)
				{
					LoadMapCard(i, j, allCards);
				}
            }
        }

	    private void LoadMapCard(int level, int nom, bool allCards)
	    {
		    // A missing card, or one of type any, grants nothing.
		    MapCardInfo card = MapCards.Instance.GetMapCard(level, nom);
			if (card == null) {
				return;
			}
			
		    if (card.Id == MapCardType.any)
		    {
				return;
		    }

		    if (card.Id == MapCardType.location)
		    {
			    // First throws when no entry matches, and Enum.Parse throws on an unknown name, so
			    // a bad card Type stops the coroutine that called this.
			    int locId = Convert.ToInt32(card.Type);
				Location locToUnlock = Locations.Instance.GetAll().First(l => l.Id == locId);
				Locations.Instance.Unlock(locToUnlock.Id);
            }
		    if (card.Id == MapCardType.monster)
		    {
				Monster.MnType monsterType = (Monster.MnType)Enum.Parse(typeof(Monster.MnType), card.Type);
			    Monster mnToUnlock = Monsters.Instance.GetAll().First(m => m.Type == monsterType);
                Monsters.Instance.Unlock(mnToUnlock.Type);
            }
            
		    // Item and credit cards apply only when allCards is true; restoreMapCards always
		    // passes false, so it grants locations, monsters, weapons and mercenaries only.
		    if (allCards && card.Id == MapCardType.item)
            {
				IngameItem.ItType itemType = (IngameItem.ItType)Enum.Parse(typeof(IngameItem.ItType), card.Type);
                IngameItem itToAdd = Items.Instance.GetAll().First(i => i.Type == itemType);
				if (IngameItem.GetItemKind(itToAdd.Type) == IngameItem.ItKind.Ammo) {
					GlobalInventory.Instance.AddAmmo (itToAdd.GetAmmoType(), Items.Instance.GetAmmoValue(itToAdd.Type));
                }
            }
            if (card.Id == MapCardType.weapon)
            {
                Weapon.WpType weaponType = (Weapon.WpType)Enum.Parse(typeof(Weapon.WpType), card.Type);
                Weapon wpToUnlock = WeaponsNew.Instance.GetAll().First(w => w.Type == weaponType);
                // The weapon is added only if missing, but its ammo is added on each grant unless
                // it has endless ammo.
                if (!GlobalInventory.Instance.haveWeapon(wpToUnlock.Type))
                {
                    GlobalInventory.Instance.AddWeapon(wpToUnlock.Type, false, 1);
                }
                if (!wpToUnlock.EndlessAmmo)
                {
                    GlobalInventory.Instance.AddAmmo(wpToUnlock.AmmoType, wpToUnlock.AmmoCapacity);
                }
            }
		    if (allCards && card.Id == MapCardType.credits)
			{
				int value = Convert.ToInt32(card.Type);
                Credits.Instance.Value += value;
			}
			if (card.Id == MapCardType.mercenarie)
            {
				Mercenarie.MercType mercType = (Mercenarie.MercType)Enum.Parse(typeof(Mercenarie.MercType), card.Type);
				Mercenaries.Instance.Unlock(mercType, false);
            }
        }

        private void checkVersions()
        {
            // Each key reads 0 until set, so each block runs once per install; the PlayerProfile
            // flags it sets are true only during the launch that set the key.
            if (PlayerPrefs.GetInt("FirstLaunchAfrerUpdate1.1", 0) == 0)
            {
                Debug.Log("<color=white>Первый запуск после апдейта 1.1</color>");
                PlayerPrefs.SetInt("FirstLaunchAfrerUpdate1.1", 1);
                PlayerProfile.firstLaunchAfterUpdate = true;
            }
            if (PlayerPrefs.GetInt("FirstLaunchAfrerUpdate1.1.30", 0) == 0)
            {
                Debug.Log("<color=white>Первый запуск после апдейта 1.1.30</color>");
                PlayerPrefs.SetInt("FirstLaunchAfrerUpdate1.1.30", 1);
				// The extra saving and key deletion run only when fullPerkLevelsCount is above
				// zero.
				if (Mercenaries.fullPerkLevelsCount > 0)
				{
					PlayerPrefs.SetInt("InitialVersionUser", 1);
					Singleton<Mercenaries>.Instance.Save();
					PlayerPrefs.DeleteKey("RaidMenu.data2");
				}
            }
            if (PlayerPrefs.GetInt("FirstLaunchAfrerUpdate1.1.40", 0) == 0)
            {
                Debug.Log("<color=white>Первый запуск после апдейта 1.1.40</color>");
                PlayerPrefs.SetInt("FirstLaunchAfrerUpdate1.1.40", 1);
                PlayerProfile.firstLaunchAfterUpdate10140 = true;
            }
            if (PlayerPrefs.GetInt("FirstLaunchAfrerUpdate1.1.53", 0) == 0)
            {
                Debug.Log("<color=white>Первый запуск после апдейта 1.1.50</color>");
                PlayerPrefs.SetInt("FirstLaunchAfrerUpdate1.1.53", 1);
                PlayerProfile.firstLaunchAfterUpdate10153 = true;
            }

			if (PlayerPrefs.GetInt("FirstLaunchAfrerUpdate1.2.20", 0) == 0)
			{
				Debug.Log("<color=white>Первый запуск после апдейта 1.2.20</color>");
				PlayerPrefs.SetInt("FirstLaunchAfrerUpdate1.2.20", 1);
				PlayerProfile.firstLaunchAfterUpdate10220 = true;
			}

        }

    }

}
