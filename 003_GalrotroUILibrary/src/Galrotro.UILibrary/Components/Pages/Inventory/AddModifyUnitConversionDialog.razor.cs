/*
 * Renders, through a hand-built render tree, a form for creating or editing one unit conversion
 * that belongs to the current session's license. OnInitializedAsync loads the license's units and,
 * when Id is not Empty, the existing conversion, then shows the fieldset. Two dropdowns and a
 * numeric field bind into the shared _addModify model, and picking a main unit rebuilds the sub
 * unit list without that unit. AddModify validates the model, rejects a duplicate pair when
 * adding, inserts or updates through local data access, starts a background sync when online, then
 * sends messenger notifications and closes the dialog.
 */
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
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Inventory;

[Authorize]
[Route("/Inventory/AddModifyUnitConv/{Id}")]
public class AddModifyUnitConversionDialog : ComponentBase
{
    /// <summary>
    /// The button column gets larger padding (rz-p-5 against rz-p-2) and right-aligned content.
    /// </summary>
    private const string ColumnClass = "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-2";
    private const string ButtonColumnClass = "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-5 text-end";

    /// <summary>
    /// Stays false until OnInitializedAsync finishes, so the fieldset is hidden during the first
    /// renders that happen while the unit lists are still loading.
    /// </summary>
    private bool _isVisible;

    /// <summary>
    /// Each RenderFragment lambda writes into its own builder pass, which is why sequence numbering
    /// restarts at 0 inside the fieldset, row and column fragments.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenFieldset>(0);
        builder.AddAttribute(1, "Text", _title);
        builder.AddAttribute(2, "Visible", _isVisible);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(fieldset =>
        {
            fieldset.OpenComponent<RadzenRow>(0);
            fieldset.AddAttribute(1, "class", "rz-border-info-light");
            fieldset.AddAttribute(2, "Gap", "1rem");
            fieldset.AddAttribute(3, "ChildContent", (RenderFragment)(row =>
            {
                // Content numbering starts at 4 because AddCaption uses sequences 0 to 3 in the
                // same fragment.
                AddColumn(row, 0, ColumnClass, column =>
                {
                    AddCaption(column, "Main Unit");
                    column.OpenComponent<RadzenDropDown<UnitId>>(4);
                    column.AddAttribute(5, "Data", _mainUnitList);
                    column.AddAttribute(6, "Name", "SelectMainUnit");
                    column.AddAttribute(7, "class", "form-select");
                    column.AddAttribute(8, "TextProperty", "Name");
                    column.AddAttribute(9, "ValueProperty", "Id");
                    // MainUnitChanged filters the sub unit list using _addModify.MainUnit, not the
                    // value carried by the event.
                    column.AddAttribute(10, "Change", EventCallback.Factory.Create<object>(this, MainUnitChanged));
                    column.AddAttribute(11, "Placeholder", "Select Main Unit");
                    column.AddAttribute(12, "Value", _addModify.MainUnit);
                    column.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<UnitId>(this, value => _addModify.MainUnit = value));
                    // Identifies the bound property for Blazor's form and validation support.
                    column.AddAttribute(14, "ValueExpression", (Expression<Func<UnitId>>)(() => _addModify.MainUnit));
                    column.CloseComponent();
                });
                AddColumn(row, 1, ColumnClass, column =>
                {
                    AddCaption(column, "Sub Unit");
                    column.OpenComponent<RadzenDropDown<UnitId>>(4);
                    // On add, this list stays empty until a main unit is picked, so the sub unit
                    // dropdown has no options at first.
                    column.AddAttribute(5, "Data", _subUnitList);
                    column.AddAttribute(6, "Name", "SelectSubUnit");
                    column.AddAttribute(7, "class", "form-select");
                    column.AddAttribute(8, "TextProperty", "Name");
                    column.AddAttribute(9, "ValueProperty", "Id");
                    column.AddAttribute(10, "Placeholder", "Select Sub | Target Unit");
                    column.AddAttribute(11, "Value", _addModify.SubUnit);
                    column.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<UnitId>(this, value => _addModify.SubUnit = value));
                    column.AddAttribute(13, "ValueExpression", (Expression<Func<UnitId>>)(() => _addModify.SubUnit));
                    column.CloseComponent();
                });
                AddColumn(row, 2, ColumnClass, column =>
                {
                    AddCaption(column, "Unit Description");
                    // The spinner is hidden, so the factor can only be typed; AddModify rejects
                    // any value of 0 or below.
                    column.OpenComponent<RadzenNumeric<double>>(4);
                    column.AddAttribute(5, "ShowUpDown", false);
                    column.AddAttribute(6, "class", "form-control");
                    column.AddAttribute(7, "Placeholder", "Enter Conversion Factor");
                    column.AddAttribute(8, "Value", _addModify.ConversionFactor);
                    column.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<double>(this, value => _addModify.ConversionFactor = value));
                    column.AddAttribute(10, "ValueExpression", (Expression<Func<double>>)(() => _addModify.ConversionFactor));
                    column.CloseComponent();
                });
                AddColumn(row, 3, ButtonColumnClass, column =>
                {
                    column.OpenComponent<RadzenButton>(0);
                    // An Empty Id means add mode; the label and icon switch to their edit forms
                    // otherwise.
                    column.AddAttribute(1, "Text", Id == UnitConversionId.Empty ? "Add Unit Conversion" : "Modify Unit Conversion");
                    column.AddAttribute(2, "ButtonStyle", ButtonStyle.Success);
                    column.AddAttribute(3, "ButtonType", ButtonType.Submit);
                    column.AddAttribute(4, "Icon", Id == UnitConversionId.Empty ? "add" : "edit");
                    column.AddAttribute(5, "Variant", Variant.Filled);
                    column.AddAttribute(6, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddModify));
                    column.CloseComponent();
                });
            }));
            fieldset.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Size 12 spans the full row width, so the four columns stack vertically. The region scopes
    /// the column's sequence numbers apart from those of the calling fragment.
    /// </summary>
    private static void AddColumn(RenderTreeBuilder builder, int sequence, string cssClass, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddAttribute(1, "Size", 12);
        builder.AddAttribute(2, "class", cssClass);
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Takes sequences 0 to 3, so callers continue numbering at 4.
    /// </summary>
    private static void AddCaption(RenderTreeBuilder builder, string text)
    {
        builder.OpenComponent<RadzenText>(0);
        builder.AddAttribute(1, "TextStyle", TextStyle.Subtitle2);
        builder.AddAttribute(2, "TagName", TagName.H5);
        builder.AddAttribute(3, "Text", text);
        builder.CloseComponent();
    }

    [Parameter]
    public UnitConversionId Id { get; set; }
    protected override async Task OnInitializedAsync()
    {
        // Only units whose LicenseId matches the session are offered.
        _unitLists = await UnitDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        if (Id == UnitConversionId.Empty)
        {
            _title = "Add Unit Conversion";
            _addModify = new();
        }
        else
        {
            // If no conversion with this Id exists, _addModify keeps its blank default and the
            // title stays empty.
            var conv = await UnitConvDb.SelectOne(p => p.Id == Id);
            if (conv != null)
            {
                _addModify = new()
                {
                    MainUnit = conv.MainUnitId, SubUnit = conv.TargetUnitId, 
                    ConversionFactor = conv.ConversionFactor
                };
                // Edit mode prepares the sub list here because MainUnitChanged only runs when the
                // user changes the main unit.
                _subUnitList = _unitLists.Where(p => p.Id != _addModify.MainUnit).ToList();
                _title = "Modify Unit Conversion";
            }
        }

        // The main unit list always gets every license unit, in both modes.
        _mainUnitList = _unitLists;
        _isVisible = true;
    }

    private async Task AddModify()
    {
        // For example, a factor of 0 or -2.5 is refused here, as is either unit still equal to
        // UnitId.Empty.
        if (_addModify.MainUnit == UnitId.Empty || _addModify.SubUnit == UnitId.Empty || _addModify.ConversionFactor <= 0)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                 Title = "Empty", Message = "Main or Sub Unit and Conversion Factor cannot be empty", OkText="Ok"
            });
            return;
        }

        // The loaded list is only consulted in add mode.
        var unitList = await UnitConvDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        if (Id == UnitConversionId.Empty)
        {
            // Only the same ordered pair counts as a duplicate: with kg to g stored, adding g to
            // kg is still accepted.
            if (unitList.Exists(o => o.MainUnitId == _addModify.MainUnit && o.TargetUnitId == _addModify.SubUnit))
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel
                {
                    Title = "Unit Exist", Message = "A Unit with same name exist", OkText="Ok"
                });
                return;
            }
            // Added is stamped in UTC and LastModified left at its default.
            var unit = new UnitConversionModel
            {
                Id = UnitConversionId.New(),
                LicenseId = SessionVariables.LicenseId,
                MainUnitId = _addModify.MainUnit,
                TargetUnitId = _addModify.SubUnit,
                ConversionFactor = _addModify.ConversionFactor,
                Added = DateTime.UtcNow,
                LastModified = default
            };
            await UnitConvDb.Insert(unit);
        }
        else
        {
            // The record is read again rather than reused from initialization, and the with
            // expression below carries over the remaining fields such as Id and Added.
            var unitConv = await UnitConvDb.SelectOne(p => p.Id == Id);
            if (unitConv == null)
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel
                {
                    Title = "Not Found", Message = "Error querying Unit", OkText="Ok"
                });
                return;
            }
            var unitToBeModified = unitConv with
            {
                MainUnitId = _addModify.MainUnit,
                TargetUnitId = _addModify.SubUnit,
                ConversionFactor = _addModify.ConversionFactor,
                LicenseId = SessionVariables.LicenseId,
                LastModified = default
            };
            await UnitConvDb.Update(unitToBeModified);
        }
        
        // The sync is not awaited, so the dialog closes without waiting for it.
        if (SessionVariables.IsInternetAvailable)
        {
            Sync.SynchroniseUnitConverter().SafeFireAndForget();
        }
        // Announces the success through the default messenger to whatever recipients are
        // registered for this message type.
        WeakReferenceMessenger.Default.Send(new SuccessfulActionModel { IsActionSuccessful = true });
        // Resetting the model does not affect the notification text below, which depends only on
        // Id.
        _addModify = new();
        WeakReferenceMessenger.Default.Send(new NotificationMessage
        {
            Summary = Id != UnitConversionId.Empty ? "Unit Conversion Modification" : "Add Unit Conversion",
            Detail = $"Unit Conversion {(Id != UnitConversionId.Empty ? "Modified" : "Added")} successfully",
            Severity = NotificationSeverity.Success,
            CloseOnClick = true,
            Duration = 4000
        });
        DialogService.Close();
    }

    /// <summary>
    /// ConversionFactor starts at 0, so a fresh model fails validation until a positive factor is
    /// entered.
    /// </summary>
    public class AddModifyUnitModel
    {
        public UnitId MainUnit { get; set; }
        public UnitId SubUnit { get; set; }
        public double ConversionFactor { get; set; }
    }
    /// <summary>
    /// Only the sub unit options change; _addModify.SubUnit keeps its current value even if it now
    /// equals the new main unit.
    /// </summary>
    private void MainUnitChanged()
    {
        _subUnitList = _unitLists.Where(p => p.Id != _addModify.MainUnit).ToList();
    }

    private string _title = string.Empty;
    /// <summary>
    /// Holds every unit for the license; _mainUnitList is assigned this same list, and _subUnitList
    /// is a filtered copy of it.
    /// </summary>
    private IList<UnitModel> _unitLists = new List<UnitModel>();
    private IList<UnitModel> _mainUnitList = new List<UnitModel>();
    private IList<UnitModel> _subUnitList = new List<UnitModel>();
    private AddModifyUnitModel _addModify = new();
    /// <summary>
    /// The null-forgiving defaults only satisfy nullability checks; the injected services are read
    /// only in OnInitializedAsync and AddModify.
    /// </summary>
    [Inject] private ILocalDataAccess<UnitModel> UnitDb { get; set; } = null!;
    [Inject] private ILocalDataAccess<UnitConversionModel> UnitConvDb { get; set; } = null!;
    [Inject] private UserLocalData SessionVariables { get; set; } = null!;
    [Inject] private IClientServerSynchronise Sync { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
}
