/*
 * Talks to the catalog web service over one HttpClient and checks connectivity before each
 * request. CreateSession stores the returned session id in _sessionId, and ChangeSessionLocale
 * later puts that id into its query, so CreateSession has to succeed first. The session calls
 * return a bool, and CreateSession also raises alerts through the notification service. Search
 * returns a JSON string, which is either the server's raw body or a serialized ValueErrorJson
 * error. GetLocaleParameter maps the device locale onto one the service accepts, using the tables
 * in HttpConstants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BridgeApp.Resources.Values;
using Xamarin.Forms;
using BridgeApp.Service;

namespace BridgeApp.PIMService
{
    public class HttpConnection
    {

        private HttpClient _client;
        /// <summary>
        /// Stays unset until CreateSession succeeds, then holds the response's sessionId field.
        /// </summary>
        private string _sessionId;
        private INotificationService _notificationService;
        private IConnectivityService _connectivityService;

        public HttpConnection()
        {
            _client = new HttpClient();
            _notificationService = DependencyService.Get<INotificationService>();
            _connectivityService = DependencyService.Get<IConnectivityService>();
        }

        public async Task<bool> CreateSession()
        {
            if (!await _connectivityService.InternetAvailable()) { return false; }
            Uri uri = new Uri(HttpConstants.ServiceUrl + HttpConstants.CreateSessionService + GetLocaleParameter());
            bool returnValue = false;

            try
            {
                var jsonResponseString = await _client.GetStringAsync(uri);
                dynamic jsonResponse = JsonConvert.DeserializeObject(jsonResponseString);
                // Only an explicit false counts as failure. A response with no success field falls
                // through, stores whatever sessionId it holds (possibly null) and returns true.
                if (jsonResponse?.success == false)
                {
                    _notificationService.ShortAlert((string)jsonResponse.error.message);
                    return false;
                }
                _sessionId = jsonResponse?.sessionId;
                returnValue = true;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is JsonReaderException)
            {
                // Network and malformed-JSON errors become a generic alert; any other exception
                // propagates to the caller.
                _notificationService.ShortAlert(Strings.RequestError);
                returnValue = false;
            }

            return returnValue;
        }

        public async Task<bool> ChangeSessionLocale()
        {
            if (!await _connectivityService.InternetAvailable()) { return false; }
            // Uses the id kept by CreateSession and always asks for en-GB, whatever the device
            // locale is.
            Uri uri = new Uri(HttpConstants.ServiceUrl + HttpConstants.ChangeSessionLocaleService + "?jsessionid=" + _sessionId + "&locale=en-GB");
            try
            {
                // GetAsync does not throw on a non-success status, so the body is read and parsed
                // whatever the status code.
                var jsonResponseString = await (await _client.GetAsync(uri)).Content.ReadAsStringAsync();
                dynamic jsonResponse = JsonConvert.DeserializeObject(jsonResponseString);
                string previousLocale = jsonResponse?.previousLocale;
                string newLocale = jsonResponse?.newLocale;
                return jsonResponse?.success;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is JsonReaderException)
            {
                return false;
            }
        }

        public async Task<bool> DeleteSession()
        {
            if (!await _connectivityService.InternetAvailable()) { return false; }
            Uri uri = new Uri(HttpConstants.ServiceUrl + HttpConstants.DeleteSessionService);
            try
            {
                var jsonResponseString = await (await _client.GetAsync(uri)).Content.ReadAsStringAsync();
                dynamic jsonResponse = JsonConvert.DeserializeObject(jsonResponseString);
                return jsonResponse?.success;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is JsonReaderException)
            {
                return false;
            }
        }

        public async Task<string> Search(string term, List<Tuple<string, string>> resultSVs)
        {
            // Starts as an unknown-error JSON string, so a path that sets nothing else still
            // returns an error object.
            dynamic result = JsonConvert.SerializeObject(new ValueErrorJson<bool, String>(false, Strings.ErrorUnknown));
            if (!await _connectivityService.InternetAvailable())
            {
                result = JsonConvert.SerializeObject(new ValueErrorJson<bool, String>(false, Strings.ErrorNoActiveConnection));
                return result;
            }

            // Only the term is escaped, while pair names and values go in as given. Example: term
            // "a b" with pair (x, 1) gives ...Search.ws?term=a%20b&x=1&searchId=QuerySearch.
            string query = HttpConstants.ServiceUrl + HttpConstants.SearchService + "?term=" + Uri.EscapeDataString(term) + "&";
            foreach (Tuple<string, string> sv in resultSVs)
            {
                query += sv.Item1 + "=" + sv.Item2 + "&";
            }
            query += "searchId=QuerySearch";

            try
            {

                Uri uri = new Uri(query);
                result = await _client.GetAsync(uri).Result.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                // When the failure wraps an HttpRequestException, the unknown-error JSON is kept;
                // for any other exception, that exception's message is returned instead.
                if (!(ex?.InnerException is HttpRequestException))
                {
                    result = JsonConvert.SerializeObject(new ValueErrorJson<bool, String>(false, ex.Message));
                }
            }
            return result;
        }

        public string GetLocaleParameter()
        {
            // The locale service is resolved on each call instead of being kept in a field like
            // the other services.
            string lang = DependencyService.Get<ILocaleService>().GetSystemLocale();
            string countryStr = HttpConstants.cultureFallback;

            if (HttpConstants.availableCultures.Contains(lang))
            {
                countryStr = lang;
            }
            else
            {
                // Takes the first two consecutive uppercase letters, normally the region part of
                // the locale. Example: en-SG is not in availableCultures and matches SG, which is
                // in the Asia-Pacific list, so the result is ?locale=en-AP. en-US matches US,
                // which is not in that list, so it falls back to en-GB.
                var regex = new System.Text.RegularExpressions.Regex("(?!-)[A-Z][A-Z]");
                var match = regex.Match(lang);
                if (HttpConstants.asiaPacificList.Contains(match.Value))
                {
                    countryStr = HttpConstants.asiaPacificLocale;
                }
            }
            return "?locale=" + countryStr;
        }

    }
}
