/*
 * Lets a principal teacher record a student's affective and psychomotor ratings and class teacher
 * remark, working from local data stores. OnInitializedAsync loads comment templates, classes,
 * arms and affective types. It then picks the students to work on: the single student of an
 * existing record when Id is set, otherwise the class teacher's class and arm minus students
 * already remarked this session and term. Assigning CurrentStudentId rebuilds gender-adjusted auto
 * comments, and Load builds the _addModify view model by merging the affective types with any
 * stored ratings. The pager moves between students, and SaveAffective validates, inserts or
 * updates the record, starts background sync, then closes or reloads.
 */
using Galrotro.UILibrary.Components.MiniComponent;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Processors;
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.Messaging;
using Gender = CommonLibrary.Models.StudentDetailsModel.GenderEnum;
using StaffCommentType = CommonLibrary.Models.PrincipalTeachersCommentModel.CommentTypeEnum;


namespace Galrotro.UILibrary.Components.Pages.Psychomotor;

[Authorize]
[Route("/Teacher/Psychomotor/{Id}")]
public partial class AddModifyStudentPsychomotorDialog
{
    /// <summary>
    /// Becomes true only as the last step of OnInitializedAsync, so it stays false when the role
    /// check returns early.
    /// </summary>
    private bool _isVisible;
    /// <summary>
    /// Holds the templates from _autoCommentList with pronoun tokens already replaced for the
    /// current student; UpdateAutoComment rebuilds it.
    /// </summary>
    private readonly List<string> _autoComment = [];
    private AffectivePsychomotorViewModel _addModify;
    private List<SchoolClassesModel> _classList = [];
    private List<ClassArmsModel> _armsList = [];
    private List<AffectiveTypesModel> _affectiveList = [];
    private RadzenDataGrid<StudentDetailsModel> _psychomotorGrid;
    private RadzenDataGrid<PsychViewModel> _psychDataGrid;
    /// <summary>
    /// Ensures OnAfterRenderAsync expands the first student row once instead of on every render.
    /// </summary>
    private bool _processed;
    /// <summary>
    /// The pager index is used directly as a position in this list, so its order decides which
    /// student each page shows.
    /// </summary>
    private List<StudentDetailsModel> _allClassStudents = [];
    private StudentId _currentStudentId;
    private ClassId _classId;
    /// <summary>
    /// Assigned in OnInitializedAsync before any CurrentStudentId is set there, because the
    /// setter's UpdateAutoComment iterates it.
    /// </summary>
    private List<PrincipalTeachersCommentModel> _autoCommentList;

    /// <summary>
    /// The setter has a side effect: it calls UpdateAutoComment, which looks the id up in
    /// _allClassStudents, so fill that list before assigning; an id not in the list leaves
    /// _autoComment unchanged.
    /// </summary>
    private StudentId CurrentStudentId
    {
        get => _currentStudentId;
        set
        {
            _currentStudentId = value;
            UpdateAutoComment();
        }
    }

    [Parameter]
    public AffectivePsychId Id { get; set; }

    /// <summary>
    /// Queries by StudentId alone. Each affective type becomes one row, and a stored rating is
    /// attached where its AffectivePsychId matches. Example: types A, B and C with stored ratings
    /// for A and C give a B row with a null Rating, which SaveAffective will reject until it is
    /// chosen.
    /// </summary>
    private async Task Load()
    {
        AffectivePsychMotorModel? affective = await PsychologyDb.SelectOne(p => p.StudentId == CurrentStudentId);
        if (affective == null)
        {
            _addModify = new AffectivePsychomotorViewModel
            {
                ClassTeacherComment = string.Empty,
                StudentId = CurrentStudentId,
                PrincipalComment = string.Empty,
                AffectivePsych = _affectiveList.Select(p => new PsychViewModel
                {
                    AffectivePsychId = p.Id,
                    Name = _affectiveList.FirstOrDefault(q => q.Id == p.Id)?.Name ?? string.Empty,
                    Group = _affectiveList.FirstOrDefault(q => q.Id == p.Id)?.Group ?? string.Empty
                }).ToList()
            };
        }
        else
        {
            _addModify = new AffectivePsychomotorViewModel
            {
                StudentId = CurrentStudentId,
                ClassTeacherComment = affective.ClassTeacherComment,
                PrincipalComment = affective.PrincipalComment,
                AffectivePsych = _affectiveList.Select(o => new PsychViewModel
                {
                    Name = o.Name,
                    Group = o.Group,
                    AffectivePsychId = affective.AffectivePsych.FirstOrDefault(p => p.AffectivePsychId == o.Id)?.AffectivePsychId ??
                                       o.Id,
                    Rating = affective.AffectivePsych.FirstOrDefault(p => p.AffectivePsychId == o.Id)?.Rating
                }).ToList()
            };
        }

        // Load also runs from the pager callback and after a save, so it forces a re-render
        // itself.
        await InvokeAsync(StateHasChanged);
    }

    protected override async Task OnInitializedAsync()
    {
        // Users without the PrincipalTeacher role get no data loaded, and _addModify stays null.
        if (!SessionVariables.Roles().Contains(ApplicationRoles.Roles.PrincipalTeacher))
        {
            return;
        }

        List<PrincipalTeachersCommentModel> response =
            await AutoCommentsDb.Select(
                 p => p.CommentType == StaffCommentType.ClassTeacher || p.CommentType == StaffCommentType.Addendum);
        _autoCommentList = response;

        List<SchoolClassesModel>  classList = await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        _classList = classList;
        List<ClassArmsModel> armsList = await ArmsDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        _armsList = armsList;
        List<AffectiveTypesModel>  affectiveList = await AffectiveDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        _affectiveList = affectiveList;

        // An empty local list triggers an awaited affective sync before continuing; _affectiveList
        // keeps the values read above.
        if (_affectiveList.Count <= 0)
        {
            await Sync.SynchroniseAffective();
        }

        // SafeFireAndForget starts the psychomotor sync without waiting for it, so page loading
        // continues in parallel.
        Sync.SynchronisePsychomotor().SafeFireAndForget();

        // Edit mode: the student list holds only the record's student, found through the record's
        // StudentId.
        if (Id != AffectivePsychId.Empty)
        {
            AffectivePsychMotorModel? affective = await PsychologyDb.SelectOne(p => p.Id == Id);
            if (affective != null)
            {
                // This value is replaced below by the first student's CurrentClassId once the
                // student list is set.
                _classId = affective.ClassId;
                List<StudentDetailsModel>  allClassStudents =
                    await StudentDb.Select(p => p.Id == affective.StudentId);
                _allClassStudents = allClassStudents;
                CurrentStudentId = affective.StudentId;
            }
        }
        else
        {
            ClassTeacherModel? classTeacher = await ClassTeacherDb.SelectOne(p => p.TeacherId == SessionVariables.UserId);
            if (classTeacher != null)
            {
                // Only records for the current session, term and teacher's class that already have
                // a non-blank class teacher remark count as done. Students matching one of them
                // are dropped below, leaving those still to be remarked.
                List<AffectivePsychMotorModel> allAffective = (await PsychologyDb.Select(p => p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId && p.ClassId == classTeacher.ClassId)).Where(p=>!string.IsNullOrWhiteSpace(p.ClassTeacherComment)).ToList();
                // Gathers the listed property selectors and passes them to StudentDb.Include
                // together with the class-and-arm filter.
                List<Expression<Func<StudentDetailsModel, object>>> includes = Functions.GetIncludes<StudentDetailsModel>(p => p.Id, p => p.Firstname, p => p.Surname, p => p.Othernames, p => p.CurrentClassId, p => p.ClassArmId, p => p.Gender);
                List<StudentDetailsModel>  allClassStudents =
                    await StudentDb.Include(p => p.CurrentClassId == classTeacher.ClassId && p.ClassArmId == classTeacher.ClassArmId, includes);
                _allClassStudents = allClassStudents.Where(p => !allAffective.Exists(q => q.StudentId == p.Id)).ToList();
                // The first remaining student becomes current; when every student is done,
                // StudentId.Empty is used.
                CurrentStudentId = _allClassStudents.FirstOrDefault()?.Id ?? StudentId.Empty;
            }
        }

        // An empty student list gives ClassId.Empty, which a later insert stores as the record's
        // class.
        _classId = _allClassStudents.FirstOrDefault()?.CurrentClassId ?? ClassId.Empty;
        await Load();
        _isVisible = true;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Waits until the grid reference exists, the view model has rating rows and at least one
        // student is listed. Only then does it expand the first student's row and set _processed.
        if (!_processed && _psychomotorGrid != null && _addModify is { AffectivePsych.Count: >0 } && _allClassStudents.Count > 0)
        {
            await _psychomotorGrid.ExpandRow(_allClassStudents[0]);
            _processed = true;
        }
    }


    [Inject]
    private DialogService DialogService { get; set; }

    [Inject]
    private UserLocalData SessionVariables { get; set; }

    [Inject]
    private IClientServerSynchronise Sync { get; set; }


    [Inject]
    private ILocalDataAccess<PrincipalTeachersCommentModel> AutoCommentsDb { get; set; }

    [Inject]
    private ILocalDataAccess<AffectiveTypesModel> AffectiveDb { get; set; }

    [Inject]
    private ILocalDataAccess<AffectivePsychMotorModel> PsychologyDb { get; set; }

    [Inject]
    private ILocalDataAccess<ClassTeacherModel> ClassTeacherDb { get; set; }

    [Inject]
    private ILocalDataAccess<StudentDetailsModel> StudentDb { get; set; }

    [Inject]
    private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; }

    [Inject]
    private ILocalDataAccess<ClassArmsModel> ArmsDb { get; set; }


    /// <summary>
    /// Forces every group row in the grid to render expanded.
    /// </summary>
    private static void GroupRowRender(GroupRowRenderEventArgs args)
    {
        args.Expanded = true;
    }

    /// <summary>
    /// Runs only on the first render, so the Group grouping is added once and not stacked on each
    /// re-render.
    /// </summary>
    private void Render(DataGridRenderEventArgs<PsychViewModel> args)
    {
        if (!args.FirstRender)
        {
            return;
        }

        args.Grid.Groups.Add(new GroupDescriptor { Title = "Group", SortOrder = SortOrder.Descending, Property = "Group" });

        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Form state for one student, filled by Load and read by SaveAffective.
    /// </summary>
    public class AffectivePsychomotorViewModel
    {
        public StudentId StudentId { get; set; }
        public string ClassTeacherComment { get; set; } = string.Empty;
        public string PrincipalComment { get; set; } = string.Empty;
        /// <summary>
        /// Init-only, so the list instance is fixed at construction; AffectiveChosen edits its
        /// elements in place.
        /// </summary>
        public List<PsychViewModel> AffectivePsych { get; init; } =[];
    }


    public class PsychViewModel
    {
        public AffectiveId AffectivePsychId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Group { get; set; } = string.Empty;
        public AffectivePsychModel.RatingsKeyEnum? Rating { get; set; }
    }

    /// <summary>
    /// Pairs an optional rating value with a short display label.
    /// </summary>
    public class RatingClass
    {
        public AffectivePsychModel.RatingsKeyEnum? Rating { get; set; }
        public string Shortname { get; set; } = string.Empty;
    }

    private void RowRender(RowRenderEventArgs<StudentDetailsModel> obj)
    {
    }


    /// <summary>
    /// Case-sensitive replacement of bracketed pronoun tokens. Any gender other than Male takes the
    /// female forms. Example: "[He] helps [his] classmates" becomes "He helps his classmates" for a
    /// male student and "She helps her classmates" otherwise.
    /// </summary>
    private void UpdateAutoComment()
    {
        StudentDetailsModel? student = _allClassStudents.FirstOrDefault(p=>p.Id == CurrentStudentId);
        if (student == null)
        {
            return;
        }

        _autoComment.Clear();

        foreach (PrincipalTeachersCommentModel comment in _autoCommentList)
        {
            if (student.Gender == Gender.Male)
            {
                string male = comment.Comment.Replace("[He]", "He").Replace("[he]", "he").Replace("[His]", "His")
                    .Replace("[his]", "his").Replace("[him]", "him").Replace("[himself]", "himself");
                _autoComment.Add(male);
            }
            else
            {
                string female = comment.Comment.Replace("[He]", "She").Replace("[he]", "she").Replace("[His]", "Her")
                    .Replace("[his]", "her").Replace("[him]", "her").Replace("[himself]", "herself");
                _autoComment.Add(female);
            }
        }
    }

    /// <summary>
    /// Treats each page as one student, using PageIndex as a position in _allClassStudents; an
    /// index beyond the list throws before Load runs.
    /// </summary>
    async Task Callback(PagerEventArgs obj)
    {
        CurrentStudentId = _allClassStudents[obj.PageIndex]?.Id ?? StudentId.Empty;
        await Load();
        await _psychomotorGrid.ExpandRows(_allClassStudents);
    }

    private async Task SaveAffective()
    {
        // Checks run in order, remark first and then ratings. Each failure sends an alert through
        // the messenger and returns without saving anything.
        if (string.IsNullOrWhiteSpace(_addModify.ClassTeacherComment))
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel {
                Title = "Empty Remark", Message = "Class Teacher Remarks cannot be empty", OkText = "Ok" });
            return;
        }
        if (_addModify.AffectivePsych.Exists(p=>p.Rating == null))
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel {
                Title = "Unselected Rating", Message = "All Affective Ratings must be selected", OkText = "Ok" });
            return;
        }

        // An empty student id skips saving and all messages.
        if (_addModify.StudentId != StudentId.Empty)
        {
            if (Id !=AffectivePsychId.Empty)
            {
                AffectivePsychMotorModel? affectiveSelect = await PsychologyDb.SelectOne(p => p.Id == Id);
                if (affectiveSelect == null)
                {
                    return;
                }

                // Edit copies the stored record with `with`, replacing the remark, ratings,
                // LastModified and ClassId and keeping every other field. The check above has
                // rejected null ratings, so Rating!.Value cannot be null here.
                AffectivePsychMotorModel affective = affectiveSelect with
                {
                    ClassTeacherComment = _addModify.ClassTeacherComment,
                    AffectivePsych = _addModify.AffectivePsych.Select(p => new AffectivePsychModel
                    {
                        AffectivePsychId = p.AffectivePsychId, Rating = p.Rating!.Value
                    }).ToList(),
                    LastModified = new DateTimeOffset(),
                    ClassId = _classId
                };
                affectiveSelect = affective;
                await PsychologyDb.Update(affectiveSelect);
            }
            else
            {
                // A new record takes its license, user, session and term from SessionVariables and
                // gets a freshly generated id.
                AffectivePsychMotorModel affective = new AffectivePsychMotorModel
                {
                    Id = AffectivePsychId.New(),
                    StudentId = _addModify.StudentId,
                    LicenseId = SessionVariables.LicenseId,
                    ClassId = _classId,
                    ClassTeacherComment = _addModify.ClassTeacherComment,
                    PostedBy = SessionVariables.UserId,
                    SessionId = SessionVariables.SessionId,
                    TermId = SessionVariables.TermId,
                    LastModified = new DateTimeOffset(),
                    Posted = DateTime.UtcNow,
                    AffectivePsych = _addModify.AffectivePsych.Select(p => new AffectivePsychModel
                    {
                        AffectivePsychId = p.AffectivePsychId, Rating = p.Rating!.Value
                    }).ToList()
                };
                await PsychologyDb.Insert(affective);
            }

            // Server sync only starts when the session reports internet; otherwise the change
            // stays local.
            if (SessionVariables.IsInternetAvailable)
            {
                Sync.SynchroniseAffective().SafeFireAndForget();
                Sync.SynchronisePsychomotor().SafeFireAndForget();
            }

            WeakReferenceMessenger.Default.Send(new SuccessfulActionModel {
                IsActionSuccessful = true});
            // Clears the form. In add mode, Load then rebuilds it for the same CurrentStudentId
            // and finds the record just inserted.
            _addModify = new AffectivePsychomotorViewModel();
            WeakReferenceMessenger.Default.Send(new NotificationMessage
            {
                Summary = Id != AffectivePsychId.Empty ? "Psychomotor Modification" : "Psychomotor Posted Successfully",
                Detail = $"Affective Psychomotor {(Id != AffectivePsychId.Empty ? "Modified" : "Added")} successfully",
                Severity = NotificationSeverity.Success,
                CloseOnClick = true,
                Duration = 4000
            });
            // Editing closes the dialog after the save, while adding stays open on the reloaded
            // form.
            if (Id != AffectivePsychId.Empty)
            {
                DialogService.Close();
            }
            else
            {
                await Load();
            }
        }
    }

    /// <summary>
    /// FindIndex returns -1 for an unknown id, and indexing with -1 throws
    /// ArgumentOutOfRangeException, so the id must come from a row of _addModify.AffectivePsych.
    /// </summary>
    void AffectiveChosen(AffectiveId affectivePsychId, AffectivePsychModel.RatingsKeyEnum rating)
    {
        int index = _addModify.AffectivePsych.FindIndex(p => p.AffectivePsychId == affectivePsychId) ;
        _addModify.AffectivePsych[index].Rating = rating;
    }
}
