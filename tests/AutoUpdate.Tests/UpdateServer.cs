/*
 * Serves fixed byte arrays over HTTP on a free loopback port. The constructor picks the port,
 * starts an HttpListener and a background thread that answers each request from the Files map,
 * then fills the map. Keys are URL paths, such as "/update.xml", and tests may add entries while
 * the server runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace AutoUpdate.Tests
{
    // A local HTTP server for the update XML and the update files, on 127.0.0.1.
    public class UpdateServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly string Address;

        public UpdateServer()
        {
            // Binding port 0 lets the OS choose a free port; it is released at once so
            // HttpListener can take it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Address = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _listener.Prefixes.Add(Address + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();

            // Replaces the {server} placeholder, so the file URLs in the test XML point at this
            // server.
            string xml = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Update.xml")).Replace("{server}", Address);
            Files["/update.xml"] = System.Text.Encoding.UTF8.GetBytes(xml);
            Files["/files/setup.msi"] = Package(300000);
            Files["/files/fix.msp"] = Package(120000);
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext throws once Dispose closes the listener; the return then ends the
                    // thread.
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                byte[] body;
                if (Files.TryGetValue(context.Request.Url.AbsolutePath, out body))
                {
                    context.Response.ContentLength64 = body.Length;
                    // A HEAD request gets the length with no body.
                    if (context.Request.HttpMethod != "HEAD")
                    {
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                }
                else
                {
                    // Any path not in the map gets 404.
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        // A Windows Installer package: an OLE compound file.
        private static byte[] Package(int size)
        {
            // Writes the signature bytes at the start; the rest of the package stays zero.
            byte[] package = new byte[size];
            new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 }.CopyTo(package, 0);
            return package;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
