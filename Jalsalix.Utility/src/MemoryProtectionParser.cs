using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Jalsalix.VersionSwitcher.ConfigOperations;
using ProtectedMemory = Jalsalix.Stubs.Security.ProtectedMemory;

namespace Jalsalix.Utility
{
    /// <summary>
    /// A class that serializes and deserializes the received data from the service and 
    /// encrypts the data in the byte stream.
    /// </summary>
    public class MemoryProtectionParser : IMemoryProtectionParser
    {
        /// <summary>
        /// Static, so it serializes file access across all instances in this process but not across
        /// processes.
        /// </summary>
        private static readonly object lockObj = new object();
        /// <summary>
        /// Stores the serialized object to the byte array and encrypts the data.
        /// </summary>
        /// <param name="userData"></param>
        public void StoreUserData(UserData userData, string productCode,
            MemoryProtectionScope memoryScope,
            DataProtectionScope dataScope)
        {
            try
            {
                byte[] data;

                // ASCII turns any non-ASCII character into '?', and RetrieveUserData decodes with
                // the same encoding.
                data = Encoding.ASCII.GetBytes(userData.ToString());
                // ProtectedMemory requires a length that is a multiple of 16 bytes; any other
                // length throws here and ends in the catch below.
                EncryptInMemoryData(data, memoryScope);
                // The buffer is protected and then unprotected in place, so the bytes written to
                // the file are the plain ASCII text again.
                DecryptInMemoryData(data, memoryScope);

                if (string.IsNullOrEmpty(productCode))
                    throw new ArgumentNullException("product", "Product Code is not specified.");


                ProductsMap productsMap = new ProductsMap();

                // The product id, not the code, names the folder, so every code that maps to the
                // same id shares one file.
                if (!productsMap.GetProductIdFromCode(new XConfigOperationsWrapper(), productCode, out string productId))
                    throw new ArgumentException(string.Format("Invalid product code: {0}.", productCode));

                string ConfigurationsStorePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "TRIAD\\Configs",
                        productId.ToLowerInvariant());

                if (!Directory.Exists(ConfigurationsStorePath))
                {
                    Directory.CreateDirectory(ConfigurationsStorePath);
                }
              

                lock (lockObj)
                {
                    // FileMode.Create truncates an existing file, so each call replaces the stored
                    // data.
                    using (var fs = new FileStream(Path.Combine(ConfigurationsStorePath, "Data.dat"), FileMode.Create))
                    {
                        EncryptDataToStream(data, dataScope, fs);
                        fs.Close();
                    }
                }
            
            }
            catch (Exception e)
            {
                LoggerFactory.GetLogger().LogError("There was a problem in storing access token", e);
                throw;
            }
        }

        /// <summary>
        /// Reads the encrypted data from the byte array, decrypts the data and 
        /// deserializes the data to an object.
        /// </summary>
        /// <returns>An object of UserData</returns>
        public UserData RetrieveUserData(string productCode,
            MemoryProtectionScope memoryScope,
            DataProtectionScope dataScope)
        {
            try
            {
                if (string.IsNullOrEmpty(productCode))
                    throw new ArgumentNullException("product", "Product Code is not specified.");


                ProductsMap productsMap = new ProductsMap();

                if (!productsMap.GetProductIdFromCode(new XConfigOperationsWrapper(), productCode, out string productId))
                    throw new ArgumentException(string.Format("Invalid product code: {0}.", productCode));

                string ConfigurationsStorePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "TRIAD\\Configs",
                        productId.ToLowerInvariant(),
                        "Data.dat");

                if (!File.Exists(ConfigurationsStorePath))
                    throw new ArgumentException(string.Format("Dat file is not found at specified path.", ConfigurationsStorePath));

                byte[] decryptedData;
                lock (lockObj)
                {
                    using (var fs = new FileStream(ConfigurationsStorePath, FileMode.Open))
                    {
                        // The whole file is one DPAPI blob, so its full length is the ciphertext
                        // size. An empty file gives length 0 and throws in DecryptDataFromStream.
                        decryptedData = DecryptDataFromStream(dataScope, fs, Convert.ToInt32(fs.Length));
                        fs.Close();
                    }
                }

                // Must use the same encoding as StoreUserData.
                return new UserData(Encoding.ASCII.GetString(decryptedData));
            }
            catch (Exception e)
            {
                LoggerFactory.GetLogger().LogError("There was a problem in decrypting access token", e);
                throw;
            }
        }

        /// <summary>
        /// Encrypts a byte array and sends the encrypted data to the calling program.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="scope"></param>
        public void EncryptInMemoryData(
            byte[] buffer,
            MemoryProtectionScope scope)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("Buffer is null");
            }

            if (buffer.Length == 0)
            {
                throw new ArgumentException("Buffer length is invalid");
            }

            // Null and empty buffers are rejected before this call.
            ProtectedMemory.Protect(buffer, scope);                      
        }

        /// <summary>
        /// Decrypts a byte array and sends the decrypted data to the calling program.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="scope"></param>
        public void DecryptInMemoryData(byte[] buffer,
            MemoryProtectionScope scope)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("Buffer is null");
            }

            if (buffer.Length == 0)
            {
                throw new ArgumentException("Buffer length is invalid");
            }

            ProtectedMemory.Unprotect(buffer, scope);
        }

        /// <summary>
        /// Writes the encrypted DPAPI data to the stream
        /// </summary>
        /// <param name="buffer">Data to encrypt</param>
        /// <param name="scope">The scope either LocalMachine or CurrentUser</param>
        /// <param name="s">The output stream to write data to</param>
        /// <returns>Returns the number of bytes written</returns>
        public int EncryptDataToStream(byte[] buffer, DataProtectionScope scope, Stream s)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("Buffer is null");
            }

            if (buffer.Length == 0)
            {
                throw new ArgumentException("Buffer length is invalid");
            }

            if (s == null)
            {
                throw new ArgumentNullException("Stream is null");
            }

            int length = 0;

            byte[] encryptedBuffer = ProtectedData.Protect(buffer, null, scope);
            if (s.CanWrite && encryptedBuffer != null)
            {
                s.Write(encryptedBuffer, 0, encryptedBuffer.Length);
                length = encryptedBuffer.Length;
            }
           
            return length;
        }

        /// <summary>
        /// Reads the encrypted DPAPI data from the stream
        /// </summary>
        /// <param name="scope">The scope either LocalMachine or CurrentUser</param>
        /// <param name="s">The input stream to read data from</param>
        /// <param name="length">The length of the buffer to read</param>
        /// <returns>Returns the decrypted buffer read from the stream</returns>
        public byte[] DecryptDataFromStream(DataProtectionScope scope, Stream s, int length)
        {
            if (s == null)
            {
                throw new ArgumentNullException("Stream is null");
            }

            if (length <= 0)
            {
                throw new ArgumentException("Length is invalid");
            }

            var bufferEncrypted = new byte[length];
            byte[] originalData;
            if (s.CanRead)
            {
                s.Read(bufferEncrypted, 0, length);
                originalData = ProtectedData.Unprotect(bufferEncrypted, null, scope);
            }
            else
            {
                throw new IOException("Could not read the stream.");
            }

            return originalData;
        }

    }

}
