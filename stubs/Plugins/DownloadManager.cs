// Stand-in for Xam.Plugins.DownloadManager: CrossDownloadManager.Current downloads a file with
// HttpClient into DestinationFolder and reports each Status change.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.DownloadManager.Abstractions;

namespace Plugin.DownloadManager.Abstractions
{
    public enum DownloadFileStatus
    {
        INITIALIZED,
        PENDING,
        RUNNING,
        PAUSED,
        COMPLETED,
        FAILED
    }

    public interface IDownloadFile : INotifyPropertyChanged
    {
        DownloadFileStatus Status { get; }
        string DestinationPathName { get; }
    }

    public interface IDownloadManager : INotifyCollectionChanged
    {
        IDownloadFile CreateDownloadFile(string url, IDictionary<string, string> headers);
        void Start(IDownloadFile file, bool mobileNetworkAllowed = true);
    }
}

namespace Plugin.DownloadManager
{
    public static class CrossDownloadManager
    {
        /// <summary>Folder the files are written to (the phone sets its download folder).</summary>
        public static string DestinationFolder { get; set; } = Path.GetTempPath();

        public static IDownloadManager Current { get; } = new DownloadManagerImplementation();
    }

    internal class DownloadFile : IDownloadFile
    {
        private DownloadFileStatus _status = DownloadFileStatus.INITIALIZED;

        public DownloadFile(string url, IDictionary<string, string> headers)
        {
            Url = url;
            Headers = headers ?? new Dictionary<string, string>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Url { get; }
        public IDictionary<string, string> Headers { get; }
        public string DestinationPathName { get; set; }

        public DownloadFileStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            }
        }
    }

    internal class DownloadManagerImplementation : IDownloadManager
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly List<IDownloadFile> _queue = new List<IDownloadFile>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IDownloadFile CreateDownloadFile(string url, IDictionary<string, string> headers)
        {
            return new DownloadFile(url, headers);
        }

        public void Start(IDownloadFile file, bool mobileNetworkAllowed = true)
        {
            var download = (DownloadFile)file;
            lock (_queue)
                _queue.Add(download);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, file));
            download.Status = DownloadFileStatus.PENDING;
            Task.Run(() => Download(download));
        }

        private async Task Download(DownloadFile file)
        {
            file.Status = DownloadFileStatus.RUNNING;
            var status = DownloadFileStatus.FAILED;
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, file.Url);
                foreach (var header in file.Headers)
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                using (var response = await Client.SendAsync(request))
                {
                    response.EnsureSuccessStatusCode();
                    Directory.CreateDirectory(CrossDownloadManager.DestinationFolder);
                    var path = Path.Combine(CrossDownloadManager.DestinationFolder, Path.GetFileName(new Uri(file.Url).LocalPath));
                    using (var output = File.Create(path))
                        await response.Content.CopyToAsync(output);
                    file.DestinationPathName = path;
                }
                status = DownloadFileStatus.COMPLETED;
            }
            catch (Exception)
            {
            }
            file.Status = status;
            int index;
            lock (_queue)
            {
                index = _queue.IndexOf(file);
                _queue.RemoveAt(index);
            }
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, file, index));
        }
    }
}
