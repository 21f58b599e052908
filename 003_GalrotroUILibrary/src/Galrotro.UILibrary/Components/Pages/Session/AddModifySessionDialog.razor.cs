/*
 * Blazor dialog that creates a new school session or edits an existing one, picked by the routed
 * Id. OnInitializedAsync fills the form from the local session store when Id is not
 * SessionId.Empty, and BuildRenderTree draws a fieldset with a name box, start and end date-time
 * pickers and a submit button. The button runs CreateModifySession, which checks the input, closes
 * the modal, builds a model and posts it to the server's Session Create or Modify action, then
 * synchronises. All feedback, including alerts, the loader, modal closing and the success signal,
 * goes out as WeakReferenceMessenger.Default messages rather than direct calls.
 */
using System.Linq.Expressions;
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
using UIApplicationLayer.Models;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Session;

[Authorize]
[Route("/Dialogs/AddModifySession/{Id}")]
public class AddModifySessionDialog : ComponentBase
{

    /// <summary>
    /// SessionId.Empty means create mode; any other value means modify mode. Both
    /// OnInitializedAsync and CreateModifySession branch on this comparison, so the two always
    /// agree on the mode.
    /// </summary>
    [Parameter]
    public SessionId Id { get; set; }

    private string _title = string.Empty;

    private string _sessionName = string.Empty;

    /// <summary>
    /// Null until a date is picked or loaded from an existing session; CreateModifySession refuses
    /// to continue while either this or _end is null.
    /// </summary>
    private DateTime? _start;

    private DateTime? _end;

    private string _buttonText = string.Empty;

    private string _iconText = string.Empty;

    [Inject]
    private ILocalDataAccess<SchoolSessionModel> SessionDb { get; set; }

    [Inject]
    private IHttpClientService HttpClient { get; set; }

    [Inject]
    private IClientServerSynchronization Sync { get; set; }

    /// <summary>
    /// Stays false until OnInitializedAsync finishes, so a render that happens while the stored
    /// session is being awaited shows no form with the default create labels.
    /// </summary>
    private bool _isVisible;

    /// <summary>
    /// Built by hand instead of from markup. Each nested RenderFragment gets its own builder, and
    /// the sequence numbers are fixed literals, which lets Blazor's diff match frames between
    /// renders. Gaps in the numbering do no harm.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenFieldset>(0);
        builder.AddComponentParameter(1, "Text", _title);
        builder.AddComponentParameter(2, "Visible", _isVisible);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(rowBuilder =>
        {
            rowBuilder.OpenComponent<RadzenRow>(4);
            rowBuilder.AddComponentParameter(5, "Gap", "0.2rem");
            rowBuilder.AddComponentParameter(6, "RowGap", "0.2rem");
            rowBuilder.AddComponentParameter(7, "ChildContent", (RenderFragment)(columnBuilder =>
            {
                columnBuilder.OpenComponent<RadzenColumn>(8);
                columnBuilder.AddComponentParameter(9, "Size", (int?)12);
                columnBuilder.AddComponentParameter(10, "SizeMD", (int?)12);
                columnBuilder.AddComponentParameter(11, "class", "mb-2");
                columnBuilder.AddComponentParameter(12, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenComponent<RadzenText>(13);
                    contentBuilder.AddComponentParameter(14, "TextStyle", TextStyle.Subtitle2);
                    contentBuilder.AddComponentParameter(15, "TagName", TagName.H5);
                    contentBuilder.AddComponentParameter(16, "Text", "Session Name");
                    contentBuilder.CloseComponent();

                    contentBuilder.OpenComponent<RadzenTextBox>(18);
                    contentBuilder.AddComponentParameter(19, "Placeholder", "Enter Session name");
                    contentBuilder.AddComponentParameter(20, "class", "form-control");
                    contentBuilder.AddComponentParameter(21, "aria-label", "Session name");
                    // Value, ValueChanged and ValueExpression together give the same two-way
                    // binding as @bind-Value. Because the callback is created with this as its
                    // receiver, the component re-renders after each edit.
                    contentBuilder.AddComponentParameter(22, "Value", _sessionName);
                    contentBuilder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _sessionName = value));
                    contentBuilder.AddComponentParameter(24, "ValueExpression", (Expression<Func<string>>)(() => _sessionName));
                    contentBuilder.CloseComponent();
                }));
                columnBuilder.CloseComponent();

                columnBuilder.OpenComponent<RadzenColumn>(26);
                columnBuilder.AddComponentParameter(27, "Size", (int?)12);
                columnBuilder.AddComponentParameter(28, "SizeMD", (int?)6);
                columnBuilder.AddComponentParameter(29, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenComponent<RadzenText>(30);
                    contentBuilder.AddComponentParameter(31, "TextStyle", TextStyle.Subtitle2);
                    contentBuilder.AddComponentParameter(32, "TagName", TagName.H5);
                    contentBuilder.AddComponentParameter(33, "Text", "Session Start");
                    contentBuilder.CloseComponent();

                    // The nullable type lets the picker start empty. ShowTime lets a time be
                    // chosen, but saving keeps only the date part through DateOnly.FromDateTime.
                    contentBuilder.OpenComponent<RadzenDatePicker<DateTime?>>(35);
                    contentBuilder.AddComponentParameter(36, "ShowTime", true);
                    contentBuilder.AddComponentParameter(37, "Value", _start);
                    contentBuilder.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => _start = value));
                    contentBuilder.AddComponentParameter(39, "ValueExpression", (Expression<Func<DateTime?>>)(() => _start));
                    contentBuilder.CloseComponent();
                }));
                columnBuilder.CloseComponent();

                columnBuilder.OpenComponent<RadzenColumn>(41);
                columnBuilder.AddComponentParameter(42, "Size", (int?)12);
                columnBuilder.AddComponentParameter(43, "SizeMD", (int?)6);
                columnBuilder.AddComponentParameter(44, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenComponent<RadzenText>(45);
                    contentBuilder.AddComponentParameter(46, "TextStyle", TextStyle.Subtitle2);
                    contentBuilder.AddComponentParameter(47, "TagName", TagName.H5);
                    contentBuilder.AddComponentParameter(48, "Text", "Session End");
                    contentBuilder.CloseComponent();

                    contentBuilder.OpenComponent<RadzenDatePicker<DateTime?>>(50);
                    contentBuilder.AddComponentParameter(51, "ShowTime", true);
                    contentBuilder.AddComponentParameter(52, "Value", _end);
                    contentBuilder.AddComponentParameter(53, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => _end = value));
                    contentBuilder.AddComponentParameter(54, "ValueExpression", (Expression<Func<DateTime?>>)(() => _end));
                    contentBuilder.CloseComponent();
                }));
                columnBuilder.CloseComponent();

                columnBuilder.OpenComponent<RadzenColumn>(56);
                columnBuilder.AddComponentParameter(57, "Size", (int?)12);
                columnBuilder.AddComponentParameter(58, "SizeMD", (int?)12);
                columnBuilder.AddComponentParameter(59, "class", "text-end rz-text-align-end");
                columnBuilder.AddComponentParameter(60, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenComponent<RadzenButton>(61);
                    // The Task-returning handler is wrapped in an EventCallback, so Blazor awaits
                    // the whole save and re-renders once it completes.
                    contentBuilder.AddComponentParameter(62, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CreateModifySession));
                    contentBuilder.AddComponentParameter(63, "Text", _buttonText);
                    contentBuilder.AddComponentParameter(64, "Icon", _iconText);
                    contentBuilder.AddComponentParameter(65, "ButtonStyle", ButtonStyle.Success);
                    contentBuilder.CloseComponent();
                }));
                columnBuilder.CloseComponent();
            }));
            rowBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {

        // Create labels are set first and are replaced only when a stored session is found. A
        // non-empty Id with no match leaves empty fields and create labels.
        _iconText = "add_circle_outline";
        _buttonText = "Create";
        _title = "Create Session";

        if (Id != SessionId.Empty)
        {
            SchoolSessionModel? schoolSession = await SessionDb.SelectOne(p => p.Id == Id);
            if (schoolSession is not null)
            {
                _sessionName = schoolSession.SessionName;
                // The stored DateOnly values become DateTime values for the pickers: start at
                // 00:00:00 and end at 23:59:59 of their days. For example, an end day is shown at
                // 23:59:59, and saving turns it back into just that day.
                _start = schoolSession.SessionStart.ToDateTime(new TimeOnly(0, 0, 0));
                _end = schoolSession.SessionEnd.ToDateTime(new TimeOnly(23, 59, 59));
                _iconText = "edit";
                _buttonText = "Modify";
                _title = "Modify Session";
            }

        }
        _isVisible = true;

    }

    private async Task CreateModifySession()
    {
        // Name is checked before the dates. Each failure shows a modal alert and returns before
        // the dialog is closed, so the user can fix the input.
        if (string.IsNullOrWhiteSpace(_sessionName))
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel { Title = "Empty Name", Message = "Session Name cannot be empty", OkText = "Ok" });
            return;
        }

        if (!_start.HasValue || !_end.HasValue)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel { Title = "Session Start & End", Message = "Session Start Added or End Added must be selected", OkText = "Ok" });
            return;
        }

        // The dialog closes before the store lookup and the server call, so any error after this
        // point is shown as a page alert, not inside the dialog.
        WeakReferenceMessenger.Default.Send(new ModalModel() { Close = true });

        SchoolSessionModel sessionModel;

        if (Id != SessionId.Empty)
        {
            // The record is read from the local store again rather than reused from
            // initialisation. The with expression copies every other property, including Id, so
            // Modify sends the same identity with the new name and dates.
            SchoolSessionModel? findSession = await SessionDb.SelectOne(p => p.Id == Id);
            if (findSession is null)
            {
                WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = Radzen.AlertStyle.Info, Variant = Radzen.Variant.Filled, Message = "Error getting session details" });
                return;
            }
            else
            {
                sessionModel = findSession with
                {
                    SessionName = _sessionName,
                    SessionStart = DateOnly.FromDateTime(_start.Value),
                    SessionEnd = DateOnly.FromDateTime(_end!.Value),
                };
            }

        }
        else
        {
            // Only the name and dates are set; the other properties keep their defaults, leaving
            // the identity to the server's Create action.
            sessionModel = new()
            {
                SessionName = _sessionName,
                SessionStart = DateOnly.FromDateTime(_start.Value),
                SessionEnd = DateOnly.FromDateTime(_end!.Value),
            };
        }

        // The loader is shown here, and each of the three later exits (null reply, failure status,
        // success) sends ShowLoader false again.
        WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = true });

        // The request is cancelled if it takes longer than two minutes.
        CancellationToken cancellationToken = new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;

        QueryMessage? message;

        // The same model goes to the Session controller; only the action name, Create or Modify,
        // depends on the mode.
        if (Id == SessionId.Empty)
        {
            message = await HttpClient.HttpClientQuery<QueryMessage>(sessionModel, "Session", "Create", cancellationToken);
        }
        else
        {
            message = await HttpClient.HttpClientQuery<QueryMessage>(sessionModel, "Session", "Modify", cancellationToken);
        }

        // A null reply is reported as a connection failure and gets a closable alert.
        if (message is null)
        {
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel { Message = "Error connecting to server", AllowClose = true, AlertStyle = Radzen.AlertStyle.Info, Variant = Radzen.Variant.Filled });
            WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = false });
            return;
        }

        // Any status other than Success shows the server's own message and ends without
        // synchronising or raising the success signal.
        if (message.StatusCode != QueryMessage.Status.Success)
        {
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel { Message = message.Message, AllowClose = true, AlertStyle = Radzen.AlertStyle.Info, Variant = Radzen.Variant.Filled });
            WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = false });
            return;
        }

        // Awaited before the loader is hidden and SuccessfulActionModel is sent, so anything
        // reacting to that signal runs only after synchronisation has finished.
        await Sync.SynchroniseSession();

        WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = false });

        WeakReferenceMessenger.Default.Send(new SuccessfulActionModel { IsActionSuccessful = true });

        // The server's message is shown again, this time in the Success alert style.
        WeakReferenceMessenger.Default.Send(new AlertDisplayModel { Message = message.Message, AllowClose = true, AlertStyle = Radzen.AlertStyle.Success, Variant = Radzen.Variant.Filled });
    }
}
