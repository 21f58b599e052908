/*
 * Backs a routed dialog that creates or edits an inventory item for the session's license.
 * OnInitializedAsync loads the item when Id is set, along with the license's classes and units for
 * the form. AddModify validates the form model, title-cases the name, rejects duplicates when
 * adding, and then inserts or updates through the local item store. Failures raise alerts on the
 * default weak-reference messenger. Success sends a success flag and a notification, then closes
 * the dialog.
 */
using System.Globalization;

using AsyncAwaitBestPractices;

using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;

using CommunityToolkit.Mvvm.Messaging;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Processors;

using Radzen;

namespace Galrotro.UILibrary.Components.Pages.Inventory;

[Authorize]
[Route("/Inventory/AddModifyItem/{Id}")]
public partial class AddModifyItemDialog
{
    /// <summary>
    /// Captured from the culture that is current when the component is constructed, and used to
    /// normalise names, so "red pen" becomes "Red Pen".
    /// </summary>
    private readonly TextInfo _txt = CultureInfo.CurrentCulture.TextInfo;

    [Parameter]
    public ItemId Id { get; set; }

    [Inject]
    private ILocalDataAccess<UnitModel> UnitDb { get; set; } = default!;
    [Inject]
    private ILocalDataAccess<ItemsModel> ItemDb { get; set; } = default!;
    [Inject]
    private UserLocalData SessionVariables { get; set; } = default!;
    [Inject]
    private IClientServerSynchronise Sync { get; set; } = null!;
    [Inject]
    private DialogService DialogService { get; set; } = null!;
    [Inject]
    private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; } = null!;

    /// <summary>
    /// Set true only after the item, classes and units have all been loaded.
    /// </summary>
    private bool _isVisible;
    private List<SchoolClassesModel> _classes = [];
    private string _title = string.Empty;
    private IList<UnitModel> _unitLists = new List<UnitModel>();

    /// <summary>
    /// Editable form state; AddModify replaces it with a fresh instance after a successful save.
    /// </summary>
    private AddModifyUnitModel _addModify = new();

    public class AddModifyUnitModel
    {
        public string Name { get; set; } = string.Empty;
        public UnitId DefaultUnit { get; set; }
        public IEnumerable<ClassId> ClassIds { get; set; } = [];
    }

    protected override async Task OnInitializedAsync()
    {
        // If Id is set but no item matches it under this license, the form keeps its defaults and
        // the title stays empty.
        if (Id != ItemId.Empty)
        {
            var item = await ItemDb.SelectOne(p => p.Id == Id && p.LicenseId == SessionVariables.LicenseId, callerMethod: nameof(OnInitializedAsync));
            if (item != null)
			{
				_addModify = new AddModifyUnitModel
				{
					Name = item.Name,
					DefaultUnit = item.DefaultUnitId,
					ClassIds = item.ClassIds,
				};
                _title = "Modify Item";
            }
        }
        else
        {
            _title = "Add Item";
            _addModify = new();
        }
        // Sorted by class type and then by class name.
        _classes = (await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId, callerMethod: nameof(OnInitializedAsync)))
			.OrderBy(p => p.ClassType)
            .ThenBy(p => p.ClassName)
			.ToList();
        _unitLists = await UnitDb.Select(p => p.LicenseId == SessionVariables.LicenseId, callerMethod: nameof(OnInitializedAsync));
        _isVisible = true;
    }

    private async Task AddModify()
    {
        // Checks run in order, and the first failing one raises its alert and stops, so nothing is
        // written.
        if(string.IsNullOrWhiteSpace(_addModify.Name) || _addModify.DefaultUnit == UnitId.Empty)
        {
			WeakReferenceMessenger.Default.Send(new AlertModalModel
			{
				Title = "Empty",
				Message = "Item name and Default Unit must be filled",
				OkText = "Ok"
			});
			return;
		}
        if (!_addModify.ClassIds.Any())
        {
			WeakReferenceMessenger.Default.Send(new AlertModalModel
			{
				Title = "Empty",
				Message = "Minimum of 1 class must be selected",
				OkText = "Ok"
			});
			return;
		}
        // Title-casing happens before the duplicate check, so the equality comparison below sees
        // the normalised name.
        _addModify.Name = _txt.ToTitleCase(_addModify.Name);

		// These items are only consulted by the add branch; edits skip the duplicate check.
		var items = await ItemDb.Select(p => p.LicenseId == SessionVariables.LicenseId, callerMethod: nameof(AddModify));
        if (Id == ItemId.Empty)
        {
            // An item counts as a duplicate only if its name and default unit match and it shares
            // at least one class. For example, an existing "Pen" with unit A and classes {1,2}
            // blocks a new "Pen"/A/{2,3}, but not "Pen"/A/{3}.
            if (items.Exists(o => o.Name == _addModify.Name && o.DefaultUnitId == _addModify.DefaultUnit && o.ClassIds.Exists(q => _addModify.ClassIds.Any(a => a == q))))
            {
				WeakReferenceMessenger.Default.Send(new AlertModalModel
				{
					Title = "Item Exist",
					Message = "An Item with similar name, Default Unit and Classes exist",
					OkText = "Ok"
				});
				return;
			}
            ItemsModel item = new()
            {
                Id = ItemId.New(),
                LicenseId = SessionVariables.LicenseId,
                Name = _addModify.Name,
                DefaultUnitId = _addModify.DefaultUnit,
                ClassIds = _addModify.ClassIds.ToList(),
                IsVisible = true,
                Added = DateTime.UtcNow,
                LastModified = default,
            };
            await ItemDb.Insert(item, callerMethod: nameof(AddModify));
        }
        else
        {
            var existing = await ItemDb.SelectOne(p => p.Id == Id && p.LicenseId == SessionVariables.LicenseId, callerMethod: nameof(AddModify));
            if(existing == null)
            {
				WeakReferenceMessenger.Default.Send(new AlertModalModel
				{
					Title = "Not Found",
					Message = "Error querying Item",
					OkText = "Ok"
				});
				return;
			}
            else
            {
                // The record copy keeps every property not listed here, such as Id, Added and
                // IsVisible, from the stored item.
                var newItems = existing with
                {
                    Name = _addModify.Name,
                    DefaultUnitId = _addModify.DefaultUnit,
                    ClassIds = _addModify.ClassIds.ToList(),
                    LicenseId = SessionVariables.LicenseId,
                    LastModified = default,
				};
                await ItemDb.Update(newItems, callerMethod: nameof(AddModify));
			}
        }
        
		// Id still holds the route value here, so the summary and detail below reflect whether
		// this was an add or a modify.
		WeakReferenceMessenger.Default.Send(new SuccessfulActionModel { IsActionSuccessful = true });
        _addModify = new();
		WeakReferenceMessenger.Default.Send(new NotificationMessage
		{
			Summary = Id != ItemId.Empty ? "Item Modification" : "Add Item",
			Detail = $"Item {(Id != ItemId.Empty ? "Modified" : "Added")} successfully",
			Severity = NotificationSeverity.Success,
			CloseOnClick = true,
			Duration = 4000,
		});
        DialogService.Close();

	}
}
