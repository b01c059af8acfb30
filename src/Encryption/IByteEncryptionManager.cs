namespace Google.Play.Games.Encryption
{
    /// <summary>
    /// Interface for anything that encrypts and decrypts bytes under an encryption key.
    /// </summary>
    public interface IByteEncryptionManager
    {
        /// <summary>
        /// Set up the manager for operation.
        ///
        /// This must be called before any other method in this class.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Decrypts an input under the current encryption key.
        /// </summary>
        /// <param name="encryptedBytes">The input to be decrypted.</param>
        /// <returns>The output, decrypted.</returns>
        byte[] Decrypt(byte[] encryptedBytes);

        /// <summary>
        /// Encrypts an input under the current encryption key.
        /// </summary>
        /// <param name="bytes">The input to be encrypted.</param>
        /// <returns>The encrypted output, encrypted.</returns>
        byte[] Encrypt(byte[] bytes);
    }
}
