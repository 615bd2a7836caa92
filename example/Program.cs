// The engine's part for the game's scripts: builds each scene's objects as its scene file would,
// runs the frame loop in real time, and forwards the device's input read from standard input, one
// line each: tap, yes, no, pause, resume, quit.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using DeadShell;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Every object the loading scene built, kept so that OnSceneLoaded can destroy them all once
    /// the next scene loads.
    /// </summary>
    private static readonly List<GameObject> loadingScene = new List<GameObject>();

    /// <summary>
    /// The loading scene: the Loader with each of its fields, and the borders.
    /// </summary>
    public static Loader BuildLoadingScene()
    {
        // Subscribed before anything is built; the handler removes itself, so only the next scene
        // load builds the main scene.
        SceneManager.sceneLoaded += OnSceneLoaded;
        Make("StartupBorders", true).AddComponent<StartupBorders>();
        GameObject intro = Make("Intro", false);
        intro.AddComponent<Animator>();
        Loader loader = Make("Loader", true).AddComponent<Loader>();
        Set(loader, "loadingBar", Make("LoadingBar", true).AddComponent<Image>());
        GameObject logo = Make("LogoHC", true);
        logo.AddComponent<Image>();
        Set(loader, "logoHCObject", logo);
        Set(loader, "fade", Make("Fade", true).AddComponent<Image>());
        Set(loader, "introTransform", intro.AddComponent<Transform>());
        Set(loader, "audioSource", Make("IntroMusic", true).AddComponent<AudioSource>());
        Set(loader, "splashImage", Make("Splash", false).AddComponent<RectTransform>());
        Set(loader, "loadingStatus", Make("LoadingStatus", false).AddComponent<Text>());
        // Must run before Activate, which clears building; after it the list would be empty and
        // none of these objects would be destroyed.
        loadingScene.AddRange(building.Select(b => b.Key));
        // Objects are switched on only now, after every field is set, so components on them wake
        // with their references already filled.
        Activate();
        return loader;
    }

    /// <summary>
    /// The main scene, built when the loader activates it: the GameManager with its managers and
    /// fps label.
    /// </summary>
    private static void BuildMainScene()
    {
        MenuManager menuManager = Make("MenuManager", true).AddComponent<MenuManager>();
        AdsManager adsManager = Make("AdsManager", true).AddComponent<AdsManager>();
        ScreenManager screenManager = Make("ScreenManager", true).AddComponent<ScreenManager>();
        GameObject fps = Make("FpsLabel", true);
        fps.AddComponent<Text>();
        GameManager manager = Make("GameManager", true).AddComponent<GameManager>();
        Set(manager, "menuManager", menuManager);
        Set(manager, "adsManager", adsManager);
        Set(manager, "screenManager", screenManager);
        Set(manager, "fpsDebugLabel", fps);
        Activate();
    }

    /// <summary>
    /// Forwards one line of input; false once the line is quit.
    /// </summary>
    public static bool Input(string line)
    {
        // Looked up for every line; yes and no do nothing when no DSPopup is in the scene.
        DSPopup popup = UnityEngine.Object.FindObjectOfType<DSPopup>();
        // Any other line, empty ones included, is ignored and keeps the loop running.
        switch (line)
        {
            case "tap": Engine.Tap(); break;
            case "yes": if (popup != null) popup.OnYesClick(); break;
            case "no": if (popup != null) popup.OnNoClick(); break;
            case "pause": Engine.SendPause(true); break;
            case "resume": Engine.SendPause(false); break;
            case "quit": Engine.SendQuit(); return false;
        }
        return true;
    }

    private static void OnSceneLoaded(Scene scene)
    {
        // Unsubscribes first, so this handler runs for a single scene load.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        foreach (GameObject go in loadingScene) UnityEngine.Object.Destroy(go);
        loadingScene.Clear();
        BuildMainScene();
    }

    private static readonly List<KeyValuePair<GameObject, bool>> building = new List<KeyValuePair<GameObject, bool>>();

    private static GameObject Make(string name, bool active)
    {
        GameObject go = new GameObject(name);
        // Each object starts inactive and is queued with the state it should end in, so nothing
        // added to it wakes before Activate runs.
        go.SetActive(false);
        building.Add(new KeyValuePair<GameObject, bool>(go, active));
        return go;
    }

    private static void Activate()
    {
        // Applies each queued state in the order the objects were made, then empties the queue for
        // the next scene.
        foreach (KeyValuePair<GameObject, bool> built in building) built.Key.SetActive(built.Value);
        building.Clear();
    }

    private static void Set(object target, string field, object value)
    {
        // Finds the field by its exact name on the target's runtime type, public or not; a
        // misspelled name makes GetField return null, and SetValue then throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}

public static class Program
{
    public static void Main()
    {
        // Shared by the reader thread, which adds lines, and the frame loop, which takes them.
        ConcurrentQueue<string> input = new ConcurrentQueue<string>();
        // A background thread, so a ReadLine still waiting does not keep the process alive after
        // Main returns.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) input.Enqueue(line.Trim());
            // End of standard input counts as quit, so the loop ends.
            input.Enqueue("quit");
        }) { IsBackground = true }.Start();

        Scenes.BuildLoadingScene();
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        while (true)
        {
            string line;
            // Every line that arrived since the last frame is handled before the next frame; a
            // quit returns before any later line or frame.
            while (input.TryDequeue(out line))
                if (!Scenes.Input(line)) return;
            // A 16 ms sleep caps the loop near 60 frames a second; the real step is measured
            // below.
            Thread.Sleep(16);
            double now = clock.Elapsed.TotalSeconds;
            // Each frame gets the measured time since the previous one: now 1.250 s and last 1.233
            // s give 0.017 s. The first frame gets the time since the clock started.
            Engine.Frame((float)(now - last));
            last = now;
        }
    }
}
