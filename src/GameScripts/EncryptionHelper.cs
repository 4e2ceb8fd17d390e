using System;
using System.Security.Cryptography;
using System.Text;

// Reads what the game keeps encrypted in PlayerPrefs (the saved receipts): Base64 of a 16-byte IV and the AES-CBC cipher text, under the app's fixed key.
public static class EncryptionHelper
{
    private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("Kammelna.Baloot.PlayerPrefs"));

    public static string Decrypt(string cipherText)
    {
        if (string.IsNullOrEmpty(cipherText))
        {
            return string.Empty;
        }
        byte[] data = Convert.FromBase64String(cipherText);
        using (Aes aes = Aes.Create())
        {
            aes.Key = Key;
            byte[] iv = new byte[16];
            Array.Copy(data, iv, iv.Length);
            aes.IV = iv;
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
            }
        }
    }
}
