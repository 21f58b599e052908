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

    private readonly IClientServerSynchronise _sync2 = sync2;
    private readonly UserLocalData _sessionVariables = sessionVariables;
    private readonly IHttpClientService _httpClient = httpClient;
    private readonly ILocalDataAccess<RegistrationNumberModel> _regDb = regDb;
    private readonly ILocalDataAccess<TeachersSubjectModel> _teacherDb = teacherDb;
    private readonly ILocalDataAccess<SchoolSettingsModel> _settingsDb = settingsDb;
    private readonly ILocalDataAccess<PrincipalTeachersCommentModel> _autoCommentDb = autoCommentDb;

    private static readonly SemaphoreSlim SemaphoreSlimSync = new(1,1);
    private static readonly SemaphoreSlim SemaphoreSlim = new(1,1);
    public async Task StartUpSync(bool showProgress = false)
    {
        bool result = await SemaphoreSlimSync.WaitAsync(TimeSpan.FromSeconds(10));
        if (!result) return;

        Dictionary<string, Task> listOfDefaultTask = new()
        {
            { "School Setting", SynchroniseSchoolSettings() },
            { "Auto Comments", SyncPrincipalTeachersComment() },
            { "User Role", SynchroniseRole() },
            { "Session", SynchroniseSession() },
            { "Terms", SynchroniseTerm() },
            { "Classes", _sync2.SynchroniseClass() },
            { "Class Arms", _sync2.SynchroniseClassArm() },
            { "Departments", _sync2.SynchroniseDepartment() },
            { "Subjects", _sync2.SynchroniseSubject() },
            { "School Details", _sync2.SynchroniseSchoolDetails() },
        };

        Dictionary<string, Task> remainingTask = new()
        {
            { "Registration Number Format", SynchroniseRegistrationNumber() },
            { "Units", _sync2.SynchroniseUnits() },
            { "Staffs", _sync2.SynchroniseStaff() },
            { "Items", _sync2.SynchroniseItems() },
            { "School Fees Models", _sync2.SynchroniseSchoolFees() },
            { "Stocks", _sync2.SynchroniseStock() },
            { "Stock Book", _sync2.SynchroniseStockBooks() },

            { "Student List", SynchroniseStudents() },
            { "Affective Models", _sync2.SynchroniseAffective() },
            { "Teacher's Subjects", SynchroniseTeacherSubject(_sessionVariables.UserId) },

            { "Moderator List", SynchroniseModerator() },
            { "Objective Questions", (Task)SynchroniseQuestion() },
            { "Theory Questions", (Task)SynchroniseTheoryQuestion() },

            { "Examinations", SynchroniseExamination() },
            { "Student Subjects", _sync2.SynchroniseStudentSubject() },
            { "Assessment Models", _sync2.SynchroniseAssessment() },

            { "Student Assessments", _sync2.SynchroniseStudentAssessment() },
            { "Psychomotor Models", _sync2.SynchronisePsychomotor() },

            { "Moderated Examination", SynchroniseModerationExamination() },
            { "Student Fees", _sync2.SynchroniseStudentFees() },
            { "Class Teacher", _sync2.SynchroniseClassTeacher() },
            { "Student Sales", _sync2.SynchroniseStudentSales() },

            { "Moderation Examination", SynchroniseLocalModerationExam() }
        };


        if (_sessionVariables.SessionId != SessionId.Empty && _sessionVariables.TermId != TermId.Empty)
        {
            foreach (var item in remainingTask)
            {
                listOfDefaultTask.Add(item.Key, item.Value);
            }
        }


        int count = 1;
        foreach (var item in listOfDefaultTask)
        {
            if(!showProgress)
            {
                await item.Value;
                continue;
            }

            var isSyncEnded = listOfDefaultTask.Count == count;
            double progress = count, total = listOfDefaultTask.Count;
            double percent = Math.Round(progress / total * 100);

            try
            {
                WeakReferenceMessenger.Default.Send(new SynchronizationModel
                {
                    Status = SynchronizationModel.StatusEnum.Start,
                    SyncPercent = percent,
                    SyncText = item.Key
                });

                await item.Value;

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
        CancellationToken cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token;
        UserRolesModel? myRoles = await _httpClient.HttpClientQueryGet<UserRolesModel>($"{_sessionVariables.UserId}", "User", "Roles", cancellationToken: cancellationToken);

        if (myRoles != null)
        {
            await _roleDb.Update(myRoles);
            _ = _sessionVariables.Roles(myRoles.Roles);
        }
    }
    public async Task SynchroniseSchoolSettings()
    {
        CancellationToken cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token;
        var settings = await _httpClient.HttpClientQueryGet<SchoolSettingsModel>("", "School", "QuerySettings", cancellationToken: cancellationToken);

        if(settings != null)
        {
            await _settingsDb.Update(settings);
        }
    }

    public async Task SynchroniseTerm()
    {
        CancellationToken cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token;
        var session = await _httpClient.HttpClientQueryGet<List<SchoolSessionModel>>(HttpClientServices.ModelsToController.SchoolSession, cancellationToken: cancellationToken);
        var term = await _httpClient.HttpClientQueryGet<List<TermModel>>(HttpClientServices.ModelsToController.Term, cancellationToken: cancellationToken);

        if (session?.Count > 0)
        {
            await _sessionDb.UpdateMany(session, "SynchroniseTerm");

            var activeSession = session.Find(p => p.IsSessionActive);
            var selectedSession = session.Find(p => p.Id == _sessionVariables.SessionId);

            if (selectedSession == null && activeSession != null) _sessionVariables.SessionId = activeSession.Id;
        }

        if (term?.Count > 0)
        {
            await _termDb.UpdateMany(term, "SynchroniseTerm");

            var activeTerm = term.Find(p => p.IsActive);
            var selectedTerm = term.Find(p => p.Id == _sessionVariables.TermId);

            if (selectedTerm == null && activeTerm != null) _sessionVariables.TermId = activeTerm.Id;
        }
    }

    public async Task SynchroniseSession()
    {
        var session = await _httpClient.HttpClientQueryGet<List<SchoolSessionModel>>(HttpClientServices.ModelsToController.SchoolSession);

        if(session?.Count > 0)
        {
            await _sessionDb.UpdateMany(session);

            var activeSession = session.Find(p => p.IsSessionActive);
            var selectedSession = session.Find(p => p.Id == _sessionVariables.SessionId);

            if (selectedSession == null && activeSession != null) _sessionVariables.SessionId = activeSession.Id;
        }
    }

    public async Task SyncSchoolFeeReceipt()
    {
        var receipts = await _tempSchoolFeeReceiptDb.GetAll();
        if (receipts.Count == 0) return;

        List<Task> asyncTask = [];

        receipts.ForEach(item =>
        {
            asyncTask.Add(
                _httpClient.HttpClientPost(item, HttpClientServices.ModelsToController.PaymentReceipt)
                .ContinueWith((task) => _tempSchoolFeeReceiptDb.Delete(item.PaymentId))
                );
        });

        await Task.WhenAll(asyncTask);
    }

    public async Task SyncPrincipalTeachersComment()
    {
        var synced = await _autoCommentDb.GetAll();
        var server = await _httpClient.HttpClientQueryGet<List<PrincipalTeachersCommentModel>>(HttpClientServices.ModelsToController.TeachersComments);

        var update = synced.Where(p => p.ClassArmId != ClassArmId.Empty).Join(server, arg => new { arg.ClassArmId, arg.Grade, },
            arg => new { arg.ClassArmId, arg.Grade, }, (a, b) => new { First = a, Second = b, })
            .Where(p => p.First.TeachersComment != p.Second.TeachersComment)
            .Select(s => s.Second)
            .ToList();

        var update1 = synced.Where(p => p.ClassArmId == ClassArmId.Empty)
            .Join(server, arg => new { arg.Grade, }, arg => new { arg.Grade, }, (a, b) => new { First = a, Second = b, })
            .Where(p => p.First.TeachersComment != p.Second.TeachersComment)
            .Select(s => s.Second)
            .ToList();

        update.AddRange(update1);

        await _autoCommentDb.UpdateMany(update);
    }

    public async Task SynchroniseStudents()
    {
        await SynchroniseLocalStudentDetails();

        var studentDetailsSynced = await _studentDetailsModelDb.GetAll();

        if (studentDetailsSynced.Count == 0)
        {
            return;
        }

        var id = studentDetailsSynced.Where(p => !p.Disabled).Select(s => s.StudentId)
            .Distinct()
            .ToList();

        if (id.Count == 0)
        {
            return;
        }
        var StuSubModel = await _httpClient.HttpClientPost(id, HttpClientServices.ModelsToController.AllMySubject);

        if (!string.IsNullOrEmpty(StuSubModel))
        {
            var studentSubject = StuSubModel.JsonToModel<List<StudentSubjectModel>>();

            if (studentSubject?.Count > 0)
            {
                await _studentSubjectDb.UpdateMany(studentSubject);
            }
        }

        List<Task> listOfTask = new();
        var SyncStudentAssessments = _sync2.SynchroniseStudentAssessment(idList: id);
        listOfTask.Add(SyncStudentAssessments);

        if (_sessionVariables.Roles().Any(p => p is not (Roles.Bursary or Roles.Cashier)))
        {
            await _studentFeeDb.DeleteWhere(p => p.IsDeveloper);

            var StuModel = await _httpClient.HttpClientPost(id, HttpClientServices.ModelsToController.StudentFees);

            if (!string.IsNullOrEmpty(StuModel))
            {
                var studentFees = StuModel.JsonToModel<List<StudentSchoolFeesModel>>();

                if (studentFees?.Count > 0)
                {
                    await _studentFeeDb.UpdateMany(studentFees);
                }
            }

            var SyncStudents = _sync2.SynchroniseStudentFees(idList: id);

            listOfTask.Add(SyncStudents);
        }

        await Task.WhenAll(listOfTask);
    }

    public async Task SynchroniseTeacherSubject(UserId id)
    {
        await SemaphoreSlim.WaitAsync();

        var myTeachersSubject = await _httpClient.HttpClientQueryGet<List<TeachersSubjectModel>>($"{id}", "Users", "TeacherSubjects");

        if (myTeachersSubject != null)
        {
            await _teacherDb.FlushCollection();
            await _teacherDb.InsertMany(myTeachersSubject);
        }

        SemaphoreSlim.Release();
    }

    static bool CompareDateTimeOffset(DateTimeOffset first, DateTimeOffset second)
    {
        DateTime date1 = new(first.Year, first.Month, first.Day, first.Hour, first.Minute, first.Second);
        DateTime date2 = new(second.Year, second.Month, second.Day, second.Hour, second.Minute, second.Second);

        return date1 == date2;
    }


    public async Task SynchroniseQuestion(
        List<QuestionId> questionIds,
        bool isObjective,
        CancellationToken ctl
        )
    {
        var question = await _httpClient.HttpClientPost
            (questionIds, HttpClientServices.ModelsToController.ModeratedQuestion, ctl);

        if (!string.IsNullOrEmpty(question))
        {
            if (isObjective)
            {
                var objective = question.JsonToModel<List<CommonQuestionModel>>();

                if (objective?.Count > 0)
                {
                    await _moderatorQnsDb.DeleteWhere(objective.Select(p => p.Id).Distinct());
                    await _moderatorQnsDb.InsertMany(objective);
                }
            }
            else
            {
                var theory = question.JsonToModel<List<CommonQuestionModel>>();

                if (theory?.Count > 0)
                {
                    await _moderatorQnsDb.DeleteWhere(theory.Select(p => p.Id).Distinct());
                    await _moderatorQnsDb.InsertMany(theory);
                }
            }
        }
    }
    public async Task<bool> SynchroniseTheoryQuestion()
    {
        CancellationToken cancellationToken = new CancellationToken();

        var question = await _httpClient.HttpClientQueryGet<List<TheoryQuestionModel>>
            (HttpClientServices.ModelsToController.TheoryQuestions,
            cancellationToken: cancellationToken);

        if (question?.Count > 0)
        {
            await _theoryQuestionDb.DeleteWhere(question.Select(p => p.Id).Distinct());

            await _theoryQuestionDb.InsertMany(question, "SynchroniseTheoryQuestion");

            return true;
        }

        return false;
    }

    public async Task<bool> SynchroniseQuestion()
    {
        CancellationToken cancellationToken = new CancellationToken();

        var question = await _httpClient.HttpClientQueryGet<List<QuestionModel>>
            (HttpClientServices.ModelsToController.Question,
            cancellationToken: cancellationToken);

        if (question?.Count > 0)
        {
            await _questionDb.DeleteWhere(question.Select(p => p.Id).Distinct());

            await _questionDb.InsertMany(question, "SynchroniseQuestion");

            return true;
        }

        return false;
    }

    public async Task SynchroniseExamination()
    {
        var id = _sessionVariables.UserId;

        var ids = new StaffId?[]
        {
                Guid.TryParse(id.Id, out Guid guid) ? guid : default,
                _sessionVariables.Roles().Contains(Roles.Proprietor) || _sessionVariables.Roles().Contains(Roles.Administrator) ? null : id
        };

        var exam = await _httpClient.HttpClientPost(ids, HttpClientServices.ModelsToController.Examination);

        if (!string.IsNullOrEmpty(exam))
        {
            var examList = exam.JsonToModel<List<ExaminationModel>>();

            if (examList?.Count > 0)
            {
                await _examDb.DeleteWhere(examList.Select(p => p.ExamId).Distinct());

                await _examDb.InsertMany(examList, "SynchroniseExamination");
            }
        }
    }


    public async Task SynchroniseRegistrationNumber()
    {
        CancellationToken cancellationToken = new CancellationToken();

        var regModel = await _httpClient.HttpClientQueryGet<RegistrationNumberModel>
            (HttpClientServices.ModelsToController.RegistrationNumber,
            cancellationToken: cancellationToken);

        if (regModel != null)
        {
            await _regDb.FlushCollection();

            await _regDb.Insert(regModel, "SynchroniseRegistrationNumber");
        }
    }

    public async Task SynchroniseModerator()
    {

        var id = _sessionVariables.UserId;

        var ids = new StaffId?[]
        {
                Guid.TryParse(id.Id, out Guid guid) ? guid : default,
                _sessionVariables.Roles().Contains(Roles.Proprietor) || _sessionVariables.Roles().Contains(Roles.Administrator) ? null : id
        };

        var result = await _httpClient.HttpClientPost(ids, HttpClientServices.ModelsToController.MyModerationDetails);

        if (!string.IsNullOrEmpty(result))
        {
            var team = result.JsonToModel<ModerationTeamModel>();

            if (team != null)
            {
                await _moderatorDb.FlushCollection();

                await _moderatorDb.Insert(team);
            }
        }
    }

    public async Task SynchroniseLocalModerationExam()
    {
        var exams = await _moderatorExamDb.GetAll();

        if (exams.Count == 0) return;

        List<ModerateExamModel> questionUpLoad = [];

        exams.ForEach(item =>
        {
            questionUpLoad.Add(item);
        });

        if (questionUpLoad.Count == 0) return;

        var result = await _httpClient.HttpClientPost(questionUpLoad,
            HttpClientServices.ModelsToController.UploadModerateExam);

        if (result == "uploaded")
        {
            await _moderatorExamDb.FlushCollection();
            await _moderatorQnsDb.FlushCollection();
        }

    }

    public async Task SynchroniseModerationExamination()
    {
        var myExams = await _moderatorExamDb.GetAll();
        var exams = _sessionVariables.Roles()
            .Any(p => p is Roles.Proprietor or Roles.Administrator);

        if (exams && myExams.Count == 0) return;

        await _moderatorQnsDb.FlushCollection();

        var result = await _httpClient.HttpClientPost(myExams, HttpClientServices.ModelsToController.ModerationExamination);

        if (!string.IsNullOrEmpty(result))
        {
            var data = result.JsonToModel<DonwloadModerateExamModelResult>();

            if (data == null) return;

            await _moderatorExamDb.FlushCollection();

            if (data.ModerateExam?.Count > 0)
            {
                await _moderatorExamDb.DeleteWhere(data.ModerateExam.Select(p => p.ExamId));
                await _moderatorExamDb.InsertMany(data.ModerateExam);
            }

            if (data.ObjectiveQuestions?.Count > 0)
            {
                await _moderatorQnsDb.DeleteWhere(data.ObjectiveQuestions.Select(p => p.Id).Distinct());
                await _moderatorQnsDb.InsertMany(data.ObjectiveQuestions);
            }
        }
    }

    private async Task ClearAndReSync()
    {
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

        await StartUpSync();
    }
}
