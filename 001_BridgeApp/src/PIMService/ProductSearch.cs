/*
 * Runs a product search over HTTP and turns the JSON reply into the list of devices that are
 * marked as remote controllable. Search asks for one "resultSV" parameter per entry in
 * HttpConstants.ShowValues, opens a session, searches, deletes the session, and then passes the
 * mapped list to the callback. MapToDevices parses the reply. If parsing fails or the result is
 * unsuccessful or empty, it shows an alert on the main thread and returns an empty list.
 */
using System;
using System.Collections.Generic;
using BridgeApp.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BridgeApp.Resources.Values;
using BridgeApp.Service;
using Xamarin.Forms;
using Device = BridgeApp.Model.Device;

namespace BridgeApp.PIMService
{
    public class ProductSearch
    {
        /// <summary>
        /// Because this is async void, callers cannot await it, and the result arrives only through
        /// finished.
        /// </summary>
        public static async void Search(string searchString, Action<List<Device>> finished)
        {
            var connection = new HttpConnection();
            var results = new List<Tuple<string, string>>();
            foreach (var showValue in HttpConstants.ShowValues)
            {
                results.Add(new Tuple<string, string>("resultSV", showValue));
            }
            // If the session cannot be created, finished is never invoked, so callers get no
            // callback at all.
            if (await connection.CreateSession())
            {
                var requestResult = await connection.Search(searchString, results);
                // The session is deleted before mapping, so parsing happens after the connection
                // work is finished.
                await connection.DeleteSession();
                finished(MapToDevices(requestResult));
            }
        }

        private static List<Device> MapToDevices(string result)
        {
            var devices = new List<Device>();
            JObject resultObj = null;
            try
            {
                resultObj = JObject.Parse(result);
            }
            catch (Exception)
            {
                resultObj = null;
            }
            if (resultObj != null && (bool)resultObj["success"] && (int)resultObj["size"] >= 1)
            {
                foreach (var subnode in resultObj["subnodes"])
                {
                    if (subnode == null)
                    {
                        continue;
                    }

                    var device = new Device();
                    device.name = (string)subnode["name"];
                    // definition keeps the raw node name, while name may be replaced later by
                    // web_product_title.
                    device.definition = (string)subnode["name"];
                    dynamic resultSVs = subnode["resultValues"];
                    var remoteable = false;
                    // Each resultSV is a named JSON property. The attribute is read from the first
                    // child of its value token.
                    foreach (var resultSV in resultSVs)
                    {
                        var firstValue = resultSV.First.First;
                        var attribute = new ResultSV();
                        try
                        {
                            attribute = JsonConvert.DeserializeObject<ResultSV>(firstValue.ToString());
                        }
                        catch (Exception)
                        {
                            // A value that cannot be deserialized stops reading this device's
                            // remaining attributes. The device is still kept if it was already
                            // marked remoteable.
                            break;
                        }
                        if (resultSV.Name == "web_product_title")
                        {
                            device.name = attribute.value;
                        }
                        if (resultSV.Name == "web_filter_remote_controllable" && attribute.value != null)
                        {
                            var controllable = false;
                            try
                            {
                                // The value is parsed as JSON, so "true" becomes true. Anything
                                // unparseable leaves controllable false.
                                controllable = JsonConvert.DeserializeObject<bool>(attribute.value);
                            }
                            catch (Exception)
                            {
                            }
                            if (controllable)
                            {
                                remoteable = true;
                            }
                        }
                        attribute.type = (string)resultSV.Name;
                        device.attributes.Add(attribute);
                    }
                    // Devices without a true web_filter_remote_controllable attribute are dropped.
                    if (remoteable)
                    { 
                        devices.Add(device);
                    }
                }
            }
            else
            {
                // The alert is queued to the UI thread, and the empty list is returned without
                // waiting for it.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => {
                    var notificationService = DependencyService.Get<INotificationService>();
                    if (resultObj == null)
                    {
                        notificationService.ShortAlert(Strings.ErrorUnknown);
                        return;
                    }
                    // A server error message takes priority over the generic empty-result text.
                    if (resultObj["error"] != null && resultObj["error"].Value<string>() != null)
                    {
                        notificationService.ShortAlert(resultObj["error"].ToString());
                        return;
                    }
                    notificationService.ShortAlert(Strings.EmptySearchResult);
                });
            }
            return devices;
        }
    }
}
