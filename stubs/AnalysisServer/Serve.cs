// The `serve` command of the server stand-in: answers XMLA Execute requests over HTTP on
// 127.0.0.1:PORT. An Alter of server properties is applied to the properties file (one
// Name=Value a line); a request it cannot read gets a SOAP fault with the reason.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

internal static partial class AnalysisServer
{
    private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

    public static HttpListener Serve(int port, string propertiesPath, TextWriter output)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
        listener.Start();
        output.WriteLine("Serving XMLA on http://127.0.0.1:{0}/, properties in {1}", port, propertiesPath);
        Thread thread = new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext request;
                try { request = listener.GetContext(); }
                catch (Exception) { return; }
                Answer(request, propertiesPath, output);
            }
        });
        thread.IsBackground = true;
        thread.Start();
        return listener;
    }

    private static void Answer(HttpListenerContext request, string propertiesPath, TextWriter output)
    {
        string body;
        int status = 200;
        if (request.Request.HttpMethod != "POST")
            body = "Analysis Services stand-in";
        else
        {
            try
            {
                string text = new StreamReader(request.Request.InputStream, Encoding.UTF8).ReadToEnd();
                int count = Execute(text, propertiesPath);
                output.WriteLine("Altered {0} server properties", count);
                body = Envelope("<ExecuteResponse xmlns=\"urn:schemas-microsoft-com:xml-analysis\"><return><root xmlns=\"urn:schemas-microsoft-com:xml-analysis:empty\"/></return></ExecuteResponse>");
            }
            catch (Exception e)
            {
                output.WriteLine("Fault: " + e.Message);
                status = 500;
                body = Envelope("<soap:Fault><faultcode>soap:Client</faultcode><faultstring>" + SecurityElement.Escape(e.Message) + "</faultstring></soap:Fault>");
            }
        }
        byte[] bytes = Encoding.UTF8.GetBytes(body);
        request.Response.StatusCode = status;
        request.Response.ContentType = "text/xml; charset=utf-8";
        request.Response.OutputStream.Write(bytes, 0, bytes.Length);
        request.Response.Close();
    }

    private static string Envelope(string content)
    {
        return "<soap:Envelope xmlns:soap=\"" + SoapNamespace + "\"><soap:Body>" + content + "</soap:Body></soap:Envelope>";
    }

    /// <summary>Applies the Alter command's server properties; returns how many were set.</summary>
    public static int Execute(string request, string propertiesPath)
    {
        XmlDocument document = new XmlDocument();
        document.LoadXml(request);
        XmlElement command = document.GetElementsByTagName("Command", "urn:schemas-microsoft-com:xml-analysis").Cast<XmlElement>().FirstOrDefault();
        if (command == null)
            throw new InvalidOperationException("The request holds no XMLA Execute command.");
        XmlElement alter = command.ChildNodes.OfType<XmlElement>().FirstOrDefault();
        // Only an Alter command is applied here, and any other command gets a fault. The real
        // server's XMLA Execute also runs other commands, such as Create, Delete and Process.
        if (alter == null || alter.LocalName != "Alter")
            throw new NotSupportedException("Only an Alter command is supported, not " + (alter == null ? "an empty command" : alter.LocalName) + ".");
        List<string> lines = File.Exists(propertiesPath) ? File.ReadAllLines(propertiesPath).ToList() : new List<string>();
        int count = 0;
        foreach (XmlElement property in alter.GetElementsByTagName("ServerProperty", alter.NamespaceURI))
        {
            string name = property["Name", alter.NamespaceURI]?.InnerText.Trim();
            string value = property["Value", alter.NamespaceURI]?.InnerText.Trim();
            if (string.IsNullOrEmpty(name) || value == null)
                throw new InvalidOperationException("A ServerProperty needs a Name and a Value.");
            int i = lines.FindIndex(l => l.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase));
            if (i < 0) lines.Add(name + "=" + value);
            else lines[i] = name + "=" + value;
            count++;
        }
        // The properties are written as plain Name=Value lines to the given file. The real server
        // keeps its server properties in its own XML configuration file.
        File.WriteAllLines(propertiesPath, lines);
        return count;
    }
}
