namespace Google.Play.Games.Encryption
{
    /// <summary>
    /// Interface for anything that manages an encryption key stored on disk and encrypts with it.
    /// </summary>
    public interface IEncryptionManager : IByteEncryptionManager
    {
        /// <summary>
        /// Load an existing encryption key from the key manager file.
        /// </summary>
        /// <param name="encryptionKeyPath">The path to the encryption key file.</param>
        /// <param name="keyBytes">If <c>true</c>, the encryption key that was successfully loaded; otherwise, <c>null</c>.</param>
        /// <returns><c>true</c>, if the encryption was located and loaded, otherwise <c>false</c>.</returns>
        bool LoadEncryptionKey(string encryptionKeyPath, out byte[] keyBytes);

        /// <summary>Generate a new encryption key and writes it to the key manager file at the given path.</summary>
        /// <param name="encryptionKeyPath">The path to the encryption key file.</param>
        /// <returns>The generated encryption key.</returns>
        byte[] GenerateNewEncryptionKey(string encryptionKeyPath);

        /// <summary>
        /// Saves the named key at the given path.
        /// </summary>
        /// <param name="filePath">The path to the file where the key will be store.</param>
        /// <param name="keyBytes">The encyption key to store at the location.</param>
        void SaveEncryptionKey(string filePath, byte[] keyBytes);
        
        /// <summary>
        /// Deletes a key file located at the given path.
        /// </summary>
        /// <param name="encryptionKeyPath">The path to the file which holds the encryption key to delete.</param>
        /// <returns>Whether the file was deleted.</returns>
        bool DeleteEncryptionKey(string encryptionKeyPath);
    }
}
