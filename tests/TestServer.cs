/*
 * Runs a loopback HTTP listener for a single test: the constructor picks a free port, starts
 * listening and starts the serving loop on the thread pool. The loop reads each request in full,
 * queues a copy in Requests, then sends whatever status, body and content type the handler
 * returns. Requests are served one at a time, so a slow handler delays the next one. Dispose
 * closes the listener, which ends the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace LTDClient.Core.Tests
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 for one test: it answers with the handler's status and body and
    /// keeps each request it got.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        /// <summary>
        /// One received request, with its body read in full before the handler sees it.
        /// </summary>
        internal class Request
        {
            public string Method;
            public string Path;
            public NameValueCollection Headers;
            public byte[] Body;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Func<Request, (int status, byte[] body, string contentType)> handler;

        internal readonly ConcurrentQueue<Request> Requests = new ConcurrentQueue<Request>();
        internal readonly string Url;

        internal TestServer(Func<Request, (int status, byte[] body, string contentType)> handler)
        {
            this.handler = handler;
            // The prefix ends in a slash, as HttpListener requires of every prefix.
            Url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);
        }

        internal static int FreePort()
        {
            // Port 0 lets the system choose an unused loopback port; the socket is stopped at once
            // so that the HttpListener can take the port.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Closing the listener makes the pending GetContextAsync throw, and returning
                    // here ends the loop.
                    return;
                }
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                var request = new Request { Method = context.Request.HttpMethod, Path = context.Request.Url.AbsolutePath,
                    Headers = context.Request.Headers, Body = body.ToArray() };
                // Each request is queued before the handler runs, so Requests keeps the order in
                // which requests arrived.
                Requests.Enqueue(request);
                var (status, content, contentType) = handler(request);
                context.Response.StatusCode = status;
                context.Response.ContentType = contentType;
                context.Response.OutputStream.Write(content, 0, content.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
