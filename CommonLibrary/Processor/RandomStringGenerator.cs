using System.Security.Cryptography;

namespace CommonLibrary.Processor;

public static class RandomStringGenerator
{
    private const string Characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    public static string RandomString(int length)
        => RandomNumberGenerator.GetString(Characters, length);
}
