/*
 * Keeps one symmetric key in memory, stores it on disk wrapped with Windows DPAPI for the current
 * user, and encrypts and decrypts byte arrays with it through IBoringSslInterop. LoadEncryptionKey
 * sets the key by reading and unwrapping an existing file, and GenerateNewEncryptionKey sets it by
 * creating random bytes of the native key length and saving them wrapped. Encrypt and Decrypt size
 * an output buffer from the native maximum and trim it to the length the native call reports. On
 * failure they throw CryptographicException with the native error text.
 */
using Google.Hpe.Utils;
using Google.Play.Games.Logging;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Google.Play.Games.Encryption
{
    public sealed class EncryptionManager : IEncryptionManager
    {
        private static readonly Logger _log = Logger.ForEnclosingType();

        private readonly IBoringSslInterop _boringSslInterop;
        /// <summary>
        /// Null until LoadEncryptionKey or GenerateNewEncryptionKey sets it; Encrypt and Decrypt
        /// read its Length, so they throw if neither has run.
        /// </summary>
        private byte[] _encryptionKey = null;

        /// <summary>
        /// Static, so every instance in the process shares one lock and only one DPAPI call runs at
        /// a time.
        /// </summary>
        private static readonly object _dpapiGlobalLock = new object();

        public enum ReadErrorDescriptor
        {
            AuthState = 1,
            AuthEncryptionKey = 2,
            EmulatorLoggingEncryptionKey = 3,
            PhenotypeLoggingEncryptionKey = 4,
            ActivityChainEncryptionKey = 5,
            AppLibraryEncryptionKey = 6,
            AndroidUsersEncryptionKey = 7,
            InstancesModuleStateEncryptionKey = 8,
            ApplicationPropertiesEncryptionKey = 9,
            SecureEnvKey = 10,
            DataWipeFixEncryptionKey = 11,
        }
        
        public EncryptionManager(IBoringSslInterop boringSslInterop)
        {
            _boringSslInterop = Require.NotNull(boringSslInterop);
        }

        /// <summary>
        /// The body is empty; the key is set up by LoadEncryptionKey or GenerateNewEncryptionKey
        /// instead.
        /// </summary>
        public void Initialize()
        {
        }

        private byte[] GenerateEncryptionKey()
        {
            var createdKey = new byte[_boringSslInterop.KeyLength()];
            var rng = new RNGCryptoServiceProvider();
            rng.GetBytes(createdKey);
            return createdKey;
        }

        public bool LoadEncryptionKey(string encryptionKeyPath, out byte[] keyBytes)
        {
            keyBytes = null;
            if (!File.Exists(encryptionKeyPath))
            {
                return false;
            }

            var data = File.ReadAllBytes(encryptionKeyPath);
            // Unprotect throws CryptographicException when the data was wrapped by another user
            // account or is damaged, and the cached key is then left unchanged.
            _encryptionKey = UnprotectLocked(data);
            
            // A copy is returned so callers changing their array cannot alter the cached key.
            keyBytes = (byte[]) _encryptionKey.Clone();
            return true;
        }

        public byte[] GenerateNewEncryptionKey(string encryptionKeyPath)
        {
            var generatedKey = GenerateEncryptionKey();
            // Saving runs before caching, so if the write throws, the previously cached key stays
            // in use.
            SaveEncryptionKey(encryptionKeyPath, generatedKey);
            _encryptionKey = generatedKey;
            return (byte[]) _encryptionKey.Clone();
        }

        public void SaveEncryptionKey(string encryptionKeyPath, byte[] keyBytes)
        {
            var protectedData = ProtectLocked(keyBytes);
            File.WriteAllBytes(encryptionKeyPath, protectedData);
        }
        
        // DPAPI code below

        private static byte[] UnprotectLocked(byte[] encryptedData)
		{
            byte[] unprotected;
            using (Lock.On(_dpapiGlobalLock))
            {
                // No extra entropy is passed, so running as the same Windows user account is all
                // that is needed to unwrap the file.
                unprotected = ProtectedData.Unprotect(
                    encryptedData,
                    optionalEntropy: null,
                    scope: DataProtectionScope.CurrentUser);
            }

            return unprotected;
		}
		
		private static byte[] ProtectLocked(byte[] plainData)
		{
            byte[] protectedData;
			using (Lock.On(_dpapiGlobalLock))
			{
                protectedData = ProtectedData.Protect(
                    plainData,
                    optionalEntropy: null,
                    scope: DataProtectionScope.CurrentUser);
			}

            return protectedData;
		}

        // Encryption methods below

        public bool DeleteEncryptionKey(string encryptionKeyPath)
        {
            // Returns true only when the file existed and was deleted; a missing file or any
            // exception, which is logged as a warning, gives false. The cached key stays in memory
            // either way.
            try
            {
                // File Exists and File Delete are not atomic so this can flag in a race condition but is very unlikely
                if (File.Exists(encryptionKeyPath))
                {
                    File.Delete(encryptionKeyPath);
                    return true;
                }
            }
            catch (Exception e)
            {
                _log.Warn($"Failed to delete key file {encryptionKeyPath}: {e.Message}");
            }

            return false;
        }
        
        public byte[] Encrypt(byte[] bytes)
        {
            // For example, if GetMaxEncryptedLength returns 48 for the input and the native call
            // reports 44 in actualLength, the method returns a new 44-byte array holding the first
            // 44 bytes of output.
            var output = new byte[_boringSslInterop.GetMaxEncryptedLength(bytes.Length)];
            // output.Length should be a multiple of 8 bytes, which may not match actual bytes in input
            // this should not matter, as we are using the "actual" length we get from the out-param
            // so the caller won't see any extra bytes
            var actualLength = 0;
            var result = _boringSslInterop.EncryptString(bytes, bytes.Length, _encryptionKey, _encryptionKey.Length, output, output.Length, ref actualLength);

            if (!result)
            {
                // The buffer is sized from LastErrorLength, and the native message is decoded as
                // UTF-8 into the exception text.
                var buffer = new byte[_boringSslInterop.LastErrorLength()];
                _boringSslInterop.GetLastError(buffer, buffer.Length);
                throw new CryptographicException("Error encrypting string: " + Encoding.UTF8.GetString(buffer));
            }

            var actualOutput = new byte[actualLength];
            Array.Copy(output, actualOutput, actualLength);
            return actualOutput;
        }
        
        public byte[] Decrypt(byte[] encryptedBytes)
        {
            // Mirrors Encrypt, but sizes the buffer from GetMaxDecryptedLength and trims it to the
            // reported plaintext length.
            var output = new byte[_boringSslInterop.GetMaxDecryptedLength(encryptedBytes.Length)];
            // output.Length should be a multiple of 8 bytes, which may not match actual bytes in input
            // this should not matter, as we are using the "actual" length we get from the out-param
            // so the caller won't see any extra bytes
            var actualLength = 0;
            var result = _boringSslInterop.DecryptString(encryptedBytes, encryptedBytes.Length, _encryptionKey, _encryptionKey.Length, output, output.Length, ref actualLength);

            if (!result)
            {
                var buffer = new byte[_boringSslInterop.LastErrorLength()];
                _boringSslInterop.GetLastError(buffer, buffer.Length);
                throw new CryptographicException("Error decrypting string: " + Encoding.UTF8.GetString(buffer));
            }

            var actualOutput = new byte[actualLength];
            Array.Copy(output, actualOutput, actualLength);
            return actualOutput;
        }
    }
}
