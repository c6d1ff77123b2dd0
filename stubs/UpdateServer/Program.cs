// Stands in for the update web service (SOAP 1.1, WCF basicHttpBinding shape), which cannot be had.
// Answers GetUpdateInfoRTM and GetUpdateStream from a folder holding version.txt and one update file.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace UpdateServer
{
  public static class Program
  {
    const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
    const string ServiceNs = "http://tempuri.org/";
    const string DataNs = "http://schemas.datacontract.org/2004/07/SPS.Update.Services";
    const string SystemNs = "http://schemas.datacontract.org/2004/07/System";
    const string ProductId = "CryptoClient";

    static string folder;

    public static int Main(string[] args)
    {
      int port;
      if (args.Length != 2 || !int.TryParse(args[0], out port) || !Directory.Exists(args[1]))
      {
        Console.Error.WriteLine("usage: UpdateServer PORT FOLDER   (FOLDER holds version.txt and the update file)");
        return 2;
      }
      folder = Path.GetFullPath(args[1]);
      HttpListener listener = new HttpListener();
      listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
      listener.Start();
      Console.WriteLine("UpdateServer listening on http://127.0.0.1:{0}/ serving {1}", port, folder);
      while (true)
      {
        HttpListenerContext context = listener.GetContext();
        string reply;
        int status = 200;
        try
        {
          XmlDocument request = new XmlDocument();
          request.Load(context.Request.InputStream);
          XmlNamespaceManager ns = new XmlNamespaceManager(request.NameTable);
          ns.AddNamespace("s", SoapNs);
          ns.AddNamespace("t", ServiceNs);
          // WCF basicHttpBinding picks the operation by the SOAPAction header and faults on an
          // unknown action, but this stub takes any element of the service namespace in the Body
          // as the operation and only logs SOAPAction.
          XmlElement op = (XmlElement)request.SelectSingleNode("/s:Envelope/s:Body/t:*", ns);
          if (op == null)
            throw new ArgumentException("No operation in the request.");
          if (Text(op, "t:productId", ns) != ProductId)
            throw new ArgumentException("Unknown product: " + Text(op, "t:productId", ns));
          if (op.LocalName == "GetUpdateInfoRTM")
            reply = GetUpdateInfoRTM();
          else if (op.LocalName == "GetUpdateStream")
            reply = GetUpdateStream(op, ns);
          else
            throw new ArgumentException("Unknown operation: " + op.LocalName);
        }
        catch (Exception e)
        {
          status = 500;
          reply = "<s:Fault><faultcode>s:Client</faultcode><faultstring>" + SecurityElement.Escape(e.Message) + "</faultstring></s:Fault>";
        }
        byte[] body = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"" + SoapNs + "\"><s:Body>" + reply + "</s:Body></s:Envelope>");
        Console.WriteLine("{0} {1} -> {2}, {3} bytes", DateTime.Now.ToString("HH:mm:ss"), context.Request.Headers["SOAPAction"], status, body.Length);
        context.Response.StatusCode = status;
        context.Response.ContentType = "text/xml; charset=utf-8";
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
      }
    }

    static string Text(XmlElement op, string path, XmlNamespaceManager ns)
    {
      XmlNode node = op.SelectSingleNode(path, ns);
      return node == null ? null : node.InnerText;
    }

    /// <summary>The update file: the one file of the folder besides version.txt.</summary>
    static string UpdateFile()
    {
      string[] files = Directory.GetFiles(folder).Where(f => !Path.GetFileName(f).Equals("version.txt", StringComparison.OrdinalIgnoreCase)).ToArray();
      if (files.Length != 1)
        throw new InvalidOperationException("The update folder must hold version.txt and exactly one update file.");
      return files[0];
    }

    static string GetUpdateInfoRTM()
    {
      Version version = new Version(File.ReadAllText(Path.Combine(folder, "version.txt")).Trim());
      return "<GetUpdateInfoRTMResponse xmlns=\"" + ServiceNs + "\"><GetUpdateInfoRTMResult xmlns:a=\"" + DataNs + "\">"
        + "<a:FileName>" + SecurityElement.Escape(Path.GetFileName(UpdateFile())) + "</a:FileName>"
        + "<a:Version xmlns:b=\"" + SystemNs + "\">"
        + string.Format("<b:_Build>{0}</b:_Build><b:_Major>{1}</b:_Major><b:_Minor>{2}</b:_Minor><b:_Revision>{3}</b:_Revision>", version.Build, version.Major, version.Minor, version.Revision)
        + "</a:Version></GetUpdateInfoRTMResult></GetUpdateInfoRTMResponse>";
    }

    static string GetUpdateStream(XmlElement op, XmlNamespaceManager ns)
    {
      ns.AddNamespace("a", DataNs);
      string file = UpdateFile();
      if (Path.GetFileName(Text(op, "t:info/a:FileName", ns) ?? "") != Path.GetFileName(file))
        throw new ArgumentException("Unknown update file: " + Text(op, "t:info/a:FileName", ns));
      string offsetText = Text(op, "t:offset", ns);
      long offset = string.IsNullOrEmpty(offsetText) ? 0 : XmlConvert.ToInt64(offsetText);
      byte[] bytes = File.ReadAllBytes(file);
      return "<GetUpdateStreamResponse xmlns=\"" + ServiceNs + "\"><GetUpdateStreamResult>"
        + Convert.ToBase64String(bytes, (int)offset, bytes.Length - (int)offset)
        + "</GetUpdateStreamResult></GetUpdateStreamResponse>";
    }
  }
}
