/*
 * Pairs a sheet name with its maximum score, kept as text.
 */
namespace CommonLibrary.Models;

public class ScoreModel
{
    public string OutOf { get; set; } = string.Empty;
    public string SheetName { get; set; } = string.Empty;
}
