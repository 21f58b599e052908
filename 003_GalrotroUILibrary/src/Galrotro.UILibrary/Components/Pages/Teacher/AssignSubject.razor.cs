/*
 * Builds the class and subject pairs that can still be given to a teacher, shows a chosen staff
 * member's current pairs, and saves the edited selection to the server. On load it reads active
 * staff and the current session and term's assignments from local stores, then PrepareTemplate
 * pairs each class with the subjects its class type allows, leaving out pairs any teacher already
 * holds. Choosing a staff member copies that teacher's stored pairs into the selected list.
 * SaveChanges sends that list as the teacher's full assignment, and on success synchronises local
 * data and rebuilds the available list. Both lists are sorted by class name, then subject name,
 * through their property setters.
 */
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System.Linq;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Teacher;

/// <summary>
/// Assign Subjects to Staff/Teacher
/// </summary>
[Authorize]
[Route("/Teacher/AssignSubject")]
public partial class AssignSubject
{
    #region Method<-Class
    /// <summary>
    /// Subject Display Model
    /// </summary>
    public class SubjectTeacherViewModel
    {
        /// <summary>
        /// Subject Id
        /// </summary>
        public SubjectId SubjectId { get; set; }
        /// <summary>
        /// Class Id
        /// </summary>
        public ClassId ClassId { get; set; }
        /// <summary>
        /// Class Name
        /// </summary>
        public string ClassName { get; set; } = string.Empty;

        /// <summary>
        /// Subject Name
        /// </summary>
        public string SubjectName { get; set; } = string.Empty;
    }
    #endregion

    #region Dependency Injections
    [Inject]
    private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; } = default!;
    [Inject]
    private ILocalDataAccess<SubjectModel> SubjectDb { get; set; } = default!;
    [Inject]
    private ILocalDataAccess<StaffModel> StaffDb { get; set; } = default!;
    [Inject]
    private ILocalDataAccess<TeachersSubjectModel> TeacherSubjectDb { get; set; } = default!;
    [Inject]
    private IClientServerSynchronization Sync { get; set; } = default!;
    [Inject]
    private IHttpClientService HttpClient { get; set; } = default!;
    [Inject]
    private UserLocalData SessionVariables { get; set; } = default!;

    #endregion
    #region Variables

    /// <summary>
    /// Active staff other than the admin account; stays empty when the query returns none.
    /// </summary>
    private List<StaffModel> _teachers = [];
    /// <summary>
    /// Assignment records for the current session and term. PrepareTemplate clears and refills it
    /// in place because the field is readonly.
    /// </summary>
    private readonly List<TeachersSubjectModel> _alreadyAssignedSubjects = [];
    private List<SchoolClassesModel> _allClasses = [];
    private List<SubjectModel> _allSubjects = [];
    /// <summary>
    /// Class ids sorted by class name; a pair's position in this list is its class sort key.
    /// Subject ids below play the same role for subjects.
    /// </summary>
    private List<ClassId> _classIdsByName = [];
    private List<SubjectId> _subjectIds = [];

    /// <summary>
    /// Backing fields for SelectedTeacherSubjects and AvailableSubject; _target has no initial
    /// value, so it is null until its setter runs.
    /// </summary>
    private IEnumerable<TeacherSubject> _target;
    private IEnumerable<TeacherSubject> _source;
    private List<TeachersSubjectModel> _allTeacherSubjects = [];

    /// <summary>
    /// Id of the staff member whose assignments are shown and saved.
    /// </summary>
    private UserId _selectedStaff;
    #endregion

    #region Properties

    /// <summary>
    /// The setter turns null into an empty sequence and sorts by class-name position, then
    /// subject-name position. The sort is deferred and reads the index lists when enumerated, so a
    /// later PrepareTemplate changes the order. An id missing from a list gets IndexOf -1 and sorts
    /// first: with classes named A and B, a pair for an unlisted class comes before both.
    /// </summary>
    IEnumerable<TeacherSubject> SelectedTeacherSubjects
    {
        get => _target;
        set
        {
            // Lists and LINQ sequences compare by reference here, so any new sequence, even one
            // with the same items, is accepted and sorted.
            if (!Equals(_target, value))
                _target = value is null ? [] :
                    value.OrderBy(p => _classIdsByName.IndexOf(p.ClassId))
                    .ThenBy(p => _subjectIds.IndexOf(p.SubjectId));
        }
    }

    /// <summary>
    /// Same null handling and two-level sort as SelectedTeacherSubjects, applied to the pairs still
    /// open for assignment.
    /// </summary>
    IEnumerable<TeacherSubject> AvailableSubject
    {
        get => _source;
        set
        {
            if (!Equals(_source, value))
                _source = value is null ? [] :
                    value.OrderBy(p => _classIdsByName.IndexOf(p.ClassId))
                    .ThenBy(p => _subjectIds.IndexOf(p.SubjectId));
        }
    }

    #endregion
    #region Functions

    /// <summary>
    /// Prepare available subjects
    /// </summary>
    /// <returns></returns>
    private async Task PrepareTemplate()
    {
        // Reads the assignments again instead of reusing _allTeacherSubjects, so after a save the
        // list reflects the synchronised data.
        List<TeachersSubjectModel> assignedSubjects = await TeacherSubjectDb.Select(p => p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId);
        _allTeacherSubjects = assignedSubjects;

        _alreadyAssignedSubjects.Clear();
        if (assignedSubjects.Count > 0)
            _alreadyAssignedSubjects.AddRange(assignedSubjects);



        List<SchoolClassesModel> classModels = await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        _allClasses = classModels;

        List<SubjectModel> subjects = await SubjectDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        _allSubjects = subjects;
        // Sort keys are built before any pair is created, so the setters and the final sort use
        // this license's classes and subjects.
        _classIdsByName = _allClasses.OrderBy(p => p.ClassName).Select(p => p.Id).ToList();
        _subjectIds = _allSubjects.OrderBy(p => p.SubjectName).Select(p => p.Id).ToList();
        List<TeacherSubject> _availableSubjects = [];

        // Each class gets one pair per subject whose category matches its class type or is Both;
        // an unlisted class type gets only Both subjects. For example, a Primary class with Maths
        // (Both) and Biology (SeniorSecondary) yields only Maths.
        foreach (SchoolClassesModel c in _allClasses)
        {
            IEnumerable<SubjectModel> subs = c.ClassType switch
            {
                SchoolClassesModel.ClassTypeEnum.Primary => _allSubjects.Where(p => p.SubjectCategory is SubjectModel.Category.Both or SubjectModel.Category.Primary),
                SchoolClassesModel.ClassTypeEnum.JuniorSecondary => _allSubjects.Where(p => p.SubjectCategory is SubjectModel.Category.JuniorSecondary or SubjectModel.Category.Both),
                SchoolClassesModel.ClassTypeEnum.SeniorSecondary => _allSubjects.Where(p => p.SubjectCategory is SubjectModel.Category.Both or SubjectModel.Category.SeniorSecondary),
                SchoolClassesModel.ClassTypeEnum.UpperPrimary => _allSubjects.Where(p => p.SubjectCategory is SubjectModel.Category.Both or SubjectModel.Category.UpperPrimary),
                SchoolClassesModel.ClassTypeEnum.PreSecondary => _allSubjects.Where(p => p.SubjectCategory is SubjectModel.Category.Both or SubjectModel.Category.PreSecondary),
                _ => _allSubjects.Where(p => p.SubjectCategory is SubjectModel.Category.Both),
            };

            // A pair is dropped if any teacher's record for this session and term already lists
            // that class and subject, so pairs held by the chosen teacher appear only in the
            // selected list.
            _availableSubjects.AddRange(subs.Where(s => !_alreadyAssignedSubjects.Exists(p => p.Subjects.Exists(q => q.ClassId == c.Id && q.SubjectId == s.Id))).Select(s => new TeacherSubject { SubjectId = s.Id, ClassId = c.Id }));
        }


        // Assigning through the property sorts again by the same keys, so the order is unchanged.
        AvailableSubject = _availableSubjects.OrderBy(p => _classIdsByName.IndexOf(p.ClassId))
                    .ThenBy(p => _subjectIds.IndexOf(p.SubjectId));
    }
    #endregion
    #region Methods

    /// <inheritdoc/>
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        // Excludes inactive accounts and the admin id so only assignable staff are listed.
        List<StaffModel> stf = await StaffDb.Select(p => p.IsAccountActive == true && p.Id != SessionVariables.AdminId);
        if (stf.Count > 0)
            _teachers = stf;

        // Same query that PrepareTemplate runs next, which overwrites _allTeacherSubjects with its
        // own result.
        List<TeachersSubjectModel> available = await TeacherSubjectDb.Select(p => p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId);
        _allTeacherSubjects = available;

        await PrepareTemplate();
    }

    /// <summary>
    /// Staff Id Selector
    /// </summary>
    private void StaffSelectorChanged()
    {
        // Takes the first record for this teacher in the current session and term; none means the
        // teacher has no pairs yet and the selected list is emptied.
        TeachersSubjectModel? teacherSubjects = _alreadyAssignedSubjects.FirstOrDefault(p => p.TeacherId == _selectedStaff);
        if (teacherSubjects is null)
        {
            SelectedTeacherSubjects = [];
            return;
        }

        //Why projection? because we do not wnat teacherSubjects object altered, So make new list from subjects & set target based on that.
        List<TeacherSubject> targets = teacherSubjects.Subjects.Select(s => new TeacherSubject
        {
            ClassId = s.ClassId,
            SubjectId = s.SubjectId
        }).ToList();

        // The property setter sorts again by class-name position, so this ClassId ordering only
        // survives as a tie-breaker it overrides.
        SelectedTeacherSubjects = targets.OrderBy(p => p.ClassId).ThenBy(p => _subjectIds.IndexOf(p.SubjectId));
    }

    /// <summary>
    /// Save all modifications
    /// </summary>
    /// <returns></returns>
    private async Task SaveChanges()
    {
        // New copies of the selected pairs; this list becomes the teacher's complete subject set,
        // replacing whatever was stored.
        List<TeacherSubject> teacherSubjectModels = [];

        teacherSubjectModels.AddRange(_target.Select(s => new TeacherSubject
        {
            SubjectId = s.SubjectId,
            ClassId = s.ClassId
        }));

        // Reuses the teacher's existing record so its other fields are kept; otherwise a new one
        // is stamped with the current time, license, session and term.
        TeachersSubjectModel? selectedTeacher = _alreadyAssignedSubjects.FirstOrDefault(p => p.TeacherId == _selectedStaff);
        if (selectedTeacher is null)
        {
            selectedTeacher = new TeachersSubjectModel
            {
                Added = DateTime.Now,
                LicenseId = SessionVariables.LicenseId,
                SessionId = SessionVariables.SessionId,
                TermId = SessionVariables.TermId,
                TeacherId = _selectedStaff
            };
        }

        // The with expression makes a copy, so the cached record in _alreadyAssignedSubjects keeps
        // its old Subjects.
        selectedTeacher = selectedTeacher with { Subjects = teacherSubjectModels };

        // Each of the three outcomes below sends a matching ShowLoader false once the request has
        // ended.
        WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = true });

        // The token cancels the request after two minutes.
        CancellationToken cancellation = new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;
        QueryMessage? response = await HttpClient.HttpClientQuery<QueryMessage>(selectedTeacher, "Teacher", "AssignSubject", cancellation);

        // A null response is reported as a connection failure.
        if (response is null)
        {
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel
            {
                Message = "Error connecting to server",
                AllowClose = true,
                AlertStyle = Radzen.AlertStyle.Info,
                Variant = Radzen.Variant.Filled
            });
            WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = false });
        }
        else
        {
            // A non-success response shows the server's message in Info style and leaves local
            // data and both lists as they were.
            if (response.StatusCode != QueryMessage.Status.Success)
            {
                WeakReferenceMessenger.Default.Send(new AlertDisplayModel
                {
                    Message = response.Message,
                    AllowClose = true,
                    AlertStyle = Radzen.AlertStyle.Info,
                    Variant = Radzen.Variant.Filled
                });
                WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = false });
            }
            else
            {
                //Sync 
                await Sync.SynchroniseTeacherSubject(SessionVariables.UserId);

                //refresh available subjects
                await PrepareTemplate();

                // Reached only after the sync and then PrepareTemplate, which re-reads
                // TeacherSubjectDb, have finished, so the rebuilt available list reflects what the
                // sync stored.
                WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = false });

                // The success alert shows the server's own message.
                WeakReferenceMessenger.Default.Send(new AlertDisplayModel
                {
                    Message = response.Message,
                    AllowClose = true,
                    AlertStyle = Radzen.AlertStyle.Success,
                    Variant = Radzen.Variant.Filled
                });
            }
        }
    }
    #endregion
}
