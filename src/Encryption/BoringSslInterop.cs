/*
 * Exposes a native encryption library to managed code through IBoringSslInterop, with each public
 * method forwarding its arguments unchanged to a matching P/Invoke declaration in NativeMethods.
 * Callers pass managed byte arrays as input and output buffers together with explicit lengths. The
 * native side reports how many bytes it wrote through a by-reference count. Keeping the imports
 * behind the interface lets EncryptionManager work with any implementation of it.
 */
using System.Runtime.InteropServices;

namespace Google.Play.Games.Encryption
{
    public class BoringSslInterop : IBoringSslInterop
    {
        public int LastErrorLength()
        {
            return NativeMethods.LastErrorLength();
        }

        /// <summary>
        /// EncryptionManager sizes error with LastErrorLength before calling this and passes the
        /// array length as len.
        /// </summary>
        public void GetLastError(byte[] error, int len)
        {
            NativeMethods.GetLastError(error, len);
        }

        public int KeyLength()
        {
            return NativeMethods.KeyLength();
        }

        public int GetMaxEncryptedLength(int plaintextLen)
        {
            return NativeMethods.GetMaxEncryptedLength(plaintextLen);
        }

        public int GetMaxDecryptedLength(int encryptedLen)
        {
            return NativeMethods.GetMaxDecryptedLength(encryptedLen);
        }

        public bool EncryptString(byte[] plaintext, int len, byte[] key, int keyLen, byte[] outEncrypted, int maxOutLen, ref int outActualLen)
        {
            return NativeMethods.EncryptString(plaintext, len, key, keyLen, outEncrypted, maxOutLen, ref outActualLen);
        }

        public bool DecryptString(byte[] encrypted, int len, byte[] key, int keyLen, byte[] outPlaintext, int maxOutLen, ref int outActualLen)
        {
            return NativeMethods.DecryptString(encrypted, len, key, keyLen, outPlaintext, maxOutLen, ref outActualLen);
        }

        private static class NativeMethods
        {
            /// <summary>
            /// The library is loaded by name on the first call to any import, so a missing or
            /// unloadable DLL surfaces as an exception from that first call rather than at
            /// construction.
            /// </summary>
            private const string NativeLibrary = "boringssl_wrapper.dll";

            [DllImport(NativeLibrary, EntryPoint = "last_error_length", CallingConvention = CallingConvention.Cdecl)]
            public static extern int LastErrorLength();

            [DllImport(NativeLibrary, EntryPoint = "get_last_error", CallingConvention = CallingConvention.Cdecl)]
            public static extern void GetLastError(byte[] error, int len);

            [DllImport(NativeLibrary, EntryPoint = "key_length", CallingConvention = CallingConvention.Cdecl)]
            public static extern int KeyLength();

            [DllImport(NativeLibrary, EntryPoint = "get_max_encrypted_length", CallingConvention = CallingConvention.Cdecl)]
            public static extern int GetMaxEncryptedLength(int plaintextLen);

            [DllImport(NativeLibrary, EntryPoint = "get_max_decrypted_length", CallingConvention = CallingConvention.Cdecl)]
            public static extern int GetMaxDecryptedLength(int encryptedLen);

            /// <summary>
            /// U1 marshals the return as a single byte to match a one-byte native bool, where the
            /// default for a bool return is a four-byte Win32 BOOL.
            /// </summary>
            [DllImport(NativeLibrary, EntryPoint = "encrypt_string", CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            public static extern bool EncryptString(byte[] plaintext, int len, byte[] key, int keyLen, byte[] outEncrypted, int maxOutLen, ref int outActualLen);

            [DllImport(NativeLibrary, EntryPoint = "decrypt_string", CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            public static extern bool DecryptString(byte[] encrypted, int len, byte[] key, int keyLen, byte[] outPlaintext, int maxOutLen, ref int outActualLen);
        }
    }
}
