// Replacement of Microsoft.AnalysisServices.AdomdClient (whose package does not run under Mono):
// the connection and command members SetupHelper calls. A command is posted to the server as an
// XMLA Execute request over HTTP.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace Microsoft.AnalysisServices.AdomdClient
{
    public sealed class AdomdConnection
    {
        public string ConnectionString { get; set; }

        internal Uri Address;

        /// <summary>
        /// Data Source: an http:// address as it is; a server NAME or NAME\INSTANCE at
        /// http://NAME:2383/, the server's default port.
        /// </summary>
        private Uri DataSource()
        {
            foreach (string part in (ConnectionString ?? "").Split(';'))
            {
                string[] pair = part.Split(new[] { '=' }, 2);
                if (pair.Length == 2 && string.Equals(pair[0].Trim(), "Data Source", StringComparison.OrdinalIgnoreCase))
                {
                    string source = pair[1].Trim();
                    if (source.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                        return new Uri(source);
                    // Only the part before a backslash is kept, so an instance name is dropped and
                    // plain HTTP goes to port 2383. The real AdomdClient connects to a server name
                    // over its own TCP protocol and finds a named instance through the browser
                    // service.
                    return new Uri("http://" + source.Split('\\')[0] + ":2383/");
                }
            }
            throw new ArgumentException("The connection string has no Data Source.");
        }

        /// <summary>Checks that the server answers.</summary>
        public void Open()
        {
            Uri address = DataSource();
            try
            {
                using (WebResponse response = WebRequest.Create(address).GetResponse()) { }
            }
            catch (WebException e)
            {
                // Any reply from the server, even an HTTP error status, counts as a successful
                // open in this stub. Only a failure with no response throws.
                if (e.Response == null)
                    throw new AdomdConnectionException("A connection cannot be made to " + address + ". " + e.Message, e);
            }
            Address = address;
        }

        public void Close()
        {
            Address = null;
        }
    }

    public sealed class AdomdCommand
    {
        public AdomdConnection Connection { get; set; }
        public string CommandText { get; set; }

        /// <summary>Posts the command as an XMLA Execute; a SOAP fault is thrown with the server's text.</summary>
        public int ExecuteNonQuery()
        {
            if (Connection == null || Connection.Address == null)
                throw new InvalidOperationException("The connection is not open.");
            string body = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<Execute xmlns=\"urn:schemas-microsoft-com:xml-analysis\"><Command>" + CommandText
                + "</Command><Properties/></Execute></soap:Body></soap:Envelope>";
            WebRequest request = WebRequest.Create(Connection.Address);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            using (Stream stream = request.GetRequestStream())
                stream.Write(bytes, 0, bytes.Length);
            string answer;
            try
            {
                using (WebResponse response = request.GetResponse())
                    answer = new StreamReader(response.GetResponseStream()).ReadToEnd();
            }
            catch (WebException e)
            {
                if (e.Response == null)
                    throw new AdomdConnectionException(e.Message, e);
                answer = new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
            }
            XmlDocument document = new XmlDocument();
            document.LoadXml(answer);
            XmlNodeList faults = document.GetElementsByTagName("faultstring");
            if (faults.Count > 0)
                throw new AdomdErrorResponseException(faults[0].InnerText);
            return 0;
        }
    }

    public class AdomdConnectionException : Exception
    {
        public AdomdConnectionException(string message, Exception inner) : base(message, inner) { }
    }

    public class AdomdErrorResponseException : Exception
    {
        public AdomdErrorResponseException(string message) : base(message) { }
    }
}
