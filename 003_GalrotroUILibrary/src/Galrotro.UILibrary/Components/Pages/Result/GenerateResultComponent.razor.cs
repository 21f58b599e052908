/*
 * A Blazor page for authorized users that lists the per-class result summaries for the current
 * session and term, and lets the user generate results for a class that has none, preview a
 * class's result as a PDF, or delete it. The render tree is built by hand: a fieldset wraps a data
 * grid whose header holds a class dropdown and a Generate button, and whose columns turn ids into
 * names using lookup lists. Initialization loads those lists from local storage and then fetches
 * the summary from the server. Generating and deleting both refetch the summary and recompute
 * which classes still lack a result.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using AsyncAwaitBestPractices;
using Galrotro.UILibrary.Components.MiniComponent;
using Galrotro.UILibrary.Processors;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;

namespace Galrotro.UILibrary.Components.Pages.Result;

[Authorize]
[Microsoft.AspNetCore.Components.Route("/Result/GenerateResult")]
public class GenerateResultComponent : ComponentBase
{
    /// <summary>
    /// Server calls go through Client. The four local stores supply lookup lists filtered by the
    /// license in SessionVariables, which also holds the current session, term and roles.
    /// </summary>
    [Inject] IHttpClientService Client { get; set; } = null!;
    [Inject] ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; } = null!;
    [Inject] ILocalDataAccess<StaffModel> StaffDb { get; set; } = null!;
    [Inject] ILocalDataAccess<SchoolSessionModel> SessionDb { get; set; } = null!;
    [Inject] ILocalDataAccess<TermModel> TermDb { get; set; } = null!;
    [Inject] private UserLocalData SessionVariables { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private ContextMenuService ContextMenuService { get; set; } = null!;

    /// <summary>
    /// Assigned by the reference capture in BuildResultGrid.
    /// </summary>
    private RadzenDataGrid<ResultSummaryDto> _resultGrid = null!;
    /// <summary>
    /// The lookup lists stay null until OnInitializedAsync fills them. Column templates only run
    /// for grid rows, and rows exist only after the summary is assigned, which happens after these
    /// lists load.
    /// </summary>
    List<SchoolClassesModel> _allClasses = null!;
    List<TermModel> _allTerms = null!;
    private List<StaffModel> _staffList = null!;
    /// <summary>
    /// Starts empty so the grid shows its empty template before loading, or when the server returns
    /// null.
    /// </summary>
    private List<ResultSummaryDto> _allSessionTermResults = [];
    private List<SchoolSessionModel> _allSessions = null!;
    /// <summary>
    /// Classes with no entry in the summary, ordered by name, and the dropdown's data source. If
    /// the summary fetch returns null it stays empty, so no class can be chosen.
    /// </summary>
    private List<SchoolClassesModel> _remainingClass = [];
    /// <summary>
    /// ClassId.Empty, the unselected state, keeps the Generate button disabled.
    /// </summary>
    public ClassId SelectedClass { get; set; }

    /// <summary>
    /// Sequence numbers are fixed constants so Blazor's diff can match frames between renders. Each
    /// RenderFragment has its own sequence space.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenFieldset>(0);
        builder.AddComponentParameter(1, "Text", "Generate Result");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildResultGrid);
        builder.CloseComponent();
    }

    private void BuildResultGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenDataGrid<ResultSummaryDto>>(0);
        builder.AddComponentParameter(1, "PagerAlwaysVisible", false);
        builder.AddComponentParameter(2, "ColumnWidth", "200px");
        builder.AddComponentParameter(3, "AllowSorting", true);
        builder.AddComponentParameter(4, "AllowPaging", true);
        builder.AddComponentParameter(5, "PageSizeOptions", Functions.PageSizeOptions);
        // Passes the current list instance. The handlers replace the field rather than mutating
        // it, so the grid sees new rows only when this fragment runs again on a re-render.
        builder.AddComponentParameter(6, "Data", _allSessionTermResults);
        builder.AddComponentParameter(7, "AllowAlternatingRows", true);
        // A right-click on any cell opens the row's context menu through RowRightClick.
        builder.AddComponentParameter(8, "CellContextMenu",
            EventCallback.Factory.Create<DataGridCellMouseEventArgs<ResultSummaryDto>>(this, RowRightClick));
        builder.AddComponentParameter(9, "ShowEmptyMessage", true);
        builder.AddComponentParameter(10, "EmptyText", "No records to display.");
        builder.AddAttribute(11, "EmptyTemplate", (RenderFragment)(empty => empty.AddMarkupContent(0,
            "<p style=\"color: lightgrey; font-size: 24px; text-align: center; margin: 2rem;\">No records to display.</p>")));
        builder.AddAttribute(12, "HeaderTemplate", (RenderFragment)BuildHeader);
        builder.AddAttribute(13, "Columns", (RenderFragment)BuildColumns);
        builder.AddComponentReferenceCapture(14, grid => _resultGrid = (RadzenDataGrid<ResultSummaryDto>)grid);
        builder.CloseComponent();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        // On mobile the selector stacks vertically with a full-width dropdown. The two branches
        // use different sequence numbers, so a change of run type is diffed as a different
        // component.
        if (Functions.RunType == AppRunType.Mobile)
        {
            builder.OpenComponent<RadzenStack>(0);
            builder.AddComponentParameter(1, "Orientation", Orientation.Vertical);
            builder.AddComponentParameter(2, "AlignItems", AlignItems.Stretch);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(stack => BuildClassSelector(stack, true)));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<RadzenStack>(4);
        builder.AddComponentParameter(5, "Orientation", Orientation.Horizontal);
        builder.AddComponentParameter(6, "AlignItems", AlignItems.Stretch);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(stack => BuildClassSelector(stack, false)));
        builder.CloseComponent();
    }

    private void BuildClassSelector(RenderTreeBuilder builder, bool fullWidth)
    {
        builder.OpenComponent<RadzenDropDown<ClassId>>(0);
        // With ValueProperty set to Id, selecting an item yields that class's ClassId.
        builder.AddComponentParameter(1, "Data", _remainingClass);
        builder.AddComponentParameter(2, "Name", "ClassSelector");
        builder.AddComponentParameter(3, "TextProperty", "ClassName");
        builder.AddComponentParameter(4, "ValueProperty", "Id");
        builder.AddComponentParameter(5, "Placeholder", "Select Class");
        builder.AddComponentParameter(6, "class", "me-1");
        // When fullWidth is false, sequence 7 is simply skipped. The remaining numbers stay the
        // same, so diffing is unaffected.
        if (fullWidth)
            builder.AddComponentParameter(7, "Style", "width: 100%");
        builder.AddComponentParameter(8, "Value", SelectedClass);
        // The callback is created with this as receiver, so each change re-renders the component
        // and re-evaluates the button's Disabled flag below.
        builder.AddComponentParameter(9, "ValueChanged",
            EventCallback.Factory.Create<ClassId>(this, value => SelectedClass = value));
        builder.AddComponentParameter(10, "ValueExpression", (Expression<Func<ClassId>>)(() => SelectedClass));
        builder.CloseComponent();

        builder.OpenComponent<RadzenButton>(11);
        builder.AddComponentParameter(12, "Text", "Generate");
        builder.AddComponentParameter(13, "Disabled", SelectedClass == ClassId.Empty);
        builder.AddComponentParameter(14, "Icon", "task");
        builder.AddComponentParameter(15, "ButtonStyle", ButtonStyle.Info);
        builder.AddComponentParameter(16, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateResult));
        builder.CloseComponent();
    }

    private void BuildColumns(RenderTreeBuilder builder)
    {
        // The row number is the list index of the first summary with the same ClassId, plus one.
        // It follows list order rather than the sorted or paged view. For example, the third item
        // still shows 3 after sorting, and two entries with the same class would show the same
        // number.
        AddColumn(builder, 0, "#", "50px", data => cell =>
            cell.AddContent(0, _allSessionTermResults.FindIndex(p => p.ClassId == data.ClassId) + 1));
        // An id with no match in the lookup yields null, which renders an empty cell. The same
        // applies to the term, class and staff columns.
        AddColumn(builder, 1, "Session", null, session => cell =>
            cell.AddContent(0, _allSessions.FirstOrDefault(p => p.Id == session.SessionId)?.SessionName));
        AddColumn(builder, 2, "Term", null, term => cell =>
            cell.AddContent(0, _allTerms.FirstOrDefault(p => p.Id == term.TermId)?.TermName));
        AddColumn(builder, 3, "Class", null, cls => cell =>
            cell.AddContent(0, _allClasses.FirstOrDefault(p => p.Id == cls.ClassId)?.ClassName));
        // The "f" format gives the full date pattern with a short time.
        AddColumn(builder, 4, "Generated", null, gen => cell =>
            cell.AddContent(0, gen.Generated.ToString("f")));
        AddColumn(builder, 5, "Generated By", null, staff => cell =>
            cell.AddContent(0, _staffList.FirstOrDefault(p => p.Id == staff.GeneratedBy)?.Fullname()));
    }

    /// <summary>
    /// OpenRegion gives each column its own sequence space, so the inner numbers 0 to 3 can repeat
    /// for every column. Width is only set when one is given.
    /// </summary>
    private static void AddColumn(RenderTreeBuilder builder, int sequence, string title, string? width,
        RenderFragment<ResultSummaryDto> template)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenDataGridColumn<ResultSummaryDto>>(0);
        builder.AddComponentParameter(1, "Title", title);
        if (width is not null)
            builder.AddComponentParameter(2, "Width", width);
        builder.AddAttribute(3, "Template", template);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    protected override async Task OnInitializedAsync()
    {
        // The loader is hidden again at the end of the method. The four lookups each pass the
        // license filter and the arguments 0 and 5000.
        Functions.ShowLoader(true);
        _allClasses = (await ClassDb.Select(q => q.LicenseId == SessionVariables.LicenseId, 0, 5000)).ToList();
        _allSessions = (await SessionDb.Select(q => q.LicenseId == SessionVariables.LicenseId, 0, 5000)).ToList();
        _allTerms = (await TermDb.Select(q => q.LicenseId == SessionVariables.LicenseId, 0, 5000)).ToList();
        _staffList = (await StaffDb.Select(q => q.LicenseId == SessionVariables.LicenseId, 0, 5000)).ToList();

        // The current session and term form the route segment of the GetResultSummary request on
        // Result, with no timeout.
        var allSessionTermResults =
            await Client.HttpClientQueryGet<List<ResultSummaryDto>>(
                $"{SessionVariables.SessionId}/{SessionVariables.TermId}", "Result", "GetResultSummary",
                CancellationToken.None);
        // On null, the grid keeps its empty list and the dropdown stays empty.
        if (allSessionTermResults is not null)
        {
            _allSessionTermResults = allSessionTermResults;
            // If the classes are A, B and C and the summary holds B, the dropdown offers A and C,
            // sorted by name.
            _remainingClass = _allClasses.Where(p => !allSessionTermResults.Exists(q => q.ClassId == p.Id))
                .OrderBy(p => p.ClassName).ToList();
        }

        Functions.ShowLoader(false);
    }

    private void RowRightClick(DataGridCellMouseEventArgs<ResultSummaryDto> obj)
    {

        // Items without a case in the switch below, View Summary among them, fall to default and
        // return without action.
        List<ContextMenuItem> menu = new(2)
        {
            new() { Text = "View Summary", Value = (int)LoginMenuEnums.ViewSummary, Icon = "visibility" },
            new() { Text = "Preview & Download", Value = (int)LoginMenuEnums.PreviewAndDownload, Icon = "download" }
        };
        // Delete is offered only when the user's roles include DeleteServer.
        if (SessionVariables.Roles().Contains(ApplicationRoles.Roles.DeleteServer))
            menu.Add(new ContextMenuItem
            {
                Text = "Delete",
                Value = (int)LoginMenuEnums.Delete,
                Icon = "delete"
            });

        // The menu callback is synchronous, so the async handler is started with SafeFireAndForget
        // rather than awaited. The local function captures obj, so it always acts on the row that
        // was clicked.
        ContextMenuService.Open(obj, menu, e => OnMenuItemClick(e).SafeFireAndForget());

        async Task OnMenuItemClick(MenuItemEventArgs e)
        {
            switch ((int)e.Value)
            {
                // Closes the menu before the export runs under a 20-minute timeout. The path is
                // the row's session, term and class, followed by StudentId.Empty.
                case (int)LoginMenuEnums.PreviewAndDownload:
                {
                    Functions.ShowLoader(true);
                    ContextMenuService.Close();
                    var ctl = new CancellationTokenSource(TimeSpan.FromMinutes(20)).Token;
                    var file = await Client.ExporterGetToFile(
                        $"{obj.Data.SessionId}/{obj.Data.TermId}/{obj.Data.ClassId}/{StudentId.Empty}",
                        "ExportReport", "DownloadResult", ctl);
                    // A blank file name is treated as a failed download.
                    if (string.IsNullOrWhiteSpace(file))
                    {
                        // The alert goes through the default WeakReferenceMessenger to whichever
                        // recipient handles AlertDisplayModel.
                        WeakReferenceMessenger.Default.Send(new AlertDisplayModel
                        {
                            Message = "Error Downloading Result"
                        });
                        Functions.ShowLoader(false);
                        break;
                    }

                    // OpenAsync completes only when the dialog closes, so the loader stays visible
                    // until the preview is dismissed.
                    await DialogService.OpenAsync<PdfViewerComponent>("Preview Pdf",
                        new Dictionary<string, object>
                            { { "Filename", file } },
                        new DialogOptions
                        {
                            Resizable = false,
                            Draggable = true,
                            CloseDialogOnEsc = false,
                            CloseDialogOnOverlayClick = false,
                            ShowClose = true,
                            ShowTitle = true,
                            Style = "width: 80%; height: 90%"
                        });

                    Functions.ShowLoader(false);
                    break;
                }
                case (int)LoginMenuEnums.Delete:
                {
                    // Confirm returns null when the dialog is dismissed without a choice. The
                    // check below treats that as No.
                    var del = await DialogService.Confirm(
                        Processors.GetRf.Rf(
                            $"Do you wish to delete <b>{_allClasses.FirstOrDefault(p => p.Id == obj.Data.ClassId)?.ClassName}</b> Result?"),
                        "Delete Result", new ConfirmOptions
                        {
                            Resizable = false, Draggable = false, CloseDialogOnEsc = true,
                            CloseDialogOnOverlayClick = true, ShowClose = true, ShowTitle = true,
                            CancelButtonText = "No", OkButtonText = "Delete"
                        });

                    if (del ?? false)
                    {
                        // This 2-minute token also bounds the summary refetch that follows the
                        // delete.
                        var ctl = new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;
                        Functions.ShowLoader(true);
                        var res =
                            await Client.HttpClientDelete<QueryMessage, ClassId>(obj.Data.ClassId, "Result",
                                $"Delete/{SessionVariables.SessionId}/{SessionVariables.TermId}", ctl);
                        // A null reply is reported as a connection error. Otherwise the alert
                        // shows the server's message, styled Success or Warning according to its
                        // status.
                        if (res is null)
                        {
                            WeakReferenceMessenger.Default.Send(new AlertDisplayModel
                            {
                                AllowClose = false, AlertStyle = Radzen.AlertStyle.Info,
                                Variant = Radzen.Variant.Filled,
                                Message = "Error connecting to server"
                            });
                        }
                        else
                            WeakReferenceMessenger.Default.Send(new AlertDisplayModel
                            {
                                AllowClose = false,
                                AlertStyle = res.StatusCode == QueryMessage.Status.Success
                                    ? Radzen.AlertStyle.Success
                                    : Radzen.AlertStyle.Warning,
                                Variant = Radzen.Variant.Filled,
                                Message = res.Message
                            });

                        // The summary is refetched whatever the delete outcome, so the grid and
                        // dropdown match the server. A deleted class reappears in the dropdown.
                        var allSessionTermResults =
                            await Client.HttpClientQueryGet<List<ResultSummaryDto>>(
                                $"{SessionVariables.SessionId}/{SessionVariables.TermId}", "Result",
                                "GetResultSummary", ctl);
                        if (allSessionTermResults is not null)
                        {
                            _allSessionTermResults = allSessionTermResults;
                            _remainingClass = _allClasses
                                .Where(p => !allSessionTermResults.Exists(q => q.ClassId == p.Id))
                                .OrderBy(p => p.ClassName).ToList();
                        }

                        Functions.ShowLoader(false);
                        // This code runs from a fire-and-forget callback rather than an
                        // EventCallback, so Blazor does not re-render on its own. StateHasChanged
                        // is marshalled through InvokeAsync.
                        await InvokeAsync(StateHasChanged);
                    }

                    break;
                }
                default:
                    return;
            }
        }
    }

    /// <summary>
    /// Invoked through an EventCallback, so the component re-renders after this task completes.
    /// SelectedClass is sent as the route value under a 20-minute timeout.
    /// </summary>
    private async Task GenerateResult()
    {
        Functions.ShowLoader(true);
        var ctl = new CancellationTokenSource(TimeSpan.FromMinutes(20)).Token;
        var res = await Client.HttpClientQueryGet<QueryMessage>($"{SelectedClass}", "Result", "GenerateResult", ctl);
        // On null, the loader is hidden before the alert and the method returns without
        // refreshing.
        if (res is null)
        {
            Functions.ShowLoader(false);
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel
            {
                AllowClose = true, AlertStyle = Radzen.AlertStyle.Info, Variant = Radzen.Variant.Filled,
                Message = "Error connecting to server"
            });
            return;
        }

        // The server's message is shown for both outcomes, styled by status.
        WeakReferenceMessenger.Default.Send(new AlertDisplayModel
        {
            AllowClose = true,
            AlertStyle = res.StatusCode == QueryMessage.Status.Success ? Radzen.AlertStyle.Success : Radzen.AlertStyle.Warning,
            Variant = Radzen.Variant.Filled,
            Message = res.Message
        });

        // Only a successful generation refetches the summary, which moves the generated class out
        // of the dropdown's list.
        if (res.StatusCode == QueryMessage.Status.Success)
        {
            var allSessionTermResults =
                await Client.HttpClientQueryGet<List<ResultSummaryDto>>(
                    $"{SessionVariables.SessionId}/{SessionVariables.TermId}", "Result", "GetResultSummary", ctl);
            if (allSessionTermResults is not null)
            {
                _allSessionTermResults = allSessionTermResults;
                _remainingClass = _allClasses.Where(p => !allSessionTermResults.Exists(q => q.ClassId == p.Id))
                    .OrderBy(p => p.ClassName).ToList();
            }
        }

        Functions.ShowLoader(false);
    }

}
