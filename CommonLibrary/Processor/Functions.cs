using System.Linq.Expressions;
using System.Text;
using System.Text.Json;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommunityToolkit.Mvvm.Messaging;
using Radzen;

namespace CommonLibrary.Processor;

public static class Functions
{
    public static string DocumentRoot { get; set; } = string.Empty;
    public static string DatabaseDirectory { get; set; } = string.Empty;
    public static string PreviewDirectory { get; set; } = string.Empty;
    public static AppRunType RunType { get; set; }
    public static bool IsDevelopment { get; set; }
    public static string ServerPublicKey { get; set; } = string.Empty;
    public static IEnumerable<int> PageSizeOptions { get; } = [10, 20, 50, 100];

    public static void ShowLoader(bool showLoader = true)
        => WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = showLoader });

    public static void DisplayAlert(string message)
        => WeakReferenceMessenger.Default.Send(new AlertDisplayModel { Message = message, AlertStyle = AlertStyle.Warning, Variant = Variant.Flat, AllowClose = true });

    /// <summary>
    /// One web socket message: a 4-byte length, then the JSON. Bytes after it (the rest of a receive buffer) are ignored.
    /// </summary>
    public static byte[] SerializeTx<T>(T data)
    {
        var json = JsonSerializer.SerializeToUtf8Bytes(data);
        var result = new byte[json.Length + 4];
        BitConverter.TryWriteBytes(result.AsSpan(0, 4), json.Length);
        json.CopyTo(result, 4);
        return result;
    }

    public static T? DeserializeTx<T>(byte[] data)
    {
        if (data is null || data.Length < 4)
            return default;

        var length = BitConverter.ToInt32(data, 0);
        if (length <= 0 || length > data.Length - 4)
            return default;

        return JsonSerializer.Deserialize<T>(data.AsSpan(4, length));
    }

    public static List<Expression<Func<T, object>>> GetIncludes<T>(params Expression<Func<T, object>>[] includes)
        => [.. includes];

    public static TDest MapData<TSource, TDest>(TSource source)
        => JsonSerializer.Deserialize<TDest>(JsonSerializer.Serialize(source))!;

    /// <summary>The number after start, written with length digits (0001).</summary>
    public static string Incremental(int start, int length)
        => (start + 1).ToString().PadLeft(length, '0');

    /// <summary>length characters drawn at random from characters.</summary>
    public static string Randomise(string characters, int length)
        => string.IsNullOrEmpty(characters) || length <= 0 ? string.Empty : System.Security.Cryptography.RandomNumberGenerator.GetString(characters, length);

    public static async Task LogErrorToDbAsync(Exception ex, string source)
        => await LogError.ErrorLog(source, 0, string.Empty, ex.GetType().Name, ex.Message);

    /// <summary>The number in Roman numerals (4 -> IV), upper or lower case.</summary>
    public static string ToRomanNumeral(int number, bool upperCase = true)
    {
        var roman = string.Empty;
        foreach (var (value, numeral) in new[] { (1000, "M"), (900, "CM"), (500, "D"), (400, "CD"), (100, "C"), (90, "XC"),
                     (50, "L"), (40, "XL"), (10, "X"), (9, "IX"), (5, "V"), (4, "IV"), (1, "I") })
            for (; number >= value; number -= value)
                roman += numeral;
        return upperCase ? roman : roman.ToLowerInvariant();
    }
}
