// Stand-in for the web API and the payment API that the helpers call. On http://localhost:5080,
// GET /version answers the web version and POST /version sets it to the body. On
// https://localhost:5443, a POST that presents a client certificate issued by this server's CA
// is answered with that certificate's subject and the body. Its CA is trusted for the current
// user while it runs.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Stubs
{
    public class Server : IDisposable
    {
        public const string Password = "proofs";
        public static readonly string P12Path = Path.Combine(Path.GetTempPath(), "proofs-client.p12");

        private readonly X509Certificate2 ca;
        private readonly WebApplication app;
        private string version;

        public static void Main(string[] args)
        {
            using (Server server = new Server(args.Length > 0 ? args[0] : null))
            {
                Console.WriteLine("Client certificate: " + P12Path + ", password: " + Password);
                Console.WriteLine("Listening on http://localhost:5080 and https://localhost:5443; Ctrl+C stops.");
                server.app.WaitForShutdown();
            }
        }

        public Server(string version)
        {
            this.version = version;
            DateTimeOffset now = DateTimeOffset.UtcNow;
            CertificateRequest caRequest = new CertificateRequest("CN=Proofs stub CA", ECDsa.Create(), HashAlgorithmName.SHA256);
            caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            ca = caRequest.CreateSelfSigned(now.AddDays(-1), now.AddDays(30));
            SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            X509Certificate2 serverCert = Issue("CN=localhost", names.Build());
            File.WriteAllBytes(P12Path, Issue("CN=Proofs client", null).Export(X509ContentType.Pkcs12, Password));

            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                kestrel.ListenLocalhost(5080);
                kestrel.ListenLocalhost(5443, listen => listen.UseHttps(https =>
                {
                    https.ServerCertificate = serverCert;
                    https.ClientCertificateMode = ClientCertificateMode.RequireCertificate;
                    https.ClientCertificateValidation = (cert, chain, errors) => IssuedByCa(cert);
                }));
            });
            app = builder.Build();
            app.Run(Answer);
            app.StartAsync().Wait();
            Trust(true);
        }

        private X509Certificate2 Issue(string subject, X509Extension names)
        {
            ECDsa key = ECDsa.Create();
            CertificateRequest request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256);
            if (names != null)
            {
                request.CertificateExtensions.Add(names);
            }
            return request.Create(ca, ca.NotBefore, ca.NotAfter, RandomNumberGenerator.GetBytes(8)).CopyWithPrivateKey(key);
        }

        private bool IssuedByCa(X509Certificate2 cert)
        {
            using (X509Chain chain = new X509Chain())
            {
                chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                chain.ChainPolicy.CustomTrustStore.Add(ca);
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                return chain.Build(cert);
            }
        }

        // Adds the CA (without its key) to the current user's Root store, or removes it.
        private void Trust(bool add)
        {
            using (X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                X509Certificate2 publicCa = X509CertificateLoader.LoadCertificate(ca.RawData);
                if (add)
                {
                    store.Add(publicCa);
                }
                else
                {
                    store.Remove(publicCa);
                }
            }
        }

        private async System.Threading.Tasks.Task Answer(HttpContext context)
        {
            string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
            if (context.Request.IsHttps)
            {
                await context.Response.WriteAsync(context.Connection.ClientCertificate.Subject + "\n" + body);
            }
            else if (context.Request.Path != "/version")
            {
                context.Response.StatusCode = 404;
            }
            else
            {
                if (context.Request.Method == "POST")
                {
                    version = body;
                }
                await context.Response.WriteAsJsonAsync(string.IsNullOrEmpty(version)
                    ? (object)new { success = false }
                    : new { success = true, data = new { web_version = version } });
            }
        }

        public void Dispose()
        {
            app.StopAsync().Wait();
            Trust(false);
        }
    }
}
