/*
 * Shows an authorized, routed form for adding a unit or editing an existing one. The Id route
 * parameter picks the mode: UnitId.Empty means add. OnInitializedAsync fills the _addModify buffer
 * and the title, then makes the fieldset visible. The render tree binds two inputs to that buffer
 * and wires the button to AddModify. AddModify validates and normalizes the name, writes through
 * the local unit store, may start a background sync, and reports errors and results as
 * WeakReferenceMessenger.Default messages before closing the dialog.
 */
#pragma warning disable 1591

namespace Galrotro.UILibrary.Components.Pages.Inventory
{
    using System;
    using System.Threading.Tasks;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;
    using Radzen;
    using Radzen.Blazor;
    using AsyncAwaitBestPractices;
    using CommonLibrary.Models;
    using CommonLibrary.Models.Notification;
    using CommonLibrary.Processor;
    using CommunityToolkit.Mvvm.Messaging;
    using UIApplicationLayer.DataAccess;
    using UIApplicationLayer.Processors;
    [Authorize]
    [Route("/Inventory/AddModifyUnit/{Id}")]
    public class AddModifyUnitsDialog : ComponentBase
    {
        /// <summary>
        /// Starts false, so the fieldset stays hidden until OnInitializedAsync finishes. If an edit
        /// finds no unit, the fieldset still appears, with blank fields and an empty title.
        /// </summary>
        private bool _isVisible;

        /// <summary>
        /// The integer arguments are Blazor sequence numbers that the diff uses to match frames
        /// between renders. Each must stay unique and fixed, so a new control needs new numbers
        /// rather than shifted ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<RadzenFieldset>(0);
            __builder.AddComponentParameter(1, "Text", _title);
            __builder.AddComponentParameter(2, "Visible", _isVisible);
            __builder.AddAttribute(3, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<RadzenRow>(4);
                rowBuilder.AddComponentParameter(5, "class", "rz-border-info-light");
                rowBuilder.AddComponentParameter(6, "Gap", "1rem");
                rowBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(columnBuilder =>
                {
                    columnBuilder.OpenComponent<RadzenColumn>(8);
                    columnBuilder.AddComponentParameter(9, "Size", 12);
                    columnBuilder.AddComponentParameter(10, "class", "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-2");
                    columnBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(nameBuilder =>
                    {
                        nameBuilder.OpenComponent<RadzenText>(12);
                        nameBuilder.AddComponentParameter(13, "TextStyle", TextStyle.Subtitle2);
                        nameBuilder.AddComponentParameter(14, "TagName", TagName.H5);
                        nameBuilder.AddComponentParameter(15, "Text", "Unit Name");
                        nameBuilder.CloseComponent();
                        nameBuilder.OpenComponent<RadzenTextBox>(16);
                        nameBuilder.AddComponentParameter(17, "Placeholder", "Enter Unit Name");
                        nameBuilder.AddComponentParameter(18, "class", "form-control");
                        // Value, ValueChanged and ValueExpression together give two-way binding.
                        // Each keystroke commit writes straight into the _addModify buffer, not
                        // into the stored unit.
                        nameBuilder.AddComponentParameter(19, "Value", _addModify.Name);
                        nameBuilder.AddComponentParameter(20, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, (string value) => _addModify.Name = value));
                        nameBuilder.AddComponentParameter(21, "ValueExpression",
                            (System.Linq.Expressions.Expression<Func<string>>)(() => _addModify.Name));
                        nameBuilder.CloseComponent();
                    }));
                    columnBuilder.CloseComponent();

                    columnBuilder.OpenComponent<RadzenColumn>(22);
                    columnBuilder.AddComponentParameter(23, "Size", 12);
                    columnBuilder.AddComponentParameter(24, "class", "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-2");
                    columnBuilder.AddAttribute(25, "ChildContent", (RenderFragment)(descriptionBuilder =>
                    {
                        descriptionBuilder.OpenComponent<RadzenText>(26);
                        descriptionBuilder.AddComponentParameter(27, "TextStyle", TextStyle.Subtitle2);
                        descriptionBuilder.AddComponentParameter(28, "TagName", TagName.H5);
                        descriptionBuilder.AddComponentParameter(29, "Text", "Unit Description");
                        descriptionBuilder.CloseComponent();
                        descriptionBuilder.OpenComponent<RadzenTextArea>(30);
                        descriptionBuilder.AddComponentParameter(31, "Placeholder", "Enter Unit Description");
                        descriptionBuilder.AddComponentParameter(32, "class", "form-control");
                        descriptionBuilder.AddComponentParameter(33, "Value", _addModify.Description);
                        descriptionBuilder.AddComponentParameter(34, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, (string value) => _addModify.Description = value));
                        descriptionBuilder.AddComponentParameter(35, "ValueExpression",
                            (System.Linq.Expressions.Expression<Func<string>>)(() => _addModify.Description));
                        descriptionBuilder.CloseComponent();
                    }));
                    columnBuilder.CloseComponent();

                    columnBuilder.OpenComponent<RadzenColumn>(36);
                    columnBuilder.AddComponentParameter(37, "Size", 12);
                    columnBuilder.AddComponentParameter(38, "class", "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-5 text-end");
                    columnBuilder.AddAttribute(39, "ChildContent", (RenderFragment)(buttonBuilder =>
                    {
                        buttonBuilder.OpenComponent<RadzenButton>(40);
                        // The caption and icon depend only on Id, so an edit whose unit was not
                        // found still reads "Modify Unit".
                        buttonBuilder.AddComponentParameter(41, "Text", Id == UnitId.Empty ? "Add Unit" : "Modify Unit");
                        buttonBuilder.AddComponentParameter(42, "ButtonStyle", ButtonStyle.Success);
                        buttonBuilder.AddComponentParameter(43, "ButtonType", ButtonType.Submit);
                        buttonBuilder.AddComponentParameter(44, "Icon", Id == UnitId.Empty ? "add" : "edit");
                        buttonBuilder.AddComponentParameter(45, "Variant", Variant.Filled);
                        // Creating the callback with this as receiver makes Blazor re-render this
                        // component once AddModify completes.
                        buttonBuilder.AddComponentParameter(46, "Click",
                            EventCallback.Factory.Create<MouseEventArgs>(this, AddModify));
                        buttonBuilder.CloseComponent();
                    }));
                    columnBuilder.CloseComponent();
                }));
                rowBuilder.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Bound from the {Id} route segment; UnitId.Empty selects add mode everywhere below.
        /// </summary>
        [Parameter]
        public UnitId Id { get; set; }

        [Inject] private DialogService DialogService { get; set; } = default!;

        [Inject] private IClientServerSynchronise Sync { get; set; } = default!;

        [Inject] private UserLocalData SessionVariables { get; set; } = default!;

        [Inject] private ILocalDataAccess<UnitModel> UnitDb { get; set; } = default!;

        private string _title = String.Empty;
        /// <summary>
        /// Captured once from the current culture, so title-casing follows that culture's rules.
        /// </summary>
        private readonly System.Globalization.TextInfo _txt = System.Globalization.CultureInfo.CurrentCulture.TextInfo;
        /// <summary>
        /// Holds copies of the name and description; nothing is persisted until AddModify writes
        /// them.
        /// </summary>
        private AddModifyUnitModel _addModify = new AddModifyUnitModel();

        protected override async Task OnInitializedAsync()
        {
            if (Id == UnitId.Empty)
            {
                _title = @"Add Unit";
                _addModify = new AddModifyUnitModel();
            }
            else
            {
                // If no unit matches, _addModify stays blank and _title stays empty. AddModify
                // later reports "Not Found" for that case.
                var exists = await UnitDb.SelectOne(p => p.Id == Id);
                if (exists != null)
                {
                    _addModify = new AddModifyUnitModel { Name = exists.Name, Description = exists.Description };
                    _title = "Modify Unit Details";
                }
            }

            _isVisible = true;
        }

        private async Task AddModify()
        {
            // Both fields are required, and whitespace-only input counts as empty. The method
            // returns before any data access, so nothing is written.
            if (String.IsNullOrWhiteSpace(_addModify.Name) || String.IsNullOrWhiteSpace(_addModify.Description))
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel
                {
                    Title = "Empty",
                    Message = "Unit Name or Description cannot be empty",
                    OkText = "Ok"
                });
                return;
            }

            // ToTitleCase leaves all-uppercase words unchanged, so lowercasing first is what
            // normalizes them, e.g. "BOX OF TEN" becomes "box of ten" and then "Box Of Ten". The
            // result goes back into the buffer, so it is what gets saved and compared.
            _addModify.Name = _txt.ToTitleCase(_addModify.Name.ToLowerInvariant());
            // Loads every unit for the session's license; only the add branch uses this list.
            var listAndModify = await UnitDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
            if (Id == UnitId.Empty)
            {
                // An ordinal comparison against stored names. It matches regardless of the user's
                // casing for names saved through this method, since those were normalized the same
                // way.
                if (listAndModify.Exists(o => o.Name == _addModify.Name))
                {
                    WeakReferenceMessenger.Default.Send(new AlertModalModel
                    {
                        Title = "Unit Exist",
                        Message = "A Unit with same name exist",
                        OkText = "Ok"
                    });
                    return;
                }
                // A new id is generated here. Added uses UTC now, and LastModified is set to
                // DateTimeOffset.MinValue, the same value the update branch writes.
                var addUnit = new UnitModel
                {
                    Id = UnitId.New(), LicenseId = SessionVariables.LicenseId, Description = _addModify.Description, 
                    Name = _addModify.Name, Added = DateTime.UtcNow, LastModified = DateTimeOffset.MinValue
                };
                await UnitDb.Insert(addUnit);
            }
            else
            {
                // Re-reads the record rather than reusing the one loaded at initialization, so the
                // update starts from the stored state at save time.
                var updateUnit = await UnitDb.SelectOne(p => p.Id == Id);
                if (updateUnit == null)
                {
                    WeakReferenceMessenger.Default.Send(new AlertModalModel
                    {
                        Title = "Not Found",
                        Message = "Error querying Unit",
                        OkText = "Ok"
                    });
                    return;
                }

                // The with expression copies the record and replaces only the listed properties;
                // Id, Added and any others keep their stored values.
                updateUnit = updateUnit with
                {
                    Name = _addModify.Name, Description = _addModify.Description,
                    LicenseId = SessionVariables.LicenseId, LastModified = DateTimeOffset.MinValue
                };
                await UnitDb.Update(updateUnit);
            }

            // Sync starts only when the session reports connectivity. SafeFireAndForget does not
            // await it, so the dialog closes without waiting, and sync exceptions do not reach
            // this method.
            if (SessionVariables.IsInternetAvailable)
            {
                Sync.SynchroniseUnits().SafeFireAndForget();
            }

            // Sent only after a successful insert or update; every failure path above returns
            // before this point.
            WeakReferenceMessenger.Default.Send(new SuccessfulActionModel { IsActionSuccessful = true });
            // Clears the buffer so the inputs are empty if this component instance renders again.
            _addModify = new AddModifyUnitModel();
            // Id still holds the route value, so the summary and detail match the branch that ran.
            // Duration is in milliseconds.
            WeakReferenceMessenger.Default.Send(new NotificationMessage
            {
                Summary = Id != UnitId.Empty ? "Unit Modification" : "Add Unit",
                Detail = $@"Unit {(Id != UnitId.Empty ? "Modified" : "Added")} successfully",
                Severity = NotificationSeverity.Success,
                CloseOnClick = true,
                Duration = 4000
            });
            // Closing comes last, after every message has been sent.
            DialogService.Close();
        }

        /// <summary>
        /// Plain buffer for the two inputs. Its string.Empty defaults give the bound controls a
        /// non-null starting value.
        /// </summary>
        public class AddModifyUnitModel
        {
            public string Name { get; set; } = string.Empty;

            public string Description { get; set; } = string.Empty;
        }
    }
}
#pragma warning restore 1591
