/*
 * Constants for the catalog client: field keys for category, series and product data, endpoint
 * names that are appended to ServiceUrl, and the locale tables that
 * HttpConnection.GetLocaleParameter reads. BuildContentUrl turns relative document paths into
 * absolute ones.
 */
using System.Collections.Generic;

namespace BridgeApp.PIMService
{
    public class HttpConstants
    {
        /// <summary>
        /// Each key's value equals its own name, so the constant can stand wherever the service
        /// expects that field name.
        /// </summary>
        public const string web_main_category_title = "web_main_category_title";
        public const string web_sub_category_title = "web_sub_category_title";
        public const string web_series_title = "web_series_title";
        public const string web_series_description = "web_series_description";
        public const string web_series_benefits = "web_series_benefits";
        public const string web_series_image_default = "web_series_image_default";
        public const string web_series_image_teaser = "web_series_image_teaser";
        public const string web_series_image_close_up = "web_series_image_close_up";
        public const string web_series_image_application = "web_series_image_application";
        public const string web_product_order_number = "web_product_order_number";
        public const string web_product_gtin_number = "web_product_gtin_number";
        public const string web_product_title = "web_product_title";
        public const string web_product_image_default = "web_product_image_default";
        public const string web_product_accessories = "web_product_accessories";
        public const string web_product_short_facts = "web_product_short_facts";
        public const string web_series_group_title = "web_series_group_title";
        public const string web_series_group_image_default = "web_series_group_image_default";
        public const string web_product_downloads = "web_product_downloads";
        public const string web_filter_remote_controllable = "web_filter_remote_controllable";

        public static string ServiceUrlOld = "http://catalog.example/procat/";
        public static string ServiceUrl = "https://catalog.example/procat-app/";
        public static string DocumentPrefix = "https://www.documents.example/";

        /// <summary>
        /// The test is a plain substring check, so any url containing "http" anywhere comes back
        /// unchanged. Anything else gets DocumentPrefix prepended, so files/a.pdf becomes
        /// DocumentPrefix followed by files/a.pdf.
        /// </summary>
        public static string BuildContentUrl(string url)
        {
            if (url.Contains("http") || url.Contains("https"))
            {
                return url;
            }
            return DocumentPrefix + url;
        }

        /// <summary>
        /// Endpoint file names; callers build a request URL as ServiceUrl plus one of these plus a
        /// query string.
        /// </summary>
        public static string CreateSessionService = "CreateSession.ws";
        public static string DeleteSessionService = "DeleteSession.ws";
        public static string ChangeSessionLocaleService = "ChangeLocale.ws";

        public static string SearchService = "Search.ws";

        /// <summary>
        /// Eleven of the keys above; the image, download and short-facts keys are not in this list.
        /// </summary>
        public static readonly List<string> ShowValues = new List<string>() { web_main_category_title, web_sub_category_title, web_series_title, web_series_description, web_series_benefits, web_product_order_number, web_product_gtin_number, web_product_title, web_product_accessories, web_series_group_title , web_filter_remote_controllable };

        /// <summary>
        /// Chosen when the device locale is not in availableCultures and its region code is not in
        /// asiaPacificList. It is itself listed in availableCultures.
        /// </summary>
        public static string cultureFallback = "en-GB";
        /// <summary>
        /// Exact matches against this list are checked before any region lookup, so a device locale
        /// of de-AT is sent as ?locale=de-AT.
        /// </summary>
        public static List<string> availableCultures = new List<string> {"de-DE","de-AT","de-CH","da-DK","fi-FI","fr-BE","fr-CH","fr-FR","it-IT","nb-NO","nl-BE","nl-NL","ru-RU","en-GB","en-AP","es-ES","sv-SE","pt-PT"};
        public static string asiaPacificLocale = "en-AP";
        /// <summary>
        /// Two-letter region codes that are compared against the regex match in GetLocaleParameter;
        /// a hit maps the locale to asiaPacificLocale.
        /// </summary>
        public static List<string> asiaPacificList = new List<string> {"CN","HK","MO","JP","KP","KR","MN","TW","AF","BD","BT","IO","IN","MV","NP","PK","LK","BN","KH","TL","ID","LA","MY","MM","PH","SG","TH","VN","AU","NZ","FJ","NC","PG","SB","VU","GU","KI","MH","FM","NR","MP","PW","AS","CK","PF","NU","PN","WS","TK","TO","TV","WF" };

    }
}
