/*
 * Exercises student registration and the student and subject pages against a test host that
 * SchoolAsync seeds with JSS 1 (arm A and a registration-number format) and JSS 2 (neither). Data
 * enters in two ways: through AddModifyStudentDialog, where Fill and Set drive the Radzen inputs,
 * or as AddStudentDto captures written to the local database and pushed by the student sync. The
 * server store is then read for the result, which checks numbering, filtering, export, suspension,
 * deletion and offline capture. ClassTeacherAsync adds a signed-in class teacher of JSS 1 A for
 * the subject-assignment tests.
 */
using Bunit;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Galrotro.UILibrary.Components.Pages.Student;
using Galrotro.UILibrary.Processors;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using UIApplicationLayer.HttpClientServices;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Processors;
using Formatter = CommonLibrary.Processor.RegNumberFormatter.RegFormatterEnum;

namespace Galrotro.Tests;

public class StudentTests
{
    /// <summary>
    /// The ids are static, so every test in the class uses the same values, each inside its own
    /// host.
    /// </summary>
    private static readonly ClassId Jss1 = ClassId.New(), Jss2 = ClassId.New();
    private static readonly ClassArmId ArmA = ClassArmId.New();

    /// <summary>
    /// Signed in, with two classes (JSS 1 with an arm and a registration-number format, JSS 2 without either) on the server and here,
    /// and the format of another class read first.
    /// </summary>
    private static async Task<TestHost> SchoolAsync()
    {
        var host = await TestHost.StartAsync();
        await host.SignedInSessionAsync();
        // These writes go straight to the server store. The synchronise calls at the end copy them
        // into the local database.
        host.Store.Store(host.SchoolLicense, [new SchoolClassesModel { Id = Jss1, ClassName = "JSS 1", HasArm = true }, new SchoolClassesModel { Id = Jss2, ClassName = "JSS 2" }]);
        host.Store.Store(host.SchoolLicense, [new ClassArmsModel { Id = ArmA, ClassId = Jss1, Name = "A" }]);
        host.Store.Store(host.SchoolLicense, [new RegistrationNumberModel
        {
            // The tests expect this format to produce JS/001, JS/002 and so on for JSS 1: the
            // text, then a slash, then a three-digit running number.
            Id = RegNumberId.New(), ClassIds = [Jss1],
            Formats = [new() { Format = Formatter.TextFormatter, Value = "js" }, new() { Format = Formatter.Separator, Value = "slash" }, new() { Format = Formatter.IncrementalNumberFormatter, AdditionalValue = 3 }]
        }, new RegistrationNumberModel { Id = new(new Guid("00000000-0000-0000-0000-000000000001")), ClassIds = [ClassId.New()], Formats = [new() { Format = Formatter.TextFormatter, Value = "ss" }] }]);
        // Classes, arms and formats must be local before any dialog opens, because its class, arm
        // and format checks read the local copies.
        await host.Get<IClientServerSynchronise>().SynchroniseClass();
        await host.Get<IClientServerSynchronise>().SynchroniseClassArm();
        await host.Get<IClientServerSynchronization>().SynchroniseRegistrationNumber();
        return host;
    }

    /// <summary>What choosing a value in a Radzen input does: its ValueChanged, then its Change where it takes the value.</summary>
    private static async Task Set<TComponent>(IRenderedComponent<IComponent> dialog, object value) where TComponent : IComponent
    {
        // Takes the first component of that type in the render tree, so a page holding two such
        // dropdowns always sets the first.
        var input = dialog.FindComponents<TComponent>().First().Instance;
        // Looks up the ValueChanged and Change properties by reflection; a component without
        // either property fails on the null-forgiving access.
        foreach (var callback in new[] { "ValueChanged", "Change" }.Select(p => typeof(TComponent).GetProperty(p)!.GetValue(input)!))
            if (callback.GetType().GetMethod("InvokeAsync", [value.GetType()]) is { } invoke)
                await dialog.InvokeAsync(() => (Task)invoke.Invoke(callback, [value])!);
    }

    private static async Task Fill(IRenderedComponent<AddModifyStudentDialog> dialog, string surname, string firstname, ClassId classId, string regNumber = "")
    {
        // Waits for the surname input, because the dialog renders its form only after loading.
        dialog.WaitForElement("input[placeholder='Enter Surname']").Change(surname);
        dialog.Find("input[placeholder='Enter Firstname']").Change(firstname);
        dialog.Find("input[placeholder='Enter Registration Number or Leave Empty']").Change(regNumber);
        await Set<RadzenDropDown<StudentDetailsModel.GenderEnum>>(dialog, StudentDetailsModel.GenderEnum.Female);
        await Set<RadzenDatePicker<DateOnly>>(dialog, new DateOnly(2014, 3, 2));
        await Set<RadzenDropDown<ClassId>>(dialog, classId);
        // Only JSS 1 has an arm, so an arm is chosen only for that class.
        if (classId == Jss1)
            await Set<RadzenDropDown<ClassArmId>>(dialog, ArmA);
        // A passport is supplied through the file input's callbacks: first the file name, then a
        // PNG data URL as the value.
        var passport = dialog.FindComponent<RadzenFileInput<string>>().Instance;
        await dialog.InvokeAsync(() => passport.FileNameChanged.InvokeAsync("passport.png"));
        await dialog.InvokeAsync(() => passport.ValueChanged.InvokeAsync("data:image/png;base64,iVBORw0KGgo="));
    }

    /// <summary>
    /// Awaits the probe every 100 ms for up to 15 seconds and returns its first non-null result;
    /// otherwise it throws TimeoutException.
    /// </summary>
    private static async Task<T> Eventually<T>(Func<Task<T?>> probe) where T : class
    {
        for (var until = DateTime.UtcNow.AddSeconds(15); DateTime.UtcNow < until; await Task.Delay(100))
            if (await probe() is { } found)
                return found;
        throw new TimeoutException("The record did not arrive");
    }

    [Fact]
    public async Task StudentsRegisteredInTheDialogReachTheServerWhichNumbersThoseOfAClassWithAFormat()
    {
        await using var host = await SchoolAsync();
        using var ui = new PageContext(host);
        var dialog = ui.Render<AddModifyStudentDialog>(p => p.Add(d => d.Id, StudentId.Empty));

        // The same dialog is filled twice and each attempt is refused. The empty surname gives the
        // first alert. JSS 2, which has no format, with no number typed gives the second, and
        // nothing is stored.
        await Fill(dialog, "", "Ada", Jss1);
        dialog.Find("button[type='submit']").Click();
        await Fill(dialog, "Bello", "Sam", Jss2);
        dialog.Find("button[type='submit']").Click();
        dialog.WaitForAssertion(() => Assert.Equal(["Surname or Firstname cannot be empty", "Registration Number cannot be empty if Registration Number Format has been declared."], ui.Alerts.ToArray()));

        // "okafor ada" is saved with no number. The server stores the name capitalised and numbers
        // the student by the JSS 1 format.
        await Fill(dialog, "okafor", "ada", Jss1);
        dialog.Find("button[type='submit']").Click();
        dialog.WaitForAssertion(() => Assert.Contains("Student added successfully", ui.Alerts));
        // Bello in JSS 2 is saved with a number typed by hand, and the server keeps that number
        // unchanged.
        await Fill(dialog, "Bello", "Sam", Jss2, "B/001");
        dialog.Find("button[type='submit']").Click();

        // Waits until both students are on the server before the registration numbers are checked.
        var stored = await Eventually(() => Task.FromResult(host.Store.Changed<StudentDetailsModel>(host.SchoolLicense) is { Count: 2 } all ? all : null));
        Assert.Equal("JS/001", stored.Single(p => p.Surname == "Okafor").RegistrationNumber);
        Assert.Equal("B/001", stored.Single(p => p.Surname == "Bello").RegistrationNumber);
    }

    /// <summary>Students captured here (as the dialog leaves them) and sent by the program's student sync.</summary>
    private static async Task<List<StudentDetailsModel>> RegisteredAsync(TestHost host, params AddStudentDto[] captures)
    {
        foreach (var capture in captures)
            await host.Get<ILocalDataAccess<AddStudentDto>>().Insert(capture with { Id = StudentId.New(), LicenseId = host.SchoolLicense, Passport = [1], Gender = StudentDetailsModel.GenderEnum.Male, DateOfBirth = new DateOnly(2014, 1, 1) });
        // The sync sends the captures. The local StudentDetailsModel rows returned afterwards are
        // what the sync brought back.
        await host.Get<IClientServerSynchronization>().SynchroniseStudents();
        return await host.Get<ILocalDataAccess<StudentDetailsModel>>().Select(p => p.LicenseId == host.SchoolLicense);
    }

    [Fact]
    public async Task TheListIsFilteredByClassArmAndSubjectAndSearchedAndExportsTheListedStudentsAsAPdf()
    {
        await using var host = await SchoolAsync();
        var session = host.Get<UserLocalData>();
        (session.SessionId, session.TermId) = (SessionId.New(), TermId.New());
        var maths = new SubjectModel { Id = SubjectId.New(), SubjectName = "Mathematics", SubjectCategory = SubjectModel.Category.School };
        var armB = new ClassArmsModel { Id = ClassArmId.New(), ClassId = Jss1, Name = "B" };
        host.Store.Store(host.SchoolLicense, [armB]);
        host.Store.Store(host.SchoolLicense, [maths]);
        await host.Get<IClientServerSynchronise>().SynchroniseSubject();
        await host.Get<IClientServerSynchronise>().SynchroniseClassArm();
        // Okafor and Eze are in JSS 1 A, Musa in JSS 1 B and Bello in JSS 2. Only Okafor takes
        // Mathematics.
        var students = await RegisteredAsync(host, new() { Surname = "Okafor", Firstname = "Ada", CurrentClassId = Jss1, ClassArmId = ArmA },
            new() { Surname = "Eze", Firstname = "Obi", CurrentClassId = Jss1, ClassArmId = ArmA }, new() { Surname = "Bello", Firstname = "Sam", CurrentClassId = Jss2, RegistrationNumber = "B/001" },
            new() { Surname = "Musa", Firstname = "Ali", CurrentClassId = Jss1, ClassArmId = armB.Id });
        // Stored only in the local database, where the page's subject filter reads it.
        await host.Get<ILocalDataAccess<StudentSubjectModel>>().Insert(new StudentSubjectModel
        {
            Id = StudentSubjectId.New(), LicenseId = host.SchoolLicense, SessionId = session.SessionId, TermId = session.TermId, ClassId = Jss1,
            StudentId = students.Single(p => p.Surname == "Okafor").Id, SubjectList = [maths.Id]
        });

        using var ui = new PageContext(host);
        // The page asks the browser for its size through JS interop, so a fixed width is supplied
        // here.
        ui.JSInterop.Setup<BrowserDimension>("getDimensions").SetResult(new BrowserDimension { Width = 1400 });
        var page = ui.Render<AddStudent>();
        page.WaitForAssertion(() => Assert.Contains("Bello", page.Markup));

        // Picking JSS 1 hides Bello of JSS 2 while Musa of arm B stays listed.
        await Set<RadzenDropDown<ClassId>>(page, Jss1);
        page.WaitForAssertion(() => Assert.DoesNotContain("Bello", page.Markup));
        Assert.Contains("Musa", page.Markup);
        page.WaitForAssertion(() => Assert.Equal(3, page.FindComponent<RadzenDropDown<ClassArmId>>().Instance.Data.Cast<object>().Count()));
        // Picking arm A hides Musa and keeps Eze.
        await Set<RadzenDropDown<ClassArmId>>(page, ArmA);
        page.WaitForAssertion(() => Assert.DoesNotContain("Musa", page.Markup));
        Assert.Contains("Eze", page.Markup);
        page.WaitForAssertion(() => Assert.Equal(2, page.FindComponent<RadzenDropDown<SubjectId>>().Instance.Data.Cast<object>().Count()));
        // Mathematics leaves only Okafor, the one student with a subject record for it.
        await Set<RadzenDropDown<SubjectId>>(page, maths.Id);
        page.WaitForAssertion(() => Assert.DoesNotContain("Eze", page.Markup));
        Assert.Contains("Okafor", page.Markup);

        // Clearing the subject and typing "Ez" in the search hides Okafor and keeps Eze.
        await Set<RadzenDropDown<SubjectId>>(page, SubjectId.Empty);
        page.Find("input[type='search']").Input("Ez");
        page.WaitForAssertion(() => Assert.DoesNotContain("Okafor", page.Markup));
        Assert.Contains("Eze", page.Markup);

        // The export is started through the header component's callback and is not awaited; the
        // PDF is polled for in the preview directory instead.
        var export = page.InvokeAsync(() => page.FindComponent<Galrotro.UILibrary.Components.AAAComponent.DatagridHeaderComponent>().Instance.ExportChanged.InvokeAsync(UIApplicationLayer.Models.ExportTypeEnum.DownloadPdf));
        var file = await Eventually(() => Task.FromResult(Directory.GetFiles(Functions.PreviewDirectory, "*.pdf").FirstOrDefault()));
        using var pdf = UglyToad.PdfPig.PdfDocument.Open(await File.ReadAllBytesAsync(file));
        var text = string.Concat(pdf.GetPages().Select(p => p.Text));
        // Okafor, whom the search hid, is still in the PDF, while Bello of JSS 2 is not. The
        // export therefore follows the class and arm filters and ignores the search text.
        Assert.Contains("Okafor Ada", text.Replace("\n", " "));
        Assert.DoesNotContain("Bello", text);
    }

    [Fact]
    public async Task AStudentIsModifiedAndSuspendedInTheDialogAndDeletedFromTheListsContextMenu()
    {
        await using var host = await SchoolAsync();
        var students = await RegisteredAsync(host, new() { Surname = "Okafor", Firstname = "Ada", CurrentClassId = Jss1, ClassArmId = ArmA }, new() { Surname = "Bello", Firstname = "Sam", CurrentClassId = Jss2, RegistrationNumber = "B/001" });
        using var ui = new PageContext(host);
        ui.JSInterop.Setup<BrowserDimension>("getDimensions").SetResult(new BrowserDimension { Width = 1400 });

        // Opens the dialog for Okafor in modify mode, changes the first name and sets the status
        // to Suspended.
        var dialog = ui.Render<AddModifyStudentDialog>(p => p.Add(d => d.Id, students.Single(p => p.Surname == "Okafor").Id));
        dialog.WaitForElement("input[placeholder='Enter Firstname']").Change("adaeze");
        await Set<RadzenRadioButtonList<StudentDetailsModel.StatusEnum>>(dialog, StudentDetailsModel.StatusEnum.Suspended);
        dialog.Find("button[type='submit']").Click();
        var modified = await Eventually(() => Task.FromResult(host.Store.Changed<StudentDetailsModel>(host.SchoolLicense).SingleOrDefault(p => p.Firstname == "Adaeze")));
        // The modification keeps the JS/001 the server gave at the first sync and the one-byte
        // passport written by RegisteredAsync.
        Assert.Equal((StudentDetailsModel.StatusEnum.Suspended, "JS/001", 1), (modified.Status, modified.RegistrationNumber, modified.Passport.Length));

        // The context-menu and dialog hosts are rendered before the page, so the menu and the
        // delete confirmation have somewhere to appear.
        var menu = ui.Render<RadzenContextMenu>();
        var confirm = ui.Render<RadzenDialog>();
        var page = ui.Render<AddStudent>();
        page.WaitForAssertion(() => Assert.Contains("Bello", page.Markup));
        // A right-click on a Bello cell opens the row's context menu. Delete is chosen there and
        // then confirmed in the dialog.
        await page.InvokeAsync(() => page.FindAll("td").First(p => p.TextContent.Contains("Bello")).ContextMenu());
        menu.WaitForElement("li.rz-navigation-item");
        menu.FindAll("li.rz-navigation-item").Single(p => p.TextContent.Contains("Delete")).Click();
        confirm.WaitForElement("button");
        confirm.FindAll("button").Single(p => p.TextContent.Trim() == "Delete").Click();
        page.WaitForAssertion(() => Assert.DoesNotContain("Bello", page.Markup), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain(host.Store.Changed<StudentDetailsModel>(host.SchoolLicense), p => p.Surname == "Bello");
    }

    [Fact]
    public async Task AStudentCapturedWhileTheServerIsUnreachableStaysHereAndIsSentOnceItAnswers()
    {
        await using var host = await SchoolAsync();
        var settings = host.Get<IConfiguration>();
        var serverUrl = settings["ServerUrl"];
        // Pointing ServerUrl at port 9 on the loopback address makes the sync's requests fail. The
        // capture then stays in the local database and nothing reaches the server.
        settings["ServerUrl"] = "http://127.0.0.1:9";
        await RegisteredAsync(host, new AddStudentDto { Surname = "Okafor", Firstname = "Ada", CurrentClassId = Jss1, ClassArmId = ArmA });
        Assert.Empty(host.Store.Changed<StudentDetailsModel>(host.SchoolLicense));
        Assert.Single(await host.Get<ILocalDataAccess<AddStudentDto>>().Select(p => true));

        // With the URL restored, the same sync sends the waiting capture.
        settings["ServerUrl"] = serverUrl;
        await host.Get<IClientServerSynchronization>().SynchroniseStudents();
        var sent = Assert.Single(host.Store.Changed<StudentDetailsModel>(host.SchoolLicense));
        await host.Get<IClientServerSynchronization>().SynchroniseStudents();
        // A second sync does not send the student again, since LastModified on the server is
        // unchanged. The capture is removed once it has been sent.
        Assert.Equal(sent.LastModified, Assert.Single(host.Store.Changed<StudentDetailsModel>(host.SchoolLicense)).LastModified);
        Assert.Empty(await host.Get<ILocalDataAccess<AddStudentDto>>().Select(p => true));
        Assert.Single(await host.Get<ILocalDataAccess<StudentDetailsModel>>().Select(p => p.LicenseId == host.SchoolLicense));
    }

    [Fact]
    public async Task TheServerNumbersStudentsOfAFormattedClassInTurnAndKeepsNumbersGivenOrAlreadyMade()
    {
        await using var host = await SchoolAsync();
        // S0 and S1 are in JSS 1 with no number, S2 is in JSS 1 with "OWN/7", and S3 is in JSS 2
        // with no number.
        AddStudentDto[] captures = [.. new[] { (Jss1, ""), (Jss1, ""), (Jss1, "OWN/7"), (Jss2, "") }.Select((p, i) => new AddStudentDto
            { Id = StudentId.New(), Surname = $"S{i}", Firstname = "F", CurrentClassId = p.Item1, RegistrationNumber = p.Item2 })];
        Task<List<AddStudentDto>?> Send(params AddStudentDto[] students) => host.Get<IHttpClientService>().HttpClientQuery<List<AddStudentDto>>(
            new DataQueryModel<List<AddStudentDto>> { TypeEnum = QueryTypeEnum.Create, Data = [.. students] }, "Student", "SyncStudent", CancellationToken.None);

        // Sent straight to the server's SyncStudent endpoint, without going through the local
        // database.
        await Send(captures);
        // Resending S0 with a new first name must keep its JS/001 and must not draw JS/003.
        await Send(captures[0] with { Firstname = "Modified" });

        var stored = host.Store.Changed<StudentDetailsModel>(host.SchoolLicense).OrderBy(p => p.Surname);
        // The order by surname S0 to S3 gives JS/001 and JS/002 in turn, the typed number kept,
        // and no number for the class without a format; a null number is compared as "".
        Assert.Equal(["JS/001", "JS/002", "OWN/7", ""], stored.Select(p => p.RegistrationNumber ?? ""));
    }

    /// <summary>
    /// A class teacher of JSS 1 A signed in (the state a teacher's sign-in leaves) in the school's current session and term, with two
    /// students of his class, two subjects, and their subjects of the last term on the server.
    /// </summary>
    private static async Task<(TestHost, List<StudentDetailsModel>, SubjectModel[])> ClassTeacherAsync()
    {
        var host = await SchoolAsync();
        // Okafor and Eze are registered in JSS 1 A, so the admission order is Okafor, then Eze.
        var students = await RegisteredAsync(host, new AddStudentDto { Surname = "Okafor", Firstname = "Ada", CurrentClassId = Jss1, ClassArmId = ArmA },
            new AddStudentDto { Surname = "Eze", Firstname = "Obi", CurrentClassId = Jss1, ClassArmId = ArmA });
        var session = host.Get<UserLocalData>();
        (session.AdminId, session.UserId, session.SessionId, session.TermId) = (host.AdminId, UserId.New(), SessionId.New(), TermId.New());
        SubjectModel[] subjects = [new() { Id = SubjectId.New(), SubjectName = "Mathematics", SubjectCategory = SubjectModel.Category.Both }, new() { Id = SubjectId.New(), SubjectName = "English", SubjectCategory = SubjectModel.Category.Both }];
        host.Store.Store(host.SchoolLicense, subjects);
        host.Store.Store(host.SchoolLicense, [new SchoolSessionModel { Id = session.SessionId, SessionName = "2026/2027", IsSessionActive = true }]);
        host.Store.Store(host.SchoolLicense, [new TermModel { Id = session.TermId, TermName = "Second Term", IsActive = true }]);
        // The last term shares the current session but has its own term id. Each student took
        // Mathematics in it, and those records exist only on the server.
        var lastTerm = TermId.New();
        host.Store.Store(host.SchoolLicense, students.Select(p => new StudentSubjectModel
            { Id = StudentSubjectId.New(), StudentId = p.Id, ClassId = Jss1, SessionId = session.SessionId, TermId = lastTerm, SubjectList = [subjects[0].Id] }));
        await host.Get<IClientServerSynchronise>().SynchroniseSubject();
        // Written only locally, since the page reads the teacher's class and arm from the local
        // database.
        await host.Get<ILocalDataAccess<ClassTeacherModel>>().Insert(new ClassTeacherModel
            { Id = ClassTeacherId.New(), LicenseId = host.SchoolLicense, TeacherId = session.UserId, ClassId = Jss1, ClassArmId = ArmA, SessionId = session.SessionId, TermId = session.TermId });
        return (host, students, subjects);
    }

    /// <summary>
    /// Reads from the server store and keeps only the records of the session's current term, which
    /// leaves out the last-term records.
    /// </summary>
    private static List<StudentSubjectModel> CurrentSubjects(TestHost host)
        => host.Store.Changed<StudentSubjectModel>(host.SchoolLicense).Where(p => p.TermId == host.Get<UserLocalData>().TermId).ToList();

    [Fact]
    public async Task AClassTeacherAssignsSubjectsToTwoStudentsAndRemovesOneAssignment()
    {
        var (host, students, subjects) = await ClassTeacherAsync();
        await using var _ = host;
        using var ui = new PageContext(host);
        var menu = ui.Render<RadzenContextMenu>();
        var confirm = ui.Render<RadzenDialog>();
        var page = ui.Render<AssignStudentSubject>();

        foreach (var student in students)
        {
            // Waits until the student dropdown has loaded that student before choosing them.
            page.WaitForAssertion(() => Assert.Contains(student.Firstname, page.FindComponent<RadzenDropDown<StudentId>>().Markup));
            await Set<RadzenDropDown<StudentId>>(page, student.Id);
            // The subjects picked one after another in the multi-select.
            foreach (var subject in subjects)
                page.FindAll("li.rz-multiselect-item").Single(p => p.TextContent.Trim() == subject.SubjectName).Click();
            page.FindAll("button").Single(p => p.TextContent.Contains("Save")).Click();
            // Waits for each save to reach the server before the next student is chosen, so the
            // two saves cannot overlap.
            await Eventually(() => Task.FromResult(CurrentSubjects(host).FirstOrDefault(p => p.StudentId == student.Id)));
        }
        Assert.All(CurrentSubjects(host), p => Assert.Equal(subjects.Select(q => q.Id).Order(), p.SubjectList.Order()));
        // The arm was never chosen on the page, yet each record carries ArmA, the arm the teacher
        // holds.
        Assert.All(CurrentSubjects(host), p => Assert.Equal(ArmA, p.ArmId));

        page.WaitForAssertion(() => Assert.Contains("Eze", page.Find(".rz-data-grid").TextContent));
        // A right-click on Eze's cell opens the context menu. Delete, once confirmed, removes only
        // Eze's assignment.
        await page.InvokeAsync(() => page.FindAll(".rz-data-grid td div").First(p => p.TextContent.Contains("Eze")).ContextMenu());
        menu.WaitForElement("li.rz-navigation-item");
        menu.FindAll("li.rz-navigation-item").Single(p => p.TextContent.Contains("Delete")).Click();
        confirm.WaitForElement("button");
        confirm.FindAll("button").Single(p => p.TextContent.Trim() == "Delete").Click();

        page.WaitForAssertion(() => Assert.DoesNotContain("Eze", page.Find(".rz-data-grid").TextContent));
        Assert.Equal([students.Single(p => p.Surname == "Okafor").Id], CurrentSubjects(host).Select(p => p.StudentId));
    }

    [Fact]
    public async Task TheAdministratorPicksAClassArmAndASubjectAndSeesTheStudentsWhoTakeIt()
    {
        var (host, students, subjects) = await ClassTeacherAsync();
        await using var _ = host;
        var session = host.Get<UserLocalData>();
        // Switches the session to the administrator, who picks class and arm freely instead of
        // being held to one class.
        session.UserId = host.AdminId;
        var armB = new ClassArmsModel { Id = ClassArmId.New(), ClassId = Jss1, Name = "B" };
        host.Store.Store(host.SchoolLicense, [armB]);
        await host.Get<IClientServerSynchronise>().SynchroniseClassArm();
        // Musa is the third student registered, so his admission number is 3.
        var musa = (await RegisteredAsync(host, new AddStudentDto { Surname = "Musa", Firstname = "Ali", CurrentClassId = Jss1, ClassArmId = armB.Id })).Single(p => p.Surname == "Musa");
        var (okafor, eze) = (students.Single(p => p.Surname == "Okafor"), students.Single(p => p.Surname == "Eze"));
        // The current term's subjects as the class teachers of JSS 1 A and JSS 1 B saved them.
        host.Store.Store(host.SchoolLicense, [
            new StudentSubjectModel { Id = StudentSubjectId.New(), StudentId = okafor.Id, ClassId = Jss1, ArmId = ArmA, SessionId = session.SessionId, TermId = session.TermId, SubjectList = [subjects[0].Id, subjects[1].Id] },
            new StudentSubjectModel { Id = StudentSubjectId.New(), StudentId = eze.Id, ClassId = Jss1, ArmId = ArmA, SessionId = session.SessionId, TermId = session.TermId, SubjectList = [subjects[1].Id] },
            new StudentSubjectModel { Id = StudentSubjectId.New(), StudentId = musa.Id, ClassId = Jss1, ArmId = armB.Id, SessionId = session.SessionId, TermId = session.TermId, SubjectList = [subjects[1].Id] }]);
        await host.Get<IClientServerSynchronise>().SynchroniseStudentSubject();
        using var ui = new PageContext(host);
        var page = ui.Render<AssignStudentSubject>();
        string Grid() => page.Find(".rz-data-grid").TextContent;
        // Reads the first cell of each row and sorts the values as strings, so the order in which
        // the grid shows them does not matter.
        List<string> AdmissionNumbers() => page.FindAll(".rz-data-grid tbody tr").Select(p => p.QuerySelector("td .rz-cell-data")!.TextContent.Trim()).Order().ToList();

        // The class drop-down (the third) names the classes, the arm drop-down (the second) its arms; each arm lists its own students
        // with the admission numbers the school gave them, in the order they were admitted.
        AssessmentTests.Choose(page, "JSS 1", 2);
        // Choosing arm B lists only Musa.
        AssessmentTests.Choose(page, "B", 1);
        page.WaitForAssertion(() => Assert.Contains("Musa", Grid()));
        Assert.DoesNotContain("Okafor", Grid());
        Assert.Equal(["3"], AdmissionNumbers());
        // Choosing arm A lists Okafor and Eze, and not Musa.
        AssessmentTests.Choose(page, "A", 1);
        page.WaitForAssertion(() => Assert.Contains("Eze", Grid()));
        Assert.Contains("Okafor", Grid());
        Assert.DoesNotContain("Musa", Grid());
        Assert.Equal(["1", "2"], AdmissionNumbers());

        // The subject drop-down (the first) lists who of them takes the subject.
        AssessmentTests.Choose(page, "Mathematics");
        page.WaitForAssertion(() => Assert.DoesNotContain("Eze", Grid()));
        Assert.Contains("Okafor", Grid());
        // English is taken by Eze and Musa, but only Eze appears, because arm A is still the
        // chosen arm.
        AssessmentTests.Choose(page, "English");
        page.WaitForAssertion(() => Assert.Contains("Eze", Grid()));
        Assert.DoesNotContain("Musa", Grid());
    }

    [Fact]
    public async Task AClassTeacherMigratesLastTermsSubjectsOfHisStudentsToTheCurrentTerm()
    {
        var (host, students, subjects) = await ClassTeacherAsync();
        await using var _ = host;
        using var ui = new PageContext(host);
        var dialogs = ui.Render<RadzenDialog>();
        var page = ui.Render<AssignStudentSubject>();

        // Waits for the migrate button, which appears once the page has loaded.
        page.WaitForAssertion(() => Assert.Contains("Migrate Previous Subjects", page.Markup));
        page.FindAll("button").Single(p => p.TextContent.Contains("Migrate Previous Subjects")).Click();
        // The dialog renders its pick list asynchronously. The source then holds the two last-term
        // records, one for each student.
        dialogs.WaitForState(() => dialogs.FindComponents<RadzenPickList<StudentSubjectModel>>().Count == 1);
        var pickList = dialogs.FindComponent<RadzenPickList<StudentSubjectModel>>();
        dialogs.WaitForAssertion(() => Assert.Equal(2, pickList.Instance.Source.Count()));
        // Moves every source record into the target at once by raising TargetChanged with the
        // whole source.
        await dialogs.InvokeAsync(() => pickList.Instance.TargetChanged.InvokeAsync(pickList.Instance.Source));
        dialogs.FindAll("button").Single(p => p.TextContent.Contains("Save")).Click();

        // Waits until both migrated records are on the server under the current term.
        await Eventually(() => Task.FromResult(CurrentSubjects(host) is { Count: 2 } moved ? moved : null));
        // Each copy keeps last term's subject list, Mathematics only, and takes the teacher's arm,
        // ArmA.
        Assert.All(CurrentSubjects(host), p => Assert.Equal([subjects[0].Id], p.SubjectList));
        Assert.All(CurrentSubjects(host), p => Assert.Equal(ArmA, p.ArmId));
        Assert.Equal(students.Select(p => p.Id).Order(), CurrentSubjects(host).Select(p => p.StudentId).Order());
    }
}
