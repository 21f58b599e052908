/*
 * Runs xUnit tests over the examination workflow, driving Blazor components through bUnit and
 * calling the server through the host's HTTP client. Each test builds a School with StartAsync. It
 * seeds device records: one class, one subject, settings allowing one CA test and one exam a term,
 * the admin's teaching and moderation access, and three questions. It also puts the questions into
 * the host's server store. Tests act through rendered dialogs and dashboards or direct server
 * routes, then poll with Eventually or Alert until a record or alert appears, because clicks
 * finish asynchronously. `await using` disposes the page context before the host.
 */
using AngleSharp.Dom;
using Bunit;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Galrotro.UILibrary.Components.AAAComponent;
using Galrotro.UILibrary.Components.Dialogs;
using Galrotro.UILibrary.Components.Pages.Examination;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Models;
using UIApplicationLayer.Processors;
using ExamType = CommonLibrary.Models.MainExamModel.ExaminationTypeEnum;

namespace Galrotro.Tests;

public class ExaminationTests
{
    /// <summary>
    /// The signed-in administrator teaching (and moderating) Mathematics in JSS 1 this term, with one CA test and one
    /// examination allowed a term, and two objective questions and a theory question of his on the device and on the server.
    /// </summary>
    private sealed class School : IAsyncDisposable
    {
        /// <summary>
        /// Every property is set once in StartAsync's object initializer. Private init stops a test
        /// from replacing them afterwards, and the null! defaults only stand until that initializer
        /// runs.
        /// </summary>
        public TestHost Host { get; private init; } = null!;
        public PageContext Ui { get; private init; } = null!;
        public UserLocalData Session { get; private init; } = null!;
        public ClassId Class { get; private init; }
        public SubjectId Subject { get; private init; }
        public List<QuestionModel> Objective { get; private init; } = [];
        public TheoryQuestionModel Theory { get; private init; } = null!;
        /// <summary>
        /// Resolved from the host's services on each access rather than cached, so every read goes
        /// to the same device store the components write to.
        /// </summary>
        public ILocalDataAccess<ModerateExamModel> Exams => Host.Get<ILocalDataAccess<ModerateExamModel>>();

        public static async Task<School> StartAsync()
        {
            var host = await TestHost.StartAsync();
            var session = await host.SignedInSessionAsync();
            (session.SessionId, session.TermId) = (SessionId.New(), TermId.New());
            var (classId, subjectId) = (ClassId.New(), SubjectId.New());
            // Both objective questions carry the options 4, 9, 6 and 1, and the answer is picked
            // from the question's first character. "2 + 2 =" starts with '2' and gets "4"; "3 x 3
            // =" gets "9". The marking test relies on these answers.
            var school = new School
            {
                Class = classId, Subject = subjectId,
                Host = host, Ui = new PageContext(host), Session = session,
                Objective = [.. new[] { "2 + 2 =", "3 x 3 =" }.Select(q => new QuestionModel { Id = QuestionId.New(), Question = q, ClassId = classId, SubjectId = subjectId, Option1 = "4", Option2 = "9", Option3 = "6", Option4 = "1", Answer = q[0] == '2' ? "4" : "9", IsSynchronize = true })],
                Theory = new TheoryQuestionModel { Id = QuestionId.New(), Question = "Prove that 2 + 2 = 4", ClassId = classId, SubjectId = subjectId, IsSynchronize = true }
            };
            await host.Get<ILocalDataAccess<SchoolClassesModel>>().Update(new SchoolClassesModel { Id = school.Class, ClassName = "JSS 1", ClassType = SchoolClassesModel.ClassTypeEnum.JHS, LicenseId = host.SchoolLicense });
            await host.Get<ILocalDataAccess<SubjectModel>>().Update(new SubjectModel { Id = school.Subject, SubjectName = "Mathematics", SubjectCategory = SubjectModel.Category.JHS, LicenseId = host.SchoolLicense });
            // Allowing one CA test and one exam a term is what makes the third creation in the
            // first test fail with an alert.
            await host.Get<ILocalDataAccess<SchoolSettingsModel>>().Update(new SchoolSettingsModel { LicenseId = host.SchoolLicense, MaximumCaPerTerm = 1, MaximumExamPerTerm = 1 });
            // Links the admin to Mathematics in JSS 1 for this session and term. Dashboard waits
            // for "Mathematics" in the markup before returning.
            await host.Get<ILocalDataAccess<TeachersSubjectModel>>().Update(new TeachersSubjectModel
            {
                Id = 1, TeacherId = host.AdminId, SessionId = session.SessionId, TermId = session.TermId, LicenseId = host.SchoolLicense,
                Subjects = [new TeacherSubject { ClassId = school.Class, SubjectId = school.Subject }]
            });
            // Gives the admin moderation access to the same class and subject, which the
            // moderation test needs when it renders the dashboard with moderator set.
            await host.Get<ILocalDataAccess<ModerationTeamModel>>().Update(new ModerationTeamModel
            {
                Id = ModerationTeamId.New(), UserId = host.AdminId, LicenseId = host.SchoolLicense, Access = [new ClassSubjectModel { ClassId = school.Class, SubjectId = school.Subject }]
            });
            foreach (var q in school.Objective)
                await host.Get<ILocalDataAccess<QuestionModel>>().Update(q);
            await host.Get<ILocalDataAccess<TheoryQuestionModel>>().Update(school.Theory);
            // The same questions go to the server store under the school license, so server routes
            // that mark or export an exam can resolve the question ids it holds. The theory
            // question is wrapped in a one-item collection.
            host.Store.Store(host.SchoolLicense, school.Objective);
            host.Store.Store(host.SchoolLicense, [school.Theory]);
            return school;
        }

        /// <summary>An exam as the create dialog and the question picker leave it on the device.</summary>
        public async Task<ModerateExamModel> ExamAsync(string name, ExamType type)
        {
            // The exam references both objective questions and the theory question, with no
            // moderation flags set. The objective entries carry ExamId.Empty rather than the new
            // exam's id.
            var exam = new ModerateExamModel
            {
                Id = ExamId.New(), ExaminationName = name, ExaminationType = type, ClassId = Class, SubjectId = Subject, SessionId = Session.SessionId, TermId = Session.TermId,
                LicenseId = Host.SchoolLicense, AddedBy = Host.AdminId, TotalTime = new TimeOnly(1, 30), TheoryQuestionInstructions = "Answer one question",
                ObjectiveQuestions = [.. Objective.Select(q => new ObjectiveQuestionModerationModel { QuestionId = q.Id, ExamId = ExamId.Empty })],
                TheoryQuestions = [new TheoryQuestionModerationModel { QuestionId = Theory.Id }]
            };
            await Exams.Insert(exam);
            return exam;
        }

        /// <summary>
        /// The ShowExamination parameter takes setExams, which lists set exams instead of those in
        /// preparation. The wait of up to ten seconds for "Mathematics" lets callers look for
        /// buttons only after the data has loaded.
        /// </summary>
        public IRenderedComponent<ExamDashboardComponent> Dashboard(bool moderator = false, bool setExams = false)
        {
            var dashboard = Ui.Render<ExamDashboardComponent>(p => p.Add(d => d.IsModerator, moderator).Add(d => d.IsVisible, true).Add(d => d.ShowExamination, setExams));
            dashboard.WaitForAssertion(() => Assert.Contains("Mathematics", dashboard.Markup), TimeSpan.FromSeconds(10));
            return dashboard;
        }

        public async ValueTask DisposeAsync()
        {
            // The page context is disposed before the host whose services its components use.
            Ui.Dispose();
            await Host.DisposeAsync();
        }
    }

    /// <summary>
    /// Icon buttons render their icon name as text, so "delete_forever" and "Create" are matched
    /// the same way. The assertion retries for up to ten seconds and fails the test if no button
    /// matches. The buttons are then queried again because a render may replace the elements, and
    /// the first match is returned.
    /// </summary>
    private static IElement Button<T>(IRenderedComponent<T> part, string iconOrText) where T : Microsoft.AspNetCore.Components.IComponent
    {
        part.WaitForAssertion(() => Assert.Contains(part.FindAll("button"), b => b.TextContent.Contains(iconOrText)), TimeSpan.FromSeconds(10));
        return part.FindAll("button").First(b => b.TextContent.Contains(iconOrText));
    }

    private static async Task<T> Eventually<T>(Func<Task<T?>> probe) where T : class
    {
        // Probes right away, then every 100 ms for up to 15 seconds. It returns the first non-null
        // result and throws TimeoutException once the deadline passes.
        for (var until = DateTime.UtcNow.AddSeconds(15); DateTime.UtcNow < until; await Task.Delay(100))
            if (await probe() is { } found)
                return found;
        throw new TimeoutException("The record did not arrive");
    }

    /// <summary>
    /// Waits for any alert containing the text. The matching alert string is discarded.
    /// </summary>
    private static Task Alert(School school, string text) => Eventually(() => Task.FromResult(school.Ui.Alerts.FirstOrDefault(p => p.Contains(text))));

    [Fact]
    public async Task ATeacherCreatesACaTestAndAnExamUpToTheTermsMaximum()
    {
        await using var school = await School.StartAsync();
        async Task Create(ExamType type, string name)
        {
            // ExamId.Empty opens the dialog for a new exam of the given type.
            var dialog = school.Ui.Render<CreateExaminationDialog>(p => p.Add(d => d.ExamId, ExamId.Empty).Add(d => d.ExamType, type));
            dialog.WaitForAssertion(() => dialog.Find("input[placeholder^='Enter Examination Name']"));
            dialog.Find("input[placeholder^='Enter Examination Name']").Change(name);
            // The dropdowns are set by invoking their ValueChanged callbacks inside the renderer's
            // dispatcher, as a user selection would, instead of clicking through popup markup.
            await dialog.InvokeAsync(() => dialog.FindComponent<RadzenDropDown<ClassId>>().Instance.ValueChanged.InvokeAsync(school.Class));
            await dialog.InvokeAsync(() => dialog.FindComponent<RadzenDropDown<SubjectId>>().Instance.ValueChanged.InvokeAsync(school.Subject));
            // The alert count is taken before the click. Creation ends in an alert whether it
            // succeeds or is refused, so the wait below resolves when that count grows.
            var alerts = school.Ui.Alerts.Count;
            Button(dialog, "Create").Click();
            await Eventually(() => Task.FromResult(school.Ui.Alerts.Count > alerts ? school.Ui.Alerts : null));
        }

        await Create(ExamType.CaExamination, "first test");
        await Create(ExamType.Examination, "first term exam");
        // A second CA test exceeds the term's maximum of one, so only two exams should be stored.
        await Create(ExamType.CaExamination, "second test");

        var exams = await school.Exams.Select(p => p.TermId == school.Session.TermId);
        // Names come back title-cased, so "first test" becomes "First Test". Sorting puts "First
        // Term Exam" first because 'r' sorts before 's'.
        Assert.Equal(["First Term Exam", "First Test"], exams.Select(p => p.ExaminationName).Order());
        Assert.All(exams, p => Assert.Equal((school.Class, school.Subject, school.Host.AdminId), (p.ClassId, p.SubjectId, p.AddedBy)));
        Assert.Contains(school.Ui.Alerts, p => p.StartsWith("Maximum of 1 CaExamination has been created for JSS 1"));
    }

    [Fact]
    public async Task ATeacherAddsObjectiveAndTheoryQuestionsOfTheClassAndSubjectToTheExam()
    {
        await using var school = await School.StartAsync();
        // The `with` copy empties both question lists, and the update stores that copy, so the
        // page starts with no questions attached.
        var exam = await school.ExamAsync("First Test", ExamType.CaExamination) with { ObjectiveQuestions = [], TheoryQuestions = [] };
        await school.Exams.Update(exam);
        foreach (var type in new[] { QuestionType.Objective, QuestionType.Theory })
        {
            // One PrepareExam render per question type. Ticking the first checkbox it shows adds
            // that question to the exam.
            var page = school.Ui.Render<PrepareExam>(p => p.Add(d => d.Id, exam.Id.Value).Add(d => d.Type, type));
            var box = page.WaitForComponent<RadzenCheckBox<bool>>();
            await page.InvokeAsync(() => box.Instance.ValueChanged.InvokeAsync(true));
        }

        // Waits for the theory question, which is added in the second pass. Assert.Single then
        // checks that exactly one objective question was attached and that it belongs to the
        // school.
        var prepared = await Eventually(async () => await school.Exams.SelectOne(p => p.Id == exam.Id) is { TheoryQuestions.Count: 1 } e ? e : null);
        Assert.Contains(school.Objective, q => q.Id == Assert.Single(prepared.ObjectiveQuestions).QuestionId);
        Assert.Equal(school.Theory.Id, prepared.TheoryQuestions[0].QuestionId);
    }

    [Fact]
    public async Task AnExamIsPushedForModerationModeratedAndSentBackForCorrection()
    {
        await using var school = await School.StartAsync();
        var exam = await school.ExamAsync("First Test", ExamType.CaExamination);
        // A dialog host is rendered so that dialogs opened by dashboard buttons have somewhere to
        // appear. This render is not kept.
        school.Ui.Render<RadzenDialog>();

        // "compare_arrows" pushes the exam for moderation. The pushed copy is looked up among the
        // records the server store reports as changed for this license.
        Button(school.Dashboard(), "compare_arrows").Click();
        var pushed = await Eventually(() => Task.FromResult(school.Host.Store.Changed<ModerateExamModel>(school.Host.SchoolLicense).FirstOrDefault(p => p.IsSentForModeration)));
        Assert.Equal(exam.Id, pushed.Id);

        // The moderator receives it, accepts the first question and rejects the second with a reason.
        await school.Host.Get<IClientServerSynchronization>().SynchroniseModerationExamination();
        Assert.True((await school.Exams.SelectOne(p => p.Id == exam.Id))!.IsSentForModeration);
        var dialogs = school.Ui.Render<RadzenDialog>();
        school.Dashboard(moderator: true);
        var moderation = school.Host.Get<ILocalDataAccess<ObjectiveQuestionModerationModel>>();
        // Waits until local moderation records exist for both objective questions with their text,
        // since the view reads from them. The repository is returned only as a non-null marker.
        await Eventually(async () => await moderation.Select(p => true) is var all && school.Objective.All(q => all.Exists(p => p.QuestionId == q.Id && p.Question == q.Question)) ? moderation : null);
        var view = school.Ui.Render<ViewOrModerateExamQuestion>(p => p.Add(d => d.ExamId, exam.Id).Add(d => d.Type, QuestionType.Objective));
        view.WaitForAssertion(() => Assert.Contains(school.Objective, q => view.Markup.Contains(q.Question)), TimeSpan.FromSeconds(10));
        // The view shows one question per page, so the question found first in the markup is the
        // one being accepted.
        var accepted = school.Objective.First(q => view.Markup.Contains(q.Question));
        var rejected = school.Objective.First(q => q != accepted);
        Button(view, "done").Click();
        // Used only to wait for the reset button, which marks that the accept has been applied
        // before paging on.
        Button(view, "restart_alt");
        // Moves the pager to the second question: page index 1 with Skip 1 and Top 1.
        await view.InvokeAsync(() => view.FindComponent<RadzenPager>().Instance.PageChanged.InvokeAsync(new Radzen.PagerEventArgs { PageIndex = 1, Skip = 1, Top = 1 }));
        view.WaitForAssertion(() => Assert.Contains(rejected.Question, view.Markup), TimeSpan.FromSeconds(10));
        // "cancel" rejects the question and opens a dialog whose textarea takes the reason.
        Button(view, "cancel").Click();
        dialogs.WaitForElement("textarea").Change("Two options are right");
        Button(dialogs, "Save").Click();
        Button(view, "restart_alt");

        var moderated = (await school.Exams.SelectOne(p => p.Id == exam.Id))!;
        // OrderBy on a bool puts false first, so the accepted question comes first. Its comment is
        // expected to be empty, while the rejected one keeps the reason.
        Assert.Equal([(accepted.Id, true, true, ""), (rejected.Id, true, false, "Two options are right")],
            moderated.ObjectiveQuestions.Select(p => (p.QuestionId, p.IsModerated, p.IsAccepted, p.Comment)).OrderBy(p => p.QuestionId != accepted.Id));

        // A rejected question sends the exam back to its teacher.
        var moderator = school.Dashboard(moderator: true);
        // "reply_all" returns the exam to its teacher after a Yes confirmation. The server copy
        // then has the flag cleared, records the admin as moderator and keeps the rejection
        // comment.
        Button(moderator, "reply_all").Click();
        Button(dialogs, "Yes").Click();
        var corrected = await Eventually(() => Task.FromResult(school.Host.Store.Changed<ModerateExamModel>(school.Host.SchoolLicense).FirstOrDefault(p => !p.IsSentForModeration)));
        Assert.Equal(school.Host.AdminId, corrected.Moderator);
        Assert.Equal("Two options are right", corrected.ObjectiveQuestions.Single(p => p.QuestionId == rejected.Id).Comment);
    }

    [Fact]
    public async Task ASetExamOpensOnlyWithItsPasswordOfSixCharactersAtLeast()
    {
        await using var school = await School.StartAsync();
        var exam = await school.ExamAsync("First Term Exam", ExamType.Examination);
        var server = school.Host.Get<IHttpClientService>();
        // Pushes straight to the server with the moderation flag set, so the password routes can
        // be tested without any UI.
        await server.HttpClientQuery<QueryMessage>(exam with { IsSentForModeration = true }, "Moderation", "PushExam", CancellationToken.None);
        Task<QueryMessage> Post(string route, string password) => server.HttpClientQuery<QueryMessage>(new EncryptExamModel { ExamId = exam.Id, Password = password }, "Examination", route, CancellationToken.None);

        // Five characters are refused with a message. Six are accepted. A second Set on the same
        // exam fails because a password is already set, and only ChangePassword replaces it, after
        // which the old password fails.
        Assert.Equal("Encryption Password cannot be less than 6 characters", (await Post("Set", "12345")).Message);
        Assert.Equal(QueryMessage.Status.Success, (await Post("Set", "maths1")).StatusCode);
        Assert.Equal(QueryMessage.Status.HttpError, (await Post("Set", "maths2")).StatusCode);
        Assert.Equal("Examination Password is wrong", (await Post("TestPassword", "maths2")).Message);
        Assert.Equal(QueryMessage.Status.Success, (await Post("TestPassword", "maths1")).StatusCode);
        Assert.Equal(QueryMessage.Status.Success, (await Post("ChangePassword", "algebra")).StatusCode);
        Assert.Equal(QueryMessage.Status.HttpError, (await Post("TestPassword", "maths1")).StatusCode);

        // Export returns a file name under the preview directory. Its first four characters must
        // be the PDF header. With the replaced password, no file name comes back.
        var pdf = await server.ExporterPostToFile(new EncryptExamModel { ExamId = exam.Id, Password = "algebra" }, "ExportExam", "ExportMainExam/false", CancellationToken.None);
        Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(Functions.PreviewDirectory, pdf))[..4]);
        Assert.True(string.IsNullOrEmpty(await server.ExporterPostToFile(new EncryptExamModel { ExamId = exam.Id, Password = "maths1" }, "ExportExam", "ExportMainExam/false", CancellationToken.None)));

        foreach (var (controller, route) in new[] { ("ExportMainExamQuestion", "ObjectiveQuestions"), ("ExportMainExam", "TheoryExam"), ("ExportMainExam", "FillAbleExam"), ("ExportExam", "ExamSummary"), ("ExporterExaminationResult", "Objective") })
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(Functions.PreviewDirectory, await server.ExporterGetToFile($"{exam.Id}", controller, route) is { Length: > 0 } f ? f : route))[..4]);

        // The pushed-examination page must list the exam that was pushed to the server.
        var pushed = school.Ui.Render<PushedExamination>();
        pushed.WaitForAssertion(() => Assert.Contains("First Term Exam", pushed.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task AStudentsWrittenExamIsMarkedAgainstTheRightAnswers()
    {
        await using var school = await School.StartAsync();
        var exam = await school.ExamAsync("First Term Exam", ExamType.Examination);
        var server = school.Host.Get<IHttpClientService>();
        // Pushed without the moderation flag, exactly as ExamAsync stored it, and then given a
        // password.
        await server.HttpClientQuery<QueryMessage>(exam, "Moderation", "PushExam", CancellationToken.None);
        await server.HttpClientQuery<QueryMessage>(new EncryptExamModel { ExamId = exam.Id, Password = "maths1" }, "Examination", "Set", CancellationToken.None);
        var student = StudentId.New();
        // The student's written record goes straight into the server store. It holds "4" for "2 +
        // 2 =", which is right, and "6" for "3 x 3 =", whose answer is "9".
        school.Host.Store.Written.Insert(new GalrotroServer.StudentExamRecord
        {
            Id = Guid.NewGuid(), LicenseId = school.Host.SchoolLicense, ExamId = exam.Id, StudentId = student, SessionId = exam.SessionId, TermId = exam.TermId, ClassId = exam.ClassId,
            WrittenDate = DateTime.UtcNow, Answers = [new() { QuestionId = school.Objective[0].Id, Answer = "4" }, new() { QuestionId = school.Objective[1].Id, Answer = "6" }]
        });

        // The route segments are session, term, class and student, in that order.
        var written = await server.HttpClientQueryGet<List<ExaminationModel>>($"{exam.SessionId}/{exam.TermId}/{exam.ClassId}/{student}", "Examination", "GetStudentExaminationsSummary");
        Assert.Equal(exam.Id, Assert.Single(written).Id);
        var answers = await server.HttpClientQueryGet<List<StudentExaminationDisplayDto>>($"{exam.Id}/{student}", "Examination", "GetStudentExaminations");
        Assert.Equal([("2 + 2 =", true), ("3 x 3 =", false)], answers.Select(p => (p.Question, p.IsCorrect)));
    }

    [Fact]
    public async Task TheTeacherSetsTheExamAndExportsItAfterThePasswordTest()
    {
        await using var school = await School.StartAsync();
        var exam = await school.ExamAsync("First Term Exam", ExamType.Examination);
        // Every question is marked moderated and accepted before the push, as a fully moderated
        // exam would be.
        await school.Exams.Update(exam with
        {
            ObjectiveQuestions = [.. exam.ObjectiveQuestions.Select(p => p with { IsModerated = true, IsAccepted = true })],
            TheoryQuestions = [.. exam.TheoryQuestions.Select(p => p with { IsModerated = true, IsAccepted = true })]
        });
        await school.Host.Get<IHttpClientService>().HttpClientQuery<QueryMessage>(exam, "Moderation", "PushExam", CancellationToken.None);
        var dialogs = school.Ui.Render<RadzenDialog>();

        // "send" opens a password dialog. Export must then leave a local encrypted-exam record
        // under the exam's id.
        Button(school.Dashboard(), "send").Click();
        dialogs.WaitForElement("input[type='password']").Change("maths1");
        Button(dialogs, "Export").Click();
        await Eventually(() => school.Host.Get<ILocalDataAccess<EncryptExaminationModel>>().SelectOne(p => p.Id == exam.Id));

        var set = school.Dashboard(setExams: true);
        async Task Export(string password)
        {
            // Clicks the first list item whose text contains "Examination" and submits the
            // password in the dialog it opens.
            set.FindAll("li").First(p => p.TextContent.Contains("Examination")).Click();
            dialogs.WaitForElement("input[type='password']").Change(password);
            Button(dialogs, "Submit").Click();
        }

        await Export("maths2");
        await Alert(school, "Examination Password is wrong");
        await Export("maths1");
        dialogs.WaitForAssertion(() => Assert.Contains("Preview Pdf", dialogs.Markup), TimeSpan.FromSeconds(10));
        // Passes only if some PDF in the preview directory starts with the PDF header and was
        // written within the last minute.
        Assert.Contains(Directory.GetFiles(Functions.PreviewDirectory, "*.pdf"), p => File.ReadAllText(p).StartsWith("%PDF") && File.GetLastWriteTimeUtc(p) > DateTime.UtcNow.AddMinutes(-1));
    }

    [Fact]
    public async Task AModeratorIsGivenAClassSubjectAndLeavesTheTeamWithNone()
    {
        await using var school = await School.StartAsync();
        var staff = new StaffModel { Id = UserId.New(), LicenseId = school.Host.SchoolLicense, Firstname = "Ngozi", Lastname = "Eze" };
        await school.Host.Get<ILocalDataAccess<StaffModel>>().Update(staff);
        // English and Basic Science give the pick list subjects other than Mathematics to offer.
        var english = SubjectId.New();
        await school.Host.Get<ILocalDataAccess<SubjectModel>>().Update(new SubjectModel { Id = english, SubjectName = "English", SubjectCategory = SubjectModel.Category.JHS, LicenseId = school.Host.SchoolLicense });
        await school.Host.Get<ILocalDataAccess<SubjectModel>>().Update(new SubjectModel { Id = SubjectId.New(), SubjectName = "Basic Science", SubjectCategory = SubjectModel.Category.JHS, LicenseId = school.Host.SchoolLicense });
        var page = school.Ui.Render<ModeratorsTeam>();
        async Task Assign(Func<ModeratorsTeam.ClassSubjectViewModel, bool> which)
        {
            // The staff member is picked through both ValueChanged and Change, which raise the
            // component's selection and its change handler separately.
            var staffPicker = page.WaitForComponent<RadzenDropDown<UserId>>().Instance;
            await page.InvokeAsync(() => staffPicker.ValueChanged.InvokeAsync(staff.Id));
            await page.InvokeAsync(() => staffPicker.Change.InvokeAsync(staff.Id));
            var pickList = page.WaitForComponent<RadzenPickList<ModeratorsTeam.ClassSubjectViewModel>>().Instance;
            // Items from both sides are pooled and re-split by which. Each call therefore sets the
            // whole assignment, whatever the previous call left.
            var all = pickList.Source.Concat(pickList.Target ?? []).ToList();
            await page.InvokeAsync(() => pickList.SourceChanged.InvokeAsync([.. all.Where(p => !which(p))]));
            await page.InvokeAsync(() => pickList.TargetChanged.InvokeAsync([.. all.Where(which)]));
            Button(page, "Save").Click();
        }

        await Assign(p => p.SubjectName == "English");
        var team = await Eventually(() => Task.FromResult(school.Host.Store.Changed<ModerationTeamModel>(school.Host.SchoolLicense).FirstOrDefault(p => p.UserId == staff.Id)));
        // Choosing English alone must give the moderator exactly one class and subject pair.
        Assert.Equal([(school.Class, english)], team.Access.Select(p => (p.ClassId, p.SubjectId)));

        // Every subject moved to the moderator leaves nothing to offer, and the choice can still be saved.
        await Assign(_ => true);
        await Eventually(() => Task.FromResult(school.Host.Store.Changed<ModerationTeamModel>(school.Host.SchoolLicense).FirstOrDefault(p => p.UserId == staff.Id && p.Access.Count == 2)));

        // Moving nothing to the moderator removes them from the team. The server's changed records
        // must then hold no team entry for them.
        await Assign(_ => false);
        await Alert(school, "Moderator removed from the team");
        Assert.DoesNotContain(school.Host.Store.Changed<ModerationTeamModel>(school.Host.SchoolLicense), p => p.UserId == staff.Id);
    }

    [Fact]
    public async Task ATeacherDeletesACaTestNotYetModerated()
    {
        await using var school = await School.StartAsync();
        await school.ExamAsync("First Test", ExamType.CaExamination);
        var dialogs = school.Ui.Render<RadzenDialog>();

        // The CA test is not yet moderated. Deleting it after confirming must empty the exam
        // store.
        Button(school.Dashboard(), "delete_forever").Click();
        Button(dialogs, "Delete").Click();

        await Alert(school, "CaExamination deleted successfully");
        Assert.Equal(0, await school.Exams.SearchCount());
    }
}
