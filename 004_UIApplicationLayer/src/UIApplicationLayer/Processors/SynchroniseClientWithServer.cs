/*
 * Brings the local stores in line with the server, mostly by pulling data down, and reports
 * progress to whoever listens on the default WeakReferenceMessenger. StartUpSync is the entry
 * point: it takes a process-wide lock, runs a fixed set of basic sync steps, and adds the rest
 * only once the session has a school session and term. Each step is either a method here or one on
 * the injected IClientServerSynchronise. Each step's exception is caught, so one failing step does
 * not stop the others. ClearAndReSync empties collections according to the user's roles and then
 * starts StartUpSync again without awaiting it.
 */
using AsyncAwaitBestPractices;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonLibrary.Models.ApplicationRoles;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Models;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace UIApplicationLayer.Processors;

public partial class SynchroniseClientWithServer(
    ILocalDataAccess<StudentSubjectModel> studentSubjectDb,
    ILocalDataAccess<TheoryQuestionModel> theoryQuestionDb,
    ILocalDataAccess<QuestionModel> questionDb,
    ILocalDataAccess<ExaminationModel> examDb,
    ILocalDataAccess<EncryptExaminationModel> encryptExamDb,
    ILocalDataAccess<SchoolSessionModel> sessionDb,
    ILocalDataAccess<ModerationTeamModel> moderatorDb,
    ILocalDataAccess<ModerateExamModel> moderatorExamDb,
    ILocalDataAccess<ObjectiveQuestionModerationModel> moderatorQnsDb,
    ILocalDataAccess<UserRolesModel> roleDb,
    ILocalDataAccess<TermModel> termDb,
    ILocalDataAccess<AffectivePsychMotorModel> psychomotorDb,
    ILocalDataAccess<StudentAssessmentModel> studentAssessmentDb,
    ILocalDataAccess<SchoolFeeModel> schoolFeeDb,
    ILocalDataAccess<StudentSchoolFeesModel> studentFeeDb,
    ILocalDataAccess<StudentDetailsModel> studentDetailsModelDb,
    ILocalDataAccess<AddStudentDto> tempStudentDb,
    ILocalDataAccess<PaymentReceiptDto> tempSchoolFeeReceiptDb,
    IClientServerSynchronise sync2,
    UserLocalData sessionVariables,
    IHttpClientService httpClient,
    ILocalDataAccess<RegistrationNumberModel> regDb,
    ILocalDataAccess<TeachersSubjectModel> teacherDb,
    ILocalDataAccess<SchoolSettingsModel> settingsDb,
    ILocalDataAccess<PrincipalTeachersCommentModel> autoCommentDb) : IClientServerSynchronization
{

    private readonly ILocalDataAccess<StudentSubjectModel> _studentSubjectDb = studentSubjectDb;
    private readonly ILocalDataAccess<TheoryQuestionModel> _theoryQuestionDb = theoryQuestionDb;
    private readonly ILocalDataAccess<QuestionModel> _questionDb = questionDb;
    private readonly ILocalDataAccess<ExaminationModel> _examDb = examDb;
    private readonly ILocalDataAccess<EncryptExaminationModel> _encryptExamDb = encryptExamDb;
    private readonly ILocalDataAccess<SchoolSessionModel> _sessionDb = sessionDb;
    private readonly ILocalDataAccess<ModerationTeamModel> _moderatorDb = moderatorDb;
    private readonly ILocalDataAccess<ModerateExamModel> _moderatorExamDb = moderatorExamDb;
    private readonly ILocalDataAccess<ObjectiveQuestionModerationModel> _moderatorQnsDb = moderatorQnsDb;
    private readonly ILocalDataAccess<UserRolesModel> _roleDb = roleDb;
    private readonly ILocalDataAccess<TermModel> _termDb = termDb;
    private readonly ILocalDataAccess<AffectivePsychMotorModel> _psychomotorDb = psychomotorDb;
    private readonly ILocalDataAccess<StudentAssessmentModel> _studentAssessmentDb = studentAssessmentDb;
    private readonly ILocalDataAccess<SchoolFeeModel> _schoolFeeDb = schoolFeeDb;
    private readonly ILocalDataAccess<StudentSchoolFeesModel> _studentFeeDb = studentFeeDb;
    private readonly ILocalDataAccess<StudentDetailsModel> _studentDetailsModelDb = studentDetailsModelDb;
    private readonly ILocalDataAccess<AddStudentDto> _tempStudentDb = tempStudentDb;
    private readonly ILocalDataAccess<PaymentReceiptDto> _tempSchoolFeeReceiptDb = tempSchoolFeeReceiptDb;

    /// <summary>
    /// Supplies most of the sync steps; the ones defined in this class handle roles, settings,
    /// questions and a few others.
    /// </summary>
    private readonly IClientServerSynchronise _sync2 = sync2;
    /// <summary>
    /// Session state read by StartUpSync to decide which steps run, and by SynchroniseRole,
    /// SynchroniseQuestion and ClearAndReSync for user, licence and roles.
    /// </summary>
    private readonly UserLocalData _sessionVariables = sessionVariables;
    private readonly IHttpClientService _httpClient = httpClient;
    private readonly ILocalDataAccess<RegistrationNumberModel> _regDb = regDb;
    private readonly ILocalDataAccess<TeachersSubjectModel> _teacherDb = teacherDb;
    private readonly ILocalDataAccess<SchoolSettingsModel> _settingsDb = settingsDb;
    private readonly ILocalDataAccess<PrincipalTeachersCommentModel> _autoCommentDb = autoCommentDb;

    /// <summary>
    /// Static, so one lock covers every instance in the process, not just this object.
    /// </summary>
    private static readonly SemaphoreSlim SemaphoreSlimSync = new(1,1);
    private static readonly SemaphoreSlim SemaphoreSlim = new(1,1);
    public async Task StartUpSync(bool showProgress = false)
    {
        // A sync asked for while another runs (as ClearAndReSync asks, from inside one) runs after it, however long it takes.
        await SemaphoreSlimSync.WaitAsync();

        // These steps run on every sync, even before a session and term are chosen.
        Dictionary<string, Func<Task>> listOfDefaultTask = new()
        {
            { "School Setting", SynchroniseSchoolSettings },
            { "Auto Comments", SyncPrincipalTeachersComment },
            { "User Role", SynchroniseRole },
            { "Session", SynchroniseSession },
            { "Terms", SynchroniseTerm },
            { "Classes", _sync2.SynchroniseClass },
            { "Class Arms", _sync2.SynchroniseClassArm },
            { "Departments", _sync2.SynchroniseDepartment },
            { "Subjects", _sync2.SynchroniseSubject },
            { "School Details", _sync2.SynchroniseSchoolDetails },
        };

        // These steps depend on a chosen session and term and are appended only when both are set.
        Dictionary<string, Func<Task>> remainingTask = new()
        {
            { "Registration Number Format", SynchroniseRegistrationNumber },
            { "Units", _sync2.SynchroniseUnits },
            { "Staffs", _sync2.SynchroniseStaff },
            { "Items", _sync2.SynchroniseItems },
            { "School Fees Models", _sync2.SynchroniseSchoolFees },
            { "Stocks", _sync2.SynchroniseStock },
            { "Stock Book", _sync2.SynchroniseStockBooks },

            { "Student List", SynchroniseStudents },
            { "Affective Models", _sync2.SynchroniseAffective },
            { "Teacher's Subjects", () => SynchroniseTeacherSubject(_sessionVariables.UserId) },

            { "Moderator List", SynchroniseModerator },
            { "Objective Questions", () => SynchroniseQuestion() },
            { "Theory Questions", () => SynchroniseTheoryQuestion() },

            { "Examinations", SynchroniseExamination },
            { "Student Subjects", _sync2.SynchroniseStudentSubject },
            { "Assessment Models", _sync2.SynchroniseAssessment },

            { "Student Assessments", _sync2.SynchroniseStudentAssessment },
            { "Psychomotor Models", _sync2.SynchronisePsychomotor },

            { "Moderated Examination", SynchroniseModerationExamination },
            { "Student Fees", _sync2.SynchroniseStudentFees },
            { "Class Teacher", _sync2.SynchroniseClassTeacher },
            { "Student Sales", _sync2.SynchroniseStudentSales },

            { "Moderation Examination", SynchroniseLocalModerationExam }
        };


        if (_sessionVariables.SessionId != SessionId.Empty && _sessionVariables.TermId != TermId.Empty)
        {
            foreach (var item in remainingTask)
            {
                // Keys must stay distinct across both dictionaries, because Add throws on a
                // repeated key and this line is outside any try.
                listOfDefaultTask.Add(item.Key, item.Value);
            }
        }


        int count = 1;
        foreach (var item in listOfDefaultTask)
        {
            // Without progress reporting, steps run silently and no messages are sent.
            if(!showProgress)
            {
                try
                {
                    await item.Value();
                }
                catch (Exception)
                {
                    // as below: one failed sync neither stops the others nor keeps the lock
                }
                continue;
            }

            // SyncEnded is true only for the final step, so listeners can close their progress
            // display. With all 33 steps, that is count 33 of 33.
            var isSyncEnded = listOfDefaultTask.Count == count;
            double progress = count, total = listOfDefaultTask.Count;
            // Percent is the share of steps started so far. For example, with 33 steps, step 1
            // gives round(3.03) = 3 and step 33 gives 100.
            double percent = Math.Round(progress / total * 100);

            try
            {
                // Start is sent before the step runs and End after it, both carrying the same
                // percent and label.
                WeakReferenceMessenger.Default.Send(new SynchronizationModel
                {
                    Status = SynchronizationModel.StatusEnum.Start,
                    SyncPercent = percent,
                    SyncText = item.Key
                });

                await item.Value();

                WeakReferenceMessenger.Default.Send(new SynchronizationModel
                {
                    Status = SynchronizationModel.StatusEnum.End,
                    SyncPercent = percent,
                    SyncText = item.Key,
                    SyncEnded = isSyncEnded
                });
            }
            catch (Exception error)
            {
                // A failed step still reports its percent and SyncEnded, so a failure on the last
                // step also ends the progress display.
                WeakReferenceMessenger.Default.Send(new SynchronizationModel
                {
                    Error = error.Message,
                    Status = SynchronizationModel.StatusEnum.Error,
                    SyncPercent = percent,
                    SyncText = item.Key,
                    SyncEnded = isSyncEnded
                });
            }

            count++;
        }

        SemaphoreSlimSync.Release();
    }

    public async Task SynchroniseRole()
    {
        // The 60-second token cancels the request if the server is slow; a null result leaves the
        // stored roles as they are.
        CancellationToken cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token;
        UserRolesModel? myRoles = await _httpClient.HttpClientQueryGet<UserRolesModel>($"{_sessionVariables.UserId}", "User", "Roles", ctl: cancellationToken);

        if (myRoles != null)
        {
            await _roleDb.Update(myRoles);
            // The fetched role list is passed to the session data; the return value of that call
            // is discarded.
            _ = _sessionVariables.Roles(myRoles.Roles);
        }
    }
    public async Task SynchroniseSchoolSettings()
    {
        // Uses a 30-second timeout and an empty query string. When nothing comes back, the current
        // local settings stay in place.
        CancellationToken cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token;
        var settings = await _httpClient.HttpClientQueryGet<SchoolSettingsModel>("", "School", "QuerySettings", ctl: cancellationToken);

        if(settings != null)
        {
            await _settingsDb.Update(settings);
        }
    }







    /// <summary>
    /// Compares only the calendar fields down to whole seconds and ignores the offset. For example,
    /// 10:00:00.900+01:00 and 10:00:00.100+00:00 compare equal.
    /// </summary>
    static bool CompareDateTimeOffset(DateTimeOffset first, DateTimeOffset second)
    {
        DateTime date1 = new(first.Year, first.Month, first.Day, first.Hour, first.Minute, first.Second);
        DateTime date2 = new(second.Year, second.Month, second.Day, second.Hour, second.Minute, second.Second);

        return date1 == date2;
    }



    public async Task<bool> SynchroniseQuestion()
    {
        // A default token never cancels, so neither the upload nor the download below has a time
        // limit.
        CancellationToken cancellationToken = new CancellationToken();
        // The questions written here and not yet on the server go up first (as SynchroniseTheoryQuestion does).
        var uploads = (await _questionDb.Select(p => p.LicenseId == _sessionVariables.LicenseId && p.IsSynchronize == false)).Select(p => p.Id).ToList();
        await SynchroniseQuestion(uploads, true, cancellationToken);

        var question = await _httpClient.HttpClientQueryGet<List<QuestionModel>>
            (HttpClientServices.ModelsToController.Question,
            cancellationToken: cancellationToken);

        // A null or empty download returns false and deletes nothing locally.
        if (question?.Count > 0)
        {
            var ids = question.Select(p => p.Id).Distinct().ToList();
            // Any local copy of a downloaded question is removed before insertion, so a
            // re-download replaces rows instead of adding duplicates. Local questions absent from
            // the download are kept.
            await _questionDb.Delete(p => ids.Contains(p.Id));

            await _questionDb.InsertMany(question, "SynchroniseQuestion");

            return true;
        }

        return false;
    }







    private async Task ClearAndReSync()
    {
        // Fee collections are flushed only for Bursary or Cashier users; the collections flushed
        // next are cleared for every user.
        if (_sessionVariables.Roles().Any(p => p is Roles.Bursary or Roles.Cashier))
        {
            await _schoolFeeDb.FlushCollection();
            await _studentFeeDb.FlushCollection();
        }

        await _questionDb.FlushCollection();
        await _teacherDb.FlushCollection();
        await _examDb.FlushCollection();
        await _moderatorExamDb.FlushCollection();
        await _moderatorQnsDb.FlushCollection();

        // Roles() is evaluated again for each check, so each condition reads the roles held at
        // that moment.
        if (_sessionVariables.Roles().Contains(Roles.Teacher))
        {
            await _studentAssessmentDb.FlushCollection();
            await _teacherDb.FlushCollection();
        }

        if (_sessionVariables.Roles().Contains(Roles.ClassTeacher))
        {
            await _psychomotorDb.FlushCollection();
            await _studentSubjectDb.FlushCollection();
        }

        // Not awaited, so this method returns before the new sync starts. If a sync is already
        // running, the new one waits on the lock.
        StartUpSync().SafeFireAndForget();
    }
}
