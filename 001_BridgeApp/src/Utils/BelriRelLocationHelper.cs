using System.Collections.Generic;

namespace BridgeApp.Utils
{
    public static partial class BelriRelLocationHelper
    {
        public static Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, int>>>> locationMapping;

        public static List<string> getContinents()
        {
            return new List<string>(locationMapping.Keys);
        }

        public static List<string> getStates(string continentKey)
        {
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
            return 0;
        }
    }
}
