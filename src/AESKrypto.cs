using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Encryption of the saved keys and values: AES-256-CBC with a fixed key and IV, Base64 text.
/// Deterministic, because a key is found by encrypting its plain name again.
/// </summary>
public class AESKrypto {

    private static readonly byte[] key = Encoding.UTF8.GetBytes("k7Q2xR9mV4tB8nW1cZ6yH3jL5pF0sD2a");
    private static readonly byte[] iv = Encoding.UTF8.GetBytes("u3N8eK1qT6wY9rG4");

    public string Encrypt(string text) {
        using(Aes aes = Create()) {
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), iv));
        }
    }

    /// <summary>
    /// An empty string (a missing PlayerPrefs key) decrypts to an empty string.
    /// </summary>
    public string Decrypt(string cipherText) {
        if(cipherText.Length == 0) {
            return "";
        }
        using(Aes aes = Create()) {
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(cipherText), iv));
        }
    }

    private static Aes Create() {
        Aes aes = Aes.Create();
        aes.Key = key;
        return aes;
    }
}
