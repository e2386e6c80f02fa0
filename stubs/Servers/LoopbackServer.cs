/*
 * Shared part of the stand-in servers (catalogue and firmware services): an HttpListener on a
 * free 127.0.0.1 port that hands every request to a handler.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Servers
{
    internal static class LoopbackServer
    {
        public static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "Data");

        /// <summary>
        /// Starts a listener on a free loopback port and returns "http://127.0.0.1:PORT" (no slash).
        /// </summary>
        public static string Start(Action<HttpListenerContext> handler)
        {
            for (int attempt = 0; ; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                string baseUrl = "http://127.0.0.1:" + port;
                var listener = new HttpListener();
                listener.Prefixes.Add(baseUrl + "/");
                try
                {
                    listener.Start();
                }
                catch (HttpListenerException) when (attempt < 10)
                {
                    // the port was taken between the probe and the start
                    continue;
                }
                Task.Run(() => Serve(listener, handler));
                return baseUrl;
            }
        }

        private static async Task Serve(HttpListener listener, Action<HttpListenerContext> handler)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() =>
                {
                    try
                    {
                        handler(context);
                    }
                    catch (Exception)
                    {
                        context.Response.StatusCode = 500;
                    }
                    finally
                    {
                        context.Response.Close();
                    }
                });
            }
        }

        public static void Reply(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            if (contentType != null)
            {
                response.ContentType = contentType;
            }
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        public static void ReplyJson(HttpListenerResponse response, int status, string json)
        {
            Reply(response, status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json));
        }
    }
}
