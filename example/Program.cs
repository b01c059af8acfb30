using System;
using System.Text;

namespace Google.Play.Games.Encryption.Example
{
    /// <summary>
    /// Usage: Example.exe KEY_FILE [TEXT ...]
    /// Loads the key from KEY_FILE, or generates and stores one there, then encrypts and decrypts each TEXT.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Initialize runs before any key call; every path below uses the manager's key.
            var manager = new EncryptionManager(new BoringSslInterop());
            manager.Initialize();

            // KEY_FILE is required; with no arguments this index throws.
            var keyPath = args[0];
            if (manager.LoadEncryptionKey(keyPath, out _))
            {
                Console.WriteLine($"Loaded the key from {keyPath}");
            }
            else
            {
                manager.GenerateNewEncryptionKey(keyPath);
                Console.WriteLine($"Generated a new key in {keyPath}");
            }

            // Start at 1 because args[0] is the key path; with no TEXT nothing is encrypted.
            for (var i = 1; i < args.Length; i++)
            {
                var encrypted = manager.Encrypt(Encoding.UTF8.GetBytes(args[i]));
                // Base64 because the ciphertext is raw bytes that need not be valid UTF-8.
                Console.WriteLine(Convert.ToBase64String(encrypted));
                Console.WriteLine(Encoding.UTF8.GetString(manager.Decrypt(encrypted)));
            }
        }
    }
}
