/*
 * Shows, on an authorized page, the examinations pushed for the current term as paged cards. On
 * initialization it loads the license's classes, subjects, sessions and terms from local stores
 * and then fetches the pushed exams over HTTP. The markup is built by hand with RenderTreeBuilder:
 * a fieldset holds a panel whose header, list and summary are separate fragments. Each list item
 * becomes a card whose detail rows turn the exam's ids into names using the lookup lists loaded at
 * startup.
 */
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using Galrotro.UILibrary.Processors;

namespace Galrotro.UILibrary.Components.Pages.Examination;
[Authorize]
[Route("/Examination/PushExamList")]
public class PushedExamination : ComponentBase
{
    [Inject] IJSRuntime JsRuntime { get; set; } = default!;
    [Inject] UserLocalData SessionVariables {  get; set; } = default!;
    [Inject] ILocalDataAccess<SchoolSessionModel> SessionDb { get; set; } = default!;
    [Inject] ILocalDataAccess<SubjectModel> SubjectDb { get; set; } = default!;
    [Inject] ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; } = default!;
    [Inject] ILocalDataAccess<TermModel> TermDb { get; set; } = default!;
    [Inject] IHttpClientService Client { get; set; } = default!;
    /// <summary>
    /// These fields stay null until OnInitializedAsync assigns them, yet Blazor can render at the
    /// first await, so render code must not read them before then.
    /// </summary>
    TermModel _term = default!;
    List<ExamCommonModel> _termExamination = default!;
    List<SchoolClassesModel> _allClasses = default!;
    List<SubjectModel> _allSubjects = default!;
    List<SchoolSessionModel> _sessionList = default!;
    List<TermModel> _termList = default!;
    /// <summary>
    /// Cards shown per page, four by default and cut to one on small and extra-small browsers.
    /// </summary>
    int _pageSize = 4;
    /// <summary>
    /// False until all data is loaded, so the panel and the list and summary fragments, which read
    /// the lists without null checks, are hidden on renders that happen while loading.
    /// </summary>
    bool _visible;
    protected override async Task OnInitializedAsync()
    {
        Functions.ShowLoader(true);

        // Every lookup is filtered by the session's license, so an exam id that belongs to another
        // license resolves to no name.
        _allClasses = await ClassDb.Select(p=>p.LicenseId == SessionVariables.LicenseId);
        _allSubjects = await SubjectDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        _sessionList = await SessionDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        _termList = await TermDb.Select(p => p.LicenseId == SessionVariables.LicenseId);

        var getBrowserSize = await GetRf.GetBrowserSize(JsRuntime);
        if(getBrowserSize == BrowserSizeEnum.Small || getBrowserSize == BrowserSizeEnum.ExtraSmall)
        {
            _pageSize = 1;
        }
        // The token cancels the exam request after three minutes.
        CancellationToken cancellationToken = new CancellationTokenSource(TimeSpan.FromMinutes(3)).Token;

        // If TermId is not in the term list this is null; the ! only silences the warning, and
        // BuildRenderTree uses ?. so the title falls back to " Pushed Examination".
        _term = _termList.FirstOrDefault(p => p.Id == SessionVariables.TermId)!;
        _termExamination = await Client.HttpClientQueryGet<List<ExamCommonModel>>
             ("", "Examination", "GetPushedExams", cancellationToken);

        Functions.ShowLoader(false);
        // Set last, so the panel appears only on the render that follows the completed load.
        _visible = true;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenFieldset>(0);
        // The fieldset title is built from the term name, which may be missing while _term is
        // null.
        builder.AddComponentParameter(1, "Text", _term?.TermName + " Pushed Examination");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderPanel);
        builder.CloseComponent();
    }

    /// <summary>
    /// The panel links three fragments: header, exam list and summary. Its Visible flag follows
    /// _visible.
    /// </summary>
    void RenderPanel(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenPanel>(0);
        builder.AddComponentParameter(1, "AllowCollapse", false);
        builder.AddComponentParameter(2, "Class", "rz-my-2 rz-mx-auto rz-align-left");
        builder.AddComponentParameter(3, "Visible", _visible);
        builder.AddComponentParameter(4, "HeaderTemplate", (RenderFragment)RenderHeader);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)RenderExamList);
        builder.AddComponentParameter(6, "SummaryTemplate", (RenderFragment)RenderSummary);
        builder.CloseComponent();
    }

    /// <summary>
    /// Static because the header shows only fixed text and an icon, with no page state.
    /// </summary>
    static void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenText>(0);
        builder.AddComponentParameter(1, "TextStyle", TextStyle.H6);
        builder.AddComponentParameter(2, "Class", "rz-display-flex rz-align-items-center rz-m-0");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<RadzenIcon>(0);
            content.AddComponentParameter(1, "Icon", "quiz");
            content.AddComponentParameter(2, "class", "rz-mr-1");
            content.CloseComponent();
            content.AddContent(3, " ");
            content.AddMarkupContent(4, "<b>Examinations</b>");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// RadzenDataList pages _termExamination itself using _pageSize, and the page-size options come
    /// from Functions.
    /// </summary>
    void RenderExamList(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenDataList<ExamCommonModel>>(0);
        builder.AddComponentParameter(1, "PageSize", _pageSize);
        builder.AddComponentParameter(2, "AllowPaging", true);
        builder.AddComponentParameter(3, "ShowPagingSummary", true);
        builder.AddComponentParameter(4, "PageSizeOptions", Functions.PageSizeOptions);
        builder.AddComponentParameter(5, "Data", _termExamination);
        builder.AddComponentParameter(6, "WrapItems", true);
        builder.AddComponentParameter(7, "class", "rz-mt-4");
        builder.AddComponentParameter(8, "PagerHorizontalAlign", HorizontalAlign.Center);
        // The RenderFragment<ExamCommonModel> cast lets the data list call RenderExamCard once for
        // each exam on the current page.
        builder.AddComponentParameter(9, "Template", (RenderFragment<ExamCommonModel>)(exam => card => RenderExamCard(card, exam)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each card is 250px wide: a title row with the exam name and its type description, a rule,
    /// then the detail row.
    /// </summary>
    void RenderExamCard(RenderTreeBuilder builder, ExamCommonModel exam)
    {
        builder.OpenComponent<RadzenCard>(0);
        builder.AddComponentParameter(1, "Style", "width: 250px;");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<RadzenRow>(0);
            content.AddComponentParameter(1, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(0);
                row.AddComponentParameter(1, "Size", (int?)12);
                row.AddComponentParameter(2, "class", "rz-text-truncate");
                row.AddComponentParameter(3, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenElement(0, "b");
                    column.AddContent(1, exam.ExaminationName);
                    column.CloseElement();
                    column.AddContent(2, " - ");
                    column.AddContent(3, EnumDisplayExtensions.Description(exam.ExaminationType));
                }));
                row.CloseComponent();
            }));
            content.CloseComponent();
            // The sequence numbers go on from 2 to 4 after the first row so that each frame in
            // this fragment keeps a distinct, stable number for diffing.
            content.AddMarkupContent(2, "<hr style=\"border: none; background-color: var(--rz-text-disabled-color); height: 1px; margin: 1rem 0;\">");
            content.OpenComponent<RadzenRow>(3);
            content.AddComponentParameter(4, "ChildContent", (RenderFragment)(row => RenderExamDetails(row, exam)));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Labels take 4 and values 8 of the row's 12 columns, so each pair fills one line. A lookup
    /// with no match passes null text, which AddDetailColumn accepts. Time converts TotalTime to
    /// seconds first: for 01:30:00 that is 5400.
    /// </summary>
    void RenderExamDetails(RenderTreeBuilder builder, ExamCommonModel exam)
    {
        AddDetailColumn(builder, 0, 4, "rz-mb-0", "Type");
        AddDetailColumn(builder, 1, 8, "rz-mb-0 font-italic", EnumDisplayExtensions.Description(exam.ExaminationType));
        AddDetailColumn(builder, 2, 4, "rz-mb-0", "Session");
        AddDetailColumn(builder, 3, 8, "rz-mb-0 font-italic", _sessionList.FirstOrDefault(p => p.Id == exam.SessionId)?.SessionName);
        AddDetailColumn(builder, 4, 4, "rz-mb-0", "Term");
        AddDetailColumn(builder, 5, 8, "rz-mb-0 font-italic", _termList.FirstOrDefault(p => p.Id == exam.TermId)?.TermName);
        AddDetailColumn(builder, 6, 4, "rz-mb-0", "Class");
        AddDetailColumn(builder, 7, 8, "rz-mb-0 font-italic", _allClasses.FirstOrDefault(p => p.Id == exam.ClassId)?.ClassName);
        AddDetailColumn(builder, 8, 4, "rz-mb-0", "Subject");
        AddDetailColumn(builder, 9, 8, "rz-mb-0 font-italic", _allSubjects.FirstOrDefault(p => p.Id == exam.SubjectId)?.SubjectName);
        AddDetailColumn(builder, 10, 4, "rz-mb-0", "Time");
        AddDetailColumn(builder, 11, 8, "rz-mb-0 font-italic", Functions.SecondsToReadableTime(exam.TotalTime.ToTimeSpan().TotalSeconds));
        AddDetailColumn(builder, 12, 4, "rz-mb-0", "Status");
        AddDetailColumn(builder, 13, 8, "rz-mb-0", GetStatus(exam));
    }

    /// <summary>
    /// The checks set a precedence of Written, Activated, Downloaded, Decrypted, then Pushed. An
    /// exam that is both downloaded and decrypted shows "Downloaded", and one with no flags set
    /// shows "Pushed".
    /// </summary>
    static string GetStatus(ExamCommonModel exam)
    {
        if (exam.IsWritten)
        {
            return "Written";
        }
        if (exam.IsActivated)
        {
            return "Activated";
        }
        if (exam.IsDownloaded)
        {
            return "Downloaded";
        }
        if (exam.HasDecrypt)
        {
            return "Decrypted";
        }
        return "Pushed";
    }

    /// <summary>
    /// OpenRegion gives each call its own sequence space, so the inner numbers 0 to 3 do not clash
    /// across the fourteen calls. The outer sequence argument keeps the regions apart in the diff.
    /// </summary>
    static void AddDetailColumn(RenderTreeBuilder builder, int sequence, int size, string textClass, string? text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddComponentParameter(1, "Size", (int?)size);
        builder.AddComponentParameter(2, "class", "rz-text-truncate");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenText>(0);
            column.AddComponentParameter(1, "TextStyle", TextStyle.Subtitle2);
            column.AddComponentParameter(2, "Class", textClass);
            column.AddComponentParameter(3, "Text", text);
            column.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The count covers the whole exam list, not only the page being shown.
    /// </summary>
    void RenderSummary(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        builder.AddComponentParameter(2, "class", "rz-mt-4");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(0, "b");
            content.AddContent(1, _termExamination.Count);
            content.AddContent(2, " Examinations");
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
