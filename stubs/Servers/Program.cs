// Stand-in for StarLIMS, a whole lab system that can't be had here: a plain SOAP server for its
// GenericServices (UserLogin, RunActionDirect) on 127.0.0.1. It keeps in memory the records that
// the iConnect scripts send and answers the scripts that Norneno.SyncSide runs from them.
// Start: mono StarLimsServer.exe PORT USER PASSWORD
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace StarLimsServer
{
    public static class Program
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        private static readonly XNamespace Xsd = "http://www.w3.org/2001/XMLSchema";
        private static readonly XNamespace Service = "http://www.starlims.com/webservices/";

        public static void Main(string[] args)
        {
            var port = int.Parse(args[0]);
            var user = args[1];
            var password = args[2];
            var lab = new Lab(user);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"StarLIMS stand-in listening on http://127.0.0.1:{port}/GenericServices.asmx");

            while (true)
            {
                var context = listener.GetContext();
                XElement body;
                try
                {
                    var call = XDocument.Load(context.Request.InputStream).Descendants(Soap + "Body").First().Elements().First();
                    if (call.Value("UserName") != user || call.Value("Password") != password)
                    {
                        if (call.Name.LocalName != "UserLogin")
                            throw new UnauthorizedAccessException("The user name or password is not valid.");
                        body = Reply(call, false);
                    }
                    else if (call.Name.LocalName == "UserLogin")
                    {
                        body = Reply(call, true);
                    }
                    else
                    {
                        var script = call.Value("actionID").Split('.').Last();
                        var parameters = call.Elements().First(e => e.Name.LocalName == "parameters").Elements()
                            .Select(Parse).ToArray();
                        lock (lab)
                            body = Reply(call, lab.Run(script, parameters));
                    }

                    context.Response.StatusCode = 200;
                }
                catch (Exception ex)
                {
                    body = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"),
                        new XElement("faultstring", ex.Message));
                    context.Response.StatusCode = 500;
                }

                var envelope = new XElement(Soap + "Envelope",
                    new XAttribute(XNamespace.Xmlns + "soap", Soap), new XAttribute(XNamespace.Xmlns + "xsi", Xsi),
                    new XAttribute(XNamespace.Xmlns + "xsd", Xsd), new XElement(Soap + "Body", body));
                var bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope);
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static string Value(this XElement call, string name)
        {
            return call.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
        }

        private static object Parse(XElement item)
        {
            switch (item.Attribute(Xsi + "type")?.Value)
            {
                case "xsd:int": return int.Parse(item.Value);
                case "xsd:long": return long.Parse(item.Value);
                case "xsd:boolean": return bool.Parse(item.Value);
                default: return item.Value;
            }
        }

        private static XElement Reply(XElement call, object result)
        {
            var name = call.Name.LocalName;
            return new XElement(Service + (name + "Response"), Typed(Service + (name + "Result"), result));
        }

        private static XElement Typed(XName name, object value)
        {
            if (value is object[] items)
                return new XElement(name, new XAttribute(Xsi + "type", "ArrayOfAnyType"),
                    items.Select(i => Typed(Service + "anyType", i)));
            if (value is bool flag)
                return new XElement(name, new XAttribute(Xsi + "type", "xsd:boolean"), flag ? "true" : "false");
            if (value is long number)
                return new XElement(name, new XAttribute(Xsi + "type", "xsd:long"), number);
            return new XElement(name, new XAttribute(Xsi + "type", "xsd:string"), Convert.ToString(value));
        }
    }
}
