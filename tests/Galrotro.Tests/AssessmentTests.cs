/*
 * End-to-end tests of assessment scoring, score-sheet upload, CA verification, trait ratings and
 * remarks, and class results. Each test starts its own TestHost and renders the pages with bUnit.
 * A test writes through the local databases and pushes with the sync services, then checks what
 * host.Store received. SchoolAsync builds the same school for each test through the server and the
 * sync calls, and ScoresAsync adds local scores on top of it. Eventually and Choose wait for
 * asynchronous saves and Radzen dropdowns. OnServerAsync pushes assessment records and reads back
 * the server's copy.
 */
using Bunit;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Galrotro.UILibrary.Components.Pages.Assessment;
using Galrotro.UILibrary.Components.Pages.Psychomotor;
using Galrotro.UILibrary.Components.Pages.Result;
using Galrotro.UILibrary.Components.Pages.Teacher;
using GalrotroServer;
using CommunityToolkit.Mvvm.Messaging;
using MiniExcelLibs;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;

namespace Galrotro.Tests;

public class AssessmentTests
{
    /// <summary>A class JSS 1 with an arm, two subjects and three students who take both, in the current session and term.</summary>
    private sealed record School(UserLocalData Session, ClassId Class, SubjectId Maths, SubjectId English, List<StudentDetailsModel> Students);

    /// <summary>
    /// The order matters because each activation needs an id that only exists locally after the
    /// preceding sync. The session is created on the server, synced down, activated by its local
    /// id, and synced again. The term follows the same pattern. Class, arm and subjects are written
    /// locally and pushed. Students are pushed before their subject links are made from the synced
    /// student rows. Finally the assessment definitions are synced.
    /// </summary>
    private static async Task<School> SchoolAsync(TestHost host)
    {
        var session = await host.SignedInSessionAsync();
        // Set before any server call or sync below.
        session.IsInternetAvailable = true;
        var server = host.Get<IHttpClientService>();
        var sync = host.Get<IClientServerSynchronization>();
        var sync2 = host.Get<IClientServerSynchronise>();
        await server.HttpClientQuery<QueryMessage>(new SchoolSessionModel { SessionName = "2025/2026" }, "Session", "Create", CancellationToken.None);
        await sync.SynchroniseSession();
        // Single holds because this host's only session is the one just created.
        var year = (await host.Get<ILocalDataAccess<SchoolSessionModel>>().Select(p => true)).Single();
        await server.HttpClientQueryGet<QueryMessage>($"{year.Id}", "Session", "Activate", CancellationToken.None);
        await sync.SynchroniseSession();
        await sync.SynchroniseTerm();
        var term = (await host.Get<ILocalDataAccess<TermModel>>().Select(p => p.TermName == "First Term")).Single();
        await server.HttpClientQueryGet<QueryMessage>($"{term.Id}", "Term", "Activate", CancellationToken.None);
        await sync.SynchroniseTerm();

        var cls = new SchoolClassesModel { Id = ClassId.New(), ClassName = "JSS 1", HasArm = true };
        await host.Get<ILocalDataAccess<SchoolClassesModel>>().Update(cls);
        await sync2.SynchroniseClass();
        var arm = new ClassArmsModel { Id = ClassArmId.New(), ClassId = cls.Id, Name = "Gold" };
        await host.Get<ILocalDataAccess<ClassArmsModel>>().Update(arm);
        await sync2.SynchroniseClassArm();
        SubjectModel maths = new() { Id = SubjectId.New(), SubjectName = "Mathematics" }, english = new() { Id = SubjectId.New(), SubjectName = "English" };
        await host.Get<ILocalDataAccess<SubjectModel>>().InsertMany([maths, english]);
        await sync2.SynchroniseSubject();

        // Gives registration numbers GAL/001 to GAL/003. Index 1, Bello Amina, is the only female
        // student.
        var names = new[] { ("Adebayo", "Tunde"), ("Bello", "Amina"), ("Chukwu", "Ifeanyi") };
        await host.Get<ILocalDataAccess<AddStudentDto>>().InsertMany([.. names.Select((n, i) => new AddStudentDto
        {
            Id = StudentId.New(), Surname = n.Item1, Firstname = n.Item2, RegistrationNumber = $"GAL/00{i + 1}", CurrentClassId = cls.Id, ClassArmId = arm.Id,
            Gender = i == 1 ? StudentDetailsModel.GenderEnum.Female : StudentDetailsModel.GenderEnum.Male
        })]);
        await sync.SynchroniseStudents();
        // Ordering by surname makes Students[0] Adebayo, [1] Bello and [2] Chukwu, which the tests
        // rely on.
        var students = (await host.Get<ILocalDataAccess<StudentDetailsModel>>().Select(p => true)).OrderBy(p => p.Surname).ToList();
        await host.Get<ILocalDataAccess<StudentSubjectModel>>().InsertMany([.. students.Select(s => new StudentSubjectModel
        {
            Id = StudentSubjectId.New(), StudentId = s.Id, ClassId = cls.Id, SessionId = session.SessionId, TermId = session.TermId, SubjectList = [maths.Id, english.Id]
        })]);
        await sync2.SynchroniseStudentSubject();
        await sync2.SynchroniseAssessment();
        // The start-up syncs that the new session and term started in the background end before the test goes on.
        await sync.StartUpSync();
        return new School(session, cls.Id, maths.Id, english.Id, students);
    }

    /// <summary>Scores of a student in a subject, stored locally as the assessment dialog stores them.</summary>
    private static async Task ScoresAsync(TestHost host, School school, StudentDetailsModel student, SubjectId subject, params int[] scores)
    {
        var db = host.Get<ILocalDataAccess<StudentAssessmentModel>>();
        // Scores map by position onto the assessments ordered by Type, so scores[i] goes to
        // assessments[i]. Passing more scores than there are assessments throws.
        var assessments = (await host.Get<ILocalDataAccess<ContinuousAssessmentModel>>().Select(p => true)).OrderBy(p => p.Type).ToList();
        // Reuses the student's existing record, found by StudentId alone. A second call for
        // another subject therefore appends a subject to the same record.
        var record = await db.SelectOne(p => p.StudentId == student.Id) ?? new StudentAssessmentModel
        {
            Id = StudentAssessmentId.New(), StudentId = student.Id, ClassId = school.Class, SessionId = school.Session.SessionId, TermId = school.Session.TermId
        };
        record.SubjectsAssessment.Add(new SubjectAssessmentModel { SubjectId = subject, Assessments = [.. scores.Select((s, i) => new AssessmentCaPost { AssessmentId = assessments[i].Id, Score = s })] });
        // Stored with LastModified reset to default. The upload test polls for that same value on
        // freshly saved local records.
        await db.Update(record with { LastModified = default });
    }

    /// <summary>Waits for a dialog's save, which goes on after the click returns.</summary>
    private static async Task Eventually(Func<Task<bool>> probe)
    {
        // Probes every 100 ms. The assertion runs only after a failed probe, so it fails the test
        // once 15 seconds have passed without success.
        for (var until = DateTime.UtcNow.AddSeconds(15); !await probe(); await Task.Delay(100))
            Assert.True(DateTime.UtcNow < until, "The record did not arrive");
    }

    /// <summary>
    /// The dropdown index counts .rz-dropdown elements in render order. The item must match its
    /// trimmed text exactly, and the method waits for both the dropdown and the item to appear.
    /// </summary>
    internal static void Choose<T>(IRenderedComponent<T> page, string item, int dropdown = 0) where T : Microsoft.AspNetCore.Components.IComponent
    {
        page.WaitForAssertion(() => Assert.True(page.FindAll(".rz-dropdown").Count > dropdown));
        page.FindAll(".rz-dropdown")[dropdown].Click();
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("li.rz-dropdown-item"), li => li.TextContent.Trim() == item));
        page.FindAll("li.rz-dropdown-item").First(li => li.TextContent.Trim() == item).Click();
    }

    private static async Task<StudentAssessmentModel> OnServerAsync(TestHost host, StudentId student)
    {
        await host.Get<IClientServerSynchronise>().SynchroniseStudentAssessment();
        // Single fails if the server holds none or more than one changed record for the student.
        return host.Store.Changed<StudentAssessmentModel>(host.SchoolLicense).Single(p => p.StudentId == student);
    }

    [Fact]
    public async Task ScoresEnteredInTheDialogAreRefusedAboveTheMaximumAndOtherwiseReachTheServer()
    {
        await using var host = await TestHost.StartAsync();
        var school = await SchoolAsync(host);
        using var ui = new PageContext(host);
        var student = school.Students[0];
        var page = ui.Render<ClassAssessment>();
        Choose(page, "JSS 1");
        Choose(page, "Mathematics", 1);
        page.WaitForAssertion(() => Assert.Contains("Chukwu Ifeanyi", page.Markup));

        // The dialog the page's edit button opens; the page sends the saved scores up.
        var dialog = ui.Render<AddModifyStudentAssessmentDialog>(p => p.Add(d => d.Id, student.Id).Add(d => d.SubjectId, school.Maths));
        // Covers the several input kinds a Radzen numeric field may render. The dialog is expected
        // to show three score fields.
        const string scores = "input.rz-spinner-input, input.rz-numeric-input, input[inputmode]";
        dialog.WaitForAssertion(() => Assert.Equal(3, dialog.FindAll(scores).Count));
        // 25 is above the first assessment's maximum, so the form refuses it and nothing reaches
        // the local database.
        dialog.FindAll(scores)[0].Change("25");
        dialog.Find("form").Submit();
        dialog.WaitForAssertion(() => Assert.Contains("Score cannot be higher than 20", dialog.Markup));
        Assert.Equal(0, await host.Get<ILocalDataAccess<StudentAssessmentModel>>().SearchCount());

        foreach (var (index, score) in new[] { (0, "18"), (1, "15"), (2, "50") })
            dialog.FindAll(scores)[index].Change(score);
        dialog.Find("form").Submit();
        // Polls the server store because the save carries on after Submit returns and the page
        // then sends the record up.
        await Eventually(() => Task.FromResult(host.Store.Changed<StudentAssessmentModel>(host.SchoolLicense).Count == 1));

        var stored = host.Store.Changed<StudentAssessmentModel>(host.SchoolLicense).Single();
        Assert.Equal([18, 15, 50], Assert.Single(stored.SubjectsAssessment, p => p.SubjectId == school.Maths).Assessments.Select(p => p.Score));
        // 18 + 15 + 50 = 83, the total the page shows once the save's message reaches it.
        page.WaitForAssertion(() => Assert.Contains(">83<", page.Markup));
    }

    [Fact]
    public async Task AnUploadedScoreSheetIsPreviewedAndSavedForTheClassStudentsItNames()
    {
        await using var host = await TestHost.StartAsync();
        var school = await SchoolAsync(host);
        // Adebayo's old English scores are pushed first. The preview then shows the old total, 10
        // + 10 + 30 = 50.
        await ScoresAsync(host, school, school.Students[0], school.English, 10, 10, 30);
        using var sheet = new MemoryStream();
        sheet.SaveAs(new[]
        {
            new Dictionary<string, object> { ["RegistrationNumber"] = "GAL/001", ["1st CA"] = 17, ["2nd CA"] = 19, ["Exam"] = 55 },
            new Dictionary<string, object> { ["RegistrationNumber"] = "GAL/002", ["1st CA"] = 12, ["2nd CA"] = 30, ["Exam"] = 41 },
            new Dictionary<string, object> { ["RegistrationNumber"] = "GAL/999", ["1st CA"] = 20, ["2nd CA"] = 20, ["Exam"] = 60 },
        });
        await host.Get<IClientServerSynchronise>().SynchroniseStudentAssessment();

        // As the Teacher/Assessment page sends the sheet and opens the preview with the answer.
        var response = await host.Get<IHttpClientService>().HttpClientQuery<CaUploadResponseDto>(sheet.ToArray(), "Assessment", $"UploadCa/{school.Class}/{school.English}", CancellationToken.None);
        // GAL/999 names no student of the class, so only two of the three rows come back.
        Assert.Equal(2, response.UploadedAssessment.Count);
        using var ui = new PageContext(host);
        var preview = ui.Render<CaExcelUploadDialog>(p => p.Add(d => d.Response, response));
        preview.WaitForAssertion(() => Assert.Contains("Old: 50", preview.Markup));
        preview.FindAll("button").Single(b => b.TextContent.Contains("Save Upload Data")).Click();
        // The save writes one local record for each of the two students, with LastModified at
        // default.
        await Eventually(async () => (await host.Get<ILocalDataAccess<StudentAssessmentModel>>().Select(p => p.LastModified == default)).Count == 2);

        Assert.Equal([17, 19, 55], (await OnServerAsync(host, school.Students[0].Id)).SubjectsAssessment.Single(p => p.SubjectId == school.English).Assessments.Select(p => p.Score));
        // 30 is above the second test's maximum of 20: that score is left out.
        Assert.Equal([12, 41], (await OnServerAsync(host, school.Students[1].Id)).SubjectsAssessment.Single(p => p.SubjectId == school.English).Assessments.Select(p => p.Score));
    }

    [Fact]
    public async Task VerifyCaNamesTheStudentsSubjectsAndAssessmentsStillWithoutScores()
    {
        await using var host = await TestHost.StartAsync();
        var school = await SchoolAsync(host);
        // Adebayo has full scores in both subjects. Bello has only two Maths scores and no English
        // at all. Chukwu has none.
        await ScoresAsync(host, school, school.Students[0], school.Maths, 18, 15, 50);
        await ScoresAsync(host, school, school.Students[0], school.English, 10, 10, 30);
        await ScoresAsync(host, school, school.Students[1], school.Maths, 12, 14);
        using var ui = new PageContext(host);

        var page = ui.Render<VerifyCa>();
        Choose(page, "JSS 1");

        page.WaitForAssertion(() => Assert.Contains(ui.Alerts, p => p.Contains("Chukwu Ifeanyi is missing CA")));
        var alert = ui.Alerts.Last(p => p.Contains("missing CA"));
        Assert.Contains("Bello Amina CA is missing English", alert);
        Assert.Contains("Bello Amina is Missing Mathematics - Examination", alert);
        Assert.DoesNotContain("Adebayo", alert);
    }

    [Fact]
    public async Task TwoTraitsAreDefinedAndAStudentIsRatedWithTheClassTeacherAndPrincipalRemarks()
    {
        await using var host = await TestHost.StartAsync();
        var school = await SchoolAsync(host);
        using var ui = new PageContext(host);
        // One trait is defined in each group. Each dialog save is awaited on the server before the
        // next trait is added.
        foreach (var (name, group) in new[] { ("Punctuality", "Affective"), ("Handwriting", "Psychomotor") })
        {
            var dialog = ui.Render<AddModifyAffectiveTypesDialog>(p => p.Add(d => d.Id, AffectiveId.Empty));
            dialog.FindAll("input")[0].Change(name);
            dialog.FindAll("input")[1].Change(group);
            dialog.Find("button").Click();
            // The dialog pushes the trait itself.
            await Eventually(() => Task.FromResult(host.Store.Changed<AffectiveTypesModel>(host.SchoolLicense).Any(p => p.Name == name)));
        }
        // Makes the signed-in admin the class teacher of the students' arm.
        await host.Get<ILocalDataAccess<ClassTeacherModel>>().Update(new ClassTeacherModel
        {
            Id = ClassTeacherId.New(), ClassId = school.Class, ClassArmId = school.Students[0].ClassArmId, TeacherId = host.AdminId, SessionId = school.Session.SessionId, TermId = school.Session.TermId
        });

        // The class teacher's automatic remarks are offered in each student's own words (the dialog shows one student a page).
        await host.Get<ILocalDataAccess<PrincipalTeachersCommentModel>>().Insert(new PrincipalTeachersCommentModel
            { Id = AutoCommentId.New(), CommentType = PrincipalTeachersCommentModel.CommentTypeEnum.ClassTeacher, Comment = "[He] is a diligent pupil who does [his] work well." });
        var offers = ui.Render<AddModifyStudentPsychomotorDialog>(p => p.Add(d => d.Id, AffectivePsychId.Empty));
        // Each student must appear on exactly one page. The seen list keeps a student from being
        // matched twice, and the bracketed words must come back in that student's gender.
        var seen = new List<StudentDetailsModel>();
        for (var page = 0; page < school.Students.Count; page++)
        {
            if (page > 0) // the dialog re-renders its grids after each page: a click on a replaced pager is tried again
                offers.WaitForAssertion(() => offers.FindAll(".rz-pager-next").Last().Click());
            offers.WaitForAssertion(() =>
            {
                var shown = school.Students.Except(seen).Single(s => offers.Find(".rz-data-grid").TextContent.Contains(s.Fullname()));
                var words = shown.Gender == StudentDetailsModel.GenderEnum.Male ? "He is a diligent pupil who does his work well." : "She is a diligent pupil who does her work well.";
                Assert.Equal([words], offers.FindComponent<RadzenAutoComplete>().Instance.Data.Cast<string>());
                seen.Add(shown);
            }, TimeSpan.FromSeconds(15));
        }

        var rate = ui.Render<AddModifyStudentPsychomotorDialog>(p => p.Add(d => d.Id, AffectivePsychId.Empty));
        rate.WaitForAssertion(() => Assert.Equal(10, rate.FindAll("input[type=radio]").Count), TimeSpan.FromSeconds(15));
        await Task.Delay(1000); // the dialog's grids group and page their rows after the first render
        // Two radios are set, so the saved rating holds two entries, Excellent and Fair, compared
        // below in sorted order.
        rate.FindAll("input[type=radio]")[0].Change("Excellent");
        rate.FindAll("input[type=radio]")[8].Change("Fair");
        rate.Find("input.rz-autocomplete-input").Change("A diligent pupil.");
        rate.FindAll("button").Single(b => b.TextContent.Contains("Save")).Click();
        await Eventually(async () => await host.Get<ILocalDataAccess<AffectivePsychMotorModel>>().SearchCount() == 1);

        await host.Get<IClientServerSynchronise>().SynchronisePsychomotor();
        // Exactly one rating reaches the server, for one of the three students.
        var rating = Assert.Single(host.Store.Changed<AffectivePsychMotorModel>(host.SchoolLicense));
        Assert.Contains(rating.StudentId, school.Students.Select(p => p.Id));
        Assert.Equal("A diligent pupil.", rating.ClassTeacherComment);
        Assert.Equal([AffectivePsychModel.RatingsKeyEnum.Excellent, AffectivePsychModel.RatingsKeyEnum.Fair], rating.AffectivePsych.Select(p => p.Rating).Order());

        // The principal's remark, from the dialog the PrincipalRemark page opens for the class; the page sends it up.
        var rated = school.Students.Single(p => p.Id == rating.StudentId);
        var ratings = ui.Render<Galrotro.UILibrary.Components.Pages.Psychomotor.Psychomotor>();
        ratings.WaitForAssertion(() => Assert.Contains(rated.Fullname(), ratings.Markup), TimeSpan.FromSeconds(15));
        await ScoresAsync(host, school, rated, school.Maths, 18, 15, 50);
        // An earlier PrincipalRemark page (prerendered, or left) stops hearing the saves once it is disposed.
        PrincipalRemark left;
        // The PageContext is disposed at the end of this statement, and its page must then be
        // unregistered from the messenger.
        await using (var earlier = new PageContext(host))
            left = earlier.Render<PrincipalRemark>().Instance;
        Assert.False(WeakReferenceMessenger.Default.IsRegistered<SuccessfulActionModel>(left));
        var remarks = ui.Render<PrincipalRemark>();
        Choose(remarks, "JSS 1");
        var principal = ui.Render<AddModifyPrincipalRemarkDialog>(p => p.Add(d => d.ClassId, school.Class).Add(d => d.StudentId, StudentId.Empty));
        principal.WaitForAssertion(() => Assert.Contains(rated.Fullname(), principal.Markup), TimeSpan.FromSeconds(15));
        principal.FindAll("input.form-control").First(p => p.GetAttribute("placeholder") == "Enter Principal Remark").Change("Promoted with distinction.");
        principal.FindAll("button").Single(b => b.TextContent.Contains("Save")).Click();
        // The principal's remark lands on the same server rating record as the class teacher's
        // comment.
        await Eventually(() => Task.FromResult(host.Store.Changed<AffectivePsychMotorModel>(host.SchoolLicense).Single().PrincipalComment == "Promoted with distinction."));
        remarks.WaitForAssertion(() => Assert.Contains(rated.Fullname(), remarks.Markup));
    }

    [Fact]
    public async Task AClassResultIsGeneratedListedDownloadedAsAPdfAndDeleted()
    {
        await using var host = await TestHost.StartAsync();
        var school = await SchoolAsync(host);
        // Adebayo totals 18 + 15 + 50 = 83 and Bello 20 + 20 + 58 = 98, so Adebayo is second of
        // two.
        await ScoresAsync(host, school, school.Students[0], school.Maths, 18, 15, 50);
        await ScoresAsync(host, school, school.Students[1], school.Maths, 20, 20, 58);
        await host.Get<IClientServerSynchronise>().SynchroniseStudentAssessment();
        using var ui = new PageContext(host);

        var page = ui.Render<GenerateResultComponent>();
        Choose(page, "JSS 1");
        page.FindAll("button").Single(b => b.TextContent.Contains("Generate")).Click();
        page.WaitForAssertion(() => Assert.Contains("2025/2026", page.Markup));
        Assert.Contains("Result of 2 students generated", ui.Alerts);

        var view = ui.Render<ViewStudentResult>();
        Choose(view, "JSS 1");
        view.WaitForAssertion(() => Assert.Contains("Bello Amina", view.Markup), TimeSpan.FromSeconds(15));
        Assert.Contains("Adebayo Tunde", view.Markup);

        var client = host.Get<IHttpClientService>();
        var file = await client.ExporterGetToFile($"{school.Session.SessionId}/{school.Session.TermId}/{school.Class}/{school.Students[0].Id}", "ExportReport", "DownloadResult", CancellationToken.None);
        var text = PdfText(Path.Combine(Functions.PreviewDirectory, file));
        Assert.Contains("Adebayo Tunde", text);
        Assert.Contains("Mathematics", text);
        Assert.Contains("Total: 83", text);
        Assert.Contains("Position: 2 of 2", text);

        // A fresh class id has no assessments, so generating its result returns an HttpError
        // status with that message.
        var empty = await client.HttpClientQueryGet<QueryMessage>($"{ClassId.New()}", "Result", "GenerateResult", CancellationToken.None);
        Assert.Equal((QueryMessage.Status.HttpError, "No assessment has been recorded for this class"), (empty!.StatusCode, empty.Message));

        // After the delete, the result summary for the session and term comes back empty.
        var deleted = await client.HttpClientDelete<QueryMessage, ClassId>(school.Class, "Result", $"Delete/{school.Session.SessionId}/{school.Session.TermId}", CancellationToken.None);
        Assert.Equal(QueryMessage.Status.Success, deleted!.StatusCode);
        Assert.Empty((await client.HttpClientQueryGet<List<ResultSummaryDto>>($"{school.Session.SessionId}/{school.Session.TermId}", "Result", "GetResultSummary", CancellationToken.None))!);
    }

    private static string PdfText(string path)
    {
        // Needs pdftotext on the PATH. The "-layout" option keeps text in page order and "-"
        // writes to standard output.
        using var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("pdftotext", ["-layout", path, "-"]) { RedirectStandardOutput = true })!;
        // The output is read to its end before WaitForExit, so a full pipe cannot leave the
        // process waiting on the test.
        var text = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return text;
    }

    [Fact]
    public void ResultsTotalEachSubjectAverageOverTheSubjectsAndShareAPlaceOnATie()
    {
        StudentAssessmentModel Scores(params int[][] subjects) => new()
        {
            StudentId = StudentId.New(),
            SubjectsAssessment = [.. subjects.Select(s => new SubjectAssessmentModel { SubjectId = SubjectId.New(), Assessments = [.. s.Select(v => new AssessmentCaPost { Score = v })] })]
        };
        // The first student's subject totals are 70 and 90, making 160 with an average of 80. The
        // tied student has the same two subjects in reverse order, so also 160.
        var first = Scores([10, 20, 40], [20, 20, 50]);
        var tied = Scores([20, 20, 50], [10, 20, 40]);
        var third = Scores([5, 5, 10], [10, 10, 20], [0, 0, 7]);

        // The inputs are given out of order, so Compute must rank them itself.
        var results = AssessmentEndpoints.Compute([third, first, tied]);

        var top = results.Single(p => p.StudentId == first.StudentId);
        Assert.Equal([70, 90], top.Subjects.Select(p => p.Total));
        Assert.Equal((160, 80m, 1), (top.Total, top.Average, top.Position));
        // The tie gives both students position 1.
        Assert.Equal(1, results.Single(p => p.StudentId == tied.StudentId).Position);
        var last = results.Single(p => p.StudentId == third.StudentId);
        // The third student totals 20 + 40 + 7 = 67 over three subjects, an average of 22.33. The
        // place after the two-way tie is 3, not 2.
        Assert.Equal((67, 22.33m, 3), (last.Total, last.Average, last.Position));
    }
}
