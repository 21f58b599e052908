/*
 * Builds random strings through Functions.Randomise, either from the 62 ASCII letters and digits
 * or, through the extension, from any character set given.
 */
namespace CommonLibrary.Processor;

public static class RandomStringGenerator
{
    private const string Characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    public static string RandomString(int length)
        => Functions.Randomise(Characters, length);
}

public static class StringExtensions
{
    public static string Randomise(this string characters, int length)
        => Functions.Randomise(characters, length);
}
