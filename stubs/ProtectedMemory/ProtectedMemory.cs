// Stand-in for System.Security.Cryptography.ProtectedMemory (System.Security.dll), which Mono
// implements only on Windows (elsewhere it throws PlatformNotSupportedException). On Windows the
// real class does the work; elsewhere the SameProcess scope is served by AES over the buffer in
// place with a key made for this process, keeping ProtectedMemory's rule that the buffer length is
// a multiple of 16 bytes.
using System;
using System.Security.Cryptography;

namespace Jalsalix.Stubs.Security
{
    public static class ProtectedMemory
    {
        private const int BlockSize = 16;
        private static readonly byte[] processKey = NewKey();

        public static void Protect(byte[] userData, MemoryProtectionScope scope)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                System.Security.Cryptography.ProtectedMemory.Protect(userData, scope);
                return;
            }

            Transform(userData, scope, encrypt: true);
        }

        public static void Unprotect(byte[] encryptedData, MemoryProtectionScope scope)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                System.Security.Cryptography.ProtectedMemory.Unprotect(encryptedData, scope);
                return;
            }

            Transform(encryptedData, scope, encrypt: false);
        }

        private static void Transform(byte[] data, MemoryProtectionScope scope, bool encrypt)
        {
            if (data == null)
            {
                throw new ArgumentNullException(encrypt ? "userData" : "encryptedData");
            }

            if (data.Length == 0 || data.Length % BlockSize != 0)
            {
                throw new CryptographicException("The length of the data must be a multiple of 16 bytes.");
            }

            if (scope != MemoryProtectionScope.SameProcess)
            {
                throw new PlatformNotSupportedException("Only the SameProcess scope is available on this platform.");
            }

            using (var aes = Aes.Create())
            {
                aes.Key = processKey;
                aes.IV = new byte[BlockSize];
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.None;
                using (var transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                {
                    byte[] result = transform.TransformFinalBlock(data, 0, data.Length);
                    Buffer.BlockCopy(result, 0, data, 0, data.Length);
                    Array.Clear(result, 0, result.Length);
                }
            }
        }

        private static byte[] NewKey()
        {
            var key = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(key);
            }

            return key;
        }
    }
}
