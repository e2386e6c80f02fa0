/*
 * Supplies a list of floor-name presets that suits the user's language. A static constructor
 * builds a table once, keyed by two-letter language code ("de", "en" and "fr"), mapping to arrays
 * of strings from the Presets resources. FloorPresets reads the current UI culture on every call
 * and returns the matching array, or the English one for any other language.
 */
using BridgeApp.Resources.Values;
using System.Collections.Generic;
using System.Globalization;

namespace BridgeApp.Utils
{
    class PresetManager
    {
        /// <summary>
        /// The stored arrays are handed out directly, so every caller gets the same array instance.
        /// An element changed by one caller is seen by later reads.
        /// </summary>
        private static Dictionary<string, string[]> _floorPresets;

        static PresetManager()
        {
            _floorPresets = new Dictionary<string, string[]>();

            // The German list is the longest, with 21 entries, against 12 for English and 8 for
            // French.
            _floorPresets.Add("de", new string[]
            {
                Presets.Cellar,
                Presets.Basement,
                Presets.GroundFloor,
                Presets.Parterre,
                Presets.Mezzanine,
                Presets.BetweenFloors,
                Presets.UpperFloor,
                Presets.TopFloor,
                Presets.Attic,
                Presets.FirstOG,
                Presets.SecondOG,
                Presets.ThirdOG,
                Presets.FourthOG,
                Presets.FirstFloor,
                Presets.SecondFloor,
                Presets.ThirdFloor,
                Presets.FourthFloor,
                Presets.FirstLevel,
                Presets.SecondLevel,
                Presets.ThirdLevel,
                Presets.FourthLevel
            });

            _floorPresets.Add("en", new string[]
            {
                Presets.Basement,
                Presets.GroundFloor,
                Presets.Mezzanine,
                Presets.UpperFloor,
                Presets.FirstFloor,
                Presets.SecondFloor,
                Presets.ThirdFloor,
                Presets.FourthFloor,
                Presets.FirstLevel,
                Presets.SecondLevel,
                Presets.ThirdLevel,
                Presets.FourthLevel
            });

            _floorPresets.Add("fr", new string[]
            {
                Presets.Basement,
                Presets.GroundFloor,
                Presets.Mezzanine,
                Presets.UpperFloor,
                Presets.FirstFloor,
                Presets.SecondFloor,
                Presets.ThirdFloor,
                Presets.FourthFloor
            });
        }

        // Returns the Floor Presets best match for the currently used language
        public static string[] FloorPresets
        {
            get
            {
                // Only the language part of the culture counts. For example, "de-AT" and "de-CH"
                // both give "de" and share one list, while "it" is not a key.
                var languageCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

                // This fallback keeps the indexer below from throwing KeyNotFoundException for
                // languages without their own list.
                if (!_floorPresets.ContainsKey(languageCode))
                {
                    return _floorPresets["en"];
                }
                
                return _floorPresets[languageCode];
            }
        }
    }
}
