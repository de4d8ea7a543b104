// Stand-in for the logging service the discovery app posts each run to (the SOAP operation
// LogApplicationRun behind the Logger client in Service.cs). It listens on 127.0.0.1 at the port
// given on its command line, writes out the type and value of every entry each post carries, and
// answers with the operation's empty SOAP response. Start it with: mono bin/LoggerService.exe PORT
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace LoggerService
{
    static class Program
    {
        const string ServiceNamespace = "https://discover-at.example/Services/";
        const string Response =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
            "<LogApplicationRunResponse xmlns=\"" + ServiceNamespace + "\" />" +
            "</soap:Body></soap:Envelope>";

        static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: LoggerService.exe PORT");
                return 2;
            }

            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:{0}/", port);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    var request = new XmlDocument();
                    request.Load(context.Request.InputStream);
                    XmlNodeList entries = request.GetElementsByTagName("LogEntry", ServiceNamespace);
                    Console.WriteLine("LogApplicationRun with {0} entries:", entries.Count);
                    foreach (XmlElement entry in entries)
                    {
                        Console.WriteLine("{0} : {1}", entry["Type", ServiceNamespace]?.InnerText, entry["Value", ServiceNamespace]?.InnerText);
                    }
                    Answer(context, 200, Response);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    Answer(context, 400, string.Empty);
                }
            }
        }

        static void Answer(HttpListenerContext context, int status, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
