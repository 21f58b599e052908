/*
 * Adds a new student or edits an existing one, picking the mode from whether the route Id equals
 * StudentId.Empty. On start it loads the student, if any, into the form model, along with the arms
 * of that student's class and the classes for the session's license. ClassSelected refreshes the
 * arm choices when the class changes. AddModify validates the form and then either inserts a new
 * AddStudentDto or updates a copy of the stored record, both through TempStudentDb. It then starts
 * student synchronisation without awaiting it and reports the outcome through
 * WeakReferenceMessenger alerts.
 */
using System.Globalization;

using AsyncAwaitBestPractices;

using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;

using Radzen;
using Radzen.Blazor;

using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Processors;

using static CommonLibrary.Models.StudentDetailsModel;

namespace Galrotro.UILibrary.Components.Pages.Student;

[Authorize]
[Route("/Student/AddModifyEntrance/{Id}")]
public partial class AddModifyNewEntranceDialog : ComponentBase
{
	/// <summary>
	/// StudentDb is only read here, to load a record and look for duplicates; every write goes
	/// through TempStudentDb.
	/// </summary>
	[Inject] private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; }
	[Inject] private ILocalDataAccess<ClassArmsModel> ArmDb { get; set; }
	[Inject] private ILocalDataAccess<StudentDetailsModel> StudentDb { get; set; }
	[Inject] private ILocalDataAccess<AddStudentDto> TempStudentDb { get; set; }
	[Inject] private ILocalDataAccess<RegistrationNumberModel> RegDb { get; set; }
	[Inject] private UserLocalData SessionVariables { get; set; }
	[Inject] private IClientServerSynchronization Sync { get; set; }
	[Inject] private DialogService DialogService { get; set; }
	[Inject] private TooltipService TooltipService { get; set; }

	[Parameter]
	public StudentId Id { get; set; }
	private string _title = string.Empty;
	private RadzenFileInput<string> _passportPickerRef;
	private AddModifyStudentModel _addModify = new();
	private List<ClassArmsModel> _classArms = [];
	/// <summary>
	/// Starts disabled, so no arm can be picked until a class with arms is chosen or an existing
	/// student is loaded.
	/// </summary>
	private bool _classArmDisabled = true;
	/// <summary>
	/// Set only after every load in OnInitializedAsync has finished.
	/// </summary>
	private bool _isVisible;


	/// <summary>
	/// Names are lowercased before title-casing, so "aDEbayo" becomes "adebayo" and then "Adebayo";
	/// title-casing alone would leave all-caps words unchanged.
	/// </summary>
	private readonly TextInfo _txt = CultureInfo.CurrentCulture.TextInfo;
	private string _submitButtonText = "Add Student";

	protected override async Task OnInitializedAsync()
	{
		if (Id == StudentId.Empty)
		{
			_title = "Add Student";
			_addModify = new AddModifyStudentModel();
		}
		else
		{
			// If no record matches, the field-initialised empty model, empty title and "Add
			// Student" text stay, but Id is still non-empty, so AddModify later takes the modify
			// path and reports "Not Found".
			var student = await StudentDb.SelectOne(p => p.Id == Id);
			if (student is not null)
			{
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
				// Arms are loaded from the stored class without consulting HasArm, unlike
				// ClassSelected, so a class without arms gets no placeholder entry here.
				_classArms = await ArmDb.Select(p => p.ClassId == _addModify.CurrentClassId);
			}
		}

		// Runs in both modes, so the class picker is always limited to the current license.
		_classList = await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
		_isVisible = true;
	}

	private void ShowTooltip(ElementReference elementReference, string text)
	{
		TooltipService.Open(elementReference, text, new TooltipOptions());
	}

	public class GenderDisplay
	{
		public GenderEnum Gender { get; set; }
		public string Name { get; set; } = string.Empty;
	}

	/// <summary>
	/// Form state bound to the dialog. AddModify decodes the passport from PassportBase64String,
	/// expected as a data URL, and does not read Passport.
	/// </summary>
	public class AddModifyStudentModel
	{
		public string RegistrationNumber { get; set; } = string.Empty;
		public string Firstname { get; set; } = string.Empty;
		public string Surname { get; set; } = string.Empty;
		public string Othernames { get; set; } = string.Empty;
		public byte[] Passport { get; set; } = [];
		public string Filename { get; set; } = string.Empty;
		public string PassportBase64String { get; set; } = string.Empty;
		public string DirectUrl { get; set; } = string.Empty;
		public ClassId CurrentClassId { get; set; }
		public ClassArmId ClassArmId { get; set; }
		public GenderEnum Gender { get; set; }
		public StatusEnum Status { get; set; }
		public DateOnly DateOfBirth { get; set; }
	}

	/// <summary>
	/// Clearing ClassArmId stops an arm from the previous class staying selected. A class without
	/// arms gets one placeholder whose Id is ClassArmId.Empty and a disabled picker, which
	/// AddModify accepts because its arm check only applies when HasArm is true.
	/// </summary>
	private async Task ClassSelected()
	{
		var cls = await ClassDb.SelectOne(p => p.Id == _addModify.CurrentClassId);
		if (cls is not null)
		{
			var arm = cls.HasArm ? await ArmDb.Select(p => p.ClassId == _addModify.CurrentClassId) : [new() { Id = ClassArmId.Empty, Name = "Class Has No Arms" }];
			_classArms = arm;
			_addModify.ClassArmId = ClassArmId.Empty;
			_classArmDisabled = !cls.HasArm;
			await InvokeAsync(StateHasChanged);
		}
	}

	/// <summary>
	/// Checks run in a fixed order, and the first failure sends an alert and returns before
	/// anything is written.
	/// </summary>
	private async Task AddModify()
	{
		if (string.IsNullOrWhiteSpace(_addModify.Surname) || string.IsNullOrWhiteSpace(_addModify.Firstname))
		{ WeakReferenceMessenger.Default.Send(new AlertModalModel { Title = "Empty Name", Message = "Surname or Firstname cannot be empty", OkText = "Ok" }); return; }
		// A passport is required only when adding, and it must contain the "base64," marker,
		// because decoding splits on it.
		if (Id == StudentId.Empty && (string.IsNullOrWhiteSpace(_addModify.PassportBase64String) || !_addModify.PassportBase64String.Contains("base64,")))
		{ WeakReferenceMessenger.Default.Send(new AlertModalModel { Title = "Passport Required", Message = "Student Passport is required", OkText = "Ok" }); return; }
		if (_addModify.Gender is GenderEnum.Empty)
		{ WeakReferenceMessenger.Default.Send(new AlertModalModel { Title = "Gender", Message = "Select Gender", OkText = "Ok" }); return; }
		// default(DateOnly) is 0001-01-01, which is treated as no date entered.
		if (_addModify.DateOfBirth == default)
		{ WeakReferenceMessenger.Default.Send(new AlertModalModel { Title = "Added of Birth", Message = "Added of Birth cannot be empty", OkText = "Ok" }); return; }
		if (_addModify.CurrentClassId == ClassId.Empty)
		{ WeakReferenceMessenger.Default.Send(new AlertModalModel { Title = "Error", Message = "Kindly select Class", OkText = "Ok" }); return; }

		var cls = await ClassDb.SelectOne(p => p.Id == _addModify.CurrentClassId);

		// A class that cannot be found passes this check.
		if (cls is not null && cls.HasArm == true && _addModify.ClassArmId == ClassArmId.Empty)
		{ WeakReferenceMessenger.Default.Send(new AlertModalModel { Title = "Error", Message = "Class Arm must be selected", OkText = "Ok" }); return; }

		var reg = await RegDb.SelectOne(p => p.LicenseId == SessionVariables.LicenseId);
		// A registration number is required when the license has no registration record, or when
		// that record's ClassIds do not include the chosen class; otherwise it may be left blank.
		if (reg is null || !reg.ClassIds.Contains(_addModify.CurrentClassId))
		{
			if (string.IsNullOrWhiteSpace(_addModify.RegistrationNumber))
			{ WeakReferenceMessenger.Default.Send(new AlertModalModel { Title = "Reg. Number Error", Message = "Registration Number cannot be empty if Registration Number Format has been declared.", OkText = "Ok" }); return; }
		}

		if (Id == StudentId.Empty)
		{
			// The 7 added to passmark is the length of "base64,". For
			// "data:image/png;base64,iVBOR...", decoding starts at "iVBOR".
			var passmark = _addModify.PassportBase64String.IndexOf("base64,", StringComparison.Ordinal);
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
				Passport = Convert.FromBase64String(_addModify.PassportBase64String[(passmark + 7)..]),
				RegistrationNumber = _addModify.RegistrationNumber,
				LicenseId = SessionVariables.LicenseId,
				AddedBy = SessionVariables.UserId,
				CanWriteExam = false,
				Status = StatusEnum.Active,
				RegistrationDate = DateTime.UtcNow,
				LastModified = default,
				Extension = Path.GetExtension(_addModify.Filename)
			};

			// Uniqueness of the registration number is checked only when one was entered.
			var check = !string.IsNullOrWhiteSpace(_addModify.RegistrationNumber) && await StudentDb.SelectOne(p => p.RegistrationNumber == _addModify.RegistrationNumber) is not null;
			if (check) { WeakReferenceMessenger.Default.Send(new AlertModalModel { Title = "Record Exist", Message = "Registration Number exist", OkText = "Ok" }); return; }

			// The names compared here are the title-cased values, so "JOHN" in the form matches a
			// stored "John". Only records whose status has integer value 100 count.
			var record = await StudentDb.SelectOne(p => p.CurrentClassId == student.CurrentClassId && p.Surname == student.Surname && p.Firstname == student.Firstname && p.Othernames == student.Othernames && (int)p.Status == 100);
			if (record is not null)
			{ WeakReferenceMessenger.Default.Send(new AlertModalModel { Title = "Record Exist", Message = "Student with similar details exist", OkText = "Ok" }); return; }



			// Add mode leaves the dialog open and clears the form below, so another student can be
			// entered.
			_ = await TempStudentDb.Insert(student);
			// SafeFireAndForget starts synchronisation without awaiting it, so AddModify continues
			// before the upload finishes.
			Sync.SynchroniseStudents().SafeFireAndForget();
		}
		else
		{
			var vb = await StudentDb.SelectOne(p => p.Id == Id);
			if (vb is null) { WeakReferenceMessenger.Default.Send(new AlertModalModel { Title = "Not Found", Message = "Cannot get student details", OkText = "Ok" }); return; }
			byte[] vv = [];
			// Without a new upload the DTO carries an empty passport array.
			if (!string.IsNullOrWhiteSpace(_addModify.PassportBase64String))
			{
				var passmark = _addModify.PassportBase64String.IndexOf("base64,", StringComparison.Ordinal);
				vv = Convert.FromBase64String(_addModify.PassportBase64String[(passmark + 7)..]);
			}

			// MapData copies the stored record into a DTO, and the with block then overrides the
			// edited fields; properties not listed, such as Id, keep what MapData produced.
			var student = CommonLibrary.Processor.Functions.MapData<StudentDetailsModel, AddStudentDto>(vb) with
			{
				CurrentClassId = _addModify.CurrentClassId,
				ClassArmId = _addModify.ClassArmId,
				Surname = _txt.ToTitleCase(_addModify.Surname.ToLowerInvariant()),
				Firstname = _txt.ToTitleCase(_addModify.Firstname.ToLowerInvariant()),
				Gender = _addModify.Gender,
				DateOfBirth = _addModify.DateOfBirth,
				Othernames = _txt.ToTitleCase(_addModify.Othernames?.ToLowerInvariant() ?? string.Empty),
				Passport = vv,
				Extension = Path.GetExtension(_addModify.Filename),
				Status = _addModify.Status,
				RegistrationNumber = _addModify.RegistrationNumber,
				LicenseId = SessionVariables.LicenseId,
				AddedBy = SessionVariables.UserId,
				LastModified = default
			};


			await TempStudentDb.Update(student);
			Sync.SynchroniseStudents().SafeFireAndForget();
			DialogService.Close();
		}

		// Reached only after a successful insert or update, since every failure above returns
		// early.
		WeakReferenceMessenger.Default.Send(new SuccessfulActionModel { IsActionSuccessful = true });

		_addModify = new AddModifyStudentModel();

		// The picker reference may be null if the file input was not rendered.
		if (_passportPickerRef is not null)
		{
			_passportPickerRef.FileName = string.Empty;
			_passportPickerRef.FileSize = 0;
		}

		await InvokeAsync(StateHasChanged);
		WeakReferenceMessenger.Default.Send(new AlertModalModel { Title = "Successful", Message = Id == StudentId.Empty ? "Student added successfully" : "Student modified successfully", OkText = "Ok" });
	}

	private List<SchoolClassesModel> _classList = [];

	private void PassportUploadError(UploadErrorEventArgs obj)
	{
		// Only errors whose message contains "File too large" get an alert and a cleared picker;
		// any other upload error is ignored.
		if (obj.Message.Contains("File too large"))
		{ WeakReferenceMessenger.Default.Send(new AlertModalModel { Title = "Passport Size", Message = "Passport cannot be higher than 100kb", OkText = "Ok" }); _passportPickerRef.FileName = string.Empty; _passportPickerRef.FileSize = 0; }
	}

	private void RemoveUploadFile()
	{
		// Clears the stored photo link from the form, so an update saves an empty DirectUrl unless
		// a new one is set.
		_addModify.DirectUrl = string.Empty;
		StateHasChanged();
	}
}
