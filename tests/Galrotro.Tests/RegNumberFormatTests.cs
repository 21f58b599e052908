/*
 * UI tests of the registration-number format dialog and of the list page that opens it. Add drives
 * the dialog's part editor: it picks a part kind, waits for the confirm button, fills its fields
 * and confirms. Button finds a button by its text. The tests check the dialog's preview text, both
 * for a format built part by part and for one loaded from the local database. The last test seeds
 * the server store and syncs it down. It then enables the format and opens it for modification
 * from the list's context menu.
 */
using System.Text.RegularExpressions;
using AngleSharp.Dom;
using Bunit;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Galrotro.UILibrary.Components.Pages.RegistrationNumber;
using Radzen.Blazor;
using UIApplicationLayer.Processors;
using UIApplicationLayer.DataAccess;

namespace Galrotro.Tests;

public class RegNumberFormatTests
{
    private static void Add(IRenderedComponent<CreateModifyRegNumberDialog> dialog, string part, Action fill)
    {
        // The confirm button, found by its check_circle icon text, appears only after a part kind
        // is chosen. Filling before it shows would miss the part's fields.
        Button(dialog, part).Click();
        dialog.WaitForAssertion(() => Button(dialog, "check_circle"));
        fill();
        Button(dialog, "check_circle").Click();
    }

    private static IElement Button(IRenderedComponent<CreateModifyRegNumberDialog> dialog, string text)
        => dialog.FindAll("button").Single(b => b.TextContent.Contains(text));

    [Fact]
    public async Task EachPartKindWritesItsPieceOfThePreview()
    {
        await using var host = await TestHost.StartAsync();
        await host.SignedInStateAsync();
        using var ui = new PageContext(host);
        var dialog = ui.Render<CreateModifyRegNumberDialog>(p => p.Add(d => d.Id, RegNumberId.Empty));
        dialog.WaitForAssertion(() => Button(dialog, "Static Text"));

        Add(dialog, "Static Text", () => dialog.Find("input.text-uppercase").Change("edu"));
        Add(dialog, "Seperator", () => dialog.Find("[aria-label='Forward Slash (/)']").Click());
        Add(dialog, "Year", () => dialog.Find("[aria-label='4 Digit Year']").Click());
        Add(dialog, "Seperator", () => dialog.Find("[aria-label='Hyphen (-)']").Click());
        // A maximum count of 4 gives the incremental number as four digits starting at 0001.
        Add(dialog, "Incremental Numbers", () => dialog.Find("input[placeholder='Maximum Increment Count']").Change("4"));
        Add(dialog, "Random Numbers", () => dialog.Find("input[placeholder='Total Random Number to Generate']").Change("3"));
        Add(dialog, "Random Characters", () =>
        {
            // The count field is the text input without the uppercase class. The uppercase one
            // takes the comma-separated characters to draw from.
            dialog.Find("input[type='text']:not(.text-uppercase)").Change("2");
            dialog.Find("input.text-uppercase").Change("x,y");
        });

        // Captures the preview text that follows the "Preview: " paragraph, up to the next tag.
        var preview = Regex.Match(dialog.Markup, "<p>Preview: </p>([^<]*)").Groups[1].Value;
        // The typed "edu" shows in upper case, followed by "/", the current four-digit year, "-",
        // 0001, three random digits and two characters drawn from X and Y.
        Assert.Matches($"^EDU/{DateTime.Now.Year}-0001[0-9]{{3}}[XY]{{2}}$", preview);
    }

    [Fact]
    public async Task AStoredFormatOpensWithItsPartsToBeModified()
    {
        await using var host = await TestHost.StartAsync();
        await host.SignedInStateAsync();
        var stored = new RegistrationNumberModel
        {
            Id = RegNumberId.New(), LicenseId = host.SchoolLicense, ClassIds = [ClassId.New()],
            Formats = [new() { Id = Guid.NewGuid(), Format = RegNumberFormatter.RegFormatterEnum.TextFormatter, Value = "EDU" },
                new() { Id = Guid.NewGuid(), Format = RegNumberFormatter.RegFormatterEnum.Separator, Value = "slash" },
                new() { Id = Guid.NewGuid(), Format = RegNumberFormatter.RegFormatterEnum.IncrementalNumberFormatter, AdditionalValue = 4 }]
        };
        await host.Get<ILocalDataAccess<RegistrationNumberModel>>().Insert(stored);
        using var ui = new PageContext(host);
        var dialog = ui.Render<CreateModifyRegNumberDialog>(p => p.Add(d => d.Id, stored.Id));

        // Text "EDU", the "slash" separator and a 4-digit counter give EDU/0001.
        dialog.WaitForAssertion(() => Assert.Equal("EDU/0001", Regex.Match(dialog.Markup, "<p>Preview: </p>([^<]*)").Groups[1].Value));
    }

    [Fact]
    public async Task AFormatIsEnabledAndOpenedToBeModifiedFromTheListsContextMenu()
    {
        await using var host = await TestHost.StartAsync();
        await host.SignedInSessionAsync();
        // The format is seeded on the server and synced down, so the list shows one inactive row.
        host.Store.Store(host.SchoolLicense, [new RegistrationNumberModel { Id = RegNumberId.New(), ClassIds = [ClassId.New()] }]);
        await host.Get<IClientServerSynchronization>().SynchroniseRegistrationNumber();
        using var ui = new PageContext(host);
        // The context menu and dialog hosts are rendered so the row's menu and the Modify dialog
        // have somewhere to appear.
        var menu = ui.Render<RadzenContextMenu>();
        var dialogs = ui.Render<RadzenDialog>();
        var page = ui.Render<RegistrationNumber>();

        page.WaitForAssertion(() => Assert.DoesNotContain("No records", page.Markup));
        await page.InvokeAsync(() => page.Find("tbody td").ContextMenu());
        menu.WaitForElement("li.rz-navigation-item");
        menu.FindAll("li.rz-navigation-item").Single(p => p.TextContent.Contains("Enable")).Click();
        // Enable is checked on the server store's copy, so the change has to reach the server.
        page.WaitForAssertion(() => Assert.True(host.Store.Changed<RegistrationNumberModel>(host.SchoolLicense).Single().IsActive));

        await page.InvokeAsync(() => page.Find("tbody td").ContextMenu());
        // Once the format is active, the menu offers Disable in place of Enable.
        menu.WaitForAssertion(() => menu.FindAll("li.rz-navigation-item").Single(p => p.TextContent.Contains("Disable")));
        menu.FindAll("li.rz-navigation-item").Single(p => p.TextContent.Contains("Modify")).Click();
        dialogs.WaitForAssertion(() => Assert.Contains("Modify Reg. Number Format", dialogs.Markup));
    }
}
