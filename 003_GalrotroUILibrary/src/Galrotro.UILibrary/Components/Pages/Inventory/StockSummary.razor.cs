/*
 * A Blazor page, open only to authorized users, shows the current license's stock book records in
 * a paged, sortable, filterable Radzen grid inside a fieldset. On initialization it starts a stock
 * book sync without awaiting it, then loads stock books and items whose LicenseId matches the
 * session's. The render tree reads both lists: rows come from the stock books, and each row's item
 * name is found by matching its ItemId against the loaded items.
 */
using AsyncAwaitBestPractices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UIApplicationLayer.DataAccess;

namespace Galrotro.UILibrary.Components.Pages.Inventory
{
    [Route("/Inventory/StockSummary")]
    [Authorize]
    public class StockSummary : ComponentBase
    {
        #region Fields
        [Inject] private ILocalDataAccess<CommonLibrary.Models.ItemsModel> ItemDb { get; set; }

        [Inject] private ILocalDataAccess<CommonLibrary.Models.StockBookModel> StockBookDb { get; set; }
        [Inject] private CommonLibrary.Processor.UserLocalData SessionVariables { get; set; }
        [Inject] private UIApplicationLayer.Processors.IClientServerSynchronise Sync { get; set; }

        /// <summary>
        /// Both lists start empty so that the first render, which Blazor runs when
        /// OnInitializedAsync first yields, has non-null data and shows the empty template.
        /// OnInitializedAsync then replaces each list with a new one.
        /// </summary>
        private IList<CommonLibrary.Models.StockBookModel> _stockBooks = new List<CommonLibrary.Models.StockBookModel>();
        private IList<CommonLibrary.Models.ItemsModel> _items = new List<CommonLibrary.Models.ItemsModel>();

        #endregion

        #region Layout

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers are fixed constants tied to each call site. Blazor's diffing
            // compares them between renders, so they must stay the same for a given call.
            builder.OpenComponent<RadzenFieldset>(0);
            builder.AddComponentParameter(1, "Text", "Stock Summary");
            builder.AddComponentParameter(2, "Icon", "inventory");
            builder.AddComponentParameter(3, "AllowCollapse", false);
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(fieldsetBuilder =>
            {
                fieldsetBuilder.OpenComponent<RadzenDataGrid<CommonLibrary.Models.StockBookModel>>(5);
                fieldsetBuilder.AddComponentParameter(6, "AllowFiltering", true);
                fieldsetBuilder.AddComponentParameter(7, "FilterPopupRenderMode", PopupRenderMode.Initial);
                fieldsetBuilder.AddComponentParameter(8, "AllowPaging", true);
                fieldsetBuilder.AddComponentParameter(9, "PageSize", 10);
                fieldsetBuilder.AddComponentParameter(10, "ColumnWidth", "200px");
                fieldsetBuilder.AddComponentParameter(11, "AllowSorting", true);
                // The grid gets whichever list the field refers to at render time, so the render
                // after initialization finishes passes the loaded records.
                fieldsetBuilder.AddComponentParameter(12, "Data", (IEnumerable<CommonLibrary.Models.StockBookModel>)_stockBooks);
                fieldsetBuilder.AddComponentParameter(13, "AllowColumnResize", true);
                fieldsetBuilder.AddComponentParameter(14, "ShowPagingSummary", true);
                fieldsetBuilder.AddComponentParameter(15, "EmptyText", "No records to display.");
                fieldsetBuilder.AddComponentParameter(16, "EmptyTemplate", (RenderFragment)(emptyBuilder =>
                {
                    emptyBuilder.AddMarkupContent(17, "<p style=\"color: lightgrey; font-size: 24px; text-align: center; margin: 2rem;\">\r\n                No records to display.\r\n            </p>");
                }));
                fieldsetBuilder.AddComponentParameter(18, "Columns", (RenderFragment)(columnsBuilder =>
                {
                    columnsBuilder.OpenComponent<RadzenDataGridColumn<CommonLibrary.Models.StockBookModel>>(19);
                    columnsBuilder.AddComponentParameter(20, "Title", "#");
                    columnsBuilder.AddComponentParameter(21, "Template", (RenderFragment<CommonLibrary.Models.StockBookModel>)(data => cellBuilder =>
                    {
                        // The row number is the record's position in _stockBooks plus one, not its
                        // position in the sorted or filtered grid. If the fifth loaded record is
                        // sorted to the top, it still shows 5. Each cell runs a linear IndexOf.
                        cellBuilder.AddContent(22, _stockBooks.IndexOf(data) + 1);
                    }));
                    columnsBuilder.CloseComponent();

                    columnsBuilder.OpenComponent<RadzenDataGridColumn<CommonLibrary.Models.StockBookModel>>(24);
                    columnsBuilder.AddComponentParameter(25, "Title", "Item");
                    columnsBuilder.AddComponentParameter(26, "Template", (RenderFragment<CommonLibrary.Models.StockBookModel>)(item => cellBuilder =>
                    {
                        // Each cell does a linear search of _items. When no loaded item has this
                        // ItemId, FirstOrDefault returns null and ?. passes null, so the cell
                        // stays blank.
                        cellBuilder.AddContent(27, _items.FirstOrDefault(p => p.Id == item.ItemId)?.Name);
                    }));
                    columnsBuilder.CloseComponent();

                    columnsBuilder.OpenComponent<RadzenDataGridColumn<CommonLibrary.Models.StockBookModel>>(29);
                    columnsBuilder.AddComponentParameter(30, "Title", "Available Stock");
                    // This is the only column bound by a Property name. The others draw their
                    // cells through templates.
                    columnsBuilder.AddComponentParameter(31, "Property", "StockCount");
                    columnsBuilder.CloseComponent();

                    columnsBuilder.OpenComponent<RadzenDataGridColumn<CommonLibrary.Models.StockBookModel>>(33);
                    columnsBuilder.AddComponentParameter(34, "Title", "Last Updated");
                    columnsBuilder.AddComponentParameter(35, "Template", (RenderFragment<CommonLibrary.Models.StockBookModel>)(item => cellBuilder =>
                    {
                        // "D" is the current culture's long date pattern, so no time of day is
                        // shown.
                        cellBuilder.AddContent(36, item.LastModified.ToString("D"));
                    }));
                    columnsBuilder.CloseComponent();
                }));
                fieldsetBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        #endregion

        #region Fetch Functions

        protected override async Task OnInitializedAsync()
        {
            // The sync is not awaited, so the local reads below may run before it finishes.
            // Nothing on this page reloads the lists afterwards.
            Sync.SynchroniseStockBooks().SafeFireAndForget();
            // Only records whose LicenseId equals the session's LicenseId are read, for both stock
            // books and items.
            _stockBooks = await StockBookDb.Select(p => (p.LicenseId == SessionVariables.LicenseId), 0, 5000);
            _items = await ItemDb.Select(p => (p.LicenseId == SessionVariables.LicenseId), 0, 5000);
        }

        #endregion
    }
}
