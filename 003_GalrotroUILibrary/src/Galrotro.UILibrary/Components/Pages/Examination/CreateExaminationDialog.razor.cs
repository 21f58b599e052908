/*
 * Renders a routed, authorized Blazor dialog that either creates a new moderated examination
 * record or edits an existing one, depending on whether the route's exam id is empty.
 * OnInitializedAsync loads the existing record when editing, copies its values into the private
 * fields the render tree binds to, and sets the heading, button label and icon. BuildRenderTree
 * draws inputs for name, class and subject, time and, when editing, theory instructions, and each
 * input's change callback writes straight back into those fields. The button runs CreateExam,
 * which validates the fields, writes through the injected data access and reports every outcome
 * only by sending messages through WeakReferenceMessenger.Default.
 */
using BootstrapBlazor.Components;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;
using UIApplicationLayer.DataAccess;

namespace Galrotro.UILibrary.Components.Pages.Examination
{
    /// <summary>
    /// With no policy named, the attribute admits only authenticated users; the route template
    /// carries both the exam id and the exam type as path segments.
    /// </summary>
    [Authorize]
    [Route("/Dialogs/CreateExamination/{examId}/{examType}")]
    public class CreateExaminationDialog : ComponentBase
    {
        /// <summary>
        /// Starts empty and is replaced only through the ExaminationName setter, so it only ever
        /// holds a non-blank, title-cased value.
        /// </summary>
        private string _examinationName = string.Empty;
        /// <summary>
        /// Stays empty until OnInitializedAsync sets it to "Create" or "Modify"; the button binds
        /// to it.
        /// </summary>
        private string _buttonText = "";
        /// <summary>
        /// Material icon name for the button, chosen in OnInitializedAsync alongside the label.
        /// </summary>
        private string _iconText = "";
        /// <summary>
        /// A fixed en-US TextInfo makes title-casing give the same result whatever the current
        /// thread culture is.
        /// </summary>
        private readonly TextInfo _txt = new CultureInfo("en-Us").TextInfo;
        /// <summary>
        /// ExamId.Empty means create mode and any other value means edit mode; CreateExam,
        /// OnInitializedAsync and the render tree all branch on this same test.
        /// </summary>
        [Parameter]
        public ExamId ExamId { get; set; }
        /// <summary>
        /// NotSelected stops initialization; any other value is used to count existing exams
        /// against the term limits and is stored on newly created records.
        /// </summary>
        [Parameter]
        public MainExamModel.ExaminationTypeEnum ExamType { get; set; }

        /// <summary>
        /// The time-span picker binds here, and every set also converts the span into the TimeOnly
        /// kept in _totalTime, which is what gets saved. For example, picking 1:30:00 stores 01:30
        /// in _totalTime.
        /// </summary>
        private TimeSpan ExamTime
        {
            get { return _examTime; }
            set
            {
                _examTime = value;
                _totalTime = TimeOnly.FromTimeSpan(_examTime);
            }
        }
        /// <summary>
        /// Bound to the name textbox and read by CreateExam for validation, duplicate lookup and
        /// saving.
        /// </summary>
        private string ExaminationName
        {
            get
            {
                return _examinationName;
            }
            set
            {
                // Null or whitespace input is ignored, so the field keeps its previous value and a
                // name cannot be blanked once set.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Lowercasing first is needed because ToTitleCase leaves all-uppercase words
                    // as they are; with it, "PAPER a" becomes "Paper A".
                    _examinationName = _txt.ToTitleCase(value.ToLowerInvariant());
                }
            }
        }

        /// <summary>
        /// Runs the cheap field checks first, then either updates the existing record (edit mode)
        /// or runs the duplicate, subject and per-term limit checks before inserting. Each failure
        /// sends an AlertModalModel and returns without writing anything.
        /// </summary>
        private async Task CreateExam()
        {
            // Because the setter never stores blanks, this only fires when no name was ever
            // entered.
            if (string.IsNullOrWhiteSpace(ExaminationName))
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel() { Title = "Empty Name", Message = "Examination name cannot be empty", OkText = "Ok" });
                return;
            }

            // ClassId.Empty is what the selector leaves when no class has been picked.
            if (_selectedClass == ClassId.Empty)
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel() { Title = "Empty Class", Message = "Kindly Select class", OkText = "Ok" });
                return;
            }

            //When Coming for Editing.......................................................................................
            if (ExamId != ExamId.Empty)
            {
                // Edit mode reloads the record by id so that the fields not shown in the dialog
                // come from the stored copy rather than from component state.
                var examData = await ExamModerateDb.SelectOne(p => p.Id == ExamId, nameof(CreateExam));

                if (examData != null)
                {
                    // The with expression copies the loaded record and replaces only the editable
                    // fields; questions, type, license, added date and moderation flag carry over
                    // unchanged.
                    ModerateExamModel data = examData with
                    {
                        ExaminationName = ExaminationName,
                        TotalTime = _totalTime,
                        LastModified = DateTimeOffset.UtcNow,
                        TheoryQuestionInstructions = _theoryInstruction,
                        ClassId = _selectedClass,
                        SubjectId = _selectedSubject,
                    };

                    // The edit path does not run the duplicate-name or per-term limit checks that
                    // the create path runs below.
                    await ExamModerateDb.Update(data, nameof(CreateExam));

                    //Close Dialog Box.
                    WeakReferenceMessenger.Default.Send(new SuccessfulActionModel() { IsActionSuccessful = true });

                    // Sent after the SuccessfulActionModel, so the confirmation alert follows the
                    // message that closes the dialog.
                    WeakReferenceMessenger.Default.Send(new AlertDisplayModel() { AllowClose = false, AlertStyle = Radzen.AlertStyle.Info, Variant = Radzen.Variant.Filled, Message = "Examination modified" });
                }

                // Edit mode always ends here; if the record was not found, nothing is written and
                // no message is sent.
                return;
            }
            //....................................................................................................................


            //Check if this is already created....................................................................................
            var examExist = await ExamModerateDb.SelectOne(p => p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId && p.ExaminationName == ExaminationName && p.ClassId == _selectedClass && p.SubjectId == _selectedSubject, nameof(CreateExam));

            // A match needs the same session, term, name, class and subject. Since names are
            // stored title-cased, typing "paper a" when "Paper A" already exists for that class
            // and subject is caught as a duplicate.
            if (examExist != null)
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel() { Title = "Exam Exist", Message = "Examination with same name exist for this class and subject", OkText = "Ok" });
                return;
            }
            //.........................................................................................................................

            //Validate if Maximum Exam Per Term, has been reached.........................................................................    
            if (_selectedSubject == SubjectId.Empty)
            {
                // Subject is checked only after the duplicate lookup, so that lookup may have run
                // with an empty subject id.
                WeakReferenceMessenger.Default.Send(new AlertModalModel() { Title = "Empty Subject", Message = "Select Subject", OkText = "Ok" });
                return;
            }

            //Query Settings
            //................................................................................................................
            var schoolSettings = await SettingsDb.SelectOne(p => p.LicenseId == SessionVariables.LicenseId, nameof(CreateExam));

            // The limits come from the settings record for the current license; without one the
            // method stops before counting.
            if (schoolSettings == null)
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel() { Title = "Empty Subject", Message = "Error querying Max. Exam Settings. Kindly try again", OkText = "Ok" });
                return;
            }

            //Query Class Name to display if maximum has been reached for the selected class, Subject, Term and Session.
            //..........................................................................................................................
            var className = await ClassDb.SelectOne(p => p.Id == _selectedClass, nameof(CreateExam));

            // Counts exams with the same subject, class, term, session, license and exam type. The
            // type is compared as an int on both sides.
            var examCount = await ExamModerateDb.SearchCount(p =>
                p.SubjectId == _selectedSubject
                && p.ClassId == _selectedClass
                && p.TermId == SessionVariables.TermId
                && p.SessionId == SessionVariables.SessionId
                && p.LicenseId == SessionVariables.LicenseId
                && (int)p.ExaminationType == (int)ExamType, nameof(CreateExam));

            // Uses the limit matching the exam type. For example, with MaximumCaPerTerm 2, two
            // existing CA exams give a count of 2 >= 2 and are blocked, while one existing CA exam
            // is allowed and brings the total to two.
            if ((ExamType == MainExamModel.ExaminationTypeEnum.CaExamination && examCount >= schoolSettings.MaximumCaPerTerm)
                || ((int)ExamType == (int)MainExamModel.ExaminationTypeEnum.Examination && examCount >= schoolSettings.MaximumExamPerTerm))
            {
                // The message repeats the limit for the current type, and the class name uses ?.
                // so a missing class record leaves it blank instead of throwing.
                WeakReferenceMessenger.Default.Send(new AlertModalModel()
                {
                    Title = "Empty Subject",
                    Message = $"Maximum of {((int)ExamType == (int)MainExamModel.ExaminationTypeEnum.Examination ? schoolSettings.MaximumExamPerTerm : schoolSettings.MaximumCaPerTerm)} {ExamType.DisplayName()} has been created for {className?.ClassName}",
                    OkText = "Ok"
                });
                // Leaving here means the limit was reached and no record is inserted.
                return;
            }
            //...................................................................................................................


            //Proceed to Create................................................................................................
            var modExam = new ModerateExamModel()
            {
                Id = ExamId.New(),
                ExaminationName = ExaminationName,
                LicenseId = SessionVariables.LicenseId,
                ClassId = _selectedClass,
                SubjectId = _selectedSubject,
                TermId = SessionVariables.TermId,
                SessionId = SessionVariables.SessionId,
                AddedDate = DateTime.Now,
                ObjectiveQuestions = new(),
                TheoryQuestions = new(),
                TotalTime = _totalTime,
                TheoryQuestionInstructions = _theoryInstruction,
                LastModified = DateTimeOffset.UtcNow,
                ExaminationType = ExamType,
                AddedBy = SessionVariables.UserId,
                IsSentForModeration = false
            };

            // The inserted record gets a fresh ExamId.New() id and empty objective and theory
            // question lists, and is marked as not sent for moderation. Its theory instructions
            // are whatever _theoryInstruction holds, which in create mode is never edited because
            // that textbox renders only when editing.
            await ExamModerateDb.Insert(modExam, nameof(CreateExam));

            //Close Dialog Box.
            WeakReferenceMessenger.Default.Send(new SuccessfulActionModel() { IsActionSuccessful = true });

            // Alert text ends in a prompt to add questions, since the new record has none.
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel() { AllowClose = false, AlertStyle = Radzen.AlertStyle.Info, Variant = Radzen.Variant.Filled, Message = $"{className?.ClassName} Examination created. Kindly add Questions" });
            //........................................................................................................
        }
        /// <summary>
        /// Prepares the dialog state and shows the fieldset only after every step succeeds; any
        /// early return leaves _isVisible false, so nothing renders.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            //Select Exam
            //........................................................................................
            if (ExamType == MainExamModel.ExaminationTypeEnum.NotSelected)
            {
                // Tells the user to pick a type, then sends a SuccessfulActionModel with false,
                // unlike the true sent after a successful save.
                WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = Radzen.AlertStyle.Info, Variant = Radzen.Variant.Filled, Message = $"You need to select which type of Examination Assessment you wish to create" });
                // Sent after the alert, so the prompt is already queued when this failure result
                // goes out.
                WeakReferenceMessenger.Default.Send(new SuccessfulActionModel { IsActionSuccessful = false });
                return;
            }
            //........................................................................................

            if (ExamId != ExamId.Empty)
            {
                // Loads the record once to fill the form; CreateExam reloads it again before
                // saving.
                var examToModify = await ExamModerateDb.SelectOne(p => p.Id == ExamId, nameof(OnInitializedAsync));

                // The loaded values must be copied into the private fields because the inputs bind
                // to those fields and not to the record.
                if (examToModify != null)
                {
                    _selectedClass = examToModify.ClassId;
                    _selectedSubject = examToModify.SubjectId;
                    // Goes through the setter, so the stored name is re-title-cased, and a blank
                    // stored name leaves the field empty.
                    ExaminationName = examToModify.ExaminationName;
                    // Setting _totalTime directly and then through ExamTime gives the same value,
                    // since ExamTime converts the span back into that TimeOnly.
                    _totalTime = examToModify.TotalTime;
                    ExamTime = examToModify.TotalTime.ToTimeSpan();
                    _theoryInstruction = examToModify.TheoryQuestionInstructions;

                    //Determine if the Class and Subject should be disabled....................
                    if (examToModify.ObjectiveQuestions.Count > 0)
                    {
                        // Once any objective questions exist, class and subject are locked in the
                        // selector; theory questions alone do not lock them.
                        _disableClass = true;
                        _disableSubject = true;
                    }
                }
                else
                {
                    // A missing record exits without a message and before visibility is set, so
                    // the dialog stays empty.
                    return;
                }

            }

            //Set Label to Create / Modify and Icon
            //................................................................
            _buttonText = ExamId == ExamId.Empty ? "Create" : "Modify";
            // Label and icon follow the same create-or-edit test used in CreateExam.
            _iconText = ExamId == ExamId.Empty ? "add_circle_outline" : "save";
            // Heading combines the verb with the type's display name, e.g. "Create " followed by
            // the CA type's display name.
            _text = $"{_buttonText} {ExamType.DisplayName()}";
            // Set last, so the fieldset appears only after the label, icon and loaded values are
            // all in place.
            _isVisible = true;
        }
        /// <summary>
        /// Class lookups are used only to put the class name into alert messages.
        /// </summary>
        [Inject]
        private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; }
        /// <summary>
        /// Supplies the license, session, term and user ids used for filtering and for stamping new
        /// records.
        /// </summary>
        [Inject]
        private UserLocalData SessionVariables { get; set; }
        /// <summary>
        /// Settings record holding the per-term maximums for CA and examination types.
        /// </summary>
        [Inject]
        private ILocalDataAccess<SchoolSettingsModel> SettingsDb { get; set; }
        /// <summary>
        /// Passed to the class and subject selector as its disable flags; set only when editing a
        /// record that already has objective questions.
        /// </summary>
        private bool _disableClass, _disableSubject;
        /// <summary>
        /// Two-way bound to the selector; its default is compared against ClassId.Empty to detect
        /// no selection.
        /// </summary>
        private ClassId _selectedClass;
        /// <summary>
        /// Two-way bound to the selector and compared against SubjectId.Empty in CreateExam.
        /// </summary>
        private SubjectId _selectedSubject;
        /// <summary>
        /// Backing store for moderated exams; used for lookup, counting, insert and update.
        /// </summary>
        [Inject]
        private ILocalDataAccess<ModerateExamModel> ExamModerateDb { get; set; }
        /// <summary>
        /// The value saved as the exam's total time; kept in step with _examTime by the ExamTime
        /// setter.
        /// </summary>
        private TimeOnly _totalTime;
        /// <summary>
        /// Backing field for ExamTime, the value the picker shows.
        /// </summary>
        private TimeSpan _examTime;
        /// <summary>
        /// Null until loaded in edit mode or typed into the textbox that only edit mode renders.
        /// </summary>
        private string _theoryInstruction;
        /// <summary>
        /// Fieldset heading, built in OnInitializedAsync.
        /// </summary>
        private string _text;
        /// <summary>
        /// Controls the fieldset's Visible parameter; false hides the whole form.
        /// </summary>
        private bool _isVisible;
        //Razor HTML markup..................................................................................
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            {
                // Sequence numbers passed to the builder are fixed per position in the markup and
                // must stay unique and in order when inputs are added or moved, or Blazor's
                // diffing can mismatch elements.
                __builder.OpenComponent<Radzen.Blazor.RadzenFieldset>(0);
                // The heading text stays null until initialization succeeds, though the fieldset
                // is hidden by then anyway.
                __builder.AddComponentParameter(1, "Text", _text);
                __builder.AddComponentParameter(2, "Visible", _isVisible);
                __builder.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.OpenComponent<Radzen.Blazor.RadzenRow>(4);
                    __builder2.AddComponentParameter(5, "class", "rz-border-info-light");
                    __builder2.AddComponentParameter(6, "Gap", "1rem");
                    __builder2.AddAttribute(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        __builder3.OpenComponent<Radzen.Blazor.RadzenColumn>(8);
                        __builder3.AddComponentParameter(9, "Size", (int?)12);
                        __builder3.AddComponentParameter(10, "class", "rz-p-2");
                        __builder3.AddAttribute(11, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                        {
                            __builder4.OpenComponent<Radzen.Blazor.RadzenText>(12);
                            __builder4.AddComponentParameter(13, "TextStyle", Radzen.Blazor.TextStyle.Subtitle2);
                            __builder4.AddComponentParameter(14, "TagName", Radzen.Blazor.TagName.H5);
                            __builder4.AddComponentParameter(15, "Text", "Examination Name");
                            __builder4.CloseComponent();
                            __builder4.AddMarkupContent(16, "\r\n            ");
                            // Two-way bound to ExaminationName, so each change passes through the
                            // title-casing setter and deleting all the text does not clear the
                            // stored name.
                            __builder4.OpenComponent<Radzen.Blazor.RadzenTextBox>(17);
                            __builder4.AddComponentParameter(18, "Placeholder", "Enter Examination Name e.g Paper A");
                            __builder4.AddComponentParameter(19, "class", "form-control");
                            __builder4.AddComponentParameter(20, "aria-label", "Department name");
                            __builder4.AddComponentParameter(21, "Value", (System.String)(ExaminationName));
                            // The callback writes the typed value into ExaminationName, and the
                            // textbox then shows the title-cased value it reads back.
                            __builder4.AddComponentParameter(22, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string> (this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => ExaminationName = __value, ExaminationName)));
                            __builder4.AddComponentParameter(23, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<System.String>>) (() => ExaminationName));
                            __builder4.CloseComponent();
                        }
                        ));
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(24, "\r\n\t\t");
                        __builder3.OpenComponent<Radzen.Blazor.RadzenColumn>(25);
                        __builder3.AddComponentParameter(26, "Size", (int?)12);
                        __builder3.AddComponentParameter(27, "class", "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-2");
                        __builder3.AddAttribute(28, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                        {
                            // The selector reports picks through its ClassChanged and
                            // SubjectChanged callbacks, which write into _selectedClass and
                            // _selectedSubject.
                            __builder4.OpenComponent<Galrotro.UILibrary.Components.AAAComponent.ClassSubjectSelector>(29);
                            __builder4.AddComponentParameter(30, "IsTeacherSubject", true);
                            __builder4.AddComponentParameter(31, "DisableClass", (System.Boolean)(_disableClass));
                            __builder4.AddComponentParameter(32, "DisableSubject", (System.Boolean)(_disableSubject));
                            __builder4.AddComponentParameter(33, "CssClass", "mt-2");
                            __builder4.AddComponentParameter(34, "Class", _selectedClass);
                            // Each class pick replaces _selectedClass, which the class and
                            // duplicate checks in CreateExam read.
                            __builder4.AddComponentParameter(35, "ClassChanged", EventCallback.Factory.Create<CommonLibrary.Processor.ClassId>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _selectedClass = __value, _selectedClass)));
                            __builder4.AddComponentParameter(36, "Subject", _selectedSubject);
                            // Each subject pick replaces _selectedSubject, used for the duplicate
                            // lookup, the limit count and saving.
                            __builder4.AddComponentParameter(37, "SubjectChanged", EventCallback.Factory.Create<CommonLibrary.Processor.SubjectId>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _selectedSubject = __value, _selectedSubject)));
                            __builder4.CloseComponent();
                        }
                        ));
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(38, "\r\n\t\t");
                        __builder3.OpenComponent<Radzen.Blazor.RadzenColumn>(39);
                        __builder3.AddComponentParameter(40, "Size", (int?)12);
                        __builder3.AddComponentParameter(41, "class", "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-2");
                        __builder3.AddAttribute(42, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                        {
                            __builder4.OpenComponent<Radzen.Blazor.RadzenText>(43);
                            __builder4.AddComponentParameter(44, "TextStyle", Radzen.Blazor.TextStyle.Subtitle2);
                            __builder4.AddComponentParameter(45, "TagName", Radzen.Blazor.TagName.H5);
                            __builder4.AddComponentParameter(46, "Text", "Examination Time");
                            __builder4.CloseComponent();
                            __builder4.AddMarkupContent(47, "\r\n            ");
                            // Offers only spans from zero to seven hours, within the range that
                            // TimeOnly.FromTimeSpan accepts, and confirms picks with a button.
                            __builder4.OpenComponent<Radzen.Blazor.RadzenTimeSpanPicker<TimeSpan>>(48);
                            __builder4.AddComponentParameter(49, "Name", "RadzenTimeSpanPickerMinMax");
                            __builder4.AddComponentParameter(50, "Min", new TimeSpan(0, 0, 0));
                            __builder4.AddComponentParameter(51, "Max", new TimeSpan(7, 0, 0));
                            __builder4.AddComponentParameter(52, "PadTimeValues", true);
                            __builder4.AddComponentParameter(53, "ShowConfirmationButton", true);
                            __builder4.AddComponentParameter(54, "InputClass", "text-center");
                            __builder4.AddAttribute(55, "class", "rz-text-align-center text-center");
                            __builder4.AddAttribute(56, "style", "width: 100%");
                            __builder4.AddComponentParameter(57, "Value", ExamTime);
                            // Writes through the ExamTime setter so that _totalTime follows each
                            // picked value.
                            __builder4.AddComponentParameter(58, "ValueChanged", EventCallback.Factory.Create<TimeSpan>(this, __value => ExamTime = __value));
                            __builder4.AddComponentParameter(59, "ValueExpression", (System.Linq.Expressions.Expression<Func<TimeSpan>>)(() => ExamTime));
                            __builder4.CloseComponent();
                        }
                        ));
                        __builder3.CloseComponent();
                        // The theory instruction input renders only in edit mode, matching the
                        // create path, which saves whatever _theoryInstruction already holds.
                        if (ExamId != ExamId.Empty)
                        {
                            __builder3.OpenComponent<Radzen.Blazor.RadzenColumn>(60);
                            __builder3.AddComponentParameter(61, "Size", (int?)12);
                            __builder3.AddComponentParameter(62, "class", "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-2");
                            __builder3.AddAttribute(63, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                            {
                                __builder4.OpenComponent<Radzen.Blazor.RadzenText>(64);
                                __builder4.AddComponentParameter(65, "TextStyle", Radzen.Blazor.TextStyle.Subtitle2);
                                __builder4.AddComponentParameter(66, "TagName", Radzen.Blazor.TagName.H5);
                                __builder4.AddComponentParameter(67, "Text", "Theory Instruction");
                                __builder4.CloseComponent();
                                __builder4.AddMarkupContent(68, "\r\n            ");
                                __builder4.OpenComponent<Radzen.Blazor.RadzenTextBox>(69);
                                __builder4.AddComponentParameter(70, "class", "form-control");
                                __builder4.AddComponentParameter(71, "Placeholder", "Enter Instructions for Theory Questions");
                                __builder4.AddComponentParameter(72, "Value", (System.String)(_theoryInstruction));
                                __builder4.AddComponentParameter(73, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string> (this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _theoryInstruction = __value, _theoryInstruction)));
                                __builder4.AddComponentParameter(74, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<System.String>>) (() => _theoryInstruction));
                                __builder4.CloseComponent();
                            }
                            ));
                            __builder3.CloseComponent();
                        }
                        __builder3.OpenComponent<Radzen.Blazor.RadzenColumn>(75);
                        __builder3.AddComponentParameter(76, "Size", (int?)12);
                        __builder3.AddComponentParameter(77, "class", "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-2 text-end");
                        __builder3.AddAttribute(78, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                        {
                            // The button's Click runs CreateExam through an EventCallback, which
                            // makes the component re-render after the method finishes.
                            __builder4.OpenComponent<Radzen.Blazor.RadzenButton>(79);
                            __builder4.AddComponentParameter(80, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CreateExam));
                            // Label and icon come from the fields set at the end of
                            // OnInitializedAsync.
                            __builder4.AddComponentParameter(81, "Text", (System.String)(_buttonText));
                            __builder4.AddComponentParameter(82, "Icon", (System.String)(_iconText));
                            __builder4.AddComponentParameter(83, "class", "pe-3");
                            __builder4.AddComponentParameter(84, "ButtonStyle", Radzen.ButtonStyle.Info);
                            __builder4.CloseComponent();
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                }
                ));
                __builder.CloseComponent();
            }
        }
        //..............................................................
    }
}
