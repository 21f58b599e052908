namespace CommonLibrary.Models;

/// <summary>The items of a context menu, by what they do.</summary>
public enum LoginMenuEnums
{
    ViewSummary,
    PreviewAndDownload,
    Delete,
}
