/*
 * Shows a chosen class's affective psychomotor records for the current session and term that
 * already carry a principal's remark, in a Radzen grid with passport, name, class, arm, both
 * remarks and last sync. On start it subscribes to success messages, counts unsynced records,
 * deletes local records that lack a class teacher remark, loads classes and arms, and starts
 * background syncs. Choosing a class reloads the rows and counts the records still awaiting a
 * principal remark, which gates the Post Remark button. That button and the row context menu both
 * open the remark dialog. A later success message triggers a psychomotor sync and a reload.
 */
using System.Linq.Expressions;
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
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Teacher;

/// <summary>
/// Together with the route below, this page renders only for an authorized user at
/// /Teacher/PrincipalRemark.
/// </summary>
[Authorize]
[Route("/Teacher/PrincipalRemark")]
public class PrincipalRemark : ComponentBase, IDisposable
{
	// A page left behind stops hearing the saves of other pages.
	public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);

	/// <summary>
	/// Supplies the LicenseId, SessionId and TermId that scope the queries below.
	/// </summary>
	[Inject] private UserLocalData SessionVariables { get; set; }
	[Inject] private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; }
	[Inject] private ILocalDataAccess<AffectivePsychMotorModel> PsychomotorDb { get; set; }
	[Inject] private DialogService DialogService { get; set; }
	[Inject] private ContextMenuService ContextMenuService { get; set; }
	[Inject] private ILocalDataAccess<StudentDetailsModel> StudentDb { get; set; }
	[Inject] private ILocalDataAccess<StudentAssessmentModel> AssessmentDb { get; set; }
	[Inject] private ILocalDataAccess<ClassArmsModel> ArmsDb { get; set; }
	[Inject] private ILocalDataAccess<StudentSubjectModel> StudentSubjectDb { get; set; }
	[Inject] private IClientServerSynchronise Sync { get; set; }

	private RadzenDataGrid<AffectivePsychMotorModel> _psychomotorGrid;
	/// <summary>
	/// Stays ClassId.Empty until the dropdown changes, and while empty the Post Remark button is
	/// disabled.
	/// </summary>
	private ClassId _selectedClassId;
	/// <summary>
	/// Counts the selected class's records for this session and term whose principal comment is
	/// blank; zero disables Post Remark.
	/// </summary>
	private long _assessmentCount;
	/// <summary>
	/// Counts every local psychomotor record, of any class, whose LastModified is still the default
	/// value; the refresh button shows only while this is above zero.
	/// </summary>
	private long _psychomotorNotSendCount;
	private bool _isLoading;

	/// <summary>
	/// Holds only rows that have a principal comment; the # column also numbers rows by their
	/// position here.
	/// </summary>
	private List<AffectivePsychMotorModel> _psychomotorList = new List<AffectivePsychMotorModel>();
	private List<SchoolClassesModel> _classes = new List<SchoolClassesModel>();
	private List<ClassArmsModel> _armList = new List<ClassArmsModel>();
	/// <summary>
	/// Students whose CurrentClassId is the selected class, used to look up names and arms; empty
	/// until a class is picked.
	/// </summary>
	private List<StudentDetailsModel> _allClassStudents = new List<StudentDetailsModel>();

	public PrincipalRemark()
	{
		
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<PageTitle>(0);
		builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Principal's Remarks")));
		builder.CloseComponent();

		builder.OpenComponent<RadzenFieldset>(4);
		builder.AddAttribute(5, "Text", "Affective Psychomotor");
		builder.AddAttribute(6, "ChildContent", (RenderFragment)(fieldset =>
		{
			fieldset.OpenComponent<RadzenDataGrid<AffectivePsychMotorModel>>(7);
			fieldset.AddAttribute(8, "AllowFiltering", true);
			fieldset.AddAttribute(9, "FilterPopupRenderMode", PopupRenderMode.Initial);
			fieldset.AddAttribute(10, "AllowPaging", true);
			fieldset.AddAttribute(11, "PageSizeOptions", (IEnumerable<int>)new int[] { 5, 10, 15, 20, 30, 50 });
			fieldset.AddAttribute(12, "AllowSorting", true);
			fieldset.AddAttribute(13, "Data", (IEnumerable<AffectivePsychMotorModel>)_psychomotorList);
			fieldset.AddAttribute(14, "IsLoading", _isLoading);
			fieldset.AddAttribute(15, "ColumnWidth", "200px");
			fieldset.AddAttribute(16, "AllowAlternatingRows", true);
			fieldset.AddAttribute(17, "CellContextMenu", EventCallback.Factory.Create<DataGridCellMouseEventArgs<AffectivePsychMotorModel>>(this, RowRightClick));
			fieldset.AddAttribute(18, "ShowEmptyMessage", true);
			fieldset.AddAttribute(19, "EmptyText", "No records to display.");
			fieldset.AddAttribute(20, "EmptyTemplate", (RenderFragment)(empty =>
				empty.AddMarkupContent(21, "<p style=\"color: lightgrey; font-size: 24px; text-align: center; margin: 2rem;\">No records to display.</p>")));
			fieldset.AddAttribute(22, "HeaderTemplate", (RenderFragment)(header =>
			{
				header.OpenComponent<RadzenRow>(23);
				header.AddAttribute(24, "Style", "width: 100vw");
				header.AddAttribute(25, "ChildContent", (RenderFragment)(row =>
				{
					row.OpenComponent<RadzenColumn>(26);
					row.AddAttribute(27, "Size", (int?)6);
					row.AddAttribute(28, "ChildContent", (RenderFragment)(column =>
					{
						column.OpenComponent<RadzenDropDown<ClassId>>(29);
						column.AddAttribute(30, "Data", (IEnumerable<SchoolClassesModel>)_classes);
						column.AddAttribute(31, "Name", "ClassSelector");
						column.AddAttribute(32, "TextProperty", "ClassName");
						column.AddAttribute(33, "ValueProperty", "Id");
						column.AddAttribute(34, "Placeholder", "Select Class");
						column.AddAttribute(35, "Style", "width: 100%");
						column.AddAttribute(36, "Value", _selectedClassId);
						// Stores the value before calling ClassChanged, because ClassChanged
						// filters its queries by _selectedClassId.
						column.AddAttribute(37, "ValueChanged", EventCallback.Factory.Create<ClassId>(this, async value =>
						{
							_selectedClassId = value;
							await ClassChanged();
						}));
						column.AddAttribute(38, "ValueExpression", (Expression<Func<ClassId>>)(() => _selectedClassId));
						column.CloseComponent();
					}));
					row.CloseComponent();

					row.OpenComponent<RadzenColumn>(40);
					row.AddAttribute(41, "Size", (int?)5);
					row.AddAttribute(42, "ChildContent", (RenderFragment)(column =>
					{
						column.OpenComponent<RadzenButton>(43);
						// Passes StudentId.Empty instead of a row's student, unlike the context
						// menu path, which passes the clicked row's ids.
						column.AddAttribute(44, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, _ => PostRemark(_selectedClassId, StudentId.Empty)));
						column.AddAttribute(45, "Text", "Post Remark");
						column.AddAttribute(46, "ButtonStyle", ButtonStyle.Secondary);
						column.AddAttribute(47, "Icon", "add_circle");
						// For example, a class whose records all have principal comments gives
						// _assessmentCount 0, so the button stays disabled.
						column.AddAttribute(48, "Disabled", _selectedClassId == ClassId.Empty || _assessmentCount <= 0);
						column.CloseComponent();
					}));
					row.CloseComponent();

					row.OpenComponent<RadzenColumn>(50);
					row.AddAttribute(51, "Size", (int?)1);
					row.AddAttribute(52, "ChildContent", (RenderFragment)(column =>
					{
						if (_psychomotorNotSendCount > 0)
						{
							column.OpenComponent<RadzenButton>(53);
							column.AddAttribute(54, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SyncPrincipalRemarks));
							column.AddAttribute(55, "ButtonStyle", ButtonStyle.Secondary);
							column.AddAttribute(56, "Icon", "refresh");
							column.CloseComponent();
						}
					}));
					row.CloseComponent();
				}));
				header.CloseComponent();
			}));
			fieldset.AddAttribute(57, "Columns", (RenderFragment)(columns =>
			{
				columns.OpenComponent<RadzenDataGridColumn<AffectivePsychMotorModel>>(58);
				columns.AddAttribute(59, "Title", "#");
				// Numbers by position in _psychomotorList, so the third stored row shows 3
				// whatever page or sort the grid shows.
				columns.AddAttribute(60, "Template", (RenderFragment<AffectivePsychMotorModel>)(data => cell =>
					cell.AddContent(61, _psychomotorList.FindIndex(p => p.Id == data.Id) + 1)));
				columns.CloseComponent();

				columns.OpenComponent<RadzenDataGridColumn<AffectivePsychMotorModel>>(63);
				columns.AddAttribute(64, "Title", "Passport");
				columns.AddAttribute(65, "Width", "100px");
				columns.AddAttribute(66, "Sortable", false);
				columns.AddAttribute(67, "Filterable", false);
				columns.AddAttribute(68, "Groupable", false);
				columns.AddAttribute(69, "Reorderable", false);
				columns.AddAttribute(70, "Template", (RenderFragment<AffectivePsychMotorModel>)(s => cell =>
				{
					cell.OpenComponent<StudentPassport>(71);
					cell.AddAttribute(72, "UseLocalPassport", true);
					cell.AddAttribute(73, "StudentId", s.StudentId);
					cell.CloseComponent();
				}));
				columns.CloseComponent();

				columns.OpenComponent<RadzenDataGridColumn<AffectivePsychMotorModel>>(75);
				columns.AddAttribute(76, "Title", "Fullename");
				columns.AddAttribute(77, "Template", (RenderFragment<AffectivePsychMotorModel>)(student => cell =>
					cell.AddContent(78, _allClassStudents.FirstOrDefault(p => p.Id == student.StudentId)?.Fullname())));
				columns.CloseComponent();

				columns.OpenComponent<RadzenDataGridColumn<AffectivePsychMotorModel>>(80);
				columns.AddAttribute(81, "Title", "Class");
				columns.AddAttribute(82, "Template", (RenderFragment<AffectivePsychMotorModel>)(item => cell =>
					cell.AddContent(83, _classes.FirstOrDefault(p => p.Id == item.ClassId)?.ClassName)));
				columns.CloseComponent();

				columns.OpenComponent<RadzenDataGridColumn<AffectivePsychMotorModel>>(85);
				columns.AddAttribute(86, "Title", "Arm");
				columns.AddAttribute(87, "Template", (RenderFragment<AffectivePsychMotorModel>)(item => cell =>
				{
					// Two lookups: the student record for the row, then the arm matching that
					// student's ClassArmId; nothing is written when the student is not found.
					var classArmId = _allClassStudents.FirstOrDefault(q => q.Id == item.StudentId);
					if (classArmId != null)
					{
						cell.AddContent(88, _armList.FirstOrDefault(p => p.Id == classArmId.ClassArmId)?.Name);
					}
				}));
				columns.CloseComponent();

				columns.OpenComponent<RadzenDataGridColumn<AffectivePsychMotorModel>>(90);
				columns.AddAttribute(91, "Title", "Principal Remarks");
				columns.AddAttribute(92, "Template", (RenderFragment<AffectivePsychMotorModel>)(item => cell =>
					cell.AddContent(93, item.PrincipalComment)));
				columns.CloseComponent();

				columns.OpenComponent<RadzenDataGridColumn<AffectivePsychMotorModel>>(95);
				columns.AddAttribute(96, "Title", "Class Teacher's Remarks");
				columns.AddAttribute(97, "Template", (RenderFragment<AffectivePsychMotorModel>)(item => cell =>
					cell.AddContent(98, item.ClassTeacherComment)));
				columns.CloseComponent();

				columns.OpenComponent<RadzenDataGridColumn<AffectivePsychMotorModel>>(100);
				columns.AddAttribute(101, "Title", "Last Sync");
				columns.AddAttribute(102, "Template", (RenderFragment<AffectivePsychMotorModel>)(item => cell =>
					cell.AddContent(103, item.LastModified.ToString("ddd, dd MMM, yy tt"))));
				columns.CloseComponent();
			}));
			// Keeps a reference to the rendered grid instance in _psychomotorGrid.
			fieldset.AddComponentReferenceCapture(104, value => _psychomotorGrid = (RadzenDataGrid<AffectivePsychMotorModel>)value);
			fieldset.CloseComponent();
		}));
		builder.CloseComponent();
	}

	protected override async Task OnInitializedAsync()
	{
		// Guards the registration, because registering the same recipient twice for one message
		// type makes WeakReferenceMessenger throw.
		if (!WeakReferenceMessenger.Default.IsRegistered<SuccessfulActionModel>(this))
		{
			WeakReferenceMessenger.Default.Register<SuccessfulActionModel>(this, async (r, w) =>
			{
				// Only a successful action leads to a sync and a reload, which uses the same
				// class, session and term filter as ClassChanged and keeps only rows with a
				// principal comment.
				if (w.IsActionSuccessful)
				{
					await Sync.SynchronisePsychomotor();
					_psychomotorList = await PsychomotorDb.Select(p => p.ClassId == _selectedClassId
						&& p.SessionId == SessionVariables.SessionId
						&& p.TermId == SessionVariables.TermId
						&& !string.IsNullOrWhiteSpace(p.PrincipalComment));
					_psychomotorNotSendCount = await PsychomotorDb.SearchCount(p => p.LastModified == default(DateTimeOffset));
					// The handler runs outside the component's render context, so the rerender is
					// marshalled through InvokeAsync.
					await InvokeAsync(StateHasChanged);
				}
			});
		}

		// An unsynced record is one whose LastModified still equals default(DateTimeOffset).
		_psychomotorNotSendCount = await PsychomotorDb.SearchCount(p => p.LastModified == default(DateTimeOffset));

		// Deletes, across all classes, each local record whose class teacher comment is blank, one
		// Delete call per record.
		var withoutTeacherRemark = await PsychomotorDb.Select(p => string.IsNullOrWhiteSpace(p.ClassTeacherComment));
		foreach (var e in withoutTeacherRemark)
		{
			await PsychomotorDb.Delete(p => p.Id == e.Id);
		}

		var classes = await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
		// Sorted by ClassName so the dropdown lists classes alphabetically.
		_classes = classes.OrderBy(p => p.ClassName).ToList();

		_armList = await ArmsDb.Select(p => p.LicenseId == SessionVariables.LicenseId);

		// Both syncs start without being awaited, so initialization finishes and the page renders
		// while they run.
		Sync.SynchroniseStudentAssessment().SafeFireAndForget();
		Sync.SynchronisePsychomotor().SafeFireAndForget();
	}

	/// <summary>
	/// Opens the add or modify dialog with the class and student passed as parameters, sized to 85%
	/// and closed by Esc but not by an overlay click. Awaiting it holds this handler until the
	/// dialog closes; the grid is refreshed afterwards through the success message handler, not
	/// here.
	/// </summary>
	private async Task PostRemark(ClassId classId, StudentId studentId)
	{
		await DialogService.OpenAsync<AddModifyPrincipalRemarkDialog>("Add | Modify Principal Remarks",
			new Dictionary<string, object>
			{
				{ "ClassId", classId },
				{ "StudentId", studentId }
			},
			new DialogOptions
			{
				Resizable = true,
				Draggable = true,
				Width = "85%",
				Height = "85%",
				CloseDialogOnEsc = true,
				CloseDialogOnOverlayClick = false
			});
	}

	/// <summary>
	/// Builds a one-item menu whose Modify entry carries Value 1, the value OnMenuItemClick tests
	/// for.
	/// </summary>
	private void RowRightClick(DataGridCellMouseEventArgs<AffectivePsychMotorModel> obj)
	{
		var menuItems = new List<ContextMenuItem>
		{
			new ContextMenuItem { Text = "Modify", Value = 1, Icon = "edit" }
		};
		// The menu callback returns nothing, so the async handler is started fire-and-forget.
		ContextMenuService.Open(obj, menuItems, args => OnMenuItemClick(args, obj).SafeFireAndForget());
	}

	private async Task OnMenuItemClick(MenuItemEventArgs e, DataGridCellMouseEventArgs<AffectivePsychMotorModel> obj)
	{
		// The menu is closed before the dialog opens.
		ContextMenuService.Close();
		if ((int)e.Value == 1)
		{
			await PostRemark(obj.Data.ClassId, obj.Data.StudentId);
		}
	}

	private async Task ClassChanged()
	{
		_isLoading = true;
		// One query fetches every record of the class, session and term; it is split two ways
		// below.
		var records = await PsychomotorDb.Select(p => p.ClassId == _selectedClassId
			&& p.SessionId == SessionVariables.SessionId
			&& p.TermId == SessionVariables.TermId);
		// For example, 40 records of which 25 have a principal comment give 25 rows here and an
		// _assessmentCount of 15.
		_psychomotorList = records.Where(p => !string.IsNullOrWhiteSpace(p.PrincipalComment)).ToList();
		_allClassStudents = await StudentDb.Select(p => p.CurrentClassId == _selectedClassId);
		_assessmentCount = records.Count(p => string.IsNullOrWhiteSpace(p.PrincipalComment));
		_isLoading = false;
		// Rerenders so the grid, its loading state and the Post Remark button reflect the new
		// class.
		await InvokeAsync(StateHasChanged);
	}

	/// <summary>
	/// Brackets a psychomotor sync with show and hide loader messages for whatever listens for
	/// ShowLoaderModel. The grid and the unsynced count are not reloaded here.
	/// </summary>
	private async Task SyncPrincipalRemarks()
	{
		WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = true });
		await Sync.SynchronisePsychomotor();
		WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = false });
	}
}
