// The stand-ins for the servers that this project talks to and doesn't ship, each on 127.0.0.1:
//   StandIns.exe soap PORT DATA_FOLDER        the Brilavel SOAP service (BrilavelServer.cs)
//   StandIns.exe update PORT VERSIONS_FOLDER  the update server (UpdateServer.cs)
//   StandIns.exe database PORT                the network database server (NetworkDatabaseServer.cs)
// Each runs until the process is ended.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace StandIns
{
    class Program
    {
        static void Main(string[] args)
        {
            string prefix = "http://127.0.0.1:" + args[1] + "/";
            switch (args[0])
            {
                case "soap":
                    BrilavelServer.start(prefix, args[2]);
                    break;
                case "update":
                    serve(prefix, new UpdateServer(args[2]).answer);
                    break;
                case "database":
                    serve(prefix, NetworkDatabaseServer.answer);
                    break;
                default:
                    Console.WriteLine("usage: StandIns.exe soap|update|database PORT [FOLDER]");
                    return;
            }
            Console.WriteLine("Stand-in '" + args[0] + "' listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Answers each form POST with the text that the handler makes of its fields.
        /// </summary>
        static void serve(string prefix, Func<NameValueCollection, string> handler)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    string answer;
                    try
                    {
                        answer = handler(HttpUtility.ParseQueryString(body));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                        context.Response.StatusCode = 500;
                        answer = e.Message;
                    }
                    byte[] data = Encoding.UTF8.GetBytes(answer);
                    context.Response.OutputStream.Write(data, 0, data.Length);
                    context.Response.Close();
                }
            }).Start();
        }
    }
}
