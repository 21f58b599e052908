/*
 * Serves a routed, authorized sales form that either adds a new student sale or edits an existing
 * one. SalesId.Empty in Id means add mode. OnInitializedAsync loads the license's units, items,
 * students and stock counts, builds the selectable item and student lists, loads the stored sale
 * rows when editing, and pads the grid with blank rows. ItemChanged keeps item choices exclusive
 * across rows and refreshes each row's quantity ceiling. AddModify turns the completed rows into a
 * sale record, inserts or updates it, then broadcasts success messages and closes the dialog.
 */
using System.Collections.ObjectModel;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Processors;
using static CommonLibrary.Processor.Functions;

namespace Galrotro.UILibrary.Components.Pages.Sales;

[Authorize]
[Route("/Inventory/AddModifyStudentSales/{Id}")]
public partial class AddModifyStudentSalesDialog : ComponentBase
{
    /// <summary>
    /// Comes from the route. SalesId.Empty selects add mode; any other value is looked up in
    /// SalesDb when editing.
    /// </summary>
    [Parameter]
    public SalesId Id { get; set; }

    private string _narration = string.Empty;
    private string _title = string.Empty;
    /// <summary>
    /// Holds the student chosen in the form. In edit mode it is loaded from the stored sale and
    /// written back on save.
    /// </summary>
    private StudentId _selectedStudent;
    /// <summary>
    /// Holds the grid rows, both loaded and blank. It is replaced rather than cleared in several
    /// places, so the grid is bound to whichever list is current.
    /// </summary>
    private List<AddModifyStudentSalesViewModel> _addModify = new();
    private IList<UnitModel> _unitLists = new List<UnitModel>();
    private IList<ItemsModel> _itemLists = new List<ItemsModel>();
    private readonly ObservableCollection<ItemToDisplayViewModel> _itemsToSelect = new();
    /// <summary>
    /// _serial and _counter only ever increase during the component's life. Rows added after a
    /// reset keep numbering on, which keeps each UniqueName distinct.
    /// </summary>
    private int _serial = 1;
    private readonly IList<StudentDisplayViewModel> _studentList = new List<StudentDisplayViewModel>();
    private int _counter = 1;
    private RadzenDataGrid<AddModifyStudentSalesViewModel> _salesEditGrid = null!;
    /// <summary>
    /// Stops OnAfterRenderAsync from putting the rows into edit mode more than once.
    /// </summary>
    private bool _isGridInitialized;
    /// <summary>
    /// Running total of Quantity times Amount over all rows, recomputed on load and by
    /// AmountChanged.
    /// </summary>
    private decimal _itemTotal;
    /// <summary>
    /// Set only after loading finishes in OnInitializedAsync.
    /// </summary>
    private bool _isVisible;

    public class StudentDisplayViewModel
    {
        public StudentId Id { get; set; }
        public string Fullname { get; set; } = string.Empty;
    }

    public class AddModifyStudentSalesViewModel
    {
        public int Serial { get; set; }
        public ItemId ItemId { get; set; }
        public UnitId UnitId { get; set; }
        public int Quantity { get; set; }
        public int MaxQuantity { get; set; }
        public decimal Amount { get; set; }

        public string UniqueName { get; set; } = string.Empty;
    }

    public class ItemToDisplayViewModel
    {
        public bool IsDisabled { get; set; }
        public ItemId ItemId { get; set; }
        public int StockCount { get; set; }
        public string Name { get; set; } = string.Empty;
    }

    /// <summary>
    /// Pads the grid with blank rows. With fewer than 20 items, rows are added up to the item
    /// count, so 5 items and 2 rows gives 3 more. Otherwise rows are added up to 10, so 30 items
    /// and 4 rows gives 6 more. Nothing is added when the target is already met.
    /// </summary>
    private void PopulateStockItems()
    {
        var listToAdd = _itemLists.Count < 20 ? _itemLists.Count - _addModify.Count : 10 - _addModify.Count;

        if (listToAdd <= 0)
        {
            return;
        }

        for (var i = 0; i < listToAdd; i++)
        {
            // Each blank row defaults its unit to the one named "Pcs", or UnitId.Empty if no such
            // unit exists. AddModify later drops rows with an empty item or unit.
            _addModify.Add(new AddModifyStudentSalesViewModel
            {
                Serial = _serial++,
                ItemId = ItemId.Empty,
                UnitId = _unitLists.FirstOrDefault(p => p.Name == "Pcs")?.Id ?? UnitId.Empty,
                Quantity = 0,
                Amount = 0.1M,
                UniqueName = $"SalesOrder{_counter++}"
            });
        }
    }
    #region Entry Point

    protected override async Task OnInitializedAsync()
    {
        // Units and items are filtered to the session's license and capped at 5000 records each.
        _unitLists = (await UnitDb.Select(a => a.LicenseId == SessionVariables.LicenseId, limit: 5000)).ToList();
        _itemLists = (await ItemDb.Select(a => a.LicenseId == SessionVariables.LicenseId, limit: 5000)).ToList();
        // Only the fields needed to build each display name and Id are requested for each student.
        var includes = GetIncludes<StudentDetailsModel>(p => p.Id, p => p.Surname, p => p.Firstname, p => p.Othernames);
        var studentList = await StudentDb.Include(p => p.LicenseId == SessionVariables.LicenseId, includes,
            sort: p => p.Surname, isAscending: true, limit: 5000);

        foreach (var st in studentList)
        {
            _studentList.Add(new StudentDisplayViewModel
            {
                Id = st.Id,
                Fullname = st.Fullname(),
            });
        }

        // Fetches stock records whose ItemId matches any loaded item. When an item has several
        // records, FirstOrDefault below takes only the first count.
        var stockStored = await StockBookDb.Select(p => _itemLists.Select(a => a.Id).Any(q => q == p.ItemId),
            limit: 5000);

        foreach (var i in _itemLists)
        {
            _itemsToSelect.Add(
                new ItemToDisplayViewModel
                {
                    IsDisabled = false,
                    ItemId = i.Id,
                    Name = i.Name,
                    StockCount =
                        stockStored.FirstOrDefault(p => p.ItemId == i.Id)?.StockCount ??
                        0
                });
        }

        // Add mode starts from an empty row list, and PopulateStockItems then fills it with blank
        // rows.
        if (Id == SalesId.Empty)
        {
            _title = "Add Sales";
            _addModify = new List<AddModifyStudentSalesViewModel>();
        }
        else
        {
            var stockCheck =
                await SalesDb.SelectOne(p => p.Id == Id);
            if (stockCheck != null)
            {
                _addModify = new List<AddModifyStudentSalesViewModel>();
                foreach (var s in stockCheck.Sales)
                {
                    // MaxQuantity lets an edited row reclaim the quantity it already holds. With
                    // stock 7 and a saved quantity of 3, the ceiling is 10. If the item has no
                    // entry in _itemsToSelect, null plus 3 stays null and the ceiling falls to 0.
                    _addModify.Add(new AddModifyStudentSalesViewModel
                    {
                        Serial = _serial++,
                        ItemId = s.ItemId,
                        UnitId = s.UnitId,
                        Quantity = s.Quantity,
                        Amount = s.Amount,
                        UniqueName = $"SalesOrder{_counter++}",
                        MaxQuantity = (_itemsToSelect.FirstOrDefault(p => p.ItemId == s.ItemId)?.StockCount +
                                       s.Quantity) ?? 0
                    });
                }

                _itemTotal = _addModify.Sum(p => p.Quantity * p.Amount);
                _selectedStudent = stockCheck.StudentId;
                _narration = stockCheck.Narration;
                _title = "Modify Sales Details";
            }
        }

        // Runs in both modes, so an edited sale also gets blank rows up to the padding target.
        PopulateStockItems();
        _isVisible = true;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The grid reference exists only after the first render. Until it is set, and once
        // initialization is done, nothing happens.
        if (_isGridInitialized || _salesEditGrid == null)
        {
            return;
        }
        
        // ReSharper disable once PossibleMultipleEnumeration
        await _salesEditGrid.EditRows(_addModify);
        _isGridInitialized = true;
    }
    #endregion

    #region Click Events

    /// <summary>
    /// Marks every item already chosen in any row as disabled, so it can't be picked twice. The row
    /// at the same position as each entry in _itemsToSelect gets a new MaxQuantity from that row's
    /// own item; entries past the last row are skipped. In edit mode the ceiling also adds the
    /// quantity saved for that item in the stored sale, and the method returns before the add-mode
    /// pass.
    /// </summary>
    private async Task ItemChanged()
    {
        if (Id != SalesId.Empty)
        {
            var stockCheck =
                await SalesDb.SelectOne(p => p.Id == Id);
            if (stockCheck != null)
            {
                var stockItemIds = _addModify.Where(p => p.ItemId != ItemId.Empty)
                                             .Select(p => p.ItemId)
                                             .ToList();
                foreach (var i in _itemsToSelect)
                {
                    var index = _itemsToSelect.IndexOf(i);
                    _itemsToSelect[index].IsDisabled = stockItemIds.Contains(i.ItemId);
                    if (index >= _addModify.Count)
                    {
                        continue;
                    }

                    _addModify[index].MaxQuantity = (stockCheck.Sales.FirstOrDefault(p => p.ItemId == _addModify[index].ItemId)
                                                       ?.Quantity ?? 0) +
                                                   (_itemsToSelect.FirstOrDefault(p => p.ItemId == _addModify[index].ItemId)?.StockCount ??
                                                   0);
                }

                return;
            }
        }

        // Add-mode pass, also reached in edit mode when the stored sale is not found. Here the
        // ceiling is the stock count alone, or 0 if the item is unknown.
        var itemIds = _addModify.Where(p => p.ItemId != ItemId.Empty)
                                .Select(p => p.ItemId)
                                .ToList();
        foreach (var i in _itemsToSelect)
        {
            var index = _itemsToSelect.IndexOf(i);
            _itemsToSelect[index].IsDisabled = itemIds.Contains(i.ItemId);
            if (index >= _addModify.Count)
            {
                continue;
            }

            _addModify[index].MaxQuantity = _itemsToSelect.FirstOrDefault(p => p.ItemId == _addModify[index].ItemId)?.StockCount ?? 0;
        }
    }

    private async Task AddModify()
    {
        // ReSharper disable once PossibleMultipleEnumeration        
        var filtered = _addModify.Where(i => i.ItemId != ItemId.Empty
                                             && i.UnitId != UnitId.Empty
                                             && i.Quantity > 0)
                                 .ToList();
        var stockList = filtered.Select(i => new SalesListModel
                                 {
                                     ItemId = i.ItemId,
                                     UnitId = i.UnitId,
                                     Quantity = i.Quantity,
                                     Amount = i.Amount
                                 })
                                 .ToList();
        if (Id == SalesId.Empty)
        {
            // A new sale gets a fresh Id plus the session's license and user, stamped with the
            // current UTC time.
            var newSales = new StudentSalesModel
            {
                Id = SalesId.New(),
                LicenseId = SessionVariables.LicenseId,
                Narration = _narration,
                Posted = DateTime.UtcNow,
                PostedBy = SessionVariables.UserId,
                Sales = stockList,
                LastModified = default,
                StudentId = _selectedStudent
            };
            await SalesDb.Insert(newSales);
        }
        else
        {
            var stockCheck =
                await SalesDb.SelectOne(p => p.Id == Id);
            // If the sale has disappeared, an alert is sent and the method returns, so the dialog
            // stays open and no success message goes out.
            if (stockCheck == null)
            {
                WeakReferenceMessenger.Default.Send(
                                      new AlertModalModel
                                      {
                                          Title = "Not Found",
                                          Message = "Error querying Sales",
                                          OkText = "Ok"
                                      });
                return;
            }

            // Copies the stored record and replaces only the narration, student and row list,
            // keeping the other fields as loaded.
            var salesUpdate = stockCheck with
            {
                Narration = _narration,
                StudentId = _selectedStudent,
                Sales = stockList,
                LastModified = default
            };

            await SalesDb.Update(salesUpdate);
        }

        // Success is broadcast before the rows are reset and the dialog closes. The summary and
        // detail text change with the mode, based on Id.
        WeakReferenceMessenger.Default.Send(new SuccessfulActionModel { IsActionSuccessful = true });
        _addModify = new List<AddModifyStudentSalesViewModel>();
        PopulateStockItems();
        WeakReferenceMessenger.Default.Send(new NotificationMessage
        {
            Summary = Id != SalesId.Empty ? "Sales Modification" : "Add Sales",
            Detail = $"Sales {(Id != SalesId.Empty ? "Modified" : "Added")} successfully",
            Severity = NotificationSeverity.Success,
            CloseOnClick = true,
            Duration = 4000
        });
        DialogService.Close();
    }

    #endregion

    #region Injections

    [Inject]
    private DialogService DialogService { get; set; } = null!;

    [Inject]
    private IClientServerSynchronise Sync { get; set; } = null!;

    [Inject]
    private UserLocalData SessionVariables { get; set; } = null!;

    [Inject]
    private ILocalDataAccess<StudentDetailsModel> StudentDb { get; set; } = null!;

    [Inject]
    private ILocalDataAccess<StockBookModel> StockBookDb { get; set; } = null!;

    [Inject]
    private ILocalDataAccess<ItemsModel> ItemDb { get; set; } = null!;

    [Inject]
    private ILocalDataAccess<UnitModel> UnitDb { get; set; } = null!;

    [Inject]
    private ILocalDataAccess<StudentSalesModel> SalesDb { get; set; } = null!;

    /// <summary>
    /// Recomputes the total from all rows. For example, 3 × 1.5 plus 2 × 4 gives 12.5.
    /// </summary>
    private void AmountChanged()
    {
        _itemTotal = _addModify.Sum(p => p.Amount * p.Quantity);
    }

    private string GetMaxInputError(int stockCount)
    {
        return "";
    }

    #endregion
}
