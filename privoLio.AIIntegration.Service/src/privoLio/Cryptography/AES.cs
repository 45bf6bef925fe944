using System.Security.Cryptography;
using System.Text;

namespace privoLio.Cryptography;

/// <summary>
/// AES encryption of result files. The key is the SHA-256 of the given key text; the output starts
/// with the random IV (for every mode but ECB), followed by the PKCS7-padded cipher text.
/// </summary>
public static class AES
{
    public static MemoryStream Encrypt(MemoryStream input, string key, CipherMode mode)
    {
        using var aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
        aes.Mode = mode;
        aes.Padding = PaddingMode.PKCS7;

        var output = new MemoryStream();
        if (mode != CipherMode.ECB)
        {
            output.Write(aes.IV);
        }
        using (var encryptor = aes.CreateEncryptor())
        using (var crypto = new CryptoStream(output, encryptor, CryptoStreamMode.Write, leaveOpen: true))
        {
            input.Position = 0;
            input.CopyTo(crypto);
        }
        output.Position = 0;
        return output;
    }
}
