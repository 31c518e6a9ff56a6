using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Jalsalix.Container.Inj.Triad;
using Jalsalix.Container.Inj.Triad.XDomain;
using Jalsalix.Utility;
using Microsoft.Office.Interop.Word;
using Minerex.Utility;
using ProductSite;

namespace Jalsalix.Tests.Session
{
    /// <summary>
    /// The services as the add-in's start-up registers them, in a temporary user folder whose
    /// TriadConfig.xml names the product site stand-in (started on a free loopback port) and whose
    /// products.xml maps the product code DA. The browser is the IE control (no WebView2), so
    /// CookieManager finds the cookies in WinINet's store (its stand-in, stubs/wininet).
    /// </summary>
    public sealed class SessionFixture : IDisposable
    {
        public const string Code = "DA";
        public readonly string ProductId = Guid.NewGuid().ToString("D");
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "jx-session-" + Guid.NewGuid().ToString("N"));
        public readonly ProductSiteServer Site;
        public readonly Application App = new ApplicationClass();
        private readonly string previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public SessionFixture()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "TRIAD"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
            ResetProductsMap();
            File.WriteAllText(Path.Combine(Folder, "TRIAD", "products.xml"), "<products><product key=\"" + Code + "\">" + ProductId + "</product></products>");

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Site = new ProductSiteServer(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "products.json"));
            Site.Start();
            string shipped = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs", "TriadConfig.xml"));
            File.WriteAllText(Path.Combine(Folder, "TRIAD", "TriadConfig.xml"), shipped.Replace("http://localhost:8081/", Site.BaseUrl));

            App.Documents.Add();
            var container = new SimpleInjector.Container();
            container.Options.EnableAutoVerification = false;
            Jalsalix.Utility.Bootstrapper.RegisterServices(container);
            Jalsalix.Container.Inj.Triad.Bootstrapper.RegisterServices(container, () => App);
            Jalsalix.Container.Inj.Bootstrapper.RegisterServices(container);
            Jalsalix.Container.Bootstrapper.RegisterServices(container);
            Jalsalix.Container.Word.Bootstrapper.BootstrapAssembly(container);
            container.RegisterInstance<ActiveWindow>(() => App.ActiveWindow);
            container.RegisterInstance<CurrentWindowLocator>(() => null);
            container.RegisterInstance<WebView2ByWindow>(() => null);
            JalsalixLocator.RegisterContainer(container);
        }

        /// <summary>The products map is read once per process: let it read this folder's map, and later the next one.</summary>
        private static void ResetProductsMap()
        {
            typeof(ProductsMap).GetField("productsIdCodeMap", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public void Dispose()
        {
            Site.Dispose();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", previousDataHome);
            ResetProductsMap();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
