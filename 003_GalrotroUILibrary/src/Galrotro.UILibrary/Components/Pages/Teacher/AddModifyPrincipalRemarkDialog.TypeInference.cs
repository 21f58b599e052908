// The type-inference helpers that the Razor compiler emits beside AddModifyPrincipalRemarkDialog (its .razor source is not
// in the tree, only the C# it was compiled to): written from their callers; each opens its component with the parameters
// in the order the markup gave them.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen;
using Radzen.Blazor;

namespace __Blazor.Galrotro.UILibrary.Components.Pages.Teacher.AddModifyPrincipalRemarkDialog;

/// <summary>
/// Static helpers that add Radzen grid and column components to a render tree. The row type TItem
/// is inferred from the arguments, so callers never have to name it.
/// </summary>
internal static class TypeInference
{
    /// <summary>
    /// Assigns each input to its matching out variable in order (allowPaging to a0 through
    /// emptyText to a9). TItem is fixed by the types of data and rowRender.
    /// </summary>
    public static void CreateRadzenDataGrid_0_CaptureParameters<TItem>(bool allowPaging, out bool a0, int pageSize, out int a1, bool allowSorting, out bool a2, string columnWidth, out string a3,
        IEnumerable<TItem> data, out IEnumerable<TItem> a4, Action<RowRenderEventArgs<TItem>> rowRender, out Action<RowRenderEventArgs<TItem>> a5, EventCallback<PagerEventArgs> page, out EventCallback<PagerEventArgs> a6,
        bool showPagingSummary, out bool a7, bool allowAlternatingRows, out bool a8, string emptyText, out string a9)
        => (a0, a1, a2, a3, a4, a5, a6, a7, a8, a9) = (allowPaging, pageSize, allowSorting, columnWidth, data, rowRender, page, showPagingSummary, allowAlternatingRows, emptyText);

    /// <summary>
    /// Each value comes paired with its own sequence number (s0 to s13). Blazor uses sequence
    /// numbers to match frames between renders, so each call site must pass the same numbers every
    /// time.
    /// </summary>
    public static void CreateRadzenDataGrid_0<TItem>(RenderTreeBuilder builder, int seq, int s0, bool allowPaging, int s1, int pageSize, int s2, bool allowSorting, int s3, string columnWidth,
        int s4, IEnumerable<TItem> data, int s5, Action<RowRenderEventArgs<TItem>> rowRender, int s6, EventCallback<PagerEventArgs> page, int s7, bool showPagingSummary, int s8, bool allowAlternatingRows,
        int s9, string emptyText, int s10, RenderFragment emptyTemplate, int s11, RenderFragment<TItem> template, int s12, RenderFragment columns, int s13, Action<RadzenDataGrid<TItem>> capture)
    {
        // OpenComponent must be paired with the CloseComponent at the end. Every parameter and the
        // reference capture have to be added between the two calls.
        builder.OpenComponent<RadzenDataGrid<TItem>>(seq);
        builder.AddComponentParameter(s0, "AllowPaging", allowPaging);
        builder.AddComponentParameter(s1, "PageSize", pageSize);
        builder.AddComponentParameter(s2, "AllowSorting", allowSorting);
        builder.AddComponentParameter(s3, "ColumnWidth", columnWidth);
        // Data is the row source. It also ties this grid's TItem to the TItem of the columns built
        // by Column.
        builder.AddComponentParameter(s4, "Data", data);
        builder.AddComponentParameter(s5, "RowRender", rowRender);
        builder.AddComponentParameter(s6, "Page", page);
        builder.AddComponentParameter(s7, "ShowPagingSummary", showPagingSummary);
        builder.AddComponentParameter(s8, "AllowAlternatingRows", allowAlternatingRows);
        builder.AddComponentParameter(s9, "EmptyText", emptyText);
        // EmptyTemplate, Template and Columns are passed through unchanged. Columns is the
        // fragment that calls the CreateRadzenDataGridColumn helpers below.
        builder.AddComponentParameter(s10, "EmptyTemplate", emptyTemplate);
        builder.AddComponentParameter(s11, "Template", template);
        builder.AddComponentParameter(s12, "Columns", columns);
        // Blazor requires parameter frames to follow the component frame directly, so the capture
        // comes after the last parameter. The callback receives the instance cast to
        // RadzenDataGrid<TItem>.
        builder.AddComponentReferenceCapture(s13, grid => capture((RadzenDataGrid<TItem>)grid));
        builder.CloseComponent();
    }

    /// <summary>
    /// The same copy-to-out pattern as the first grid, but with six values (allowFiltering to a0
    /// through style to a5).
    /// </summary>
    public static void CreateRadzenDataGrid_1_CaptureParameters<TItem>(bool allowFiltering, out bool a0, int pageSize, out int a1, string columnWidth, out string a2, IEnumerable<TItem> data, out IEnumerable<TItem> a3,
        bool allowAlternatingRows, out bool a4, string style, out string a5)
        => (a0, a1, a2, a3, a4, a5) = (allowFiltering, pageSize, columnWidth, data, allowAlternatingRows, style);

    /// <summary>
    /// The second grid sets no AllowPaging, AllowSorting or Page parameters, so Radzen's defaults
    /// apply to those.
    /// </summary>
    public static void CreateRadzenDataGrid_1<TItem>(RenderTreeBuilder builder, int seq, int s0, bool allowFiltering, int s1, int pageSize, int s2, string columnWidth, int s3, IEnumerable<TItem> data,
        int s4, bool allowAlternatingRows, int s5, string style, int s6, RenderFragment columns, int s7, Action<RadzenDataGrid<TItem>> capture)
    {
        // Same open, parameters, capture, close order as the first grid.
        builder.OpenComponent<RadzenDataGrid<TItem>>(seq);
        builder.AddComponentParameter(s0, "AllowFiltering", allowFiltering);
        builder.AddComponentParameter(s1, "PageSize", pageSize);
        builder.AddComponentParameter(s2, "ColumnWidth", columnWidth);
        builder.AddComponentParameter(s3, "Data", data);
        builder.AddComponentParameter(s4, "AllowAlternatingRows", allowAlternatingRows);
        builder.AddComponentParameter(s5, "Style", style);
        builder.AddComponentParameter(s6, "Columns", columns);
        // The capture again follows the last parameter, for the same ordering rule as in the first
        // grid.
        builder.AddComponentReferenceCapture(s7, grid => capture((RadzenDataGrid<TItem>)grid));
        builder.CloseComponent();
    }

    /// <summary>
    /// Columns 2 to 7 and 9 to 12 are identical forwards to Column. The inferred argument is never
    /// read; it exists only so TItem can be inferred from it.
    /// </summary>
    public static void CreateRadzenDataGridColumn_2<TItem>(RenderTreeBuilder builder, int seq, IEnumerable<TItem> inferred, int titleSeq, string title, int templateSeq, RenderFragment<TItem> template) => Column(builder, seq, titleSeq, title, templateSeq, template);
    public static void CreateRadzenDataGridColumn_3<TItem>(RenderTreeBuilder builder, int seq, IEnumerable<TItem> inferred, int titleSeq, string title, int templateSeq, RenderFragment<TItem> template) => Column(builder, seq, titleSeq, title, templateSeq, template);
    public static void CreateRadzenDataGridColumn_4<TItem>(RenderTreeBuilder builder, int seq, IEnumerable<TItem> inferred, int titleSeq, string title, int templateSeq, RenderFragment<TItem> template) => Column(builder, seq, titleSeq, title, templateSeq, template);
    public static void CreateRadzenDataGridColumn_5<TItem>(RenderTreeBuilder builder, int seq, IEnumerable<TItem> inferred, int titleSeq, string title, int templateSeq, RenderFragment<TItem> template) => Column(builder, seq, titleSeq, title, templateSeq, template);
    public static void CreateRadzenDataGridColumn_6<TItem>(RenderTreeBuilder builder, int seq, IEnumerable<TItem> inferred, int titleSeq, string title, int templateSeq, RenderFragment<TItem> template) => Column(builder, seq, titleSeq, title, templateSeq, template);
    public static void CreateRadzenDataGridColumn_7<TItem>(RenderTreeBuilder builder, int seq, IEnumerable<TItem> inferred, int titleSeq, string title, int templateSeq, RenderFragment<TItem> template) => Column(builder, seq, titleSeq, title, templateSeq, template);
    public static void CreateRadzenDataGridColumn_9<TItem>(RenderTreeBuilder builder, int seq, IEnumerable<TItem> inferred, int titleSeq, string title, int templateSeq, RenderFragment<TItem> template) => Column(builder, seq, titleSeq, title, templateSeq, template);
    public static void CreateRadzenDataGridColumn_10<TItem>(RenderTreeBuilder builder, int seq, IEnumerable<TItem> inferred, int titleSeq, string title, int templateSeq, RenderFragment<TItem> template) => Column(builder, seq, titleSeq, title, templateSeq, template);
    public static void CreateRadzenDataGridColumn_11<TItem>(RenderTreeBuilder builder, int seq, IEnumerable<TItem> inferred, int titleSeq, string title, int templateSeq, RenderFragment<TItem> template) => Column(builder, seq, titleSeq, title, templateSeq, template);
    public static void CreateRadzenDataGridColumn_12<TItem>(RenderTreeBuilder builder, int seq, IEnumerable<TItem> inferred, int titleSeq, string title, int templateSeq, RenderFragment<TItem> template) => Column(builder, seq, titleSeq, title, templateSeq, template);

    /// <summary>A column whose content does not depend on its row: the same on each.</summary>
    public static void CreateRadzenDataGridColumn_8<TItem>(RenderTreeBuilder builder, int seq, IEnumerable<TItem> inferred, int titleSeq, string title, int templateSeq, RenderFragment template)
        => Column<TItem>(builder, seq, titleSeq, title, templateSeq, _ => template);

    /// <summary>
    /// Opens one RadzenDataGridColumn&lt;TItem&gt; with just Title and Template. TItem must be the
    /// grid's item type, or Radzen will not treat it as a column of that grid.
    /// </summary>
    private static void Column<TItem>(RenderTreeBuilder builder, int seq, int titleSeq, string title, int templateSeq, RenderFragment<TItem> template)
    {
        builder.OpenComponent<RadzenDataGridColumn<TItem>>(seq);
        builder.AddComponentParameter(titleSeq, "Title", title);
        // Template is a RenderFragment<TItem>, so each row renders it with that row's item.
        // CreateRadzenDataGridColumn_8 passes a lambda that ignores the item.
        builder.AddComponentParameter(templateSeq, "Template", template);
        builder.CloseComponent();
    }
}
