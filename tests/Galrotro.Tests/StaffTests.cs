/*
 * Exercises the staff pages end to end against a started test host: members are added through the
 * staff dialog, then given roles, subjects or a class arm, and one finally signs in and leaves the
 * default password. Each test builds its own host and page context from SignedInAsync. The two
 * helpers TwoStaffAsync and AddStaff drive the real dialog, so every later step depends on the
 * server storing those two members as Bello and Eze. Server-side results are read from host.Store.
 * Anything that arrives asynchronously is awaited through Eventually or WaitForAssertion and is
 * not read at once.
 */
using AngleSharp.Dom;
using Bunit;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Galrotro.Desktop.Controllers;
using Galrotro.UILibrary.Components.Menu;
using Galrotro.UILibrary.Components.Pages.Profile;
using Galrotro.UILibrary.Components.Pages.Staff;
using Galrotro.UILibrary.Components.Pages.Teacher;
using GalrotroServer;
using Microsoft.AspNetCore.Mvc;
using Bunit.TestDoubles;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using Roles = CommonLibrary.Models.ApplicationRoles.Roles;

namespace Galrotro.Tests;

public class StaffTests
{
    /// <summary>
    /// Starts a fresh host with a signed-in session marked online and tied to the host's
    /// administrator. Each call also gives the session a new session and term id, so records a test
    /// stores under them cannot collide with those of another test.
    /// </summary>
    private static async Task<(TestHost Host, UserLocalData Session)> SignedInAsync()
    {
        var host = await TestHost.StartAsync();
        var session = await host.SignedInSessionAsync();
        session.IsInternetAvailable = true;
        session.AdminId = host.AdminId;
        (session.SessionId, session.TermId) = (SessionId.New(), TermId.New());
        return (host, session);
    }

    private static async Task<T> Eventually<T>(Func<T?> probe) where T : class
    {
        // Polls every 100 ms for up to 15 seconds. The probe runs before the first delay, so a
        // record that is already there returns at once. A probe that never yields non-null ends in
        // TimeoutException.
        for (var until = DateTime.UtcNow.AddSeconds(15); DateTime.UtcNow < until; await Task.Delay(100))
            if (probe() is { } found)
                return found;
        throw new TimeoutException("The record did not arrive");
    }

    /// <summary>
    /// Selects the item with the given text in the dropdown at index dropdown. The index counts
    /// every .rz-dropdown in the rendered markup, so it depends on the page's layout order.
    /// </summary>
    private static void Pick<T>(IRenderedComponent<T> page, int dropdown, string item) where T : Microsoft.AspNetCore.Components.IComponent
    {
        // Waits until an item with that text exists in any rendered dropdown, so a list that is
        // still loading is not clicked too early.
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("li.rz-dropdown-item"), li => li.TextContent.Trim() == item));
        page.FindAll(".rz-dropdown")[dropdown].Click();
        page.FindAll("li.rz-dropdown-item").First(li => li.TextContent.Trim() == item).Click();
    }

    /// <summary>Fills the staff dialog and saves; a saved member ends with the dialog's notification.</summary>
    private static async Task AddStaff(IRenderedComponent<AddModifyStaffDialog> dialog, string surname, string firstname, string email)
    {
        // The completion source also serves as the messenger recipient. The weak registration
        // stays alive while this method holds it, and the first NotificationMessage completes it.
        var saved = new TaskCompletionSource();
        WeakReferenceMessenger.Default.Register<NotificationMessage>(saved, (_, _) => saved.TrySetResult());
        // Inputs 0, 1 and 3 take surname, first name and e-mail. Input 2 is left as the dialog
        // fills it.
        foreach (var (input, value) in new[] { (0, surname), (1, firstname), (3, email) })
        {
            dialog.FindAll("input")[input].Change(value);
            // Waits until each value is rendered before going on, so the save cannot read an input
            // that has not yet taken its value.
            dialog.WaitForAssertion(() => Assert.Equal(value, dialog.FindAll("input")[input].GetAttribute("value")));
        }
        Pick(dialog, 0, "Female");
        dialog.FindAll("button").Single(b => b.TextContent.Contains("Add Staff")).Click();
        // An empty surname is refused by the dialog with an alert and no notification, so waiting
        // in that case would only run into the 15-second timeout.
        if (surname.Length > 0)
            await saved.Task.WaitAsync(TimeSpan.FromSeconds(15));
        // Unregisters, so the completed source no longer receives notifications from later saves.
        WeakReferenceMessenger.Default.UnregisterAll(saved);
    }

    /// <summary>A class with two arms and two subjects, as the set-up pages leave them in the local database.</summary>
    private static async Task<SchoolClassesModel> ClassAndSubjectsAsync(TestHost host)
    {
        // The class has HasArm set and gets arms A and B. Both subjects are of category Both.
        // Everything goes into the local database only; nothing is sent to the server.
        var jss1 = new SchoolClassesModel { Id = ClassId.New(), ClassName = "JSS 1", ClassType = SchoolClassesModel.ClassTypeEnum.JuniorSecondary, HasArm = true, LicenseId = host.SchoolLicense };
        await host.Get<ILocalDataAccess<SchoolClassesModel>>().Insert(jss1);
        foreach (var arm in new[] { "A", "B" })
            await host.Get<ILocalDataAccess<ClassArmsModel>>().Insert(new ClassArmsModel { Id = ClassArmId.New(), ClassId = jss1.Id, Name = arm, LicenseId = host.SchoolLicense });
        foreach (var subject in new[] { "Mathematics", "English Language" })
            await host.Get<ILocalDataAccess<SubjectModel>>().Insert(new SubjectModel { Id = SubjectId.New(), SubjectName = subject, SubjectCategory = SubjectModel.Category.Both, LicenseId = host.SchoolLicense });
        return jss1;
    }

    /// <summary>Two teachers added through the staff dialog and stored by the server.</summary>
    private static async Task<List<StaffModel>> TwoStaffAsync(TestHost host, PageContext ui)
    {
        // UserId.Empty opens the dialog in add mode. The surname is typed in lower case, yet the
        // later order and the assertions expect "Eze".
        await AddStaff(ui.Render<AddModifyStaffDialog>(p => p.Add(d => d.Id, UserId.Empty)), "eze", "chidi", "Chidi@galrotro.school");
        await AddStaff(ui.Render<AddModifyStaffDialog>(p => p.Add(d => d.Id, UserId.Empty)), "Bello", "Amina", "amina@galrotro.school");
        // Leaves out the administrator and waits until exactly two members are stored. Ordering by
        // last name puts Bello at index 0 and Eze at index 1, and the tests rely on that order.
        return await Eventually(() => host.Store.Changed<StaffModel>(host.SchoolLicense).Where(p => p.Id != host.AdminId).OrderBy(p => p.Lastname).ToList() is { Count: 2 } s ? s : null);
    }

    [Fact]
    public async Task StaffAreAddedAndModifiedAndANewMemberSignsInWithTheServersPasswordUpToTheLicenceCheck()
    {
        var (host, _) = await SignedInAsync();
        await using var _host = host;
        using var ui = new PageContext(host);
        // Grants only the RegisterStaff role, encoded as its integer value.
        ui.AddAuthorization().SetAuthorized("admin@galrotro.school").SetRoles($"{(int)Roles.RegisterStaff}");
        var list = ui.Render<ViewStaff>();

        var dialog = ui.Render<AddModifyStaffDialog>(p => p.Add(d => d.Id, UserId.Empty));
        // The missing surname yields the alert checked next, and no member is stored.
        await AddStaff(dialog, "", "Chidi", "chidi@galrotro.school");
        Assert.Contains("Surname or Firstname cannot be empty", ui.Alerts);
        var staff = await TwoStaffAsync(host, ui);
        // The server stored "eze" as "Eze", so the surname is capitalised on the way in.
        Assert.Equal(["Bello", "Eze"], staff.Select(p => p.Lastname));
        list.WaitForAssertion(() => Assert.Contains("Eze Chidi", list.Markup));

        // staff[1] is Eze. Passing an existing id opens the dialog in modify mode, and it waits
        // for the telephone field to appear once the member has loaded.
        var modify = ui.Render<AddModifyStaffDialog>(p => p.Add(d => d.Id, staff[1].Id));
        modify.WaitForElement("input[placeholder='Enter Telephone Number']", TimeSpan.FromSeconds(15)).Change("08031234567");
        // The save button keeps the text "Add Staff" in modify mode as well.
        modify.FindAll("button").Single(b => b.TextContent.Contains("Add Staff")).Click();
        await Eventually(() => host.Store.Changed<StaffModel>(host.SchoolLicense).FirstOrDefault(p => p.Telephone == "08031234567"));

        // The server made the new member a password of its own, marked as the default one, and sent it.
        var mail = host.Store.Database.GetCollection<SentMail>("Outbox").FindOne(p => p.To == "amina@galrotro.school");
        // staff[0] is Bello, whose e-mail matches the mail read above. Her record is marked with
        // IsPasswordReset as soon as she is created.
        Assert.True(host.Store.Staff.FindById(staff[0].Id.Value).IsPasswordReset);
        var login = new LoginController(host.Services, host.Get<IHttpClientService>(), host.Get<UserLocalData>());
        var result = await login.Login(new CommonUserModel { Email = "amina@galrotro.school", Password = mail.Password }, CancellationToken.None);
        // The mailed password is accepted, and the sign-in ends in a redirect with Error=disabled,
        // not in a failed password.
        Assert.Equal("/Login?Error=disabled", Assert.IsType<RedirectResult>(result).Url);
    }

    [Fact]
    public async Task TheAdministratorGivesAMemberTheRolesOfASubjectTeacherAndTheirRolesChange()
    {
        var (host, session) = await SignedInAsync();
        await using var _host = host;
        using var ui = new PageContext(host);
        var bello = (await TwoStaffAsync(host, ui))[0];

        var page = ui.Render<StaffRole>();
        page.WaitForElement(".rz-dropdown");
        Pick(page, 0, "Bello Amina");
        foreach (var role in new[] { Roles.SubjectTeacher, Roles.Teacher })
        {
            // Interpolating the enum gives its name, and that name matches the aria-label of the
            // item in the pick list's source.
            page.WaitForElement($".rz-picklist-source-wrapper li[aria-label='{role}']").Click();
            // The arrow button moves the selected item into the pick list's target.
            page.FindAll(".rz-picklist button").First(b => b.TextContent.Trim() == "keyboard_arrow_right").Click();
        }
        page.FindAll("button").First(b => b.TextContent.Contains("Save")).Click();
        page.WaitForAssertion(() => Assert.Contains("Roles of Bello Amina saved", ui.Alerts), TimeSpan.FromSeconds(15));

        var roles = await host.Get<IHttpClientService>().HttpClientQueryGet<UserRolesModel>($"{bello.Id}", "User", "Roles", CancellationToken.None);
        // The roles are sorted before they are compared, so the order in which the server returns
        // them does not matter.
        Assert.Equal([Roles.SubjectTeacher, Roles.Teacher], roles!.Roles.Order());

        // Only an administrator gets the role editor: any other user sees the roles they hold.
        session.ClearRoles();
        // With only the Teacher role, the page shows the user's own roles and no staff picker.
        session.Roles([Roles.Teacher]);
        var own = ui.Render<StaffRole>();
        Assert.DoesNotContain("Select Staff", own.Markup);
        Assert.Contains("Teacher", own.Find(".rz-data-grid").TextContent);
    }

    [Fact]
    public async Task TwoClassSubjectPairsAssignedToATeacherShowInTheTutorSummary()
    {
        var (host, _) = await SignedInAsync();
        await using var _host = host;
        using var ui = new PageContext(host);
        var bello = (await TwoStaffAsync(host, ui))[0];
        await ClassAndSubjectsAsync(host);

        var page = ui.Render<AssignSubject>();
        page.WaitForElement(".rz-dropdown");
        Pick(page, 0, "Bello Amina");
        foreach (var subject in new[] { "Mathematics", "English Language" })
        {
            // The source list is filled again after each move, so the test waits for it before
            // looking up the next subject.
            page.WaitForElement(".rz-picklist-source-wrapper li");
            page.FindAll(".rz-picklist-source-wrapper li").First(li => li.TextContent.Contains(subject)).Click();
            page.FindAll(".rz-picklist button").First(b => b.TextContent.Trim() == "keyboard_arrow_right").Click();
        }
        page.FindAll("button").First(b => b.TextContent.Contains("Save")).Click();
        page.WaitForAssertion(() => Assert.Contains("2 subject(s) assigned to Bello Amina", ui.Alerts), TimeSpan.FromSeconds(15));

        // Both subjects end up in one record for the teacher, not in one record per subject.
        var stored = Assert.Single(host.Store.Changed<TeachersSubjectModel>(host.SchoolLicense));
        Assert.Equal((bello.Id, 2), (stored.TeacherId, stored.Subjects.Count));
        // Clearing the teacher brings back the summary of every tutor, and Bello must be listed in
        // it.
        page.Find(".rz-dropdown-clear-icon").Click();
        page.WaitForAssertion(() => Assert.Contains("Bello Amina", page.Find(".rz-data-grid").TextContent));
    }

    [Fact]
    public async Task ATeacherBecomesClassTeacherOfAnArmWhichIsThenNoLongerOfferedAndIsRemovedAgain()
    {
        var (host, _) = await SignedInAsync();
        await using var _host = host;
        using var ui = new PageContext(host);
        await TwoStaffAsync(host, ui);
        await ClassAndSubjectsAsync(host);
        // A RadzenDialog host is rendered first, so the removal's confirmation has somewhere to
        // appear.
        var dialogs = ui.Render<RadzenDialog>();

        var page = ui.Render<AssignClassTeacher>();
        page.WaitForElement(".rz-dropdown");
        // Dropdowns 0, 1 and 2 are class, arm and teacher. Each Pick waits until its item exists.
        Pick(page, 0, "JSS 1");
        Pick(page, 1, "A");
        Pick(page, 2, "Eze Chidi");
        page.FindAll("button").First(b => b.TextContent.Contains("Save")).Click();
        var stored = await Eventually(() => host.Store.Changed<ClassTeacherModel>(host.SchoolLicense).SingleOrDefault());

        // A class arm has one class teacher a term: arm A is no longer offered, B still is.
        page.WaitForAssertion(() => Assert.Contains("Eze Chidi", page.Find(".rz-data-grid-data").TextContent));
        Pick(page, 0, "JSS 1");
        // Choosing JSS 1 again leaves only arm B in the arm dropdown, because A now has a class
        // teacher.
        Assert.Equal(["B"], page.FindAll(".rz-dropdown")[1].QuerySelectorAll("li").Select(li => li.TextContent.Trim()));

        // The danger button removes the class teacher, and the dialog's primary button confirms
        // the removal.
        page.Find("button.rz-danger").Click();
        dialogs.WaitForElement("button.rz-primary").Click();
        page.WaitForAssertion(() => Assert.Contains("Class teacher removed", ui.Alerts), TimeSpan.FromSeconds(15));
        Assert.Empty(host.Store.Changed<ClassTeacherModel>(host.SchoolLicense));
        // The removal also reaches the local database, not only the server store.
        Assert.Null(await host.Get<ILocalDataAccess<ClassTeacherModel>>().SelectOne(p => p.Id == stored.Id));
    }

    [Fact]
    public async Task AMemberOnTheDefaultPasswordSetsANewOneOnTheProfilePageAndThenSeesTheMenu()
    {
        var (host, session) = await SignedInAsync();
        await using var _host = host;
        using var ui = new PageContext(host);
        var bello = (await TwoStaffAsync(host, ui))[0];
        // Inserts an active session and term under the session's own ids into the local database,
        // where the profile page and the menu can find them.
        await host.Get<ILocalDataAccess<SchoolSessionModel>>().Insert(new SchoolSessionModel { Id = session.SessionId, IsSessionActive = true, LicenseId = host.SchoolLicense });
        await host.Get<ILocalDataAccess<TermModel>>().Insert(new TermModel { Id = session.TermId, IsActive = true, LicenseId = host.SchoolLicense });

        // Bello signs in with the password the server sent her: she is on the default password and holds no role.
        var server = host.Get<IHttpClientService>();
        var sent = host.Store.Database.GetCollection<SentMail>("Outbox").FindOne(p => p.To == bello.Email).Password;
        // Signs in over HTTP, not through the UI. The reply's Message carries the serialised
        // tokens.
        var signIn = await server.HttpClientQuery<QueryMessage>(new StaffModel { Email = bello.Email, Password = sent }, "Login", "Login", CancellationToken.None);
        var tokens = System.Text.Json.JsonSerializer.Deserialize<UserSignedInResponseModel>(signIn!.Message)!;
        (session.UserId, session.JwtToken, session.RefreshToken, session.IsDefaultPassword) = (bello.Id, tokens.JwtToken, tokens.RefreshToken, true);
        session.ClearRoles();
        // Once the roles are cleared, the menu hides the Staff Roles entry.
        Assert.DoesNotContain("Staff Roles", ui.Render<SideBarMenu>().Markup);
        var assign = await server.HttpClientQuery<QueryMessage>(new UserRolesModel { UserId = bello.Id, Roles = [Roles.Administrator] }, "User", "AssignRole", CancellationToken.None);
        // The server refuses the role change made with Bello's token, because she is not an
        // administrator.
        Assert.Equal("Only an administrator assigns roles", assign!.Message);

        var profile = ui.Render<UserProfile>();
        profile.WaitForAssertion(() => Assert.Contains("Bello Amina", profile.Markup));
        // Both password inputs get the same value, since the profile form needs the new password
        // and its confirmation to match.
        profile.FindAll("input[type=password]")[0].Change("Amina#2026");
        profile.FindAll("input[type=password]")[1].Change("Amina#2026");
        profile.Find("button").Click();
        // A successful change navigates to "/" and to nowhere else, so the history holds exactly
        // that one entry.
        profile.WaitForAssertion(() => Assert.Equal("/", Assert.Single(ui.Services.GetRequiredService<BunitNavigationManager>().History).Uri), TimeSpan.FromSeconds(15));

        // The change clears the default-password flag both in the session and on the server, and
        // the new password then signs in successfully.
        Assert.False(session.IsDefaultPassword);
        Assert.False(host.Store.Staff.FindById(bello.Id.Value).IsPasswordReset);
        Assert.Equal(QueryMessage.Status.Success, (await server.HttpClientQuery<QueryMessage>(new StaffModel { Email = bello.Email, Password = "Amina#2026" }, "Login", "Login", CancellationToken.None))!.StatusCode);
        var menu = ui.Render<SideBarMenu>();
        // The menu has to be awaited, because Staff Roles appears only after the page has loaded
        // its data.
        menu.WaitForAssertion(() => Assert.Contains("Staff Roles", menu.Markup));
    }
}
