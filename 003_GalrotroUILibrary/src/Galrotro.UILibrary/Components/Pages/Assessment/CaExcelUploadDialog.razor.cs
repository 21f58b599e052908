/*
 * Shows a preview of spreadsheet-uploaded continuous-assessment scores for one class and subject,
 * and saves them to local storage when confirmed. OnInitializedAsync loads the students, the
 * license's assessment definitions and the class and subject names that the render-tree builders
 * need. The builders nest a fieldset, a stack, a data grid and a save button, with one score
 * column per assessment that applies to the class. Each score cell shows the uploaded value beside
 * the matching value in Response.FormerAssessment. The save button runs AssessmentConfirmation,
 * which merges each uploaded row into that student's record for the current session, term and
 * class.
 */
using AsyncAwaitBestPractices;
using Galrotro.UILibrary.Components.MiniComponent;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;


namespace Galrotro.UILibrary.Components.Pages.Assessment
{
    [Authorize]
    public class CaExcelUploadDialog : ComponentBase
    {
        /// <summary>
        /// Must be set before the component initializes, because OnInitializedAsync and every
        /// render builder dereference it and its UploadedAssessment and FormerAssessment lists
        /// without null checks.
        /// </summary>
        [Parameter] public CaUploadResponseDto Response { get; set; }
        [Inject] private NavigationManager NavManager { get; set; }
        [Inject] private DialogService DialogService { get; set; }
        [Inject] private UserLocalData SessionVariables { get; set; }
        /// <summary>
        /// The only store that is both read and written: AssessmentConfirmation loads existing
        /// records from it and writes every merged record back.
        /// </summary>
        [Inject] private ILocalDataAccess<StudentAssessmentModel> StudentAssessmentDb { get; set; }
        [Inject] private ILocalDataAccess<ContinuousAssessmentModel> AssessmentDb { get; set; }
        [Inject] private ILocalDataAccess<SubjectModel> SubjectDb { get; set; }
        [Inject] private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; }
        [Inject] private ILocalDataAccess<StudentDetailsModel> StudentDb { get; set; }

        private RadzenDataGrid<StudentAssessmentModel> _studentAssessmentGrid;
        
        
        /// <summary>
        /// Starts empty, so the Student Name column renders blank cells until OnInitializedAsync
        /// has loaded the students.
        /// </summary>
        private List<StudentDetailsModel> _allStudents = [];
        /// <summary>
        /// Also starts empty, so before loading finishes the grid shows only the #, Passport,
        /// Student Name and Total columns.
        /// </summary>
        private IList<ContinuousAssessmentModel> _assessmentList = new List<ContinuousAssessmentModel>();
        /// <summary>
        /// Stays null until OnInitializedAsync composes the heading, so the first render shows the
        /// fieldset without a legend.
        /// </summary>
        private string _text;

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders;
        /// the child fragments reuse numbers from one shared range, so a new frame needs a number
        /// that is not already taken.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenFieldset>(0);
            builder.AddComponentParameter(1, "Text", _text);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildStack);
            builder.CloseComponent();
        }

        private void BuildStack(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenStack>(3);
            builder.AddComponentParameter(4, "Orientation", Orientation.Vertical);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildStackContent);
            builder.CloseComponent();
        }

        private void BuildStackContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenDataGrid<StudentAssessmentModel>>(6);
            builder.AddComponentParameter(7, "PageSize", 10);
            builder.AddComponentParameter(8, "ColumnWidth", "150px");
            builder.AddComponentParameter(9, "AllowPaging", true);
            builder.AddComponentParameter(10, "PageSizeOptions", (IEnumerable<int>)Functions.PageSizeOptions);
            // The grid binds straight to the uploaded list, so it shows the rows exactly as they
            // arrived, without copying or reordering them.
            builder.AddComponentParameter(11, "Data", (IEnumerable<StudentAssessmentModel>)Response.UploadedAssessment);
            builder.AddComponentParameter(12, "AllowAlternatingRows", true);
            builder.AddComponentParameter(13, "ShowEmptyMessage", true);
            builder.AddComponentParameter(14, "EmptyText", "No records to display.");
            builder.AddAttribute(15, "EmptyTemplate", (RenderFragment)(empty =>
            {
                empty.AddMarkupContent(16, "<p style=\"color: lightgrey; font-size: 24px; text-align: center; margin: 2rem;\">\r\n                No records to display.\r\n            </p>");
            }));
            builder.AddAttribute(17, "Columns", (RenderFragment)BuildColumns);
            builder.AddComponentReferenceCapture(64, value => _studentAssessmentGrid = (RadzenDataGrid<StudentAssessmentModel>)value);
            builder.CloseComponent();

            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "rz-p-5 text-end");
            builder.OpenComponent<RadzenButton>(68);
            builder.AddComponentParameter(69, "Text", "Save Upload Data");
            builder.AddComponentParameter(70, "ButtonStyle", ButtonStyle.Warning);
            builder.AddComponentParameter(71, "Icon", "fact_check");
            // Creating the callback with this as receiver makes the component re-render after the
            // async save handler completes.
            builder.AddComponentParameter(72, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AssessmentConfirmation));
            builder.AddComponentParameter(73, "Variant", Variant.Filled);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void BuildColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenDataGridColumn<StudentAssessmentModel>>(18);
            builder.AddComponentParameter(19, "Title", "#");
            builder.AddComponentParameter(20, "Width", "60px");
            builder.AddComponentParameter(21, "Template", (RenderFragment<StudentAssessmentModel>)(data => cell =>
            {
                // The row number is the row's position in the uploaded list, found by Id: the
                // third entry gives index 2 and displays 3. An Id that is not found gives -1 and
                // displays 0, and a duplicated Id shows the first match's number.
                cell.AddContent(22, Response.UploadedAssessment.FindIndex(p => p.Id == data.Id) + 1);
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<StudentAssessmentModel>>(24);
            builder.AddComponentParameter(25, "Title", "Passport");
            builder.AddComponentParameter(26, "Width", "100px");
            builder.AddComponentParameter(27, "Sortable", false);
            builder.AddComponentParameter(28, "Filterable", false);
            builder.AddComponentParameter(29, "Groupable", false);
            builder.AddComponentParameter(30, "Reorderable", false);
            builder.AddComponentParameter(31, "Template", (RenderFragment<StudentAssessmentModel>)(s => cell =>
            {
                cell.OpenComponent<StudentPassport>(32);
                cell.AddComponentParameter(33, "UseLocalPassport", true);
                cell.AddComponentParameter(34, "StudentId", s.StudentId);
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<StudentAssessmentModel>>(36);
            builder.AddComponentParameter(37, "Title", "Student Name");
            builder.AddComponentParameter(38, "Template", (RenderFragment<StudentAssessmentModel>)(studentDetailsModel => cell =>
            {
                // A student missing from _allStudents leaves the cell empty instead of failing,
                // because of the null-conditional call.
                cell.AddContent(39, _allStudents.FirstOrDefault(p => p.Id == studentDetailsModel.StudentId)?.Fullname());
            }));
            builder.CloseComponent();

            // Only assessments whose AffectedClasses contains the uploaded class get a column,
            // ordered by Type, so the column set changes with the class.
            foreach (var assess in _assessmentList.Where(p => p.AffectedClasses.Contains(Response.ClassId)).OrderBy(p => p.Type).ToList())
            {
                builder.OpenComponent<RadzenDataGridColumn<StudentAssessmentModel>>(40);
                builder.AddComponentParameter(41, "Title", assess.Type.DisplayName());
                // Each iteration captures its own assess, so every column's cells look up that
                // column's assessment.
                builder.AddComponentParameter(42, "Template", (RenderFragment<StudentAssessmentModel>)(data => AssessmentScoreCell(assess, data)));
                builder.CloseComponent();
            }

            builder.OpenComponent<RadzenDataGridColumn<StudentAssessmentModel>>(52);
            builder.AddComponentParameter(53, "Title", "Total");
            builder.AddComponentParameter(54, "Template", (RenderFragment<StudentAssessmentModel>)TotalScoreCell);
            builder.CloseComponent();
        }

        /// <summary>
        /// Finds the new score by going through the student's uploaded row, then the Response
        /// subject, then this assessment. The old score takes the same path through
        /// FormerAssessment, matching on the assessment found in the new data.
        /// </summary>
        private RenderFragment AssessmentScoreCell(ContinuousAssessmentModel assess, StudentAssessmentModel data) => builder =>
        {
            var assessmentCaPost = Response.UploadedAssessment.FirstOrDefault(p => p.StudentId == data.StudentId)?
                .SubjectsAssessment?.FirstOrDefault(p => p.SubjectId == Response.SubjectId)?
                .Assessments.FirstOrDefault(p => p.AssessmentId == assess.Id);
            var oldScore = Response.FormerAssessment.FirstOrDefault(p => p.StudentId == data.StudentId)?
                .SubjectsAssessment.FirstOrDefault(p => p.SubjectId == Response.SubjectId)?
                .Assessments.FirstOrDefault(c => c.AssessmentId == assessmentCaPost?.AssessmentId)?.Score;

            builder.OpenElement(43, "span");
            builder.AddContent(44, "New: ");
            // A missing new score adds null content, which renders as "New: " with nothing after
            // it.
            builder.AddContent(45, assessmentCaPost?.Score);
            builder.CloseElement();
            builder.AddMarkupContent(46, "<br>");
            builder.OpenElement(47, "span");
            builder.AddAttribute(48, "class", "text-muted");
            builder.OpenElement(49, "em");
            builder.AddContent(50, "Old: ");
            // A missing old record, subject or assessment makes oldScore null, which displays as
            // the type's default value.
            builder.AddContent(51, oldScore.GetValueOrDefault());
            builder.CloseElement();
            builder.CloseElement();
        };

        /// <summary>
        /// The new total sums the row's own entries for the Response subject. For example, scores
        /// 10, 15 and 40 show "New: 65". The old total sums the student's former entries for the
        /// same subject in the same way.
        /// </summary>
        private RenderFragment TotalScoreCell(StudentAssessmentModel data) => builder =>
        {
            var newTotal = data.SubjectsAssessment.FirstOrDefault(p => p.SubjectId == Response.SubjectId)?
                .Assessments.Sum(p => p.Score);
            var oldTotal = Response.FormerAssessment.FirstOrDefault(p => p.StudentId == data.StudentId)?
                .SubjectsAssessment.FirstOrDefault(p => p.SubjectId == Response.SubjectId)?
                .Assessments?.Sum(q => q.Score);

            builder.OpenElement(55, "span");
            builder.AddContent(56, "New: ");
            builder.AddContent(57, newTotal);
            builder.CloseElement();
            builder.AddMarkupContent(58, "<br>");
            builder.OpenElement(59, "span");
            builder.AddAttribute(60, "class", "text-muted");
            builder.OpenElement(61, "em");
            builder.AddContent(62, "Old: ");
            // If the student had no former record for the subject, oldTotal is null and the cell
            // shows the default value.
            builder.AddContent(63, oldTotal.GetValueOrDefault());
            builder.CloseElement();
            builder.CloseElement();
        };

        protected override async Task OnInitializedAsync()
        {
            var studentIds = Response.UploadedAssessment.Select(q => q.StudentId).ToList();
            // Loads only the students named in the upload, for the Student Name column.
            _allStudents = await StudentDb.Select(p => studentIds.Contains(p.Id));
            
            // Loads every assessment definition under the session's license; BuildColumns later
            // keeps only those for the uploaded class.
            _assessmentList = await AssessmentDb.Select(p => p.LicenseId == SessionVariables.LicenseId );
            var @class = await ClassDb.SelectOne(p => p.Id == Response.ClassId);
            var subject = await SubjectDb.SelectOne(p => p.Id == Response.SubjectId);
            // A missing class or subject turns into an empty string, so the heading can read, for
            // example, " Mathematics CA Preview".
            _text = $"{@class?.ClassName} {subject?.SubjectName} CA Preview";
        }
        
        
        private async Task AssessmentConfirmation()
        {
            Functions.ShowLoader();
            // One query loads all existing records for the session, term and class, and each
            // uploaded student is then matched against that list in memory.
            var presentRecordStudentAssessment = await StudentAssessmentDb.Select(p =>
                        p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId && p.ClassId == Response.ClassId);
            foreach (var assess in Response.UploadedAssessment)
            {
                var studentDetails = presentRecordStudentAssessment.FirstOrDefault(p => p.StudentId == assess.StudentId);
                // A student with no record yet gets a new one that already holds an empty entry
                // for the Response subject. That makes existingIndex 0 below, so the else branch
                // fills in its scores.
                if (studentDetails == null)
                {
                    studentDetails = new StudentAssessmentModel
                    {
                        Id = StudentAssessmentId.New(),
                        LicenseId = SessionVariables.LicenseId,
                        ClassId = Response.ClassId,
                        SessionId = SessionVariables.SessionId,
                        TermId = SessionVariables.TermId,
                        StudentId = assess.StudentId,
                        SubjectsAssessment = new List<SubjectAssessmentModel>( 1)
                        {
                            new () 
                            {
                                SubjectId = Response.SubjectId,
                                Posted = DateTime.UtcNow,
                                PostedBy = SessionVariables.UserId,
                                Assessments = []
                            }
                        }
                    };
                    
                }
                // Looks for the subject inside the student's record to choose between appending a
                // new subject entry and updating the existing one.
                var existingIndex= studentDetails.SubjectsAssessment.FindIndex(p => p.SubjectId == Response.SubjectId);
                if (existingIndex < 0)
                {
                    // An existing record without this subject gains an entry stamped with the
                    // current UTC time and user. If the upload has no scores for the subject,
                    // Assessments is an empty list.
                    studentDetails.SubjectsAssessment.Add(new SubjectAssessmentModel()
                    {
                        SubjectId = Response.SubjectId,
                        Posted =  DateTime.UtcNow,
                        PostedBy = SessionVariables.UserId,
                        Assessments =  assess.SubjectsAssessment.FirstOrDefault(p => p.SubjectId == Response.SubjectId)?.Assessments ?? []
                    });
                }
                else
                {
                    // Replaces the whole assessment list for the subject rather than merging it.
                    // Scores absent from the upload are dropped, and Posted and PostedBy keep
                    // their earlier values.
                    studentDetails.SubjectsAssessment[existingIndex].Assessments = 
                        assess.SubjectsAssessment.FirstOrDefault(p => p.SubjectId == Response.SubjectId)?.Assessments ?? [];
                }
                // The record is copied with LastModified reset to its default value, and that copy
                // is what gets written.
                var updateDetails = studentDetails with { LastModified = default };
                // New and existing records both go through Update, one awaited call per uploaded
                // student.
                await StudentAssessmentDb.Update(updateDetails);
            }

            // Tells any registered recipient of SuccessfulActionModel that the save finished; this
            // message is sent after the loop, regardless of how many rows were written.
            WeakReferenceMessenger.Default.Send(new SuccessfulActionModel
            {
                IsActionSuccessful = true
            });
            
            Functions.ShowLoader(false);
            // Hides the loader and then reloads the current page, so the rest of the UI shows the
            // newly saved scores.
            NavManager.Refresh();
        }
    }
}
