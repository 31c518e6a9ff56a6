using System.IO;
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

        void EncryptInMemoryData(byte[] buffer, MemoryProtectionScope scope);

        void DecryptInMemoryData(byte[] buffer, MemoryProtectionScope scope);

        int EncryptDataToStream(byte[] buffer, DataProtectionScope scope, Stream s);

        byte[] DecryptDataFromStream(DataProtectionScope scope, Stream s, int length);
    }
}
