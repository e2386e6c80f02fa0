/*
 * Returns the current system locale as a plain string value.
 */
using System;

namespace BridgeApp.Service {
    public interface ILocaleService
    {
        String GetSystemLocale();
    }
}
