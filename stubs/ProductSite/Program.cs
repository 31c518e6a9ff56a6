// Stand-in for the maker's product site: runs ProductSiteServer on localhost until Enter or a kill.
// Usage: ProductSite.exe [port (default 8081)] [products data file (default products.json beside the exe)]
using System;
using System.IO;
using System.Threading;

namespace ProductSite
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8081;
            string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "products.json");
            using (var server = new ProductSiteServer(port, data))
            {
                server.Start();
                Console.WriteLine("Product site listening on " + server.BaseUrl + " (data: " + data + ")");
                if (Console.IsInputRedirected)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
                Console.ReadLine();
            }
            return 0;
        }
    }
}
