/*
 * Holds one lazily created shared instance with settable screen width, height and density, plus
 * static platform flags. Its helpers turn strings into numbers and colours, and build image
 * sources from embedded resources by prefixing names with the icons or images namespace.
 */
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace BridgeApp
{
    public class ResourceProvider
    {
        private static ResourceProvider _instance;

        public static bool iOS { get; set; }
        public static bool Android { get; set; }

        private const string ICON_PATH = "BridgeApp.Resources.Icons.";

        ResourceProvider()
        {

        }

        /// <summary>
        /// Because the constructor is private, this is the only way to get an instance: the first
        /// call creates it and later calls return that same object.
        /// </summary>
        public static ResourceProvider GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ResourceProvider();
            }
            return _instance;
        }

        public int ScreenWidth
        {
            get;
            set;
        }
        
        public int ScreenHeight
        {
            get;
            set;
        }

        public float Density
        {
            get;
            set;
        }

        public int GetDimen(string dimension)
        {
            int result = 0;
            // TryParse sets result to 0 when parsing fails, so "12" gives 12 but "12dp" or null gives
            // 0.
            int.TryParse(dimension, out result);
            return result;
        }
        
        public Color GetColor(string resource)
        {
            return Color.FromHex(resource);
        }
        
        public SvgImageSource GetSvgImageFromRes(string resource)
        {
            return SvgImageSource.FromResource(ICON_PATH + resource, null, 0, 0, true, null);
        }
        
        public EmbeddedResourceImageSource GetImageFromRes(string resource)
        {
            return new EmbeddedResourceImageSource(new System.Uri("resource://BridgeApp.Resources.Images." + resource));
        }

        public Xamarin.Forms.ImageSource GetImageSourceFromRes(string resource)
        {
            // Passing this type makes the resource lookup use the assembly that contains
            // ResourceProvider.
            return ImageSource.FromResource("BridgeApp.Resources.Images." + resource, typeof(ResourceProvider));
        }
    }
}
