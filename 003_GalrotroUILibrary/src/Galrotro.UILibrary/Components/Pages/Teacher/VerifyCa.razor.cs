/*
 * A Blazor page for teachers that lists the active students of a chosen class who have
 * continuous-assessment records. Each student row expands into a grid of that student's subjects,
 * with one score column per assessment that applies to the class and a total. Initialization
 * starts a background synchronisation and loads assessment definitions, subjects, student subject
 * lists and arms for the session's license. Choosing a class in the header runs QueryStudent
 * through the SelectedClass setter without awaiting it. QueryStudent loads the students, their
 * assessment records and the class details, sends an alert naming missing CA data, and then asks
 * for a re-render. After every render, the rows on the visible page are expanded so the subject
 * grids stay open.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using AsyncAwaitBestPractices;
using Galrotro.UILibrary.Components.AAAComponent;
using Galrotro.UILibrary.Components.MiniComponent;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Models;

namespace Galrotro.UILibrary.Components.Pages.Teacher
{
    /// <summary>
    /// Teacher Verify CA component
    /// Handles CA verification and student subject management
    /// </summary>
    [Route("/Teacher/VerifyCa")]
    [Authorize]
    public class VerifyCa : ComponentBase
    {
        /// <summary>
        /// Backing value for SelectedClass. Writing the property rather than this field is what
        /// starts a new student query.
        /// </summary>
        private ClassId _selectedClassId;
        /// <summary>
        /// Holds only the students of the selected class who have at least one assessment record.
        /// It is both the grid data and the source of the row numbers.
        /// </summary>
        private List<StudentDetailsModel> _classStudentList = new List<StudentDetailsModel>();
        /// <summary>
        /// Assessment records for the selected class's active students. The detail template and
        /// QueryStudent each look up one record per student by StudentId, using the first match.
        /// </summary>
        private List<StudentAssessmentModel> _classAssessment = new List<StudentAssessmentModel>();
        /// <summary>
        /// Assessment definitions for the license. A definition only shows as a column, or counts
        /// as missing, for classes listed in its AffectedClasses.
        /// </summary>
        private List<ContinuousAssessmentModel> _assessments = new List<ContinuousAssessmentModel>();
        private List<SubjectModel> _allSubjects = new List<SubjectModel>();
        private List<ClassArmsModel> _armsList = new List<ClassArmsModel>();
        /// <summary>
        /// Captured when the page renders and used to expand the paged rows. It is null until the
        /// first render has completed.
        /// </summary>
        private RadzenDataGrid<StudentDetailsModel> _studentGrid;
        /// <summary>
        /// Every detail grid writes this reference as it renders, so it ends up holding whichever
        /// subject grid rendered last.
        /// </summary>
        private RadzenDataGrid<SubjectId> _studentSubjectGrid;
        private SchoolClassesModel _classDetails;
        /// <summary>
        /// Null until OnInitializedAsync assigns it. Detail rows only exist after a class query has
        /// filled the student list.
        /// </summary>
        private List<StudentSubjectModel> _allStudentSubjects;

        /// <summary>
        /// Renders the student grid with each student's subject assessments
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenFieldset>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(fieldset =>
            {
                fieldset.OpenComponent<RadzenDataGrid<StudentDetailsModel>>(2);
                fieldset.AddAttribute(3, "AllowFiltering", true);
                fieldset.AddAttribute(4, "FilterPopupRenderMode", PopupRenderMode.Initial);
                fieldset.AddAttribute(5, "AllowPaging", true);
                fieldset.AddAttribute(6, "PageSize", 5);
                fieldset.AddAttribute(7, "PageSizeOptions", (IEnumerable<int>)new[] { 5, 10, 20, 30, 50 });
                fieldset.AddAttribute(8, "ColumnWidth", "200px");
                fieldset.AddAttribute(9, "AllowSorting", true);
                fieldset.AddAttribute(10, "Data", (IEnumerable<StudentDetailsModel>)_classStudentList);
                fieldset.AddAttribute(11, "AllowAlternatingRows", true);
                fieldset.AddAttribute(12, "AllowColumnReorder", true);
                fieldset.AddAttribute(13, "ShowEmptyMessage", true);
                // When the user changes page, the newly paged rows are expanded so each student's
                // subject grid opens without a click.
                fieldset.AddAttribute(14, "Page", EventCallback.Factory.Create<PagerEventArgs>(this, _ => _studentGrid.ExpandRows(_studentGrid.PagedView)));
                fieldset.AddAttribute(15, "ExpandMode", DataGridExpandMode.Single);
                fieldset.AddAttribute(16, "EmptyText", "No records to display.");
                fieldset.AddAttribute(17, "EmptyTemplate", (RenderFragment)(empty =>
                {
                    empty.AddMarkupContent(18, "<p style=\"color: lightgrey; font-size: 24px; text-align: center; margin: 2rem;\">\r\n                No records to display.\r\n            </p>");
                }));
                fieldset.AddAttribute(19, "HeaderTemplate", (RenderFragment)(header =>
                {
                    header.OpenComponent<DatagridHeaderComponent>(20);
                    header.AddAttribute(21, "ShowClass", true);
                    header.AddAttribute(22, "ShowPdfExport", true);
                    header.AddAttribute(23, "ViewAllStudent", true);
                    header.AddAttribute(24, "ExportChanged", EventCallback.Factory.Create<ExportTypeEnum>(this, ExportPdf));
                    header.AddAttribute(25, "Style", "min-width: 50vw;");
                    header.AddAttribute(26, "Class", SelectedClass);
                    // Routes the header's class choice through the SelectedClass setter, which
                    // triggers QueryStudent.
                    header.AddAttribute(27, "ClassChanged", EventCallback.Factory.Create<ClassId>(this, value => { SelectedClass = value; }));
                    header.CloseComponent();
                }));
                fieldset.AddAttribute(28, "Template", (RenderFragment<StudentDetailsModel>)(student => detail =>
                {
                    // May be null for a student without a record. The null-conditional chains in
                    // the score and total cells then render empty cells.
                    var studentAssess = _classAssessment.FirstOrDefault(p => p.StudentId == student.Id);
                    // If the student has no subject list, an empty one is substituted so the
                    // detail grid renders with no rows instead of failing.
                    var studentSubjects = _allStudentSubjects.FirstOrDefault(p => p.StudentId == student.Id)
                                          ?? new StudentSubjectModel
                                          {
                                              StudentId = student.Id,
                                              ClassId = student.CurrentClassId,
                                              SubjectList = new List<SubjectId>()
                                          };

                    detail.OpenComponent<RadzenDataGrid<SubjectId>>(29);
                    detail.AddAttribute(30, "AllowFiltering", false);
                    detail.AddAttribute(31, "ColumnWidth", "100px");
                    detail.AddAttribute(32, "Data", (IEnumerable<SubjectId>)studentSubjects.SubjectList);
                    detail.AddAttribute(33, "AllowAlternatingRows", true);
                    detail.AddAttribute(34, "Style", "height: 30vh; overflow-y: auto;");
                    detail.AddAttribute(35, "Columns", (RenderFragment)(columns =>
                    {
                        columns.OpenComponent<RadzenDataGridColumn<SubjectId>>(36);
                        columns.AddAttribute(37, "Title", "#");
                        columns.AddAttribute(38, "Template", (RenderFragment<SubjectId>)(data => cell =>
                        {
                            // The row label is the subject's position in the list plus one, shown
                            // as a lowercase Roman numeral. For example, the third subject has
                            // index 2, which gives 3 and then "iii". FindIndex returns the first
                            // equal entry, so a repeated subject id would repeat its label.
                            cell.AddContent(39, Functions.ToRomanNumeral(studentSubjects.SubjectList.FindIndex(p => p == data) + 1, false).ToLowerInvariant());
                        }));
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<SubjectId>>(40);
                        columns.AddAttribute(41, "Title", "Subject");
                        columns.AddAttribute(42, "Template", (RenderFragment<SubjectId>)(item => cell =>
                        {
                            // Shows the subject's name, or nothing if the id matches no loaded
                            // subject.
                            cell.AddContent(43, _allSubjects.FirstOrDefault(p => p.Id == item)?.SubjectName);
                        }));
                        columns.CloseComponent();

                        // Adds one column per assessment definition that applies to this student's
                        // current class, ordered by Type. Students in different classes can
                        // therefore see different columns.
                        foreach (var assess in _assessments.Where(p => p.AffectedClasses.Contains(student.CurrentClassId)).OrderBy(p => p.Type))
                        {
                            columns.OpenComponent<RadzenDataGridColumn<SubjectId>>(44);
                            columns.AddAttribute(45, "Title", assess.Type.ShortName());
                            columns.AddAttribute(46, "Template", (RenderFragment<SubjectId>)(subjectId => cell =>
                            {
                                // The cell stays blank when the student has no record for the
                                // subject or no entry for this assessment.
                                cell.AddContent(47, studentAssess?.SubjectsAssessment.FirstOrDefault(p => p.SubjectId == subjectId)?.Assessments.FirstOrDefault(p => p.AssessmentId == assess.Id)?.Score);
                            }));
                            columns.CloseComponent();
                        }

                        columns.OpenComponent<RadzenDataGridColumn<SubjectId>>(48);
                        columns.AddAttribute(49, "Title", "Total");
                        columns.AddAttribute(50, "Template", (RenderFragment<SubjectId>)(subjectId => cell =>
                        {
                            // Sums every score recorded for the subject, whether or not its
                            // assessment has a column here. For example, entries of 10, 15 and 40
                            // give 65. A subject record with no entries gives 0, and a missing
                            // subject record gives blank.
                            cell.AddContent(51, studentAssess?.SubjectsAssessment.FirstOrDefault(p => p.SubjectId == subjectId)?.Assessments.Sum(p => p.Score));
                        }));
                        columns.CloseComponent();
                    }));
                    detail.AddComponentReferenceCapture(52, value => _studentSubjectGrid = (RadzenDataGrid<SubjectId>)value);
                    detail.CloseComponent();
                }));
                fieldset.AddAttribute(53, "Columns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<RadzenDataGridColumn<StudentDetailsModel>>(54);
                    columns.AddAttribute(55, "Title", "#");
                    columns.AddAttribute(56, "Width", "50px");
                    columns.AddAttribute(57, "Sortable", false);
                    columns.AddAttribute(58, "Filterable", false);
                    columns.AddAttribute(59, "Template", (RenderFragment<StudentDetailsModel>)(data => cell =>
                    {
                        // The number comes from the student's position in the loaded list, not in
                        // the sorted or paged view, so it does not change when the grid is sorted.
                        cell.AddContent(60, _classStudentList.FindIndex(p => p.Id == data.Id) + 1);
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<StudentDetailsModel>>(61);
                    columns.AddAttribute(62, "Title", "Passport");
                    columns.AddAttribute(63, "Width", "100px");
                    columns.AddAttribute(64, "Sortable", false);
                    columns.AddAttribute(65, "Filterable", false);
                    columns.AddAttribute(66, "Groupable", false);
                    columns.AddAttribute(67, "Reorderable", false);
                    columns.AddAttribute(68, "Template", (RenderFragment<StudentDetailsModel>)(s => cell =>
                    {
                        cell.OpenComponent<StudentPassport>(69);
                        cell.AddAttribute(70, "UseLocalPassport", true);
                        cell.AddAttribute(71, "StudentId", s.Id);
                        cell.CloseComponent();
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<StudentDetailsModel>>(72);
                    columns.AddAttribute(73, "Title", "Fullname");
                    columns.AddAttribute(74, "Template", (RenderFragment<StudentDetailsModel>)(data => cell =>
                    {
                        cell.AddContent(75, data.Fullname());
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<StudentDetailsModel>>(76);
                    columns.AddAttribute(77, "Title", "Class");
                    columns.AddAttribute(78, "Template", (RenderFragment<StudentDetailsModel>)(context => cell =>
                    {
                        // Every row shows the same class name from the loaded class details. It is
                        // blank until QueryStudent has fetched them.
                        cell.AddContent(79, _classDetails?.ClassName);
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<StudentDetailsModel>>(80);
                    columns.AddAttribute(81, "Title", "Arm");
                    columns.AddAttribute(82, "Template", (RenderFragment<StudentDetailsModel>)(item => cell =>
                    {
                        // Looks up the arm name by the student's ClassArmId and shows blank when
                        // no arm matches.
                        cell.AddContent(83, _armsList.FirstOrDefault(p => p.Id == item.ClassArmId)?.Name);
                    }));
                    columns.CloseComponent();
                }));
                fieldset.AddComponentReferenceCapture(84, value => _studentGrid = (RadzenDataGrid<StudentDetailsModel>)value);
                fieldset.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Handles class selection and queries students
        /// </summary>
        private ClassId SelectedClass
        {
            get => _selectedClassId;
            set
            {
                // The value is stored before the query starts because QueryStudent reads
                // SelectedClass for its filters.
                _selectedClassId = value;
                // The query is not awaited, so the setter returns at once. Each new assignment
                // starts its own query, and the fields end up holding the results of whichever
                // query finishes last.
                QueryStudent().SafeFireAndForget();
            }
        }

        /// <summary>
        /// Initializes component and loads required data
        /// </summary>
        protected override async Task OnInitializedAsync()
        {

            // Synchronisation is started without awaiting it, so the reads below use whatever
            // local data is present at that moment.
            Sync.SynchroniseStudentAssessment().SafeFireAndForget();

            // All four lists are limited to the current session's license and are loaded one after
            // another.
            _assessments = await AssessmentDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
            _allSubjects = await SubjectDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
            _allStudentSubjects = await StudentSubjectDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
            _armsList = await ArmsDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        }


        /// <summary>
        /// Expands grid rows after each render
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Guards against the reference not having been captured yet.
            if (_studentGrid is not null)
            {
                await _studentGrid.ExpandRows(_studentGrid.PagedView);
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Queries students and their assessments for selected class
        /// </summary>
        private async Task QueryStudent()
        {

            // Sends a close message first, so an alert from an earlier class does not stay on
            // screen while the new check runs.
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel { Message = "", Close = true, AlertStyle = AlertStyle.Info });

            // Only students whose current class is the selected one and whose status is Active are
            // included.
            var classStudents = await StudentDb.Select(p => p.CurrentClassId == SelectedClass && p.Status == StudentDetailsModel.StatusEnum.Active);

            // Keeps the assessment records whose StudentId belongs to one of the class's students.
            var assessments = await StudentAssessmentDb.Select(p => classStudents.Select(q => q.Id).Any(studentId => studentId == p.StudentId));

            _classAssessment = assessments;

            // Students with no assessment record are left out of the grid and are named in the
            // alert instead.
            _classStudentList = classStudents.Where(p => _classAssessment.Any(q => q.StudentId == p.Id)).ToList();

            var message = "";

            var noCaRecords = classStudents.Where(p => !_classAssessment.Exists(studentAssessmentModel => studentAssessmentModel.StudentId == p.Id)).ToList();

            if (noCaRecords.Count > 0)
            {

                // Each name is followed by ", " and the trailing separator is trimmed off. For two
                // students named A and B this gives "A, B", and the message becomes "These
                // Students are missing CA. A, B".
                message = noCaRecords.Aggregate("", (current, m) => current + (m.Fullname() + ", "));
                message = message.TrimEnd(',', ' ');

                message = noCaRecords.Count > 1 ? $"These Students are missing CA. {message}" : $"{message} is missing CA";
            }


            // This becomes the accumulated alert text. A non-empty first message gets ". "
            // appended so later sentences follow it.
            var message1 = string.IsNullOrWhiteSpace(message) ? "" : message + ". ";


            foreach (var studentAssess in _classAssessment)
            {

                // A student with no subject list has nothing to check and is skipped.
                var studentSubjects = _allStudentSubjects.FirstOrDefault(p => p.StudentId == studentAssess.StudentId);

                if (studentSubjects == null)
                {

                    continue;
                }

                var missingSubject = "";
                var missingCa = "";

                foreach (var sub in studentSubjects.SubjectList)
                {

                    var subjectAssessment = studentAssess.SubjectsAssessment.FirstOrDefault(p => p.SubjectId == sub);

                    // A subject with no record at all is reported as a missing subject, and its
                    // per-assessment check is skipped.
                    if (subjectAssessment == null)
                    {

                        missingSubject += $"{_allSubjects.FirstOrDefault(p => p.Id == sub)?.SubjectName}, ";

                        continue;
                    }

                    // Applicability is decided by the ClassId on the assessment record, whereas
                    // the detail columns use the student's CurrentClassId.
                    foreach (var assess in _assessments.Where(p => p.AffectedClasses.Contains(studentAssess.ClassId)))
                    {

                        // All(...) is true only when no entry matches this assessment. When an
                        // entry is found, the loop continues, so only absent assessments are
                        // appended.
                        if (!subjectAssessment.Assessments.All(c => c.AssessmentId != assess.Id)) continue;

                        missingCa += $"{_allSubjects.FirstOrDefault(s => s.Id == sub)?.SubjectName} - {assess.Type.DisplayName()}, ";
                    }
                }

                // The name comes from the displayed list. If the student is not in it, the
                // interpolation inserts an empty string.
                var studentName = _classStudentList.FirstOrDefault(p => p.Id == studentAssess.StudentId)?.Fullname();
                if (!string.IsNullOrWhiteSpace(missingSubject))
                {
                    message1 += $"{studentName} CA is missing {missingSubject}. ";
                }

                if (!string.IsNullOrWhiteSpace(missingCa))
                {
                    message1 += $"{studentName} is Missing {missingCa} Assessment. ";
                }
            }


            // A closable Danger alert is sent only when at least one problem was found.
            if(!string.IsNullOrWhiteSpace(message1))
            {

                WeakReferenceMessenger.Default.Send(new AlertDisplayModel { Message = message1, AllowClose = true, AlertStyle = AlertStyle.Danger });
            }

            // Class details are fetched last. The Class column stays blank until this completes.
            _classDetails = await ClassDb.SelectOne(p => p.Id == SelectedClass);

            // InvokeAsync is used because this method runs as a fire-and-forget continuation and
            // may not be on the component's render context.
            await InvokeAsync(StateHasChanged);
        }

        private async Task ExportPdf(ExportTypeEnum obj)
        {
        }

        /// <summary>
        /// Each injected store is queried with a predicate through Select, or through SelectOne for
        /// a single item.
        /// </summary>
        [Inject] private ILocalDataAccess<SubjectModel> SubjectDb { get; set; }
        [Inject] private ILocalDataAccess<StudentSubjectModel> StudentSubjectDb { get; set; }
        [Inject] private ILocalDataAccess<StudentDetailsModel> StudentDb { get; set; }
        [Inject] private ILocalDataAccess<StudentAssessmentModel> StudentAssessmentDb { get; set; }
        [Inject] private ILocalDataAccess<ContinuousAssessmentModel> AssessmentDb { get; set; }
        [Inject] private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; }
        [Inject] private ILocalDataAccess<ClassArmsModel> ArmsDb { get; set; }
        /// <summary>
        /// Supplies the LicenseId that limits every initial load.
        /// </summary>
        [Inject] private UserLocalData SessionVariables { get; set; }
        /// <summary>
        /// Used only to start student assessment synchronisation when the page initialises.
        /// </summary>
        [Inject] private UIApplicationLayer.Processors.IClientServerSynchronise Sync { get; set; }
    }
}
