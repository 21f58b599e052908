// Replacement of the EasyEncrypt2 package (not served here): AES with a key derived from a password and a salt.
using System.Security.Cryptography;
using System.Text;

namespace EasyEncrypt2;

public class EasyEncrypt
{
    private readonly byte[] _key;

    public EasyEncrypt(string password, string salt)
        => _key = Rfc2898DeriveBytes.Pbkdf2(password, Encoding.UTF8.GetBytes(salt), 10000, HashAlgorithmName.SHA256, 32);

    /// <summary>The random IV, then the AES-CBC cipher text.</summary>
    public byte[] Encrypt(byte[] data)
    {
        using var aes = Aes.Create();
        aes.Key = _key;
        aes.GenerateIV();
        return [.. aes.IV, .. aes.EncryptCbc(data, aes.IV)];
    }

    public byte[] Decrypt(byte[] data)
    {
        using var aes = Aes.Create();
        aes.Key = _key;
        return aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16));
    }
}
