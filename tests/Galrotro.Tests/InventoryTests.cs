/*
 * Tests the inventory pages end to end against a TestHost that has a signed-in session marked
 * online. Each test renders unit, item, stock or sales dialogs through a PageContext, then polls
 * the host's server store with Eventually until the saved record arrives, because saving and
 * pushing happen asynchronously. SetUpAsync seeds units, a conversion and two items on the server
 * and pulls them down, so the dialogs' dropdowns have entries to pick. Deletions go straight
 * through the HTTP client service. Stock book counts are read from the server store with InStock,
 * or, in the last test, recomputed by calling the server endpoint directly.
 */
using Bunit;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Galrotro.UILibrary.Components.Pages.Inventory;
using Galrotro.UILibrary.Components.Pages.Sales;
using GalrotroServer;
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;

namespace Galrotro.Tests;

public class InventoryTests
{
    /// <summary>
    /// Every test here starts from this state. With the session flagged as having internet, the
    /// tests expect what the dialogs save to appear in the server store.
    /// </summary>
    private static async Task<TestHost> SignedInAsync()
    {
        var host = await TestHost.StartAsync();
        (await host.SignedInSessionAsync()).IsInternetAvailable = true;
        return host;
    }

    /// <summary>
    /// The probe runs first, then the deadline is checked, then the loop waits 100 ms, so at least
    /// one probe always runs before the TimeoutException. A probe over a collection turns a
    /// condition into a value with a pattern such as `is { Count: 2 } units ? units : null`.
    /// </summary>
    private static async Task<T> Eventually<T>(Func<T?> probe) where T : class
    {
        var until = DateTime.UtcNow.AddSeconds(15);
        while (true)
        {
            if (probe() is { } found)
                return found;
            if (DateTime.UtcNow > until)
                throw new TimeoutException("The record did not arrive");
            await Task.Delay(100);
        }
    }

    /// <summary>Opens the dropdown at <paramref name="index"/> and picks the item of that text.</summary>
    private static void Pick<T>(IRenderedComponent<T> dialog, int index, string text) where T : IComponent
    {
        // The dropdowns appear only after the dialog loads its data. The wait for index + 1 of
        // them therefore lasts up to 10 seconds.
        dialog.WaitForAssertion(() => Assert.True(dialog.FindAll(".rz-dropdown").Count > index), TimeSpan.FromSeconds(10));
        // The first click opens the list. The items are then found under the same dropdown and
        // matched on trimmed text, so First throws if no item has exactly that text.
        dialog.FindAll(".rz-dropdown")[index].Click();
        dialog.FindAll(".rz-dropdown")[index].QuerySelectorAll("li.rz-dropdown-item").First(li => li.TextContent.Trim() == text).Click();
    }

    /// <summary>Pieces, cartons of 12 pieces, and two items counted in pieces, as the server holds them, synchronised down.</summary>
    private static async Task<(UnitModel Piece, UnitModel Carton, ItemsModel Pen, ItemsModel Ruler)> SetUpAsync(TestHost host)
    {
        // The records are written straight into the server store under the school's licence. They
        // are then synchronised down as units, conversions and items; the conversion and the items
        // refer to the unit ids made here.
        var school = host.SchoolLicense;
        var piece = new UnitModel { Id = UnitId.New(), Name = "Pcs", Description = "One piece" };
        var carton = new UnitModel { Id = UnitId.New(), Name = "Carton", Description = "A carton of 12" };
        var pen = new ItemsModel { Id = ItemId.New(), Name = "Pen", DefaultUnitId = piece.Id, IsVisible = true };
        var ruler = new ItemsModel { Id = ItemId.New(), Name = "Ruler", DefaultUnitId = piece.Id, IsVisible = true };
        host.Store.Store(school, [piece, carton]);
        // Carton is the main unit and piece the target, with factor 12. Two cartons of pens
        // therefore count as 24 pieces in the stock test.
        host.Store.Store(school, [new UnitConversionModel { Id = UnitConversionId.New(), MainUnitId = carton.Id, TargetUnitId = piece.Id, ConversionFactor = 12 }]);
        host.Store.Store(school, [pen, ruler]);
        var sync = host.Get<IClientServerSynchronise>();
        await sync.SynchroniseUnits();
        await sync.SynchroniseUnitConverter();
        await sync.SynchroniseItems();
        return (piece, carton, pen, ruler);
    }

    /// <summary>
    /// Reads the server-side stock book. Single throws when the item has no entry or more than one.
    /// </summary>
    private static int InStock(TestHost host, ItemsModel item)
        => host.Store.Changed<StockBookModel>(host.SchoolLicense).Single(p => p.ItemId == item.Id).StockCount;

    /// <summary>
    /// An empty Id puts each dialog into adding a new record.
    /// </summary>
    [Fact]
    public async Task UnitsAndAConversionAddedInTheirDialogsReachTheServerAndTheConverterPage()
    {
        await using var host = await SignedInAsync();
        using var ui = new PageContext(host);
        // The names are typed in lower case, yet the later checks expect "Carton" and "Piece", so
        // the stored names come back capitalised.
        foreach (var name in new[] { "piece", "carton" })
        {
            var dialog = ui.Render<AddModifyUnitsDialog>(p => p.Add(d => d.Id, UnitId.Empty));
            dialog.Find("input").Change(name);
            dialog.Find("textarea").Change($"One {name}");
            dialog.Find("button").Click();
        }

        // Both units must be on the server before the conversion dialog renders, so that its two
        // dropdowns list them.
        await Eventually(() => host.Store.Changed<UnitModel>(host.SchoolLicense) is { Count: 2 } units ? units : null);
        var conversion = ui.Render<AddModifyUnitConversionDialog>(p => p.Add(d => d.Id, UnitConversionId.Empty));
        Pick(conversion, 0, "Carton");
        Pick(conversion, 1, "Piece");
        conversion.Find("input[placeholder='Enter Conversion Factor']").Change("12");
        // The last button in the dialog is taken to be the save button.
        conversion.FindAll("button").Last().Click();

        var stored = await Eventually(() => host.Store.Changed<UnitConversionModel>(host.SchoolLicense).SingleOrDefault());
        var units = host.Store.Changed<UnitModel>(host.SchoolLicense);
        Assert.Equal(("Carton", "Piece", 12d), (units.Single(p => p.Id == stored.MainUnitId).Name, units.Single(p => p.Id == stored.TargetUnitId).Name, stored.ConversionFactor));
        var page = ui.Render<UnitConverter>();
        page.WaitForAssertion(() => Assert.Contains("Carton", page.Markup), TimeSpan.FromSeconds(10));

        // The pages' deletions: done once, refused for what the school does not hold.
        var server = host.Get<IHttpClientService>();
        // The first deletion succeeds. The identical second one reports HttpError because the
        // conversion is already gone.
        Assert.Equal(QueryMessage.Status.Success, (await server.HttpClientDelete<QueryMessage, UnitConversionId>(stored.Id, "Inventory", "DeleteUnitConv", CancellationToken.None)).StatusCode);
        Assert.Equal(QueryMessage.Status.HttpError, (await server.HttpClientDelete<QueryMessage, UnitConversionId>(stored.Id, "Inventory", "DeleteUnitConv", CancellationToken.None)).StatusCode);
        // Deleting the carton unit leaves Piece as the only unit, and the conversion store stays
        // empty.
        Assert.Equal(QueryMessage.Status.Success, (await server.HttpClientDelete<QueryMessage, UnitId>(stored.MainUnitId, "Inventory", "DeleteUnit", CancellationToken.None)).StatusCode);
        Assert.Equal(["Piece"], host.Store.Changed<UnitModel>(host.SchoolLicense).Select(p => p.Name));
        Assert.Empty(host.Store.Changed<UnitConversionModel>(host.SchoolLicense));
    }

    /// <summary>
    /// A class is inserted locally first, so the item dialog has a class checkbox to tick.
    /// </summary>
    [Fact]
    public async Task AnItemWithoutANameIsRefusedAndANamedOneForSomeClassesCanBeDisabled()
    {
        await using var host = await SignedInAsync();
        await SetUpAsync(host);
        await host.Get<ILocalDataAccess<SchoolClassesModel>>().Insert(new SchoolClassesModel { Id = ClassId.New(), LicenseId = host.SchoolLicense, ClassName = "JSS 1" });
        using var ui = new PageContext(host);
        var items = ui.Render<Items>();

        var dialog = ui.Render<AddModifyItemDialog>(p => p.Add(d => d.Id, ItemId.Empty));
        // Only the unit is chosen, so saving raises the alert, which PageContext collects in
        // Alerts.
        Pick(dialog, 0, "Pcs");
        dialog.FindAll("button").Last().Click();
        dialog.WaitForAssertion(() => Assert.Contains("Item name and Default Unit must be filled", ui.Alerts));

        // The name is typed in lower case but is looked up as "Exercise Book", so the stored name
        // is title-cased.
        dialog.Find("input[placeholder='Enter Item Name']").Change("exercise book");
        // Ticking the last checkbox assigns the item to the single class, which is why ClassIds
        // holds exactly one entry.
        dialog.FindAll(".rz-chkbox-box").Last().Click();
        dialog.FindAll("button").Last().Click();
        var item = await Eventually(() => host.Store.Changed<ItemsModel>(host.SchoolLicense).SingleOrDefault(p => p.Name == "Exercise Book"));
        Assert.True(item.IsVisible);
        Assert.Single(item.ClassIds);

        // The context menu is rendered as its own component. Right-clicking the item's cell opens
        // it, and its Disable link makes the server copy of the item invisible.
        var menu = ui.Render<RadzenContextMenu>();
        items.FindAll("td").First(td => td.TextContent.Contains("Exercise Book")).ContextMenu();
        menu.FindAll(".rz-navigation-item-link").First(p => p.TextContent.Contains("Disable")).Click();
        await Eventually(() => host.Store.Changed<ItemsModel>(host.SchoolLicense).SingleOrDefault(p => p.Id == item.Id && !p.IsVisible));
    }

    /// <summary>
    /// One receipt carries two lines. The pen is counted in cartons and the ruler in pieces, while
    /// both items default to pieces.
    /// </summary>
    [Fact]
    public async Task StockReceivedInCartonsShowsInPiecesOnTheStockSummary()
    {
        await using var host = await SignedInAsync();
        var (_, _, pen, ruler) = await SetUpAsync(host);
        using var ui = new PageContext(host);

        var dialog = ui.Render<AddModifyStockDialog>(p => p.Add(d => d.Id, StockId.Empty));
        // The narration field appears only after the dialog has loaded, hence the wait.
        dialog.WaitForElement("input[placeholder='Enter Stock Narration']", TimeSpan.FromSeconds(10)).Change("First supply");
        // Each stock line has an item dropdown and a unit dropdown. Line one uses indexes 0 and 1,
        // line two uses 2 and 3, and the quantity inputs are indexed per line.
        Pick(dialog, 0, "Pen");
        Pick(dialog, 1, "Carton");
        dialog.FindAll("input[placeholder='Enter Quantity']")[0].Change("2");
        Pick(dialog, 2, "Ruler");
        Pick(dialog, 3, "Pcs");
        dialog.FindAll("input[placeholder='Enter Quantity']")[1].Change("5");
        dialog.FindAll("button").Last().Click();

        // This waits for the receipt in the local database. `.Result` blocks on the Select task
        // inside the probe.
        await Eventually(() => host.Get<ILocalDataAccess<StockModel>>().Select(p => true).Result.SingleOrDefault());
        // As the Stock page does on the dialog's success (it is shown after, so that its own synchronisation does not race the deletion below).
        await host.Get<IClientServerSynchronise>().SynchroniseStock();
        await host.Get<IClientServerSynchronise>().SynchroniseStockBooks();
        // Two cartons at 12 give 24 pens; the ruler's 5 pieces stay 5.
        Assert.Equal((24, 5), (InStock(host, pen), InStock(host, ruler)));
        var summary = ui.Render<StockSummary>();
        // The summary page shows each count in a title attribute, so the markup is searched for
        // title="24" and title="5".
        summary.WaitForAssertion(() => Assert.Contains("title=\"24\"", summary.Markup), TimeSpan.FromSeconds(10));
        Assert.Contains("title=\"5\"", summary.Markup);
        var stocks = ui.Render<Stock>();
        stocks.WaitForAssertion(() => Assert.Contains("Okafor Adaeze", stocks.Markup), TimeSpan.FromSeconds(10));

        // A receipt deleted takes its stock out of the book.
        var receipt = host.Store.Changed<StockModel>(host.SchoolLicense).Single();
        // No synchronisation follows the server-side deletion, yet both book entries read 0.
        // Deleting a receipt therefore updates the server's stock book at once.
        Assert.Equal(QueryMessage.Status.Success, (await host.Get<IHttpClientService>().HttpClientDelete<QueryMessage, StockId>(receipt.Id, "Inventory", "DeleteStock", CancellationToken.None)).StatusCode);
        Assert.Equal((0, 0), (InStock(host, pen), InStock(host, ruler)));
    }

    /// <summary>
    /// Ten pens in pieces are seeded locally and pushed to the server, so the stock book starts at
    /// 10.
    /// </summary>
    [Fact]
    public async Task ASaleIsHeldToTheStockTakesFromItAndItsDeletionGivesItBack()
    {
        await using var host = await SignedInAsync();
        var (piece, _, pen, _) = await SetUpAsync(host);
        var student = new StudentDetailsModel { Id = StudentId.New(), LicenseId = host.SchoolLicense, Surname = "Bello", Firstname = "Tunde" };
        await host.Get<ILocalDataAccess<StudentDetailsModel>>().Insert(student);
        await host.Get<ILocalDataAccess<StockModel>>().Insert(new StockModel { Id = StockId.New(), LicenseId = host.SchoolLicense, Stocks = [new() { ItemId = pen.Id, UnitId = piece.Id, Quantity = 10 }] });
        var sync = host.Get<IClientServerSynchronise>();
        await sync.SynchroniseStock();
        await sync.SynchroniseStockBooks();
        using var ui = new PageContext(host);

        var dialog = ui.Render<AddModifyStudentSalesDialog>(p => p.Add(d => d.Id, SalesId.Empty));
        // Only the item dropdown is driven by Pick. The student is set by invoking the StudentId
        // dropdown's ValueChanged on the renderer's dispatcher instead of clicking through its
        // list.
        Pick(dialog, 1, "Pen");
        await dialog.InvokeAsync(() => dialog.FindComponent<RadzenDropDown<StudentId>>().Instance.ValueChanged.InvokeAsync(student.Id));
        // A quantity of 11 is more than the 10 in stock, and the saved line is expected to hold
        // 10.
        dialog.FindAll("input[placeholder='Enter Quantity']")[0].Change("11");
        dialog.FindAll("button").Last().Click();

        // The quantity field holds the line to the 10 in stock.
        var sale = await Eventually(() => host.Get<ILocalDataAccess<StudentSalesModel>>().Select(p => p.StudentId == student.Id).Result.SingleOrDefault());
        Assert.Equal(10, Assert.Single(sale.Sales).Quantity);
        // As the Sales page does on the dialog's success.
        await sync.SynchroniseStudentSales();
        await sync.SynchroniseStockBooks();
        // Ten in stock less ten sold leaves 0, and the summary no longer shows 10.
        Assert.Equal(0, InStock(host, pen));
        var summary = ui.Render<StockSummary>();
        summary.WaitForAssertion(() => Assert.Contains("Pen", summary.Markup), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain("title=\"10\"", summary.Markup);
        var sales = ui.Render<Galrotro.UILibrary.Components.Pages.Inventory.Sales>();
        sales.WaitForAssertion(() => Assert.Contains("Bello Tunde", sales.Markup), TimeSpan.FromSeconds(10));

        // Deleting the sale on the server and synchronising the books brings the local entry back
        // to 10.
        var deleted = await host.Get<IHttpClientService>().HttpClientDelete<QueryMessage, SalesId>(sale.Id, "Sales", "DeleteStudentSales", CancellationToken.None);
        Assert.Equal(QueryMessage.Status.Success, deleted.StatusCode);
        await sync.SynchroniseStockBooks();
        Assert.Equal(10, (await host.Get<ILocalDataAccess<StockBookModel>>().SelectOne(p => p.ItemId == pen.Id))!.StockCount);
    }

    /// <summary>
    /// The Box unit is never stored and has no conversion. The ruler's default unit is changed to
    /// carton, so its lines must be counted in cartons.
    /// </summary>
    [Fact]
    public async Task TheStockBookCountsEachLineInTheItemsUnitThroughTheConversionsAndStampsOnlyChanges()
    {
        await using var host = await SignedInAsync();
        var (piece, carton, pen, ruler) = await SetUpAsync(host);
        var school = host.SchoolLicense;
        var box = new UnitModel { Id = UnitId.New(), Name = "Box" };
        var cartonRuler = ruler with { DefaultUnitId = carton.Id };
        host.Store.Store(school, [cartonRuler]);
        host.Store.Store(school, [new StockModel { Id = StockId.New(), Stocks = [new() { ItemId = pen.Id, UnitId = carton.Id, Quantity = 3 }, new() { ItemId = ruler.Id, UnitId = piece.Id, Quantity = 24 }, new() { ItemId = pen.Id, UnitId = box.Id, Quantity = 4 }] }]);
        host.Store.Store(school, [new StudentSalesModel { Id = SalesId.New(), Sales = [new() { ItemId = pen.Id, UnitId = piece.Id, Quantity = 5 }, new() { ItemId = ruler.Id, UnitId = carton.Id, Quantity = 1 }] }]);

        // This calls the server's stock book computation directly on the store, with no HTTP
        // request and no dialog.
        InventoryEndpoints.PostStockBooks(host.Store, school);
        // 3 cartons of pens are 36 pieces, less 5 sold (boxes convert to nothing); 24 pieces of rulers are 2 cartons, less 1 sold.
        Assert.Equal((31, 1), (InStock(host, pen), InStock(host, ruler)));
        // A second run over unchanged stock and sales leaves every LastModified stamp as it was,
        // so unchanged entries are not re-stamped.
        var stamped = host.Store.Changed<StockBookModel>(school).Select(p => p.LastModified).ToList();
        InventoryEndpoints.PostStockBooks(host.Store, school);
        Assert.Equal(stamped, host.Store.Changed<StockBookModel>(school).Select(p => p.LastModified));
    }
}
