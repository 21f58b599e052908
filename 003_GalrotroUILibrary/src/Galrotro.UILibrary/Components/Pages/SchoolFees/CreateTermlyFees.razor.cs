/*
 * Shows the school fees of the current licence in a paged Radzen grid and lets users add, modify
 * or delete them, as far as their roles allow. OnInitializedAsync loads the class, arm, session
 * and term lookups from local storage, reads the roles, then loads the fees and the staff who
 * posted them. The grid cells resolve ids against those lists each time they render. Adding and
 * modifying open AddModifySchoolFeesDialog, and the page hears of a save through a
 * SuccessfulActionModel message, which reloads the list and closes the dialog. Deleting asks for
 * confirmation, calls the server, then removes the local copy and starts a background
 * synchronisation.
 */
using AsyncAwaitBestPractices;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System.Net;
using System.Threading;
using Galrotro.UILibrary.Components.AAAComponent;

namespace Galrotro.UILibrary.Components.Pages.SchoolFees;

[Authorize]
[Route("/SchoolFee/Create")]
public class CreateTermlyFees : ComponentBase, IDisposable
{
    // A page left behind stops hearing the saves of other pages.
    public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);

    /// <summary>
    /// Supplies the licence id that scopes every query here, the role list, the culture for the fee
    /// column and the online flag that enables Delete.
    /// </summary>
    [Inject] private UserLocalData SessionVariables { get; set; }
    [Inject] private UIApplicationLayer.DataAccess.ILocalDataAccess<SchoolSessionModel> SessionDb { get; set; }
    [Inject] private UIApplicationLayer.DataAccess.ILocalDataAccess<TermModel> TermDb { get; set; }
    [Inject] private UIApplicationLayer.DataAccess.ILocalDataAccess<StaffModel> StaffDb { get; set; }
    [Inject] private UIApplicationLayer.DataAccess.ILocalDataAccess<SchoolFeeModel> SchoolFeesDb { get; set; }
    [Inject] private UIApplicationLayer.DataAccess.ILocalDataAccess<ClassArmsModel> ArmDb { get; set; }
    [Inject] private UIApplicationLayer.DataAccess.ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; }
    [Inject] private UIApplicationLayer.HttpClientServices.IHttpClientService HttpClient { get; set; }
    [Inject] private UIApplicationLayer.Processors.IClientServerSynchronise Sync { get; set; }
    [Inject] private DialogService? DialogService { get; set; }
    [Inject] private ContextMenuService ContextMenuService { get; set; }

    /// <summary>
    /// Empty until OnInitializedAsync fills it, so any render before then shows no Add button.
    /// </summary>
    List<ApplicationRoles.Roles> _roles = [];
    /// <summary>
    /// Row source of the grid; each reload replaces it, and the row-number column looks rows up in
    /// it.
    /// </summary>
    IList<SchoolFeeModel> _schoolFeesList = new List<SchoolFeeModel>();
    List<SchoolSessionModel> _sessionList = [];
    List<TermModel> _termList = [];
    List<SchoolClassesModel> _classList = [];
    List<ClassArmsModel> _armsList = [];
    List<StaffModel> _staffList = [];
    /// <summary>
    /// Set by the reference capture in BuildRenderTree, so it is null until the grid has rendered
    /// once.
    /// </summary>
    RadzenDataGrid<SchoolFeeModel> _schoolFeesGrid;
    /// <summary>
    /// Starting page size; Functions.PageSizeOptions supplies the other choices offered.
    /// </summary>
    int _pageSize = 5;

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diff can match frames across renders; the
    /// conditional Add block keeps its numbers even on renders where it is left out.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Create Termly Fees")));
        builder.CloseComponent();

        builder.OpenComponent<RadzenFieldset>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(fieldset =>
        {
            if (_roles.Contains(ApplicationRoles.Roles.AddSchoolFees))
            {
                fieldset.OpenElement(5, "div");
                fieldset.AddAttribute(6, "class", "col-lg-4 p-3");
                fieldset.OpenComponent<RadzenButton>(7);
                // Opens the same dialog that Modify opens, told apart only by the Id passed.
                fieldset.AddComponentParameter(8, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, _ => Add(SchoolFeeId.Empty)));
                fieldset.AddComponentParameter(9, "Text", "Add School Fee");
                fieldset.AddComponentParameter(10, "ButtonStyle", ButtonStyle.Base);
                fieldset.AddComponentParameter(11, "Icon", "add_circle");
                fieldset.AddComponentParameter(12, "ButtonType", ButtonType.Button);
                fieldset.AddComponentParameter(13, "Shade", Shade.Default);
                fieldset.AddComponentParameter(14, "Variant", Variant.Filled);
                fieldset.CloseComponent();
                fieldset.CloseElement();
                fieldset.AddMarkupContent(15, "<hr class=\"mb-3\">");
            }

            fieldset.OpenComponent<RadzenDataGrid<SchoolFeeModel>>(16);
            fieldset.AddComponentParameter(17, "FilterPopupRenderMode", PopupRenderMode.Initial);
            fieldset.AddComponentParameter(18, "AllowPaging", true);
            fieldset.AddComponentParameter(19, "ColumnWidth", "200px");
            fieldset.AddComponentParameter(20, "PageSize", _pageSize);
            fieldset.AddComponentParameter(21, "PageSizeOptions", Functions.PageSizeOptions);
            fieldset.AddComponentParameter(22, "Data", (IEnumerable<SchoolFeeModel>)_schoolFeesList);
            fieldset.AddComponentParameter(23, "AllowAlternatingRows", true);
            fieldset.AddComponentParameter(24, "CellContextMenu", EventCallback.Factory.Create<DataGridCellMouseEventArgs<SchoolFeeModel>>(this, RowRightClick));
            fieldset.AddComponentParameter(25, "ShowEmptyMessage", true);
            fieldset.AddComponentParameter(26, "EmptyText", "No records to display.");
            fieldset.AddAttribute(27, "EmptyTemplate", (RenderFragment)(empty =>
                empty.AddMarkupContent(0, "<p style=\"color: lightgrey; font-size: 24px; text-align: center; margin: 2rem;\">No records to display.</p>")));
            fieldset.AddAttribute(28, "HeaderTemplate", (RenderFragment)(header =>
            {
                header.OpenComponent<DatagridHeaderComponent>(0);
                header.AddComponentParameter(1, "ShowPdfExport", true);
                header.AddComponentParameter(2, "ShowExcelExport", false);
                header.AddComponentParameter(3, "ExportChanged", EventCallback.Factory.Create<UIApplicationLayer.Models.ExportTypeEnum>(this, new Func<UIApplicationLayer.Models.ExportTypeEnum, Task>(Export)));
                header.AddComponentParameter(4, "Style", "width: 100%;");
                header.CloseComponent();
            }));
            fieldset.AddAttribute(29, "Columns", (RenderFragment)(columns =>
            {
                // Shows the row's index in the whole of _schoolFeesList plus one, not its place on
                // the page: with a page size of 5, the first row of page two shows 6.
                AddColumn(columns, 0, "#", "50px", data => cell => cell.AddContent(0, _schoolFeesList.IndexOf(data) + 1));
                AddColumn(columns, 1, "Description", null, fee => cell => cell.AddContent(0, fee.Description));
                // A lookup with no match yields null, which renders as an empty cell; Term and
                // Posted By behave the same way.
                AddColumn(columns, 2, "Session", null, fee => cell => cell.AddContent(0, _sessionList.FirstOrDefault(p => p.Id == fee.SessionId)?.SessionName));
                AddColumn(columns, 3, "Term", "100px", fee => cell => cell.AddContent(0, _termList.FirstOrDefault(p => p.Id == fee.TermId)?.TermName));
                // Rendered as raw markup built by ClassesWithArms; long text is truncated instead
                // of wrapping.
                AddColumn(columns, 4, "Classes (Arms)", null, fee => cell => cell.AddContent(0, ClassesWithArms(fee)), WhiteSpace.Truncate);
                // Formatted as currency in the session's culture.
                AddColumn(columns, 5, "Fee", null, fee => cell => cell.AddContent(0, fee.Fee.ToString("C", SessionVariables.DefaultCulture)));
                AddColumn(columns, 6, "Part-Payment", null, fee => cell => cell.AddContent(0, fee.AcceptPartPayment ? "Yes" : "No"));
                AddColumn(columns, 7, "Date", null, fee => cell => cell.AddContent(0, fee.Date.ToString("ddd dd MMM, yyyy")));
                AddColumn(columns, 8, "Posted By", null, fee => cell => cell.AddContent(0, _staffList.FirstOrDefault(p => p.Id == fee.AddedBy)?.Fullname()));
            }));
            fieldset.AddComponentReferenceCapture(30, value => _schoolFeesGrid = (RadzenDataGrid<SchoolFeeModel>)value);
            fieldset.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each column gets its own region, so inner sequence numbers 0 to 4 can repeat across columns
    /// without clashing; the caller's sequence orders the regions. Width and WhiteSpace are set
    /// only when given, so Radzen's defaults apply otherwise.
    /// </summary>
    static void AddColumn(RenderTreeBuilder builder, int sequence, string title, string? width, RenderFragment<SchoolFeeModel> template, WhiteSpace? whiteSpace = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenDataGridColumn<SchoolFeeModel>>(0);
        builder.AddComponentParameter(1, "Title", title);
        if (width is not null)
            builder.AddComponentParameter(2, "Width", width);
        if (whiteSpace is not null)
            builder.AddComponentParameter(3, "WhiteSpace", whiteSpace.Value);
        builder.AddComponentParameter(4, "Template", template);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    MarkupString ClassesWithArms(SchoolFeeModel fee)
    {
        var text = "";
        // Distinct makes a class listed twice on a fee appear only once.
        foreach (var classId in fee.Classes.Distinct())
        {
            var schoolClass = _classList.FirstOrDefault(p => p.Id == classId);
            // Keeps only the arms of this class that the fee names.
            var arms = _armsList.Where(p => p.ClassId == classId && fee.Arms.Any(q => q == p.Id)).ToList();
            // Names are HTML-encoded because the result is returned as a MarkupString and rendered
            // unescaped; only the em tags are meant as markup.
            var entry = WebUtility.HtmlEncode(schoolClass?.ClassName) + " (";
            // For a class without arms, "Basic (" loses its bracket and becomes "Basic, ".
            if (schoolClass is not null && schoolClass.HasArm)
            {
                // A class that has arms but none chosen for this fee is left out of the cell.
                if (arms.Count <= 0)
                    continue;
                // Example: class JSS1 with arms A and B builds "JSS1 (<em>A, B, ", is trimmed to
                // "JSS1 (<em>A, B", then closed as "JSS1 (<em>A, B</em>), ".
                entry = arms.Aggregate(entry + "<em>", (current, arm) => current + WebUtility.HtmlEncode(arm.Name) + ", ").TrimEnd(',', ' ') + "</em>), ";
            }
            else
                entry = entry.TrimEnd('(', ' ') + ", ";
            text += entry;
        }

        // Drops the ", " left after the last entry; a fee with no classes gives an empty cell.
        return (MarkupString)text.TrimEnd(',', ' ');
    }

    async Task LoadTermlyFees()
    {
        _schoolFeesList = await SchoolFeesDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        // Must run after the fees load, because it keeps only staff whose id appears as AddedBy on
        // a loaded fee; the Posted By column resolves against this list.
        _staffList = await StaffDb.Select(p => _schoolFeesList.Select(a => a.AddedBy).Any(q => q == p.Id), 0, 5000);
    }

    protected override async Task OnInitializedAsync()
    {
        // Guarded because WeakReferenceMessenger throws when the same recipient registers twice
        // for one message type.
        if (!WeakReferenceMessenger.Default.IsRegistered<SuccessfulActionModel>(this))
            WeakReferenceMessenger.Default.Register<SuccessfulActionModel>(this, async (a, w) =>
            {
                // Only a successful action reloads; otherwise the dialog stays open.
                if (w.IsActionSuccessful)
                {
                    await LoadTermlyFees();
                    // InvokeAsync runs the re-render on the component's dispatcher, since the
                    // message may be sent from outside this component's render context.
                    await InvokeAsync(StateHasChanged);
                    // Closes the dialog that Add opened, which lets its awaited OpenAsync return.
                    DialogService?.Close(null);
                }
            });

        // Lookups load before the fees so the cells can resolve names once the fees appear.
        _classList = await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId, 0, 5000);
        _armsList = await ArmDb.Select(p => p.LicenseId == SessionVariables.LicenseId, 0, 5000);
        _sessionList = await SessionDb.Select(p => p.LicenseId == SessionVariables.LicenseId, 0, 5000);
        _termList = await TermDb.Select(p => p.LicenseId == SessionVariables.LicenseId, 0, 5000);
        _roles = SessionVariables.Roles();
        await LoadTermlyFees();
    }

    /// <summary>
    /// Returns only when the dialog closes, whether the user closes it or the success handler in
    /// OnInitializedAsync does.
    /// </summary>
    async Task Add(CommonLibrary.Processor.SchoolFeeId id)
    {
        await DialogService.OpenAsync<AddModifySchoolFeesDialog>("Add School Fees",
            new Dictionary<string, object> { { "Id", id } },
           new DialogOptions { Resizable = true, Draggable = true, Width = "70%", CloseDialogOnEsc = true, CloseDialogOnOverlayClick = false });
    }

    void RowRightClick(DataGridCellMouseEventArgs<SchoolFeeModel> obj)
    {
        // Holds only the actions the user's roles allow; with neither role the menu opens empty.
        var menu = new List<ContextMenuItem>();

        if (_roles.Contains(ApplicationRoles.Roles.UpdateSchoolFees))
            menu.Add(new ContextMenuItem { Text = "Modify", Value = 1, Icon = "edit" });

        // Deleting needs the server, so the item is shown but disabled while IsInternetAvailable
        // is false.
        if (_roles.Contains(ApplicationRoles.Roles.DeleteSchoolFees))
            menu.Add(new ContextMenuItem { Text = "Delete", Value = 2, Icon = "delete", Disabled = !SessionVariables.IsInternetAvailable });
        ContextMenuService.Open(obj, menu, async (e) =>
        {
            ContextMenuService.Close();

            // The values 1 and 2 match the menu items built above.
            switch ((int)e.Value)
            {
                case 1: await Add(obj.Data.Id);
                    break;
                case 2:
                    // Joins the names of the fee's classes for the confirmation, for example
                    // "JSS1, JSS2, ", which the trim below turns into "JSS1, JSS2". The names are
                    // encoded because the message itself carries <b> tags.
                    var fee = _classList.Where(p => obj.Data.Classes.Any(q => q == p.Id)).Aggregate(string.Empty, (current, schoolClass) => current + (WebUtility.HtmlEncode(schoolClass.ClassName) + ", "));

                    // The "is true" test treats a dismissed dialog, which yields null, the same as
                    // No.
                    if (await DialogService.Confirm(Galrotro.UILibrary.Processors.GetRf.Rf($"Do you wish to delete <b>{fee.TrimEnd(new[] { ',', ' ' })} School Fees</b>?"), "Delete Fee",
                            new ConfirmOptions { Resizable = false, Draggable = false, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = true, ShowClose = true, ShowTitle = true, CancelButtonText = "No", OkButtonText = "Delete" }) is true)
                    {
                        // The delete request is abandoned after two minutes.
                        var cts = new CancellationTokenSource(TimeSpan.FromMinutes(2));

                        WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = true });
                        var message = await HttpClient.HttpClientDelete<QueryMessage, SchoolFeeId>(obj.Data.Id,
                            "SchoolFees", "DeleteSchoolFee", cts.Token);
                        // A null result means no usable response came back, so it is reported as a
                        // connection error.
                        if (message is null)
                            WeakReferenceMessenger.Default.Send(new NotificationMessage
                            {
                                Summary = "Delete School Fee",
                                Detail = "Error connecting to server",
                                Severity = NotificationSeverity.Error,
                                CloseOnClick = true,
                                Duration = 4000
                            });
                        else if (message.StatusCode == QueryMessage.Status.Success)
                        {
                            // The local copy is removed only after the server reports success. The
                            // synchronisation that follows is not awaited, so the reload below
                            // reads the local store without waiting for it.
                            await SchoolFeesDb.Delete(p => p.Id == obj.Data.Id);
                            Sync.SynchroniseSchoolFees().SafeFireAndForget();
                            WeakReferenceMessenger.Default.Send(new NotificationMessage
                            {
                                Summary = "Delete School Fee",
                                Detail = message.Message,
                                Severity = NotificationSeverity.Success,
                                CloseOnClick = true,
                                Duration = 4000
                            });
                            await LoadTermlyFees();
                            StateHasChanged();
                        }
                        else
                            WeakReferenceMessenger.Default.Send(new NotificationMessage
                            {
                                Summary = "Delete School Fee",
                                Detail = message.Message,
                                Severity = NotificationSeverity.Warning,
                                CloseOnClick = true,
                                Duration = 4000
                            });

                        // Hides the loader shown before the request, whichever of the three
                        // outcomes occurred.
                        WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = false });
                    }

                    break;
            }
        });
    }

    /// <summary>
    /// Handler for the grid header's ExportChanged callback; it reads the grid's current Query
    /// through the captured reference.
    /// </summary>
    async Task Export(UIApplicationLayer.Models.ExportTypeEnum type)
    {
        var query = _schoolFeesGrid.Query;
    }
}
