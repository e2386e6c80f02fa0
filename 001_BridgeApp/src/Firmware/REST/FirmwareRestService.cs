/*
 * Talks to the firmware REST service through one shared HttpClient whose default apiKey header
 * carries either a stored beta key or the built-in key. The beta key setter saves the value in the
 * application properties under "BetaKey", and the constructor restores it from there.
 * setBetaApiKey changes the key only after the validation endpoint accepts the candidate. Firmware
 * lookups format an endpoint URL, fetch it and deserialize the JSON into FirmwareEntry objects.
 */
using BridgeApp.Service;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BridgeApp.Firmware.REST
{
    class FirmwareRestService : IFirmwareRestService
    {
        HttpClient client;
        private static FirmwareRestService instance;

        private string _betaApiKeyValue = "";
        /// <summary>
        /// Writing through this property also saves the value to the application properties, so a
        /// cleared key is stored as an empty string.
        /// </summary>
        private string _betaApiKey
        {
            get { return _betaApiKeyValue; }
            set
            {
                _betaApiKeyValue = value;
                Xamarin.Forms.Application.Current.Properties["BetaKey"] = value;
            }
        }

        public static FirmwareRestService Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FirmwareRestService();
                }
                return instance;
            }
        }
        /// <summary>
        /// The header is set here from the restored beta key, or from the built-in key when none
        /// was saved.
        /// </summary>
        private FirmwareRestService()
        {
            client = new HttpClient();
            if (Application.Current.Properties.ContainsKey("BetaKey"))
            {
                this._betaApiKey = Application.Current.Properties["BetaKey"] as string;
            }
            UpdateRequestHeader();
        }

        /// <summary>
        /// Errors are swallowed and a non-success status also yields null, so callers see null both
        /// when no firmware exists and when the request failed.
        /// </summary>
        public async Task<FirmwareEntry> getNewestFirmware(string device_id)
        {
            FirmwareEntry newestFirmware = null;
            string uri = FirmwareRestConstants.getRestString(FirmwareRestConstants.getNewestForDevice);
            uri = string.Format(uri, device_id);
            try
            {
                newestFirmware = await getFirmware(uri);
            }
            catch (Exception e)
            {
            }
            return newestFirmware;
        }


        /// <summary>
        /// Removing before adding keeps a single apiKey value; Add alone would append a second
        /// value to the header.
        /// </summary>
        private void UpdateRequestHeader()
        {
            client.DefaultRequestHeaders.Remove("apiKey");
            client.DefaultRequestHeaders.Add("apiKey", getRestApiKey());
        }

        /// <summary>
        /// An empty beta key falls back to the built-in key.
        /// </summary>
        private string getRestApiKey()
        {
            if (_betaApiKey != "")
            {
                return _betaApiKey;
            }
            return FirmwareRestConstants.apiKey;
        }


        public string getBetaApiKey()
        {
            return this._betaApiKey;
        }

        /// <summary>
        /// The candidate goes into the shared header only for the validation request. finally then
        /// rebuilds the header from the stored key, which is the candidate on success and the
        /// previous key otherwise. Empty input is rejected without a request, and exceptions other
        /// than HttpRequestException propagate after the header is restored.
        /// </summary>
        public async Task<KeyValidationStates> setBetaApiKey(string input)
        {
            if(input == "")
            {
                return KeyValidationStates.invalid;
            }
            try
            {
                var uri = new Uri(FirmwareRestConstants.getRestString(FirmwareRestConstants.validateApiKey));

                client.DefaultRequestHeaders.Remove("apiKey");
                client.DefaultRequestHeaders.Add("apiKey", input);

                var response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    this._betaApiKey = input;
                    return KeyValidationStates.success;
                }
                else
                {
                    return KeyValidationStates.invalid;
                }
            }
            catch (HttpRequestException e)
            {
                return KeyValidationStates.error;
            }
            finally
            {
                UpdateRequestHeader();
            }
        }
        /// <summary>
        /// Clearing also saves the empty value and switches the header back to the built-in key.
        /// </summary>
        public KeyValidationStates clearBetaApiKey()
        {
            this._betaApiKey = "";
            this.UpdateRequestHeader();
            return KeyValidationStates.cleared;
        }

        /// <summary>
        /// Unlike getNewestFirmware, request errors reach the caller here; a non-success status
        /// still returns null.
        /// </summary>
        public async Task<FirmwareEntry> getFirmwareFromVersion(string device_id, string version)
        {
            FirmwareEntry result = null;
            string uri = FirmwareRestConstants.getRestString(FirmwareRestConstants.getVersionForDevice);
            uri = string.Format(uri, device_id, version);
            try
            {
                result = await getFirmware(uri);
            }
            catch (Exception e)
            {
                throw e;
            }
            return result;
        }

        private async Task<FirmwareEntry> getFirmware(string uri)
        {
            FirmwareEntry firmwareEntry = null;
            // Formatting with string.Empty fills any remaining {0} placeholder with nothing before
            // the Uri is built.
            var target = new Uri(string.Format(uri, string.Empty));
            try
            {
                var response = await client.GetAsync(target);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    firmwareEntry = JsonConvert.DeserializeObject<FirmwareEntry>(content);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return firmwareEntry;
        }
        /// <summary>
        /// Same flow as getFirmware, but it deserializes a JSON array into a list.
        /// </summary>
        private async Task<List<FirmwareEntry>> getFirmwareList(string uri)
        {
            List<FirmwareEntry> firmwareEntries = null;
            var target = new Uri(string.Format(uri, string.Empty));
            try
            {
                var response = await client.GetAsync(target);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    firmwareEntries = JsonConvert.DeserializeObject<List<FirmwareEntry>>(content);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return firmwareEntries;
        }
    }
}
