/*
 * Builds a role-filtered side menu and keeps its expand state. On initialization it loads the
 * active session and term, groups the panel definitions by parent, and adds one view model per
 * group to _panelMenus. If the session or term is missing, only the Settings group is built and a
 * blocking alert is sent through the messenger. After the first render it reads the browser size
 * and imports a JS module. Click handlers then make parent groups behave like an accordion and
 * close the side menu on small screens.
 */
using CommonLibrary.Models;
using CommonLibrary.Models.ApplicationRoles;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Radzen;
using UIApplicationLayer.DataAccess;
using Galrotro.UILibrary.Processors;

namespace Galrotro.UILibrary.Components.Menu;

[Authorize]
public partial class SideBarMenu
{
    [Inject] private ILocalDataAccess<TermModel> TermDb { get; set; }
    [Inject] private ILocalDataAccess<SchoolSessionModel> SessionDb { get; set; }
    [Inject] private IJSRuntime Js { get; set; }
    [Inject] private UserLocalData SessionData { get; set; }
    [Parameter] public bool Multiple { get; set; }

    // =======================================
    // PAGE FIELDS
    // =======================================
    private string _actionIcon = "bi bi-circle";
    private string _controllerIcon = "bi bi-menu-button-wide";
    private bool _showAlert;
    private IJSObjectReference _module;
    private BrowserSizeEnum _browser;
    /// <summary>
    /// Filled once in OnInitializedAsync. PanelParentMenuClicked then changes only the expand flags
    /// of its items.
    /// </summary>
    private readonly List<PanelMenuViewModel> _panelMenus = [];

    // =======================================
    // PAGE FIELDS
    // =======================================

    // =======================================
    // PAGE METHODS
    // =======================================
    protected override async Task OnInitializedAsync()
    {
        // Both lookups run before the default-password check, so they happen even when no menu is
        // built.
        var session = await SessionDb.SelectOne(p => p.IsSessionActive, nameof(OnInitializedAsync));
        var term = await TermDb.SelectOne(p => p.IsActive == true, nameof(OnInitializedAsync));
        if (SessionData.IsDefaultPassword) return; // to prevent from filling the parent value since it will populate directly
        foreach (var g in PanelMenuModel.AllPanels.GroupBy(p => p.Parent).ToList())
        {
            // With no active session or term, every group except Settings is skipped. The alert is
            // sent once, while handling the Settings group.
            if (session == null || term == null)
            {
                if (g.Key != PanelMenuModel.ParentMenuEnum.Settings) continue;
                var message = "";
                // The session check comes first, so when both are missing the message asks for a
                // session.
                if (session == null)
                {
                    message = "Kindly Create Session and set it as Current. ";
                }
                else if (term == null)
                {
                    message = "Kindly Set the Current Active Term";
                }
                WeakReferenceMessenger.Default.Send(new AlertDisplayModel { Message = message, Close = false, AllowClose = false, AlertStyle = AlertStyle.Danger, NoTimeout = true });
                _showAlert = true;
            }
            // A group is visible if any child has an empty permission list, or if any child lists
            // a role the user holds.
            var val = g.ToList();
            // this will ensure users can see only to which they have rights
            var isVisible = val.Exists(p => p.Permissions.Length == 0) || val.Any(q => SessionData.Roles().Any(p => q.Permissions.Any(a => a == p)));
            // Settings starts expanded when the user's stored session or term id is empty. This
            // checks stored ids, not the database lookups above.
            _panelMenus.Add(new PanelMenuViewModel
                            {
                                ParentText = g.Key.DisplayName(),
                                ParentIcon = g.Key.Description(),
                                IsParentExpanded = (SessionData.SessionId == SessionId.Empty || SessionData.TermId == TermId.Empty) && g.Key == PanelMenuModel.ParentMenuEnum.Settings,
                                IsParentVisible = isVisible,
                                Value = g.Key,
                                Child = g.ToList()
                            });
        }
    }

    private void NotifyBreadcrumb()
    {
        // Closes the menu only when the app runs as a remote web app. The JS call is not awaited.
        if (Functions.RunType == AppRunType.RemoteWebApp) Js.InvokeVoidAsync("CloseSideMenu");
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The browser size is read only on the first render. Until then _browser keeps its default
        // value, which MenuClicked relies on.
        if (firstRender)
        {
            try
            {
                _browser = await GetRf.GetBrowserSize(Js);
                var m = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/ManagementUI/js/main.js");
                _module = m;
            }
            catch (Exception e)
            {
                // The error is written to the console and then rethrown.
                Console.Write(e.Message);
                throw;
            }
        }
    }

    private void PanelParentMenuClicked(MenuItemEventArgs obj)
    {
        // Clicks with a null value, or a value that is not a ParentMenuEnum name, are ignored.
        if (obj.Value == null || !System.Enum.TryParse(obj.Value.ToString(), out PanelMenuModel.ParentMenuEnum val)) return;
        // Only one parent stays open at a time. The clicked parent toggles and all others
        // collapse, so clicking an open parent closes every group.
        foreach (var m in _panelMenus)
        {
            if (m.Value != val)
            {
                m.IsParentExpanded = false;
            }
            else
            {
                m.IsParentExpanded = !m.IsParentExpanded;
            }
        }
    }

    private void MenuClicked(MenuItemEventArgs obj)
    {
        // Only extra-small and small browsers close the menu after a child item is clicked.
        var val = _browser is BrowserSizeEnum.ExtraSmall or BrowserSizeEnum.Small;
        if (val)
            Js.InvokeVoidAsync("CloseSideMenu");
    }

    public class PanelMenuViewModel
    {
        public string ParentText { get; set; } = string.Empty;
        public PanelMenuModel.ParentMenuEnum Value { get; set; }
        public string ParentIcon { get; set; } = string.Empty;
        public bool IsParentVisible { get; set; } = false;
        public bool IsParentExpanded { get; set; }
        /// <summary>
        /// Holds every item in the group, whatever the user's individual permissions.
        /// </summary>
        public List<PanelMenuModel> Child { get; set; } = [];
    }
    // =======================================
    // PAGE METHODS
    // =======================================
}
