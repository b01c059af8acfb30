/*
 * Declares the native encryption calls that EncryptionManager uses, so it can run against
 * BoringSslInterop or any other implementation; buffers travel with explicit lengths, and written
 * counts come back by reference.
 */
namespace Google.Play.Games.Encryption
{
    public interface IBoringSslInterop
    {
        int LastErrorLength();
        void GetLastError(byte[] error, int len);
        int KeyLength();
        int GetMaxEncryptedLength(int plaintextLen);
        int GetMaxDecryptedLength(int encryptedLen);
        bool EncryptString(byte[] plaintext, int len, byte[] key, int keyLen, byte[] outEncrypted, int maxOutLen, ref int outActualLen);
        bool DecryptString(byte[] encrypted, int len, byte[] key, int keyLen, byte[] outPlaintext, int maxOutLen, ref int outActualLen);
    }
}
