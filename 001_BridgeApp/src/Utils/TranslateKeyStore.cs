using System;
using System.Collections.Generic;
using BridgeApp.Resources.Values.Remotes;
namespace BridgeApp.Utils
{
    /// <summary>
    /// Stores a key value Pair 
    /// </summary>
    public class TranslateSelectorKeyValuePair<String, H>
    {
        /// <summary>
        /// The Key Value Pair in the given Strings.
        /// </summary>
        public KeyValuePair<string, H> storedPair;

        /// <summary>
        /// Initialises a new KeyValue Pair.
        /// </summary>
        /// <param name="pair">The Given Key Value Pair</param>
        public TranslateSelectorKeyValuePair(KeyValuePair<string, H> pair)
        {
            this.storedPair = pair;
        }

        /// <summary>
        /// The key of the saved Key Value Pair
        /// </summary>
        public string Key
        {
            get { return storedPair.Key; }
        }

        /// <summary>
        /// The value of the saved Key Value Pair
        /// </summary>
        public H Value
        {
            get { return storedPair.Value; }
        }

        public string GetTranslatedKey
        {
            get { return SelectorStrings.ResourceManager.GetString(storedPair.Key) ?? storedPair.Key; }
        }
    }

    /// <summary>
    /// Stores a key value Pair 
    /// </summary>
    public class TranslateRemoteKeyValuePair<String, H>
    {
        /// <summary>
        /// The Key Value Pair in the given Strings.
        /// </summary>
        public KeyValuePair<string, H> storedPair;

        /// <summary>
        /// Initialises a new KeyValue Pair.
        /// </summary>
        /// <param name="pair">The Given Key Value Pair</param>
        public TranslateRemoteKeyValuePair(KeyValuePair<string, H> pair)
        {
            this.storedPair = pair;
        }

        /// <summary>
        /// The key of the saved Key Value Pair
        /// </summary>
        public string Key
        {
            get { return storedPair.Key; }
        }

        /// <summary>
        /// The value of the saved Key Value Pair
        /// </summary>
        public H Value
        {
            get { return storedPair.Value; }
        }

        public string GetTranslatedKey
        {
            get { return RemoteStrings.ResourceManager.GetString(storedPair.Key) ?? storedPair.Key; }
        }
    }
}
