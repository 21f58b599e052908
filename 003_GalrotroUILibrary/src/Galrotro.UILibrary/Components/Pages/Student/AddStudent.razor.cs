/*
 * A code-built Blazor page that shows the students of the current license in a Radzen grid, read
 * from local storage. The grid can be narrowed by class, arm, subject or search text. Every query
 * path rebuilds or reuses the shared _expression predicate together with _skip and _pageSize. Each
 * one loads a single page through StudentDb.Select and the matching ids through StudentDb.Include,
 * and those ids supply row numbers and the pager count. Startup registers a messenger handler,
 * starts a background student sync, loads classes and arms, then runs the first query. Rows can be
 * added or modified through a dialog, deleted on the server and then locally, and the list can be
 * exported to a PDF preview.
 */
using System.Linq.Expressions;
using AsyncAwaitBestPractices;
using Galrotro.UILibrary.Components.AAAComponent;
using Galrotro.UILibrary.Components.MiniComponent;
using Galrotro.UILibrary.Processors;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Models;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Student;

/// <summary>
/// Students page, available only to signed-in users. The Dispose method below removes every
/// messenger registration made in OnInitializedAsync.
/// </summary>
[Authorize]
[Route("/Students/AddStudent")]
public class AddStudent : ComponentBase, IDisposable
{
	// A page left behind stops hearing the saves of other pages.
	public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);

	[Inject] private UserLocalData SessionVariables { get; set; } = null!;
	[Inject] private ILocalDataAccess<ClassArmsModel> ArmDb { get; set; } = default!;
	[Inject] private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; } = default!;
	[Inject] private ILocalDataAccess<StudentDetailsModel> StudentDb { get; set; } = default!;
	[Inject] private ILocalDataAccess<StudentSubjectModel> StudentSubjectDb { get; set; } = default!;
	[Inject] private IHttpClientService HttpClient { get; set; } = default!;
	[Inject] private IClientServerSynchronise Sync { get; set; } = default!;
	[Inject] private IClientServerSynchronization Sync2 { get; set; } = default!;
	[Inject] private DialogService DialogService { get; set; } = default!;
	[Inject] private ContextMenuService ContextMenuService { get; set; } = default!;
	[Inject] private IJSRuntime Javascript { get; set; } = default!;

	/// <summary>
	/// Holds only the rows of the current page, as returned by StudentDb.Select with _skip and
	/// _pageSize.
	/// </summary>
	private IList<StudentDetailsModel> _studentList = new List<StudentDetailsModel>();
	private RadzenDataGrid<StudentDetailsModel> studentGrid = default!;
	/// <summary>
	/// Ids of all students matching _expression, capped at 5,000. They drive the "#" column and
	/// _count, which the pager uses.
	/// </summary>
	private List<StudentId> _studentIds = [];
	/// <summary>
	/// Zero until OnInitializedAsync sets it to 5 before the first query. After that only
	/// PageSizeChanged changes it.
	/// </summary>
	private int _pageSize;
	private int _count;
	private bool _showColumnPicker;
	private List<SchoolClassesModel> _classes = [];
	private List<ClassArmsModel> _allClassesArm = [];
	/// <summary>
	/// Backing fields for the header filters. Empty ids mean no filter on that field in
	/// QueryStudent and SearchBox.
	/// </summary>
	private ClassId _selectedClassId;
	private ClassArmId _selectedArmId;
	private SubjectId _selectedSubject;
	private bool _isTeacher;
	private bool _isClassTeacher;
	private bool _viewAllStudent;

	/// <summary>
	/// Each filter setter stores the value first and then starts QueryStudent without awaiting it.
	/// The query reads the backing fields, so the assignment must come before the call. The
	/// header's change callbacks reach these setters.
	/// </summary>
	private ClassId SelectedClass
	{
		get => _selectedClassId;
		set
		{
			_selectedClassId = value;
			QueryStudent().SafeFireAndForget();
		}
	}
	private ClassArmId SelectedArmId
	{
		get => _selectedArmId;
		set
		{
			_selectedArmId = value;
			QueryStudent().SafeFireAndForget();
		}
	}
	private SubjectId SelectedSubject
	{
		get => _selectedSubject;
		set
		{
			_selectedSubject = value;
			QueryStudent().SafeFireAndForget();
		}
	}
	/// <summary>
	/// Shared predicate for every grid fetch. QueryStudent and SearchBox rebuild it, while
	/// PageChanged, Add and the messenger handler reuse it as it stands.
	/// </summary>
	private Expression<Func<StudentDetailsModel, bool>> _expression = default!;
	/// <summary>
	/// Offset of the current page, set by PageChanged and reset to 0 by every path that rebuilds
	/// the filter or changes page size.
	/// </summary>
	private int _skip = 0;
	private bool _isGridLoading;

	/// <summary>
	/// Page title plus a fieldset. The fieldset body is delegated to BuildFieldsetContent. The
	/// sequence numbers are fixed per call site so Blazor can diff renders.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<PageTitle>(0);
		builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Student List")));
		builder.CloseComponent();

		builder.OpenComponent<RadzenFieldset>(3);
		builder.AddAttribute(4, "Text", "Student List");
		builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildFieldsetContent);
		builder.CloseComponent();
	}

	/// <summary>
	/// The Add button and its divider render only for users holding the AddStudent role. An empty
	/// StudentId puts the dialog into add mode.
	/// </summary>
	private void BuildFieldsetContent(RenderTreeBuilder builder)
	{
		if (SessionVariables.Roles().Contains(ApplicationRoles.Roles.AddStudent))
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "col-lg-12 p-1");
			builder.OpenComponent<RadzenButton>(2);
			builder.AddAttribute(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, _ => Add(StudentId.Empty)));
			builder.AddAttribute(4, "Text", "Add Student");
			builder.AddAttribute(5, "ButtonStyle", ButtonStyle.Secondary);
			builder.AddAttribute(6, "Icon", "add_circle");
			builder.AddAttribute(7, "ButtonType", ButtonType.Button);
			builder.AddAttribute(8, "Shade", Shade.Default);
			builder.AddAttribute(9, "Variant", Variant.Filled);
			builder.CloseComponent();
			builder.CloseElement();
			builder.AddMarkupContent(10, "<hr class=\"mb-2\">");
		}

		// The grid's own paging is turned off, so the separate PagerComponent below drives paging.
		// The grid simply displays whatever page is in _studentList.
		builder.OpenComponent<RadzenDataGrid<StudentDetailsModel>>(11);
		builder.AddAttribute(12, "AllowFiltering", true);
		builder.AddAttribute(13, "FilterPopupRenderMode", PopupRenderMode.Initial);
		builder.AddAttribute(14, "AllowPaging", false);
		builder.AddAttribute(15, "PageSize", _pageSize);
		builder.AddAttribute(16, "PagerAlwaysVisible", false);
		builder.AddAttribute(17, "AllowSorting", true);
		// Bound to _isGridLoading, which every query path sets true before loading and false
		// after, followed by a re-render.
		builder.AddAttribute(18, "IsLoading", _isGridLoading);
		builder.AddAttribute(19, "Data", (IEnumerable<StudentDetailsModel>)_studentList);
		builder.AddAttribute(20, "ColumnWidth", "200px");
		builder.AddAttribute(21, "AllowAlternatingRows", true);
		// Column picking is turned on only for wide screens, by OnAfterRenderAsync.
		builder.AddAttribute(22, "AllowColumnPicking", _showColumnPicker);
		builder.AddAttribute(23, "AllowColumnReorder", true);
		builder.AddAttribute(24, "AllowPickAllColumns", _showColumnPicker);
		builder.AddAttribute(25, "CellContextMenu", EventCallback.Factory.Create<DataGridCellMouseEventArgs<StudentDetailsModel>>(this, RowRightClick));
		builder.AddAttribute(26, "ShowEmptyMessage", true);
		builder.AddAttribute(27, "EmptyText", "No records to display.");
		builder.AddAttribute(28, "EmptyTemplate", (RenderFragment)(empty => empty.AddMarkupContent(0,
			"<p style=\"color: lightgrey; font-size: 20px; text-align: center; margin: 2rem;\">\r\n                No records to display.\r\n            </p>")));
		builder.AddAttribute(29, "HeaderTemplate", (RenderFragment)BuildGridHeader);
		builder.AddAttribute(30, "Columns", (RenderFragment)BuildGridColumns);
		// Keeps a reference to the rendered grid instance in studentGrid.
		builder.AddComponentReferenceCapture(31, grid => studentGrid = (RadzenDataGrid<StudentDetailsModel>)grid);
		builder.CloseComponent();

		// External pager: _count gives the total, and PageChanged or PageSizeChanged reload
		// _studentList when the user navigates.
		builder.OpenComponent<PagerComponent>(32);
		builder.AddAttribute(33, "PageSize", _pageSize);
		builder.AddAttribute(34, "Count", _count);
		builder.AddAttribute(35, "PageChanged", EventCallback.Factory.Create<PagerEventArgs>(this, PageChanged));
		builder.AddAttribute(36, "PageSizeChanged", EventCallback.Factory.Create<int>(this, PageSizeChanged));
		builder.CloseComponent();
	}

	/// <summary>
	/// Header filters are bound two ways. Each value is passed down, and its Changed callback
	/// assigns the matching property, whose setter re-queries. The three role flags come from
	/// LoadClass.
	/// </summary>
	private void BuildGridHeader(RenderTreeBuilder builder)
	{
		builder.OpenComponent<DatagridHeaderComponent>(0);
		builder.AddAttribute(1, "ShowClass", true);
		builder.AddAttribute(2, "ShowSubject", true);
		builder.AddAttribute(3, "ShowPdfExport", true);
		builder.AddAttribute(4, "ShowExcelExport", true);
		builder.AddAttribute(5, "ShowClassArm", true);
		builder.AddAttribute(6, "ExportChanged", EventCallback.Factory.Create<ExportTypeEnum>(this, Export));
		builder.AddAttribute(7, "IsTeacherSubject", _isTeacher);
		builder.AddAttribute(8, "IsClassTeacher", _isClassTeacher);
		builder.AddAttribute(9, "ViewAllStudent", _viewAllStudent);
		builder.AddAttribute(10, "SelectAllClass", true);
		builder.AddAttribute(11, "SelectAllArms", true);
		builder.AddAttribute(12, "SelectAllSubjects", true);
		builder.AddAttribute(13, "ShowSearchBox", true);
		builder.AddAttribute(14, "SearchTextChanged", EventCallback.Factory.Create<string>(this, SearchBox));
		builder.AddAttribute(15, "SearchBoxPlaceHolder", "Search student ...");
		builder.AddAttribute(16, "Style", "width: 100%;");
		builder.AddAttribute(17, "SelectedArm", SelectedArmId);
		builder.AddAttribute(18, "SelectedArmChanged", EventCallback.Factory.Create<ClassArmId>(this, value => SelectedArmId = value));
		builder.AddAttribute(19, "Class", SelectedClass);
		builder.AddAttribute(20, "ClassChanged", EventCallback.Factory.Create<ClassId>(this, value => SelectedClass = value));
		builder.AddAttribute(21, "Subject", SelectedSubject);
		builder.AddAttribute(22, "SubjectChanged", EventCallback.Factory.Create<SubjectId>(this, value => SelectedSubject = value));
		builder.CloseComponent();
	}

	/// <summary>
	/// Column definitions. Only plain text columns use Property binding; the others render through
	/// templates.
	/// </summary>
	private void BuildGridColumns(RenderTreeBuilder builder)
	{
		builder.OpenComponent<RadzenDataGridColumn<StudentDetailsModel>>(0);
		builder.AddAttribute(1, "Title", "#");
		builder.AddAttribute(2, "Width", "80px");
		builder.AddAttribute(3, "Sortable", false);
		builder.AddAttribute(4, "Filterable", false);
		builder.AddAttribute(5, "Groupable", false);
		builder.AddAttribute(6, "Reorderable", false);
		// Row number is the student's position in _studentIds plus one. For example, an id at
		// index 2 shows 3, and an id missing from the list gives FindIndex -1 and so shows 0.
		builder.AddAttribute(7, "Template", (RenderFragment<StudentDetailsModel>)(data => row =>
			row.AddContent(0, _studentIds.FindIndex(p => p == data.Id) + 1)));
		builder.CloseComponent();

		builder.OpenComponent<RadzenDataGridColumn<StudentDetailsModel>>(8);
		builder.AddAttribute(9, "Title", "Passport");
		builder.AddAttribute(10, "Width", "100px");
		builder.AddAttribute(11, "Sortable", false);
		builder.AddAttribute(12, "Filterable", false);
		builder.AddAttribute(13, "Groupable", false);
		builder.AddAttribute(14, "Reorderable", false);
		// Each row shows a StudentPassport component fed with the student id and DirectUrl, with
		// UseLocalPassport set.
		builder.AddAttribute(15, "Template", (RenderFragment<StudentDetailsModel>)(s => row =>
		{
			row.OpenComponent<StudentPassport>(0);
			row.AddAttribute(1, "UseLocalPassport", true);
			row.AddAttribute(2, "StudentId", s.Id);
			row.AddAttribute(3, "DirectUrl", s.DirectUrl);
			row.CloseComponent();
		}));
		builder.CloseComponent();

		builder.OpenComponent<RadzenDataGridColumn<StudentDetailsModel>>(16);
		builder.AddAttribute(17, "Property", "RegistrationNumber");
		builder.AddAttribute(18, "Title", "Reg. No.");
		builder.AddAttribute(19, "WhiteSpace", WhiteSpace.Wrap);
		builder.CloseComponent();

		builder.OpenComponent<RadzenDataGridColumn<StudentDetailsModel>>(20);
		builder.AddAttribute(21, "Property", "Surname");
		builder.AddAttribute(22, "Title", "Surname");
		builder.AddAttribute(23, "WhiteSpace", WhiteSpace.Wrap);
		builder.CloseComponent();

		builder.OpenComponent<RadzenDataGridColumn<StudentDetailsModel>>(24);
		builder.AddAttribute(25, "Property", "Firstname");
		builder.AddAttribute(26, "Title", "Firstname");
		builder.AddAttribute(27, "WhiteSpace", WhiteSpace.Wrap);
		builder.CloseComponent();

		builder.OpenComponent<RadzenDataGridColumn<StudentDetailsModel>>(28);
		builder.AddAttribute(29, "Property", "Othernames");
		builder.AddAttribute(30, "Title", "Othernames");
		builder.AddAttribute(31, "WhiteSpace", WhiteSpace.Wrap);
		builder.CloseComponent();

		builder.OpenComponent<RadzenDataGridColumn<StudentDetailsModel>>(32);
		builder.AddAttribute(33, "Title", "Gender");
		builder.AddAttribute(34, "Sortable", false);
		builder.AddAttribute(35, "Filterable", false);
		builder.AddAttribute(36, "Groupable", false);
		builder.AddAttribute(37, "Reorderable", false);
		builder.AddAttribute(38, "Width", "100px");
		builder.AddAttribute(39, "WhiteSpace", WhiteSpace.Wrap);
		builder.AddAttribute(40, "Template", (RenderFragment<StudentDetailsModel>)(student => row =>
			row.AddContent(0, EnumDisplayExtensions.DisplayName(student.Gender))));
		builder.CloseComponent();

		builder.OpenComponent<RadzenDataGridColumn<StudentDetailsModel>>(41);
		builder.AddAttribute(42, "Title", "Date of Birth");
		builder.AddAttribute(43, "Sortable", false);
		builder.AddAttribute(44, "Filterable", false);
		builder.AddAttribute(45, "Groupable", false);
		builder.AddAttribute(46, "Reorderable", false);
		builder.AddAttribute(47, "WhiteSpace", WhiteSpace.Wrap);
		// Date of birth is rendered with the "R" standard format string.
		builder.AddAttribute(48, "Template", (RenderFragment<StudentDetailsModel>)(student => row =>
			row.AddContent(0, student.DateOfBirth.ToString("R"))));
		builder.CloseComponent();

		// Class and Arm names are looked up in the lists loaded at startup. When no entry matches,
		// the cell is an empty string.
		builder.OpenComponent<RadzenDataGridColumn<StudentDetailsModel>>(49);
		builder.AddAttribute(50, "Title", "Class");
		builder.AddAttribute(51, "Template", (RenderFragment<StudentDetailsModel>)(student => row =>
			row.AddContent(0, _classes.FirstOrDefault(p => p.Id == student.CurrentClassId)?.ClassName ?? string.Empty)));
		builder.CloseComponent();

		builder.OpenComponent<RadzenDataGridColumn<StudentDetailsModel>>(52);
		builder.AddAttribute(53, "Title", "Arm");
		builder.AddAttribute(54, "Template", (RenderFragment<StudentDetailsModel>)(student => row =>
			row.AddContent(0, _allClassesArm.FirstOrDefault(p => p.Id == student.ClassArmId)?.Name ?? string.Empty)));
		builder.CloseComponent();

		// Write Exam and Status columns appear only for users with the ViewAllStudent role.
		if (SessionVariables.Roles().Contains(ApplicationRoles.Roles.ViewAllStudent))
		{
			builder.OpenComponent<RadzenDataGridColumn<StudentDetailsModel>>(55);
			builder.AddAttribute(56, "Title", "Write Exam");
			builder.AddAttribute(57, "Width", "120px");
			builder.AddAttribute(58, "Sortable", false);
			builder.AddAttribute(59, "Filterable", false);
			builder.AddAttribute(60, "Groupable", false);
			builder.AddAttribute(61, "Reorderable", false);
			builder.AddAttribute(62, "Template", (RenderFragment<StudentDetailsModel>)(student => row =>
				row.AddContent(0, student.CanWriteExam ? "Yes" : "No")));
			builder.CloseComponent();

			builder.OpenComponent<RadzenDataGridColumn<StudentDetailsModel>>(63);
			builder.AddAttribute(64, "Title", "Status");
			builder.AddAttribute(65, "Width", "120px");
			builder.AddAttribute(66, "Sortable", false);
			builder.AddAttribute(67, "Filterable", false);
			builder.AddAttribute(68, "Groupable", false);
			builder.AddAttribute(69, "Reorderable", false);
			builder.AddAttribute(70, "Template", (RenderFragment<StudentDetailsModel>)(student => row =>
				row.AddContent(0, EnumDisplayExtensions.DisplayName(student.Status))));
			builder.CloseComponent();
		}

		// A LastModified equal to the default DateTimeOffset counts as never synced and shows
		// "No". Any other value is converted to local time, for example "Mon 05 Feb, 24 03:10 PM".
		builder.OpenComponent<RadzenDataGridColumn<StudentDetailsModel>>(71);
		builder.AddAttribute(72, "Title", "Last Sync");
		builder.AddAttribute(73, "Template", (RenderFragment<StudentDetailsModel>)(student => row =>
			row.AddContent(0, student.LastModified != default(DateTimeOffset)
				? $"{student.LastModified.ToLocalTime():ddd dd MMM, yy hh:mm tt}"
				: "No")));
		builder.CloseComponent();
	}

	/// <summary>
	/// Loads the page at the pager's offset with the existing predicate and page size. The total
	/// count and row-number ids are left unchanged.
	/// </summary>
	private async Task PageChanged(PagerEventArgs obj)
	{
		_isGridLoading = true;
		_skip = obj.Skip;

		_studentList = await StudentDb.Select(_expression, _skip, _pageSize);

		_isGridLoading = false;
		await InvokeAsync(StateHasChanged);
	}

	/// <summary>
	/// Derives header flags from the session roles. The class teacher and subject teacher flags
	/// stay false for the admin user even when the role is held. Then loads up to 5,000 classes of
	/// the current license for the filter and the Class column.
	/// </summary>
	private async Task LoadClass()
	{
		if (SessionVariables.Roles().Contains(ApplicationRoles.Roles.ClassTeacher)
			&& SessionVariables.UserId != SessionVariables.AdminId)
		{
			_isClassTeacher = true;
		}
		if (SessionVariables.Roles().Contains(ApplicationRoles.Roles.SubjectTeacher)
			&& SessionVariables.UserId != SessionVariables.AdminId)
		{
			_isTeacher = true;
		}

		if (SessionVariables.Roles().Any(p => p is ApplicationRoles.Roles.ViewAllStudent or ApplicationRoles.Roles.SuperUser))
		{
			_viewAllStudent = true;
		}

		_classes = await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId, 0, 5_000);
	}
	/// <summary>
	/// On the first render only, asks the browser for its size through the "getDimensions" script.
	/// Widths above 1600 turn on column picking, so 1920 enables it and 1366 does not. A re-render
	/// is requested only when the flag actually changes.
	/// </summary>
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (firstRender)
		{
			var dimension = await Javascript.InvokeAsync<BrowserDimension>("getDimensions");

			var screenSize = dimension.Width > 1600;
			if (_showColumnPicker != screenSize)
			{
				_showColumnPicker = screenSize;
				StateHasChanged();
			}
		}
	}
	/// <summary>
	/// The guard prevents a second registration if initialisation runs again for the same instance.
	/// A registration is released only by Dispose.
	/// </summary>
	protected override async Task OnInitializedAsync()
	{
		if (!WeakReferenceMessenger.Default.IsRegistered<SuccessfulActionModel>(this))
		{
			// After any successful action announced elsewhere, reloads the current page and
			// recomputes the matching ids and count with the current predicate. Messages reporting
			// failure are ignored.
			WeakReferenceMessenger.Default.Register<SuccessfulActionModel>(this, async (recipient, message) =>
			{
				if (!message.IsActionSuccessful)
					return;

				_isGridLoading = true;
				_studentList = await StudentDb.Select(_expression, _skip, _pageSize);

				var includes = Functions.GetIncludes<StudentDetailsModel>(p => p.Id);

				var allStudents = await StudentDb.Include(_expression, includes, 0, 5_000);
				_studentIds = allStudents.Select(p => p.Id).ToList();
				_count = _studentIds.Count;
				_isGridLoading = false;

				await InvokeAsync(StateHasChanged);
			});
		}

		// sync
		Sync2.SynchroniseStudents()
			.SafeFireAndForget();

		// Page size must be set before QueryStudent, otherwise the first fetch would request zero
		// rows.
		_pageSize = 5;

		// Classes and arms load before the first query so the Class and Arm columns can resolve
		// names on the first render.
		await LoadClass();
		// Load arm
		_allClassesArm = await ArmDb.Select(p => p.LicenseId == SessionVariables.LicenseId, 0, 5_000);

		await QueryStudent();
	}
	/// <summary>
	/// Rebuilds the predicate from scratch, starting with the license filter. A set class or arm is
	/// ANDed in, and a set subject adds a further id restriction. Then it returns to the first
	/// page, loads it, and refreshes the ids and count.
	/// </summary>
	private async Task QueryStudent()
	{
		_isGridLoading = true;

		Expression<Func<StudentDetailsModel, bool>> arg = p => p.LicenseId == SessionVariables.LicenseId;
		_expression = arg;

		if (_selectedClassId != ClassId.Empty)
		{
			_expression = ExpressionPredicateBuilder.AndAlso(_expression, p => p.CurrentClassId == _selectedClassId);
		}
		if (_selectedArmId != ClassArmId.Empty)
		{
			_expression = ExpressionPredicateBuilder.AndAlso(_expression, p => p.ClassArmId == _selectedArmId);
		}
		if (_selectedSubject != SubjectId.Empty)
		{
			// Reads up to 5,000 student-subject records for the session's current session and term
			// and the selected class whose subject list contains the chosen subject. The predicate
			// is then limited to those students' ids.
			var selectedSubjectStudents = await StudentSubjectDb
				.Select(p => p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId
					&& p.ClassId == _selectedClassId && p.SubjectList.Contains(_selectedSubject), 0, 5_000);

			var studentIds = selectedSubjectStudents.Select(p => p.StudentId).ToList();
			_expression = ExpressionPredicateBuilder.AndAlso(_expression, p => studentIds.Any(q => q == p.Id));
		}

		// The filter may have changed, so the old offset could point past the new result. The page
		// always restarts at 0.
		_skip = 0;
		_studentList = await StudentDb.Select(_expression, _skip, _pageSize);

		// Include is given only the Id member, and the 5,000 cap below also caps _count.
		var includes = Functions.GetIncludes<StudentDetailsModel>(p => p.Id);

		// Get to know the count of student
		var allStudents = await StudentDb.Include(_expression, includes, 0, 5_000);
		_studentIds = allStudents.Select(p => p.Id).ToList();
		_count = _studentIds.Count;

		_isGridLoading = false;
		await InvokeAsync(StateHasChanged);
	}
	/// <summary>
	/// An empty id opens the dialog titled "Add Student"; any other id opens "Modify Student" for
	/// that student. The dialog is awaited until closed, and then only the current page is reloaded
	/// with the existing predicate.
	/// </summary>
	private async Task Add(StudentId id)
	{
		await DialogService.OpenAsync<AddModifyStudentDialog>((id == StudentId.Empty ? "Add" : "Modify") + " Student",
			new Dictionary<string, object>
			{
				{ "Id", id }
			}, new DialogOptions
			{
				Resizable = true,
				Draggable = true,
				Width = "70%",
				CloseDialogOnEsc = true,
				CloseDialogOnOverlayClick = false,
			});

		_studentList = await StudentDb.Select(_expression, _skip, _pageSize);
		await InvokeAsync(StateHasChanged);
	}
	/// <summary>
	/// Builds the context menu from roles: value 2 is Modify for ModifyStudent and value 3 is
	/// Delete for RemoveStudent. The menu opens even when neither role adds an item.
	/// </summary>
	private void RowRightClick(DataGridCellMouseEventArgs<StudentDetailsModel> obj)
	{
		var contextMenu = new List<ContextMenuItem>();

		if (SessionVariables.Roles().Contains(ApplicationRoles.Roles.ModifyStudent))
		{
			contextMenu.Add(new()
			{
				Text = "Modify",
				Value = 2,
				Icon = "edit"
			});
		}

		if (SessionVariables.Roles().Contains(ApplicationRoles.Roles.RemoveStudent))
		{
			contextMenu.Add(new()
			{
				Text = "Delete",
				Value = 3,
				Icon = "delete"
			});
		}

		ContextMenuService.Open(obj, contextMenu, e => OnMenuItemClicked(e).SafeFireAndForget());

		// Handles the chosen item for the row captured in obj. It runs without being awaited
		// through SafeFireAndForget.
		async Task OnMenuItemClicked(MenuItemEventArgs e)
		{
			if ((int)e.Value is 2) // Modify
			{
				await Add(obj.Data.Id);
				return;
			}

			if ((int)e.Value is 3) // Delete
			{
				// The confirmation text includes the student's full name, HTML-encoded before
				// being embedded in the bold markup. Only an explicit true continues; false or
				// null from a dismissed dialog returns.
				var resizeOptions = await DialogService.Confirm(
					Galrotro.UILibrary.Processors.GetRf.Rf($"Do you wish to delete <b>{System.Net.WebUtility.HtmlEncode(obj.Data.Fullname())}</b>?")
					, "Delete Student"
					, new ConfirmOptions
					{
						Resizable = false,
						Draggable = false,
						CancelButtonText = "No",
						OkButtonText = "Delete",
						CloseDialogOnEsc = true,
						CloseDialogOnOverlayClick = true,
						ShowClose = true,
						ShowTitle = true,
					});

				// Return if it is not confirmed
				if (resizeOptions is not true)
					return;

				// The server delete is abandoned after two minutes.
				var token = new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;

				ShowLoader(true);
				var result = await HttpClient.HttpClientDelete<QueryMessage, StudentId>(obj.Data.Id, "Student", "Delete", token);

				// A null result is shown as a connection error. A non-success status shows the
				// server's message as a warning.
				if (result is null)
				{
					WeakReferenceMessenger.Default.Send(new AlertDisplayModel
					{
						AllowClose = false,
						AlertStyle = AlertStyle.Info,
						Variant = Variant.Filled,
						Message = "Error connecting to server"
					});
				}
				else if (result.StatusCode is QueryMessage.Status.Success)
				{
					// On success the student is removed from local storage, and a background sync
					// is started. QueryStudent then rebuilds the list, which also sends the grid
					// back to page one.
					await StudentDb.Delete(p => p.Id == obj.Data.Id);
					Sync2.SynchroniseStudents().SafeFireAndForget();

					WeakReferenceMessenger.Default.Send(new AlertDisplayModel
					{
						AllowClose = false,
						AlertStyle = AlertStyle.Success,
						Variant = Variant.Filled,
						Message = result.Message
					});

					await QueryStudent();
					await InvokeAsync(StateHasChanged);
				}
				else
				{
					WeakReferenceMessenger.Default.Send(new AlertDisplayModel
					{
						AllowClose = false,
						AlertStyle = AlertStyle.Warning,
						Variant = Variant.Filled,
						Message = result.Message
					});
				}

				// Hides the loader after whichever of the three result branches ran.
				ShowLoader(false);
			}
		}
	}
	/// <summary>
	/// Loader visibility is broadcast as a messenger message rather than set on this page.
	/// </summary>
	private void ShowLoader(bool show)
	{
		WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = show });
	}
	/// <summary>
	/// Only the PDF option is acted on; other export types do nothing. The selected class, arm and
	/// subject form the request path, the export may take up to ten minutes, and a blank filename
	/// shows an error alert.
	/// </summary>
	private async Task Export(ExportTypeEnum type)
	{
		if (type == ExportTypeEnum.DownloadPdf)
		{
			ShowLoader(true);

			var token = new CancellationTokenSource(TimeSpan.FromMinutes(10)).Token;

			var filename = await HttpClient.ExporterGetToFile(
				$"{SelectedClass}/{SelectedArmId}/{SelectedSubject}/pdf", "ExportReport"
				, "StudentListTemplate", token);

			if (string.IsNullOrWhiteSpace(filename))
			{
				WeakReferenceMessenger.Default.Send(new AlertDisplayModel { Message = "Error Exporting Student Details" });
				ShowLoader(false);
				return;
			}
			ShowLoader(false);

			// The downloaded local file is shown in a PdfViewerComponent dialog that can be closed
			// only by its close button.
			await DialogService.OpenAsync<PdfViewerComponent>("Preview Pdf",
				new Dictionary<string, object>
				{
					{ "Filename",  filename },
					{ "IsLocal", true },
				},
				new DialogOptions
				{
					Resizable = false,
					Draggable = true,
					CloseDialogOnEsc = false,
					CloseDialogOnOverlayClick = false,
					ShowClose = true,
					ShowTitle = true,
					Style = "width: 80%; height: 90%"
				});
		}
	}
	/// <summary>
	/// A new page size returns to the first page, because the old offset may not line up with the
	/// new size. It reloads the page and recomputes the ids and count with the current predicate.
	/// </summary>
	private async Task PageSizeChanged(int size)
	{
		_isGridLoading = true;
		_pageSize = size;
		_skip = 0;

		_studentList = await StudentDb.Select(_expression, _skip, _pageSize);

		var includes = Functions.GetIncludes<StudentDetailsModel>(p => p.Id);
		// Get to know the count of student
		var allStudents = await StudentDb.Include(_expression, includes, 0, 5_000);
		_studentIds = allStudents.Select(p => p.Id).ToList();
		_count = _studentIds.Count;

		_isGridLoading = false;
		await InvokeAsync(StateHasChanged);
	}
	/// <summary>
	/// A blank search falls back to QueryStudent, which restores the license, class, arm and
	/// subject filters.
	/// </summary>
	private async Task SearchBox(string search)
	{
		if (string.IsNullOrWhiteSpace(search))
		{
			await QueryStudent();
			await InvokeAsync(StateHasChanged);
			return;
		}

		_isGridLoading = true;
		// The predicate starts from the search text alone, matched by Contains against first name,
		// surname, other names and registration number. Only the class and arm conditions are
		// added to it.
		_expression = p =>
			p.Firstname.Contains(search)
			|| p.Surname.Contains(search)
			|| p.Othernames.Contains(search)
			|| p.RegistrationNumber.Contains(search);

		if (_selectedClassId != ClassId.Empty)
		{
			_expression = ExpressionPredicateBuilder.AndAlso(_expression, p => p.CurrentClassId == _selectedClassId);
		}
		if (_selectedArmId != ClassArmId.Empty)
		{
			_expression = ExpressionPredicateBuilder.AndAlso(_expression, p => p.ClassArmId == _selectedArmId);
		}

		// Loads the first page directly with offset 0. _skip is set to match further down so later
		// pager moves start from the right place.
		_studentList = await StudentDb.Select(_expression, 0, _pageSize);

		var includes = Functions.GetIncludes<StudentDetailsModel>(p => p.Id);
		// Get to know the count of student
		var allStudents = await StudentDb.Include(_expression, includes, 0, 5_000);
		_studentIds = allStudents.Select(p => p.Id).ToList();
		_count = _studentIds.Count;

		_skip = 0;

		_isGridLoading = false;
		await InvokeAsync(StateHasChanged);
	}
}
