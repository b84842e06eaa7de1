/*
 * Serves a document root over HttpListener, accepting requests in an endless loop and giving each
 * one its own RequestGroup and thread.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace testwebsv
{
    class Program
    {
        // testwebsv.exe [docroot] [port]
        static void Main(string[] args)
        {
            // GetFullPath turns a relative docroot, or the default ".", into an absolute path
            // based on the current directory.
            string docroot = Path.GetFullPath(args.Length >= 1 ? args[0] : ".");
            string port = args.Length >= 2 ? args[1] : "80";
            HttpListener listener = new HttpListener();
            // The * host matches any host name on that port; the port text is inserted as given,
            // defaulting to 80.
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                RequestGroup rg = new RequestGroup(docroot);
                rg.req = context.Request;
                rg.res = context.Response;
                rg.myport = port;
                // All RequestGroup fields are set before the thread starts; ReadRequest runs
                // before SendResponse, while the main thread goes straight back to GetContext.
                new Thread(() => { rg.ReadRequest(); rg.SendResponse(); }).Start();
            }
        }
    }
}
