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
using CommunityToolkit.Mvvm.Messaging;
using Radzen;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using Roles = CommonLibrary.Models.ApplicationRoles.Roles;

namespace Galrotro.Tests;

public class StaffTests
{
    private static async Task<(TestHost Host, UserLocalData Session)> SignedInAsync()
    {
        var host = await TestHost.StartAsync();
        var session = await host.SignedInSessionAsync();
        session.IsInternetAvailable = true;
        return (host, session);
    }

    private static async Task<T> Eventually<T>(Func<T?> probe) where T : class
    {
        for (var until = DateTime.UtcNow.AddSeconds(15); DateTime.UtcNow < until; await Task.Delay(100))
            if (probe() is { } found)
                return found;
        throw new TimeoutException("The record did not arrive");
    }

    private static void Pick<T>(IRenderedComponent<T> page, int dropdown, string item) where T : Microsoft.AspNetCore.Components.IComponent
    {
        page.FindAll(".rz-dropdown")[dropdown].Click();
        page.FindAll("li.rz-dropdown-item").First(li => li.TextContent.Trim() == item).Click();
    }

    /// <summary>Fills the staff dialog and saves; a saved member ends with the dialog's notification.</summary>
    private static async Task AddStaff(IRenderedComponent<AddModifyStaffDialog> dialog, string surname, string firstname, string email)
    {
        var saved = new TaskCompletionSource();
        WeakReferenceMessenger.Default.Register<NotificationMessage>(saved, (_, _) => saved.TrySetResult());
        foreach (var (input, value) in new[] { (0, surname), (1, firstname), (3, email) })
        {
            dialog.FindAll("input")[input].Change(value);
            dialog.WaitForAssertion(() => Assert.Equal(value, dialog.FindAll("input")[input].GetAttribute("value")));
        }
        Pick(dialog, 0, "Female");
        dialog.FindAll("button").Single(b => b.TextContent.Contains("Add Staff")).Click();
        if (surname.Length > 0)
            await saved.Task.WaitAsync(TimeSpan.FromSeconds(15));
        WeakReferenceMessenger.Default.UnregisterAll(saved);
    }

    /// <summary>Two teachers added through the staff dialog and stored by the server.</summary>
    private static async Task<List<StaffModel>> TwoStaffAsync(TestHost host, PageContext ui)
    {
        await AddStaff(ui.Render<AddModifyStaffDialog>(p => p.Add(d => d.Id, UserId.Empty)), "eze", "chidi", "Chidi@galrotro.school");
        await AddStaff(ui.Render<AddModifyStaffDialog>(p => p.Add(d => d.Id, UserId.Empty)), "Bello", "Amina", "amina@galrotro.school");
        return await Eventually(() => host.Store.Changed<StaffModel>(host.SchoolLicense).Where(p => p.Id != host.AdminId).OrderBy(p => p.Lastname).ToList() is { Count: 2 } s ? s : null);
    }

    [Fact]
    public async Task StaffAreAddedAndModifiedAndANewMemberSignsInWithTheServersPasswordUpToTheLicenceCheck()
    {
        var (host, _) = await SignedInAsync();
        await using var _host = host;
        using var ui = new PageContext(host);
        ui.AddAuthorization().SetAuthorized("admin@galrotro.school").SetRoles($"{(int)Roles.RegisterStaff}");
        var list = ui.Render<ViewStaff>();

        var dialog = ui.Render<AddModifyStaffDialog>(p => p.Add(d => d.Id, UserId.Empty));
        await AddStaff(dialog, "", "Chidi", "chidi@galrotro.school");
        Assert.Contains("Surname or Firstname cannot be empty", ui.Alerts);
        var staff = await TwoStaffAsync(host, ui);
        Assert.Equal(["Bello", "Eze"], staff.Select(p => p.Lastname));
        list.WaitForAssertion(() => Assert.Contains("Eze Chidi", list.Markup));

        var modify = ui.Render<AddModifyStaffDialog>(p => p.Add(d => d.Id, staff[1].Id));
        modify.WaitForElement("input[placeholder='Enter Telephone Number']", TimeSpan.FromSeconds(15)).Change("08031234567");
        modify.FindAll("button").Single(b => b.TextContent.Contains("Add Staff")).Click();
        await Eventually(() => host.Store.Changed<StaffModel>(host.SchoolLicense).FirstOrDefault(p => p.Telephone == "08031234567"));

        // The server made the new member a password of its own, marked as the default one, and sent it.
        var mail = host.Store.Database.GetCollection<SentMail>("Outbox").FindOne(p => p.To == "amina@galrotro.school");
        Assert.True(host.Store.Staff.FindById(staff[0].Id.Value).IsPasswordReset);
        var login = new LoginController(host.Services, host.Get<IHttpClientService>(), host.Get<UserLocalData>());
        var result = await login.Login(new CommonUserModel { Email = "amina@galrotro.school", Password = mail.Password }, CancellationToken.None);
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
            page.WaitForElement($".rz-picklist-source-wrapper li[aria-label='{role}']").Click();
            page.FindAll(".rz-picklist button").First(b => b.TextContent.Trim() == "keyboard_arrow_right").Click();
        }
        page.FindAll("button").First(b => b.TextContent.Contains("Save")).Click();
        page.WaitForAssertion(() => Assert.Contains("Roles of Bello Amina saved", ui.Alerts), TimeSpan.FromSeconds(15));

        var roles = await host.Get<IHttpClientService>().HttpClientQueryGet<UserRolesModel>($"{bello.Id}", "User", "Roles", CancellationToken.None);
        Assert.Equal([Roles.SubjectTeacher, Roles.Teacher], roles!.Roles.Order());

        // Only an administrator gets the role editor: any other user sees the roles they hold.
        session.ClearRoles();
        session.Roles([Roles.Teacher]);
        var own = ui.Render<StaffRole>();
        Assert.DoesNotContain("Select Staff", own.Markup);
        Assert.Contains("Teacher", own.Find(".rz-data-grid").TextContent);
    }
}
