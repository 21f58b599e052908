/*
 * Renders a horizontal toolbar for a data grid, built by hand in a render tree: an export split
 * button, cascading class, arm and subject dropdowns, a file upload and a search box, each shown
 * or hidden by a parameter. On initialisation it loads the licence's subjects and classes once,
 * then builds the class list from the role flags (class teacher, subject teacher, view all).
 * Picking a class rebuilds the arm list, and picking a class or arm rebuilds the subject list from
 * the cached data. Each selection, export choice, upload and keystroke is passed up to the parent
 * through its EventCallback parameters.
 */
using Galrotro.UILibrary.Processors;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.Linq.Expressions;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Models;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.AAAComponent
{
    [Authorize]
#pragma warning disable CS0108
    public class DatagridHeaderComponent : ComponentBase
    {

        /// <summary>
        /// Used only to show the upload button's tooltip on mouse enter.
        /// </summary>
        [Inject]
        private TooltipService TooltipService {  get; set; }
        /// <summary>
        /// Used only to pull the teacher's subject assignments from the server when none are found
        /// locally.
        /// </summary>
        [Inject]
        private IClientServerSynchronization Sync { get; set; }
        [Inject]
        private IJSRuntime JsRuntime { get; set; }
        [Inject]
        private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; }
        [Inject]
        private ILocalDataAccess<ClassArmsModel> ClassArmDb { get; set; }
        [Inject] 
        private ILocalDataAccess<SubjectModel> SubjectDb { get; set; }
        /// <summary>
        /// Supplies the licence, user, session and term that filter every query, and the wrap
        /// setting for the stack.
        /// </summary>
        [Inject] 
        private UserLocalData SessionVariables { get; set; }
        [Inject] 
        private ILocalDataAccess<ClassTeacherModel> ClassTeacherDb { get; set; }
        [Inject] 
        private ILocalDataAccess<TeachersSubjectModel> TeacherSubjectDb { get; set; }

        // Variables  
        [Parameter]
        public bool ShowExportTemplateSummaryPdf { get; set; } = false;
        [Parameter]
        public bool ShowExportTemplateSummaryExcel { get; set; } = false;
        [Parameter]
        public string ExportTemplateSummaryPdfText { get; set; }
        [Parameter]
        public string ExportTemplateSummaryExcelText { get; set; }
        [Parameter]
        public bool UploadMultiple { get; set; } = false;
        [Parameter] 
        public string PdfExportText { get; set; } = "Pdf";
        [Parameter] 
        public string ExcelExportText { get; set; } = "Xls";
        [Parameter] 
        public string UploadText { get; set; } = "Upload";
        [Parameter] 
        public string UploadFileType { get; set; } = "";
        [Parameter] 
        public string Style { get; set; } = "";
        [Parameter] 
        public string SearchBoxPlaceHolder { get; set; } = "Search...";
        /// <summary>
        /// The setter runs each time Blazor assigns parameters, which happens on every parent
        /// re-render. So while the parent keeps this true, the upload's selected files are cleared
        /// again on each re-render.
        /// </summary>
        [Parameter] 
        public bool ClearUploadFile
        {
            get
            {
                return _clearUploadText;
            }
            set
            {
                _clearUploadText = value;
                if (_clearUploadText)
                {
                    // The reference is captured during rendering, so before the first render it is
                    // null and nothing is cleared.
                    _uploadDialog?.ClearFiles();
                }
            }
        }

        [Parameter] 
        public bool IsTeacherSubject { get; set; }
        [Parameter] 
        public bool IsClassTeacher { get; set; }
        [Parameter] 
        public bool ViewAllStudent { get; set; }
        [Parameter] 
        public bool SelectAllClass { get; set; }
        [Parameter] 
        public bool SelectAllArms { get; set; }
        [Parameter] 
        public bool SelectAllSubjects { get; set; }

        // Bool
        [Parameter]
        public bool ShowPdfExport { get; set; }
        [Parameter]
        public bool ShowExcelExport { get; set; }
        [Parameter]
        public bool ShowUpload { get; set; }
        [Parameter]
        public bool ShowClass { get; set; }
        [Parameter]
        public bool ShowClassArm { get; set; }
        [Parameter]
        public bool ShowSubject { get; set; }
        [Parameter]
        public bool DisabledClass { get; set; }
        [Parameter]
        public bool DisabledArm { get; set; }
        [Parameter]
        public bool DisabledSubject { get; set; }
        /// <summary>
        /// ClassValueChanged also writes this parameter, so the component keeps its own choice
        /// until the parent passes in a different value.
        /// </summary>
        [Parameter]
        public ClassId Class { get; set; }
        [Parameter]
        public bool ShowSearchBox{ get; set; }


        [Parameter]
        public EventCallback<string> SearchTextChanged { get; set; }
        [Parameter]
        public EventCallback<UploadChangeEventArgs> UploadFileChanged { get; set; }

        /// <summary>
        /// Data source for the class dropdown, built once in OnInitializedAsync: role-based
        /// classes, deduplicated and sorted by name.
        /// </summary>
        private IList<SchoolClassesModel> _teacherClasses = new List<SchoolClassesModel>();
        /// <summary>
        /// Every subject for the licence; LoadSubject maps subject IDs to models from this list
        /// without querying again.
        /// </summary>
        private List<SubjectModel> _allSubjects = new List<SubjectModel>();
        /// <summary>
        /// Data source for the subject dropdown; LoadSubject replaces it on each class or arm
        /// change.
        /// </summary>
        private List<SubjectModel> _classSubjects = new List<SubjectModel>();
        /// <summary>
        /// Data source for the arm dropdown; only ClassValueChanged and initialisation replace it.
        /// </summary>
        private IList<ClassArmsModel> _classArms = new List<ClassArmsModel>();
        /// <summary>
        /// Every class for the licence; class lookups by ID in the other methods search this list.
        /// </summary>
        private List<SchoolClassesModel> _classList = new List<SchoolClassesModel>();
        /// <summary>
        /// The current session and term's assignment record for the signed-in teacher, or null;
        /// LoadSubject reads its per-class subjects.
        /// </summary>
        private TeachersSubjectModel _teacherSubject;
        private bool _clearUploadText = false;
        private BrowserSizeEnum _browserSize;
        /// <summary>
        /// Captured by the render tree's reference capture; the ClearUploadFile setter uses it.
        /// </summary>
        private RadzenUpload _uploadDialog;

        /// <summary>
        /// Setting this property also refreshes the subject list, and ClassValueChanged and the arm
        /// dropdown both assign it for that reason. Because Blazor reassigns parameters on every
        /// parent re-render, the equality check makes an unchanged value do nothing.
        /// </summary>
        [Parameter]
        public ClassArmId SelectedArm
        {
            get
            {
                return _selectedArmId;
            }
            set
            {
                if (value == _selectedArmId)
                {
                    return;
                }

                _selectedArmId = value;
                // The callback is started but not awaited, so the setter returns before the
                // parent's handler finishes.
                SelectedArmChanged.InvokeAsync(value);


                // A new arm always clears the subject, since LoadSubject resets Subject to Empty
                // at its end.
                if (ShowSubject)
                {
                    LoadSubject();
                }
            }
        }

        /// <summary>
        /// As with SelectedArm, an unchanged value returns early, so repeated parameter assignment
        /// raises no callback.
        /// </summary>
        [Parameter]
        public SubjectId Subject
        {
            get
            {
                return _selectedSubject;
            }
            set
            {
                if (value == _selectedSubject)
                {
                    return;
                }

                _selectedSubject = value;
                // Not awaited; the parent is notified on every change, including LoadSubject's
                // reset to Empty.
                SubjectChanged.InvokeAsync(value);
            }
        }

        [Parameter]
        public EventCallback<ClassId> ClassChanged { get; set; }
        [Parameter]
        public EventCallback<ClassArmId> SelectedArmChanged { get; set; }
        [Parameter]
        public EventCallback<SubjectId> SubjectChanged { get; set; }
        [Parameter]
        public EventCallback<ExportTypeEnum> ExportChanged { get; set; }

        /// <summary>
        /// Backing fields for the selection properties; Empty means nothing chosen, or the "All
        /// ..." sentinel entry.
        /// </summary>
        private ClassId _selectedClassId;
        private ClassArmId _selectedArmId;
        private SubjectId _selectedSubject;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed constants so Blazor's diff can match each frame across
            // renders. Items inside the if blocks keep their own numbers whether or not they are
            // emitted.
            builder.OpenComponent<RadzenStack>(0);
            builder.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
            builder.AddComponentParameter(2, "AlignItems", AlignItems.Stretch);
            builder.AddComponentParameter(3, "Wrap", SessionVariables.FlexWrap);
            builder.AddComponentParameter(4, "Style", "width: 100%");
            builder.AddComponentParameter(5, "class", "rz-w-100");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<RadzenSplitButton>(7);
                // The item's Value string is parsed by Export into ExportTypeEnum, so each item
                // Value below must match an enum member name or the click is ignored.
                content.AddComponentParameter(8, "Click", EventCallback.Factory.Create<RadzenSplitButtonItem>(this, args => Export(args.Value)));
                content.AddComponentParameter(9, "ButtonStyle", ButtonStyle.Base);
                content.AddComponentParameter(10, "Icon", "file_export");
                content.AddComponentParameter(11, "AlwaysOpenPopup", true);
                content.AddComponentParameter(12, "Size", ButtonSize.Small);
                // The button is shown when any of the five flags is set, and it holds only the
                // items whose own flag is true.
                content.AddComponentParameter(13, "Visible", ShowPdfExport || ShowExcelExport || ShowUpload || ShowExportTemplateSummaryExcel || ShowExportTemplateSummaryPdf);
                content.AddAttribute(14, "ChildContent", (RenderFragment)(items =>
                {
                    if (ShowPdfExport)
                    {
                        items.OpenComponent<RadzenSplitButtonItem>(15);
                        items.AddComponentParameter(16, "Text", PdfExportText);
                        items.AddComponentParameter(17, "Value", "DownloadPdf");
                        items.AddComponentParameter(18, "Icon", "picture_as_pdf");
                        items.CloseComponent();
                    }
                    if (ShowExcelExport)
                    {
                        items.OpenComponent<RadzenSplitButtonItem>(19);
                        items.AddComponentParameter(20, "Text", ExcelExportText);
                        items.AddComponentParameter(21, "Value", "DownloadExcel");
                        items.AddComponentParameter(22, "Icon", "download");
                        items.CloseComponent();
                    }
                    if (ShowExportTemplateSummaryPdf)
                    {
                        items.OpenComponent<RadzenSplitButtonItem>(23);
                        items.AddComponentParameter(24, "Text", ExportTemplateSummaryPdfText);
                        items.AddComponentParameter(25, "Value", "TemplateSummaryPdf");
                        items.AddComponentParameter(26, "Icon", "file_save");
                        items.CloseComponent();
                    }
                    if (ShowExportTemplateSummaryExcel)
                    {
                        items.OpenComponent<RadzenSplitButtonItem>(27);
                        items.AddComponentParameter(28, "Text", ExportTemplateSummaryExcelText);
                        items.AddComponentParameter(29, "Value", "TemplateSummaryExcel");
                        items.AddComponentParameter(30, "Icon", "download_for_offline");
                        items.CloseComponent();
                    }
                }));
                content.CloseComponent();

                content.OpenComponent<RadzenDropDown<ClassId>>(31);
                content.AddComponentParameter(32, "Data", _teacherClasses);
                content.AddComponentParameter(33, "Name", "ClassSelector");
                content.AddComponentParameter(34, "TextProperty", "ClassName");
                content.AddComponentParameter(35, "ValueProperty", "Id");
                // Goes through ClassValueChanged rather than a plain assignment, so a class change
                // also rebuilds arms and subjects and notifies the parent.
                content.AddComponentParameter(36, "ValueChanged", EventCallback.Factory.Create<ClassId>(this, args => ClassValueChanged(args)));
                content.AddComponentParameter(37, "Value", Class);
                content.AddComponentParameter(38, "Placeholder", "Select Class");
                content.AddComponentParameter(39, "Style", Style);
                content.AddComponentParameter(40, "Disabled", DisabledClass);
                content.AddComponentParameter(41, "class", "form-control");
                content.AddComponentParameter(42, "Visible", ShowClass);
                content.CloseComponent();

                content.OpenComponent<RadzenDropDown<ClassArmId>>(43);
                content.AddComponentParameter(44, "Data", _classArms);
                content.AddComponentParameter(45, "Name", "ArmSelector");
                content.AddComponentParameter(46, "TextProperty", "Name");
                content.AddComponentParameter(47, "ValueProperty", "Id");
                content.AddComponentParameter(48, "Placeholder", "Select Arm");
                content.AddComponentParameter(49, "Disabled", DisabledArm);
                content.AddComponentParameter(50, "Style", Style);
                content.AddComponentParameter(51, "class", "form-control");
                content.AddComponentParameter(52, "Visible", ShowClassArm);
                content.AddComponentParameter(53, "Value", SelectedArm);
                // Assigning through the setter means a repeated choice is ignored and a new one
                // reloads subjects.
                content.AddComponentParameter(54, "ValueChanged", EventCallback.Factory.Create<ClassArmId>(this, value => { SelectedArm = value; }));
                // Supplies the bound property's expression, the same thing @bind-Value would
                // provide for this dropdown.
                content.AddComponentParameter(55, "ValueExpression", (Expression<Func<ClassArmId>>)(() => SelectedArm));
                content.CloseComponent();

                content.OpenComponent<RadzenDropDown<SubjectId>>(56);
                content.AddComponentParameter(57, "Data", _classSubjects);
                content.AddComponentParameter(58, "Name", "SubjectSelector");
                content.AddComponentParameter(59, "TextProperty", "SubjectName");
                content.AddComponentParameter(60, "ValueProperty", "Id");
                content.AddComponentParameter(61, "Placeholder", "Select Subject");
                content.AddComponentParameter(62, "Disabled", DisabledSubject);
                content.AddComponentParameter(63, "Style", Style);
                content.AddComponentParameter(64, "class", "form-control");
                content.AddComponentParameter(65, "Visible", ShowSubject);
                content.AddComponentParameter(66, "Value", Subject);
                // Assigning through the setter raises SubjectChanged only when the value actually
                // differs.
                content.AddComponentParameter(67, "ValueChanged", EventCallback.Factory.Create<SubjectId>(this, value => { Subject = value; }));
                content.AddComponentParameter(68, "ValueExpression", (Expression<Func<SubjectId>>)(() => Subject));
                content.CloseComponent();

                content.OpenComponent<RadzenUpload>(69);
                // With Auto on, files are handled as soon as they are chosen; the Change event
                // below is forwarded unchanged to the parent.
                content.AddComponentParameter(70, "Auto", true);
                content.AddComponentParameter(71, "Multiple", UploadMultiple);
                content.AddComponentParameter(72, "Icon", "upload");
                content.AddComponentParameter(73, "InputAttributes", new Dictionary<string, object> { { "aria-label", UploadText } });
                content.AddComponentParameter(74, "Style", "width: 100%; background-color: transparent");
                content.AddComponentParameter(75, "Change", EventCallback.Factory.Create<UploadChangeEventArgs>(this, UploadChanged));
                content.AddComponentParameter(76, "Accept", UploadFileType);
                content.AddComponentParameter(77, "MouseEnter", EventCallback.Factory.Create<ElementReference>(this, args => ShowTooltip(args, UploadText)));
                content.AddComponentParameter(78, "ChooseText", UploadText);
                content.AddComponentParameter(79, "Visible", ShowUpload);
                // Stores the live upload instance so the ClearUploadFile setter can call
                // ClearFiles on it later.
                content.AddComponentReferenceCapture(80, value => _uploadDialog = (RadzenUpload)value);
                content.CloseComponent();

                content.OpenComponent<RadzenTextBox>(81);
                content.AddComponentParameter(82, "Placeholder", SearchBoxPlaceHolder);
                // Fires on every keystroke and passes the raw text to the parent. Filtering and
                // debouncing are left to the parent.
                content.AddComponentParameter(83, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, args => SearchBoxChanged(args.Value.ToString())));
                content.AddComponentParameter(84, "type", "search");
                content.AddComponentParameter(85, "Style", Style);
                content.AddComponentParameter(86, "class", "form-control");
                content.AddComponentParameter(87, "Visible", ShowSearchBox);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        { 
            // When SelectAllClass is set, this list is seeded with a sentinel "All Class" entry
            // whose Id is ClassId.Empty, so picking it yields an Empty selection.
            var selectAllCls = new List<SchoolClassesModel>();
            if (SelectAllClass)
            {
                selectAllCls = new List<SchoolClassesModel>(1)
                {
                    new()
                    {
                        Id = ClassId.Empty,
                        ClassName = "All Class"
                    }
                };
            }

            // These two licence-wide lists are loaded once here, and every later lookup in this
            // component reads them from memory.
            _allSubjects = await SubjectDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
            _classList = await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId);

            // A class teacher contributes only the single class tied to their class-teacher
            // record, and only if that class belongs to the licence list.
            if(IsClassTeacher)
            {
                var classTeacher = await ClassTeacherDb.SelectOne(p => p.TeacherId == SessionVariables.UserId);
                if (classTeacher != null)
                {
                    var teacherClass = _classList
                            .FirstOrDefault(p => p.Id == classTeacher.ClassId);
                    if(teacherClass != null)
                    {
                        selectAllCls.Add(teacherClass);
                    }
                }
            }

            

            if (IsTeacherSubject)
            {
                // Looks up the teacher's assignment record for the current session and term. If
                // none is found, the client syncs that teacher's data from the server and queries
                // once more.
                var teacherSubjects = await TeacherSubjectDb.SelectOne(p => p.SessionId == SessionVariables.SessionId && 
                                                                       p.TermId == SessionVariables.TermId && 
                                                                       p.TeacherId == SessionVariables.UserId);

                if(teacherSubjects == null)
                {
                    await Sync.SynchroniseTeacherSubject(SessionVariables.UserId);

                    teacherSubjects = await TeacherSubjectDb.SelectOne(p => p.SessionId == SessionVariables.SessionId &&
                                                                           p.TermId == SessionVariables.TermId &&
                                                                           p.TeacherId == SessionVariables.UserId);
                }

                // If the record is still missing after the sync, _teacherSubject stays null and
                // LoadSubject adds no teacher subjects.
                if (teacherSubjects != null)
                {
                    _teacherSubject = teacherSubjects;
                    // Each assigned subject's ClassId is mapped to its class model. OfType drops
                    // the nulls FirstOrDefault returns for classes missing from the licence list.
                    selectAllCls.AddRange(_teacherSubject.Subjects
                    .Select(sub => _classList
                    .FirstOrDefault(p => p.Id == sub.ClassId))
                    .OfType<SchoolClassesModel>().ToList());
                }                
            }            
            if(ViewAllStudent)
            {
                selectAllCls.AddRange(_classList);
            }
            // DistinctBy keeps the first entry per Id, so a class reached through several roles
            // appears once. For example, a class teacher of class A who also teaches a subject in
            // A sees A one time. The sentinel is then sorted by name along with the real classes.
            _teacherClasses = selectAllCls.DistinctBy(p => p.Id)
                .OrderBy(p => p.ClassName)
                .ToList();

            // Seeds the arm and subject lists with their "All ..." sentinels so the dropdowns
            // offer them before any class is chosen.
            if (SelectAllArms)
            {
                _classArms = new List<ClassArmsModel>(1)
                {
                    new()
                    {
                        Id = ClassArmId.Empty,
                        Name = "All Arms"
                    }
                };
            }
            if (SelectAllSubjects)
            {
                _classSubjects = new List<SubjectModel>(1)
                {
                    new()
                    {
                        Id = SubjectId.Empty,
                        SubjectName = "All Subjects"
                    }
                };
            }

            // A class preselected by the parent runs the same cascade as a user pick, which also
            // raises ClassChanged back to the parent.
            if (Class != ClassId.Empty)
            {
                await ClassValueChanged(Class);
            }

            // A preselected arm is applied after the class cascade, so subjects are loaded for
            // both.
            if(SelectedArm != ClassArmId.Empty)
            {
                await ClassArmsChanged(SelectedArm);
            }
        }

        private async Task Export(string type)
        {
            // TryParse here is case-sensitive, and an unrecognised value returns without notifying
            // the parent.
            if (!Enum.TryParse(type, out ExportTypeEnum exportType))
            {
                return;
            }

            await ExportChanged.InvokeAsync(exportType);
        }

        /// <summary>
        /// Updates the class selection, notifies the parent, and then, only when the arm dropdown
        /// is shown, rebuilds the arm list for that class before reloading subjects.
        /// </summary>
        private async Task ClassValueChanged(ClassId classId)
        {
            Class = classId;
            await ClassChanged.InvokeAsync(classId);

            if (ShowClassArm)
            {
                // A class ID not in the licence list, such as the "All Class" sentinel, finds
                // nothing here, so arms are left untouched.
                var cls = _classList.FirstOrDefault(p => p.Id == classId);
                if (cls != null)
                {
                    // A class with no arms clears the arm selection and disables the arm dropdown,
                    // leaving the previous arm list in place.
                    if (!cls.HasArm)
                    {
                        SelectedArm = ClassArmId.Empty;
                        DisabledArm = true;
                    }
                    else
                    {
                        DisabledArm = false;

                        var arms = new List<ClassArmsModel>();
                        if (SelectAllArms)
                        {
                            arms = new(1)
                            {
                                new()
                                {
                                    Id = ClassArmId.Empty,
                                    Name = "All Arms"
                                }
                            };
                        }

                        // Class was just set to classId, so this branch runs when the chosen class
                        // found above has the Empty Id; it then offers only the sentinel arm.
                        if (Class == ClassId.Empty)
                        {
                            SelectedArm = ClassArmId.Empty;
                            _classArms = arms
                                .DistinctBy(p => p.Id)
                                .OrderBy(p => p.ClassId)
                                .ThenBy(p => p.Name)
                                .ToList();

                            if(ShowSubject)
                            {
                                Subject = SubjectId.Empty;
                                LoadSubject();
                            }
                        }
                        else
                        {

                            // A class teacher is offered only their own arm, and only when it
                            // belongs to the chosen class.
                            if (IsClassTeacher)
                            {
                                var classTeacher = await ClassTeacherDb.SelectOne(p => p.TeacherId == SessionVariables.UserId);
                                if (classTeacher != null)
                                {
                                    var clsarm = await ClassArmDb.SelectOne(p => p.Id == classTeacher.ClassArmId 
                                                            && p.ClassId == Class);
                                    if (clsarm != null)
                                    {
                                        arms.Add(clsarm);
                                    }
                                }
                            }           
                            

                            // Subject teachers and view-all users get every arm of the class.
                            // _classArmList is the same list object as arms, so AddRange extends
                            // arms directly.
                            if(IsTeacherSubject || ViewAllStudent)
                            {
                                var _classArmList = arms;
                                var allSchArms = await ClassArmDb.Select(p => p.ClassId == Class);

                                _classArmList.AddRange(allSchArms);
                            }

                            // DistinctBy removes the duplicate when a class teacher's arm is also
                            // in the full arm set; the result is ordered by ClassId, then Name.
                            _classArms = arms
                                .DistinctBy(p => p.Id)
                                .OrderBy(p => p.ClassId)
                                .ThenBy(p => p.Name)
                                .ToList();
                        }
                    }
                }

            }

            // Subjects are rebuilt after every class change, even when the arm dropdown is hidden.
            if (ShowSubject)
            {
                LoadSubject();
            }
        }

        /// <summary>
        /// Sets the arm through its setter, notifies the parent, and reloads subjects;
        /// initialisation uses it to apply a preselected arm.
        /// </summary>
        private async Task ClassArmsChanged(ClassArmId armId)
        {
            SelectedArm = armId;

            await SelectedArmChanged.InvokeAsync(armId);

            if (ShowSubject)
            {
                LoadSubject();
            }
        }

        /// <summary>
        /// Synchronous and without queries: it builds the subject list for the current Class from
        /// the cached _allSubjects and _teacherSubject. It leaves Subject reset to Empty on every
        /// path.
        /// </summary>
        private void LoadSubject()
        {
            var allSubjectForClass = new List<SubjectModel>();
            _classSubjects = new List<SubjectModel>();

            if (SelectAllSubjects)
            {
                allSubjectForClass.Add(new()
                {
                    Id = SubjectId.Empty,
                    SubjectName = "All Subjects"
                });
            }

            // If the class is not in the licence list (for example Empty), the dropdown holds only
            // the sentinel when SelectAllSubjects is set, and is empty otherwise.
            var cls = _classList.FirstOrDefault(p => p.Id == Class);
            if (cls == null)
            {
                Subject = SubjectId.Empty;
                _classSubjects = allSubjectForClass;
                return;
            }

            if (IsTeacherSubject)
            {
                // If _teacherSubject is null, the null-conditional yields null and no teacher
                // subjects are added.
                var teacherSubjects = _teacherSubject?
                    .Subjects
                    .Where(p => p.ClassId == Class);
                if (teacherSubjects != null)
                {
                    // Subject IDs not found in _allSubjects map to null and are dropped by OfType.
                    allSubjectForClass.AddRange(teacherSubjects
                        .Select(
                            s => _allSubjects
                            .FirstOrDefault(p => p.Id == s.SubjectId))
                                .OfType<SubjectModel>());
                }
            }

            if(ViewAllStudent || IsClassTeacher)
            { 
                // Maps the class type to the matching subject category. A type not listed falls
                // back to the enum's default value.
                var subjectCat = cls.ClassType switch
                {

                    SchoolClassesModel.ClassTypeEnum.Tertiary => SubjectModel.Category.Tertiary,
                    SchoolClassesModel.ClassTypeEnum.Secondary => SubjectModel.Category.Secondary,
                    SchoolClassesModel.ClassTypeEnum.Primary => SubjectModel.Category.Primary,
                    SchoolClassesModel.ClassTypeEnum.Nurseary => SubjectModel.Category.Nusery,
                    SchoolClassesModel.ClassTypeEnum.PrePrimary => SubjectModel.Category.PrePrimary,
                    _ => default(SubjectModel.Category)
                };

                // Subjects in the school-wide category are added for every class type, alongside
                // the class's own category.
                allSubjectForClass.AddRange(_allSubjects
                .Where(p => p.SubjectCategory == subjectCat ||
                            p.SubjectCategory == SubjectModel.Category.School));
            }
            
            _classSubjects.Clear();
            // Deduplication keeps the "All Subjects" sentinel, which was added first, and removes
            // subjects reached through both the teacher and category paths; the result is sorted
            // by name.
            _classSubjects = allSubjectForClass
                .DistinctBy(p=> p.Id)
                .OrderBy(p => p.SubjectName)
                .ToList();            

            // Resetting here means a subject chosen for the previous class or arm never carries
            // over, and the setter notifies the parent only if a subject had been chosen.
            Subject = SubjectId.Empty;
        }

        private async Task SubjectValueChanged(SubjectId subjectId)
        {
            await SubjectChanged.InvokeAsync(subjectId);
        }

        private void SearchBoxChanged(string args)
        {
            // The parent's handler is started but not awaited.
            SearchTextChanged.InvokeAsync(args);
        }

        private async Task UploadChanged(UploadChangeEventArgs obj)
        {
            // Forwards the upload's change event unchanged; reading or storing the files is left
            // to the parent.
            await UploadFileChanged.InvokeAsync(obj);
        }

        private void ShowTooltip(ElementReference elementReference, string text)
        {
            // Anchors the tooltip to the hovered element with the default tooltip options.
            TooltipService.Open(elementReference, text, new TooltipOptions());
        }
    }
}
