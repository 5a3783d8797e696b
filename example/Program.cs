// Does the app's part against the server stand-in. Arguments, all optional:
// [versionUrl] [paymentUrl] [p12Path] [password]
using System;
using System.IO;
using Android.Content;
using Android.Webkit;
using TalneTix.Android;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            // Defaults are localhost ports 5080 (HTTP) and 5443 (HTTPS), which Stubs.Server
            // listens on; passing fewer arguments keeps the defaults for the later ones.
            string versionUrl = args.Length > 0 ? args[0] : "http://localhost:5080/version";
            string paymentUrl = args.Length > 1 ? args[1] : "https://localhost:5443/pay";
            // The default path and password equal Server.P12Path and Server.Password, where the
            // server writes the client certificate it issues.
            string p12Path = args.Length > 2 ? args[2] : Path.Combine(Path.GetTempPath(), "proofs-client.p12");
            string password = args.Length > 3 ? args[3] : "proofs";
            Context context = new Context();
            WebView webView = new WebView(context);

            string version = VersionHelper.GetLastWebVersion(versionUrl);
            Console.WriteLine("GetLastWebVersion: " + version);
            // Called twice with nothing changed in between, then once more after the Post below
            // changes the server's version, so the three results can be compared.
            Console.WriteLine("CheckWebUpdate: " + VersionHelper.CheckWebUpdate(context, webView, versionUrl));
            Console.WriteLine("CheckWebUpdate: " + VersionHelper.CheckWebUpdate(context, webView, versionUrl));
            // Posting to /version sets the server's version to the body, so 1.0.0 becomes 1.0.0.1.
            Console.WriteLine("Post: " + HttpHelper.Post(versionUrl, version + ".1"));
            Console.WriteLine("CheckWebUpdate: " + VersionHelper.CheckWebUpdate(context, webView, versionUrl));
            Console.WriteLine("Get: " + HttpHelper.Get(versionUrl, 5));
            // Over HTTPS with the client certificate from p12Path; the server answers that
            // certificate's subject and the body.
            Console.WriteLine("PostRequestWithCertificate: " + HttpHelper.PostRequestWithCertificate(paymentUrl, "amount=1", "POST", p12Path, password));
        }
    }
}
