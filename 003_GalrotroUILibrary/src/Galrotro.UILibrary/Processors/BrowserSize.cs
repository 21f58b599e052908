namespace Galrotro.UILibrary.Processors;

/// <summary>The width band of the browser window, from Bootstrap's breakpoints (GetRf.GetBrowserSize).</summary>
public enum BrowserSizeEnum
{
    ExtraSmall,
    Small,
    LessThanMedium,
    Medium,
    HighMedium,
    HighestMedium
}

/// <summary>What the page's getDimensions script returns.</summary>
public class BrowserDimension
{
    public int Width { get; set; }
    public int Height { get; set; }
}
