using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Minerex.Utility;
using Jalsalix.Utility;

namespace Jalsalix.Container.Inj.Triad
{
    /// <summary>
    /// Keeps a product's user data (access token and registration key) for the page script and the
    /// add-in, encrypted in the product's store (Data.dat) by the memory protection parser.
    /// </summary>
    [ComVisible(true)]
    public class ProductAuthManager
    {
        private readonly IMemoryProtectionParser parser = JalsalixLocator.Get<IMemoryProtectionParser>();

        /// <summary>
        /// Stores the user data given as JSON, {"accessToken": ..., "regKey": ...}.
        /// </summary>
        public void StoreUserData(string productCode, string userData)
        {
            parser.StoreUserData(JsonConvert.DeserializeObject<UserData>(userData), productCode, MemoryProtectionScope.SameProcess, DataProtectionScope.CurrentUser);
        }

        /// <summary>
        /// The stored user data as JSON, {"accessToken": ..., "regKey": ...}.
        /// </summary>
        public string RetrieveUserData(string productCode)
        {
            return JsonConvert.SerializeObject(parser.RetrieveUserData(productCode, MemoryProtectionScope.SameProcess, DataProtectionScope.CurrentUser));
        }
    }
}
