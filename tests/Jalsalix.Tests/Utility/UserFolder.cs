using System;
using System.IO;
using Jalsalix.Utility;

namespace Jalsalix.Tests.Utility
{
    /// <summary>
    /// Points the user's Local AppData folder (XDG_DATA_HOME under Mono) at a new temporary folder
    /// for one test, and builds the container as the program does.
    /// </summary>
    public abstract class UserFolder : IDisposable
    {
        protected const string DemoCode = "DEMO";
        protected const string DemoProductId = "3f2504e0-4f89-11d3-9a0c-0305e82c3301";

        private readonly string previous;

        protected UserFolder()
        {
            previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            DataHome = Path.Combine(Path.GetTempPath(), "jx-utility-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
        }

        protected string DataHome { get; }

        protected string TriadFolder => Path.Combine(DataHome, "TRIAD");

        /// <summary>
        /// The container with the utility's services registered by Bootstrapper.RegisterServices.
        /// Verification is left to the program, which registers IDockable (StateManager's
        /// dependency) from the add-in.
        /// </summary>
        protected static SimpleInjector.Container NewContainer()
        {
            var container = new SimpleInjector.Container();
            container.Options.EnableAutoVerification = false;
            Bootstrapper.RegisterServices(container);
            return container;
        }

        /// <summary>
        /// The products map the installer puts in the user's TRIAD folder.
        /// </summary>
        protected void WriteProductsMap()
        {
            Directory.CreateDirectory(TriadFolder);
            File.WriteAllText(Path.Combine(TriadFolder, "products.xml"),
                "<products><product key=\"" + DemoCode + "\">" + DemoProductId + "</product></products>");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
        }
    }
}
