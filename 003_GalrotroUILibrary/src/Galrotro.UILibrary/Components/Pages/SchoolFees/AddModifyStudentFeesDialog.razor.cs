/*
 * Records a school fee payment for a student in the current session and term, or edits an existing
 * payment, through a form built by hand in the render tree. On start it loads the fee schedules
 * for that session and term and keeps the classes they cover. In add mode, picking a class fills
 * the student list with students who still owe fees, and picking a student sets the amount limit.
 * On submit the amount is checked against the matching schedule, the payment and any chosen
 * receipt bytes are saved through the local data stores, and background sync and messages follow.
 * The form model, student lists, limit and receipt fields are shared by all the handlers and reset
 * at each step.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq.Expressions;
using AsyncAwaitBestPractices;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.SchoolFees;

[Route("/SchoolFees/AddModifyStudentFee/{Id}")]
[Authorize]
public class AddModifyStudentFeesDialog : ComponentBase
{
    /// <summary>
    /// Shared CSS for every column. Together with the RadzenRow gap it gives each column the same
    /// tinted, padded panel.
    /// </summary>
    private const string InfoColumnClass = "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-5";

    /// <summary>
    /// StudentFeesId.Empty puts the component in add mode. Any other value loads that payment for
    /// editing, hides the class and student selectors, and closes the dialog after a successful
    /// save.
    /// </summary>
    [Parameter]
    public StudentFeesId Id { get; set; }

    /// <summary>
    /// Backing state for the form. _disabledStudentSelector keeps the student dropdown off until a
    /// class with a fee schedule is chosen. _disableAmount keeps the amount input off until a
    /// student's schedule is found.
    /// </summary>
    private string _title = string.Empty;
    private List<SchoolClassesModel> _classes = [];
    private List<StudentDetailsModel> _studentList = [];
    private List<SelectStudentFee> _selectStudentList = [];
    private AddModifyStudentFeeModel _addModify = new();
    private bool _disabledStudentSelector;
    private bool _isVisible;
    private bool _disableAmount;
    /// <summary>
    /// Upper bound for the amount range validator. In edit mode it is the schedule's full fee;
    /// after a student is picked it is the fee minus what that student has already paid this term.
    /// </summary>
    private decimal _maxFee;

    /// <summary>
    /// Bytes of a newly chosen receipt, held in memory until submit. It is then stored as a
    /// PaymentReceiptDto and cleared.
    /// </summary>
    private byte[]? _receiptToUpload;

    /// <summary>
    /// Extension of the chosen receipt with its leading dot, e.g. ".pdf". It is saved next to the
    /// bytes.
    /// </summary>
    private string? _receiptToUploadExt;

    /// <summary>
    /// Captured only while the upload control is rendered. ClassChanged and StudentSelected call
    /// ClearFiles on it through the null-forgiving operator.
    /// </summary>
    private RadzenUpload? _uploadRef;
    /// <summary>
    /// Receipt file name already stored on the record being edited. While it is non-blank the
    /// receipt column shows a Remove button instead of the upload control.
    /// </summary>
    private string? _uploadedReceiptFilename;

    /// <summary>
    /// NotNull tells the analyzer these injected properties are set before use, so they are
    /// dereferenced without checks. Sync pushes student fee records and Sync2 pushes receipts after
    /// a save.
    /// </summary>
    [Inject, NotNull] private ILocalDataAccess<StudentSchoolFeesModel>? StudentFeeDb { get; set; }
    [Inject, NotNull] private ILocalDataAccess<SchoolClassesModel>? ClassDb { get; set; }
    [Inject, NotNull] private ILocalDataAccess<StudentDetailsModel>? StudentDb { get; set; }
    [Inject, NotNull] private ILocalDataAccess<SchoolFeeModel>? SchoolFeeDb { get; set; }
    [Inject, NotNull] private ILocalDataAccess<PaymentReceiptDto>? SchoolFeeReceiptDb { get; set; }
    [Inject, NotNull] private UserLocalData? SessionVariables { get; set; }
    [Inject, NotNull] private IClientServerSynchronise? Sync { get; set; }
    [Inject, NotNull] private IClientServerSynchronization? Sync2 { get; set; }
    [Inject, NotNull] private DialogService? DialogService { get; set; }

    /// <summary>
    /// Builds fieldset → template form → row → six columns. The form's Submit runs AddModify only
    /// after the form's validators pass. The whole fieldset stays hidden until OnInitializedAsync
    /// sets _isVisible.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenFieldset>(0);
        builder.AddComponentParameter(1, "Text", _title);
        builder.AddComponentParameter(2, "Visible", _isVisible);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(fieldset =>
        {
            fieldset.OpenComponent<RadzenTemplateForm<AddModifyStudentFeeModel>>(4);
            fieldset.AddComponentParameter(5, "Data", _addModify);
            fieldset.AddComponentParameter(6, "Submit",
                EventCallback.Factory.Create<AddModifyStudentFeeModel>(this, AddModify));
            fieldset.AddAttribute(7, "ChildContent", (RenderFragment<EditContext>)(_ => form =>
            {
                form.OpenComponent<RadzenRow>(8);
                form.AddComponentParameter(9, "class", "rz-border-info-light");
                form.AddComponentParameter(10, "Gap", "1rem");
                form.AddAttribute(11, "ChildContent", (RenderFragment)(row =>
                {
                    BuildClassColumn(row);
                    BuildStudentColumn(row);
                    BuildAmountColumn(row);
                    BuildNarrationColumn(row);
                    BuildReceiptColumn(row);
                    BuildSubmitColumn(row);
                }));
                form.CloseComponent();
            }));
            fieldset.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses four sequence numbers, from sequence to sequence + 3. Each caller reserves that block,
    /// e.g. 18 through 21 before the dropdown at 23, so the numbers stay fixed for Blazor's
    /// diffing.
    /// </summary>
    private static void AddCaption(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenComponent<RadzenText>(sequence);
        builder.AddComponentParameter(sequence + 1, "TextStyle", TextStyle.Subtitle2);
        builder.AddComponentParameter(sequence + 2, "TagName", TagName.H5);
        builder.AddComponentParameter(sequence + 3, "Text", text);
        builder.CloseComponent();
    }

    /// <summary>
    /// Class dropdown, shown only in add mode. Its Change handler runs ClassChanged after
    /// ValueChanged has written the new ClassId into the form model.
    /// </summary>
    private void BuildClassColumn(RenderTreeBuilder row)
    {
        row.OpenComponent<RadzenColumn>(12);
        row.AddComponentParameter(13, "Size", 12);
        row.AddComponentParameter(14, "SizeMD", 4);
        row.AddComponentParameter(15, "class", InfoColumnClass);
        row.AddComponentParameter(16, "Visible", Id == StudentFeesId.Empty);
        row.AddAttribute(17, "ChildContent", (RenderFragment)(column =>
        {
            AddCaption(column, 18, "Select Class");
            column.OpenComponent<RadzenDropDown<ClassId>>(23);
            column.AddComponentParameter(24, "Data", _classes);
            column.AddComponentParameter(25, "Name", "ClassSelector");
            column.AddComponentParameter(26, "TextProperty", "ClassName");
            column.AddComponentParameter(27, "Change", EventCallback.Factory.Create<object>(this, ClassChanged));
            column.AddComponentParameter(28, "ValueProperty", "Id");
            column.AddComponentParameter(29, "Placeholder", "Select Class");
            column.AddComponentParameter(30, "class", "form-control");
            column.AddComponentParameter(31, "Value", _addModify.ClassId);
            column.AddComponentParameter(32, "ValueChanged",
                EventCallback.Factory.Create<ClassId>(this, value => _addModify.ClassId = value));
            column.AddComponentParameter(33, "ValueExpression",
                (Expression<Func<ClassId>>)(() => _addModify.ClassId));
            column.CloseComponent();
        }));
        row.CloseComponent();
    }

    /// <summary>
    /// Student dropdown, shown only in add mode and disabled until ClassChanged finds a fee
    /// schedule. Change triggers StudentSelected to compute the remaining balance.
    /// </summary>
    private void BuildStudentColumn(RenderTreeBuilder row)
    {
        row.OpenComponent<RadzenColumn>(35);
        row.AddComponentParameter(36, "Size", 12);
        row.AddComponentParameter(37, "SizeMD", 4);
        row.AddComponentParameter(38, "class", InfoColumnClass);
        row.AddComponentParameter(39, "Visible", Id == StudentFeesId.Empty);
        row.AddAttribute(40, "ChildContent", (RenderFragment)(column =>
        {
            AddCaption(column, 41, "Select Student");
            column.OpenComponent<RadzenDropDown<StudentId>>(46);
            column.AddComponentParameter(47, "Data", _studentList);
            column.AddComponentParameter(48, "Name", "ClassSelector");
            column.AddComponentParameter(49, "class", "form-control");
            column.AddComponentParameter(50, "ValueProperty", "Id");
            column.AddComponentParameter(51, "Placeholder", "Select Student");
            column.AddComponentParameter(52, "Disabled", _disabledStudentSelector);
            column.AddComponentParameter(53, "Change", EventCallback.Factory.Create<object>(this, StudentSelected));
            column.AddComponentParameter(54, "Value", _addModify.StudentId);
            column.AddComponentParameter(55, "ValueChanged",
                EventCallback.Factory.Create<StudentId>(this, value => _addModify.StudentId = value));
            column.AddComponentParameter(56, "ValueExpression",
                (Expression<Func<StudentId>>)(() => _addModify.StudentId));
            // Each item is drawn from the matching SelectStudentFee entry rather than the
            // StudentDetailsModel, so the name and paid/balance badge come from the figures
            // computed in OnInitializedAsync or ClassChanged.
            column.AddAttribute(57, "Template", (RenderFragment<dynamic>)(student => template =>
            {
                SelectStudentFee? selected = _selectStudentList.FirstOrDefault(p => p.Id == student.Id);
                // Paid and balance are formatted as currency in the en-NG culture, unlike the
                // amount input, which uses the session's default culture.
                string bal = $"Paid: {selected?.Paid.ToString("C", new CultureInfo("en-NG"))}, " +
                             $"Bal: {selected?.Balance.ToString("C", new CultureInfo("en-NG"))}";

                template.OpenComponent<RadzenText>(58);
                template.AddComponentParameter(59, "TextStyle", TextStyle.Subtitle2);
                template.AddComponentParameter(60, "TagName", TagName.H5);
                template.AddAttribute(62, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(67, selected!.Fullname);
                    text.OpenComponent<RadzenBadge>(63);
                    text.AddComponentParameter(64, "Style", "font-size: 0.6rem");
                    text.AddComponentParameter(65, "Text", bal);
                    text.AddComponentParameter(66, "class", "rz-ms-2");
                    text.CloseComponent();
                }));
                template.CloseComponent();
            }));
            column.CloseComponent();
        }));
        row.CloseComponent();
    }

    /// <summary>
    /// Amount input plus a range validator tied to it by the name "AmountComponent". The input
    /// stays disabled in add mode until StudentSelected finds a schedule.
    /// </summary>
    private void BuildAmountColumn(RenderTreeBuilder row)
    {
        row.OpenComponent<RadzenColumn>(68);
        row.AddComponentParameter(69, "Size", 12);
        row.AddComponentParameter(70, "SizeMD", 4);
        row.AddComponentParameter(71, "class", InfoColumnClass);
        row.AddAttribute(72, "ChildContent", (RenderFragment)(column =>
        {
            AddCaption(column, 73, "Amount");
            column.OpenComponent<RadzenNumeric<decimal>>(78);
            column.AddComponentParameter(79, "Format", "c");
            column.AddComponentParameter(80, "Disabled", _disableAmount);
            column.AddComponentParameter(81, "Name", "AmountComponent");
            column.AddComponentParameter(82, "ShowUpDown", false);
            column.AddComponentParameter(83, "class", "form-control");
            column.AddComponentParameter(84, "Culture", SessionVariables.DefaultCultureInfo);
            column.AddComponentParameter(85, "Placeholder", "Enter Amount");
            column.AddComponentParameter(86, "Value", _addModify.Amount);
            column.AddComponentParameter(87, "ValueChanged",
                EventCallback.Factory.Create<decimal>(this, value => _addModify.Amount = value));
            column.AddComponentParameter(88, "ValueExpression",
                (Expression<Func<decimal>>)(() => _addModify.Amount));
            column.CloseComponent();

            column.OpenComponent<RadzenNumericRangeValidator>(90);
            column.AddComponentParameter(91, "Component", "AmountComponent");
            // The validator's Min and Max parameters take IComparable, so the literals are cast to
            // box them. Max reads _maxFee at each render, so the limit follows the last student
            // selection.
            column.AddComponentParameter(92, "Min", (IComparable)0);
            column.AddComponentParameter(93, "Max", (IComparable)_maxFee);
            column.AddComponentParameter(94, "Text", $"Amount cannot be greater than {_maxFee}");
            column.AddComponentParameter(95, "Popup", false);
            column.AddComponentParameter(96, "Style", "position: relative");
            column.CloseComponent();
        }));
        row.CloseComponent();
    }

    /// <summary>
    /// SizeMD makes each row add up to 12. In add mode class, student and amount are 4 + 4 + 4,
    /// then narration and receipt are 6 + 6. In edit mode the first two are hidden, so amount,
    /// narration and receipt are 4 + 4 + 4.
    /// </summary>
    private void BuildNarrationColumn(RenderTreeBuilder row)
    {
        row.OpenComponent<RadzenColumn>(98);
        row.AddComponentParameter(99, "Size", 12);
        row.AddComponentParameter(100, "SizeMD", Id == StudentFeesId.Empty ? 6 : 4);
        row.AddComponentParameter(101, "class", InfoColumnClass);
        row.AddAttribute(102, "ChildContent", (RenderFragment)(column =>
        {
            AddCaption(column, 103, "Narration");
            column.OpenComponent<RadzenTextBox>(108);
            column.AddComponentParameter(109, "Placeholder", "Enter Narration");
            column.AddComponentParameter(110, "class", "form-control");
            column.AddComponentParameter(111, "Value", _addModify.Narration);
            column.AddComponentParameter(112, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => _addModify.Narration = value));
            column.AddComponentParameter(113, "ValueExpression",
                (Expression<Func<string>>)(() => _addModify.Narration));
            column.CloseComponent();
        }));
        row.CloseComponent();
    }

    /// <summary>
    /// Shows either the upload control or, when the edited record already has a receipt name, a
    /// Remove button. The early return keeps the two branches apart inside the same fragment.
    /// </summary>
    private void BuildReceiptColumn(RenderTreeBuilder row)
    {
        row.OpenComponent<RadzenColumn>(115);
        row.AddComponentParameter(116, "Size", 12);
        row.AddComponentParameter(117, "SizeMD", Id == StudentFeesId.Empty ? 6 : 4);
        row.AddComponentParameter(118, "class", InfoColumnClass);
        row.AddAttribute(119, "ChildContent", (RenderFragment)(column =>
        {
            AddCaption(column, 120, "Receipt");
            if (string.IsNullOrWhiteSpace(_uploadedReceiptFilename))
            {
                column.OpenComponent<RadzenUpload>(124);
                column.AddComponentParameter(125, "Multiple", false);
                column.AddComponentParameter(126, "MaxFileCount", 1);
                column.AddComponentParameter(127, "ChooseText", "Select Receipt to Upload");
                column.AddComponentParameter(128, "Icon", "attach_file");
                column.AddComponentParameter(129, "Change",
                    EventCallback.Factory.Create<UploadChangeEventArgs>(this, UploadChanged));
                column.AddComponentParameter(130, "class", "form-control");
                // Accept only filters the browser's file picker. Size is checked in UploadChanged.
                column.AddComponentParameter(131, "Accept", ".png,.jpg,.jpeg,.pdf");
                column.AddComponentReferenceCapture(132, value => _uploadRef = (RadzenUpload)value);
                column.CloseComponent();
                return;
            }

            column.OpenComponent<RadzenButton>(133);
            column.AddComponentParameter(134, "Text", "Remove Receipt");
            column.AddComponentParameter(135, "ButtonStyle", ButtonStyle.Warning);
            column.AddComponentParameter(136, "Icon", "remove");
            column.AddComponentParameter(137, "Click",
                EventCallback.Factory.Create<MouseEventArgs>(this, RemoveUploadFile));
            column.CloseComponent();
        }));
        row.CloseComponent();
    }

    /// <summary>
    /// Full-width right-aligned submit button. Its label and icon depend on add or edit mode, and
    /// ButtonType.Submit sends the form's Submit event.
    /// </summary>
    private void BuildSubmitColumn(RenderTreeBuilder row)
    {
        row.OpenComponent<RadzenColumn>(139);
        row.AddComponentParameter(140, "Size", 12);
        row.AddComponentParameter(141, "class", InfoColumnClass + " text-end");
        row.AddAttribute(142, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenButton>(143);
            column.AddComponentParameter(144, "Text",
                Id == StudentFeesId.Empty ? "Add Student Fee" : "Modify Student Fee");
            column.AddComponentParameter(145, "ButtonStyle", ButtonStyle.Success);
            column.AddComponentParameter(146, "ButtonType", ButtonType.Submit);
            column.AddComponentParameter(147, "Icon", Id == StudentFeesId.Empty ? "add" : "edit");
            column.AddComponentParameter(148, "Variant", Variant.Filled);
            column.CloseComponent();
        }));
        row.CloseComponent();
    }

    /// <summary>
    /// Loads the classes covered by this term's fee schedules, then sets up either an empty add
    /// form or the stored values of the payment being edited. The form becomes visible at the end
    /// on every path, even if the edited record, its schedule or its student cannot be found.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _disabledStudentSelector = true;
        List<SchoolFeeModel> schoolFee = await SchoolFeeDb.Select(p =>
            p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId);

        // A class appearing in several schedules is added more than once here. The Any lookup
        // below still returns each class only once, sorted by name.
        List<ClassId> classIds = [];
        foreach (var i in schoolFee) classIds.AddRange(i.Classes);

        _classes = (from p in await ClassDb.Select(q =>
                        classIds.Any(p => p == q.Id))
                orderby p.ClassName
                select p)
            .ToList();

        if (Id == StudentFeesId.Empty)
        {
            _title = "Add Student Fee";
            _addModify = new AddModifyStudentFeeModel();
        }
        else
        {
            // The schedule is looked up among the ones loaded for the current session and term. A
            // payment tied to a schedule from another term leaves fee null, and the form stays at
            // its defaults.
            StudentSchoolFeesModel? studentFee = await StudentFeeDb.SelectOne(p => p.Id == Id);
            if (studentFee != null)
            {
                var fee = schoolFee.FirstOrDefault(p => p.Id == studentFee.SchoolFeeId);
                var student = await StudentDb.SelectOne(p => p.Id == studentFee.StudentId);
                if (fee != null && student != null)
                {
                    // Totals every payment by this student in the current session and term,
                    // including the one being edited. That total fills Paid and Balance in the
                    // display list.
                    var sum = (await StudentFeeDb.Select(p => p.StudentId == studentFee.StudentId &&
                                                              p.SessionId == SessionVariables.SessionId &&
                                                              p.TermId == SessionVariables.TermId)).Sum(p => p.Amount);
                    _title = "Modify Student Fee Details";
                    _maxFee = fee.Fee;

                    // The edit list holds the student's whole current class, because the student
                    // dropdown is hidden in this mode and only its value matters.
                    _studentList = await StudentDb.Select(p => p.CurrentClassId == student.CurrentClassId);

                    _selectStudentList.AddRange((from p in _studentList
                        select new SelectStudentFee
                        {
                            Id = p.Id, Paid = sum, Balance = fee.Fee - sum, Fullname = p.Fullname()
                        }).ToList());

                    _addModify = new AddModifyStudentFeeModel
                    {
                        StudentId = studentFee.StudentId,
                        Amount = studentFee.Amount,
                        ClassId = student.CurrentClassId,
                        Narration = studentFee.Narration
                    };

                    _disabledStudentSelector = true;
                    _uploadedReceiptFilename = studentFee.FileName;
                    _disableAmount = false;
                }
            }
        }

        _isVisible = true;
    }

    /// <summary>
    /// Runs after the class dropdown changes. If no schedule for this session and term includes the
    /// class, it returns at once and leaves the previous lists and selection unchanged. Otherwise
    /// it rebuilds the student list with only students who still owe on their schedule.
    /// </summary>
    private async Task ClassChanged()
    {
        List<SchoolFeeModel> schoolFees = await SchoolFeeDb.Select(p =>
            p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId &&
            p.Classes.Contains(_addModify.ClassId));
        if (schoolFees.Count <= 0) return;

        var students = await StudentDb.Select(p => p.CurrentClassId == _addModify.ClassId);
        _studentList = new List<StudentDetailsModel>();

        _selectStudentList = new List<SelectStudentFee>();

        // Clears the student, any chosen receipt and the narration, and disables the amount.
        // Values tied to the previous class cannot be carried into a submit for a different
        // student.
        _addModify.StudentId = StudentId.Empty;
        await _uploadRef!.ClearFiles();
        _receiptToUpload = null;
        _receiptToUploadExt = null;
        _addModify.Narration = string.Empty;
        _disableAmount = true;
        // Loads every payment recorded against any of the matching schedules, once, so the loop
        // can total each student's payments in memory.
        var studentFee = await StudentFeeDb.Select(p => schoolFees.Select(a => a.Id).Any(q => q == p.SchoolFeeId));
        foreach (var stud in students)
        {
            var cls = _classes.FirstOrDefault(p => p.Id == _addModify.ClassId);
            if (cls == null) continue;
            // In a class with arms, each student is priced by the schedule that lists their arm.
            // Otherwise the first schedule covering the class is used. A student whose arm has no
            // schedule is left out.
            var schoolFee = cls.HasArm
                ? schoolFees.FirstOrDefault(p => p.Arms.Contains(stud.ClassArmId))
                : schoolFees.FirstOrDefault(p => p.Classes.Contains(_addModify.ClassId));

            if (schoolFee != null)
            {
                var paid = studentFee.Where(p => p.StudentId == stud.Id).Sum(p => p.Amount);
                // Students who have paid in full are skipped. With a fee of 50,000, a student who
                // paid 20,000 is listed with balance 30,000, and one who paid 50,000 is not
                // listed.
                if (paid >= schoolFee.Fee) continue;
                _studentList.Add(stud);
                _selectStudentList.Add(new SelectStudentFee
                {
                    Id = stud.Id,
                    Paid = paid,
                    Balance = schoolFee.Fee - paid,
                    Fullname = stud.Fullname()
                });
            }
        }

        _addModify.Amount = decimal.Zero;
        _disabledStudentSelector = false;
        // Runs StateHasChanged through InvokeAsync so the new list, enabled selector and zeroed
        // amount re-render after the awaited calls.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Runs after a student is picked. It clears the amount, receipt and narration, then finds the
    /// student's schedule the same way ClassChanged does. From that schedule it sets the
    /// validator's limit and enables the amount input.
    /// </summary>
    private async Task StudentSelected()
    {
        _addModify.Amount = 0;
        await _uploadRef!.ClearFiles();
        _receiptToUpload = null;
        _receiptToUploadExt = null;
        _addModify.Narration = string.Empty;
        var stud = _studentList.FirstOrDefault(p => p.Id == _addModify.StudentId);
        if (stud != null)
        {
            var cls = _classes.FirstOrDefault(p => p.Id == _addModify.ClassId);
            if (cls != null)
            {
                var schoolFee = cls.HasArm
                    ? await SchoolFeeDb.SelectOne(p =>
                        p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId &&
                        p.Classes.Contains(_addModify.ClassId) && p.Arms.Contains(stud.ClassArmId))
                    : await SchoolFeeDb.SelectOne(p =>
                        p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId &&
                        p.Classes.Contains(_addModify.ClassId));

                if (schoolFee != null)
                {
                    var studentFee = await StudentFeeDb.Select(p => p.StudentId == _addModify.StudentId &&
                                                                    p.SessionId == SessionVariables.SessionId &&
                                                                    p.TermId == SessionVariables.TermId);
                    var sum = studentFee.Sum(p => p.Amount);
                    // Remaining balance: a fee of 50,000 with 20,000 already paid gives 30,000.
                    // With nothing paid the limit is the full fee. If no schedule is found, the
                    // amount stays disabled.
                    _maxFee = sum > 0 ? schoolFee.Fee - sum : schoolFee.Fee;
                    _disableAmount = false;
                    await InvokeAsync(StateHasChanged);
                }
            }
        }
    }

    /// <summary>
    /// Submit handler. It checks the selection, the schedule and the amount in order and stops at
    /// the first failure with an alert. It then inserts or updates the payment, stores a pending
    /// receipt, starts background sync and resets the form.
    /// </summary>
    private async Task AddModify()
    {
        if (_addModify.StudentId == StudentId.Empty)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Student Empty", Message = "Select Student", OkText = "Ok"
            });
            return;
        }

        if (_addModify.ClassId == ClassId.Empty)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Class Empty", Message = "Select Class", OkText = "Ok"
            });
            return;
        }

        // The student must be in the list built by ClassChanged or OnInitializedAsync, because
        // their arm is needed to pick the schedule.
        var stud = _studentList.FirstOrDefault(p => p.Id == _addModify.StudentId);
        if (stud == default)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Error", Message = "Error getting Student Details", OkText = "Ok"
            });
            return;
        }

        var cls = _classes.FirstOrDefault(p => p.Id == _addModify.ClassId);

        if (cls == null) return;

        // Re-reads the schedule from the store with the same arm rule as StudentSelected, so the
        // checks below use the stored fee rather than the validator's _maxFee.
        var schoolFee = cls.HasArm
            ? await SchoolFeeDb.SelectOne(p =>
                p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId &&
                p.Classes.Contains(_addModify.ClassId) && p.Arms.Contains(stud.ClassArmId))
            : await SchoolFeeDb.SelectOne(p =>
                p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId &&
                p.Classes.Contains(_addModify.ClassId));

        if (schoolFee == null)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Not Found", Message = "Error getting School Fees Details", OkText = "Ok"
            });
            return;
        }

        if (_addModify.Amount > schoolFee.Fee)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Invalid Amount",
                Message = $"Amount cannot be greater than allotted Fees => {schoolFee.Fee.ToString("C", SessionVariables.DefaultCulture)}",
                OkText = "Ok"
            });
            return;
        }

        // When part payment is off, the amount must equal the fee exactly. The line above already
        // rejected anything larger.
        if (!schoolFee.AcceptPartPayment && _addModify.Amount < schoolFee.Fee)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Invalid Amount",
                Message =
                    $"Amount cannot be less than {schoolFee.Fee.ToString("C", SessionVariables.DefaultCulture)}. Part Payment is not permitted",
                OkText = "Ok"
            });
            return;
        }

        if (_addModify.Amount < 0)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Invalid Amount",
                Message = $"Amount cannot be less than 0 and greater than {_maxFee}",
                OkText = "Ok"
            });
            return;
        }

        var studentFee = await StudentFeeDb.Select(p => p.StudentId == _addModify.StudentId &&
                                                        p.SessionId == SessionVariables.SessionId &&
                                                        p.TermId == SessionVariables.TermId);
        // In add mode the new amount is added to everything already paid this term. With a fee of
        // 50,000, existing payments of 30,000 and a new 25,000 give 55,000, which is rejected.
        if (Id == StudentFeesId.Empty)
        {
            if (studentFee.Count > 0 &&
                studentFee.Sum(p => p.Amount) + _addModify.Amount > schoolFee.Fee)
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel
                {
                    Title = "Invalid Amount",
                    Message =
                        "Total Paid School Fees from student will be greater than the Allotted TermId School Fee",
                    OkText = "Ok"
                });
                return;
            }
        }
        else if (Id != StudentFeesId.Empty)
        {
            // In edit mode the term total already contains this record's old amount, so it is
            // subtracted. With a fee of 50,000, records of 20,000 (this one) and 10,000, and a new
            // amount of 30,000: 60,000 − 20,000 = 40,000, which is accepted. If the record is not
            // found, paid is null, subTotal is null, and the comparison is false.
            var prevPaid = await StudentFeeDb.SelectOne(p => p.Id == Id);
            var sum = studentFee.Sum(p => p.Amount) + _addModify.Amount;
            var paid = prevPaid?.Amount;
            var subTotal = sum - paid;
            if (subTotal > schoolFee.Fee)
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel
                {
                    Title = "Invalid Amount",
                    Message =
                        "Total Paid School Fees from student will be greater than the Allotted TermId School Fee",
                    OkText = "Ok"
                });
                return;
            }
        }

        // In add mode this takes a fresh id before the insert, so a receipt saved below can refer
        // to the new payment.
        var feeId = Id;

        if (Id == StudentFeesId.Empty)
        {
            feeId = StudentFeesId.New();

            StudentSchoolFeesModel insert = new()
            {
                Id = feeId,
                LicenseId = SessionVariables.LicenseId,
                LastModified = default,
                Amount = _addModify.Amount,
                StudentId = _addModify.StudentId,
                SchoolFeeId = schoolFee.Id,
                AddedBy = SessionVariables.UserId,
                Date = DateTime.UtcNow,
                Narration = _addModify.Narration,
                SessionId = SessionVariables.SessionId,
                TermId = SessionVariables.TermId
            };

            await StudentFeeDb.Insert(insert);
        }
        else
        {
            var fees = await StudentFeeDb.SelectOne(p => p.Id == Id);
            if (fees == null)
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel
                {
                    Title = "Not Found", Message = "Cannot get Student School Fee details", OkText = "Ok"
                });
                return;
            }

            // The with expression copies the stored record and changes only the amount, narration,
            // LastModified and receipt name. After Remove Receipt, FileName is saved as an empty
            // string.
            var update = fees with
            {
                Amount = _addModify.Amount,
                LastModified = default,
                Narration = _addModify.Narration,
                FileName = _uploadedReceiptFilename
            };
            await StudentFeeDb.Update(update);
        }

        // A receipt chosen in this form is stored only after the payment is saved, linked by
        // feeId. The buffer is then cleared so a second submit does not store it again.
        if (_receiptToUpload is { Length: > 0 })
        {
            PaymentReceiptDto receipt = new()
            {
                Id = ReceiptId.New(),
                FeeId = feeId,
                LicenseId = SessionVariables.LicenseId,
                LastModified = default,
                Receipt = _receiptToUpload,
                Extension = _receiptToUploadExt!
            };

            await SchoolFeeReceiptDb.Insert(receipt);
            _receiptToUpload = null;
            _receiptToUploadExt = null;

            // SafeFireAndForget starts the sync without awaiting it, so the dialog does not wait
            // on the network. Receipt sync starts whether or not the session reports internet
            // access.
            Sync2.SyncSchoolFeeReceipt().SafeFireAndForget();
        }

        // Student fee records are pushed only when the session reports internet access. Otherwise
        // they stay in the local store.
        if (SessionVariables.IsInternetAvailable) Sync.SynchroniseStudentFees().SafeFireAndForget();

        WeakReferenceMessenger.Default.Send(new SuccessfulActionModel { IsActionSuccessful = true });
        // Only the form model is reset. In add mode the dialog stays open with the current class's
        // student list for the next entry, while edit mode closes the dialog below.
        _addModify = new AddModifyStudentFeeModel();

        WeakReferenceMessenger.Default.Send(new NotificationMessage
        {
            Summary = Id != StudentFeesId.Empty ? "Student Fees Modification" : "Post Student Fee",
            Detail = $"Student Fees {(Id != StudentFeesId.Empty ? "Modified" : "Added")} successfully",
            Severity = NotificationSeverity.Success,
            CloseOnClick = true,
            Duration = 4000
        });

        if (Id != StudentFeesId.Empty) DialogService.Close();
    }

    /// <summary>
    /// Reads the single chosen receipt into memory after checking its size. Any exception while
    /// reading is shown as an alert, and the previous buffer is kept.
    /// </summary>
    private async Task UploadChanged(UploadChangeEventArgs args)
    {
        if (!args.Files.Any())
        {
            return;
        }

        try
        {
            var file = args.Files.FirstOrDefault();

            if (file == null)
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel
                {
                    Title = "File Error", Message = "Error getting File", OkText = "Ok"
                });
                return;
            }

            // 102400 bytes is 100 × 1024, matching the 100kb in the message. A larger file is
            // rejected and cleared from the control.
            if (file.Size > 102400)
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel
                {
                    Title = "File Size", Message = "File Size cannot be greater than 100kb", OkText = "Ok"
                });
                await _uploadRef!.ClearFiles();
                return;
            }

            // OpenReadStream takes the same 102400-byte cap as its maximum size, so reading more
            // than that throws and is caught below.
            var stream = file.OpenReadStream(102400);
            await using (MemoryStream ms = new())
            {
                await stream.CopyToAsync(ms);
                _receiptToUpload = ms.ToArray();
            }

            stream.Close();
            // Path.GetExtension keeps the dot, so "receipt.pdf" gives ".pdf".
            _receiptToUploadExt = Path.GetExtension(file.Name);
        }
        catch (Exception e)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "File Size", Message = "Error uploading File. " + e.Message, OkText = "Ok"
            });
        }
    }

    /// <summary>
    /// Clears the stored receipt name so the next render shows the upload control again. The record
    /// keeps its old name until the form is submitted.
    /// </summary>
    private void RemoveUploadFile()
    {
        _uploadedReceiptFilename = string.Empty;
        StateHasChanged();
    }

    /// <summary>
    /// One entry per student in the dropdown. The item template looks it up by Id to show the name
    /// with paid and balance figures.
    /// </summary>
    public class SelectStudentFee
    {
        public StudentId Id { get; set; }
        public string Fullname { get; set; } = null!;
        public decimal Balance { get; set; }
        public decimal Paid { get; set; }
    }

    /// <summary>
    /// Form model bound to the template form. ClassId and StudentId use their Empty values to mean
    /// nothing is selected, and AddModify checks for that.
    /// </summary>
    public class AddModifyStudentFeeModel
    {
        public ClassId ClassId { get; set; }
        public StudentId StudentId { get; set; }
        public decimal Amount { get; set; }
        public string Narration { get; set; } = string.Empty;
    }
}
