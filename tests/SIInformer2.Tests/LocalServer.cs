/*
 * Serves test pages over HTTP from a background thread. Each request's path is looked up in Pages,
 * and a page found is sent with status 200 in windows-1251, while a missing one gets 404 and an
 * empty body. Dispose closes the listener, which ends the thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SIInformer2.Tests
{
    /// <summary>
    /// Serves fixed pages, in windows-1251, from 127.0.0.1.
    /// </summary>
    internal sealed class LocalServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Keys are absolute paths such as "/p/a/indexdate.shtml"; lock Pages when changing it
        /// while the server runs.
        /// </summary>
        public readonly Dictionary<string, string> Pages = new Dictionary<string, string>();

        public LocalServer()
        {
            // Port 0 asks the system for a free port, which is released again so HttpListener can
            // take it.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            BaseUrl = "http://127.0.0.1:" + ((IPEndPoint) port.LocalEndpoint).Port + "/";
            port.Stop();
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            new Thread(Serve) {IsBackground = true}.Start();
        }

        public string BaseUrl { get; private set; }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // GetContext throws once Dispose closes the listener, and that ends the loop.
                    return;
                }
                string page;
                lock (Pages)
                {
                    Pages.TryGetValue(context.Request.Url.AbsolutePath, out page);
                }
                context.Response.StatusCode = page == null ? 404 : 200;
                byte[] data = Encoding.GetEncoding(1251).GetBytes(page ?? "");
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
