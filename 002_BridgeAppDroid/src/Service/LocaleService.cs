using System.Globalization;
using BridgeApp.Service;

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
