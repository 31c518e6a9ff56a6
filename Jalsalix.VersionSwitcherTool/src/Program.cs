/*
 * Sets one version-related configuration property for a product, either from command-line
 * arguments or through a series of console menus. Both paths fill the shared static fields for
 * scope, for whether the product is named by code or by id, and for that code or id, then call
 * SetConfigProperty(prop, value). That method takes either the running account's LocalAppData
 * folder or every such folder found under HKEY_USERS, and assigns the property through a new
 * VersionConfig for each folder. The static fields must be set before that call, because the
 * per-folder overload reads them. Any exception from the assignment is printed and not rethrown.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using Jalsalix.VersionSwitcher;
using Jalsalix.VersionSwitcher.ConfigOperations;

namespace Jalsalix.VersionSwitcherTool
{
    public class Program
    {
        /// <summary>
        /// isProductCode chooses whether productCode or productId goes to VersionConfig.
        /// isCurrentUser chooses between one folder and the folders of all users.
        /// </summary>
        static bool isProductCode;
        static bool isCurrentUser;

        static string productCode;
        static string productId;

        /// <summary>
        /// {0} takes a subkey name of HKEY_USERS. The full root-prefixed form is the path that
        /// Registry.GetValue expects.
        /// </summary>
        const string regKeyShellFolders = @"HKEY_USERS\{0}\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
        const string regKeyUserShellFolders = @"HKEY_USERS\{0}\Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders";
        const string regValueLocalAppData = "Local AppData";
        /// <summary>
        /// ProfileList is looked up with the same HKEY_USERS subkey name. For names with no
        /// matching entry, Registry.GetValue returns null.
        /// </summary>
        const string regKeyProfileList = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\{0}";

        public static void Main(string[] args)
        {
            // Any argument at all, even one that is not recognised, goes to ProcessArguments
            // rather than to the menus.
            if (args == null || args.Length == 0)
            {
                RunInterface();
                return;
            }

            ProcessArguments(args);
        }

        /// <summary>
        /// Arguments come as name=value or /switch. For example, "productCode=ABC version=2.1 /all"
        /// sets productCode to "ABC", version to "2.1" and isCurrentUser to false.
        /// </summary>
        public static void ProcessArguments(string[] args)
        {
            string version = null;

            isCurrentUser = true;

            foreach (var arg in args)
            {
                if (arg.Contains('='))
                {
                    // Split breaks on every '=', so a value that itself contains '=' gives more
                    // than two parts, and that argument is ignored without a message.
                    var values = arg.Split('=');

                    if (values.Length == 2)
                    {
                        if (values[0].Equals("productId", StringComparison.InvariantCultureIgnoreCase))
                            productId = values[1];

                        if (values[0].Equals("productCode", StringComparison.InvariantCultureIgnoreCase))
                            productCode = values[1];

                        if (values[0].Equals("version", StringComparison.InvariantCultureIgnoreCase))
                            version = values[1];
                    }
                }

                // The default is the current user, and a later switch overrides an earlier one, so
                // "/all /c" ends as current user.
                if (arg.StartsWith("/"))
                {
                    var val = arg.Substring(1);

                    if (val.Equals("all", StringComparison.InvariantCultureIgnoreCase))
                        isCurrentUser = false;

                    if (val.Equals("c", StringComparison.InvariantCultureIgnoreCase))
                        isCurrentUser = true;
                }
            }

            // A non-empty productCode wins over productId and is not checked here. productId is
            // used only when no code is given, and it must be a hyphenated GUID in the 8-4-4-4-12
            // "D" format.
            isProductCode = true;

            if (string.IsNullOrEmpty(productCode))
            {
                if (string.IsNullOrEmpty(productId))
                {
                    Console.WriteLine("No product id or product code specified.");
                    return;
                }

                if (!Guid.TryParseExact(productId, "D", out _))
                {
                    Console.WriteLine("Invalid product id format.");
                    return;
                }

                isProductCode = false;
            }

            if (string.IsNullOrEmpty(version))
            {
                Console.WriteLine("Product version is not specified.");
                return;
            }

            // Version.TryParse needs two to four numeric components, so "5" is rejected while
            // "5.0" passes.
            if (!Version.TryParse(version, out _))
            {
                Console.WriteLine("Invalid product version.");
                return;
            }

            // The command-line path only ever sets Target, the version the product is to switch to.
            // Other properties are reachable only through the menus.
            SetConfigProperty(ConfigProperty.Target, version);
        }

        static void RunInterface()
        {
            // isCurrentUser becomes false only when option 2 is entered. Non-numeric input (null)
            // or any other number redraws the menu.
            isCurrentUser = true;
            isProductCode = false;

            int? userNumber;

            do
            {
                Console.Clear();
                Console.WriteLine("Prior to downgrading your Product version, please ensure you do not have 'Update Automatically' option selected in System Preferences.");
                Console.WriteLine("1. Current User");
                Console.WriteLine("2. All users");
                Console.Write("\n> ");

                userNumber = ReadInt();

                if (userNumber == 2)
                    isCurrentUser = false;

            } while (userNumber != 1 && userNumber != 2);

            int? productNumber;

            do
            {
                Console.Clear();
                Console.WriteLine("1. Product Code");
                Console.WriteLine("2. Product Id");
                Console.Write("\n> ");

                productNumber = ReadInt();

            } while (productNumber != 1 && productNumber != 2);

            isProductCode = productNumber == 1;

            string productIdOrCode;

            // Empty input just redraws the prompt. A product id is checked only for GUID format,
            // while a product code must resolve through VersionConfig.TryGetProductId.
            while (true)
            {
                Console.Clear();
                Console.Write(isProductCode ? "Product Code> " : "Product Id> ");

                productIdOrCode = Console.ReadLine();

                if (!string.IsNullOrEmpty(productIdOrCode))
                {
                    if (!isProductCode && !Guid.TryParseExact(productIdOrCode, "D", out _))
                    {
                        Console.WriteLine("Invalid product id format. Press any key to try again.");
                        Console.ReadKey();
                        continue;
                    }

                    if (isProductCode)
                    {
                        if (!VersionConfig.TryGetProductId(new XConfigOperationsWrapper(), productIdOrCode, out _))
                        {
                            Console.WriteLine("Invalid product code. Press any key to try again.");
                            Console.ReadKey();
                            continue;
                        }
                    }

                    break;
                }
            }

            if (isProductCode)
            {
                productCode = productIdOrCode;
            }
            else
            {
                productId = productIdOrCode;
            }

            // Option n in the menu maps to props[n - 1], in the order that Enum.GetValues returns
            // the values.
            var props = Enum.GetValues(typeof(ConfigProperty)).Cast<ConfigProperty>().ToList();

            int? configNumber;

            while (true)
            {
                Console.Clear();

                for (int i = 0; i < props.Count; i++)
                    Console.WriteLine(string.Format("{0}. Set {1}", i + 1, Enum.GetName(typeof(ConfigProperty), props[i])));

                Console.Write("\n> ");

                configNumber = ReadInt();

                // A comparison with a null int? is false, so non-numeric input falls through and
                // redraws the menu.
                if (configNumber > 0 && configNumber <= props.Count)
                    break;
            }

            SetProperty(props[configNumber.Value - 1]);
        }

        /// <summary>
        /// Every property, whichever is chosen, accepts only text that parses as a Version, and the
        /// prompt repeats until it does.
        /// </summary>
        static void SetProperty(ConfigProperty prop)
        {
            string value;

            while (true)
            {
                Console.Clear();

                Console.Write(Enum.GetName(typeof(ConfigProperty), prop) + "> ");

                value = Console.ReadLine();

                if (!string.IsNullOrEmpty(value))
                {
                    if (Version.TryParse(value, out _))
                        break;

                    Console.WriteLine("Invalid version. Press any key to try again.");
                    Console.ReadKey();
                }
            }

            SetConfigProperty(prop, value);
        }

        /// <summary>
        /// Returns null for empty, non-numeric or out-of-range input, which lets the menu loops
        /// treat that input as an invalid choice.
        /// </summary>
        static int? ReadInt()
        {
            if (int.TryParse(Console.ReadLine(), out var res))
                return res;

            return null;
        }

        static void SetConfigProperty(ConfigProperty prop, string value)
        {
            try
            {
                if (isCurrentUser)
                {
                    SetCurrentUserConfigProperty(prop, value);
                }
                else
                {
                    SetAllUsersConfigProperty(prop, value);
                }
            }
            catch (Exception ex)
            {
                // Only the message is printed. On the all-users path, an exception ends the loop,
                // so the folders after the failing one are not updated.
                Console.WriteLine(ex.Message);
            }
        }

        static void SetCurrentUserConfigProperty(ConfigProperty prop, string value)
        {
            // The current-user path takes the folder from the running process's environment and
            // does not consult the registry.
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            SetConfigProperty(prop, appData, value);
        }

        static void SetAllUsersConfigProperty(ConfigProperty prop, string value)
        {
            foreach (var appData in GetUsersConfigPath())
            {
                SetConfigProperty(prop, appData, value);
            }
        }

        static void SetConfigProperty(ConfigProperty prop, string appData, string value)
        {
            // A new XConfigOperationsWrapper and VersionConfig are created for each folder, so no
            // state carries over between users.
            var versionConfig = new VersionConfig(isProductCode ? productCode : productId, isProductCode, new XConfigOperationsWrapper(), appData);
            versionConfig[prop] = value;
        }

        static IEnumerable<string> GetUsersConfigPath()
        {
            // Each subkey name under HKEY_USERS is tried as it stands. Because the method is an
            // iterator, the registry is read lazily, one user at a time, as
            // SetAllUsersConfigProperty iterates.
            var users = Registry.Users.GetSubKeyNames();

            foreach (var user in users)
            {
                var appPath = Registry.GetValue(string.Format(regKeyShellFolders, user), regValueLocalAppData, null) as string;

                if (!string.IsNullOrWhiteSpace(appPath))
                {
                    yield return appPath;
                    continue;
                }

                // User Shell Folders is consulted only when Shell Folders has no usable value for
                // that user. Its value is read unexpanded, because %USERPROFILE% in it stands for
                // that user's profile folder, not the running account's.
                using (var key = Registry.Users.OpenSubKey(string.Format(regKeyUserShellFolders, user).Substring(Registry.Users.Name.Length + 1)))
                {
                    // OpenSubKey takes a path relative to HKEY_USERS, so the Substring removes the
                    // root name and its backslash. key?. yields null when the subkey is absent.
                    appPath = key?.GetValue(regValueLocalAppData, null, RegistryValueOptions.DoNotExpandEnvironmentNames) as string;
                }
                var profilePath = Registry.GetValue(string.Format(regKeyProfileList, user), "ProfileImagePath", null) as string;

                // A path is yielded when it is non-empty and either the profile path is known or
                // the path needs no %USERPROFILE% substitution. For example,
                // "%USERPROFILE%\AppData\Local" with the profile "C:\Users\x" becomes
                // "C:\Users\x\AppData\Local". Any other variables left in the path are expanded
                // from the running process's environment.
                if (!string.IsNullOrWhiteSpace(appPath) && (profilePath != null || !appPath.Contains("%USERPROFILE%")))
                {
                    yield return Environment.ExpandEnvironmentVariables(appPath.Replace("%USERPROFILE%", profilePath));
                }
            }
        }
    }
}
