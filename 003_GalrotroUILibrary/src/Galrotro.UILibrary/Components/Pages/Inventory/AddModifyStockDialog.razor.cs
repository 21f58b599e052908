/*
 * Backs a dialog that adds a stock entry or edits an existing one, keeping its lines in a Radzen
 * data grid where every row stays in edit mode. Initialization loads the stock when Id is set,
 * then the units and items for the session's license, then pads the rows with blank lines. After a
 * render where the grid and rows exist, the rows are switched to edit mode. ItemChanged disables
 * items already picked in a row. AddModify saves the complete rows, broadcasts success through the
 * weak-reference messenger, resets the rows and closes the dialog.
 */
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Radzen;
using Radzen.Blazor;
using System.Collections.ObjectModel;
using System.Collections;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Processors;
using System.Linq.Expressions;

namespace Galrotro.UILibrary.Components.Pages.Inventory
{
    public partial class AddModifyStockDialog : ComponentBase
    {
        /// <summary>
        /// Stays null until the grid has rendered, so OnAfterRenderAsync checks it before calling
        /// EditRows.
        /// </summary>
        private RadzenDataGrid<AddModifyStocks>? _stocksEditGrid;

        private bool _isVisible;

        /// <summary>
        /// Makes sure EditRows runs only once, not on every later render.
        /// </summary>
        private bool _isGridInitialized;

        private string _narration = string.Empty;

        private string _title = string.Empty;

        private List<AddModifyStocks> _addModify  = [];
        
        private IList<UnitModel> _unitLists = [];
        
        private IList<ItemsModel> _itemLists = [];

        private readonly ObservableCollection<ItemToDisplayViewModel> _itemsToSelect = new();

        /// <summary>
        /// Next row serial; it keeps counting across loads and resets, so rows added after a save
        /// continue the numbering.
        /// </summary>
        private int _serial = 1;

        public class AddModifyStocks
        {
            public int Serial { get; set; }

            public ItemId ItemId { get; set; }

            public UnitId UnitId { get; set; }

            public int Quantity { get; set; }
        }

        public class ItemToDisplayViewModel
        {
            public bool IsDisabled { get; set; }

            public ItemId ItemId { get; set; }

            public string Name { get; set; } = string.Empty;
        }

        [Inject] private ILocalDataAccess<StockModel>? StockDb { get; set; }

        [Inject] private ILocalDataAccess<UnitModel>? UnitDb { get; set; }

        [Inject] private ILocalDataAccess<ItemsModel>? ItemDb { get; set; }

        [Inject] private UserLocalData SessionVariables { get; set; } = null!;

        [Inject] private IClientServerSynchronise Sync { get; set; } = null!;

        [Inject] private DialogService DialogService { get; set; } = null!;
        
        [Parameter] public StockId Id { get; set; }

        private void PopulateStockItems()
        {
            // The target row count is the item count, capped at 10, minus the rows already
            // present. With 4 items and 1 loaded row this adds 3 blanks; with 25 items and 3 rows
            // it adds 7.
            var idGridVal = _itemLists.Count < 10 ? _itemLists.Count - _addModify.Count : 10 - _addModify.Count;
            // If the existing rows already reach or pass the target, the value is zero or negative
            // and nothing is added.
            if (idGridVal > 0)
            {
                for (var i = 0; i < idGridVal; i++)
                {
                    _addModify.Add(new AddModifyStocks
                    {
                        Serial = _serial++, ItemId = ItemId.Empty, UnitId = UnitId.Empty, Quantity = 0
                    });
                }
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // An empty StockId means add mode; any other value loads that stock for editing.
            if (Id == StockId.Empty)
            {
                _title = "Add Stock";
                _addModify = [];
            }
            else
            {
                var stockModel = await StockDb!.SelectOne(p => p.Id == Id);

                // If the stock is not found, the row list stays empty and the title stays empty.
                if (stockModel is not null)
                {
                    _addModify = [];
                    foreach (var d in stockModel.Stocks)
                    {
                        _addModify.Add(new AddModifyStocks
                        {
                            Serial = _serial++, ItemId = d.ItemId, UnitId = d.UnitId, Quantity = d.Quantity,
                        });
                        _narration = stockModel.Narration;
                    }

                    _title = "Modify Stock Details";

                }
            }
            // Items and units are limited to the current session's license and are loaded before
            // padding, because PopulateStockItems depends on the item count.
            _unitLists = await UnitDb!.Select(p => p.LicenseId == SessionVariables.LicenseId);
            
            _itemLists = await ItemDb!.Select(p => p.LicenseId == SessionVariables.LicenseId);
            
            PopulateStockItems();

            // Every item starts enabled; only ItemChanged recomputes the disabled flags from the
            // rows.
            foreach (var m in _itemLists)
                _itemsToSelect.Add(new ItemToDisplayViewModel { IsDisabled = false, ItemId = m.Id, Name = m.Name });
            
            _isVisible = true;

        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The rows come after the first render (OnInitializedAsync waits on the local database): they are put in edit mode once there.
            if (!_isGridInitialized && _stocksEditGrid is not null && _addModify.Count > 0)
            {
                await _stocksEditGrid.EditRows(_addModify);
                _isGridInitialized = true;
            }
        }

        private void ItemChanged()
        {
            // Blank rows are skipped so the empty ItemId never matches a selectable item.
            var selectedItemIds = _addModify.Where(i => i.ItemId != ItemId.Empty)
                .Select(i => i.ItemId).ToList();
            
            // The flags are changed on the existing view models, and the collection itself is not
            // altered. With rows holding items A and B, only A and B become disabled.
            _itemsToSelect.ToList().ForEach(d=>d.IsDisabled = selectedItemIds.Contains(d.ItemId));
        }

        private async Task AddModify()
        {
            // Only rows with an item, a unit and a positive quantity are kept, so a row with
            // quantity 0 is dropped.
            var stockListModels = _addModify.Where(i => i.ItemId != ItemId.Empty && i.UnitId != UnitId.Empty && i.Quantity > 0)
                .Select(i => new StockListModel { ItemId = i.ItemId, UnitId = i.UnitId, Quantity = i.Quantity }).ToList();
            
            // If no row qualifies, nothing is saved and the dialog stays open.
            if (stockListModels.Count > 0)
            {
                if (Id == StockId.Empty)
                {
                    var stock = new StockModel
                    {   Id = StockId.New(),
                        LicenseId = SessionVariables.LicenseId,
                        Narration = _narration,
                        Posted = DateTime.UtcNow,
                        PostedBy = SessionVariables.UserId,
                        Stocks = stockListModels,
                        LastModified = default
                    };
                    await StockDb!.Insert(stock);
                }
                else
                {
                    //Modify
                    var stockModel = await StockDb!.SelectOne(p => p.Id == Id);

                    // If the stock has vanished, an alert is sent and the method returns, leaving
                    // the dialog open.
                    if (stockModel == null)
                    {
                        WeakReferenceMessenger.Default.Send(new AlertModalModel()
                        {
                            Title = "Not Found",
                            Message = "Error querying Item",
                            OkText = "Ok"
                        });

                        return;
                    }

                    // The record copy keeps Id, LicenseId, Posted and PostedBy, and replaces only
                    // the narration, lines and LastModified.
                    var stock = stockModel with
                    {
                        Narration = _narration,
                        Stocks = stockListModels,
                        LastModified = default
                    };

                    await StockDb!.Update(stock);
                }

                WeakReferenceMessenger.Default.Send(new SuccessfulActionModel { IsActionSuccessful = true });

                // The rows are reset to blanks, with serials continuing from the current counter.
                _addModify = [];

                PopulateStockItems();
                
                // Id still holds the dialog's parameter, so it picks the add or modify wording.
                WeakReferenceMessenger.Default.Send(new NotificationMessage()
                {
                    Summary = Id != StockId.Empty ? "Stock Modification" : "Add Stock",
                    Detail = $"Stock {(Id != StockId.Empty ? "Modified" : "Added")} successfully",
                    Severity = NotificationSeverity.Success,
                    CloseOnClick = true,
                    Duration = 4000
                });

                // Closes the dialog with a null result; success is reported only through the
                // messages sent above.
                DialogService.Close(null);
            }
        }
    }
}
