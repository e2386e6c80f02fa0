 /*
  * Looks up a product by its GTIN through HttpConnection and turns the JSON reply into either a
  * Device with its attribute list or a list of downloadable documents. Each public method opens a
  * session, runs one search asking for the result value columns it needs, deletes the session,
  * then passes the raw JSON to a private parser and hands the parsed result to the caller's
  * callback. Both parsers accept only a reply with success true and size exactly 1; otherwise they
  * show a short alert on the main thread. If no session can be created, the callback is never
  * called.
  */
 using System;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using BridgeApp.Model;
using BridgeApp.Resources.Values;
using BridgeApp.Service;
using Xamarin.Forms;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Services;
using Plugin.Permissions;
using Device = BridgeApp.Model.Device;

namespace BridgeApp.PIMService
{
    public class ProductRequest
    {
        /// <summary>
        /// Being async void, this cannot be awaited by the caller, so the finished callback is the
        /// only sign that it has completed.
        /// </summary>
        public static async void RequestFromGTIN(string gtin, Action<Device> finished)
        {
            HttpConnection connection = new HttpConnection();
            List<Tuple<string, string>> results = new List<Tuple<string, string>>();
            // Each entry of HttpConstants.ShowValues becomes a ("resultSV", value) pair, so the
            // search asks for every column in that list.
            foreach (var value in HttpConstants.ShowValues)
            {
                results.Add(new Tuple<string, string>("resultSV", value));
            }
            bool connected = await connection.CreateSession();
          

            if (connected)
            {
                string requestResult = await connection.Search(gtin, results);
                await connection.DeleteSession();

                // MapToDevice returns null when the reply is not a single successful match, so
                // finished can receive null.
                finished(MapToDevice(requestResult));
     
            }
        }

        /// <summary>
        /// These are the only download ids ParseProductDownloads keeps. The match is an exact,
        /// case-sensitive string comparison.
        /// </summary>
        public static readonly List<string> REQUIRED_DOCUMENTS = new List<string>()
        {
            "bedienungsanleitung",
            "ausführlicheBedienungsanleitung",
            "installationsvideo",
            "datenblattDownload"
        };

        public static async void RequestProductDownloadsFromGTIN(string gtin, Action<List<DownloadItem>> finished)
        {
            HttpConnection connection = new HttpConnection();
            List<Tuple<string, string>> result = new List<Tuple<string, string>>();
            // Only the web_product_downloads column is requested, which is why
            // ParseProductDownloads reads just the first property under resultValues.
            result.Add(new Tuple<string, string>("resultSV", "web_product_downloads"));
            bool connected = await connection.CreateSession();


            if (connected)
            {
                string requestResult = await connection.Search(gtin, result);
                await connection.DeleteSession();

                // Parse failures are caught inside the parser, so finished always gets a list,
                // which may be empty.
                finished(ParseProductDownloads(requestResult));
            }
        }


        static List<DownloadItem> ParseProductDownloads(string result)
        {
            INotificationService notificationService = DependencyService.Get<INotificationService>();
            List<DownloadItem> list = new List<DownloadItem>();
            try
            {
                JObject resultObj = JObject.Parse(result);

                // A missing success or size token makes the cast throw, and the catch below turns
                // that into an alert.
                if ((bool)resultObj["success"] && (int)resultObj["size"] == 1)
                {

                    var node = resultObj["subnodes"].First;


                    if (node != null)
                    {
                        // The value of the first property under resultValues is read as the array
                        // of download entries, each with id, name and value fields.
                        var all = node["resultValues"].First.First.Value<JArray>();
                        foreach (var item in all)
                        {
                            if (REQUIRED_DOCUMENTS.Contains(item.Value<string>("id")))
                            {
                                string id = item.Value<string>("id");
                                string title = item.Value<string>("name");
                                var url = item.Value<JToken>("value");
                                // Entries whose value is absent or has no child tokens are
                                // skipped. The link is read from the value's url field.
                                if (url != null && url.HasValues)
                                {
                                    list.Add(new DownloadItem(id, title, url.Value<string>("url")));
                                }
                            }
                        }
                    }
                }
                else
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (resultObj["error"]?.Value<string>() != null)
                        {
                            // show error from server
                            notificationService.ShortAlert(resultObj["error"].ToString());
                        }
                        else
                        {
                            // some strange error
                            notificationService.ShortAlert(Strings.UnexpectedError);
                        }
                    });
                }
            }
            catch (Exception exception)
            {
                // Any exception becomes an alert showing its message. Items added before the
                // failure are still returned.
                notificationService.ShortAlert(exception.Message);
            }

            return list;
        }

        static Device MapToDevice(string result)
        {

            Device device = null;

            JObject resultObj;
            try
            {
                resultObj = JObject.Parse(result);
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                // A reply that cannot be parsed is treated as a failure. With no error token
                // present, the else branch shows Strings.UnexpectedError.
                resultObj = new JObject { ["success"] = false };
            }
            // Only a single match is mapped. For example, success true with size 2 shows an alert
            // and returns null.
            if ((bool)resultObj["success"] && (int)resultObj["size"] == 1)
            {

                var node = resultObj["subnodes"].First;

                if (node != null)
                {
                    // Both name and definition start as the node name. The loop below overwrites
                    // name when a web_product_title column is present.
                    device = new Device();
                    device.name = (string)node["name"];
                    device.definition = (string)node["name"];


                    dynamic values = node["resultValues"];

                    foreach (var value in values)
                    {
                        // For each column (a property under resultValues), the first element of
                        // its value is deserialized as a ResultSV.
                        var firstValue = value.First.First;
                        ResultSV resultValue = Newtonsoft.Json.JsonConvert.DeserializeObject<ResultSV>(firstValue.ToString());
                        if (value.Name == "web_product_title")
                        {
                            device.name = resultValue.value;
                        }

                        // The column name is stored as the attribute type so attributes can be
                        // told apart later.
                        resultValue.type = value.Name;

                        device.attributes.Add(resultValue);
                    }
                }
            }
            else
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    INotificationService notificationService = DependencyService.Get<INotificationService>();
                    if (resultObj["error"]?.Value<string>() != null)
                    {
                        // show error from server
                        notificationService.ShortAlert(resultObj["error"].ToString());
                    }
                    else
                    {
                        // some strange error
                        notificationService.ShortAlert(Strings.UnexpectedError);
                    }
                });
            }


            return device;
        }
    }
}
