/*
 * Exercises the school-fee dialogs and lists end to end against a TestHost, reading the server's
 * copies through host.Store.Changed. SchoolAsync seeds a signed-in session with new session and
 * term ids, JSS 1 without arms, SS 1 with the Gold and Blue arms, and three students. FeesAsync
 * adds one JSS 1 fee that allows part payment and one SS 1 Gold fee that must be paid whole. The
 * tests drive the dialogs with bUnit, poll with Eventually for records that reach the server
 * asynchronously, and read messages from ui.Alerts in the order they were raised. Receipts are
 * uploaded through a fake IBrowserFile and fetched back over HTTP from the stored DirectUrl.
 */
using AngleSharp.Dom;
using Bunit;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Galrotro.UILibrary.Components.Pages.SchoolFees;
using Microsoft.AspNetCore.Components.Forms;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Processors;

namespace Galrotro.Tests;

public class SchoolFeesTests
{
    /// <summary>
    /// These ids are fixed for the class, so the seed data and the assertions in every test refer
    /// to the same ids.
    /// </summary>
    private static readonly ClassId Jss1 = ClassId.New(), Ss1 = ClassId.New();
    private static readonly ClassArmId Gold = ClassArmId.New(), Blue = ClassArmId.New();
    private static readonly StudentId Ada = StudentId.New(), Bola = StudentId.New(), Chidi = StudentId.New();

    /// <summary>The signed-in state with a current session and term, JSS 1, SS 1 with two arms, and three students.</summary>
    private static async Task<(TestHost Host, UserLocalData Session)> SchoolAsync()
    {
        // The caller owns the returned host and disposes it with await using.
        var host = await TestHost.StartAsync();
        var session = await host.SignedInSessionAsync();
        (session.SessionId, session.TermId, session.IsInternetAvailable) = (SessionId.New(), TermId.New(), true);
        var school = host.SchoolLicense;
        var now = DateTimeOffset.UtcNow;
        // SS 1 has HasArm set and owns both arms, while JSS 1 has none, so only SS 1 offers arms
        // in the fee dialog.
        await host.Get<ILocalDataAccess<SchoolClassesModel>>().InsertMany([
            new() { Id = Jss1, ClassName = "JSS 1", LicenseId = school, LastModified = now },
            new() { Id = Ss1, ClassName = "SS 1", HasArm = true, LicenseId = school, LastModified = now }]);
        await host.Get<ILocalDataAccess<ClassArmsModel>>().InsertMany([
            new() { Id = Gold, ClassId = Ss1, Name = "Gold", LicenseId = school, LastModified = now },
            new() { Id = Blue, ClassId = Ss1, Name = "Blue", LicenseId = school, LastModified = now }]);
        // Chidi is in SS 1 under Gold, which is why his payment is checked against the Gold fee.
        // Ada and Bola share JSS 1 and its 50000 fee.
        await host.Get<ILocalDataAccess<StudentDetailsModel>>().InsertMany([
            new() { Id = Ada, Surname = "Okafor", Firstname = "Ada", CurrentClassId = Jss1, LicenseId = school, LastModified = now },
            new() { Id = Bola, Surname = "Bello", Firstname = "Bola", CurrentClassId = Jss1, LicenseId = school, LastModified = now },
            new() { Id = Chidi, Surname = "Eze", Firstname = "Chidi", CurrentClassId = Ss1, ClassArmId = Gold, LicenseId = school, LastModified = now }]);
        return (host, session);
    }

    /// <summary>JSS 1's fee (part payment allowed) and SS 1 Gold's (whole fee only), as the fees dialog leaves them.</summary>
    private static async Task<(SchoolFeeModel Jss1Fee, SchoolFeeModel GoldFee)> FeesAsync(TestHost host, UserLocalData session)
    {
        // Both fees use the session's current term. AcceptPartPayment is left false on the Gold
        // fee, so any payment below its 60000 is refused.
        var jss1Fee = new SchoolFeeModel { Id = SchoolFeeId.New(), Description = "JSS 1 fees", Classes = [Jss1], Fee = 50000, AcceptPartPayment = true, LicenseId = host.SchoolLicense, SessionId = session.SessionId, TermId = session.TermId };
        var goldFee = new SchoolFeeModel { Id = SchoolFeeId.New(), Description = "SS 1 fees", Classes = [Ss1], Arms = [Gold], Fee = 60000, LicenseId = host.SchoolLicense, SessionId = session.SessionId, TermId = session.TermId };
        await host.Get<ILocalDataAccess<SchoolFeeModel>>().InsertMany([jss1Fee, goldFee]);
        return (jss1Fee, goldFee);
    }

    /// <summary>
    /// Polls the synchronous probe every 100 ms for up to 15 seconds and returns its first non-null
    /// result. A probe that throws is not caught, so it fails the test at once rather than being
    /// retried.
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

    /// <summary>
    /// Waits until at least count alerts exist and returns the one at position count, counting from
    /// 1. For example, Alert(ui, 1) is the first alert ever raised in that context.
    /// </summary>
    private static Task<string> Alert(PageContext ui, int count) => Eventually(() => ui.Alerts.Count >= count ? ui.Alerts[count - 1] : null);

    /// <summary>
    /// Radzen checkboxes are div elements that carry their label in aria-label. WaitForElement
    /// allows for options that only render after the dialog's data has loaded.
    /// </summary>
    private static void Check(IRenderedComponent<AddModifySchoolFeesDialog> dialog, string label) => dialog.WaitForElement($"div.rz-checkbox[aria-label='{label}']").Click();

    [Fact]
    public async Task FeesForJss1AndAnArmOfSs1ReachTheServerAndAFeesClassesAreNotOfferedAgain()
    {
        // The tuple is deconstructed first and the host is disposed by a separate await using,
        // because a deconstruction cannot itself be declared in an await using.
        var (host, _) = await SchoolAsync();
        await using var _ = host;
        using var ui = new PageContext(host);

        var dialog = ui.Render<AddModifySchoolFeesDialog>(p => p.Add(d => d.Id, SchoolFeeId.Empty));
        dialog.WaitForElement("input[placeholder='Enter Fee Description']");
        // The first save is made with nothing filled in and the second with only a description.
        // Together they yield two alerts in order: the empty description, then the missing
        // classes.
        dialog.FindAll("button").Last().Click();
        dialog.Find("input[placeholder='Enter Fee Description']").Change("JSS 1 fees");
        dialog.FindAll("button").Last().Click();
        await Eventually(() => ui.Alerts.Count == 2 ? ui.Alerts : null);
        Assert.Equal(["Fees Description cannot be empty", "Kindly Check Classes"], ui.Alerts);

        Check(dialog, "JSS 1");
        dialog.Find("input[placeholder='Enter Total School Fees']").Change("50000");
        // The part-payment box has no aria-label like the class boxes, so it is found by the input
        // named AllowPartPayment inside it.
        dialog.FindAll("div.rz-chkbox").Single(p => p.QuerySelector("input[name='AllowPartPayment']") is not null).Click();
        dialog.FindAll("button").Last().Click();
        // SingleOrDefault stays null until the fee reaches the server, so Eventually keeps
        // polling; a second changed fee at this point would throw instead.
        var jss1Fee = await Eventually(() => host.Store.Changed<SchoolFeeModel>(host.SchoolLicense).SingleOrDefault());
        Assert.Equal((Jss1, 50000m, true), (Assert.Single(jss1Fee.Classes), jss1Fee.Fee, jss1Fee.AcceptPartPayment));

        // JSS 1 has its fee; SS 1 is offered, and of its arms the one chosen is charged.
        dialog = ui.Render<AddModifySchoolFeesDialog>(p => p.Add(d => d.Id, SchoolFeeId.Empty));
        dialog.WaitForElement("div.rz-checkbox[aria-label='SS 1']");
        // JSS 1 already has a fee, so its checkbox is not rendered at all.
        Assert.Empty(dialog.FindAll("div.rz-checkbox[aria-label='JSS 1']"));
        dialog.Find("input[placeholder='Enter Fee Description']").Change("SS 1 fees");
        Check(dialog, "SS 1");
        Check(dialog, "Gold");
        dialog.Find("input[placeholder='Enter Total School Fees']").Change("60000");
        dialog.FindAll("button").Last().Click();
        // Leaving out the first fee's Id picks the new fee from the two changed ones.
        var goldFee = await Eventually(() => host.Store.Changed<SchoolFeeModel>(host.SchoolLicense).SingleOrDefault(p => p.Id != jss1Fee.Id));
        // Part payment was not ticked this time, so AcceptPartPayment is false and the fee is tied
        // to exactly SS 1 and Gold.
        Assert.Equal((Ss1, Gold, false), (Assert.Single(goldFee.Classes), Assert.Single(goldFee.Arms), goldFee.AcceptPartPayment));

        // SS 1 Blue still has no fee, so SS 1 stays on offer.
        dialog = ui.Render<AddModifySchoolFeesDialog>(p => p.Add(d => d.Id, SchoolFeeId.Empty));
        // WaitForElement throws on timeout, so finding SS 1 here is itself the assertion.
        dialog.WaitForElement("div.rz-checkbox[aria-label='SS 1']");
    }

    /// <summary>
    /// Opens the Radzen dropdown at position dropDown, counting from 0, and clicks the first item
    /// whose text starts with text. The click is retried for up to 10 seconds because the dropdowns
    /// may not have rendered yet.
    /// </summary>
    private static void Choose<T>(IRenderedComponent<T> dialog, int dropDown, string text) where T : Microsoft.AspNetCore.Components.IComponent
    {
        dialog.WaitForAssertion(() => dialog.FindAll(".rz-dropdown")[dropDown].Click(), TimeSpan.FromSeconds(10));
        dialog.FindAll("li.rz-dropdown-item").First(li => li.TextContent.StartsWith(text)).Click();
    }

    /// <summary>
    /// Fills the payment dialog in a fixed order. The class comes first, then the student once
    /// choosing the class has enabled the second dropdown, then the amount once its input is
    /// enabled. A receipt is attached only when given, and the last button saves. The dialog is
    /// returned so callers can read messages shown inside it.
    /// </summary>
    private static async Task<IRenderedComponent<AddModifyStudentFeesDialog>> Pay(PageContext ui, string className, string student, decimal amount, byte[]? receipt = null)
    {
        var dialog = ui.Render<AddModifyStudentFeesDialog>(p => p.Add(d => d.Id, StudentFeesId.Empty));
        Choose(dialog, 0, className);
        dialog.WaitForAssertion(() => Assert.DoesNotContain("rz-state-disabled", dialog.FindAll(".rz-dropdown")[1].ClassName));
        Choose(dialog, 1, student);
        dialog.WaitForAssertion(() => dialog.Find("input[placeholder='Enter Amount']:not([disabled])").Change(amount.ToString()));
        if (receipt is not null)
            await dialog.InvokeAsync(() => dialog.FindComponent<RadzenUpload>().Instance.Change.InvokeAsync(new UploadChangeEventArgs { Files = [new Radzen.FileInfo(new Receipt(receipt))] }));
        dialog.FindAll("button").Last().Click();
        return dialog;
    }

    [Fact]
    public async Task PaymentsUpToTheBalanceAreRecordedWithTheirReceiptsAndTheRestAreRefused()
    {
        var (host, session) = await SchoolAsync();
        await using var _ = host;
        var (jss1Fee, goldFee) = await FeesAsync(host, session);
        using var ui = new PageContext(host);
        var payments = host.Get<ILocalDataAccess<StudentSchoolFeesModel>>();

        await Pay(ui, "JSS 1", "Okafor Ada", 20000);
        await Eventually(() => host.Store.Changed<StudentSchoolFeesModel>(host.SchoolLicense).SingleOrDefault());
        // Each item shows the student's name followed by what they have paid and what they owe.
        // After 20000 of the 50000 fee, Ada owes 30000, and the sorted list puts Bello first.
        Assert.Equal(["Bello BolaPaid: ₦0.00, Bal: ₦50,000.00", "Okafor AdaPaid: ₦20,000.00, Bal: ₦30,000.00"], Students(ui, "JSS 1"));
        var refused = await Pay(ui, "JSS 1", "Okafor Ada", 40000);
        // An amount over the 30000 balance is refused inside the dialog's markup rather than as an
        // alert, which is why only one alert exists later.
        refused.WaitForAssertion(() => Assert.Contains("Amount cannot be greater than 30000", refused.Markup));
        // Paying exactly the remaining 30000 is accepted, which brings Ada's total to 50000.
        await Pay(ui, "JSS 1", "Okafor Ada", 30000);
        await Pay(ui, "SS 1", "Eze Chidi", 30000);
        // The Gold fee refuses part payment, so paying 30000 of 60000 raises the first alert, with
        // the minimum formatted as currency.
        Assert.Equal("Amount cannot be less than ₦60,000.00. Part Payment is not permitted", await Alert(ui, 1));
        var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
        await Pay(ui, "SS 1", "Eze Chidi", 60000, png);

        // Waits until the server holds three payments, Ada's two and Chidi's one, and at least one
        // of them has a receipt URL. The receipt can arrive after its payment record, so three
        // records alone are not enough.
        var stored = await Eventually(() => host.Store.Changed<StudentSchoolFeesModel>(host.SchoolLicense) is { Count: 3 } all && all.Any(p => p.DirectUrl != "") ? all : null);
        Assert.Equal(50000m, stored.Where(p => p.StudentId == Ada).Sum(p => p.Amount));
        var chidis = stored.Single(p => p.StudentId == Chidi);
        Assert.Equal((goldFee.Id, 60000m), (chidis.SchoolFeeId, chidis.Amount));
        using var browser = new HttpClient();
        // The uploaded receipt bytes must come back unchanged from the DirectUrl.
        Assert.Equal(png, await browser.GetByteArrayAsync(chidis.DirectUrl));
        // Only the part-payment refusal became an alert; the over-balance refusal did not.
        Assert.Single(ui.Alerts);

        // Ada has paid the whole fee, so only Bola is left in JSS 1.
        Assert.Equal(["Bello BolaPaid: ₦0.00, Bal: ₦50,000.00"], Students(ui, "JSS 1"));
    }

    [Fact]
    public async Task LastTermsFeeAndPaymentsLeaveThisTermsFeeToBePaidWhole()
    {
        var (host, session) = await SchoolAsync();
        await using var _ = host;
        // FeesAsync seeds only this term's fees. The older fee and its payment below belong to
        // lastTerm.
        await FeesAsync(host, session);
        var lastTerm = TermId.New();
        var lastFee = new SchoolFeeModel { Id = SchoolFeeId.New(), Description = "JSS 1 fees", Classes = [Jss1], Fee = 40000, AcceptPartPayment = true, LicenseId = host.SchoolLicense, SessionId = session.SessionId, TermId = lastTerm };
        await host.Get<ILocalDataAccess<SchoolFeeModel>>().Insert(lastFee);
        // Ada paid last term's 40000 in full, which must not count against this term's 50000.
        await host.Get<ILocalDataAccess<StudentSchoolFeesModel>>().Insert(new() { Id = StudentFeesId.New(), StudentId = Ada, SchoolFeeId = lastFee.Id, Amount = 40000, LicenseId = host.SchoolLicense, SessionId = session.SessionId, TermId = lastTerm, LastModified = DateTimeOffset.UtcNow });
        using var ui = new PageContext(host);

        // Ada is listed with nothing paid and the full 50000 due, because her only payment belongs
        // to another term.
        Assert.Equal(["Bello BolaPaid: ₦0.00, Bal: ₦50,000.00", "Okafor AdaPaid: ₦0.00, Bal: ₦50,000.00"], Students(ui, "JSS 1"));
        await Pay(ui, "JSS 1", "Okafor Ada", 50000);
        var paid = await Eventually(() => host.Store.Changed<StudentSchoolFeesModel>(host.SchoolLicense).SingleOrDefault(p => p.StudentId == Ada));
        // The new payment is recorded in the session's current term, not in lastTerm.
        Assert.Equal((session.TermId, 50000m), (paid.TermId, paid.Amount));
        Assert.Empty(ui.Alerts);
    }

    /// <summary>The students the payment dialog offers in a class, with what each has paid and owes.</summary>
    private static List<string> Students(PageContext ui, string className)
    {
        // A fresh dialog is rendered on each call, so selections from earlier calls do not carry
        // over.
        var dialog = ui.Render<AddModifyStudentFeesDialog>(p => p.Add(d => d.Id, StudentFeesId.Empty));
        Choose(dialog, 0, className);
        dialog.WaitForAssertion(() => Assert.DoesNotContain("rz-state-disabled", dialog.FindAll(".rz-dropdown")[1].ClassName));
        dialog.FindAll(".rz-dropdown")[1].Click();
        // The headings are trimmed and sorted so the expected list does not depend on the order
        // the dropdown uses.
        return [.. dialog.FindAll("li.rz-dropdown-item h5").Select(li => li.TextContent.Trim()).Order()];
    }

    /// <summary>Right-click a grid's row, choose Delete and confirm it.</summary>
    private static void Delete<T>(IRenderedComponent<T> page, string row, IRenderedComponent<RadzenContextMenu> menu, IRenderedComponent<RadzenDialog> dialogs) where T : Microsoft.AspNetCore.Components.IComponent
    {
        // The row is picked by its text, which must match exactly one row, and its second cell is
        // right-clicked to open the menu.
        page.FindAll("tbody tr").Single(r => r.TextContent.Contains(row)).QuerySelectorAll("td")[1].ContextMenu();
        menu.WaitForAssertion(() => menu.FindAll("li").Single(li => li.TextContent.Contains("Delete")).Click());
        // The confirmation button is matched by its exact trimmed text, so other buttons that
        // merely contain "Delete" are not picked.
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").Single(b => b.TextContent.Trim() == "Delete").Click());
    }

    [Fact]
    public async Task TheListsShowFeesAndPaymentsAReceiptIsViewedAndAPaymentAndAFeeAreDeleted()
    {
        var (host, session) = await SchoolAsync();
        await using var _ = host;
        var (jss1Fee, goldFee) = await FeesAsync(host, session);
        // Fees are synchronised before the payment is made and payments after it, so both lists
        // have local rows to show.
        var sync = host.Get<IClientServerSynchronise>();
        await sync.SynchroniseSchoolFees();
        using var ui = new PageContext(host);
        var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
        await Pay(ui, "SS 1", "Eze Chidi", 60000, png);
        var paid = await Eventually(() => host.Store.Changed<StudentSchoolFeesModel>(host.SchoolLicense).SingleOrDefault(p => p.DirectUrl != ""));
        await sync.SynchroniseStudentFees();
        // Dialogs and context menus opened by the pages appear in these host components, which is
        // why the preview and the Delete steps search them rather than the pages.
        var dialogs = ui.Render<RadzenDialog>();
        var menu = ui.Render<RadzenContextMenu>();

        var fees = ui.Render<CreateTermlyFees>();
        fees.WaitForAssertion(() => Assert.Contains("SS 1 (<em>Gold</em>)", fees.Markup));
        // Each row is reduced to the text of its cells two to seven. Gold appears in brackets
        // after the class name, and Yes or No shows whether part payment is allowed.
        Assert.Equal(["JSS 1 feesJSS 1₦50,000.00Yes", "SS 1 feesSS 1 (Gold)₦60,000.00No"], fees.FindAll("tbody tr").Select(r => string.Concat(r.QuerySelectorAll("td").Skip(1).Take(6).Select(td => td.TextContent.Trim()))).Order());
        var payments = ui.Render<StudentTermlyFees>();
        payments.WaitForAssertion(() => Assert.Contains("Eze Chidi", payments.Markup));
        payments.FindAll("button").Single(b => b.TextContent.Trim() == "preview").Click();
        // The preview dialog shows the receipt as an image whose src is the payment's stored
        // DirectUrl.
        dialogs.WaitForAssertion(() => dialogs.Find($"img[src='{paid.DirectUrl}']"));
        dialogs.Find(".rz-dialog-titlebar-close").Click();

        Delete(payments, "Eze Chidi", menu, dialogs);
        payments.WaitForAssertion(() => Assert.Contains("No records to display.", payments.Markup), TimeSpan.FromSeconds(10));
        // Deleting the payment empties both the grid and the server's changed payments.
        Assert.Empty(host.Store.Changed<StudentSchoolFeesModel>(host.SchoolLicense));
        Delete(fees, "JSS 1 fees", menu, dialogs);
        fees.WaitForAssertion(() => Assert.DoesNotContain("JSS 1 fees", fees.Markup), TimeSpan.FromSeconds(10));
        // After JSS 1 fees is deleted, only the Gold fee remains, both on the server and in local
        // data.
        Assert.Equal(goldFee.Id, Assert.Single(host.Store.Changed<SchoolFeeModel>(host.SchoolLicense)).Id);
        Assert.Equal(goldFee.Id, Assert.Single(await host.Get<ILocalDataAccess<SchoolFeeModel>>().Select(p => true)).Id);
        // The syncs the deletes started end before the next test.
        await sync.SynchroniseSchoolFees();
        await sync.SynchroniseStudentFees();
    }

    [Fact]
    public async Task EveryFeeAndPaymentIsReachedThroughTheListsPaging()
    {
        var (host, session) = await SchoolAsync();
        await using var _ = host;
        var now = DateTimeOffset.UtcNow;
        // Six fees, Fee 1 to Fee 6, priced from 1000 to 6000, which is one more than a page holds.
        var fees = Enumerable.Range(1, 6).Select(i => new SchoolFeeModel { Id = SchoolFeeId.New(), Description = $"Fee {i}", Classes = [Jss1], Fee = 1000 * i, LicenseId = host.SchoolLicense, SessionId = session.SessionId, TermId = session.TermId, LastModified = now }).ToList();
        await host.Get<ILocalDataAccess<SchoolFeeModel>>().InsertMany(fees);
        // Seven payments alternate by i between Bola (odd) and Ada (even) and are spread over the
        // fees by i % 6. For example, i = 1 and i = 7 both go to fees[1], and i = 6 goes to
        // fees[0].
        await host.Get<ILocalDataAccess<StudentSchoolFeesModel>>().InsertMany(Enumerable.Range(1, 7).Select(i => new StudentSchoolFeesModel
            { Id = StudentFeesId.New(), StudentId = i % 2 == 0 ? Ada : Bola, SchoolFeeId = fees[i % 6].Id, Amount = 100 * i, Narration = $"Payment {i}", LicenseId = host.SchoolLicense, SessionId = session.SessionId, TermId = session.TermId, LastModified = now }).ToList());
        using var ui = new PageContext(host);

        // Five fees a page: the sixth is on the second.
        var list = ui.Render<CreateTermlyFees>();
        list.WaitForAssertion(() => Assert.Equal(5, list.FindAll("tbody tr").Count));
        var shown = list.FindAll("tbody tr").Select(r => r.TextContent).ToList();
        list.WaitForAssertion(() => list.Find(".rz-pager-next").Click()); // tried again should the page re-render the pager first
        list.WaitForAssertion(() => Assert.Single(list.FindAll("tbody tr")));
        shown.Add(list.Find("tbody tr").TextContent);
        // Every fee description appears in exactly one row across the two pages, so no fee is
        // skipped or shown twice.
        Assert.All(fees, fee => Assert.Single(shown, row => row.Contains(fee.Description)));

        var payments = ui.Render<StudentTermlyFees>();
        // All seven payments are shown at once in the payments grid.
        payments.WaitForAssertion(() => Assert.Equal(7, payments.FindAll("tbody tr").Count));
    }

    [Fact]
    public async Task AReceiptThatReachesTheServerAfterItsPaymentIsLinkedAndPushedBackToTheClient()
    {
        var (host, session) = await SchoolAsync();
        await using var _ = host;
        // The connection task runs until Disconnect and is awaited at the end, so its completion
        // is observed before the host is disposed.
        var socket = host.Get<IWebSocketConnection>();
        var connection = socket.ConnectWebSocket();
        await host.Get<IClientServerSynchronization>().StartUpSync();
        var payments = host.Get<ILocalDataAccess<StudentSchoolFeesModel>>();
        // The payment is saved without a receipt, so after synchronising, the server copy's
        // DirectUrl is empty.
        var payment = new StudentSchoolFeesModel { Id = StudentFeesId.New(), StudentId = Chidi, Amount = 60000, LicenseId = host.SchoolLicense, SessionId = session.SessionId, TermId = session.TermId };
        await payments.Insert(payment);
        await host.Get<IClientServerSynchronise>().SynchroniseStudentFees();
        Assert.Equal("", Assert.Single(host.Store.Changed<StudentSchoolFeesModel>(host.SchoolLicense)).DirectUrl);

        // The receipt is tied to the payment through FeeId = payment.Id. It is held locally until
        // SyncSchoolFeeReceipt sends it.
        await host.Get<ILocalDataAccess<PaymentReceiptDto>>().Insert(new PaymentReceiptDto { Id = ReceiptId.New(), FeeId = payment.Id, Extension = ".pdf", Receipt = "%PDF-1.4"u8.ToArray(), LicenseId = host.SchoolLicense });
        await host.Get<IClientServerSynchronization>().SyncSchoolFeeReceipt();

        // The local payment only gains a DirectUrl once the linked payment comes back from the
        // server. Result is used because Eventually takes a synchronous probe.
        var linked = await Eventually(() => payments.SelectOne(p => p.Id == payment.Id).Result is { DirectUrl.Length: > 0 } p ? p : null);
        // The stored file name is the payment Id followed by the receipt's extension.
        Assert.Equal($"{payment.Id}.pdf", linked.FileName);
        // Once sent, the receipt no longer remains in local data.
        Assert.Empty(await host.Get<ILocalDataAccess<PaymentReceiptDto>>().Select(p => true));
        await socket.Disconnect();
        await connection;
    }

    /// <summary>
    /// A minimal IBrowserFile over fixed bytes. OpenReadStream ignores maxAllowedSize and returns a
    /// new stream on every call, so the file can be read more than once.
    /// </summary>
    private sealed class Receipt(byte[] bytes) : IBrowserFile
    {
        public string Name => "receipt.png";
        public DateTimeOffset LastModified => DateTimeOffset.UtcNow;
        public long Size => bytes.Length;
        public string ContentType => "image/png";
        public Stream OpenReadStream(long maxAllowedSize = 512000, CancellationToken cancellationToken = default) => new MemoryStream(bytes);
    }
}
