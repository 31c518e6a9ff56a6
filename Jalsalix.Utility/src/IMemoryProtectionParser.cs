using System.Security.Cryptography;

namespace Jalsalix.Utility
{
    /// <summary>
    /// Stores and reads back encrypted user data (implemented by MemoryProtectionParser).
    /// </summary>
    public interface IMemoryProtectionParser
    {
        void StoreUserData(UserData userData, string productCode, MemoryProtectionScope memoryScope, DataProtectionScope dataScope);

        UserData RetrieveUserData(string productCode, MemoryProtectionScope memoryScope, DataProtectionScope dataScope);
    }
}
