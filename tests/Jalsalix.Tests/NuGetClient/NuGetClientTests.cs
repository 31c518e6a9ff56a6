/*
 * Tests NuGetClient against local folder feeds created in fresh temp folders, with no remote
 * source involved. Pack writes small packages with the NuGet.Packaging builder, each holding one
 * JSON file, and each test then checks which packages GetPackage resolves or which files
 * InitPackages lays out on disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Versioning;
using Xunit;

namespace Jalsalix.Tests.NuGetClient
{
    public class NuGetClientTests
    {
        private static string NewTempFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "jx-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes "&lt;id&gt;.&lt;version&gt;.nupkg" holding lib/net48/&lt;id&gt;.json into the folder feed.
        /// </summary>
        private static void Pack(string feed, string id, string version, string dependencyId = null)
        {
            // Description and at least one author are set because the package builder needs both
            // to save a package.
            var builder = new PackageBuilder { Id = id, Version = NuGetVersion.Parse(version), Description = id };
            builder.Authors.Add("test");
            builder.Files.Add(new PhysicalPackageFile(new MemoryStream(Encoding.UTF8.GetBytes("[]"))) { TargetPath = "lib/net48/" + id + ".json" });
            if (dependencyId != null)
            {
                // The dependency applies to any framework, and the range parsed from 1.0.0 means
                // that version or higher.
                builder.DependencyGroups.Add(new PackageDependencyGroup(NuGet.Frameworks.NuGetFramework.AnyFramework,
                    new[] { new PackageDependency(dependencyId, VersionRange.Parse("1.0.0")) }));
            }
            using (var stream = File.Create(Path.Combine(feed, id + "." + version + ".nupkg")))
            {
                builder.Save(stream);
            }
        }

        [Fact]
        public void GetPackage_InstallsPackageAndDependencyFromFolderFeed()
        {
            var feed = NewTempFolder();
            var cache = NewTempFolder();
            // Version 1.0.0 depends on Jx.Dep while 2.0.0 does not, so resolving the requested
            // version is what pulls in the dependency.
            Pack(feed, "Jx.Sample", "1.0.0", "Jx.Dep");
            Pack(feed, "Jx.Sample", "2.0.0");
            Pack(feed, "Jx.Dep", "1.0.0");

            var packages = new Jalsalix.NuGetClient.NuGetClient().GetPackage("Jx.Sample", "1.0.0", feed, cache).ToList();

            // The ids are sorted so the assertion does not depend on the order of installation.
            Assert.Equal(new[] { "Jx.Dep.1.0.0", "Jx.Sample.1.0.0" }, packages.Select(p => p.Id + "." + p.Version).OrderBy(s => s));
            // The cache uses id.version folders that keep the package's own casing.
            Assert.True(File.Exists(Path.Combine(cache, "Jx.Sample.1.0.0", "lib", "net48", "Jx.Sample.json")));
            Assert.True(File.Exists(Path.Combine(cache, "Jx.Dep.1.0.0", "lib", "net48", "Jx.Dep.json")));
        }

        [Fact]
        public void GetPackage_UnknownSourceName_Throws()
        {
            var client = new Jalsalix.NuGetClient.NuGetClient();

            // ToList forces any lazy enumeration, so the exception is raised inside the lambda
            // that Assert.Throws watches.
            Assert.Throws<InvalidOperationException>(() => client.GetPackage("Jx.Sample", "1.0.0", "no-such-feed", NewTempFolder()).ToList());
        }

        [Fact]
        public void InitPackages_CopiesFeedIntoGlobalPackagesLayout()
        {
            var feed = NewTempFolder();
            var destination = NewTempFolder();
            Pack(feed, "Jx.Init", "1.2.0");

            new Jalsalix.NuGetClient.NuGetClient().InitPackages(feed, destination);

            // This is the global-packages layout: lowercase id and version folders and a lowercase
            // nupkg name, while extracted files keep their casing.
            Assert.True(File.Exists(Path.Combine(destination, "jx.init", "1.2.0", "jx.init.1.2.0.nupkg")));
            Assert.True(File.Exists(Path.Combine(destination, "jx.init", "1.2.0", "lib", "net48", "Jx.Init.json")));
        }
    }
}
