/*
 * Stands in for the catalogue (PIM) web service the app's PIMService talks to: CreateSession.ws
 * (the session is kept in the JSESSIONID cookie, as the app never sends its id), Search.ws (term,
 * resultSV=..., searchId) over the products in Data/products.json, DeleteSession.ws, and the
 * documents under Data/docs that the products' download links point at.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

namespace Servers
{
    public class CatalogueServer
    {
        /// <summary>
        /// Starts a catalogue on a free loopback port and returns its base URL with a trailing
        /// slash ("http://127.0.0.1:PORT/"), fit for HttpConstants.ServiceUrl and DocumentPrefix.
        /// </summary>
        public static string Start()
        {
            var server = new CatalogueServer();
            return LoopbackServer.Start(server.Handle) + "/";
        }

        private class Download
        {
            public string id { get; set; }
            public string name { get; set; }
            public string url { get; set; }
        }

        private class Product
        {
            public string gtin { get; set; }
            public string orderNumber { get; set; }
            public string title { get; set; }
            public string category { get; set; }
            public string series { get; set; }
            public string seriesDescription { get; set; }
            public string seriesBenefits { get; set; }
            public string seriesGroup { get; set; }
            public string accessories { get; set; }
            public bool remoteControllable { get; set; }
            public List<Download> downloads { get; set; }
        }

        // result value name -> identifier, label and the product field it shows
        private static readonly Dictionary<string, Tuple<string, string, Func<Product, string>>> resultValues =
            new Dictionary<string, Tuple<string, string, Func<Product, string>>>
        {
            { "web_main_category_title", Shown("category", "Main category", p => p.category) },
            { "web_series_title", Shown("series", "Series", p => p.series) },
            { "web_series_description", Shown("seriesDescription", "Series description", p => p.seriesDescription) },
            { "web_series_benefits", Shown("seriesBenefits", "Benefits", p => p.seriesBenefits) },
            { "web_product_order_number", Shown("artikelnummer", "Order number", p => p.orderNumber) },
            { "web_product_gtin_number", Shown("gtin", "GTIN", p => p.gtin) },
            { "web_product_title", Shown("title", "Product title", p => p.title) },
            { "web_product_accessories", Shown("accessories", "Accessories", p => p.accessories) },
            { "web_series_group_title", Shown("seriesGroup", "Series group", p => p.seriesGroup) },
            { "web_filter_remote_controllable", Shown("remoteControllable", "Remote controllable", p => p.remoteControllable ? "true" : "false") },
        };

        private static Tuple<string, string, Func<Product, string>> Shown(string identifier, string label, Func<Product, string> value)
        {
            return Tuple.Create(identifier, label, value);
        }

        private readonly List<Product> products;
        private readonly HashSet<string> sessions = new HashSet<string>();

        private CatalogueServer()
        {
            var options = new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip };
            products = JsonSerializer.Deserialize<List<Product>>(File.ReadAllText(Path.Combine(LoopbackServer.DataFolder, "products.json")), options);
        }

        private void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.TrimStart('/');
            string session = context.Request.Cookies["JSESSIONID"]?.Value;
            switch (path)
            {
                case "CreateSession.ws":
                    string id = Guid.NewGuid().ToString("N");
                    lock (sessions)
                    {
                        sessions.Add(id);
                    }
                    context.Response.AppendHeader("Set-Cookie", "JSESSIONID=" + id + "; Path=/; HttpOnly");
                    LoopbackServer.ReplyJson(context.Response, 200, new JsonObject { ["success"] = true, ["sessionId"] = id }.ToJsonString());
                    break;
                case "DeleteSession.ws":
                    bool removed;
                    lock (sessions)
                    {
                        removed = session != null && sessions.Remove(session);
                    }
                    LoopbackServer.ReplyJson(context.Response, 200, new JsonObject { ["success"] = removed }.ToJsonString());
                    break;
                case "Search.ws":
                    bool known;
                    lock (sessions)
                    {
                        known = session != null && sessions.Contains(session);
                    }
                    if (!known)
                    {
                        LoopbackServer.ReplyJson(context.Response, 200, new JsonObject { ["success"] = false, ["size"] = 0, ["error"] = "No valid session" }.ToJsonString());
                        break;
                    }
                    var query = HttpUtility.ParseQueryString(context.Request.Url.Query);
                    LoopbackServer.ReplyJson(context.Response, 200, Search(query["term"], query.GetValues("resultSV") ?? new string[0]));
                    break;
                default:
                    string file = Path.Combine(LoopbackServer.DataFolder, "docs", Path.GetFileName(path));
                    if (path.StartsWith("docs/") && File.Exists(file))
                    {
                        string type = Path.GetExtension(file) == ".pdf" ? "application/pdf" : "text/html; charset=utf-8";
                        LoopbackServer.Reply(context.Response, 200, type, File.ReadAllBytes(file));
                    }
                    else
                    {
                        LoopbackServer.Reply(context.Response, 404, null, new byte[0]);
                    }
                    break;
            }
        }

        /// <summary>
        /// A product matches when the term is its GTIN, is part of its order number, or when every
        /// word of the term is part of its title (case ignored).
        /// </summary>
        private string Search(string term, string[] requested)
        {
            term = (term ?? "").Trim();
            var words = term.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var hits = products.Where(p => term != "" && (p.gtin == term
                || p.orderNumber.Contains(term, StringComparison.OrdinalIgnoreCase)
                || words.All(w => p.title.Contains(w, StringComparison.OrdinalIgnoreCase)))).ToList();

            var subnodes = new JsonArray();
            foreach (var product in hits)
            {
                var values = new JsonObject();
                foreach (string sv in requested.Distinct())
                {
                    if (sv == "web_product_downloads")
                    {
                        var downloads = new JsonArray();
                        foreach (var download in product.downloads)
                        {
                            downloads.Add(new JsonObject { ["id"] = download.id, ["name"] = download.name, ["value"] = new JsonObject { ["url"] = download.url } });
                        }
                        values[sv] = downloads;
                    }
                    else if (resultValues.TryGetValue(sv, out var shown))
                    {
                        values[sv] = new JsonArray(new JsonObject { ["value"] = shown.Item3(product), ["identifier"] = shown.Item1, ["name"] = shown.Item2 });
                    }
                }
                subnodes.Add(new JsonObject { ["name"] = product.title, ["resultValues"] = values });
            }
            return new JsonObject { ["success"] = true, ["size"] = hits.Count, ["error"] = null, ["subnodes"] = subnodes }.ToJsonString();
        }
    }
}
