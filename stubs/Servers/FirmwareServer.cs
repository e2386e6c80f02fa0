/*
 * Stands in for the firmware service the app's Firmware/REST code talks to:
 * /firmware/devices/{id} (the newest entry of Data/firmware.json for that device),
 * /firmware/devices/{id}/versions/{v}/files/{f} (the Intel HEX file under Data/firmware), and
 * /firmware/apiKey/isValid, which stands for the maker's key check and refuses every key.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Servers
{
    public class FirmwareServer
    {
        /// <summary>
        /// Starts the firmware service on a free loopback port and returns its base URL without a
        /// trailing slash ("http://127.0.0.1:PORT"), fit for FirmwareRestConstants.firmwareRestHost.
        /// </summary>
        public static string Start()
        {
            var server = new FirmwareServer();
            return LoopbackServer.Start(server.Handle);
        }

        private readonly JsonArray entries;

        private FirmwareServer()
        {
            var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip };
            entries = JsonNode.Parse(File.ReadAllText(Path.Combine(LoopbackServer.DataFolder, "firmware.json")), null, options).AsArray();
        }

        private void Handle(HttpListenerContext context)
        {
            var parts = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            if (parts.Length == 3 && parts[0] == "firmware" && parts[1] == "apiKey" && parts[2] == "isValid")
            {
                // no key is valid here: the app reads any non-2xx status as "invalid"
                LoopbackServer.Reply(context.Response, 401, null, new byte[0]);
                return;
            }
            if (parts.Length >= 3 && parts[0] == "firmware" && parts[1] == "devices")
            {
                var forDevice = entries.Where(e => (string)e["device_id"] == parts[2]);
                if (parts.Length == 3 && forDevice.Any())
                {
                    var newest = forDevice.OrderBy(e => Version.Parse((string)e["version"])).Last();
                    LoopbackServer.ReplyJson(context.Response, 200, newest.ToJsonString());
                    return;
                }
                if (parts.Length == 7 && parts[3] == "versions" && parts[5] == "files")
                {
                    var entry = forDevice.FirstOrDefault(e => (string)e["version"] == parts[4]
                        && e["files"].AsArray().Any(f => (string)f == parts[6]));
                    if (entry != null)
                    {
                        string file = Path.Combine(LoopbackServer.DataFolder, "firmware", Path.GetFileName(parts[6]));
                        LoopbackServer.Reply(context.Response, 200, "application/octet-stream", File.ReadAllBytes(file));
                        return;
                    }
                }
            }
            LoopbackServer.Reply(context.Response, 404, null, new byte[0]);
        }
    }
}
