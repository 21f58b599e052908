using Bunit;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Galrotro.UILibrary.Components.Pages.Student;
using Microsoft.AspNetCore.Components;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Processors;
using Formatter = CommonLibrary.Processor.RegNumberFormatter.RegFormatterEnum;

namespace Galrotro.Tests;

public class StudentTests
{
    private static readonly ClassId Jss1 = ClassId.New(), Jss2 = ClassId.New();
    private static readonly ClassArmId ArmA = ClassArmId.New();

    /// <summary>Signed in, with two classes (JSS 1 with an arm and a registration-number format, JSS 2 without either) on the server and here.</summary>
    private static async Task<TestHost> SchoolAsync()
    {
        var host = await TestHost.StartAsync();
        await host.SignedInSessionAsync();
        host.Store.Store(host.SchoolLicense, [new SchoolClassesModel { Id = Jss1, ClassName = "JSS 1", HasArm = true }, new SchoolClassesModel { Id = Jss2, ClassName = "JSS 2" }]);
        host.Store.Store(host.SchoolLicense, [new ClassArmsModel { Id = ArmA, ClassId = Jss1, Name = "A" }]);
        host.Store.Store(host.SchoolLicense, [new RegistrationNumberModel
        {
            Id = RegNumberId.New(), ClassIds = [Jss1],
            Formats = [new() { Format = Formatter.TextFormatter, Value = "js" }, new() { Format = Formatter.Separator, Value = "slash" }, new() { Format = Formatter.IncrementalNumberFormatter, AdditionalValue = 3 }]
        }]);
        await host.Get<IClientServerSynchronise>().SynchroniseClass();
        await host.Get<IClientServerSynchronise>().SynchroniseClassArm();
        await host.Get<IClientServerSynchronization>().SynchroniseRegistrationNumber();
        return host;
    }

    /// <summary>What choosing a value in a Radzen input does: its ValueChanged, then its Change where it takes the value.</summary>
    private static async Task Set<TComponent>(IRenderedComponent<AddModifyStudentDialog> dialog, object value) where TComponent : IComponent
    {
        var input = dialog.FindComponent<TComponent>().Instance;
        foreach (var callback in new[] { "ValueChanged", "Change" }.Select(p => typeof(TComponent).GetProperty(p)!.GetValue(input)!))
            if (callback.GetType().GetMethod("InvokeAsync", [value.GetType()]) is { } invoke)
                await dialog.InvokeAsync(() => (Task)invoke.Invoke(callback, [value])!);
    }

    private static async Task Fill(IRenderedComponent<AddModifyStudentDialog> dialog, string surname, string firstname, ClassId classId, string regNumber = "")
    {
        dialog.WaitForElement("input[placeholder='Enter Surname']").Change(surname);
        dialog.Find("input[placeholder='Enter Firstname']").Change(firstname);
        dialog.Find("input[placeholder='Enter Registration Number or Leave Empty']").Change(regNumber);
        await Set<RadzenDropDown<StudentDetailsModel.GenderEnum>>(dialog, StudentDetailsModel.GenderEnum.Female);
        await Set<RadzenDatePicker<DateOnly>>(dialog, new DateOnly(2014, 3, 2));
        await Set<RadzenDropDown<ClassId>>(dialog, classId);
        if (classId == Jss1)
            await Set<RadzenDropDown<ClassArmId>>(dialog, ArmA);
        var passport = dialog.FindComponent<RadzenFileInput<string>>().Instance;
        await dialog.InvokeAsync(() => passport.FileNameChanged.InvokeAsync("passport.png"));
        await dialog.InvokeAsync(() => passport.ValueChanged.InvokeAsync("data:image/png;base64,iVBORw0KGgo="));
    }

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

        await Fill(dialog, "", "Ada", Jss1);
        dialog.Find("button[type='submit']").Click();
        await Fill(dialog, "Bello", "Sam", Jss2);
        dialog.Find("button[type='submit']").Click();
        Assert.Equal(["Surname or Firstname cannot be empty", "Registration Number cannot be empty if Registration Number Format has been declared."], ui.Alerts);

        await Fill(dialog, "okafor", "ada", Jss1);
        dialog.Find("button[type='submit']").Click();
        dialog.WaitForAssertion(() => Assert.Contains("Student added successfully", ui.Alerts));
        await Fill(dialog, "Bello", "Sam", Jss2, "B/001");
        dialog.Find("button[type='submit']").Click();

        var stored = await Eventually(() => Task.FromResult(host.Store.Changed<StudentDetailsModel>(host.SchoolLicense) is { Count: 2 } all ? all : null));
        Assert.Equal("JS/001", stored.Single(p => p.Surname == "Okafor").RegistrationNumber);
        Assert.Equal("B/001", stored.Single(p => p.Surname == "Bello").RegistrationNumber);
    }
}
