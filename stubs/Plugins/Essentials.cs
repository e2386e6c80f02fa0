// Stand-in for Xamarin.Essentials (its netstandard build throws): the members the shared code
// calls. Sharing and keeping the screen on are the phone's work, so they are handed to it:
// Share.Requested and DeviceDisplay.KeepScreenOnChanged.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class ExperimentalFeatures
    {
        private static readonly HashSet<string> Enabled = new HashSet<string>();

        public static void Enable(params string[] featureNames)
        {
            lock (Enabled)
                foreach (var name in featureNames)
                    Enabled.Add(name);
        }
    }

    public static class DeviceDisplay
    {
        private static bool _keepScreenOn;

        public static event Action<bool> KeepScreenOnChanged;

        public static bool KeepScreenOn
        {
            get { return _keepScreenOn; }
            set
            {
                _keepScreenOn = value;
                KeepScreenOnChanged?.Invoke(value);
            }
        }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
        public string ContentType { get; set; }
    }

    public class ShareFileRequest
    {
        public ShareFileRequest(string title, ShareFile file)
        {
            File = file;
        }

        public ShareFile File { get; }
    }

    public static class Share
    {
        /// <summary>The phone's share sheet: receives each request.</summary>
        public static event Action<ShareFileRequest> Requested;

        public static Task RequestAsync(ShareFileRequest request)
        {
            Requested?.Invoke(request);
            return Task.CompletedTask;
        }
    }
}
