/*
 * Two static helpers: one wraps a string as raw markup in a RenderFragment, and the other calls
 * the browser's getDimensions JavaScript function and maps the reported width to a BrowserSizeEnum
 * bucket.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using UIApplicationLayer.Models;

namespace Galrotro.UILibrary.Processors;

public class GetRf
{
    public static RenderFragment Rf(string message)
       => builder => builder.AddMarkupContent(0, message);

    public static async Task<BrowserSizeEnum> GetBrowserSize(IJSRuntime jsRuntime)
    {
        BrowserDimension dimension;
        try
        {
            dimension = await jsRuntime.InvokeAsync<BrowserDimension>("getDimensions");
        }
        catch (InvalidOperationException)
        {
            // Prerendering: the page has no window to measure yet.
            dimension = null;
        }

        // Falls back to Medium when the call failed during prerendering or returned null.
        if (dimension is null)
            return BrowserSizeEnum.Medium;

        // Arms are tested top to bottom, so the descending order matters: 1000 fails the first
        // three tests and matches >=992 as Medium, while 600 falls through to Small.
        return dimension.Width switch
        {
            < 576 => BrowserSizeEnum.ExtraSmall,        // extra-small screen
            >= 1400 => BrowserSizeEnum.HighestMedium,   // extra-large screen
            >= 1200 => BrowserSizeEnum.HighMedium,      // large screen
            >= 992 => BrowserSizeEnum.Medium,           // medium screen
            >= 768 => BrowserSizeEnum.LessThanMedium,   // small-medium screen
            _ => BrowserSizeEnum.Small
        };
    }
}
