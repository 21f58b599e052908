namespace CommonLibrary.Processor;

/// <summary>
/// One part of a registration-number format: what kind of part, its text and, for numbers and characters, its length.
/// </summary>
public class RegNumberFormatter
{
    public Guid Id { get; set; }
    public RegFormatterEnum Format { get; set; }
    public string Value { get; set; } = string.Empty;
    public int AdditionalValue { get; set; }

    public enum RegFormatterEnum
    {
        TextFormatter,
        DateFormatter,
        IncrementalNumberFormatter,
        RandomNumberFormatter,
        RandomCharacterFormatter,
        Separator
    }
}
