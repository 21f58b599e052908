/*
 * Wraps RadzenPager with fixed paging settings, so callers supply only the total Count, the
 * current PageSize and two change callbacks. The pager is built in code with a summary line, right
 * alignment and page-size choices from 5 to 50. Page and page-size changes go straight to the
 * parent's callbacks. This component keeps no paging state of its own, so the parent must store
 * the new page or size and pass it back in.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen.Blazor;

namespace Galrotro.UILibrary.Components.AAAComponent
{
    [Authorize]
    public class PagerComponent : ComponentBase
    {
        [Parameter]
        public int PageSize { get; set; }
        [Parameter]
        public int Count { get; set; }

        [Parameter]
        public EventCallback<int> PageSizeChanged { get; set; }
        [Parameter]
        public EventCallback<Radzen.PagerEventArgs> PageChanged { get; set; }

        /// <summary>
        /// RadzenPager supplies the values for the three placeholders when it renders the summary.
        /// </summary>
        private const string PagingSummaryFormat = "Displaying record {0} of {1} (total {2} records)";

        private readonly List<int> _pageSizeOptions;
        private RadzenPager _pagerRef;

        public PagerComponent()
        {
            // Each instance gets its own list, and these values become the choices in the
            // page-size dropdown.
            this._pageSizeOptions = [5, 10, 20, 30, 40, 50];
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers are fixed literals so Blazor's diffing can match these frames
            // across renders; keep them constant when adding parameters.
            builder.OpenComponent<RadzenPager>(0);
            builder.AddComponentParameter(1, "ShowPagingSummary", true);
            // The pager stays hidden while there are too few records to need paging.
            builder.AddComponentParameter(2, "AlwaysVisible", false);
            builder.AddComponentParameter(3, "PagingSummaryFormat", PagingSummaryFormat);
            builder.AddComponentParameter(4, "HorizontalAlign", Radzen.HorizontalAlign.Right);
            builder.AddComponentParameter(5, "Count", Count);
            builder.AddComponentParameter(6, "PageSize", PageSize);
            builder.AddComponentParameter(7, "PageNumbersCount", 5);
            // Creating the callback from the parent's existing PageChanged passes it through, so a
            // page click reaches the parent directly.
            builder.AddComponentParameter(8, "PageChanged", EventCallback.Factory.Create<Radzen.PagerEventArgs>(this, PageChanged));
            // The cast makes the argument match the IEnumerable<int> type of the pager's
            // parameter.
            builder.AddComponentParameter(9, "PageSizeOptions", (IEnumerable<int>)_pageSizeOptions);
            builder.AddComponentParameter(10, "PageSizeChanged", EventCallback.Factory.Create<int>(this, PageSizeChanged));
            // _pagerRef is set only after the pager has rendered, so it is null before the first
            // render.
            builder.AddComponentReferenceCapture(11, value => _pagerRef = (RadzenPager)value);
            builder.CloseComponent();
        }
    }
}
