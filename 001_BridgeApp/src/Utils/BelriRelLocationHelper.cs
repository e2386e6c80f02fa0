/*
 * Loads a four-level location table from an embedded JSON resource and serves it as a cascade of
 * lookups. Callers go from continent to state, city and mode. Each getter takes the keys chosen
 * above it and returns the keys one level down. The last getter turns a full key path into the
 * stored curve number. All getters only read the shared static mapping.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace BridgeApp.Utils
{
    public static partial class BelriRelLocationHelper
    {
        /// <summary>
        /// Continent, country and city keys of Locations, then VALUE_OFFICE / VALUE_CIRCADIAN, to the
        /// daylight curve number, read once from the embedded BelriRelLocations.json. The office curve
        /// is the city's 10° latitude band, 1 + (latitude + 60) / 10; the circadian curve is that | 16.
        /// </summary>
        public static Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, int>>>> locationMapping = LoadLocationMapping();

        private static Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, int>>>> LoadLocationMapping()
        {
            // Runs from the static field initializer, so the resource is read once, when the class
            // is first used; the string must match the embedded file's namespace-qualified
            // resource name.
            using (var reader = new StreamReader(typeof(BelriRelLocationHelper).Assembly.GetManifestResourceStream("BridgeApp.Utils.BelriRelLocations.json")))
            {
                return JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, int>>>>>(reader.ReadToEnd());
            }
        }

        public static List<string> getContinents()
        {
            // Copies the keys into a new list, so callers may change the result without touching
            // the mapping; the other getters copy the same way.
            return new List<string>(locationMapping.Keys);
        }

        public static List<string> getStates(string continentKey)
        {
            // An unknown continent gives an empty list instead of an exception, as unknown keys do
            // in the getters below.
            if (locationMapping.ContainsKey(continentKey))
            {
                return new List<string>(locationMapping[continentKey].Keys);
            }
            return new List<string>();
        }

        public static List<string> getCities(string continentKey, string stateKey)
        {
            if (locationMapping.ContainsKey(continentKey) && locationMapping[continentKey].ContainsKey(stateKey))
            {
                return new List<string>(locationMapping[continentKey][stateKey].Keys);
            }
            return new List<string>();
        }

        public static List<string> getModes(string continentKey, string stateKey, string cityKey)
        {
            // Each ContainsKey check guards the next indexer, since indexing a missing key would
            // throw.
            if (locationMapping.ContainsKey(continentKey) && locationMapping[continentKey].ContainsKey(stateKey) && locationMapping[continentKey][stateKey].ContainsKey(cityKey))
            {
                return new List<string>(locationMapping[continentKey][stateKey][cityKey].Keys);
            }
            return new List<string>();
        }

        public static int getModeValue(string continentKey, string stateKey, string cityKey, string modeKey)
        {
            if (locationMapping.ContainsKey(continentKey) && locationMapping[continentKey].ContainsKey(stateKey) && locationMapping[continentKey][stateKey].ContainsKey(cityKey) && locationMapping[continentKey][stateKey][cityKey].ContainsKey(modeKey))
            {
                return locationMapping[continentKey][stateKey][cityKey][modeKey];
            }
            // Any missing key in the path returns 0, for example an unknown mode name for a known
            // city.
            return 0;
        }
    }
}
