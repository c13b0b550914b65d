// Stand-in for the plugins the scripts import: SimpleFileBrowser (the load dialog waits for the host's answer),
// UniClipboard (an in-memory clipboard) and the Discord Game SDK (keeps the last activity; no Discord client here).
using System;
using System.Collections;

namespace SimpleFileBrowser
{
    public static class FileBrowser
    {
        public enum PickMode
        {
            Files,
            Folders,
            FilesAndFolders
        }

        public class Filter
        {
            public readonly string name;
            public readonly string[] extensions;

            public Filter(string name, params string[] extensions)
            {
                this.name = name;
                this.extensions = extensions;
            }
        }

        internal static bool IsOpen;
        internal static Filter[] filters = new Filter[0];

        public static bool Success { get; private set; }

        public static string[] Result { get; private set; }

        public static bool SetFilters(bool showAllFilesFilter, params Filter[] filterList)
        {
            // showAllFilesFilter is ignored; SimpleFileBrowser adds an "All Files" entry to the
            // filter list when it is true.
            filters = filterList;
            return true;
        }

        public static bool SetDefaultFilter(string defaultFilter)
        {
            return true;
        }

        public static IEnumerator WaitForLoadDialog(PickMode pickMode)
        {
            IsOpen = true;
            Success = false;
            Result = null;
            while (IsOpen)
            {
                yield return null;
            }
        }

        // Host: the user picked this path, or cancelled (null).
        internal static void Answer(string path)
        {
            Success = path != null;
            Result = path != null ? new[] { path } : null;
            IsOpen = false;
        }
    }
}

public static class UniClipboard
{
    internal static string text = "";

    public static void SetText(string value)
    {
        text = value;
    }

    public static string GetText()
    {
        return text;
    }
}

namespace Discord
{
    public enum CreateFlags : ulong
    {
        Default = 0,
        NoRequireDiscord = 1
    }

    public enum Result
    {
        Ok
    }

    public struct ActivityAssets
    {
        public string LargeImage;
        public string LargeText;
    }

    public struct ActivityTimestamps
    {
        public long Start;
    }

    public struct Activity
    {
        public string Details;
        public string State;
        public ActivityAssets Assets;
        public ActivityTimestamps Timestamps;
    }

    public class ActivityManager
    {
        internal static Activity? last;

        public delegate void UpdateActivityHandler(Result result);

        public void UpdateActivity(Activity activity, UpdateActivityHandler callback)
        {
            last = activity;
            // The callback runs at once, inside UpdateActivity; the Discord SDK calls it later,
            // from RunCallbacks, which is empty in this stub.
            callback(Result.Ok);
        }
    }

    public class Discord
    {
        private readonly ActivityManager activityManager = new ActivityManager();

        public Discord(long clientId, ulong flags)
        {
        }

        public void RunCallbacks()
        {
        }

        public ActivityManager GetActivityManager()
        {
            return activityManager;
        }
    }
}
