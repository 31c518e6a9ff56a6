using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Office.Interop.Word;
using ProductSite;
using WordStandIn;

namespace Jalsalix.Tests.AddIn
{
    /// <summary>
    /// One test's world: a temporary user folder (XDG_DATA_HOME) whose TriadConfig.xml names the
    /// product site stand-in on a loopback port, the site itself, and the stand-in Word with a document.
    /// </summary>
    public abstract class AddInFixture : IDisposable
    {
        /// <summary>A port ResourceValidator allows, for tests whose product pages must validate.</summary>
        protected const int AllowedPort = 58267;

        private readonly string previousDataHome;

        protected AddInFixture()
        {
            previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Folder = Path.Combine(Path.GetTempPath(), "jx-addin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Folder, "TRIAD"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
            ResetProductsMap();
            Host = new WordHost();
        }

        protected string Folder { get; }

        protected ProductSiteServer Site { get; private set; }

        protected WordHost Host { get; }

        /// <summary>Starts the site on the port (0: any free port) and points the user's config at it.</summary>
        protected void StartSite(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "products.json"), Path.Combine(Folder, "products.json"), true);
            Site = new ProductSiteServer(port, Path.Combine(Folder, "products.json"));
            Site.Start();
            string shipped = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs", "TriadConfig.xml"));
            File.WriteAllText(Path.Combine(Folder, "TRIAD", "TriadConfig.xml"), shipped.Replace("http://localhost:8081/", Site.BaseUrl));
        }

        protected void StopSite()
        {
            Site?.Dispose();
        }

        /// <summary>Opens a new plain-text document in the stand-in Word.</summary>
        protected Document OpenDocument(string text = "First paragraph.\nSecond paragraph.")
        {
            string path = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, text);
            return Host.Open(path);
        }

        /// <summary>The products map is read once per process: let it read this test's map, and the next test's.</summary>
        protected static void ResetProductsMap()
        {
            typeof(Jalsalix.Utility.ProductsMap).GetField("productsIdCodeMap", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        }

        public virtual void Dispose()
        {
            Host.Dispose();
            StopSite();
            ResetProductsMap();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", previousDataHome);
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
                // A file still in use stays behind in the temporary folder.
            }
        }
    }
}
