using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galrotro.UILibrary.Components.MiniComponent;

/// <summary>
/// Shows a PDF in a dialog: a file downloaded into Functions.PreviewDirectory (served by the program at its root)
/// when IsLocal, else the server's file (an address, or a path under the server's URL).
/// </summary>
[Authorize]
public class PdfViewerComponent : ComponentBase
{
    [Inject] private UserLocalData SessionVariables { get; set; } = default!;

    [Parameter] public string Filename { get; set; } = string.Empty;
    [Parameter] public bool IsLocal { get; set; } = true;

    /// <summary>
    /// Locally only the escaped file name is kept, so "reports/My File.pdf" becomes
    /// "/My%20File.pdf". Relative remote names are joined to ServerUrl with exactly one slash
    /// between them.
    /// </summary>
    private string Source => IsLocal
        ? "/" + Uri.EscapeDataString(Path.GetFileName(Filename))
        : Uri.IsWellFormedUriString(Filename, UriKind.Absolute) ? Filename : $"{SessionVariables.ServerUrl?.TrimEnd('/')}/{Filename.TrimStart('/')}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "iframe");
        builder.AddAttribute(1, "src", Source);
        builder.AddAttribute(2, "title", "Pdf Preview");
        builder.AddAttribute(3, "style", "width: 100%; height: 100%; min-height: 60vh; border: none");
        builder.CloseElement();
    }
}
