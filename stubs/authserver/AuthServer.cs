// Stand-in for the product's authentication server, another program of the product: it answers
// the version check of SetAuthenticationServerUrlForm, POST /cgi-bin/hb.exe with the body
// action=version, with the version given on its command line. The form refuses localhost and
// 127.0.0.1, so it is started on another loopback address.
// Usage: mono authserver.exe VERSION http://127.0.0.2:8080/
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace AuthServer
{
    public static class AuthServer
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: authserver.exe VERSION PREFIX (e.g. 12.0 http://127.0.0.2:8080/)");
                Environment.Exit(2);
            }
            Start(args[1], args[0]);
            Console.WriteLine("Authentication server version " + args[0] + " listening on " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Serves the prefix on a background thread until the listener returned is stopped.
        /// </summary>
        public static HttpListener Start(string prefix, string version)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Answer(listener.GetContext(), version);
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Answer(HttpListenerContext context, string version)
        {
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream))
            {
                body = reader.ReadToEnd();
            }
            bool isVersionCheck = context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == "/cgi-bin/hb.exe" && body == "action=version";
            byte[] answer = Encoding.UTF8.GetBytes(isVersionCheck ? version : "Not Found");
            context.Response.StatusCode = isVersionCheck ? 200 : 404;
            context.Response.ContentLength64 = answer.Length;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }
}
