/*
 * Lets the signed-in class teacher pick subject records for their class's students and send that
 * selection to the server. On load it finds the user's class-teacher record, loads that class and
 * arm's students and their subject records for the teacher's session and term, and puts those
 * records in the target list. Entries from the PreviousSubject parameter whose student has no such
 * record go in the source list. The list properties keep the selection count and Save button state
 * in step. Save closes the dialog, posts the target list and broadcasts a success message.
 */
using CommonLibrary.Models;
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
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Student;


[Authorize]
public class MigratePreviousStudentSubjectsComponent : ComponentBase
{
    /// <summary>
    /// Backing field for SelectedStudents; the setter swaps null for an empty array, so it is never
    /// null.
    /// </summary>
    private IEnumerable<StudentSubjectModel> _target = Array.Empty<StudentSubjectModel>();
    private IEnumerable<StudentSubjectModel> _source = Array.Empty<StudentSubjectModel>(); 
    private int _totalSubjectSelected;
    private bool _isVisible;
    /// <summary>
    /// Stays null if the user has no class-teacher record; the fieldset then stays hidden.
    /// </summary>
    private List<StudentDetailsModel>? _classStudents;
    private Orientation _pickListOrientation;
    private bool _disableSaveButton;

    /// <summary>
    /// The render tree is built by hand, so sequence numbers 0 to 42 stay unique across the nested
    /// fragments.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenFieldset>(0);
        builder.AddComponentParameter(1, "Visible", _isVisible);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildCard);
        builder.CloseComponent();
    }

    private void BuildCard(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildCardContent);
        builder.CloseComponent();
    }

    private void BuildCardContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "style", "height: 70vh; overflow-y: auto");

        builder.OpenComponent<RadzenPickList<StudentSubjectModel>>(7);
        builder.AddComponentParameter(8, "Orientation", _pickListOrientation);
        builder.AddComponentParameter(9, "AllowFiltering", true);
        builder.AddComponentParameter(10, "Multiple", true);
        builder.AddComponentParameter(11, "ShowHeader", true);
        builder.AddComponentParameter(12, "Gap", "20px");
        builder.AddComponentParameter(13, "Style", "width: 100%;");
        builder.AddComponentParameter(14, "ButtonJustifyContent", JustifyContent.Center);
        builder.AddComponentParameter(15, "ButtonStyle", ButtonStyle.Base);
        builder.AddComponentParameter(16, "ButtonSize", ButtonSize.Medium);
        builder.AddComponentParameter(17, "ButtonShade", Shade.Default);
        builder.AddComponentParameter(18, "ButtonVariant", Variant.Filled);
        builder.AddComponentParameter(19, "AllowMoveAll", true);
        builder.AddComponentParameter(20, "AllowSelectAll", true);
        builder.AddComponentParameter(21, "Source", AvailableStudents);
        builder.AddComponentParameter(22, "SourceChanged",
            EventCallback.Factory.Create<IEnumerable<StudentSubjectModel>>(this, value => { AvailableStudents = value; }));
        builder.AddComponentParameter(23, "Target", SelectedStudents);
        builder.AddComponentParameter(24, "TargetChanged",
            EventCallback.Factory.Create<IEnumerable<StudentSubjectModel>>(this, value => { SelectedStudents = value; }));
        builder.AddComponentParameter(25, "SourceHeader", (RenderFragment)(header =>
        {
            header.AddMarkupContent(26, "Returned Students");
        }));
        builder.AddComponentParameter(27, "TargetHeader", (RenderFragment)(header =>
        {
            // With three records selected, the header reads "Selected Subjects (3)".
            header.AddMarkupContent(28, "Selected Subjects (");
            header.AddContent(29, _totalSubjectSelected);
            header.AddMarkupContent(30, ")");
        }));
        builder.AddComponentParameter(31, "Template", (RenderFragment<StudentSubjectModel>)(context => item =>
        {
            // Shows the full name of the student whose Id matches the record's StudentId; with no
            // match the null name renders nothing.
            item.AddContent(32, _classStudents.FirstOrDefault(p => p.Id == context.StudentId)?.Fullname());
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.AddMarkupContent(33, "<hr class=\"mt-1\">");

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "text-end pe-4");
        builder.OpenComponent<RadzenButton>(36);
        builder.AddComponentParameter(37, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        builder.AddComponentParameter(38, "Text", "Save");
        builder.AddComponentParameter(39, "Icon", "published_with_changes");
        builder.AddComponentParameter(40, "ButtonStyle", ButtonStyle.Secondary);
        // True while the selection is empty, so an empty list cannot be saved.
        builder.AddComponentParameter(41, "Disabled", _disableSaveButton);
        builder.AddComponentParameter(42, "class", "rounder-pill");
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a class-teacher record for this user, loading stops and the component stays
        // hidden.
        var classTeacher = await ClassTeacherDb.SelectOne(p=>p.TeacherId==SessionVariables.UserId);

        if (classTeacher == null)
            return;

        // A wrapping layout gets a vertical picker.
        _pickListOrientation = SessionVariables
                    .FlexWrap==FlexWrap.Wrap ? Orientation.Vertical : Orientation.Horizontal;

        // Students in the teacher's current class and arm; the arguments 0 and 5000 bound the
        // query.
        _classStudents = await StudentDb.Select(p => p.CurrentClassId == classTeacher.ClassId &&
                                                     p.ClassArmId == classTeacher.ClassArmId,0,5000);

        // Keeps records whose StudentId belongs to one of the loaded students and whose session
        // and term match the teacher's.
        var previous = await StudentSubjectDb.Select(p => _classStudents.Select(a => a.Id).Any(q => q == p.StudentId) &&
                    p.SessionId == classTeacher.SessionId && p.TermId == classTeacher.TermId,0,5000);

        // Records that already exist start out in the target list.
        SelectedStudents = previous;

        // A student with any existing record has all of their PreviousSubject entries left out,
        // not just the matching ones.
        var availableStudents = PreviousSubject.Where(q => previous.Exists(p => p.StudentId == q.StudentId) == false);

        AvailableStudents = availableStudents;

        // Set last, so the picker only appears once both lists are filled.
        _isVisible = true;
    }

    [Parameter]
    public List<StudentSubjectModel> PreviousSubject { get; set; }

    private IEnumerable<StudentSubjectModel> SelectedStudents
    {
        get => _target;
        set
        {
            _target = value ?? Array.Empty<StudentSubjectModel>();

            // Counting enumerates the new sequence; StateHasChanged then re-renders the header
            // count and the button.
            _totalSubjectSelected = _target.Count();
            _disableSaveButton =  _totalSubjectSelected <= 0;
            StateHasChanged();
        }
    }

    private IEnumerable<StudentSubjectModel> AvailableStudents
    {
        get => _source;
        set
        {
            _source = value ?? Array.Empty<StudentSubjectModel>();
        }
    }


    private async Task Save()
    {

        // The dialog closes before the request is sent, so the result shows through the alerts and
        // not in this component.
        DialogService.Close();

        Functions.ShowLoader();

        // Gives up on the request after five minutes.
        var ct = new CancellationTokenSource(TimeSpan.FromMinutes(5)).Token;

        // Posts the whole selected list to the Student MigratePreviousSubjects endpoint.
        var serverResult = await HttpClient.HttpClientQuery<QueryMessage>(SelectedStudents,"Student",
                    "MigratePreviousSubjects", ct);

        // A null result is treated as a connection failure: the loader is hidden and an error
        // alert is shown.
        if(serverResult is null)
        {
            Functions.ShowLoader(false);
            Functions.DisplayAlert("Error connecting to server");
            return;
        }

        // The server's message is shown and the success message is sent whatever that message
        // says.
        Functions.DisplayAlert(serverResult.Message);
        // Any component subscribed to SuccessfulActionModel through the default messenger is
        // notified.
        WeakReferenceMessenger.Default.Send(new SuccessfulActionModel() { IsActionSuccessful = true });
        Functions.ShowLoader(false);

    }

    
    /// <summary>
    /// These services are supplied by dependency injection; Sync is not used here.
    /// </summary>
    [Inject] 
    DialogService DialogService { get; set; }
    [Inject] 
    private IClientServerSynchronise Sync { get; set; }
    [Inject] 
    private IHttpClientService HttpClient { get; set; }
    [Inject] 
    private UserLocalData SessionVariables { get; set; }
    [Inject] 
    private ILocalDataAccess<StudentDetailsModel> StudentDb { get; set; }
    [Inject] 
    private ILocalDataAccess<StudentSubjectModel> StudentSubjectDb { get; set; }
    [Inject] 
    private ILocalDataAccess<ClassTeacherModel> ClassTeacherDb { get; set; }
}
