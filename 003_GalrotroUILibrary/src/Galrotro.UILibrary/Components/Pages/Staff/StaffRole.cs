/*
 * Renders a Blazor page at /Staff/Roles where a user whose session holds the Administrator role
 * assigns roles to other staff, while any other user sees a grid of their own roles. On
 * initialisation it reads the session roles and the local staff list, and for administrators it
 * also fetches every staff member's role assignment from the server. Choosing a staff member in
 * the dropdown runs StaffSelected, which splits the known roles into that member's assigned set
 * and a remaining available set, and these two sets feed a pick list. Save posts the assigned set,
 * starts background synchronisation, reloads the assignments and re-renders. Loader and alert
 * messages go out through the default WeakReferenceMessenger, so whichever component listens for
 * ShowLoaderModel and AlertDisplayModel displays them.
 */
#pragma warning disable 1591

namespace Galrotro.UILibrary.Components.Pages.Staff
{
    using global::Microsoft.AspNetCore.Components;
    using global::Microsoft.AspNetCore.Components.Rendering;
    using global::Microsoft.AspNetCore.Components.Web;
    
    
    #line 1 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using System.Net.Http;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 2 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using System.Net.Http.Json;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 3 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using Microsoft.AspNetCore.Components.Forms;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 4 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using Microsoft.AspNetCore.Components.Routing;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 5 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using Microsoft.AspNetCore.Components.Web;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 6 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using static Microsoft.AspNetCore.Components.Web.RenderMode;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 7 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using Microsoft.AspNetCore.Authorization;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 10 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using Microsoft.AspNetCore.Components.Authorization;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 11 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using Microsoft.AspNetCore.Components.Web.Virtualization;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 12 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using Microsoft.JSInterop;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 13 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 14 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 15 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 16 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using Radzen;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 17 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using Radzen.Blazor;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 18 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 19 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 20 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using Galrotro.UILibrary.Components;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 21 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using Galrotro.UILibrary.Components.Pages;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 22 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using UIApplicationLayer.Processors;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 23 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 24 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 25 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using UIApplicationLayer.DataAccess;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 26 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 27 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 28 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using System.Linq.Expressions;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 29 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 31 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 32 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 33 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 34 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 35 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using Radzen.Blazor.Rendering;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 36 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using AsyncAwaitBestPractices;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 37 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 38 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using CommonLibrary.Processor;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 39 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using CommonLibrary.Models;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 40 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using CommunityToolkit.Mvvm.Messaging;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 41 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using Microsoft.AspNetCore.Http.Extensions;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 42 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using System.ComponentModel.DataAnnotations;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 43 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 44 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using Microsoft.AspNetCore.Components.Authorization;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 45 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 48 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 50 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 51 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 52 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using Galrotro.UILibrary.Components.Pages.Staff;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 53 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 54 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 55 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 56 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using System.CodeDom.Compiler;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 57 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 58 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using System.Net.Http.Headers;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 59 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using Microsoft.AspNetCore.Components.Web.Virtualization;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 82 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using System.ServiceModel;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 83 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using System.Drawing;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 85 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using Microsoft.AspNetCore.Http;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 86 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using System.Net.NetworkInformation;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 87 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 88 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 89 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 90 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using UIApplicationLayer.HttpClientServices;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 91 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using System.ComponentModel.DataAnnotations.Schema;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 92 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using Microsoft.Extensions.Logging;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 93 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using System.ComponentModel.Design;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 94 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 95 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 96 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using System.Net.Http.Json;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 97 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using CommonLibrary.Models.ApplicationRoles;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 98 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 99 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    using System.Linq;
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 100 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\_Imports.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    #nullable restore
    #line 2 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
    
    #line default
    #line hidden
    #nullable disable
    
    using CommonLibrary.Models.Notification;
    
    /// <summary>
    /// Only authenticated users can reach the page, and it answers the /Staff/Roles route. The
    /// markup branches on the roles the current session holds, so the admin editor and the
    /// read-only grid share one route.
    /// </summary>
    [Microsoft.AspNetCore.Authorization.AuthorizeAttribute]
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/Staff/Roles")]
    public class StaffRole : ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the whole page inside one RadzenFieldset. The integer passed to each builder call
        /// is a sequence number that Blazor uses to match the old render tree against the new one
        /// when diffing. The numbers must stay constant and rise in source order, so reusing or
        /// reordering them makes diffing match the wrong nodes.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::Radzen.Blazor.RadzenFieldset>(0);
            __builder.AddComponentParameter(1, "Text", "Staff Role");
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)((__builder2) => {
#nullable restore
#line (6,3)-(42,4) 1 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
// _roles is filled from the session in OnInitializedAsync. It is empty on the first render, before
// initialisation finishes, so the non-admin grid shows until the roles arrive and the page
// re-renders.
if (_roles.Contains(Roles.Administrator))
        {

#line default
#line hidden
#nullable disable

#nullable restore
#line (8,5)-(16,6) 1 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
            // The editor is shown only when OnInitializedAsync loaded at least one staff record.
            // Otherwise the else branch shows the "No Staff record found!" notice.
            if (_staffList.Count > 0)
            {

#line default
#line hidden
#nullable disable
                // Renders the "Select Staff" heading above the dropdown.
                __builder2.OpenComponent<global::Radzen.Blazor.RadzenText>(3);
                __builder2.AddComponentParameter(4, "TextStyle", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.Blazor.TextStyle>(global::Radzen.Blazor.TextStyle.Subtitle2));
                __builder2.AddComponentParameter(5, "TagName", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.Blazor.TagName>(global::Radzen.Blazor.TagName.H5));
                __builder2.AddComponentParameter(6, "Text", "Select Staff");
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(7, "\r\n            ");
                // Binds a filterable, clearable RadzenDropDown to _staffList. ValueProperty "Id"
                // makes each item's Id the bound value, so _selectedStaff holds a UserId rather
                // than a StaffModel. The ValueChanged callback writes _selectedStaff, and the
                // Change callback runs StaffSelected, which looks roles up by _selectedStaff.
                __Blazor.Galrotro.UILibrary.Components.Pages.Staff.StaffRole.TypeInference.CreateRadzenDropDown_0(__builder2, 8, 9, true, 10, "SelectTeacher", 11, true, 12, _staffList, 13, "Select Staff", 14, EventCallback.Factory.Create<object>(this, 
#nullable restore
#line (13,147)-(13,163) 1 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
StaffSelected

#line default
#line hidden
#nullable disable
                ), 15, "Id", 16, "form-select", 17, 
#nullable restore
#line 13 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                                                               _selectedStaff

#line default
#line hidden
#nullable disable
                , 18, EventCallback.Factory.Create<global::CommonLibrary.Processor.UserId>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _selectedStaff = __value, 
#nullable restore
#line 13 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                                                                                                                                  _selectedStaff

#line default
#line hidden
#nullable disable
                )), 19, () => 
#nullable restore
#line 13 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                                                                              _selectedStaff

#line default
#line hidden
#nullable disable
                , 20, (RenderFragment<object>)((context) => (__builder3) => {
#nullable restore
#line 14 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                         
                            // The dropdown template receives each item typed as object, so it is
                            // cast back to StaffModel. Any item that is not a StaffModel renders
                            // as an empty row.
                            var staff = context as StaffModel;
                            if (staff is not null)
                            {

#line default
#line hidden
#nullable disable
                // Each dropdown row shows the staff member's Fullname() rather than the Id that is
                // bound.
                __builder3.AddContent(21, 
#nullable restore
#line 16 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                                staff.Fullname()

#line default
#line hidden
#nullable disable
                );
#nullable restore
#line 17 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                            }
                        

#line default
#line hidden
#nullable disable
}));
#nullable restore
#line 19 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
          

#line default
#line hidden
#nullable disable
#nullable restore
#line (20,13)-(38,20) 1 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
            // The pick list and Save button appear only after a staff member is chosen and the
            // role assignments have loaded. A null result from LoadStaff therefore hides the
            // editor instead of failing.
            if (_selectedStaff != UserId.Empty && _allStaffRoles is not null)
            {
                // The selected Id came from the dropdown over _staffList, so First finds a match
                // here. It would throw if _staffList changed without _selectedStaff being reset.
                var staff = _staffList.First(p => p.Id == _selectedStaff);

#line default
#line hidden
#nullable disable
                // Draws a divider between the dropdown and the role editor card.
                __builder2.AddMarkupContent(22, "<hr class=\"mt-2 mb-2\">\r\n                ");
                __builder2.OpenComponent<global::Radzen.Blazor.RadzenCard>(23);
                __builder2.AddAttribute(24, "ChildContent", (RenderFragment)((__builder3) => {
                    // RadzenPickList moves roles between the Source list (AvailableRoles, not
                    // assigned) and the Target list (SelectedStaffRoles, assigned). Both are
                    // two-way bound, so each move runs the property setters, which re-sort the
                    // lists by numeric value.
                    __Blazor.Galrotro.UILibrary.Components.Pages.Staff.StaffRole.TypeInference.CreateRadzenPickList_1(__builder3, 25, 26, 
#nullable restore
#line 22 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                                                      Orientation.Horizontal

#line default
#line hidden
#nullable disable
                    , 27, 
#nullable restore
#line 22 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                                                                                            true

#line default
#line hidden
#nullable disable
                    , 28, 
#nullable restore
#line 22 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                                                                                                             false

#line default
#line hidden
#nullable disable
                    , 29, 
#nullable restore
#line 22 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                                                                                                           true

#line default
#line hidden
#nullable disable
                    , 30, "height: 60vh; width: 100%;", 31, 
#nullable restore
#line (22,216)-(22,236) 1 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
JustifyContent.SpaceEvenly

#line default
#line hidden
#nullable disable
                    , 32, 
#nullable restore
#line (22,258)-(22,277) 1 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
ButtonStyle.Info

#line default
#line hidden
#nullable disable
                    , 33, 
#nullable restore
#line (22,299)-(22,315) 1 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
ButtonSize.Medium

#line default
#line hidden
#nullable disable
                    , 34, 
#nullable restore
#line (22,337)-(22,353) 1 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
     Shade.Default

#line default
#line hidden
#nullable disable
                    , 35, Variant.Filled, 36, 
#nullable restore
#line 23 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                        AvailableRoles

#line default
#line hidden
#nullable disable
                    , 37, EventCallback.Factory.Create<global::System.Collections.Generic.IEnumerable<global::CommonLibrary.Models.ApplicationRoles.Roles>>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => AvailableRoles = __value, 
#nullable restore
#line 23 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                                                      AvailableRoles

#line default
#line hidden
#nullable disable
                    )), 38, 
#nullable restore
#line 24 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                        SelectedStaffRoles

#line default
#line hidden
#nullable disable
                    , 39, EventCallback.Factory.Create<global::System.Collections.Generic.IEnumerable<global::CommonLibrary.Models.ApplicationRoles.Roles>>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => SelectedStaffRoles = __value, 
#nullable restore
#line 24 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                                                             SelectedStaffRoles

#line default
#line hidden
#nullable disable
                    )), 40, (RenderFragment)((__builder4) => {
                        // Header shown above the Source side of the pick list.
                        __builder4.AddMarkupContent(41, "\r\n                            Available Roles:\r\n                        ");
                    }), 42, (RenderFragment)((__builder4) => {
                        // The Target header reads as the staff member's last name, first name and
                        // other names, each separated by a single space, followed by " Assigned
                        // Roles:".
                        __builder4.AddContent(43, 
#nullable restore
#line 28 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                                                                  staff.Lastname

#line default
#line hidden
#nullable disable
                        );
                        // Single space between the last name and the first name.
                        __builder4.AddContent(44, " ");
                        __builder4.AddContent(45, 
#nullable restore
#line (28,54)-(28,112) 1 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
staff.Firstname

#line default
#line hidden
#nullable disable
                        );
                        // Single space between the first name and the other names.
                        __builder4.AddContent(46, " ");
                        __builder4.AddContent(47, 
#nullable restore
#line (28,114)-(28,171) 1 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
staff.Othernames

#nullable restore
#line default
#line hidden
#nullable disable
                        );
                        // Ends the Target header after the name parts.
                        __builder4.AddMarkupContent(48, " Assigned Roles:\r\n                        ");
                    }), 49, new RenderFragment<global::CommonLibrary.Models.ApplicationRoles.Roles>((context) => (__builder4) => {
                        // Each role in either list shows its DisplayName().
                        __builder4.OpenComponent<global::Radzen.Blazor.RadzenText>(50);
                        __builder4.AddComponentParameter(51, "Text", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(context.DisplayName()));
                        // Hovering a role passes the rendered text's element reference and the
                        // role to ShowTooltip, which pops up the role's Description().
                        __builder4.AddComponentParameter(52, "MouseEnter", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.ElementReference>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.ElementReference>(this, (args) => ShowTooltip(args, context))));
                        __builder4.CloseComponent();
                    }));
                    // Separates the pick list from the Save button row.
                    __builder3.AddMarkupContent(53, "\r\n                    <hr class=\"mt-2 mb-2\">\r\n                    ");
                    // Wraps the Save button so it sits at the right edge with end padding.
                    __builder3.OpenElement(54, "div");
                    __builder3.AddAttribute(55, "class", "text-end pe-4");
                    __builder3.OpenComponent<global::Radzen.Blazor.RadzenButton>(56);
                    // Click is wired to Save, which receives the MouseEventArgs but does not use
                    // them.
                    __builder3.AddComponentParameter(57, "Click", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new global::System.Func<Microsoft.AspNetCore.Components.Web.MouseEventArgs, System.Threading.Tasks.Task>(this.Save))));
                    // Caption of the button that sends the current Target list to the server.
                    __builder3.AddComponentParameter(58, "Text", "Save");
                    __builder3.AddComponentParameter(59, "Icon", "published_with_changes");
                    __builder3.AddComponentParameter(60, "ButtonStyle", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.ButtonStyle>(global::Radzen.ButtonStyle.Secondary));
                    __builder3.AddComponentParameter(61, "class", "rounder-pill");
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }));
                // Closes the RadzenCard that holds the pick list and the Save button.
                __builder2.CloseComponent();
#nullable restore
#line 35 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                
            }

#line default
#line hidden
#nullable disable
#nullable restore
#line 36 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
              
        }
        else
        {

#line default
#line hidden
#nullable disable
                // Shown to administrators when the staff query returned no records other than the
                // admin account.
                __builder2.AddMarkupContent(62, "<div class=\"alert-info h5 text-center\">\r\n                No Staff record found!\r\n            </div>");
#nullable restore
#line 41 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
        }
    }
    else
    {

#line default
#line hidden
#nullable disable
                // Read-only view for non-administrators, listing the roles in _roles with
                // filtering, sorting and paging, 10 rows per page by default.
                __builder2.OpenComponent<global::Radzen.Blazor.RadzenDataGrid<Roles>>(63);
                __builder2.AddComponentParameter(64, "AllowFiltering", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder2.AddComponentParameter(65, "FilterPopupRenderMode", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.PopupRenderMode>(PopupRenderMode.Initial));
                __builder2.AddComponentParameter(66, "AllowPaging", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder2.AddComponentParameter(67, "PageSize", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(10));
                __builder2.AddComponentParameter(68, "ColumnWidth", "200px");
                __builder2.AddComponentParameter(69, "AllowSorting", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                // Offers page sizes of 5, 10, 20 or 50 rows.
                __builder2.AddComponentParameter(70, "PageSizeOptions", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<int>>(new int[] { 5, 10, 20, 50 }));
                // The grid reads _roles, the session roles sorted in OnInitializedAsync, so the
                // session's roles decide which rows appear.
                __builder2.AddComponentParameter(71, "Data", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<Roles>>(_roles));
                __builder2.AddComponentParameter(72, "AllowAlternatingRows", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder2.AddComponentParameter(73, "ShowEmptyMessage", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder2.AddComponentParameter(74, "EmptyText", "No records to display.");
                // The grid shows this paragraph instead of rows when _roles is empty.
                __builder2.AddAttribute(75, "EmptyTemplate", (RenderFragment)((__builder3) => {
                    __builder3.AddMarkupContent(76, "<p style=\"color: lightgrey; font-size: 24px; text-align: center; margin: 2rem;\">No records to display.</p>");
                }));
                // Declares the three columns: row number, role name and description.
                __builder2.AddAttribute(77, "Columns", (RenderFragment)((__builder3) => {
                    // Roles.Unknown is passed only so the helper can infer the column's item type
                    // as Roles. The helper does not forward it as a parameter.
                    __Blazor.Galrotro.UILibrary.Components.Pages.Staff.StaffRole.TypeInference.CreateRadzenDataGridColumn_2(__builder3, 78, 
#nullable restore
#line 45 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                                                     Roles.Unknown

#line default
#line hidden
#nullable disable
                    , 79, "50px", 80, "#", 81, false, 82, false, 83, false, 84, false, 85, 
#nullable restore
#line 45 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                                                                                                                                                                                   TextAlign.Center

#line default
#line hidden
#nullable disable
                    , 86, new RenderFragment<Roles>((data) => (__builder4) => {
                        // Row number comes from the role's position in the whole _roles list, not
                        // in the current page. For example, with 10 rows per page, the first row
                        // of page 2 shows 11. After sorting or filtering, the numbers follow the
                        // list order rather than the order on screen.
                        __builder4.AddContent(87, 
#nullable restore
#line 46 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                                  _roles.IndexOf(data) + 1

#line default
#line hidden
#nullable disable
                        );
                    }));
                    // Whitespace markup between the columns.
                    __builder3.AddMarkupContent(88, "\r\n                ");
                    // Second column shows each role's DisplayName().
                    __Blazor.Galrotro.UILibrary.Components.Pages.Staff.StaffRole.TypeInference.CreateRadzenDataGridColumn_3(__builder3, 89, 
#nullable restore
#line 47 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                                                    Roles.Unknown

#line default
#line hidden
#nullable disable
                    , 90, "Role", 91, new RenderFragment<Roles>((role) => (__builder4) => {
                        // Role name cell.
                        __builder4.AddContent(92, 
#nullable restore
#line 48 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                                   role.DisplayName()

#line default
#line hidden
#nullable disable
                        );
                    }));
                    // Whitespace markup between the columns.
                    __builder3.AddMarkupContent(93, "\r\n                ");
                    // Third column shows each role's Description().
                    __Blazor.Galrotro.UILibrary.Components.Pages.Staff.StaffRole.TypeInference.CreateRadzenDataGridColumn_4(__builder3, 94, 
#nullable restore
#line 49 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                                                    Roles.Unknown

#line default
#line hidden
#nullable disable
                    , 95, "Description", 96, new RenderFragment<Roles>((role) => (__builder4) => {
                        // Description cell.
                        __builder4.AddContent(97, 
#nullable restore
#line 50 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
                                   role.Description()

#line default
#line hidden
#nullable disable
                        );
                    }));
                }));
                // Closes the RadzenDataGrid of the user's own roles.
                __builder2.CloseComponent();
#nullable restore
#line 52 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
    }

#line default
#line hidden
#nullable disable
            }
            ));
            // Closes the outer RadzenFieldset titled "Staff Role".
            __builder.CloseComponent();
        }
        #pragma warning restore 1998
#nullable restore
#line (55,15)-(91,2) 1 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
/// <summary>
/// Backing field for SelectedStaffRoles, the Target side of the pick list.
/// </summary>
IEnumerable<Roles>? _target;
    /// <summary>
    /// Backing field for AvailableRoles, the Source side of the pick list.
    /// </summary>
    IEnumerable<Roles>? _source;
    /// <summary>
    /// UserId chosen in the dropdown. StaffSelected, the editor's visibility check and Save all
    /// read it.
    /// </summary>
    UserId _selectedStaff;

    /// <summary>
    /// Holds the roles assigned to the selected staff member.
    /// </summary>
    private IEnumerable<Roles>? SelectedStaffRoles
    {
        get => _target;
        set
        {
            // Assigning null is ignored and the previous list is kept, so a cleared pick list side
            // never becomes null through this setter.
            if (value is not null)
            {
                // OrderBy is deferred, so _target keeps a query over the assigned sequence that is
                // sorted again on each enumeration. For example, values with numbers 7 and 3 come
                // back as 3, 7.
                _target = value.OrderBy(p => (int)p);
            }
        }
    }

    /// <summary>
    /// Holds the roles the selected staff member does not yet have.
    /// </summary>
    private IEnumerable<Roles>? AvailableRoles
    {
        get => _source;
        set
        {
            // As with SelectedStaffRoles, null is ignored and the previous list stays.
            if (value is not null)
            {
                // Sorting by numeric value replaces the DisplayName order that StaffSelected
                // builds, so the pick list shows available roles in enum value order.
                _source = value.OrderBy(p => (int)p);
            }
        }
    }

    /// <summary>
    /// Fetches every staff member's role assignment from the server into _allStaffRoles. The render
    /// tree and StaffSelected read it afterwards.
    /// </summary>
    private async Task LoadStaff()
    {
        // The request is cancelled if it takes more than 60 seconds.
        var cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token;
        // Calls the "User" / "AllStaffRoles" query with an empty first argument. Whatever
        // HttpClientQueryGet returns, including null, replaces the previous list.
        _allStaffRoles = await Client.HttpClientQueryGet<List<UserRolesModel>>(string.Empty, "User", "AllStaffRoles", cancellationToken);
    }

    /// <summary>
    /// Loads the data the page needs before the editor or the grid can show content.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        // Copies the session's roles into a list in ascending enum order for the grid and for the
        // Administrator check in the markup.
        _roles = [.. SessionVariable.Roles().Where(p => true).OrderBy(p => p)];

        // Reads up to the range given by 0 and 5000 from local staff storage, excluding the admin
        // account and keeping only records with the session's license. The result is sorted by
        // last name and then by first name for the dropdown.
        _staffList = (await StaffDb.Select(p => p.Id != SessionVariable.AdminId && p.LicenseId == SessionVariable.LicenseId, 0, 5000))
                                .OrderBy(p => p.Lastname).ThenBy(p => p.Firstname).ToList();

        // Only administrators need the full assignment list, so other users skip the server call.
        if (SessionVariable.Roles().Contains(Roles.Administrator))
        {
            // Shows the loader for the duration of LoadStaff.
            WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = true });
            await LoadStaff();
            // Hides the loader once the fetch completes. If LoadStaff throws, this line is not
            // reached.
            WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = false });
        }
    }

#line default
#line hidden
#nullable disable
#nullable restore
#line (123, 15)-(142, 2) 1 "D:\AllProgram\GalrotroSchoolManagement\Galrotro.UILibrary\Components\Pages\Staff\StaffRole.razor"
    /// <summary>
    /// Local store of StaffModel records, queried once in OnInitializedAsync.
    /// </summary>
    [Inject] private ILocalDataAccess<StaffModel> StaffDb { get; set; } = default!;
    /// <summary>
    /// Session data supplying the current roles, AdminId and LicenseId.
    /// </summary>
    [Inject] private UserLocalData SessionVariable { get; set; } = default!;
    /// <summary>
    /// HTTP client wrapper used for both the AllStaffRoles fetch and the AssignRole post.
    /// </summary>
    [Inject] private IHttpClientService Client { get; set; } = default!;
    /// <summary>
    /// Used after a successful save to start staff synchronisation in the background.
    /// </summary>
    [Inject] private IClientServerSynchronise Sync { get; set; } = default!;
    /// <summary>
    /// Used after a successful save to start role synchronisation in the background.
    /// </summary>
    [Inject] private IClientServerSynchronization Sync1 { get; set; } = default!;
    /// <summary>
    /// Opens the hover tooltips for roles in the pick list.
    /// </summary>
    [Inject] private TooltipService TooltipService { get; set; } = default!;

    /// <summary>
    /// Current session's roles, filled in OnInitializedAsync and shown in the grid.
    /// </summary>
    List<Roles> _roles = new List<Roles>();
    /// <summary>
    /// Staff shown in the dropdown. It starts empty, so the "No Staff record found!" branch renders
    /// until loading finishes.
    /// </summary>
    IList<StaffModel> _staffList = new List<StaffModel>();
    /// <summary>
    /// Role assignment per staff member as returned by the server. It is nullable because LoadStaff
    /// stores whatever the client returns.
    /// </summary>
    IList<UserRolesModel>? _allStaffRoles = new List<UserRolesModel>();
    /// <summary>
    /// Shared list of numeric ranges, each with Start and End, that StaffSelected uses to decide
    /// which enum values count as assignable roles. Only the reference is read-only.
    /// </summary>
    readonly IList<RolesDisplayModel> _roleDisplayModel = RolesDisplayModel.RolesDesc;

    /// <summary>
    /// Runs on dropdown change and fills both sides of the pick list for the staff member held in
    /// _selectedStaff.
    /// </summary>
    private void StaffSelected()
    {

        // Finds the server record for the chosen staff member. _allStaffRoles may be null or hold
        // no entry for that UserId.
        var roles = _allStaffRoles?.FirstOrDefault(p => p.UserId == _selectedStaff);

        // With no record, the pick list keeps whatever it held for the previously chosen staff
        // member.
        if (roles is null) return;

        // Distinct drops repeated roles before the setter sorts them by number.
        SelectedStaffRoles = roles.Roles.Distinct();

        // Only enum values below 1001 can be offered, whatever the display ranges cover.
        var staffRolesRange = Enum.GetValues<Roles>().Where(p => (int)p < 1001).ToList();
        var roleList = new List<Roles>();
        // Gathers every value that falls inside each display range, with both ends included. For
        // example, a range with Start 10 and End 20 adds each enum value from 10 to 20 that is
        // also below 1001. A value covered by two ranges is added twice.
        foreach (var item in _roleDisplayModel)
        {
            var range = staffRolesRange.Where(p => (int)p >= item.Start && (int)p <= item.End);
            roleList.AddRange(range);
        }

        // Removes the roles the staff member already holds. The resulting DisplayName order is
        // then overridden by the AvailableRoles setter, which sorts by number.
        AvailableRoles = [.. roleList.Where(p => roles.Roles.Exists(q => q == p) is false).OrderBy(p => p.DisplayName())];
    }

    /// <summary>
    /// Sends the Target side of the pick list as the complete role set for the selected staff
    /// member. It then reports the outcome through alerts and reloads assignments on success.
    /// </summary>
    private async Task Save(MouseEventArgs obj)
    {
        // Builds the request from the selected UserId, the session license and a copy of
        // SelectedStaffRoles. It relies on StaffSelected having set SelectedStaffRoles for this
        // staff member.
        UserRolesModel request = new()
        {
            UserId = _selectedStaff,
            LicenseId = SessionVariable.LicenseId,
            Roles = [.. SelectedStaffRoles!]
        };

        // Shows the loader, and the last line of the method hides it after any of the three
        // outcomes.
        WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = true });
        // The save request is cancelled after two minutes.
        var cancellationToken = new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;
        // Posts the request to "User" / "AssignRole" and expects a QueryMessage carrying a status
        // and a message.
        var response = await Client.HttpClientQuery<QueryMessage>(request, "User", "AssignRole", cancellationToken);

        // A null response is treated as a connection failure, and the alert carries a fixed text.
        if (response is null)
        {
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel
            {
                AllowClose = false,
                AlertStyle = AlertStyle.Info,
                Variant = Variant.Filled,
                Message = "Error connecting to server"

            });
        }
        else if (response.StatusCode == QueryMessage.Status.Success)
        {
            // Both synchronisations start without being awaited, so the alert and the reload below
            // do not wait for them. SafeFireAndForget keeps their exceptions from escaping into
            // this method.
            Sync.SynchroniseStaff().SafeFireAndForget();
            Sync1.SynchroniseRole().SafeFireAndForget();

            // On success, the server's own message is shown as a success alert.
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel
            {
                AllowClose = false,
                AlertStyle = AlertStyle.Success,
                Variant = Variant.Filled,
                Message = response.Message

            });

            // Reloads all assignments so that choosing this staff member again reflects what was
            // just saved.
            await LoadStaff();

            // Save runs from a button click, but LoadStaff replaced _allStaffRoles during the
            // await, so an explicit re-render is requested.
            StateHasChanged();

        }
        else
        {
            // Any status other than Success shows the server's message as a warning.
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel
            {
                AllowClose = false,
                AlertStyle = AlertStyle.Warning,
                Variant = Variant.Filled,
                Message = response.Message

            });
        }

        // Hides the loader after each outcome branch.
        WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = false });
    }


    /// <summary>
    /// Opens a tooltip anchored to the hovered element, showing the role's Description().
    /// </summary>
    private void ShowTooltip(ElementReference elementReference, Roles role) => TooltipService.Open(elementReference, role.Description());        

#line default
#line hidden
#nullable disable
#pragma warning restore 1591
    }
}
namespace __Blazor.Galrotro.UILibrary.Components.Pages.Staff.StaffRole
{
    #pragma warning disable 219
    /// <summary>
    /// Generic helpers that open a Radzen component and set its parameters, so that the component's
    /// type argument is inferred from the argument types. The file modifier limits these helpers to
    /// this file.
    /// </summary>
    file static class TypeInference
    {
        /// <summary>
        /// TValue is inferred from the bound Value (__arg8). For the staff dropdown that value is
        /// _selectedStaff, so the component becomes RadzenDropDown&lt;UserId&gt;. Data is passed as
        /// object.
        /// </summary>
        public static void CreateRadzenDropDown_0<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Boolean __arg0, int __seq1, global::System.String __arg1, int __seq2, global::System.Boolean __arg2, int __seq3, global::System.Object __arg3, int __seq4, global::System.String __arg4, int __seq5, global::Microsoft.AspNetCore.Components.EventCallback<global::System.Object> __arg5, int __seq6, global::System.String __arg6, int __seq7, global::System.String __arg7, int __seq8, TValue __arg8, int __seq9, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg9, int __seq10, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg10, int __seq11, global::Microsoft.AspNetCore.Components.RenderFragment<global::System.Object> __arg11)
        {
        __builder.OpenComponent<global::Radzen.Blazor.RadzenDropDown<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "AllowClear", __arg0);
        __builder.AddComponentParameter(__seq1, "Name", __arg1);
        __builder.AddComponentParameter(__seq2, "AllowFiltering", __arg2);
        __builder.AddComponentParameter(__seq3, "Data", __arg3);
        __builder.AddComponentParameter(__seq4, "Placeholder", __arg4);
        __builder.AddComponentParameter(__seq5, "Change", __arg5);
        __builder.AddComponentParameter(__seq6, "ValueProperty", __arg6);
        __builder.AddComponentParameter(__seq7, "class", __arg7);
        __builder.AddComponentParameter(__seq8, "Value", __arg8);
        __builder.AddComponentParameter(__seq9, "ValueChanged", __arg9);
        __builder.AddComponentParameter(__seq10, "ValueExpression", __arg10);
        __builder.AddComponentParameter(__seq11, "Template", __arg11);
        __builder.CloseComponent();
        }
        /// <summary>
        /// TValue is inferred from the Source and Target sequences, making the component
        /// RadzenPickList&lt;Roles&gt;. Source, Target and their change callbacks carry the two-way
        /// bindings.
        /// </summary>
        public static void CreateRadzenPickList_1<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::Radzen.Orientation __arg0, int __seq1, global::System.Boolean __arg1, int __seq2, global::System.Boolean __arg2, int __seq3, global::System.Boolean __arg3, int __seq4, global::System.String __arg4, int __seq5, global::Radzen.JustifyContent __arg5, int __seq6, global::Radzen.ButtonStyle __arg6, int __seq7, global::Radzen.ButtonSize __arg7, int __seq8, global::Radzen.Shade __arg8, int __seq9, global::Radzen.Variant __arg9, int __seq10, global::System.Collections.Generic.IEnumerable<TValue> __arg10, int __seq11, global::Microsoft.AspNetCore.Components.EventCallback<global::System.Collections.Generic.IEnumerable<TValue>> __arg11, int __seq12, global::System.Collections.Generic.IEnumerable<TValue> __arg12, int __seq13, global::Microsoft.AspNetCore.Components.EventCallback<global::System.Collections.Generic.IEnumerable<TValue>> __arg13, int __seq14, global::Microsoft.AspNetCore.Components.RenderFragment __arg14, int __seq15, global::Microsoft.AspNetCore.Components.RenderFragment __arg15, int __seq16, global::Microsoft.AspNetCore.Components.RenderFragment<TValue> __arg16)
        {
        __builder.OpenComponent<global::Radzen.Blazor.RadzenPickList<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "Orientation", __arg0);
        __builder.AddComponentParameter(__seq1, "AllowSorting", __arg1);
        __builder.AddComponentParameter(__seq2, "AllowFiltering", __arg2);
        __builder.AddComponentParameter(__seq3, "AllowRowSelectOnRowClick", __arg3);
        __builder.AddComponentParameter(__seq4, "Style", __arg4);
        __builder.AddComponentParameter(__seq5, "ButtonsPosition", __arg5);
        __builder.AddComponentParameter(__seq6, "ButtonStyle", __arg6);
        __builder.AddComponentParameter(__seq7, "ButtonSize", __arg7);
        __builder.AddComponentParameter(__seq8, "ButtonShade", __arg8);
        __builder.AddComponentParameter(__seq9, "ButtonVariant", __arg9);
        __builder.AddComponentParameter(__seq10, "Source", __arg10);
        __builder.AddComponentParameter(__seq11, "SourceChanged", __arg11);
        __builder.AddComponentParameter(__seq12, "Target", __arg12);
        __builder.AddComponentParameter(__seq13, "TargetChanged", __arg13);
        __builder.AddComponentParameter(__seq14, "SourceHeader", __arg14);
        __builder.AddComponentParameter(__seq15, "TargetHeader", __arg15);
        __builder.AddComponentParameter(__seq16, "Template", __arg16);
        __builder.CloseComponent();
        }
        /// <summary>
        /// TItem is inferred from __arg0, which is not passed on to the component. It only fixes
        /// the column type, so Roles.Unknown at the call site yields
        /// RadzenDataGridColumn&lt;Roles&gt;. The helper sets width, title, alignment, the
        /// template, and switches grouping, reordering, filtering and sorting for the row-number
        /// column.
        /// </summary>
        public static void CreateRadzenDataGridColumn_2<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, TItem __arg0, int __seq0, global::System.String __arg1, int __seq1, global::System.String __arg2, int __seq2, global::System.Boolean __arg3, int __seq3, global::System.Boolean __arg4, int __seq4, global::System.Boolean __arg5, int __seq5, global::System.Boolean __arg6, int __seq6, global::Radzen.TextAlign __arg7, int __seq7, global::Microsoft.AspNetCore.Components.RenderFragment<TItem> __arg8)
        {
        __builder.OpenComponent<global::Radzen.Blazor.RadzenDataGridColumn<TItem>>(seq);
        __builder.AddComponentParameter(__seq0, "Width", __arg1);
        __builder.AddComponentParameter(__seq1, "Title", __arg2);
        __builder.AddComponentParameter(__seq2, "Groupable", __arg3);
        __builder.AddComponentParameter(__seq3, "Reorderable", __arg4);
        __builder.AddComponentParameter(__seq4, "Filterable", __arg5);
        __builder.AddComponentParameter(__seq5, "Sortable", __arg6);
        __builder.AddComponentParameter(__seq6, "TextAlign", __arg7);
        __builder.AddComponentParameter(__seq7, "Template", __arg8);
        __builder.CloseComponent();
        }
        /// <summary>
        /// TItem is again inferred from the unused __arg0. The helper sets only the title and the
        /// template for the role name column.
        /// </summary>
        public static void CreateRadzenDataGridColumn_3<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, TItem __arg0, int __seq0, global::System.String __arg1, int __seq1, global::Microsoft.AspNetCore.Components.RenderFragment<TItem> __arg2)
        {
        __builder.OpenComponent<global::Radzen.Blazor.RadzenDataGridColumn<TItem>>(seq);
        __builder.AddComponentParameter(__seq0, "Title", __arg1);
        __builder.AddComponentParameter(__seq1, "Template", __arg2);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Same shape as the previous helper, used for the description column, with TItem inferred
        /// from the unused __arg0.
        /// </summary>
        public static void CreateRadzenDataGridColumn_4<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, TItem __arg0, int __seq0, global::System.String __arg1, int __seq1, global::Microsoft.AspNetCore.Components.RenderFragment<TItem> __arg2)
        {
        __builder.OpenComponent<global::Radzen.Blazor.RadzenDataGridColumn<TItem>>(seq);
        __builder.AddComponentParameter(__seq0, "Title", __arg1);
        __builder.AddComponentParameter(__seq1, "Template", __arg2);
        __builder.CloseComponent();
        }
    }
    #pragma warning restore 219
}
#pragma warning restore 1591
