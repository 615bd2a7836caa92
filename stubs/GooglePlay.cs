// Stand-in for the Google Play services plug-in. Sign-in is a plain stand-in: it signs in the
// account named by the setting PLAY_GAMES_PLAYER ("id:Display Name") and answers the cancelled code
// 12501 without it. Saved games are a small working one: each account's saved games are files in a
// folder named by its id under the setting PLAY_GAMES_CLOUD (default: play-games-cloud in the
// system temp folder). Callbacks are answered at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SA.Android.App;
using SA.Android.Content;
using SA.CrossPlatform.GameServices;
using SA.Foundation.Events;
using SA.Foundation.Templates;

namespace SA.Foundation.Templates
{
    public class SA_Error
    {
        public int Code { get; private set; }
        public string Message { get; private set; }
        public string FullMessage { get { return Code + "::" + Message; } }

        public SA_Error(int code, string message)
        {
            Code = code;
            Message = message;
        }
    }

    public class SA_Result
    {
        public SA_Error Error { get; internal set; }
        public bool IsSucceeded { get { return Error == null; } }

        internal static readonly SA_Error SignInRequired = new SA_Error(4, "SIGN_IN_REQUIRED");
    }
}

namespace SA.Foundation.Events
{
    public class SA_Event
    {
        private Action listeners;

        public void AddListener(Action listener) { listeners += listener; }

        public void RemoveListener(Action listener) { listeners -= listener; }

        internal void Invoke()
        {
            if (listeners != null) listeners();
        }
    }
}

namespace SA.Android.Content
{
    public class AN_Intent
    {
        internal string screen;
    }
}

namespace SA.Android.App
{
    public class AN_ActivityResult : SA_Result { }

    /// <summary>Shows the screen an intent names as a console line; the screen closes at once.</summary>
    public class AN_ProxyActivity
    {
        public void StartActivityForResult(AN_Intent intent, Action<AN_ActivityResult> callback)
        {
            Console.WriteLine("[play games] shown " + intent.screen + " screen");
            Console.WriteLine("[play games] closed " + intent.screen + " screen");
            callback(new AN_ActivityResult());
        }

        public void Finish() { }
    }
}

namespace SA.Android.GMS.Common
{
    public static class AN_GoogleApiAvailability
    {
        public static int IsGooglePlayServicesAvailable()
        {
            return 0;
        }

        public static void MakeGooglePlayServicesAvailable(Action<SA_Result> callback)
        {
            callback(new SA_Result());
        }
    }
}

namespace SA.CrossPlatform.GameServices
{
    public enum UM_PlayerState { SignedOut, SignedIn }

    public interface UM_iPlayer
    {
        string Id { get; }
        string DisplayName { get; }
    }

    public class UM_PlayerInfo
    {
        public UM_PlayerState State { get; internal set; }
        public UM_iPlayer Player { get; internal set; }
    }

    public class UM_SignInClient
    {
        private class Player : UM_iPlayer
        {
            public string Id { get; set; }
            public string DisplayName { get; set; }
        }

        public SA_Event OnPlayerUpdated { get; private set; } = new SA_Event();
        public UM_PlayerInfo PlayerInfo { get; private set; } = new UM_PlayerInfo();

        public void SingIn(Action<SA_Result> callback)
        {
            string account = Environment.GetEnvironmentVariable("PLAY_GAMES_PLAYER");
            if (string.IsNullOrEmpty(account))
            {
                PlayerInfo = new UM_PlayerInfo();
                callback(new SA_Result { Error = new SA_Error(12501, "The user cancelled the sign-in") });
                return;
            }
            string[] parts = account.Split(new[] { ':' }, 2);
            PlayerInfo = new UM_PlayerInfo { State = UM_PlayerState.SignedIn, Player = new Player { Id = parts[0], DisplayName = parts[parts.Length - 1] } };
            OnPlayerUpdated.Invoke();
            callback(new SA_Result());
        }
    }

    public static class UM_GameService
    {
        public static UM_SignInClient SignInClient { get; private set; } = new UM_SignInClient();
    }
}

namespace SA.Android.GMS.Games
{
    public class AN_IntentResult : SA_Result
    {
        public AN_Intent Intent { get; internal set; }
    }

    public class AN_AchievementsClient
    {
        public void GetAchievementsIntent(Action<AN_IntentResult> callback)
        {
            AN_IntentResult result = new AN_IntentResult();
            if (AN_Games.AccountFolder == null) result.Error = SA_Result.SignInRequired;
            else result.Intent = new AN_Intent { screen = "achievements" };
            callback(result);
        }
    }

    public static class AN_Games
    {
        public static AN_AchievementsClient GetAchievementsClient()
        {
            return new AN_AchievementsClient();
        }

        public static AN_SnapshotsClient GetSnapshotsClient()
        {
            return new AN_SnapshotsClient();
        }

        /// <summary>The signed-in account's folder of saved games; null when nobody is signed in.</summary>
        internal static string AccountFolder
        {
            get
            {
                UM_PlayerInfo info = UM_GameService.SignInClient.PlayerInfo;
                if (info.State != UM_PlayerState.SignedIn) return null;
                string root = Environment.GetEnvironmentVariable("PLAY_GAMES_CLOUD") ?? Path.Combine(Path.GetTempPath(), "play-games-cloud");
                return Directory.CreateDirectory(Path.Combine(root, info.Player.Id)).FullName;
            }
        }
    }

    public class AN_SnapshotMetadata
    {
        public string SnapshotId { get; internal set; }
        public string Title { get; internal set; }
        public string Description { get; internal set; } = string.Empty;
        public string CoverImageUri { get; internal set; } = string.Empty;
        public string DeviceName { get; internal set; } = Environment.MachineName;
        public long PlayedTime { get; internal set; } = -1;
        public long ProgressValue { get; internal set; }
    }

    public class AN_Snapshot
    {
        internal AN_SnapshotMetadata metadata;
        private byte[] contents;

        internal AN_Snapshot(AN_SnapshotMetadata metadata, byte[] contents)
        {
            this.metadata = metadata;
            this.contents = contents;
        }

        public byte[] ReadFully() { return contents; }

        public void WriteBytes(byte[] data) { contents = data; }

        public AN_SnapshotMetadata GetMetadata() { return metadata; }
    }

    public class AN_SnapshotMetadataChange
    {
        public static readonly AN_SnapshotMetadataChange EMPTY_CHANGE = new AN_SnapshotMetadataChange();
        internal long? progressValue;

        public class Builder
        {
            private readonly AN_SnapshotMetadataChange change = new AN_SnapshotMetadataChange();

            public Builder SetProgressValue(long value)
            {
                change.progressValue = value;
                return this;
            }

            public AN_SnapshotMetadataChange Build() { return change; }
        }
    }

    public class AN_SnapshotsLoadResult : SA_Result
    {
        public List<AN_SnapshotMetadata> Snapshots { get; internal set; }
    }

    public class AN_SnapshotOpenResult : SA_Result
    {
        public AN_Snapshot Data { get; internal set; }
    }

    public class AN_SnapshotMetadataResult : SA_Result
    {
        public AN_SnapshotMetadata Metadata { get; internal set; }
    }

    public class AN_SnapshotDeleteResult : SA_Result
    {
        public string SnapshotId { get; internal set; }
    }

    /// <summary>A saved game is two files: "title.snapshot" holds its bytes, "title.progress" its progress value.</summary>
    public class AN_SnapshotsClient
    {
        public enum ResolutionPolicy { LAST_KNOWN_GOOD }

        public void Load(Action<AN_SnapshotsLoadResult> callback)
        {
            string folder = AN_Games.AccountFolder;
            AN_SnapshotsLoadResult result = new AN_SnapshotsLoadResult();
            if (folder == null) result.Error = SA_Result.SignInRequired;
            else result.Snapshots = Directory.GetFiles(folder, "*.snapshot").OrderBy(f => f).Select(f => Metadata(folder, Path.GetFileNameWithoutExtension(f))).ToList();
            callback(result);
        }

        public void Open(string name, bool createIfMissing, ResolutionPolicy policy, Action<AN_SnapshotOpenResult> callback)
        {
            string folder = AN_Games.AccountFolder;
            AN_SnapshotOpenResult result = new AN_SnapshotOpenResult();
            if (folder == null) result.Error = SA_Result.SignInRequired;
            else if (File.Exists(Path.Combine(folder, name + ".snapshot"))) result.Data = new AN_Snapshot(Metadata(folder, name), File.ReadAllBytes(Path.Combine(folder, name + ".snapshot")));
            else if (createIfMissing) result.Data = new AN_Snapshot(Metadata(folder, name), new byte[0]);
            else result.Error = new SA_Error(26570, "SNAPSHOT_NOT_FOUND");
            callback(result);
        }

        public void CommitAndClose(AN_Snapshot snapshot, AN_SnapshotMetadataChange change, Action<AN_SnapshotMetadataResult> callback)
        {
            string folder = AN_Games.AccountFolder;
            AN_SnapshotMetadataResult result = new AN_SnapshotMetadataResult();
            if (folder == null)
            {
                result.Error = SA_Result.SignInRequired;
            }
            else
            {
                string name = snapshot.metadata.Title;
                File.WriteAllBytes(Path.Combine(folder, name + ".snapshot"), snapshot.ReadFully());
                if (change.progressValue.HasValue) File.WriteAllText(Path.Combine(folder, name + ".progress"), change.progressValue.Value.ToString());
                result.Metadata = Metadata(folder, name);
            }
            callback(result);
        }

        public void Delete(AN_SnapshotMetadata meta, Action<AN_SnapshotDeleteResult> callback)
        {
            string folder = AN_Games.AccountFolder;
            AN_SnapshotDeleteResult result = new AN_SnapshotDeleteResult();
            if (folder == null) result.Error = SA_Result.SignInRequired;
            else if (!File.Exists(Path.Combine(folder, meta.Title + ".snapshot"))) result.Error = new SA_Error(26570, "SNAPSHOT_NOT_FOUND");
            else
            {
                File.Delete(Path.Combine(folder, meta.Title + ".snapshot"));
                File.Delete(Path.Combine(folder, meta.Title + ".progress"));
                result.SnapshotId = meta.SnapshotId;
            }
            callback(result);
        }

        private static AN_SnapshotMetadata Metadata(string folder, string name)
        {
            string progress = Path.Combine(folder, name + ".progress");
            return new AN_SnapshotMetadata
            {
                SnapshotId = Path.GetFileName(folder) + "/" + name,
                Title = name,
                ProgressValue = File.Exists(progress) ? long.Parse(File.ReadAllText(progress)) : 0
            };
        }
    }
}
