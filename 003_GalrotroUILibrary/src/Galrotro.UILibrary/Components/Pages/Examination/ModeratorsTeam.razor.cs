/*
 * Renders a page where a user picks a staff member and moves class-subject pairs between an
 * available list and that staff member's assigned list, then saves the assignment. On
 * initialisation it loads the current license's staff, leaving out the admin, and, if any exist,
 * builds the pair lists from the local class, subject and moderation-team stores. Pairs already
 * held by any staff member are left out of the available list. Choosing a staff member fills the
 * assigned side from their stored access. Saving posts that side to the server, synchronises local
 * moderation data and rebuilds the lists.
 */
using System.Collections;
using System.ComponentModel;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Examination;

[Microsoft.AspNetCore.Authorization.Authorize]
[Route("/Examination/ModeratorTeam")]
public class ModeratorsTeam : ComponentBase
{
    [Inject] private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; } = null!;
    [Inject] private ILocalDataAccess<SubjectModel> SubjectDb { get; set; } = null!;
    [Inject] private IClientServerSynchronization Sync { get; set; } = null!;
    [Inject] private IHttpClientService HttpClient { get; set; } = null!;
    [Inject] private ILocalDataAccess<StaffModel> UserDb { get; set; } = null!;
    /// <summary>
    /// Supplies the LicenseId that scopes each local Select below, and the AdminId that is left out
    /// of the staff list.
    /// </summary>
    [Inject] private UserLocalData SessionVariables { get; set; } = null!;
    [Inject] private ILocalDataAccess<ModerationTeamModel> ModeratorTeamDb { get; set; } = null!;
    private List<StaffModel> _teachers = [];
    /// <summary>
    /// One entry per stored class-subject access across all moderation teams, tagged with its
    /// owner's UserId; readonly, so PrepareTemplate clears and refills it rather than replacing it.
    /// </summary>
    private readonly List<ClassSubjectViewModel> _alreadyAssignedSubjects = [];
    /// <summary>
    /// Backing fields for the pick list's target and source; the property setters store lazily
    /// ordered sequences here, not lists.
    /// </summary>
    private IEnumerable<ClassSubjectViewModel> _target = [];
    private IEnumerable<ClassSubjectViewModel> _source = [];
    private List<SchoolClassesModel> _allClasses = [];
    private List<SubjectModel> _allSubjects = [];
    /// <summary>
    /// Unsorted snapshot of every pair no staff member holds, kept so each staff change can reset
    /// the source side.
    /// </summary>
    private List<ClassSubjectViewModel> _unassignedSubjects = [];
    /// <summary>
    /// Subject ids ordered by subject name; a subject's position in this list is the secondary sort
    /// key for both pick-list sides.
    /// </summary>
    private List<SubjectId> _subjectIds = [];
    private UserId _selectedStaff;

    /// <summary>
    /// The integer sequence numbers identify each frame for Blazor's render diff, so they must stay
    /// unique and must not change when the markup is edited.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<RadzenFieldset>(0);
        __builder.AddComponentParameter(1, "Text", "Moderators Team");
        __builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            // With no staff loaded, only the info message in the else branch is shown.
            if (_teachers?.Count > 0)
            {
                __builder2.OpenElement(3, "div");
                __builder2.AddAttribute(4, "class", "col-12 mt-2");
                __builder2.OpenComponent<RadzenText>(5);
                __builder2.AddComponentParameter(6, "TextStyle", TextStyle.Subtitle2);
                __builder2.AddComponentParameter(7, "TagName", TagName.H5);
                __builder2.AddComponentParameter(8, "Text", "Select Staff");
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(9, "\r\n            ");
                __builder2.OpenComponent<RadzenDropDown<UserId>>(10);
                __builder2.AddComponentParameter(11, "AllowClear", true);
                __builder2.AddComponentParameter(12, "AllowFiltering", true);
                __builder2.AddComponentParameter(13, "Data", _teachers);
                __builder2.AddComponentParameter(14, "Placeholder", "Select Staff");
                // Runs StaffSelectorChanged, which reads _selectedStaff and so relies on the value
                // binding below already holding the new choice.
                __builder2.AddComponentParameter(15, "Change", EventCallback.Factory.Create<object>(this, StaffSelectorChanged));
                __builder2.AddComponentParameter(16, "ValueProperty", "Id");
                __builder2.AddComponentParameter(17, "Class", "form-select");
                __builder2.AddComponentParameter(18, "Value", _selectedStaff);
                __builder2.AddComponentParameter(19, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _selectedStaff = __value, _selectedStaff));
                __builder2.AddComponentParameter(20, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<UserId>>)(() => _selectedStaff));
                __builder2.AddComponentParameter(21, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder3) =>
                {
                    // Data is _teachers, so each item is a StaffModel and the cast yields its full
                    // name.
                    var p = context as StaffModel;
                    __builder3.AddContent(22, p.Fullname());
                }
                ));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                // The pick list and Save button appear only once a staff member other than
                // UserId.Empty is chosen.
                if (_selectedStaff != UserId.Empty)
                {
                    __builder2.AddMarkupContent(23, "<hr class=\"mt-2 mb-2\">\r\n            ");
                    __builder2.OpenElement(24, "div");
                    __builder2.AddAttribute(25, "class", "col-12 mt-2");
                    __builder2.OpenComponent<RadzenStack>(26);
                    __builder2.AddAttribute(27, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        __builder3.OpenComponent<RadzenCard>(28);
                        __builder3.AddAttribute(29, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                        {
                            __builder4.OpenComponent<RadzenPickList<ClassSubjectViewModel>>(30);
                            __builder4.AddComponentParameter(31, "Orientation", Orientation.Horizontal);
                            __builder4.AddComponentParameter(32, "TextProperty", "SubjectName");
                            __builder4.AddComponentParameter(33, "AllowFiltering", true);
                            __builder4.AddComponentParameter(34, "Multiple", false);
                            __builder4.AddComponentParameter(35, "ShowHeader", true);
                            __builder4.AddComponentParameter(36, "ButtonGap", "20px");
                            __builder4.AddComponentParameter(37, "Style", "height:450px; width:100%;");
                            __builder4.AddComponentParameter(38, "ButtonJustifyContent", JustifyContent.Center);
                            __builder4.AddComponentParameter(39, "ButtonStyle", ButtonStyle.Danger);
                            __builder4.AddComponentParameter(40, "ButtonSize", ButtonSize.Medium);
                            __builder4.AddComponentParameter(41, "ButtonShade", Shade.Light);
                            __builder4.AddComponentParameter(42, "ButtonVariant", Variant.Filled);
                            // Source and Target are bound through their properties, so each move
                            // the user makes goes through the setters and comes back re-sorted.
                            __builder4.AddComponentParameter(43, "Source", AvailableSubject);
                            __builder4.AddComponentParameter(44, "SourceChanged", EventCallback.Factory.Create<IEnumerable<ClassSubjectViewModel>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => AvailableSubject = __value, AvailableSubject)));
                            __builder4.AddComponentParameter(45, "Target", SelectedModeratorAccess);
                            __builder4.AddComponentParameter(46, "TargetChanged", EventCallback.Factory.Create<IEnumerable<ClassSubjectViewModel>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => SelectedModeratorAccess = __value, SelectedModeratorAccess)));
                            __builder4.AddComponentParameter(47, "SourceHeader", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) =>
                            {
                                __builder5.AddMarkupContent(48, "\r\n                                Available Subjects:\r\n                            ");
                            }
                            ));
                            __builder4.AddComponentParameter(49, "TargetHeader", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) =>
                            {
                                __builder5.AddMarkupContent(50, "\r\n                                Assigned Subjects:\r\n                            ");
                            }
                            ));
                            __builder4.AddComponentParameter(51, "Template", (Microsoft.AspNetCore.Components.RenderFragment<ClassSubjectViewModel>)((context) => (__builder5) =>
                            {
                                __builder5.OpenElement(52, "b");
                                __builder5.AddContent(53, context.ClassName);
                                __builder5.AddMarkupContent(54, ":\r\n                                ");
                                __builder5.CloseElement();
                                __builder5.AddMarkupContent(55, "\r\n                                ");
                                __builder5.AddContent(56, context.SubjectName);
                            }
                            ));
                            __builder4.CloseComponent();
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(57, "\r\n            ");
                    __builder2.OpenElement(58, "div");
                    __builder2.AddAttribute(59, "class", "text-end mt-3 me-4");
                    __builder2.OpenComponent<RadzenButton>(60);
                    __builder2.AddComponentParameter(61, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SaveChanges));
                    __builder2.AddComponentParameter(62, "Text", "Save");
                    // Save is hidden only when both sides are empty; an empty target with a
                    // non-empty source still allows saving, which clears the staff member's
                    // access.
                    __builder2.AddComponentParameter(63, "Visible", AvailableSubject.Any() || SelectedModeratorAccess.Any());
                    __builder2.AddComponentParameter(64, "Icon", "published_with_changes");
                    __builder2.AddComponentParameter(65, "ButtonStyle", ButtonStyle.Primary);
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                }
            }
            else
            {
                __builder2.AddMarkupContent(66, "<div class=\"alert-info h5 text-center\">\r\n            No Staff has been added yet\r\n        </div>");
            }
        }
        ));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Assigned side of the pick list. The Equals check compares the sequences themselves, so only
    /// assigning the very same instance is skipped. Otherwise items sort by class name, then by
    /// subject position in _subjectIds: with subjects named English, Maths and Science, a Science
    /// pair gets key 2 and follows a Maths pair (key 1) in the same class. A subject id missing
    /// from _subjectIds gets -1 and sorts first. Null becomes an empty array.
    /// </summary>
    private IEnumerable<ClassSubjectViewModel> SelectedModeratorAccess
    {
        get => _target;
        set
        {
            if (Equals(_target, value)) return;
            _target = (IEnumerable<ClassSubjectViewModel>?)value?.OrderBy(p => p.ClassName).ThenBy(p => _subjectIds.IndexOf(p.SubjectId))
                      ?? Array.Empty<ClassSubjectViewModel>();
        }
    }

    /// <summary>
    /// Available side of the pick list, ordered and null-handled exactly like
    /// SelectedModeratorAccess.
    /// </summary>
    private IEnumerable<ClassSubjectViewModel> AvailableSubject
    {
        get => _source;
        set
        {
            if (Equals(_source, value)) return;
            _source = (IEnumerable<ClassSubjectViewModel>?)value?.OrderBy(p => p.ClassName).ThenBy(p =>
                _subjectIds.IndexOf(p.SubjectId)) ?? Array.Empty<ClassSubjectViewModel>();
        }
    }

    /// <summary>
    /// Rebuilds the assigned and available pair lists from the local stores; called at start-up and
    /// again after each successful save.
    /// </summary>
    private async Task PrepareTemplate()
    {
        // Each Select starts at offset 0 and returns at most 5000 records for the current license.
        _allClasses = await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId, 0, 5000);
        _allSubjects = await SubjectDb.Select(p => p.LicenseId == SessionVariables.LicenseId, 0, 5000);
        var management = await ModeratorTeamDb.Select(p => p.LicenseId == SessionVariables.LicenseId, 0, 5000);
        // Clearing first keeps repeat runs after a save from duplicating entries.
        _alreadyAssignedSubjects.Clear();
        foreach (var moderationTeamModel in management)
        {
            foreach (var classSubjectModel in moderationTeamModel.Access)
            {
                // A class or subject id with no matching record gets an empty name instead of
                // failing.
                _alreadyAssignedSubjects?.Add(new ClassSubjectViewModel
                {
                    UserId = moderationTeamModel.UserId,
                    ClassName = _allClasses.FirstOrDefault(p => p.Id == classSubjectModel.ClassId)?.ClassName ??
                                string.Empty,
                    SubjectName = _allSubjects.FirstOrDefault(p => p.Id == classSubjectModel.SubjectId)?.SubjectName ??
                                  string.Empty,
                    SubjectId = classSubjectModel.SubjectId,
                    ClassId = classSubjectModel.ClassId
                });
            }
        }

        // Built after _allSubjects is loaded so the setters below can sort by subject-name order.
        _subjectIds = _allSubjects.OrderBy(p => p.SubjectName).Select(p => p.Id).ToList();
        List<ClassSubjectViewModel> available = [];

        foreach (var c in _allClasses)
        {
            // Nursery classes take Nursery and Crèche subjects; each other listed class type takes
            // Nursery subjects plus those of its own category, so a Primary class gets Nursery and
            // Primary subjects. Any other class type gets Nursery subjects only.
            var customSubjects = c.ClassType switch
            {
                SchoolClassesModel.ClassTypeEnum.Nursery => _allSubjects.Where(p =>
                    p.SubjectCategory is SubjectModel.Category.Nursery or SubjectModel.Category.Crèche),
                SchoolClassesModel.ClassTypeEnum.Primary => _allSubjects.Where(p =>
                    p.SubjectCategory is SubjectModel.Category.Nursery or SubjectModel.Category.Primary),
                SchoolClassesModel.ClassTypeEnum.JHS => _allSubjects.Where(p =>
                    p.SubjectCategory is SubjectModel.Category.Nursery or SubjectModel.Category.JHS),
                SchoolClassesModel.ClassTypeEnum.SHS => _allSubjects.Where(p =>
                    p.SubjectCategory is SubjectModel.Category.Nursery or SubjectModel.Category.SHS),
                SchoolClassesModel.ClassTypeEnum.Tertiary => _allSubjects.Where(p =>
                    p.SubjectCategory is SubjectModel.Category.Nursery or SubjectModel.Category.Tertiary),
                _ => _allSubjects.Where(p => p.SubjectCategory == SubjectModel.Category.Nursery)
            };

            // A pair is offered only if no staff member already holds that exact class and
            // subject, so each pair is held by at most one moderator.
            available.AddRange(customSubjects.Where(s =>
                    !_alreadyAssignedSubjects.Exists(p => p.ClassId == c.Id && p.SubjectId == s.Id)).
                Select(s => new ClassSubjectViewModel
                {
                    SubjectId = s.Id,
                    ClassId = c.Id,
                    SubjectName = s.SubjectName,
                    ClassName = c.ClassName
                }));
        }

        // Goes through the setter, which sorts again by the same keys.
        AvailableSubject =
            available.OrderBy(p => p.ClassName).ThenBy(p => _subjectIds.IndexOf(p.SubjectId));
        // Keeps the unsorted list so StaffSelectorChanged can restore the source without
        // rebuilding it.
        _unassignedSubjects = available;
    }

    /// <summary>
    /// Loads staff for the current license without the admin, and builds the subject lists only
    /// when there is someone to assign them to.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _teachers = await UserDb.Select(p => p.LicenseId == SessionVariables.LicenseId
                                             && p.Id != SessionVariables.AdminId, 0, 5000);
        if (_teachers.Count > 0)
            await PrepareTemplate();
    }

    /// <summary>
    /// Refills the assigned side with the chosen staff member's stored pairs and resets the
    /// available side, discarding moves that were not saved.
    /// </summary>
    private void StaffSelectorChanged()
    {
        // The copies leave UserId unset; they take class and subject names again from the loaded
        // records.
        var a = _alreadyAssignedSubjects?.Where(p => p.UserId == _selectedStaff).ToList()?.Select(s =>
            new ClassSubjectViewModel
            {
                ClassId = s.ClassId,
                SubjectId = s.SubjectId,
                ClassName = _allClasses.FirstOrDefault(p => p.Id == s.ClassId)?.ClassName ?? string.Empty,
                SubjectName = _allSubjects.FirstOrDefault(p => p.Id == s.SubjectId)?.SubjectName ?? string.Empty
            }).ToList();
        // Resets to the unsorted snapshot; the setter sorts it.
        AvailableSubject = _unassignedSubjects;
        // The setter re-sorts by class name, so the ClassId ordering here does not survive.
        SelectedModeratorAccess = a.OrderBy(p => p.ClassId).ThenBy(p => _subjectIds.IndexOf(p.SubjectId));
    }

    /// <summary>
    /// Sends the staff member's whole assigned list as one new moderation team record and, on
    /// success, refreshes local data and both lists.
    /// </summary>
    private async Task SaveChanges()
    {
        // A new ModerationTeamId is generated on every save, even when the staff member already
        // has a team.
        var toAssign = new ModerationTeamModel
        {
            UserId = _selectedStaff, LicenseId = SessionVariables.LicenseId,
            Id = ModerationTeamId.New()
        };
        // Reads the backing field, so the pairs are sent in the same class-name and subject order
        // shown on screen.
        toAssign.Access.AddRange(_target.Select(s => new ClassSubjectModel
            { SubjectId = s.SubjectId, ClassId = s.ClassId }));
        // Shows the loader through the messenger; every exit path below sends ShowLoader = false
        // to hide it again.
        WeakReferenceMessenger.Default.Send(new ShowLoaderModel {ShowLoader = true});
        var timeSpan = TimeSpan.FromMinutes(2);
        // The request is cancelled if it has not finished within two minutes.
        var cancellationTokenSource = new CancellationTokenSource(timeSpan);
        CancellationToken cancellationToken = cancellationTokenSource.Token;
        QueryMessage? message = await HttpClient.HttpClientQuery<QueryMessage>(toAssign, "Moderation", "Add",
            cancellationToken);
        // A null reply is reported as a connection error and leaves local data unchanged.
        if (message is null)
        {
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel
            {
                Message = "Error connecting to server", AllowClose = true, AlertStyle = AlertStyle.Info,
                Variant = Variant.Filled
            });
            WeakReferenceMessenger.Default.Send(new ShowLoaderModel {ShowLoader = false});
            return;
        }

        // Any status other than Success shows the server's message and stops before local data is
        // touched.
        if (message.StatusCode is not QueryMessage.Status.Success)
        {
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel
            {
                Message = message.Message, AllowClose = true, AlertStyle = AlertStyle.Info, Variant = Variant.Filled
            });
            WeakReferenceMessenger.Default.Send(new ShowLoaderModel {ShowLoader = false});
            return;
        }

        // When the saved list is empty, the staff member's local moderation rows are deleted
        // before synchronising.
        if (toAssign.Access.Count <= 0)
            await ModeratorTeamDb.Delete(p => p.UserId == toAssign.UserId);
        // Pulls moderator data from the server first, so PrepareTemplate rebuilds the lists from
        // the updated local store.
        await Sync.SynchroniseModerator();
        await PrepareTemplate();
        WeakReferenceMessenger.Default.Send(new ShowLoaderModel {ShowLoader = false});
        WeakReferenceMessenger.Default.Send(new AlertDisplayModel
        {
            Message = message.Message, AllowClose = true, AlertStyle = AlertStyle.Success, Variant = Variant.Filled
        });
    }

    /// <summary>
    /// One class-subject pair as shown in the pick list; UserId is filled only for entries built
    /// from stored moderation teams.
    /// </summary>
    public class ClassSubjectViewModel
    {
        public string SubjectName { get; set; } = string.Empty;
        public string ClassName { get; set; } = string.Empty;
        public UserId UserId { get; set; }
        public SubjectId SubjectId { get; set; }
        public ClassId ClassId { get; set; }
    }
}
