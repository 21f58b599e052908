/*
 * Lets a principal enter remarks for one class or one student in the current session and term.
 * Each student appears in an outer grid with a nested per-subject score breakdown, and the remark
 * is written back to that student's affective/psychomotor record. OnInitializedAsync loads
 * license-wide lookups and then calls Load, which fills _assessmentList and _studentList based on
 * whether StudentId is empty; BuildRenderTree reads those fields on every render. PageChanged
 * moves _currentStudentId to the student on the new page and rebuilds the pronoun-adjusted
 * suggestions. SavePrincipalRemarks writes the remark for _currentStudentId, then either closes
 * the dialog or reloads the class list.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;

namespace Galrotro.UILibrary.Components.Pages.Teacher
{
    /// <summary>
    /// Requires an authenticated user and maps the component to a route that carries both a class
    /// id and a student id; an empty StudentId switches Load and SavePrincipalRemarks into
    /// whole-class mode.
    /// </summary>
    [global::Microsoft.AspNetCore.Authorization.Authorize]
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/Teacher/PrincipalRemark/{ClassId}/{StudentId}")]
    public class AddModifyPrincipalRemarkDialog : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the markup from the component's fields on each render: a fieldset holding the
        /// student grid, the remark inputs and the Save button. The first integer in each builder
        /// call is a Blazor sequence number used to match elements between renders, so each must
        /// stay fixed and unique at its position.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::Radzen.Blazor.RadzenFieldset>(0);
            __builder.AddComponentParameter(1, "Text", "Add | Modify Principal Remark");
            __builder.AddComponentParameter(2, "Style", "height: 100%");
            // _isVisible stays false until OnInitializedAsync has filled _assessments,
            // _allSubjectIds, _classDetails and the lists, so the fieldset's content is not shown
            // against unset lookups.
            __builder.AddComponentParameter(3, "Visible", _isVisible);
            __builder.AddAttribute(4, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<global::Radzen.Blazor.RadzenRow>(5);
                __builder2.AddComponentParameter(6, "Gap", "1rem");
                __builder2.AddComponentParameter(7, "RowGap", "5rem");
                __builder2.AddAttribute(8, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    // Outer grid over _assessmentList with one row per student; RowRender and
                    // PageChanged are passed as callbacks, and the final string is the empty-list
                    // text.
                    global::__Blazor.Galrotro.UILibrary.Components.Pages.Teacher.AddModifyPrincipalRemarkDialog.TypeInference.CreateRadzenDataGrid_0_CaptureParameters<global::CommonLibrary.Models.StudentAssessmentModel>(
                        true, out var __arg10,
                        1, out var __arg11,
                        true, out var __arg12,
                        "100px", out var __arg13,
                        _assessmentList, out var __typeInferenceArg_2___arg4,
                        RowRender, out var __arg15,
                        global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Radzen.PagerEventArgs>(this, PageChanged), out var __arg16,
                        true, out var __arg17,
                        true, out var __arg18,
                        "No records to display.", out var __arg19);
                    global::__Blazor.Galrotro.UILibrary.Components.Pages.Teacher.AddModifyPrincipalRemarkDialog.TypeInference.CreateRadzenDataGrid_0<global::CommonLibrary.Models.StudentAssessmentModel>(__builder3, 9,
                        10, __arg10,
                        11, __arg11,
                        12, __arg12,
                        13, __arg13,
                        14, __typeInferenceArg_2___arg4,
                        15, __arg15,
                        16, __arg16,
                        17, __arg17,
                        18, __arg18,
                        19, __arg19,
                        20, (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            // Shown when _assessmentList has no rows, e.g. in class mode once
                            // every student with a psychomotor record already has a principal
                            // comment.
                            __builder4.AddMarkupContent(21, "<p style=\"color: lightgrey; font-size: 24px; text-align: center; margin: 2rem;\">\r\n                    No records to display.\r\n                </p>");
                        }),
                        22, (global::CommonLibrary.Models.StudentAssessmentModel assessment) => (__builder4) => {
                            // Orders this student's subjects by each subject's position in
                            // _allSubjectIds, which is sorted by subject name, so every student's
                            // breakdown lists subjects in the same alphabetical order; an id not
                            // found there gets IndexOf -1 and sorts ahead of the rest.
                            var orderedSubjects = assessment.SubjectsAssessment.OrderBy(p => _allSubjectIds.IndexOf(p.SubjectId));
                            // Nested detail grid for the expanded student, fed the ordered
                            // subjects and scrolling within 30% of the viewport height.
                            global::__Blazor.Galrotro.UILibrary.Components.Pages.Teacher.AddModifyPrincipalRemarkDialog.TypeInference.CreateRadzenDataGrid_1_CaptureParameters<global::CommonLibrary.Models.SubjectAssessmentModel>(
                                false, out var __arg24,
                                assessment.SubjectsAssessment.Count, out var __arg25,
                                "100px", out var __arg26,
                                orderedSubjects, out var __typeInferenceArg_3___arg3,
                                true, out var __arg28,
                                "height: 30vh; overflow-y: auto;", out var __arg29);
                            global::__Blazor.Galrotro.UILibrary.Components.Pages.Teacher.AddModifyPrincipalRemarkDialog.TypeInference.CreateRadzenDataGrid_1<global::CommonLibrary.Models.SubjectAssessmentModel>(__builder4, 23,
                                24, __arg24,
                                25, __arg25,
                                26, __arg26,
                                27, __typeInferenceArg_3___arg3,
                                28, __arg28,
                                29, __arg29,
                                30, (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                                    // Resolves the subject name from _subjectList; an unknown
                                    // subject id leaves the cell blank.
                                    global::__Blazor.Galrotro.UILibrary.Components.Pages.Teacher.AddModifyPrincipalRemarkDialog.TypeInference.CreateRadzenDataGridColumn_2<global::CommonLibrary.Models.SubjectAssessmentModel>(__builder5, 31, __typeInferenceArg_3___arg3, 32, "Subject", 33, (global::CommonLibrary.Models.SubjectAssessmentModel item) => (__builder6) => {
                                        __builder6.AddContent(34, _subjectList.FirstOrDefault(p => p.Id == item.SubjectId)?.SubjectName);
                                    });
                                    // Adds one score column per continuous assessment whose
                                    // AffectedClasses contains this student's class, ordered by
                                    // type and headed by the type's short name, so the column set
                                    // can differ from class to class.
                                    foreach (var continuousAssessment in _assessments.Where(p => p.AffectedClasses.Contains(assessment.ClassId)).OrderBy(p => p.Type))
                                    {
                                        global::__Blazor.Galrotro.UILibrary.Components.Pages.Teacher.AddModifyPrincipalRemarkDialog.TypeInference.CreateRadzenDataGridColumn_3<global::CommonLibrary.Models.SubjectAssessmentModel>(__builder5, 35, __typeInferenceArg_3___arg3, 36, continuousAssessment.Type.ShortName(), 37, (global::CommonLibrary.Models.SubjectAssessmentModel assess) => (__builder6) => {
                                            __builder6.OpenElement(38, "span");
                                            // Finds this subject's entry and then the score for
                                            // this assessment; if either lookup fails, the
                                            // null-conditional chain yields null and the cell
                                            // stays empty.
                                            __builder6.AddContent(39, assessment.SubjectsAssessment.FirstOrDefault(p => p.SubjectId == assess.SubjectId)?.Assessments.FirstOrDefault(p => p.AssessmentId == continuousAssessment.Id)?.Score);
                                            __builder6.CloseElement();
                                        });
                                    }
                                    global::__Blazor.Galrotro.UILibrary.Components.Pages.Teacher.AddModifyPrincipalRemarkDialog.TypeInference.CreateRadzenDataGridColumn_4<global::CommonLibrary.Models.SubjectAssessmentModel>(__builder5, 40, __typeInferenceArg_3___arg3, 41, "Total", 42, (global::CommonLibrary.Models.SubjectAssessmentModel student) => (__builder6) => {
                                        // Subject total is the sum of every recorded score for
                                        // that subject, e.g. scores 8, 12 and 55 give 75.
                                        __builder6.AddContent(43, assessment.SubjectsAssessment.FirstOrDefault(p => p.SubjectId == student.SubjectId)?.Assessments.Sum(p => p.Score));
                                    });
                                    __builder5.AddMarkupContent(44, "\r\n                            ");
                                    global::__Blazor.Galrotro.UILibrary.Components.Pages.Teacher.AddModifyPrincipalRemarkDialog.TypeInference.CreateRadzenDataGridColumn_5<global::CommonLibrary.Models.SubjectAssessmentModel>(__builder5, 45, __typeInferenceArg_3___arg3, 46, "Grade", 47, (global::CommonLibrary.Models.SubjectAssessmentModel student) => (__builder6) => {
                                        // A subject missing from the student's record counts as 0
                                        // rather than null, so the grading helpers always receive
                                        // a number.
                                        var total = assessment.SubjectsAssessment.FirstOrDefault(p => p.SubjectId == student.SubjectId)?.Assessments.Sum(p => p.Score) ?? 0;
                                        // Senior secondary classes use the senior scale; any other
                                        // class type, or a _classDetails that is still null, uses
                                        // the junior scale.
                                        if(_classDetails?.ClassType == SchoolClassesModel.ClassTypeEnum.SeniorSecondary)
                                        {
                                            __builder6.AddContent(48, LocalStaticHelpers.GradeMarkSenior(Convert.ToInt32(total)));
                                        }
                                        else
                                        {
                                            __builder6.AddContent(49, LocalStaticHelpers.GradeMarkJunior(Convert.ToInt32(total)));
                                        }
                                    });
                                }),
                                50, (global::System.Action<global::Radzen.Blazor.RadzenDataGrid<global::CommonLibrary.Models.SubjectAssessmentModel>>)((__value) => {
                                    // The detail template renders once per expanded row, so this
                                    // field refers to whichever inner grid was captured most
                                    // recently.
                                    _assessGrid = __value;
                                }));
                        },
                        51, (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            // Passport photo cell for this row's student, drawn with the
                            // local-passport option.
                            global::__Blazor.Galrotro.UILibrary.Components.Pages.Teacher.AddModifyPrincipalRemarkDialog.TypeInference.CreateRadzenDataGridColumn_6<global::CommonLibrary.Models.StudentAssessmentModel>(__builder4, 52, __typeInferenceArg_2___arg4, 53, "Image", 54, (global::CommonLibrary.Models.StudentAssessmentModel data) => (__builder5) => {
                                __builder5.OpenComponent<global::Galrotro.UILibrary.Components.MiniComponent.StudentPassport>(55);
                                __builder5.AddComponentParameter(56, "UseLocalPassport", true);
                                __builder5.AddComponentParameter(57, "StudentId", data.StudentId);
                                __builder5.CloseComponent();
                            });
                            __builder4.AddMarkupContent(58, "\r\n                ");
                            // Name cell delegates to StudentPartial with the row's student id.
                            global::__Blazor.Galrotro.UILibrary.Components.Pages.Teacher.AddModifyPrincipalRemarkDialog.TypeInference.CreateRadzenDataGridColumn_7<global::CommonLibrary.Models.StudentAssessmentModel>(__builder4, 59, __typeInferenceArg_2___arg4, 60, "Fullname", 61, (global::CommonLibrary.Models.StudentAssessmentModel data) => (__builder5) => {
                                __builder5.OpenComponent<global::Galrotro.UILibrary.Components.PartialRenderer.StudentPartial>(62);
                                __builder5.AddComponentParameter(63, "Id", data.StudentId);
                                __builder5.CloseComponent();
                            });
                            __builder4.AddMarkupContent(64, "\r\n                ");
                            global::__Blazor.Galrotro.UILibrary.Components.Pages.Teacher.AddModifyPrincipalRemarkDialog.TypeInference.CreateRadzenDataGridColumn_8<global::CommonLibrary.Models.StudentAssessmentModel>(__builder4, 65, __typeInferenceArg_2___arg4, 66, "Class", 67, (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                                // Comes from the single _classDetails loaded for ClassId, so every
                                // row shows the same class name.
                                __builder5.AddContent(68, _classDetails?.ClassName);
                            }));
                            __builder4.AddMarkupContent(69, "\r\n                ");
                            global::__Blazor.Galrotro.UILibrary.Components.Pages.Teacher.AddModifyPrincipalRemarkDialog.TypeInference.CreateRadzenDataGridColumn_9<global::CommonLibrary.Models.StudentAssessmentModel>(__builder4, 70, __typeInferenceArg_2___arg4, 71, "Arm", 72, (global::CommonLibrary.Models.StudentAssessmentModel item) => (__builder5) => {
                                // The arm takes two lookups, first the row's student in
                                // _studentList and then the arm by ClassArmId; if either fails the
                                // cell is empty.
                                var data = _studentList.FirstOrDefault(q => q.Id == item.StudentId);
                                if(data is not null)
                                {
                                    __builder5.AddContent(73, _armsList.FirstOrDefault(p => p.Id == data.ClassArmId)?.Name);
                                }
                            });
                            __builder4.AddMarkupContent(74, "\r\n                ");
                            global::__Blazor.Galrotro.UILibrary.Components.Pages.Teacher.AddModifyPrincipalRemarkDialog.TypeInference.CreateRadzenDataGridColumn_10<global::CommonLibrary.Models.StudentAssessmentModel>(__builder4, 75, __typeInferenceArg_2___arg4, 76, "Total Score", 77, (global::CommonLibrary.Models.StudentAssessmentModel data) => (__builder5) => {
                                // Grand total across all subjects and assessments, e.g. subject
                                // totals 75, 60 and 90 give 225.
                                __builder5.AddContent(78, data.SubjectsAssessment.Sum(p => p.Assessments.Sum(a => a.Score)));
                            });
                            __builder4.AddMarkupContent(79, "\r\n                ");
                            global::__Blazor.Galrotro.UILibrary.Components.Pages.Teacher.AddModifyPrincipalRemarkDialog.TypeInference.CreateRadzenDataGridColumn_11<global::CommonLibrary.Models.StudentAssessmentModel>(__builder4, 80, __typeInferenceArg_2___arg4, 81, "Final Aveg.", 82, (global::CommonLibrary.Models.StudentAssessmentModel data) => (__builder5) => {
                                // Average per subject is the grand total divided by the number of
                                // subject entries, e.g. 225 over 3 gives 75; a student with no
                                // subject entries shows 0 instead of dividing by zero.
                                __builder5.AddContent(83, data.SubjectsAssessment.Count == 0 ? 0 : data.SubjectsAssessment.Sum(p => p.Assessments.Sum(a => a.Score)) / data.SubjectsAssessment.Count);
                            });
                            __builder4.AddMarkupContent(85, "\r\n                ");
                            global::__Blazor.Galrotro.UILibrary.Components.Pages.Teacher.AddModifyPrincipalRemarkDialog.TypeInference.CreateRadzenDataGridColumn_12<global::CommonLibrary.Models.StudentAssessmentModel>(__builder4, 86, __typeInferenceArg_2___arg4, 87, "Final Grade", 88, (global::CommonLibrary.Models.StudentAssessmentModel data) => (__builder5) => {
                                // Reuses the same average, passed through Convert.ToInt32, and
                                // grades it on the scale chosen by class type, as the subject grid
                                // does.
                                if(_classDetails?.ClassType == SchoolClassesModel.ClassTypeEnum.SeniorSecondary)
                                {
                                    __builder5.AddContent(89, LocalStaticHelpers.GradeMarkSenior(Convert.ToInt32(data.SubjectsAssessment.Count == 0 ? 0 : data.SubjectsAssessment.Sum(p => p.Assessments.Sum(a => a.Score)) / data.SubjectsAssessment.Count)));
                                }
                                else
                                {
                                    __builder5.AddContent(90, LocalStaticHelpers.GradeMarkJunior(Convert.ToInt32(data.SubjectsAssessment.Count == 0 ? 0 : data.SubjectsAssessment.Sum(p => p.Assessments.Sum(a => a.Score)) / data.SubjectsAssessment.Count)));
                                }
                            });
                        }),
                        91, (global::System.Action<global::Radzen.Blazor.RadzenDataGrid<global::CommonLibrary.Models.StudentAssessmentModel>>)((__value) => {
                            // Captures the outer grid so Load, OnAfterRenderAsync and PageChanged
                            // can page and expand it; the field is null until a render has
                            // included the grid.
                            _assessmentGrid = __value;
                        }));
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(92, "\r\n    ");
                __builder2.OpenComponent<global::Radzen.Blazor.RadzenRow>(93);
                __builder2.AddComponentParameter(94, "class", "mt-2");
                __builder2.AddAttribute(95, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<global::Radzen.Blazor.RadzenColumn>(96);
                    __builder3.AddComponentParameter(97, "Size", (int?)12);
                    __builder3.AddComponentParameter(98, "SizeMD", (int?)6);
                    __builder3.AddAttribute(99, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        // Offers the entries of _autoComment, which PageChanged fills with
                        // principal comment templates adjusted to the current student's gender.
                        __builder4.OpenComponent<global::Radzen.Blazor.RadzenAutoComplete>(100);
                        __builder4.AddComponentParameter(101, "Data", _autoComment);
                        __builder4.AddComponentParameter(102, "Style", "width: 100%");
                        __builder4.AddComponentParameter(103, "Placeholder", "Enter Principal Remark");
                        __builder4.AddComponentParameter(104, "InputAttributes", new System.Collections.Generic.Dictionary<string, object>{ { "aria-label", "Class Teacher\'s Comment" } });
                        // The autocomplete and the text box below both bind to _principalRemarks,
                        // so picking a suggestion or typing in either one changes the single value
                        // that SavePrincipalRemarks writes.
                        __builder4.AddComponentParameter(105, "Value", _principalRemarks);
                        __builder4.AddComponentParameter(106, "ValueChanged", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _principalRemarks = __value, _principalRemarks)));
                        __builder4.AddComponentParameter(107, "ValueExpression", (global::System.Linq.Expressions.Expression<global::System.Func<global::System.String>>)(() => _principalRemarks));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(108, "\r\n\r\n            ");
                        __builder4.OpenComponent<global::Radzen.Blazor.RadzenTextBox>(109);
                        __builder4.AddComponentParameter(110, "Placeholder", "Enter Principal Remark");
                        __builder4.AddComponentParameter(111, "class", "form-control");
                        __builder4.AddComponentParameter(112, "Value", _principalRemarks);
                        __builder4.AddComponentParameter(113, "ValueChanged", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _principalRemarks = __value, _principalRemarks)));
                        __builder4.AddComponentParameter(114, "ValueExpression", (global::System.Linq.Expressions.Expression<global::System.Func<global::System.String>>)(() => _principalRemarks));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(115, "\r\n        ");
                    __builder3.OpenComponent<global::Radzen.Blazor.RadzenColumn>(116);
                    __builder3.AddComponentParameter(117, "Size", (int?)12);
                    __builder3.AddComponentParameter(118, "SizeMD", (int?)6);
                    __builder3.AddAttribute(119, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        // Displays the class teacher's comment for the current student as
                        // read-only; Load or PageChanged sets it, and SavePrincipalRemarks does
                        // not read it.
                        __builder4.OpenComponent<global::Radzen.Blazor.RadzenTextBox>(120);
                        __builder4.AddComponentParameter(121, "Placeholder", "Class Teacher\'s Remark");
                        __builder4.AddComponentParameter(122, "class", "form-control");
                        __builder4.AddComponentParameter(123, "ReadOnly", true);
                        __builder4.AddComponentParameter(124, "Disabled", true);
                        __builder4.AddComponentParameter(125, "Value", _classTeacherComment);
                        __builder4.AddComponentParameter(126, "ValueChanged", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _classTeacherComment = __value, _classTeacherComment)));
                        __builder4.AddComponentParameter(127, "ValueExpression", (global::System.Linq.Expressions.Expression<global::System.Func<global::System.String>>)(() => _classTeacherComment));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(128, "\r\n    ");
                __builder2.OpenComponent<global::Radzen.Blazor.RadzenRow>(129);
                __builder2.AddComponentParameter(130, "class", "mt-2 text-end w-100 align-content-end");
                __builder2.AddAttribute(131, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<global::Radzen.Blazor.RadzenButton>(132);
                    __builder3.AddComponentParameter(133, "Text", "Save");
                    __builder3.AddComponentParameter(134, "ButtonStyle", global::Radzen.ButtonStyle.Success);
                    __builder3.AddComponentParameter(135, "ButtonType", global::Radzen.ButtonType.Submit);
                    // The icon shows the mode: "add" when StudentId is empty (class mode) and
                    // "edit" when a single student's remark is being edited.
                    __builder3.AddComponentParameter(136, "Icon", StudentId == StudentId.Empty ? "add" : "edit");
                    __builder3.AddComponentParameter(137, "Variant", global::Radzen.Variant.Filled);
                    // The click is handled by SavePrincipalRemarks, which validates, writes and
                    // then closes the dialog or reloads the list.
                    __builder3.AddComponentParameter(138, "Click", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SavePrincipalRemarks));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
        #pragma warning restore 1998

    /// <summary>
    /// Route parameter naming the class whose assessments and psychomotor records are loaded; it is
    /// also used to fetch _classDetails.
    /// </summary>
    [Parameter]
    public ClassId ClassId { get; set; }
    /// <summary>
    /// Route parameter; StudentId.Empty selects class mode, and any other value restricts loading
    /// and saving to that student.
    /// </summary>
    [Parameter]
    public StudentId StudentId { get; set; }
    /// <summary>
    /// Injected local stores, queried with predicates scoped to the signed-in license or to the
    /// current session and term.
    /// </summary>
    [Inject]
    private ILocalDataAccess<PrincipalTeachersCommentModel> AutoCommentsDb { get; set; } = default!;
    [Inject]
    private ILocalDataAccess<StudentAssessmentModel> StudentAssessmentDb { get; set; } = default!;
    [Inject]
    private ILocalDataAccess<ContinuousAssessmentModel> AssessmentDb { get; set; } = default!;
    [Inject]
    private ILocalDataAccess<StudentDetailsModel> StudentDb { get; set; } = default!;
    [Inject]
    private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; } = default!;
    [Inject]
    private ILocalDataAccess<ClassArmsModel> ArmsDb { get; set; } = default!;
    [Inject]
    private ILocalDataAccess<SubjectModel> SubjectDb { get; set; } = default!;
    /// <summary>
    /// Supplies LicenseId, SessionId and TermId, which scope most of the queries in this component.
    /// </summary>
    [Inject]
    private UserLocalData SessionVariables { get; set; } = default!;
    /// <summary>
    /// Used only to close the dialog after a single student's remark is saved.
    /// </summary>
    [Inject]
    private DialogService DialogService { get; set; } = default!;
    /// <summary>
    /// Psychomotor records hold both the class teacher's comment and the principal comment; the
    /// principal remark is read from this store and written back to it.
    /// </summary>
    [Inject]
    private ILocalDataAccess<AffectivePsychMotorModel> PsychomotorDb { get; set; } = default!;
	
    RadzenDataGrid<StudentAssessmentModel> _assessmentGrid = null!;
    List<StudentDetailsModel> _studentList = [];
    List<StudentAssessmentModel> _assessmentList = [];
    RadzenDataGrid<SubjectAssessmentModel> _assessGrid = null!;
    List<SubjectModel> _subjectList = [];
    List<ClassArmsModel> _armsList = [];
    string _principalRemarks = null!;
    /// <summary>
    /// The student whose remark is being edited and saved; Load sets it to the first loaded
    /// student, PageChanged moves it, and it is Empty when no student is loaded.
    /// </summary>
    StudentId _currentStudentId;
    List<string> _autoComment = [];
    /// <summary>
    /// Continuous assessment definitions for the license; they determine the score columns in the
    /// nested grid.
    /// </summary>
    List<ContinuousAssessmentModel> _assessments = null!;
    /// <summary>
    /// Subject ids sorted by subject name; they are the ordering key for subject rows and the
    /// filter for loading _subjectList.
    /// </summary>
    List<SubjectId> _allSubjectIds = null!;
    SchoolClassesModel _classDetails = null!;
    bool _isVisible = false;
    string _classTeacherComment = null!;

    /// <summary>
    /// Raw principal comment templates with bracketed pronoun placeholders; _autoComment holds
    /// copies with the placeholders filled in for the current student.
    /// </summary>
    List<PrincipalTeachersCommentModel> _autoCommentList = null!;
    /// <summary>
    /// Reloads the student set for the current session and term and resets the current student; it
    /// runs at startup and after each save in class mode.
    /// </summary>
    async Task Load()
    {
        var psychWithPrincipalComment = new List<AffectivePsychMotorModel>();
        // Class mode covers every student in ClassId.
        if (StudentId == StudentId.Empty)
        {
            var allClassPsych = await PsychomotorDb.Select(
                p => p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId && 
                    p.ClassId == ClassId);

            // Records that already carry a principal comment, used to exclude those students
            // below.
            psychWithPrincipalComment = allClassPsych.Where(p => !string.IsNullOrWhiteSpace(p.PrincipalComment)).ToList();


            // Keeps only assessments of students who have a psychomotor record without a principal
            // comment. For example, if A has a record with a comment, B has a record without one
            // and C has none, only B is listed, so saved students drop out on reload.
            var resAssessment = await StudentAssessmentDb.Select(p => p.ClassId == ClassId &&
                p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId);

            //load student that has assessment for this term only
            _assessmentList = resAssessment.Where(p => !psychWithPrincipalComment.Exists(
                    q => q.StudentId == p.StudentId) && allClassPsych.Exists(a => a.StudentId == p.StudentId)).ToList();
        }
        else
        {
            // Single-student mode loads just this student's assessments for the session and term.
            var items = await StudentAssessmentDb.Select(p => p.StudentId == StudentId && p.SessionId == SessionVariables.SessionId 
            && p.TermId == SessionVariables.TermId);
            _assessmentList = items;
			
            var principalRemark = await PsychomotorDb.SelectOne(p => p.StudentId == StudentId && p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId);
            // Stays null when there is no record or it has no principal comment, so the bound
            // inputs start empty.
            _principalRemarks = principalRemark?.PrincipalComment;
             
            _classTeacherComment = principalRemark?.ClassTeacherComment ?? string.Empty;
        }

        // Loads details only for students present in _assessmentList; the Arm column and the
        // gender check in PageChanged rely on this list.
        _studentList = await StudentDb.Select(p => _assessmentList.Select(q => q.StudentId).Any(a => a == p.Id));
        // The first loaded student becomes current so Save has a target before any page change; an
        // empty list gives StudentId.Empty.
        _currentStudentId = _assessmentList.FirstOrDefault()?.StudentId ?? StudentId.Empty;
        // The grid is null on the startup call because it has not rendered yet; after a save it
        // returns to the first page of the changed list.
        if (_assessmentGrid != null)
        {
            await _assessmentGrid.FirstPage();
        }
        // Requests a re-render through the component's dispatcher, since Load also runs from event
        // handlers.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Loads license-wide lookups, then calls Load, then reveals the page.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _assessments = await AssessmentDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        _allSubjectIds = (await SubjectDb.Select(p => p.LicenseId == SessionVariables.LicenseId)).OrderBy(p => p.SubjectName).Select(p => p.Id).ToList();
        // Keeps templates of both principal comment types as suggestion sources.
        _autoCommentList = await AutoCommentsDb.Select(p => p.CommentType == PrincipalTeachersCommentModel.CommentTypeEnum.PrincipalSenior 
            || p.CommentType == PrincipalTeachersCommentModel.CommentTypeEnum.Principal);
        _classDetails = await ClassDb.SelectOne(p => p.Id == ClassId);
        // The predicate reads _allSubjectIds, so this query has to come after the one that fills
        // it.
        var subjects = await SubjectDb.Select(p => _allSubjectIds.Any(q => q == p.Id));
        _subjectList = subjects;
        _armsList = await ArmsDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        await Load();
        // Set last so the fieldset appears only once every lookup and the student list are in
        // place.
        _isVisible = true;
    }
	
	/// <summary>
	/// After each render, expands every row on the grid's current page so the subject breakdown
	/// stays open.
	/// </summary>
	protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_assessmentGrid != null)
        {
            await _assessmentGrid.ExpandRows(_assessmentGrid.PagedView);
        }
        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// Row-render callback of the outer grid; it leaves each row unchanged.
    /// </summary>
    void RowRender(RowRenderEventArgs<StudentAssessmentModel> obj)
    {
    }

    /// <summary>
    /// Switches the editor to the student on the newly selected page and rebuilds that student's
    /// suggestions.
    /// </summary>
    async Task PageChanged(PagerEventArgs obj)
    {
        // Treats the pager's page index as a position in _assessmentList, which assumes one
        // student per page; for example, index 1 selects the second loaded assessment.
        var next = _assessmentList[obj.PageIndex];

        if (next is not null)
        {
            _currentStudentId = next.StudentId;
            var item = await PsychomotorDb.SelectOne(p=>p.StudentId == next.StudentId && p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId);
            // A missing record resets both texts to empty, so the previous student's remarks do
            // not carry over.
            _principalRemarks = item?.PrincipalComment ?? string.Empty;
            _classTeacherComment = item?.ClassTeacherComment ?? string.Empty;
        }
        // Opens the current student's subject breakdown in the outer grid.
        await _assessmentGrid.ExpandRow(_assessmentList.First(p => p.StudentId == _currentStudentId));
        var student = _studentList.FirstOrDefault(p => p.Id == _currentStudentId);
        if(student is not null)
        {
            // Suggestions are rebuilt from the templates for each student.
            _autoComment.Clear();
            foreach (var item in _autoCommentList)
            {
                // Male takes male words and every other gender value takes the else branch's
                // female words, e.g. "[He] is diligent and [his] work shows it" becomes "She is
                // diligent and her work shows it".
                if(student.Gender == StudentDetailsModel.GenderEnum.Male)
                {
                    var comment = item.Comment.Replace("[He]", "He").Replace("[he]", "he").Replace("[His]", "His").
                        Replace("[his]", "his").Replace("[him]", "him").Replace("[himself]", "himself");

                    _autoComment.Add(comment);
                }
                else
                {
                    var comment = item.Comment.Replace("[He]", "She").Replace("[he]", "she").Replace("[His]", "Her")
                        .Replace("[his]", "her").Replace("[him]", "her").Replace("[himself]", "herself");

                    _autoComment.Add(comment);
                }
            }
        }
        
        await InvokeAsync(StateHasChanged);
    }
    void Render(Radzen.DataGridRenderEventArgs<SubjectAssessmentModel> obj)
    {
    }

    /// <summary>
    /// Saves the principal remark onto the current student's existing psychomotor record for this
    /// session and term.
    /// </summary>
    async Task SavePrincipalRemarks()
    {
        // An empty or whitespace-only remark raises an alert and nothing is written.
        if(string.IsNullOrWhiteSpace(_principalRemarks))
        {
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
            {
                Message = "Principal Remarks cannot be empty"
            });
            return;
        }
        
        // The remark is stored on an existing record; if the class teacher has not yet created
        // one, nothing is created and the user is alerted.
        var res = await PsychomotorDb.SelectOne(p=> p.StudentId == _currentStudentId && p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId);
        if(res is null)
        {
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
            {
                Message = "Class Teacher Remarks is empty"
            });
            return;
        }

        // Copies the record with `with`, replacing only PrincipalComment and resetting
        // LastModified to its default, so the class teacher's comment and every other field carry
        // over.
        res = res with
        {
            LastModified = default,
            PrincipalComment = _principalRemarks
        };

        await PsychomotorDb.Update(res);
        // Success toast; the text says "Modified" in single-student mode and "Saved" in class
        // mode.
        WeakReferenceMessenger.Default.Send(new NotificationMessage()
        {
            Summary = "Principal Remark",
            Detail = $"Principal Remarks {(StudentId != StudentId.Empty ? "Modified" : "Saved")} successfully",
            Severity = NotificationSeverity.Success,
            CloseOnClick = true,
            Duration = 4000
        });

        // Broadcasts a SuccessfulActionModel to whatever recipients are registered for it.
        WeakReferenceMessenger.Default.Send(new SuccessfulActionModel()
        {
            IsActionSuccessful = true
        });

        // Single-student mode ends here by closing the dialog.
        if(StudentId != StudentId.Empty)
        {
            DialogService.Close();
            return;
        }
		
		// Class mode clears the input and reloads; the saved student now has a principal comment,
		// so Load excludes them and the grid returns to its first page.
		_principalRemarks = string.Empty;		
        await Load();
		await InvokeAsync(StateHasChanged);
    }
    }
}
#pragma warning restore 1591
