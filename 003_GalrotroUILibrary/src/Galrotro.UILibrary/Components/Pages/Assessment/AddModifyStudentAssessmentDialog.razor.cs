/*
 * Lets a teacher enter or change one student's scores for one subject in the current session and
 * term. On initialization the component loads the student, the assessment definitions for the
 * student's current class and any scores already stored. It turns these into one editable entry
 * per definition, and the form stays hidden until that succeeds. The render tree binds a numeric
 * input and a 0-to-TotalScore validator to each entry. Submitting runs AddModify, which merges the
 * scores into the student's session and term record, saves it, broadcasts success messages and
 * closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Processors;
using EnumExtensions = CommonLibrary.Processor.EnumDisplayExtensions;

namespace Galrotro.UILibrary.Components.Pages.Assessment;

/// <summary>
/// Both route segments bind to the Id and SubjectId parameters, so the page always concerns one
/// student and one subject.
/// </summary>
[Authorize]
[Route("/Assessment/AddModifyStudentAssessment/{Id}/{SubjectId}")]
public class AddModifyStudentAssessmentDialog : ComponentBase
{
    [Inject] private ILocalDataAccess<ContinuousAssessmentModel>? AssessmentDb { get; set; }
    [Inject] private ILocalDataAccess<StudentAssessmentModel>? StudentAssessmentDb { get; set; }
    [Inject] private ILocalDataAccess<StudentDetailsModel>? StudentDb { get; set; }
    /// <summary>
    /// Supplies the SessionId, TermId, LicenseId and UserId that scope the stored record and stamp
    /// new subject entries.
    /// </summary>
    [Inject] private UserLocalData? SessionVariables { get; set; }
    [Inject] private IClientServerSynchronise? Sync { get; set; }
    [Inject] private DialogService? DialogService { get; set; }
    [Inject] private NavigationManager? NavManager { get; set; }

    /// <summary>
    /// Takes the add wording first and the modify wording once stored scores for this subject are
    /// found.
    /// </summary>
    private string _title = string.Empty;
    /// <summary>
    /// Form model whose Assessment list stays empty until initialization fills it, and which is
    /// replaced by an empty model after a successful post.
    /// </summary>
    private AddModifyStudentAssessmentModel _addModify = new();
    /// <summary>
    /// Definitions for the student's class, used while rendering to find each entry's label and
    /// maximum score.
    /// </summary>
    private IList<ContinuousAssessmentModel>? _assessments;
    /// <summary>
    /// Stays false when the student or the definitions are missing, so the fieldset never appears
    /// in those cases.
    /// </summary>
    private bool _isVisible;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenFieldset>(0);
        builder.AddComponentParameter(1, "Text", _title);
        builder.AddComponentParameter(2, "Visible", _isVisible);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(fieldsetBuilder =>
        {
            fieldsetBuilder.OpenComponent<RadzenTemplateForm<AddModifyStudentAssessmentModel>>(4);
            fieldsetBuilder.AddComponentParameter(5, "Data", _addModify);
            fieldsetBuilder.AddComponentParameter(6, "Submit",
                EventCallback.Factory.Create<AddModifyStudentAssessmentModel>(this, AddModify));
            // The form passes its EditContext to this content; the score inputs below read and
            // write _addModify directly rather than going through it.
            fieldsetBuilder.AddComponentParameter(7, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenComponent<RadzenRow>(8);
                formBuilder.AddComponentParameter(9, "class", "rz-border-info-light");
                formBuilder.AddComponentParameter(10, "Gap", "1rem");
                formBuilder.AddComponentParameter(11, "ChildContent", (RenderFragment)(rowBuilder =>
                {
                    // Before initialization finishes, Assessment is empty, so this loop never
                    // dereferences _assessments while it is still null.
                    foreach (var item in _addModify.Assessment)
                    {
                        // An entry whose AssessmentId matches no loaded definition is skipped and
                        // gets no input.
                        var assessment = _assessments!.FirstOrDefault(p => p.Id == item.AssessmentId);
                        if (assessment != null)
                        {
                            rowBuilder.OpenComponent<RadzenColumn>(12);
                            // Size 4 of Radzen's 12-column grid, so three score columns fit on one
                            // line.
                            rowBuilder.AddComponentParameter(13, "Size", (int?)4);
                            rowBuilder.AddComponentParameter(14, "class", "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-2");
                            rowBuilder.AddComponentParameter(15, "ChildContent", (RenderFragment)(columnBuilder =>
                            {
                                columnBuilder.OpenComponent<RadzenText>(16);
                                columnBuilder.AddComponentParameter(17, "TextStyle", TextStyle.Subtitle2);
                                columnBuilder.AddComponentParameter(18, "TagName", TagName.H5);
                                columnBuilder.AddComponentParameter(19, "ChildContent", (RenderFragment)(textBuilder =>
                                    textBuilder.AddContent(20, EnumExtensions.DisplayName(assessment.Type))));
                                columnBuilder.CloseComponent();

                                columnBuilder.OpenComponent<RadzenNumeric<int>>(22);
                                columnBuilder.AddComponentParameter(23, "ShowUpDown", false);
                                columnBuilder.AddComponentParameter(24, "class", "form-control");
                                columnBuilder.AddComponentParameter(25, "Placeholder", "Enter Score");
                                columnBuilder.AddComponentParameter(26, "Name", EnumExtensions.DisplayName(assessment.Type));
                                // Value, ValueChanged and ValueExpression all find the entry by
                                // AssessmentId, so typed scores go straight into the form model
                                // and validation attaches to that entry's Score.
                                columnBuilder.AddComponentParameter(27, "Value",
                                    _addModify.Assessment.First(p => p.AssessmentId == item.AssessmentId).Score);
                                columnBuilder.AddComponentParameter(28, "ValueChanged",
                                    EventCallback.Factory.Create<int>(this,
                                        value => _addModify.Assessment.First(p => p.AssessmentId == item.AssessmentId).Score = value));
                                columnBuilder.AddComponentParameter(29, "ValueExpression",
                                    (Expression<Func<int>>)(() => _addModify.Assessment.First(p => p.AssessmentId == item.AssessmentId).Score));
                                columnBuilder.CloseComponent();

                                // The validator finds its input through Component, which matches
                                // the Name given to the numeric above; with a TotalScore of 20,
                                // any score from 0 to 20 passes.
                                columnBuilder.OpenComponent<RadzenNumericRangeValidator>(31);
                                columnBuilder.AddComponentParameter(32, "Component", EnumExtensions.DisplayName(assessment.Type));
                                columnBuilder.AddComponentParameter(33, "Min", (IComparable)0);
                                columnBuilder.AddComponentParameter(34, "Max", (IComparable)assessment.TotalScore);
                                columnBuilder.AddComponentParameter(35, "Text", GetMaxInputError(assessment.TotalScore));
                                columnBuilder.AddComponentParameter(36, "Popup", false);
                                columnBuilder.CloseComponent();
                            }));
                            rowBuilder.CloseComponent();
                        }
                    }

                    // Full-width column for the submit button, which makes the form validate and
                    // then invoke AddModify.
                    rowBuilder.OpenComponent<RadzenColumn>(37);
                    rowBuilder.AddComponentParameter(38, "Size", (int?)12);
                    rowBuilder.AddComponentParameter(39, "class", "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-5 text-end");
                    rowBuilder.AddComponentParameter(40, "ChildContent", (RenderFragment)(buttonColumnBuilder =>
                    {
                        buttonColumnBuilder.OpenComponent<RadzenButton>(41);
                        buttonColumnBuilder.AddComponentParameter(42, "Text", "Post Assessment");
                        buttonColumnBuilder.AddComponentParameter(43, "ButtonStyle", ButtonStyle.Danger);
                        buttonColumnBuilder.AddComponentParameter(44, "ButtonType", ButtonType.Submit);
                        buttonColumnBuilder.AddComponentParameter(45, "Icon", "add");
                        buttonColumnBuilder.AddComponentParameter(46, "Variant", Variant.Filled);
                        buttonColumnBuilder.CloseComponent();
                    }));
                    rowBuilder.CloseComponent();
                }));
                formBuilder.CloseComponent();
            }));
            fieldsetBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    ///     StudentId 
    /// </summary>
    [Parameter]
    public StudentId Id { get; set; }

    /// <summary>
    ///     SubjectId 
    /// </summary>
    [Parameter]
    public SubjectId SubjectId { get; set; }

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        // Without the student there is no class to look up definitions for, so the page returns to
        // the assessment list.
        var student = await StudentDb!.SelectOne(p => p.Id == Id);
        if (student is null)
        {
            NavManager!.NavigateTo("Teacher/Assessment");

            return;
        }

        // Fetches up to 5000 definitions, from offset 0, whose AffectedClasses include the
        // student's current class.
        _assessments = (await AssessmentDb!.Select(p => p.AffectedClasses.Contains(student.CurrentClassId), 0, 5000, null, false))!;

        if (_assessments.Count <= 0)
        {
            // The alert goes out through the messenger to whichever listener shows alerts, and
            // navigation then leaves the page.
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel
            {
                Message = "No Assessment Model has been defined yet"
            });
            NavManager!.NavigateTo("Teacher/Assessment");

            return;
        }

        _title = "Add Student Assessment";

        // Finds the student's record for the current session and term, then this subject's entry
        // in it; if either is missing, subjectAssess is null.
        var subjectAssess = (await StudentAssessmentDb!.SelectOne(p => p.StudentId == Id &&
                                                                       p.SessionId == SessionVariables!.SessionId &&
                                                                       p.TermId == SessionVariables.TermId))?.SubjectsAssessment
            .FirstOrDefault(p => p.SubjectId == SubjectId);

        // Builds one entry per definition ordered by Type, prefilling the stored score or 0; with
        // definitions A and B and a stored score of 12 for A only, the entries are A=12 and B=0.
        var assessment = (await AssessmentDb.Select(p => p.AffectedClasses.Contains(student.CurrentClassId), 0, 5000, null, false))!
            .OrderBy(p => p.Type)
            .Select(a => new AssessmentCaViewModel
            {
                AssessmentId = a.Id, Score = subjectAssess?.Assessments.FirstOrDefault(p => p.AssessmentId == a.Id)?.Score ?? 0
            })
            .ToList();

        if (subjectAssess != null)
        {
            _title = "Modify Assessment Details";
        }

        _addModify = new AddModifyStudentAssessmentModel
        {
            Assessment = assessment
        };

        // Set last, once _addModify holds an entry for every definition.
        _isVisible = true;
    }

    /// <summary>
    /// One editable score, tied to its definition by AssessmentId.
    /// </summary>
    public class AssessmentCaViewModel
    {
        public AssessmentId AssessmentId { get; set; }
        public int Score { get; set; }
    }

    public class AddModifyStudentAssessmentModel
    {
        /// <summary>
        /// Starts empty so the render loop draws no inputs before initialization.
        /// </summary>
        public List<AssessmentCaViewModel> Assessment { get; set; } = new();
    }


    /// <summary>
    /// Runs from the form's Submit callback and rereads the student and stored record instead of
    /// reusing what initialization loaded.
    /// </summary>
    private async Task AddModify()
    {
        var student = await StudentDb!.SelectOne(p => p.Id == Id);
        if (student is null)
        {
            NavManager!.NavigateTo("Teacher/Assessment");

            return;
        }

        // Loads the record that holds every subject's scores for this student in the current
        // session and term.
        var assessment = await StudentAssessmentDb!
            .SelectOne(p => p.StudentId == Id &&
                            p.SessionId == SessionVariables!.SessionId &&
                            p.TermId == SessionVariables.TermId);

        // A new record already holds an empty entry for this subject, so FindIndex below returns 0
        // and the entered scores replace that empty list.
        assessment ??= new StudentAssessmentModel
        {
            Id = StudentAssessmentId.New(),
            LicenseId = SessionVariables!.LicenseId,
            LastModified = default,
            ClassId = student.CurrentClassId,
            SessionId = SessionVariables.SessionId,
            TermId = SessionVariables.TermId,
            StudentId = student.Id,
            SubjectsAssessment = new List<SubjectAssessmentModel>(1)
            {
                new()
                {
                    SubjectId = SubjectId, Posted = DateTime.UtcNow, PostedBy = SessionVariables.UserId, Assessments = []
                }
            }
        };

        // Gives -1 when an existing record holds scores only for other subjects.
        var index = assessment.SubjectsAssessment.FindIndex(p => p.SubjectId == SubjectId);

        var mainAssessment = new List<AssessmentCaPost>();
        // Converts each form entry, in form order, into the stored AssessmentCaPost shape.
        _addModify.Assessment
            .ForEach(o => mainAssessment.Add(o.MapData<AssessmentCaPost, AssessmentCaViewModel>()));

        if (index < 0)
        {
            assessment.SubjectsAssessment.Add(new SubjectAssessmentModel
            {
                SubjectId = SubjectId, Posted = DateTime.UtcNow, PostedBy = SessionVariables!.UserId, Assessments = mainAssessment
            });
        }
        else
        {
            // An existing entry keeps its original Posted and PostedBy values; only its scores are
            // replaced.
            assessment.SubjectsAssessment[index].Assessments = mainAssessment;
        }

        // Copies the record with LastModified reset to its default, and the same Update call
        // follows whether the record is new or already stored.
        var newAssessment = assessment with { LastModified = default };

        await StudentAssessmentDb.Update(newAssessment);

        // Signals success to any messenger listener before the form model is cleared.
        WeakReferenceMessenger.Default.Send(new SuccessfulActionModel {IsActionSuccessful = true});

        _addModify = new AddModifyStudentAssessmentModel();
        // Radzen notification durations are in milliseconds, so this stays for four seconds unless
        // clicked.
        WeakReferenceMessenger.Default.Send(new NotificationMessage
        {
            Summary = "Student Assessment",
            Detail = "Student Assessment posted successfully",
            Severity = NotificationSeverity.Success,
            CloseOnClick = true,
            Duration = 4000.0
        });
        // Closes the dialog that DialogService opened for this component.
        DialogService!.Close();
    }

    /// <summary>
    /// Builds the validator message; a TotalScore of 30 gives "Score cannot be higher than 30".
    /// </summary>
    private string GetMaxInputError(int score) => $"Score cannot be higher than {score}";
}
