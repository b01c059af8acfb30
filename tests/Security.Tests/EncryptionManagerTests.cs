/*
 * xUnit tests of EncryptionManager covering key files and encrypt/decrypt round trips. NewManager
 * runs Initialize right after construction, as the example program does, and tests use separate
 * managers so that a key written by one is read back by another. xUnit makes a new instance for
 * each test, so each test gets its own Guid-named key path, which Dispose deletes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Google.Play.Games.Encryption.Tests
{
    public sealed class EncryptionManagerTests : IDisposable
    {
        /// <summary>
        /// The Guid keeps tests from sharing a file. File.Delete in Dispose does not throw when the
        /// file is already gone, as it is after the delete test.
        /// </summary>
        private readonly string _keyPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".key");

        public void Dispose()
        {
            File.Delete(_keyPath);
        }

        private static EncryptionManager NewManager()
        {
            var manager = new EncryptionManager(new BoringSslInterop());
            manager.Initialize();
            return manager;
        }

        [Fact]
        public void GenerateNewEncryptionKey_StoresProtectedKeyOfKeyLength()
        {
            var key = NewManager().GenerateNewEncryptionKey(_keyPath);

            Assert.Equal(new BoringSslInterop().KeyLength(), key.Length);
            // The stored bytes differ from the returned key, so the file does not hold the raw
            // key.
            Assert.NotEqual(key, File.ReadAllBytes(_keyPath));
        }

        [Fact]
        public void LoadEncryptionKey_GivesBackStoredKey_OrFalseWhenMissing()
        {
            var key = NewManager().GenerateNewEncryptionKey(_keyPath);

            Assert.True(NewManager().LoadEncryptionKey(_keyPath, out var loaded));
            Assert.Equal(key, loaded);

            // A missing file gives false and a null key rather than an exception.
            Assert.False(NewManager().LoadEncryptionKey(_keyPath + ".missing", out var missing));
            Assert.Null(missing);
        }

        [Fact]
        public void SaveEncryptionKey_ThenLoad_GivesBackGivenKey()
        {
            // A caller-chosen key of 32 ASCII bytes is saved and read back unchanged.
            var key = Encoding.ASCII.GetBytes("0123456789abcdef0123456789abcdef");
            NewManager().SaveEncryptionKey(_keyPath, key);

            Assert.True(NewManager().LoadEncryptionKey(_keyPath, out var loaded));
            Assert.Equal(key, loaded);
        }

        [Fact]
        public void DeleteEncryptionKey_TrueForExistingFile_ThenFalse()
        {
            var manager = NewManager();
            manager.GenerateNewEncryptionKey(_keyPath);

            Assert.True(manager.DeleteEncryptionKey(_keyPath));
            Assert.False(File.Exists(_keyPath));
            // A second delete of the same path reports false because the file is gone.
            Assert.False(manager.DeleteEncryptionKey(_keyPath));
        }

        [Fact]
        public void EncryptThenDecrypt_WithLoadedKey_GivesBackInput()
        {
            var input = Encoding.UTF8.GetBytes("secret text");
            var encrypter = NewManager();
            encrypter.GenerateNewEncryptionKey(_keyPath);
            var encrypted = encrypter.Encrypt(input);

            var decrypter = NewManager();
            decrypter.LoadEncryptionKey(_keyPath, out _);

            Assert.NotEqual(input, encrypted);
            Assert.Equal(input, decrypter.Decrypt(encrypted));
        }

        [Fact]
        public void Decrypt_TamperedOrUnderAnotherKey_ThrowsWithNativeErrorText()
        {
            var encrypter = NewManager();
            encrypter.GenerateNewEncryptionKey(_keyPath);
            var encrypted = encrypter.Encrypt(Encoding.UTF8.GetBytes("secret text"));

            var tampered = (byte[]) encrypted.Clone();
            // Flipping the lowest bit of the middle byte must make authentication fail.
            tampered[tampered.Length / 2] ^= 1;
            var error = Assert.Throws<CryptographicException>(() => encrypter.Decrypt(tampered));
            Assert.Contains("authentication failed", error.Message);

            var other = NewManager();
            // This writes a new key over the same path, so other holds a different key from the
            // one that produced encrypted.
            other.GenerateNewEncryptionKey(_keyPath);
            error = Assert.Throws<CryptographicException>(() => other.Decrypt(encrypted));
            Assert.Contains("authentication failed", error.Message);
        }
    }
}
