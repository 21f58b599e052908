// Stand-in for the PSC.Blazor.Components.BrowserDetect package (not served here): the files import its namespace and use
// nothing of it, so it holds only the type that names the namespace.
namespace PSC.Blazor.Components.BrowserDetect;

/// <summary>What the package reports of the browser; nothing of it is read here.</summary>
public class BrowserInfo
{
}
