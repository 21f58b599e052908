/*
 * Tests the question bank pages against a signed-in host that has a current session and term, one
 * class and one subject in the local database. BankAsync builds this state and wraps it with a
 * PageContext in a Bank record that disposes both. The helpers act as a user would. Pick chooses a
 * class, then a subject once the subject dropdown is enabled; Write sets the TinyMCE editors
 * through their ValueChanged callbacks; Add invokes the last Radzen button's Click. Objective
 * chains them to write one objective question. The tests check the local stores, the alerts
 * collected by PageContext, the navigation history, and the server store after synchronisation.
 */
using Bunit;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Galrotro.UILibrary.Components.Dialogs;
using Galrotro.UILibrary.Components.Pages.Question;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;
using TinyMCE.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Models;
using UIApplicationLayer.Processors;
using QuestionPage = Galrotro.UILibrary.Components.Pages.Question.Question;

namespace Galrotro.Tests;

public sealed class QuestionTests
{
    /// <summary>
    /// Disposing the Bank disposes the rendering context before the host whose services it falls
    /// back on.
    /// </summary>
    private sealed record Bank(TestHost Host, PageContext Ui, ClassId Class, SubjectId Subject) : IAsyncDisposable
    {
        public ILocalDataAccess<QuestionModel> Questions => Host.Get<ILocalDataAccess<QuestionModel>>();
        public ILocalDataAccess<TheoryQuestionModel> Theory => Host.Get<ILocalDataAccess<TheoryQuestionModel>>();
        /// <summary>
        /// The URIs the bunit navigation manager has been sent to, oldest first, so Last is the
        /// most recent navigation.
        /// </summary>
        public List<string> History => Ui.Services.GetRequiredService<Bunit.TestDoubles.BunitNavigationManager>().History.Select(h => h.Uri).ToList();

        public async ValueTask DisposeAsync()
        {
            Ui.Dispose();
            await Host.DisposeAsync();
        }
    }

    // Signed in, with a current session and term, a class and a subject in the local database (as the set-up pages leave them).
    private static async Task<Bank> BankAsync()
    {
        var host = await TestHost.StartAsync();
        var session = await host.SignedInSessionAsync();
        var term = new TermModel { Id = TermId.New(), LicenseId = host.SchoolLicense, TermName = "First", IsActive = true };
        // As the program's start resumes it: the session and term current, the school's administrator from its licence.
        (session.SessionId, session.TermId, session.AdminId) = (SessionId.New(), term.Id, host.AdminId);
        await host.Get<ILocalDataAccess<TermModel>>().Update(term);
        var cls = new SchoolClassesModel { Id = ClassId.New(), LicenseId = host.SchoolLicense, ClassName = "JSS 1" };
        var subject = new SubjectModel { Id = SubjectId.New(), LicenseId = host.SchoolLicense, SubjectName = "Mathematics" };
        await host.Get<ILocalDataAccess<SchoolClassesModel>>().Update(cls);
        await host.Get<ILocalDataAccess<SubjectModel>>().Update(subject);
        return new Bank(host, new PageContext(host), cls.Id, subject.Id);
    }

    // Clicks the first element matching selector (and text) once the page shows it; a page still loading is waited for.
    private static void Click(IRenderedComponent<IComponent> page, string selector, string? text = null)
        => page.WaitForAssertion(() => page.FindAll(selector).First(e => text == null || e.TextContent == text).Click());

    /// <summary>
    /// The subject dropdown stays disabled until a class is chosen, so the code waits for
    /// rz-state-disabled to leave its class before clicking it.
    /// </summary>
    private static void Pick(IRenderedComponent<IComponent> page, string cls, string subject)
    {
        Click(page, ".rz-dropdown");
        Click(page, "li.rz-dropdown-item", cls);
        page.WaitForAssertion(() => Assert.DoesNotContain("rz-state-disabled", page.FindAll(".rz-dropdown")[1].ClassName));
        page.FindAll(".rz-dropdown")[1].Click();
        Click(page, "li.rz-dropdown-item", subject);
    }

    /// <summary>
    /// Waits until at least as many editors as texts exist, then gives them the texts in order. Zip
    /// stops at the shorter list, and each call blocks until the dispatcher has run it.
    /// </summary>
    private static void Write(IRenderedComponent<IComponent> page, params string[] texts)
    {
        var editors = page.WaitForComponents<Editor>(texts.Length);
        foreach (var (editor, text) in editors.Zip(texts))
            page.InvokeAsync(() => editor.Instance.ValueChanged.InvokeAsync(text)).Wait();
    }

    // The page's Add button; Click is invoked as the button would, whether or not it shows as disabled.
    private static void Add(IRenderedComponent<IComponent> page)
        => page.InvokeAsync(() => page.FindComponents<RadzenButton>().Last().Instance.Click.InvokeAsync()).Wait();

    /// <summary>
    /// The first text fills the question editor and the rest fill the options. An empty answer
    /// ticks no option, which produces the "Kindly select" alert.
    /// </summary>
    private static IRenderedComponent<QuestionPage> Objective(Bank bank, string question, string answer, params string[] options)
    {
        var page = bank.Ui.Render<QuestionPage>();
        Pick(page, "JSS 1", "Mathematics");
        Write(page, [question, .. options]);
        if (answer != "")
            page.Find($"#{answer}Answer").Change(true);
        Add(page);
        return page;
    }

    [Fact]
    public async Task ObjectiveAndTheoryQuestionsAreWrittenForAClassAndSubjectAndReachTheServer()
    {
        await using var bank = await BankAsync();
        // option2 of 3, 4, 5, 6 is "4", and option4 of 6, 3, 1, 9 is "9". These are the answers
        // expected in order of entry.
        Objective(bank, "<p>2 + 2 = ?</p>", "option2", "3", "4", "5", "6");
        Objective(bank, "<p>3 x 3 = ?</p>", "option4", "6", "3", "1", "9");
        var theory = bank.Ui.Render<TheoryQuestion>();
        Pick(theory, "JSS 1", "Mathematics");
        Write(theory, "<p>Prove that the square root of 2 is irrational.</p>");
        Add(theory);

        var local = await bank.Questions.Select(p => true);
        Assert.Equal(["4", "9"], local.OrderBy(p => p.DateEntered).Select(p => p.Answer));
        // Both questions are saved locally with the chosen class and subject and are not yet
        // synchronised.
        Assert.All(local, p => Assert.Equal((bank.Class, bank.Subject, false), (p.ClassId, p.SubjectId, p.IsSynchronize)));
        Assert.Contains("irrational", Assert.Single(await bank.Theory.Select(p => true)).Question);

        var sync = bank.Host.Get<IClientServerSynchronization>();
        // After both synchronisations the server holds two objective questions and one theory
        // question, and every local record is flagged as synchronised.
        await sync.SynchroniseQuestion();
        await sync.SynchroniseTheoryQuestion();
        Assert.Equal(2, bank.Host.Store.Changed<QuestionModel>(bank.Host.SchoolLicense).Count);
        Assert.Single(bank.Host.Store.Changed<TheoryQuestionModel>(bank.Host.SchoolLicense));
        Assert.All(await bank.Questions.Select(p => true), p => Assert.True(p.IsSynchronize));
        Assert.All(await bank.Theory.Select(p => true), p => Assert.True(p.IsSynchronize));
    }

    [Fact]
    public async Task AQuestionWithAnEmptyOrRepeatedOptionNoAnswerOrAlreadyWrittenIsRefused()
    {
        await using var bank = await BankAsync();
        // Three attempts are refused in turn: one for an empty option, one for a repeated option
        // and one for no answer. Each adds one alert, and nothing is saved.
        Objective(bank, "<p>Capital of Nigeria?</p>", "option1", "Abuja", "Lagos", "", "Kano");
        Objective(bank, "<p>Capital of Nigeria?</p>", "option1", "Abuja", "Lagos", "Lagos", "Kano");
        Objective(bank, "<p>Capital of Nigeria?</p>", "", "Abuja", "Lagos", "Ibadan", "Kano");
        Assert.Equal(["Question or All Options cannot be empty", "Two (2) Options cannot contain the same data", "Kindly select which option is the answer"], bank.Ui.Alerts);
        Assert.Equal(0, await bank.Questions.SearchCount());

        Objective(bank, "<p>Capital of Nigeria?</p>", "option1", "Abuja", "Lagos", "Ibadan", "Kano");
        // The same question written a second time is refused as already existing, and the count
        // stays at 1.
        Objective(bank, "<p>Capital of Nigeria?</p>", "option1", "Abuja", "Lagos", "Ibadan", "Kano");
        Assert.Equal("Question already exist", bank.Ui.Alerts.Last());
        Assert.Equal(1, await bank.Questions.SearchCount());
    }

    [Fact]
    public async Task AQuestionIsModifiedAndIsSentAgain()
    {
        await using var bank = await BankAsync();
        Objective(bank, "<p>5 - 2 = ?</p>", "option1", "3", "2", "1", "0");
        var written = Assert.Single(await bank.Questions.Select(p => true));

        // Passing QnsId opens the saved question for modification. Only the question editor is
        // rewritten, and option2, "2", becomes the answer.
        var page = bank.Ui.Render<QuestionPage>(p => p.Add(q => q.QnsId, written.Id.Value));
        Write(page, "<p>5 - 3 = ?</p>");
        page.Find("#option2Answer").Change(true);
        Add(page);

        var modified = Assert.Single(await bank.Questions.Select(p => true));
        // The edited record goes back to unsynchronised, so the next synchronisation sends it
        // again.
        Assert.Equal(("<p>5 - 3 = ?</p>", "2", false), (modified.Question, modified.Answer, modified.IsSynchronize));
        Assert.EndsWith("/Question/ViewQuestion/100", bank.History.Last());
    }

    [Fact]
    public async Task APassageAndAQuestionThatDependsOnItAreWrittenAndShownTogether()
    {
        await using var bank = await BankAsync();
        // The dependent-question dialog saves the passage as a question with HasDependent set.
        var dialog = bank.Ui.Render<AddDependentQuestion>(p => p.Add(d => d.ClassId, bank.Class).Add(d => d.SubjectId, bank.Subject)
            .Add(d => d.QuestionId, QuestionId.Empty).Add(d => d.Type, QuestionType.Objective));
        Write(dialog, "<p>Read the passage: Ada went to school.</p>");
        Add(dialog);
        var passage = Assert.Single(await bank.Questions.Select(p => p.HasDependent));

        // Passing MainQnsId ties the next question to the passage, so its DependentQuestionId is
        // the passage's id.
        var page = bank.Ui.Render<QuestionPage>(p => p.Add(q => q.MainQnsId, passage.Id.Value));
        Write(page, "<p>Where did Ada go?</p>", "school", "market", "church", "home");
        page.Find("#option1Answer").Change(true);
        Add(page);

        var dependent = Assert.Single(await bank.Questions.Select(p => !p.HasDependent));
        Assert.Equal((passage.Id, "school"), (dependent.DependentQuestionId, dependent.Answer));
        Assert.EndsWith($"Question/DependentQns/{passage.Id}/100", bank.History.Last());

        // The dependent view shows the passage together with the question attached to it.
        var view = bank.Ui.Render<DependentQuestion>(p => p.Add(d => d.DependentQuestionId, passage.Id.Value).Add(d => d.Type, QuestionType.Objective));
        view.WaitForAssertion(() => Assert.Contains("Where did Ada go?", view.Markup));
        Assert.Contains("Ada went to school", view.Markup);
    }

    [Fact]
    public async Task QuestionsAreBrowsedAndOneIsOpenedWithItsAnswer()
    {
        await using var bank = await BankAsync();
        Objective(bank, "<p>Colour of the sky?</p>", "option3", "red", "green", "blue", "black");
        var question = Assert.Single(await bank.Questions.Select(p => true));

        var browse = bank.Ui.Render<ViewQuestion>();
        Pick(browse, "JSS 1", "Mathematics");
        browse.WaitForAssertion(() => Assert.Contains("Colour of the sky?", browse.Markup));

        // The single-question view lists the options, including "blue", and exactly one button
        // whose text contains "Answer".
        var single = bank.Ui.Render<ViewSingleQuestion>(p => p.Add(d => d.Id, question.Id).Add(d => d.Type, QuestionType.Objective));
        single.WaitForAssertion(() => Assert.Contains("blue", single.Markup));
        Assert.Single(single.FindAll("button"), b => b.TextContent.Contains("Answer"));
    }

    [Fact]
    public async Task TheDashboardCountsQuestionsFromTheServerForTheAdministratorAndLocallyForATeacher()
    {
        await using var bank = await BankAsync();
        Objective(bank, "<p>1 + 1 = ?</p>", "option1", "2", "3", "4", "5");
        Objective(bank, "<p>1 + 2 = ?</p>", "option2", "2", "3", "4", "5");
        await bank.Host.Get<IClientServerSynchronization>().SynchroniseQuestion();

        // With the session's user as the administrator, the dashboard's last cell shows the 2
        // questions synchronised to the server.
        var admin = bank.Ui.Render<Dashboard>();
        admin.WaitForAssertion(() => Assert.Contains("JSS 1", admin.Markup));
        Assert.Equal("2", admin.FindAll("td").Last().TextContent.Trim());

        var session = bank.Host.Get<UserLocalData>();
        // A fresh user id makes the session a teacher. The teacher is then assigned the class and
        // subject for the current session and term.
        session.UserId = UserId.New();
        await bank.Host.Get<ILocalDataAccess<TeachersSubjectModel>>().Update(new TeachersSubjectModel
        {
            Id = 1, LicenseId = bank.Host.SchoolLicense, TeacherId = session.UserId, SessionId = session.SessionId, TermId = session.TermId,
            Subjects = [new TeacherSubject { ClassId = bank.Class, SubjectId = bank.Subject }]
        });
        var teacher = bank.Ui.Render<Dashboard>();
        // The teacher's rows must be expanded before the subject and its counts show; the last two
        // cells read 2 and 0.
        Click(teacher, ".rz-row-toggler");
        teacher.WaitForAssertion(() => Assert.Contains("Mathematics", teacher.Markup));
        Assert.Equal(["2", "0"], teacher.FindAll("td").TakeLast(2).Select(td => td.TextContent.Trim()));
    }
}
