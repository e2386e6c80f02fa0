// Stand-in for Xamarin.FFImageLoading.Svg.Forms: SvgCachedImage and SvgImageSource. An SVG loads
// as its text from the embedded resource with the replace maps applied (no renderer here to
// draw it), then Finish is raised.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgImageSource : ImageSource
    {
        /// <summary>vectorWidth, vectorHeight and useDipUnits size the rendering; there is none here.</summary>
        public SvgImageSource(ImageSource imageSource, int vectorWidth, int vectorHeight, bool useDipUnits, Dictionary<string, string> replaceStringMap = null)
        {
            ImageSource = imageSource;
            ReplaceStringMap = replaceStringMap;
        }

        public ImageSource ImageSource { get; }

        public Dictionary<string, string> ReplaceStringMap { get; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SvgImageSource FromResource(string resource, Assembly resolvingAssembly = null, int vectorWidth = 0, int vectorHeight = 0, bool useDipUnits = true, Dictionary<string, string> replaceStringMap = null)
        {
            var source = new EmbeddedResourceImageSource(resource, resolvingAssembly ?? Assembly.GetCallingAssembly());
            return new SvgImageSource(source, vectorWidth, vectorHeight, useDipUnits, replaceStringMap);
        }
    }

    public class SvgCachedImage : CachedImage
    {
        public Dictionary<string, string> ReplaceStringMap { get; set; } = new Dictionary<string, string>();

        protected override Func<Stream, byte[]> CreateReader()
        {
            var maps = new List<KeyValuePair<string, string>>();
            if (Source is SvgImageSource svg && svg.ReplaceStringMap != null)
                maps.AddRange(svg.ReplaceStringMap);
            if (ReplaceStringMap != null)
                maps.AddRange(ReplaceStringMap);
            return stream =>
            {
                var text = new StreamReader(stream).ReadToEnd();
                foreach (var pair in maps)
                    text = text.Replace(pair.Key, pair.Value);
                return Encoding.UTF8.GetBytes(text);
            };
        }

        protected override Task<Stream> OpenAsync(ImageSource source)
        {
            return base.OpenAsync(source is SvgImageSource svg ? svg.ImageSource : source);
        }
    }
}
