/*
 * Stand-in for the product's native boringssl_wrapper.dll, which can't be had here.
 * It exports the entry points that BoringSslInterop calls and does the work with
 * OpenSSL's libcrypto: AES-256-GCM, output laid out as nonce || ciphertext || tag.
 */
#include <stdbool.h>
#include <string.h>
#include <openssl/evp.h>
#include <openssl/rand.h>

#define KEY_LEN 32
#define NONCE_LEN 12
#define TAG_LEN 16

static _Thread_local char last_error[128];

static bool fail(const char *message)
{
    strncpy(last_error, message, sizeof last_error - 1);
    return false;
}

int last_error_length(void)
{
    return (int)strlen(last_error);
}

void get_last_error(unsigned char *error, int len)
{
    int n = last_error_length();
    memcpy(error, last_error, len < n ? len : n);
}

int key_length(void)
{
    return KEY_LEN;
}

int get_max_encrypted_length(int plaintext_len)
{
    return plaintext_len + NONCE_LEN + TAG_LEN;
}

int get_max_decrypted_length(int encrypted_len)
{
    return encrypted_len > NONCE_LEN + TAG_LEN ? encrypted_len - NONCE_LEN - TAG_LEN : 0;
}

bool encrypt_string(const unsigned char *plaintext, int len, const unsigned char *key, int key_len,
                    unsigned char *out_encrypted, int max_out_len, int *out_actual_len)
{
    if (key_len != KEY_LEN)
        return fail("invalid key length");
    if (max_out_len < get_max_encrypted_length(len))
        return fail("output buffer too small");
    if (RAND_bytes(out_encrypted, NONCE_LEN) != 1)
        return fail("cannot draw a nonce");

    unsigned char *body = out_encrypted + NONCE_LEN;
    int n = 0, tail = 0;
    EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
    bool ok = ctx
        && EVP_EncryptInit_ex(ctx, EVP_aes_256_gcm(), NULL, key, out_encrypted) == 1
        && EVP_EncryptUpdate(ctx, body, &n, plaintext, len) == 1
        && EVP_EncryptFinal_ex(ctx, body + n, &tail) == 1
        && EVP_CIPHER_CTX_ctrl(ctx, EVP_CTRL_GCM_GET_TAG, TAG_LEN, body + n + tail) == 1;
    EVP_CIPHER_CTX_free(ctx);
    if (!ok)
        return fail("encryption failed");

    *out_actual_len = NONCE_LEN + n + tail + TAG_LEN;
    return true;
}

bool decrypt_string(const unsigned char *encrypted, int len, const unsigned char *key, int key_len,
                    unsigned char *out_plaintext, int max_out_len, int *out_actual_len)
{
    if (key_len != KEY_LEN)
        return fail("invalid key length");
    if (len < NONCE_LEN + TAG_LEN)
        return fail("encrypted input too short");
    if (max_out_len < get_max_decrypted_length(len))
        return fail("output buffer too small");

    int body_len = len - NONCE_LEN - TAG_LEN;
    const unsigned char *body = encrypted + NONCE_LEN;
    int n = 0, tail = 0;
    EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
    bool ok = ctx
        && EVP_DecryptInit_ex(ctx, EVP_aes_256_gcm(), NULL, key, encrypted) == 1
        && EVP_DecryptUpdate(ctx, out_plaintext, &n, body, body_len) == 1
        && EVP_CIPHER_CTX_ctrl(ctx, EVP_CTRL_GCM_SET_TAG, TAG_LEN, (void *)(body + body_len)) == 1
        && EVP_DecryptFinal_ex(ctx, out_plaintext + n, &tail) == 1;
    EVP_CIPHER_CTX_free(ctx);
    if (!ok)
        return fail("authentication failed: input tampered with or wrong key");

    *out_actual_len = n + tail;
    return true;
}
