using System;
using System.IO;
using System.Linq;
using DeadShell;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts a new run of the game from cleared prefs, with no account, an empty cloud and
/// the internet on, and reads what the game printed.
/// </summary>
public abstract class GameTest : IDisposable
{
    private const float Step = 0.05f;
    private readonly TextWriter console = Console.Out;
    protected readonly StringWriter log = new StringWriter();
    protected readonly string cloud = Path.Combine(Path.GetTempPath(), "deadshell-tests", Guid.NewGuid().ToString());

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("PLAYER_PREFS", Path.Combine(cloud, "prefs.txt"));
        Environment.SetEnvironmentVariable("PLAY_GAMES_CLOUD", cloud);
        Environment.SetEnvironmentVariable("PLAY_GAMES_PLAYER", null);
        Environment.SetEnvironmentVariable("NO_INTERNET", null);
        Directory.CreateDirectory(cloud);
        PlayerPrefs.DeleteAll();
        NewProcess();
        Console.SetOut(log);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        Directory.Delete(cloud, true);
    }

    /// <summary>What a new run of the program starts without.</summary>
    protected static void NewProcess()
    {
        Engine.Reset();
        PlayerProfile.firstLaunchAfterUpdate = PlayerProfile.firstLaunchAfterUpdate10140 = false;
        PlayerProfile.firstLaunchAfterUpdate10153 = PlayerProfile.firstLaunchAfterUpdate10220 = false;
    }

    protected static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += Step)
            Engine.Frame(Step);
    }

    protected static void RunUntil(Func<bool> done, float maxSeconds = 60f)
    {
        for (float t = 0; !done(); t += Step)
        {
            Assert.True(t < maxSeconds, "timed out");
            Engine.Frame(Step);
        }
    }

    protected static bool IntroShown
    {
        get { return UnityEngine.Object.FindObjectOfType<Animator>() != null; }
    }

    protected static bool Open<T>() where T : Component
    {
        return UnityEngine.Object.FindObjectOfType<T>() != null;
    }

    /// <summary>Runs the loading scene until its intro is shown.</summary>
    protected static Loader LoadUntilIntro()
    {
        Loader loader = Scenes.BuildLoadingScene();
        RunUntil(() => IntroShown);
        return loader;
    }

    /// <summary>Starts the game, skips the intro and runs until the main scene has started.</summary>
    protected static GameManager StartGame()
    {
        LoadUntilIntro();
        Engine.Tap();
        RunUntil(() => Open<GameManager>());
        Run(0.1f);
        return GameManager.Instance;
    }

    /// <summary>A field that the scene file sets.</summary>
    protected static T SceneField<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(target);
    }

    protected static void SignIn(string account)
    {
        Environment.SetEnvironmentVariable("PLAY_GAMES_PLAYER", account);
    }

    protected int Count(string text)
    {
        return log.ToString().Split(text).Length - 1;
    }

    protected static string Stamp(DateTime time)
    {
        return time.ToBinary().ToString();
    }

    /// <summary>Puts a saved game with this payload into an account's cloud.</summary>
    protected void WriteCloud(string accountId, string payload, string title = "DeadShellCloudSave")
    {
        Directory.CreateDirectory(Path.Combine(cloud, accountId));
        File.WriteAllText(Path.Combine(cloud, accountId, title + ".snapshot"), payload);
    }

    protected string ReadCloud(string accountId, string file)
    {
        string path = Path.Combine(cloud, accountId, file);
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }
}
