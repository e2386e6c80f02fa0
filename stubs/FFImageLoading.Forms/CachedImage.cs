// Stand-in for Xamarin.FFImageLoading.Forms: CachedImage, CachedImageEvents and
// EmbeddedResourceImageSource. There is no renderer here: an image loads its source's bytes
// (embedded resources and streams) whenever the source is set or reloaded, keeps them in
// ImageData and raises Finish, as loading does.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public static class CachedImageEvents
    {
        public class FinishEventArgs : EventArgs
        {
        }
    }

    public class EmbeddedResourceImageSource : ImageSource
    {
        public EmbeddedResourceImageSource(Uri uri)
        {
            Uri = uri;
        }

        public EmbeddedResourceImageSource(string resourceName, Assembly assembly)
        {
            Uri = new Uri("resource://" + resourceName);
            Assembly = assembly;
        }

        public Uri Uri { get; }

        internal Assembly Assembly { get; }

        internal string ResourceName => ResourceNameOf(Uri);

        /// <summary>"resource://Name[?assembly=…]" gives Name, its case kept.</summary>
        internal static string ResourceNameOf(Uri uri)
        {
            var name = uri.OriginalString.Substring("resource://".Length);
            var query = name.IndexOf('?');
            return query < 0 ? name : name.Substring(0, query);
        }

        /// <summary>Opens the resource in the given assembly, else in the first loaded one that has it.</summary>
        internal static Stream Open(string name, Assembly assembly)
        {
            if (assembly == null)
                assembly = AppDomain.CurrentDomain.GetAssemblies()
                    .FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceInfo(name) != null);
            return assembly?.GetManifestResourceStream(name);
        }
    }

    public class CachedImage : Image
    {
        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public event EventHandler<CachedImageEvents.FinishEventArgs> Finish;

        public bool DownsampleToViewSize
        {
            get { return (bool)GetValue(DownsampleToViewSizeProperty); }
            set { SetValue(DownsampleToViewSizeProperty, value); }
        }

        /// <summary>The loaded image (what a renderer would draw); null when loading failed.</summary>
        public byte[] ImageData { get; private set; }

        public void ReloadImage()
        {
            var source = Source;
            if (source == null)
                return;
            var read = CreateReader();
            Task.Run(async () =>
            {
                byte[] data = null;
                try
                {
                    using (var stream = await OpenAsync(source))
                        if (stream != null)
                            data = read(stream);
                }
                catch (Exception)
                {
                }
                ImageData = data;
                Finish?.Invoke(this, new CachedImageEvents.FinishEventArgs());
            });
        }

        /// <summary>The JPEG is encoded from the renderer's bitmap; with no renderer there is none.</summary>
        public Task<byte[]> GetImageAsJpgAsync(int quality = 90, int desiredWidth = 0, int desiredHeight = 0)
        {
            return Task.FromResult<byte[]>(null);
        }

        /// <summary>Reads a source stream into ImageData; called when a load starts.</summary>
        protected virtual Func<Stream, byte[]> CreateReader()
        {
            return stream =>
            {
                var buffer = new MemoryStream();
                stream.CopyTo(buffer);
                return buffer.ToArray();
            };
        }

        protected virtual Task<Stream> OpenAsync(ImageSource source)
        {
            if (source is EmbeddedResourceImageSource embedded)
                return Task.FromResult(EmbeddedResourceImageSource.Open(embedded.ResourceName, embedded.Assembly));
            if (source is UriImageSource uri)
                return Task.FromResult(uri.Uri.Scheme == "resource" ? EmbeddedResourceImageSource.Open(EmbeddedResourceImageSource.ResourceNameOf(uri.Uri), null) : null);
            if (source is IStreamImageSource streamSource)
                return streamSource.GetStreamAsync();
            return Task.FromResult<Stream>(null);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == SourceProperty.PropertyName)
                ReloadImage();
        }
    }
}
