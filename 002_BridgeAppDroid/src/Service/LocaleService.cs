using System.Globalization;
using BridgeApp.Service;

[assembly: Xamarin.Forms.Dependency(typeof(BridgeApp.Droid.Service.LocaleService))]

namespace BridgeApp.Droid.Service
{
    class LocaleService : ILocaleService
    {
        public string GetSystemLocale()
        {
            return CultureInfo.CurrentUICulture.Name;
        }
    }
}
