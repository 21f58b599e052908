using CommonLibrary.Models;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Galrotro.UILibrary.Components.Dialogs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Models;
using static Galrotro.UILibrary.Components.Pages.Question.DependentQuestion;

namespace Galrotro.UILibrary.Components.AAAComponent;

/// <summary>Lists the questions of a class and subject: to view them (View), to write passages and the questions
/// that depend on them (Dependent), or to pick them for an examination (Exam).</summary>
[Authorize]
public abstract class QuestionDisplayBase : ComponentBase, IDisposable
{
    protected record QuestionRow(QuestionId Id, string Question, bool HasDependent, QuestionId DependentQuestionId, string[] Options, string Answer);

    [Inject] protected ILocalDataAccess<ModerateExamModel> ModerateExamDb { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private NavigationManager NavManager { get; set; } = null!;
    [Inject] private IJSRuntime JavaScript { get; set; } = null!;

    [Parameter] public QuestionDisplayType DisplayType { get; set; }
    [Parameter] public bool HideClassSelector { get; set; }
    [Parameter] public bool ClearList { get; set; }
    [Parameter] public ClassId Class { get; set; }
    [Parameter] public EventCallback<ClassId> ClassChanged { get; set; }
    [Parameter] public SubjectId Subject { get; set; }
    [Parameter] public EventCallback<SubjectId> SubjectChanged { get; set; }
    [Parameter] public ExamId ExamId { get; set; }
    [Parameter] public EventCallback<ExamId> ExamIdChanged { get; set; }

    protected abstract QuestionType Type { get; }
    protected abstract Task<List<QuestionRow>> LoadQuestions(ClassId classId, SubjectId subjectId);
    protected abstract bool IsInExam(ModerateExamModel exam, QuestionRow row);
    protected abstract void ToggleInExam(ModerateExamModel exam, QuestionRow row, bool selected);

    protected ModerateExamModel? Exam;
    private List<QuestionRow> _rows = [];
    private (ClassId, SubjectId, ExamId) _loaded;

    protected override async Task OnInitializedAsync()
    {
        if (DisplayType == QuestionDisplayType.Dependent)
            WeakReferenceMessenger.Default.Register<DependentQnsViewModel>(this, async (_, _) =>
            {
                DialogService.Close();
                await Reload();
                await InvokeAsync(StateHasChanged);
            });
    }

    protected override async Task OnParametersSetAsync()
    {
        if (ClearList)
            _rows = [];
        if (_loaded != (Class, Subject, ExamId))
            await Reload();
    }

    private async Task Reload()
    {
        _loaded = (Class, Subject, ExamId);
        if (DisplayType == QuestionDisplayType.Exam)
        {
            Exam = await ModerateExamDb.SelectOne(p => p.Id == ExamId);
            _rows = Exam is null ? [] : (await LoadQuestions(Exam.ClassId, Exam.SubjectId)).Where(p => !p.HasDependent).ToList();
            return;
        }
        _rows = Class == ClassId.Empty || Subject == SubjectId.Empty ? [] : await LoadQuestions(Class, Subject);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_rows.Count > 0)
            await JavaScript.InvokeVoidAsync("ProcessMath");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!HideClassSelector)
        {
            builder.OpenComponent<ClassSubjectSelector>(0);
            builder.AddComponentParameter(1, "IsTeacherSubject", true);
            builder.AddComponentParameter(2, "CssClass", "col-md-6 mb-2");
            builder.AddComponentParameter(3, "Class", Class);
            builder.AddComponentParameter(4, "ClassChanged", EventCallback.Factory.Create<ClassId>(this, async v => { Class = v; await ClassChanged.InvokeAsync(v); await Reload(); }));
            builder.AddComponentParameter(5, "Subject", Subject);
            builder.AddComponentParameter(6, "SubjectChanged", EventCallback.Factory.Create<SubjectId>(this, async v => { Subject = v; await SubjectChanged.InvokeAsync(v); await Reload(); }));
            builder.CloseComponent();
        }
        if (DisplayType == QuestionDisplayType.Dependent && Class != ClassId.Empty && Subject != SubjectId.Empty)
            Button(builder, 7, "Add Passage", "add_circle_outline", () => OpenPassage(QuestionId.Empty));

        var top = DisplayType == QuestionDisplayType.Dependent ? _rows.Where(p => p.HasDependent).ToList() : _rows;
        if (top.Count == 0)
            builder.AddMarkupContent(8, "<p class=\"text-center text-muted mt-3\">No question to display.</p>");
        for (var i = 0; i < top.Count; i++)
        {
            var row = top[i];
            var number = i + 1;
            builder.OpenRegion(9);
            builder.OpenComponent<RadzenCard>(0);
            builder.SetKey(row.Id);
            builder.AddComponentParameter(1, "class", "mt-2");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(card => RenderRow(card, number, row)));
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }

    private void RenderRow(RenderTreeBuilder builder, int number, QuestionRow row)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "previewMaths overflow-hidden");
        builder.AddMarkupContent(2, $"<b>{number}.</b> {(row.HasDependent ? "<i>(Passage)</i> " : "")}");
        builder.AddContent(3, (MarkupString)row.Question);
        for (var o = 0; o < row.Options.Length; o++)
            builder.AddMarkupContent(4 + o, $"<div class=\"{(row.Options[o] == row.Answer ? "fw-bold text-success" : "")}\">{(char)('A' + o)}. {row.Options[o]}</div>");
        builder.CloseElement();

        switch (DisplayType)
        {
            case QuestionDisplayType.View:
                Button(builder, 10, "View", "visibility", () => DialogService.OpenAsync<ViewSingleQuestion>("View Question",
                    new Dictionary<string, object> { { "Id", row.Id }, { "Type", Type } }));
                break;
            case QuestionDisplayType.Dependent:
                var dependents = _rows.Where(p => p.DependentQuestionId == row.Id).ToList();
                for (var d = 0; d < dependents.Count; d++)
                {
                    builder.OpenRegion(11);
                    RenderRow(builder, d + 1, dependents[d]);
                    builder.CloseRegion();
                }
                Button(builder, 12, "Add Question", "add", () =>
                    NavManager.NavigateTo($"Question/{(Type == QuestionType.Theory ? "AddDependentTheory" : "AddDependent")}/{row.Id.Value}"));
                Button(builder, 13, "Modify Passage", "edit", () => OpenPassage(row.Id));
                break;
            case QuestionDisplayType.Exam when Exam is not null:
                builder.OpenComponent<RadzenCheckBox<bool>>(14);
                builder.AddComponentParameter(15, "Value", IsInExam(Exam, row));
                builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<bool>(this, async selected =>
                {
                    ToggleInExam(Exam, row, selected);
                    await ModerateExamDb.Update(Exam with { LastModified = DateTimeOffset.UtcNow });
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(17, "<span class=\"ms-2\">Add to examination</span>");
                break;
        }
    }

    private void Button(RenderTreeBuilder builder, int sequence, string text, string icon, Func<Task> click)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenButton>(0);
        builder.AddComponentParameter(1, "Text", text);
        builder.AddComponentParameter(2, "Icon", icon);
        builder.AddComponentParameter(3, "Size", ButtonSize.Small);
        builder.AddComponentParameter(4, "class", "mt-2 me-2");
        builder.AddComponentParameter(5, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, click));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void Button(RenderTreeBuilder builder, int sequence, string text, string icon, Action click) =>
        Button(builder, sequence, text, icon, () => { click(); return Task.CompletedTask; });

    private Task OpenPassage(QuestionId id) => DialogService.OpenAsync<AddDependentQuestion>(id == QuestionId.Empty ? "Add Passage" : "Modify Passage",
        new Dictionary<string, object> { { "ClassId", Class }, { "SubjectId", Subject }, { "QuestionId", id }, { "Type", Type } },
        new DialogOptions { Width = "800px", CloseDialogOnEsc = true, ShowClose = true });

    public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);
}

/// <summary>The objective questions of a class and subject.</summary>
public class QuestionDisplayComponent : QuestionDisplayBase
{
    [Inject] private ILocalDataAccess<QuestionModel> QuestionDb { get; set; } = null!;

    protected override QuestionType Type => QuestionType.Objective;

    protected override async Task<List<QuestionRow>> LoadQuestions(ClassId classId, SubjectId subjectId) =>
        (await QuestionDb.Select(p => p.ClassId == classId && p.SubjectId == subjectId)).OrderBy(p => p.DateEntered)
        .Select(p => new QuestionRow(p.Id, p.Question, p.HasDependent, p.DependentQuestionId,
            p.HasDependent ? [] : [p.Option1, p.Option2, p.Option3, p.Option4], p.Answer)).ToList();

    protected override bool IsInExam(ModerateExamModel exam, QuestionRow row) => exam.ObjectiveQuestions.Any(p => p.QuestionId == row.Id);

    protected override void ToggleInExam(ModerateExamModel exam, QuestionRow row, bool selected)
    {
        exam.ObjectiveQuestions.RemoveAll(p => p.QuestionId == row.Id);
        if (selected)
            exam.ObjectiveQuestions.Add(new ObjectiveQuestionModerationModel
            {
                QuestionId = row.Id, ExamId = exam.Id, Question = row.Question, Option1 = row.Options[0], Option2 = row.Options[1],
                Option3 = row.Options[2], Option4 = row.Options[3], Answer = row.Answer, DependentQuestionId = row.DependentQuestionId,
                LastModified = DateTimeOffset.UtcNow
            });
    }
}
