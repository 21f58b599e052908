/*
 * Saves a SecureStorageModel to a hidden file under the document root as JSON encrypted with
 * EasyEncrypt, and reads it back. On Windows the file also gets file-system encryption, which
 * GetData lifts only long enough to read the bytes and then restores. Both methods swallow
 * exceptions, and GetData reports any failure, including a missing file, as null.
 */
using System.Runtime.InteropServices;
using EasyEncrypt2;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using System.Text.Json;

namespace Galrotro.Desktop.Processors;

public class SecureCredentials
{
    private static readonly string LoginInfoFile = Path.Combine(Functions.DocumentRoot, "u_lg.mds");
    private const string HarshKey = "<ENCRYPTION_KEY_PLACEHOLDER>";
    private const string Salt = "<ENCRYPTION_SALT_PLACEHOLDER>";

    private static readonly EasyEncrypt Encrypt = new(HarshKey, Salt);


    public static void DeleteData()
    {
        // File.Delete does not throw when the file is absent, but other I/O errors propagate
        // because there is no try here.
        File.Delete(LoginInfoFile);
    }

    /// <summary>
    /// Encrypts the data and writes it to the hidden login info file
    /// </summary>
    public static void EncryptData(SecureStorageModel data)
    {
        // Any failure is swallowed, so callers get no signal that nothing was saved.
        try
        {

            var json = JsonSerializer.Serialize(data);
            byte[] msg = System.Text.Encoding.UTF8.GetBytes(json);
            byte[] encrypted = Encrypt.Encrypt(msg);
            if (File.Exists(LoginInfoFile))
            {
                // Hidden is cleared first because Windows can refuse to overwrite a hidden file
                // with an access error.
                File.SetAttributes(LoginInfoFile, File.GetAttributes(LoginInfoFile) & ~FileAttributes.Hidden);
            }
            File.WriteAllBytes(LoginInfoFile, encrypted);

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // File.Encrypt is Windows-only, hence the platform check.
                File.Encrypt(LoginInfoFile);
            }

            // The Hidden attribute is set again after each write.
            File.SetAttributes(LoginInfoFile, File.GetAttributes(LoginInfoFile) | FileAttributes.Hidden);

        }
        catch (Exception)
        {
        }


    }

    public static SecureStorageModel? GetData()
    {
        try
        {
            if (!File.Exists(LoginInfoFile))
            {
                return null;
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // The file-system encryption is removed for the read and reapplied right after, so
                // the file stays encrypted at rest.
                File.Decrypt(LoginInfoFile);
            }

            var fileBytes = File.ReadAllBytes(LoginInfoFile);

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                File.Encrypt(LoginInfoFile);
            }

            // A wrong key or corrupted content throws here and ends up as a null return.
            var newData = Encrypt.Decrypt(fileBytes);
            var jsonString = System.Text.Encoding.UTF8.GetString(newData);

            return JsonSerializer.Deserialize<SecureStorageModel>(jsonString);

        }
        catch (Exception)
        {
            return null;
        }
    }
}
