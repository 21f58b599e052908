/*
 * Provides an authorized form that adds a new student or edits an existing one, choosing the mode
 * by whether the route Id equals StudentId.Empty. OnInitializedAsync loads the stored record in
 * edit mode, plus the arms of its class and the license's classes, into AddModifyStudentModel and
 * the list fields. BuildRenderTree and its helpers render Radzen inputs bound two-way to that
 * shared model. Picking a class runs ClassSelected, which refreshes the arm list. The submit
 * button runs AddModify, which validates, checks for duplicates, writes an AddStudentDto to the
 * temporary store, starts a background student sync and reports each outcome through
 * WeakReferenceMessenger alerts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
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
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Student;

/// <summary>
/// Requires an authenticated user; the Id segment of the route binds to the Id parameter.
/// </summary>
[Authorize]
[Route("/Student/AddModify/{Id}")]
public class AddModifyStudentDialog : ComponentBase
{
    #region Parameters

    /// <summary>
    /// StudentId.Empty selects add mode. Any other value selects edit mode, which loads that
    /// student in OnInitializedAsync and changes the title, the button text and which columns
    /// render.
    /// </summary>
    [Parameter]
    public StudentId Id { get; set; }

    #endregion

    #region Property Injection

    /// <summary>
    /// Student records are read through StudentDb, while new and edited records are both written
    /// through TempStudentDb and then pushed by Sync.SynchroniseStudents.
    /// </summary>
    [Inject]
    private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; }

    [Inject]
    private ILocalDataAccess<ClassArmsModel> ArmDb { get; set; }

    [Inject]
    private ILocalDataAccess<StudentDetailsModel> StudentDb { get; set; }

    [Inject]
    private ILocalDataAccess<AddStudentDto> TempStudentDb { get; set; }

    /// <summary>
    /// Looked up in AddModify to decide whether a registration number must be typed for the chosen
    /// class.
    /// </summary>
    [Inject]
    private ILocalDataAccess<RegistrationNumberModel> RegDb { get; set; }

    /// <summary>
    /// Supplies the LicenseId that scopes the class list and stamps saved records, and the UserId
    /// stored as AddedBy.
    /// </summary>
    [Inject]
    private UserLocalData SessionVariables { get; set; }

    [Inject]
    private IClientServerSynchronization Sync { get; set; }

    [Inject]
    private DialogService DialogService { get; set; }

    [Inject]
    private TooltipService TooltipService { get; set; }

    #endregion

    #region Private Properties

    /// <summary>
    /// Fieldset heading; stays empty until OnInitializedAsync picks the add or modify wording.
    /// </summary>
    private string _title = string.Empty;

    /// <summary>
    /// Captured during rendering by AddComponentReferenceCapture. It is null until the file input
    /// has rendered, and it is not set while an existing passport image is shown instead.
    /// </summary>
    RadzenFileInput<string> _passportPickerRef;
    /// <summary>
    /// Single form state shared by every bound input, OnInitializedAsync, ClassSelected and
    /// AddModify; replaced with a fresh instance after a successful save.
    /// </summary>
    private AddModifyStudentModel _addModify = new();

    private List<ClassArmsModel> _classArms = new List<ClassArmsModel>();
    /// <summary>
    /// Keeps the arm dropdown disabled until a class with arms is picked or an existing record is
    /// loaded.
    /// </summary>
    private bool _classArmDisabled = true;

    /// <summary>
    /// Culture-specific TextInfo used to title-case names before saving.
    /// </summary>
    private readonly TextInfo _txt = CultureInfo.CurrentCulture.TextInfo;
    private string _submitButtonText = "Add Student";
    /// <summary>
    /// Adapter that gives the gender dropdown a Name to show (TextProperty) and the enum value to
    /// bind (ValueProperty).
    /// </summary>
    public class GenderDisplay
    {
        public StudentDetailsModel.GenderEnum Gender { get; set; }
        public string Name { get; set; } = string.Empty;
    }

    /// <summary>
    /// The fieldset stays hidden until OnInitializedAsync has finished its loads, so the form does
    /// not show half-filled.
    /// </summary>
    private bool _isVisible;

    private List<SchoolClassesModel> _classList = new List<SchoolClassesModel>();

    /// <summary>
    /// In edit mode, copies the stored student into the form model and loads the arms of its
    /// current class so the arm dropdown can show the saved arm. In either mode, loads the
    /// license's classes last and then makes the form visible. If no record matches a non-empty Id,
    /// the title stays empty and the form keeps its blank add-mode defaults.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (Id == StudentId.Empty)
        {
            _title = "Add Student";
            _addModify = new AddModifyStudentModel();
        }
        else
        {
            var student =
                await StudentDb.SelectOne(p => p.Id == Id, "OnInitializedAsync");

            if (student is not null)
            {
                // Passport bytes are not copied here; an existing image is shown through DirectUrl
                // instead.
                _addModify = new AddModifyStudentModel
                {
                    RegistrationNumber = student.RegistrationNumber,
                    Surname = student.Surname,
                    Firstname = student.Firstname,
                    Othernames = student.Othernames,
                    DateOfBirth = student.DateOfBirth,
                    Gender = student.Gender,
                    Status = student.Status,
                    ClassArmId = student.ClassArmId,
                    CurrentClassId = student.CurrentClassId,
                    DirectUrl = student.DirectUrl
                };

                _title = "Modify Student Details";
                _submitButtonText = "Modify Student";
                _classArmDisabled = false;

                // Loading these arms lets the saved ClassArmId match an item in the arm dropdown
                // on the first render.
                _classArms = await ArmDb.Select(p => p.ClassId == _addModify.CurrentClassId);
            }
        }

        _classList = await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId);

        _isVisible = true;
    }

    /// <summary>
    /// Editable copy of the student's fields. PassportBase64String holds the data URL produced by
    /// the file input, and Filename is used only for its extension.
    /// </summary>
    public class AddModifyStudentModel
    {
        public ClassId CurrentClassId { get; set; }
        public ClassArmId ClassArmId { get; set; }
        public string RegistrationNumber { get; set; } = string.Empty;
        public string Firstname { get; set; } = string.Empty;
        public string Surname { get; set; } = string.Empty;
        public string Othernames { get; set; } = string.Empty;
        public StudentDetailsModel.GenderEnum Gender { get; set; }
        public StudentDetailsModel.StatusEnum Status { get; set; }
        public byte[] Passport { get; set; } = [];
        public DateOnly DateOfBirth { get; set; }
        public string Filename { get; set; } = string.Empty;
        public string PassportBase64String { get; set; } = string.Empty;

        // This will be populated when the student information is available
        public string DirectUrl { get; set; } = string.Empty;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Opens a Radzen tooltip anchored to the hovered status item.
    /// </summary>
    private void ShowTooltip(ElementReference elementReference, string text) =>
        TooltipService.Open(elementReference, text, new TooltipOptions());

    /// <summary>
    /// Runs on the class dropdown's Change event and reads CurrentClassId, relying on the
    /// ValueChanged binding having stored the new class. For a class with arms, it loads those arms
    /// and enables the dropdown. For a class without arms, it shows one placeholder entry with
    /// ClassArmId.Empty and disables the dropdown. In both cases the arm selection is cleared, so
    /// an arm from the previous class cannot be submitted. If the id matches no class, nothing
    /// changes.
    /// </summary>
    private async Task ClassSelected()
    {
        var q = await ClassDb.SelectOne(p => p.Id == _addModify.CurrentClassId);

        if (q is not null)
        {
            if (q.HasArm)
            {
                _classArms = await ArmDb.Select(p => p.ClassId == _addModify.CurrentClassId);
            }
            else
            {
                _classArms = [new ClassArmsModel { Id = ClassArmId.Empty, Name = "Class Has No Arms" }];
            }

            _addModify.ClassArmId = ClassArmId.Empty;
            _classArmDisabled = !q.HasArm;

            // InvokeAsync runs the re-render on the renderer's synchronization context after the
            // awaited loads.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    ///     Add or Modify Student Record
    /// </summary>
    private async Task AddModify()
    {
        #region Initial Validation

        // Validation runs in a fixed order and stops at the first failure, showing one alert.
        // Nothing is saved until every check passes.
        if (string.IsNullOrWhiteSpace(_addModify.Surname) ||
            string.IsNullOrWhiteSpace(_addModify.Firstname))
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Empty Name",
                Message = "Surname or Firstname cannot be empty",
                OkText = "Ok"
            });

            return;
        }

        // A passport is compulsory only when adding. The value must be a data URL containing
        // "base64,", because the payload is later cut out after that marker.
        if (Id == StudentId.Empty
            && (string.IsNullOrWhiteSpace(_addModify.PassportBase64String)
                || !_addModify.PassportBase64String.Contains("base64,")))
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Passport Required",
                Message = "Student Passport is required",
                OkText = "Ok"
            });

            return;
        }

        // GenderEnum.Empty is also listed in the dropdown, so both picking it and leaving the
        // default fail here.
        if (_addModify.Gender == StudentDetailsModel.GenderEnum.Empty)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Gender",
                Message = "Select Gender",
                OkText = "Ok"
            });

            return;
        }

        // default(DateOnly) is 1 Jan 0001, which the picker's 1960 minimum excludes as a real
        // choice, so it means no date was picked.
        if (_addModify.DateOfBirth == default)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Added of Birth",
                Message = "Added of Birth cannot be empty",
                OkText = "Ok"
            });

            return;
        }

        if (_addModify.CurrentClassId == ClassId.Empty)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Error",
                Message = "Kindly select Class",
                OkText = "Ok"
            });

            return;
        }

        // An arm is required only for classes that have arms. If the class record is not found,
        // the arm check is skipped.
        var checkClass = await ClassDb.SelectOne(p => p.Id == _addModify.CurrentClassId);

        if (checkClass is not null && checkClass.HasArm && _addModify.ClassArmId == ClassArmId.Empty)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Error",
                Message = "Class Arm must be selected",
                OkText = "Ok"
            });

            return;
        }

        // A registration number must be typed unless some RegistrationNumberModel for this license
        // lists the chosen class in ClassIds. When one does, the field may be left blank, as the
        // textbox placeholder suggests.
        var checkRegNumber = await RegDb.SelectOne(p => p.LicenseId == SessionVariables.LicenseId && p.ClassIds.Contains(_addModify.CurrentClassId));

        if (checkRegNumber is null || !checkRegNumber.ClassIds.Contains(_addModify.CurrentClassId))
        {
            if (string.IsNullOrWhiteSpace(_addModify.RegistrationNumber))
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel
                {
                    Title = "Reg. Number Error",
                    Message = "Registration Number cannot be empty if Registration Number Format has been declared.",
                    OkText = "Ok"
                });

                return;
            }
        }

        #endregion

        if (Id == StudentId.Empty)
        {
            // Names are lowered before title-casing because ToTitleCase leaves all-capital words
            // unchanged; for example "mARY aNNE" becomes "mary anne" and then "Mary Anne". The
            // passport payload starts 7 characters after the start of "base64,". In
            // "data:image/png;base64,..." the marker sits at index 15, so decoding starts at index
            // 22.
            var student = new AddStudentDto
            {
                Id = StudentId.New(),
                CurrentClassId = _addModify.CurrentClassId,
                ClassArmId = _addModify.ClassArmId,
                Surname = _txt.ToTitleCase(_addModify.Surname.ToLowerInvariant()),
                Firstname = _txt.ToTitleCase(_addModify.Firstname.ToLowerInvariant()),
                Gender = _addModify.Gender,
                DateOfBirth = _addModify.DateOfBirth,
                Othernames = _txt.ToTitleCase(_addModify.Othernames.ToLowerInvariant()),
                Passport = Convert.FromBase64String(_addModify.PassportBase64String.Substring(_addModify.PassportBase64String.IndexOf("base64,", StringComparison.Ordinal) + 7)),
                RegistrationNumber = _addModify.RegistrationNumber,
                LicenseId = SessionVariables.LicenseId,
                AddedBy = SessionVariables.UserId,
                CanWriteExam = false,
                Status = StudentDetailsModel.StatusEnum.Active,
                RegistrationDate = DateTime.UtcNow,
                LastModified = new DateTimeOffset(),
                Extension = Path.GetExtension(_addModify.Filename)
            };

            if (!string.IsNullOrWhiteSpace(_addModify.RegistrationNumber))
            {
                // This lookup filters only on RegistrationNumber, so any stored student with the
                // same number blocks the insert.
                var check = await StudentDb.SelectOne(p => p.RegistrationNumber == _addModify.RegistrationNumber);

                if (check is not null)
                {
                    WeakReferenceMessenger.Default.Send(new AlertModalModel
                    {
                        Title = "Record Exist",
                        Message = "Registration Number exist",
                        OkText = "Ok"
                    });

                    return;
                }
            }

            // Rejects a second active student in the same class with identical names. It compares
            // against student, so the title-cased values are what must match.
            var checkFull =
                await StudentDb.SelectOne(p => p.CurrentClassId == student.CurrentClassId
                                               && p.Surname == student.Surname &&
                                               p.Firstname == student.Firstname
                                               && p.Othernames == student.Othernames
                                               && (int)p.Status == (int)StudentDetailsModel.StatusEnum.Active);

            if (checkFull is not null)
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel
                {
                    Title = "Record Exist",
                    Message = "Student with similar details exist",
                    OkText = "Ok"
                });

                return;
            }

            // The record is written to the temporary store first. SynchroniseStudents is then
            // started without awaiting, so the form continues while the sync runs.
            await TempStudentDb.Insert(student);

            Sync.SynchroniseStudents().SafeFireAndForget();
        }
        else
        {
            // Reloads the stored record so that fields the form does not edit are carried over by
            // the mapping below.
            var check = await StudentDb.SelectOne(p => p.Id == Id);

            if (check is null)
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel
                {
                    Title = "Not Found",
                    Message = "Cannot get student details",
                    OkText = "Ok"
                });

                return;
            }

            // Stays empty when no new image was chosen in this session.
            var passportBytes = Array.Empty<byte>();

            if (!string.IsNullOrWhiteSpace(_addModify.PassportBase64String))
            {
                passportBytes = Convert.FromBase64String(_addModify.PassportBase64String.Substring(
                    _addModify.PassportBase64String.IndexOf("base64,", StringComparison.Ordinal) + 7));
            }

            // MapData copies the stored record into a new AddStudentDto, and the with-expression
            // overrides only the listed fields. Every other value is whatever MapData carried over
            // from the stored record.
            var modify = Functions.MapData<StudentDetailsModel, AddStudentDto>(check) with
            {
                CurrentClassId = _addModify.CurrentClassId,
                ClassArmId = _addModify.ClassArmId,
                Surname = _txt.ToTitleCase(_addModify.Surname.ToLowerInvariant()),
                Firstname = _txt.ToTitleCase(_addModify.Firstname.ToLowerInvariant()),
                Gender = _addModify.Gender,
                DateOfBirth = _addModify.DateOfBirth,
                Othernames =
                    _txt.ToTitleCase(_addModify.Othernames?.ToLowerInvariant() ?? string.Empty),
                Passport = passportBytes,
                Extension = Path.GetExtension(_addModify.Filename),
                Status = _addModify.Status,
                RegistrationNumber = _addModify.RegistrationNumber,
                LicenseId = SessionVariables.LicenseId,
                AddedBy = SessionVariables.UserId,
                LastModified = new DateTimeOffset()
            };

            await TempStudentDb.Update(modify);

            Sync.SynchroniseStudents().SafeFireAndForget();

            // Only the edit path closes the dialog. After an add, the form stays open and is reset
            // for the next entry.
            DialogService.Close();
        }

        // Sends a success notification to any messenger recipients. It then clears the model and
        // the picker's file name and size, so the next render shows an empty form.
        WeakReferenceMessenger.Default.Send(new SuccessfulActionModel { IsActionSuccessful = true });
        _addModify = new AddModifyStudentModel();

        if (_passportPickerRef is not null)
        {
            _passportPickerRef.FileName = string.Empty;
            _passportPickerRef.FileSize = 0;
        }

        await InvokeAsync(StateHasChanged);

        // Id still holds the route value, so the message matches the branch that ran.
        WeakReferenceMessenger.Default.Send(new AlertModalModel
        {
            Title = "Successful",
            Message = Id == StudentId.Empty
                ? "Student added successfully"
                : "Student modified successfully",
            OkText = "Ok"
        });
    }

    /// <summary>
    /// Handles Radzen upload errors. Only messages containing "File too large" are acted on, by
    /// alerting and clearing the picker's file name and size. Any other error is ignored.
    /// </summary>
    private void PassportUploadError(UploadErrorEventArgs obj)
    {
        if (obj.Message.Contains("File too large"))
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Passport Size",
                Message = "Passport cannot be higher than 100kb",
                OkText = "Ok"
            });

            _passportPickerRef.FileName = string.Empty;
            _passportPickerRef.FileSize = 0;
        }
    }

    /// <summary>
    /// Clears the existing image URL so the next render replaces the preview and delete button with
    /// the file input.
    /// </summary>
    private void RemoveUploadFile()
    {
        _addModify.DirectUrl = string.Empty;

        StateHasChanged();
    }

    #endregion

    #region Layout

    /// <summary>
    /// A fieldset shown only when _isVisible is true, holding one row whose content comes from
    /// RenderFormRow.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenFieldset>(0);
        builder.AddComponentParameter(1, "Text", _title);
        builder.AddComponentParameter(2, "Visible", _isVisible);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(fieldset =>
        {
            fieldset.OpenComponent<RadzenRow>(0);
            fieldset.AddComponentParameter(1, "class", "rz-border-info-light");
            fieldset.AddComponentParameter(2, "Gap", "1rem");
            fieldset.AddComponentParameter(3, "ChildContent", (RenderFragment)RenderFormRow);
            fieldset.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequence numbers are local to each RenderFragment, so every column fragment starts its own
    /// numbering. Columns step by 10 because RenderColumn uses sequence through sequence+4. Inside
    /// a column, RenderLabel uses 0 to 3, RenderTextBox uses 4 to 9, and the other components start
    /// at 10.
    /// </summary>
    private void RenderFormRow(RenderTreeBuilder row)
    {
        RenderColumn(row, 0, "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-5", column =>
        {
            RenderLabel(column, "Surname");
            RenderTextBox(column, "Enter Surname", _addModify.Surname,
                value => _addModify.Surname = value, () => _addModify.Surname);
        });

        RenderColumn(row, 10, "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-5", column =>
        {
            RenderLabel(column, "Firstname");
            RenderTextBox(column, "Enter Firstname", _addModify.Firstname,
                value => _addModify.Firstname = value, () => _addModify.Firstname);
        });

        RenderColumn(row, 20, "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-5", column =>
        {
            RenderLabel(column, "Othernames");
            RenderTextBox(column, "Enter Othernames", _addModify.Othernames,
                value => _addModify.Othernames = value, () => _addModify.Othernames);
        });

        RenderColumn(row, 30, "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-2", column =>
        {
            // Lists every GenderEnum value, Empty included, each with its DisplayName.
            var genders = new List<GenderDisplay>();
            genders.AddRange(Enum.GetValues<StudentDetailsModel.GenderEnum>()
                .Select(g => new GenderDisplay { Gender = g, Name = g.DisplayName() }));

            RenderLabel(column, "Gender");

            column.OpenComponent<RadzenDropDown<StudentDetailsModel.GenderEnum>>(10);
            column.AddComponentParameter(11, "Placeholder", "Select Gender");
            column.AddComponentParameter(12, "Data", genders);
            column.AddComponentParameter(13, "Style", "width: 100%");
            column.AddComponentParameter(14, "Name", "GenderDropDown");
            column.AddComponentParameter(15, "TextProperty", "Name");
            column.AddComponentParameter(16, "ValueProperty", "Gender");
            column.AddComponentParameter(17, "Value", _addModify.Gender);
            column.AddComponentParameter(18, "ValueChanged",
                EventCallback.Factory.Create<StudentDetailsModel.GenderEnum>(this, value => _addModify.Gender = value));
            column.AddComponentParameter(19, "ValueExpression",
                (Expression<Func<StudentDetailsModel.GenderEnum>>)(() => _addModify.Gender));
            column.CloseComponent();
        });

        RenderColumn(row, 40, "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-2", column =>
        {
            RenderLabel(column, "Date of Birth");

            column.OpenComponent<RadzenDatePicker<DateOnly>>(10);
            column.AddComponentParameter(11, "Name", "Dob");
            column.AddComponentParameter(12, "ShowCalendarWeek", true);
            column.AddComponentParameter(13, "Placeholder", "Date of Birth");
            column.AddComponentParameter(14, "Style", "width: 100%");
            // Min 1960-01-01 and Max now bound the selectable dates, and Max is re-read on each
            // render.
            column.AddComponentParameter(15, "Min", (DateTime?)new DateTime(1960, 1, 1));
            column.AddComponentParameter(16, "Max", (DateTime?)DateTime.Now);
            column.AddComponentParameter(17, "DateFormat", "ddd d MMM, yyyy");
            column.AddComponentParameter(18, "Value", _addModify.DateOfBirth);
            column.AddComponentParameter(19, "ValueChanged",
                EventCallback.Factory.Create<DateOnly>(this, value => _addModify.DateOfBirth = value));
            column.AddComponentParameter(20, "ValueExpression",
                (Expression<Func<DateOnly>>)(() => _addModify.DateOfBirth));
            column.CloseComponent();
        });

        RenderColumn(row, 50, "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-2", column =>
        {
            RenderLabel(column, "Passport");

            // When an existing image URL is present, the column shows the preview and a delete
            // button and returns early. The file input is therefore not rendered, and no new
            // passport can be picked until the image is removed.
            if (!string.IsNullOrWhiteSpace(_addModify.DirectUrl))
            {
                column.OpenComponent<RadzenImage>(10);
                column.AddComponentParameter(11, "Path", _addModify.DirectUrl);
                column.AddComponentParameter(12, "AlternateText", "Passport");
                column.AddComponentParameter(13, "class", "rz-border-radius-3 me-2");
                column.AddComponentParameter(14, "Style", "max-width: 150px; max-height: 150px;");
                column.CloseComponent();

                column.OpenComponent<RadzenButton>(15);
                column.AddComponentParameter(16, "ButtonStyle", ButtonStyle.Warning);
                column.AddComponentParameter(17, "Icon", "delete");
                column.AddComponentParameter(18, "Size", ButtonSize.ExtraSmall);
                column.AddComponentParameter(19, "Click",
                    EventCallback.Factory.Create<MouseEventArgs>(this, RemoveUploadFile));
                column.CloseComponent();
                return;
            }

            // The input's Value is the base64 data URL that AddModify decodes. MaxFileSize 102400
            // is 100 × 1024 bytes, matching the 100kb in the size alert.
            column.OpenComponent<RadzenFileInput<string>>(20);
            column.AddComponentParameter(21, "Placeholder", "Select Student Password");
            column.AddComponentParameter(22, "MaxFileSize", 102400);
            column.AddComponentParameter(23, "Error",
                EventCallback.Factory.Create<UploadErrorEventArgs>(this, PassportUploadError));
            column.AddComponentParameter(24, "MaxWidth", 400);
            column.AddComponentParameter(25, "MaxHeight", 450);
            column.AddComponentParameter(26, "Accept", "image/*");
            column.AddComponentParameter(27, "Style", "width: 100%");
            column.AddComponentParameter(28, "ImageAlternateText", "Passport");
            column.AddComponentParameter(29, "Value", _addModify.PassportBase64String);
            column.AddComponentParameter(30, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => _addModify.PassportBase64String = value));
            column.AddComponentParameter(31, "ValueExpression",
                (Expression<Func<string>>)(() => _addModify.PassportBase64String));
            column.AddComponentParameter(32, "FileName", _addModify.Filename);
            column.AddComponentParameter(33, "FileNameChanged",
                EventCallback.Factory.Create<string>(this, value => _addModify.Filename = value));
            // Stores the component reference so AddModify and PassportUploadError can clear its
            // FileName and FileSize.
            column.AddComponentReferenceCapture(34,
                reference => _passportPickerRef = (RadzenFileInput<string>)reference);
            column.CloseComponent();
        });

        RenderColumn(row, 60, "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-5", column =>
        {
            RenderLabel(column, "Class");

            column.OpenComponent<RadzenDropDown<ClassId>>(10);
            column.AddComponentParameter(11, "Placeholder", "Select Class");
            column.AddComponentParameter(12, "Style", "width: 100%");
            // Classes are shown sorted by name, and Change runs ClassSelected to refresh the arms.
            column.AddComponentParameter(13, "Data", _classList.OrderBy(q => q.ClassName));
            column.AddComponentParameter(14, "TextProperty", "ClassName");
            column.AddComponentParameter(15, "ValueProperty", "Id");
            column.AddComponentParameter(16, "Name", "ClassDropDown");
            column.AddComponentParameter(17, "Change", EventCallback.Factory.Create<object>(this, ClassSelected));
            column.AddComponentParameter(18, "Value", _addModify.CurrentClassId);
            column.AddComponentParameter(19, "ValueChanged",
                EventCallback.Factory.Create<ClassId>(this, value => _addModify.CurrentClassId = value));
            column.AddComponentParameter(20, "ValueExpression",
                (Expression<Func<ClassId>>)(() => _addModify.CurrentClassId));
            column.CloseComponent();
        });

        RenderColumn(row, 70, "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-5", column =>
        {
            RenderLabel(column, "Arm");

            column.OpenComponent<RadzenDropDown<ClassArmId>>(10);
            column.AddComponentParameter(11, "Placeholder", "Select Arm");
            column.AddComponentParameter(12, "Style", "width: 100%");
            column.AddComponentParameter(13, "Data", _classArms);
            column.AddComponentParameter(14, "TextProperty", "Name");
            column.AddComponentParameter(15, "ValueProperty", "Id");
            column.AddComponentParameter(16, "Name", "ClassArmDropDown");
            column.AddComponentParameter(17, "Disabled", _classArmDisabled);
            column.AddComponentParameter(18, "Value", _addModify.ClassArmId);
            column.AddComponentParameter(19, "ValueChanged",
                EventCallback.Factory.Create<ClassArmId>(this, value => _addModify.ClassArmId = value));
            column.AddComponentParameter(20, "ValueExpression",
                (Expression<Func<ClassArmId>>)(() => _addModify.ClassArmId));
            column.CloseComponent();
        });

        // The registration number column renders only in add mode, through the visible flag. In
        // edit mode the loaded value is kept and written back unchanged by AddModify.
        RenderColumn(row, 80, "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-5", column =>
        {
            RenderLabel(column, "Registration Number");
            RenderTextBox(column, "Enter Registration Number or Leave Empty", _addModify.RegistrationNumber,
                value => _addModify.RegistrationNumber = value, () => _addModify.RegistrationNumber);
        }, Id == StudentId.Empty);

        // The status choice appears only in edit mode; new students are saved as Active.
        if (Id != StudentId.Empty)
        {
            RenderColumn(row, 90, "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-5", column =>
            {
                RenderLabel(column, "Current Status");

                column.OpenComponent<RadzenRadioButtonList<StudentDetailsModel.StatusEnum>>(10);
                column.AddComponentParameter(11, "Style", "width: 100%");
                column.AddComponentParameter(12, "Orientation", Orientation.Vertical);
                column.AddComponentParameter(13, "Value", _addModify.Status);
                column.AddComponentParameter(14, "ValueChanged",
                    EventCallback.Factory.Create<StudentDetailsModel.StatusEnum>(this, value => _addModify.Status = value));
                column.AddComponentParameter(15, "ValueExpression",
                    (Expression<Func<StudentDetailsModel.StatusEnum>>)(() => _addModify.Status));
                column.AddComponentParameter(16, "Items", (RenderFragment)(items =>
                {
                    RenderStatusItem(items, 0, StudentDetailsModel.StatusEnum.Active, "Active");
                    RenderStatusItem(items, 10, StudentDetailsModel.StatusEnum.Suspended, "Suspended");
                    RenderStatusItem(items, 20, StudentDetailsModel.StatusEnum.Transfer, "Transfer");
                    RenderStatusItem(items, 30, StudentDetailsModel.StatusEnum.Graduate, "Graduate");
                    RenderStatusItem(items, 40, StudentDetailsModel.StatusEnum.Left, "Left");
                    RenderStatusItem(items, 50, StudentDetailsModel.StatusEnum.Expel, "Expel");
                }));
                column.CloseComponent();
            });
        }

        // Full-width submit column using sequences from 100 onward, past the last form column's 90
        // to 94.
        row.OpenComponent<RadzenColumn>(100);
        row.AddComponentParameter(101, "Size", (int?)12);
        row.AddComponentParameter(102, "class", "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-5 text-end");
        row.AddComponentParameter(103, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenButton>(0);
            column.AddComponentParameter(1, "Text", _submitButtonText);
            column.AddComponentParameter(2, "ButtonStyle", ButtonStyle.Success);
            column.AddComponentParameter(3, "ButtonType", ButtonType.Submit);
            column.AddComponentParameter(4, "Icon", "add");
            column.AddComponentParameter(5, "Variant", Variant.Filled);
            column.AddComponentParameter(6, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddModify));
            column.CloseComponent();
        }));
        row.CloseComponent();
    }

    /// <summary>
    /// Wraps content in a RadzenColumn of medium size 4 using sequence through sequence+4. When
    /// visible is false, the column is hidden but the fragment is still passed.
    /// </summary>
    private static void RenderColumn(RenderTreeBuilder builder, int sequence, string cssClass,
        RenderFragment content, bool visible = true)
    {
        builder.OpenComponent<RadzenColumn>(sequence);
        builder.AddComponentParameter(sequence + 1, "SizeMD", (int?)4);
        builder.AddComponentParameter(sequence + 2, "Visible", visible);
        builder.AddComponentParameter(sequence + 3, "class", cssClass);
        builder.AddComponentParameter(sequence + 4, "ChildContent", content);
        builder.CloseComponent();
    }

    private static void RenderLabel(RenderTreeBuilder builder, string text)
    {
        builder.OpenComponent<RadzenText>(0);
        builder.AddComponentParameter(1, "TextStyle", TextStyle.Subtitle2);
        builder.AddComponentParameter(2, "TagName", TagName.H5);
        builder.AddComponentParameter(3, "Text", text);
        builder.CloseComponent();
    }

    /// <summary>
    /// Binds a RadzenTextBox two-way. valueChanged becomes an EventCallback on this component, so
    /// each change re-renders it, and valueExpression identifies the bound field.
    /// </summary>
    private void RenderTextBox(RenderTreeBuilder builder, string placeholder, string value,
        Action<string> valueChanged, Expression<Func<string>> valueExpression)
    {
        builder.OpenComponent<RadzenTextBox>(4);
        builder.AddComponentParameter(5, "Placeholder", placeholder);
        builder.AddComponentParameter(6, "Style", "width: 100%");
        builder.AddComponentParameter(7, "Value", value);
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
        builder.AddComponentParameter(9, "ValueExpression", valueExpression);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each radio item shows the status Description as a tooltip on mouse enter, or an empty
    /// tooltip when there is none.
    /// </summary>
    private void RenderStatusItem(RenderTreeBuilder builder, int sequence,
        StudentDetailsModel.StatusEnum status, string text)
    {
        builder.OpenComponent<RadzenRadioButtonListItem<StudentDetailsModel.StatusEnum>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", status);
        builder.AddComponentParameter(sequence + 2, "Text", text);
        builder.AddComponentParameter(sequence + 3, "MouseEnter",
            EventCallback.Factory.Create<ElementReference>(this,
                args => ShowTooltip(args, status.Description() ?? "")));
        builder.CloseComponent();
    }

    #endregion
}
