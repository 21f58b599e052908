/*
 * Runs the add-or-edit form for one school fee in the current session and term, with an optional
 * arm-selection popup. On start it reads classes, arms and the fees already raised, and keeps as
 * options only the classes that still have no fee or still have an uncovered arm; in edit mode it
 * also loads the fee and adds that fee's classes back as options. Checking a class calls
 * CheckBoxChanged: a class without arms is added at once, and a class with arms opens the popup,
 * whose choices ArmsChanged writes into the working model. AddModify checks the model, inserts or
 * updates it in the local store, starts a background sync and sends alert, success and
 * notification messages.
 */
#pragma warning disable CA1416
using System.Linq.Expressions;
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
using Radzen.Blazor.Rendering;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.SchoolFees
{
	/// <summary>
	/// The Id route value picks the mode: SchoolFeeId.Empty means a new fee is added, and any other
	/// value loads that fee for editing.
	/// </summary>
	[Authorize]
	[Route("/SchoolFees/AddModify/{Id}")]
	public class AddModifySchoolFeesDialog : ComponentBase
	{
		/// <summary>
		/// Stays false until OnInitializedAsync has loaded its data, so the fieldset is hidden
		/// while the lists are still empty.
		/// </summary>
		private bool _isVisible;
		/// <summary>
		/// Captured while rendering; CheckBoxChanged uses it to close the arm popup and to open it
		/// again.
		/// </summary>
		private RadzenPopup _popup;
		/// <summary>
		/// The rendered element of the class checkbox list, used as the anchor when the arm popup
		/// opens.
		/// </summary>
		private RadzenCheckBoxList<ClassId> _checkBoxRef;

		[Inject]
		private ILocalDataAccess<SchoolFeeModel> SchoolFeeDb { get; set; }

		[Inject]
		private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; }

		[Inject]
		private ILocalDataAccess<ClassArmsModel> ArmDb { get; set; }

		[Inject]
		private UserLocalData SessionVariables { get; set; }

		[Inject]
		private IClientServerSynchronise Sync { get; set; }

		[Inject]
		private DialogService DialogService { get; set; }

		[Parameter]
		public SchoolFeeId Id { get; set; }

		private string _title = string.Empty;
		/// <summary>
		/// Classes for the licence, sorted by ClassType and then ClassName; it is the lookup for
		/// class names and HasArm.
		/// </summary>
		private List<SchoolClassesModel> _classes = [];
		private List<ClassArmsModel> _allArms = [];
		/// <summary>
		/// Arms shown in the popup for the class that was checked last; it is rebuilt each time a
		/// class with arms is checked.
		/// </summary>
		private List<ClassArmsModel> _selectedClassArms = [];
		/// <summary>
		/// Bound value of the popup checkbox list; it is emptied before each opening so no earlier
		/// class's arms show as checked.
		/// </summary>
		private IEnumerable<ClassArmsModel> _tempSelectedArms = [];
		/// <summary>
		/// Options shown in the class checkbox list; the Exists checks before each Add keep every
		/// class in it at most once.
		/// </summary>
		private readonly List<ClassCheckBoxDisplay> _classesToCheckList = [];
		/// <summary>
		/// Set only in edit mode; its arms stay selectable in the popup even though a raised fee,
		/// this one, already covers them.
		/// </summary>
		private SchoolFeeModel? _previousFee;

		/// <summary>
		/// Working form state; the class list and arm list hold ids, and the controls and event
		/// handlers change them in place.
		/// </summary>
		private AddModifySchoolFeesModel _addModify = new();
		/// <summary>
		/// Every fee record for the current session and term, used to tell which classes and arms
		/// already have a fee.
		/// </summary>
		private List<SchoolFeeModel> _allRaisedFeesClassIds = [];

		/// <summary>
		/// Builds the arm popup first and the form fieldset second; the sequence numbers are fixed
		/// constants, so each one must stay unique and keep its place.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// The style starts the popup hidden with a fixed size, so it shows only when the popup
			// is toggled open.
			builder.AddMarkupContent(0, "<style type=\"text/css\">\r\n    .my-popup {\r\n        display: none;\r\n        position: absolute;\r\n        overflow: hidden;\r\n        height: 360px;\r\n        width: 600px;\r\n        border: var(--rz-panel-border);\r\n        background-color: var(--rz-panel-background-color);\r\n        box-shadow: var(--rz-panel-shadow);\r\n        border-radius: var(--rz-border-radius)\r\n    }\r\n</style>\r\n\r\n");

			builder.OpenComponent<RadzenPopup>(1);
			builder.AddComponentParameter(2, "id", "popup");
			builder.AddComponentParameter(3, "AutoFocusFirstElement", false);
			builder.AddComponentParameter(4, "class", "my-popup");
			builder.AddAttribute(5, "ChildContent", (RenderFragment)(popupContent =>
			{
				popupContent.OpenComponent<RadzenStack>(6);
				popupContent.AddComponentParameter(7, "Orientation", Orientation.Vertical);
				popupContent.AddComponentParameter(8, "Gap", "1rem");
				popupContent.AddComponentParameter(9, "class", "rz-h-100 rz-p-4");
				popupContent.AddAttribute(10, "ChildContent", (RenderFragment)(stackContent =>
				{
					// The Change callback sends every new arm selection to ArmsChanged, and
					// ValueChanged keeps _tempSelectedArms in step.
					stackContent.OpenComponent<RadzenCheckBoxList<ClassArmsModel>>(11);
					stackContent.AddComponentParameter(12, "Data", (IEnumerable<ClassArmsModel>)_selectedClassArms);
					stackContent.AddComponentParameter(13, "TextProperty", "Name");
					stackContent.AddComponentParameter(14, "AllowSelectAll", true);
					stackContent.AddComponentParameter(15, "SelectAllText", "Select All Arms");
					stackContent.AddComponentParameter(16, "Change", EventCallback.Factory.Create<IEnumerable<ClassArmsModel>>(this, ArmsChanged));
					stackContent.AddComponentParameter(17, "Orientation", Orientation.Vertical);
					stackContent.AddComponentParameter(18, "Value", _tempSelectedArms);
					stackContent.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<IEnumerable<ClassArmsModel>>(this, value => _tempSelectedArms = value));
					stackContent.AddComponentParameter(20, "ValueExpression", (Expression<Func<IEnumerable<ClassArmsModel>>>)(() => _tempSelectedArms));
					stackContent.CloseComponent();
				}));
				popupContent.CloseComponent();
			}));
			builder.AddComponentReferenceCapture(21, reference => _popup = (RadzenPopup)reference);
			builder.CloseComponent();

			builder.AddMarkupContent(22, "\r\n");

			builder.OpenComponent<RadzenFieldset>(23);
			builder.AddComponentParameter(24, "Text", _title);
			// Hides the whole form until initialisation sets _isVisible.
			builder.AddComponentParameter(25, "Visible", _isVisible);
			builder.AddAttribute(26, "ChildContent", (RenderFragment)(fieldsetContent =>
			{
				fieldsetContent.OpenComponent<RadzenRow>(27);
				fieldsetContent.AddComponentParameter(28, "class", "rz-border-info-light");
				fieldsetContent.AddComponentParameter(29, "Gap", "1rem");
				fieldsetContent.AddAttribute(30, "ChildContent", (RenderFragment)(rowContent =>
				{
					rowContent.OpenComponent<RadzenColumn>(31);
					rowContent.AddComponentParameter(32, "Size", (int?)12);
					rowContent.AddComponentParameter(33, "SizeMD", (int?)3);
					rowContent.AddComponentParameter(34, "class", "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-2");
					rowContent.AddAttribute(35, "ChildContent", (RenderFragment)(column =>
					{
						column.OpenComponent<RadzenText>(36);
						column.AddComponentParameter(37, "TextStyle", TextStyle.Subtitle2);
						column.AddComponentParameter(38, "TagName", TagName.H5);
						column.AddComponentParameter(39, "Text", "Description");
						column.CloseComponent();
						column.AddMarkupContent(40, "\r\n        ");
						column.OpenComponent<RadzenTextBox>(41);
						column.AddComponentParameter(42, "Placeholder", "Enter Fee Description");
						column.AddComponentParameter(43, "class", "form-control");
						column.AddComponentParameter(44, "Value", _addModify.Description);
						column.AddComponentParameter(45, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _addModify.Description = value));
						column.AddComponentParameter(46, "ValueExpression", (Expression<Func<string>>)(() => _addModify.Description!));
						column.CloseComponent();
					}));
					rowContent.CloseComponent();

					rowContent.AddMarkupContent(47, "\r\n    ");

					rowContent.OpenComponent<RadzenColumn>(48);
					rowContent.AddComponentParameter(49, "Size", (int?)12);
					rowContent.AddComponentParameter(50, "SizeMD", (int?)3);
					rowContent.AddComponentParameter(51, "class", "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-2");
					rowContent.AddAttribute(52, "ChildContent", (RenderFragment)(column =>
					{
						column.OpenComponent<RadzenText>(53);
						column.AddComponentParameter(54, "TextStyle", TextStyle.Subtitle2);
						column.AddComponentParameter(55, "TagName", TagName.H5);
						column.AddComponentParameter(56, "Text", "Select Classes");
						column.CloseComponent();
						column.AddMarkupContent(57, "\r\n        ");
						// Shows the class options. Only Value is passed, with no ValueChanged, so
						// the checked state comes from _addModify.Classes, which CheckBoxChanged
						// and ArmsChanged change.
						column.OpenComponent<RadzenCheckBoxList<ClassId>>(58);
						column.AddComponentParameter(59, "Data", (IEnumerable<ClassCheckBoxDisplay>)_classesToCheckList);
						column.AddComponentParameter(60, "Value", (IEnumerable<ClassId>)_addModify.Classes);
						column.AddComponentParameter(61, "TextProperty", "Name");
						column.AddComponentParameter(62, "ValueProperty", "Id");
						column.AddComponentParameter(63, "Change", EventCallback.Factory.Create<IEnumerable<ClassId>>(this, CheckBoxChanged));
						column.AddComponentParameter(64, "Orientation", Orientation.Vertical);
						column.AddComponentReferenceCapture(65, reference => _checkBoxRef = (RadzenCheckBoxList<ClassId>)reference);
						column.CloseComponent();
					}));
					rowContent.CloseComponent();

					rowContent.AddMarkupContent(66, "\r\n    ");

					rowContent.OpenComponent<RadzenColumn>(67);
					rowContent.AddComponentParameter(68, "Size", (int?)12);
					rowContent.AddComponentParameter(69, "SizeMD", (int?)3);
					rowContent.AddComponentParameter(70, "class", "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-2");
					rowContent.AddAttribute(71, "ChildContent", (RenderFragment)(column =>
					{
						column.OpenComponent<RadzenText>(72);
						column.AddComponentParameter(73, "TextStyle", TextStyle.Subtitle2);
						column.AddComponentParameter(74, "TagName", TagName.H5);
						column.AddComponentParameter(75, "Text", "Total Fee Amount");
						column.CloseComponent();
						column.AddMarkupContent(76, "\r\n        ");
						// The currency format follows the session's default culture.
						column.OpenComponent<RadzenNumeric<decimal>>(77);
						column.AddComponentParameter(78, "Format", "c");
						column.AddComponentParameter(79, "ShowUpDown", false);
						column.AddComponentParameter(80, "class", "form-control");
						column.AddComponentParameter(81, "Culture", SessionVariables.DefaultCultureInfo);
						column.AddComponentParameter(82, "Placeholder", "Enter Total School Fees");
						column.AddComponentParameter(83, "Value", _addModify.TotalFee);
						column.AddComponentParameter(84, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => _addModify.TotalFee = value));
						column.AddComponentParameter(85, "ValueExpression", (Expression<Func<decimal>>)(() => _addModify.TotalFee));
						column.CloseComponent();
					}));
					rowContent.CloseComponent();

					rowContent.AddMarkupContent(86, "\r\n    ");

					rowContent.OpenComponent<RadzenColumn>(87);
					rowContent.AddComponentParameter(88, "Size", (int?)12);
					rowContent.AddComponentParameter(89, "SizeMD", (int?)3);
					rowContent.AddComponentParameter(90, "class", "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-2 text-center");
					rowContent.AddAttribute(91, "ChildContent", (RenderFragment)(column =>
					{
						column.OpenComponent<RadzenText>(92);
						column.AddComponentParameter(93, "TextStyle", TextStyle.Subtitle2);
						column.AddComponentParameter(94, "TagName", TagName.H5);
						column.AddComponentParameter(95, "Text", "Allow Part-Payment");
						column.CloseComponent();
						column.AddMarkupContent(96, "\r\n        ");
						column.OpenComponent<RadzenCheckBox<bool>>(97);
						column.AddComponentParameter(98, "Name", "AllowPartPayment");
						column.AddComponentParameter(99, "Value", _addModify.AllowPartPayment);
						column.AddComponentParameter(100, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _addModify.AllowPartPayment = value));
						column.AddComponentParameter(101, "ValueExpression", (Expression<Func<bool>>)(() => _addModify.AllowPartPayment));
						column.CloseComponent();
					}));
					rowContent.CloseComponent();

					rowContent.AddMarkupContent(102, "\r\n    ");

					rowContent.OpenComponent<RadzenColumn>(103);
					rowContent.AddComponentParameter(104, "Size", (int?)12);
					rowContent.AddComponentParameter(105, "class", "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-5 text-end");
					rowContent.AddAttribute(106, "ChildContent", (RenderFragment)(column =>
					{
						column.OpenComponent<RadzenButton>(107);
						// The button text and icon follow the mode chosen by Id.
						column.AddComponentParameter(108, "Text", Id == SchoolFeeId.Empty ? "Add School Fee" : "Modify School Fee");
						column.AddComponentParameter(109, "ButtonStyle", ButtonStyle.Success);
						column.AddComponentParameter(110, "ButtonType", ButtonType.Submit);
						column.AddComponentParameter(111, "Icon", Id == SchoolFeeId.Empty ? "add" : "edit");
						column.AddComponentParameter(112, "Variant", Variant.Filled);
						column.AddComponentParameter(113, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddModify));
						column.CloseComponent();
					}));
					rowContent.CloseComponent();
				}));
				fieldsetContent.CloseComponent();
			}));
			builder.CloseComponent();
		}

		protected override async Task OnInitializedAsync()
		{
			// Filters to the session's licence, then sorts by type and name; the option list below
			// keeps this order.
			_classes = [.. (await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId)).OrderBy(p => p.ClassType).ThenBy(p => p.ClassName)];

			_allArms = await ArmDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
			// Fees are limited to the current session and term, so a class counts as taken only
			// within this term.
			_allRaisedFeesClassIds = await SchoolFeeDb.Select(p => p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId);

			foreach (var cls in _classes)
			{
				// Fees of this term that already include the class.
				var raised = _allRaisedFeesClassIds.Where(p => p.Classes.Contains(cls.Id)).ToList();

				// With no fee raised, the class is offered in full.
				if (raised.Count == 0)
				{
					if (!_classesToCheckList.Exists(p => p.Id == cls.Id))
					{
						_classesToCheckList.Add(new ClassCheckBoxDisplay { Id = cls.Id, Name = cls.ClassName });
					}
				}
				else
				{
					// A class that already has a fee is offered again only if it has arms and at
					// least one of them is not in a fee that covers the class. For example, with
					// arms A and B and one fee covering only A, arm B is free and the class is
					// listed once. A class without arms that already has a fee is not offered.
					if (cls.HasArm)
					{
						// The Exists check in the filter runs for each arm as the loop goes on, so
						// after the first free arm adds the class, later free arms add nothing.
						foreach (var _ in _allArms
								.Where(p => p.ClassId == cls.Id)
								.Where(arm =>
									!raised.Exists(p => p.Arms.Contains(arm.Id)) &&
									!_classesToCheckList.Exists(p => p.Id == cls.Id)))
						{
							_classesToCheckList.Add(new ClassCheckBoxDisplay { Id = cls.Id, Name = cls.ClassName });
						}
					}
				}
			}

			if (Id == SchoolFeeId.Empty)
			{
				_title = "Add School Fee";
				// Add mode starts from an empty model.
				_addModify = new AddModifySchoolFeesModel();
			}
			else
			{
				// Edit mode loads the fee by Id. If nothing is found, the model stays empty but
				// the title and form still show.
				_previousFee = await SchoolFeeDb.SelectOne(p => p.Id == Id);

				if (_previousFee is not null)
				{
					// The model is filled from the stored fee; Arms gets a new list, which is then
					// filled with the stored arm ids.
					_addModify = new AddModifySchoolFeesModel
					{
						Classes = _previousFee.Classes,
						AllowPartPayment = _previousFee.AcceptPartPayment,
						TotalFee = _previousFee.Fee,
						Description = _previousFee.Description,
						Arms = []
					};

					if (_previousFee.Arms.Count > 0)
					{
						_addModify.Arms.AddRange(_previousFee.Arms);
					}

					_title = "Modify School Fees Details";

					// The fee's own classes were filtered out above because they already have a
					// fee, so they are added back here to let the user see and uncheck them; a
					// class that cannot be found gets an empty name.
					foreach (var c in _previousFee.Classes.Where(c => !_classesToCheckList.Exists(p => p.Id == c)))
					{
						_classesToCheckList.Add(new ClassCheckBoxDisplay { Id = c, Name = _classes.FirstOrDefault(p => p.Id == c)?.ClassName ?? string.Empty });
					}
				}
			}


			// Shows the form only after all the lists and the model are ready.
			_isVisible = true;
		}


		/// <summary>
		/// The checks run in order and stop at the first failure, each one sending an alert through
		/// the messenger.
		/// </summary>
		private async Task AddModify()
		{
			if (string.IsNullOrWhiteSpace(_addModify.Description))
			{
				WeakReferenceMessenger.Default.Send(new AlertModalModel
				{
					Title = "Fee Description",
					Message = "Fees Description cannot be empty",
					OkText = "Ok",
				});

				return;
			}

			// A class with arms gets into Classes only once at least one of its arms has been
			// chosen, so checking it alone does not pass this check.
			if (_addModify.Classes.Count <= 0)
			{
				WeakReferenceMessenger.Default.Send(new AlertModalModel
				{
					Title = "Class Empty",
					Message = "Kindly Check Classes",
					OkText = "Ok",
				});
				return;
			}

			if (Id == SchoolFeeId.Empty)
			{
				// A new fee gets a fresh id and the current licence, session, term and user;
				// LastModified is left at its default.
				var newClass = new SchoolFeeModel
				{
					Id = SchoolFeeId.New(),
					Description = _addModify.Description,
					LicenseId = SessionVariables.LicenseId,
					LastModified = default,
					TermId = SessionVariables.TermId,
					SessionId = SessionVariables.SessionId,
					Classes = _addModify.Classes,
					AcceptPartPayment = _addModify.AllowPartPayment,
					Fee = _addModify.TotalFee,
					AddedBy = SessionVariables.UserId,
					Date = DateTime.UtcNow,
					Arms = _addModify.Arms
				};

				await SchoolFeeDb.Insert(newClass);
			}
			else
			{
				// Reads the fee again instead of using _previousFee, and `with` builds a changed
				// copy for Update.
				var fees = await SchoolFeeDb!.SelectOne(p => p.Id == Id);

				if (fees is null)
				{
					WeakReferenceMessenger.Default.Send(new AlertModalModel
					{
						Title = "Not Found",
						Message = "Cannot get School Fee details",
						OkText = "Ok",
					});
					return;
				}

				fees = fees with
				{
					Classes = _addModify.Classes,
					Description = _addModify.Description,
					AcceptPartPayment = _addModify.AllowPartPayment,
					Fee = _addModify.TotalFee,
					LastModified = default,
					Arms = _addModify.Arms,
				};


				await SchoolFeeDb.Update(fees);
			}

			// The sync is not awaited, so saving finishes without waiting for the server.
			Sync.SynchroniseSchoolFees().SafeFireAndForget();

			WeakReferenceMessenger.Default.Send(new SuccessfulActionModel { IsActionSuccessful = true });

			// Clears the form; the class option list is not built again, so in add mode it keeps
			// the options it had before the save.
			_addModify = new AddModifySchoolFeesModel();

			WeakReferenceMessenger.Default.Send(new NotificationMessage
			{
				Summary = Id != SchoolFeeId.Empty ? "School Fees Modification" : "Create School Fee",
				Detail = $"School Fees {(Id != SchoolFeeId.Empty ? "Modified" : "Added")} successfully",
				Severity = NotificationSeverity.Success,
				CloseOnClick = true,
				Duration = 4000,
			});

			// Only edit mode closes the dialog; add mode stays open with an empty form for another
			// entry.
			if (Id != SchoolFeeId.Empty)
			{
				DialogService.Close();
			}
		}

		/// <summary>
		/// Works out what changed by comparing the new selection with _addModify.Classes: a shorter
		/// selection means classes were unchecked, otherwise the first newly checked class is
		/// handled.
		/// </summary>
		private async Task CheckBoxChanged(IEnumerable<ClassId> obj)
		{
			var selectedClasses = obj.ToList();

			// Closes any open arm popup before working on the new selection.
			await _popup.CloseAsync();

			if (selectedClasses.Count < _addModify.Classes.Count)
			{
				// ToList takes a snapshot first, because the loop removes items from
				// _addModify.Classes. Each removed class also takes its arm ids out of the model.
				_addModify.Classes.Where(p => !selectedClasses.Contains(p)).ToList().ForEach(delegate (ClassId classId)
				{
					_addModify.Classes.Remove(classId);
					_allArms.Where(p => p.ClassId == classId).ToList().ForEach(delegate (ClassArmsModel x)
					{
						_addModify.Arms.Remove(x.Id);
					});
				});

				await InvokeAsync(StateHasChanged);
				return;
			}

			// Only the first class found in the selection but not in the model is handled; any
			// others are ignored in this call.
			ClassId selectedClass = ClassId.Empty;

			foreach (var item in selectedClasses.Where(item => !_addModify.Classes.Contains(item)))
			{
				var c = item;

				selectedClass = c;
				break;
			}

			// If the counts match and no new class is found, nothing changes.
			if (selectedClass == ClassId.Empty)
			{
				return;
			}

			var sClass = _classes.FirstOrDefault(p => p.Id == selectedClass);

			if (sClass is null)
			{
				return;
			}

			// A class without arms is added straight away, with no popup.
			if (sClass.HasArm == false && !_addModify.Classes.Contains(selectedClass))
			{
				_addModify.Classes.Add(selectedClass);
				return;
			}

			// The popup offers the class's arms that no fee of this term covers, plus the arms of
			// the fee being edited. For example, with arms A, B and C, where A is in another fee
			// and B is in this fee, B and C are offered.
			_selectedClassArms = [];

			foreach (var arm in _allArms.Where(p => p.ClassId == selectedClass).ToList())
			{
				if (!_allRaisedFeesClassIds.Exists(p => p.Arms.Contains(arm.Id)) && !_selectedClassArms.Exists(p => p.Id == arm.Id))
				{
					_selectedClassArms.Add(arm);
				}

				if (_previousFee?.Arms.Contains(arm.Id) is true && !_selectedClassArms.Exists(p => p.Id == arm.Id))
				{
					_selectedClassArms.Add(arm);
				}
			}

			// The popup opens anchored to the class list only when some arm is offered. Otherwise
			// the class is not added and, because the list has no ValueChanged, its box does not
			// stay checked.
			if (_selectedClassArms.Count > 0)
			{
				_tempSelectedArms = [];
				await _popup.ToggleAsync(_checkBoxRef.Element, false);
			}
		}

		/// <summary>
		/// Receives the full popup selection, not only the change, and brings the model into line
		/// with it.
		/// </summary>
		private void ArmsChanged(IEnumerable<ClassArmsModel>? obj)
		{
			var selectedArms = obj?.ToList();

			// First removes from the model every offered arm that is not in the new selection,
			// which covers arms that were unchecked.
			foreach (var arm in _selectedClassArms.Where(a => selectedArms?.Exists(s => s.Id == a.Id) != true))
			{
				_addModify.Arms.Remove(arm.Id);
			}

			// With no arm chosen, the class itself is removed. All offered arms belong to one
			// class, so the first one gives its id.
			if (selectedArms is null || selectedArms.Count <= 0)
			{
				if (_selectedClassArms.Count > 0)
				{
					var classId = _selectedClassArms[0].ClassId;

					if (_addModify.Classes.Contains(classId))
					{
						_addModify.Classes.Remove(classId);
						InvokeAsync(StateHasChanged);
					}
				}
				return;
			}

			//list of arms checked
			var toSave = selectedArms.Where(classArmsModel => !_addModify.Arms.Contains(classArmsModel.Id)).ToList();

			// Adds only ids that are not already in the model, so re-selecting an arm does not add
			// it twice.
			foreach (var arm in toSave)
			{
				_addModify.Arms.Add(arm.Id);
			}


			// The class enters the model once at least one of its arms is chosen, taking its id
			// from the first selected arm.
			if (!_addModify.Classes.Contains(selectedArms[0].ClassId))
			{
				_addModify.Classes.Add(selectedArms[0].ClassId);
			}
		}

		/// <summary>
		/// Form state that AddModify turns into the stored fee.
		/// </summary>
		public class AddModifySchoolFeesModel
		{
			/// <summary>
			/// Ids of the checked classes, which the class checkbox list shows as checked.
			/// </summary>
			public List<ClassId> Classes { get; set; } = [];
			/// <summary>
			/// This is the arm list id
			/// </summary>
			public List<ClassArmId> Arms { get; set; } = [];
			/// <summary>
			/// Stored as the fee's Fee value and shown as currency in the form.
			/// </summary>
			public decimal TotalFee { get; set; }
			/// <summary>
			/// Stored as the fee's AcceptPartPayment value.
			/// </summary>
			public bool AllowPartPayment { get; set; }
			/// <summary>
			/// Must not be empty or whitespace, or AddModify refuses to save.
			/// </summary>
			public string? Description { get; set; }
		}

		/// <summary>
		/// One option in the class checkbox list; its Id and Name match the ValueProperty and
		/// TextProperty names given to that list.
		/// </summary>
		public class ClassCheckBoxDisplay
		{
			public ClassId Id { get; set; }
			public string Name { get; set; } = string.Empty;

		}
	}
}
