/*
 * Loads NuGet settings and a package source provider from a config file found relative to the
 * application's base directory. The constructor only records the file name and rejects null or
 * empty names. Init must run before Settings or SourceProvider are read, or they remain null.
 */
using System;
using System.IO;
using NuGet.Common;
using NuGet.Configuration;
using NuGet.PackageManagement;
using NuGet.Protocol.Core.Types;

namespace Desktop.Triad.Bams;

internal class Context
{
    public Context(string configFile)
    {
        if (string.IsNullOrEmpty(configFile))
        {
            throw new ArgumentNullException("configFile");
        }
        ConfigFile = configFile;
    }

    public string ConfigFile { get; }
    public ISettings Settings { get; private set; }
    public IPackageSourceProvider SourceProvider { get; private set; }
    public ICredentialService CredentialService { get; private set; }

    public void Init()
    {
        NuGet.PackageManagement.NetworkProtocolUtility.ConfigureSupportedSslProtocols();
        // Combining with the base directory makes a relative name such as "nuget.config" resolve
        // next to the executable, not the working directory. Path.Combine keeps an absolute
        // ConfigFile unchanged.
        var fullPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigFile));
        var root = Path.GetDirectoryName(fullPath);
        var configFileName = Path.GetFileName(fullPath);
        Settings = NuGet.Configuration.Settings.LoadDefaultSettings(root, configFileName, null);
        SourceProvider = new PackageSourceProvider(Settings);
        // Sets the process-wide user agent that NuGet sends on its HTTP requests.
        UserAgent.SetUserAgentString(new UserAgentStringBuilder(Constants.UserAgent));
    }
}
