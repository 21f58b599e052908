/*
 * Shows a form for a department's name and description and, on button click, checks both, closes
 * the modal, then saves either an edited copy of the stored record or a new record to the local
 * store and starts server synchronisation without waiting for it. OnInitializedAsync picks the
 * mode from the Id route value: a non-empty Id whose record is found switches the labels to modify
 * and fills in the fields. The two text boxes write back into private fields, which
 * CreateModifyDepartment reads on click. Results and errors are reported only as messages sent
 * through the default WeakReferenceMessenger.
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
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Models;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Department;

[Authorize]
[Route("/Dialogs/AddModifyDepartment/{Id}")]
public class AddModifyDepartmentDialog : ComponentBase
{
    /// <summary>
    /// DepartmentId.Empty selects create mode and any other value selects modify, both when loading
    /// and when saving.
    /// </summary>
    [Parameter] public DepartmentId Id { get; set; }
    /// <summary>
    /// Supplies the LicenseId stamped onto newly created departments.
    /// </summary>
    [Inject] private UserLocalData SessionVariables { get; set; } = null!;
    [Inject] private IClientServerSynchronise Sync { get; set; } = null!;
    /// <summary>
    /// Read with SelectOne to find the existing record, and written with Update for both new and
    /// modified records.
    /// </summary>
    [Inject] private ILocalDataAccess<DepartmentModel> DeptDb { get; set; } = null!;

    /// <summary>
    /// Title, button text and icon start as create labels in OnInitializedAsync and change to
    /// modify labels only when the record loads.
    /// </summary>
    private string _title = string.Empty;
    /// <summary>
    /// Bound two-way to the text boxes, so these hold whatever the user last typed when the button
    /// is clicked.
    /// </summary>
    private string _departmentName = string.Empty;
    private string _desc = string.Empty;
    /// <summary>
    /// Keeps the fieldset hidden until OnInitializedAsync has finished, including the record
    /// lookup.
    /// </summary>
    private bool _isVisible;
    private string _buttonText = string.Empty;
    private string _iconText = string.Empty;

    /// <summary>
    /// Checks the name before the description, so when both are blank only the name alert is sent,
    /// and whitespace-only text counts as blank. A failed check returns before the modal closes or
    /// anything is stored.
    /// </summary>
    private async Task CreateModifyDepartment()
    {
        if (string.IsNullOrWhiteSpace(_departmentName))
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Empty Name",
                Message = "Department name cannot be empty",
                OkText = "Ok"
            });
            return;
        }    
        
        if (string.IsNullOrWhiteSpace(_desc))
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Empty Description",
                Message = "Department Description cannot be empty",
                OkText = "Ok"
            });
            return;
        }

       // Sent only after both checks pass and before the lookup, so a failed lookup reports its
       // error with the dialog already closed.
       WeakReferenceMessenger.Default.Send(new ModalModel { Close = true });

        DepartmentModel data;
        // With a non-empty Id whose record is missing, the form shows create labels, but this
        // branch still runs and reports an error.
        if (Id != DepartmentId.Empty)
        {
            var previousData = await DeptDb.SelectOne(p => p.Id == Id);
            if (previousData == null)
            {
                WeakReferenceMessenger.Default.Send(new AlertDisplayModel
                {
                    AllowClose = false,
                    AlertStyle = Radzen.AlertStyle.Info,
                    Variant = Radzen.Variant.Filled,
                    Message = "Error getting Department details"
                });
                return;
            }

            // The with expression copies the stored record, keeping its Id, LicenseId and Date,
            // and replaces the name, description and LastModified.
            data = previousData with
            {
                DepartmentName = _departmentName,
                Description = _desc,
                LastModified = default
            };
        }
        else
        {
            // A new department gets a fresh Id, the session's LicenseId and the local time as its
            // Date.
            data = new DepartmentModel
            {
                Id = DepartmentId.New(),
                LicenseId = SessionVariables.LicenseId,
                Date = DateTime.Now,
                DepartmentName = _departmentName,
                Description = _desc,
                LastModified = default
            };
        }

        // Awaited so that the stored change is complete before synchronisation starts.
        await DeptDb.Update(data);
        
        // Not awaited, so the success messages below go out without waiting for the server.
        Sync.SynchroniseDepartment().SafeFireAndForget();

        WeakReferenceMessenger.Default.Send(new SuccessfulActionModel
        {
            IsActionSuccessful = true
        });

        // Id still holds the route value, so an empty Id gives "Department Added" and any other
        // gives "Department Modified".
        WeakReferenceMessenger.Default.Send(new AlertDisplayModel
        {
            Message = $"Department {(Id == DepartmentId.Empty ? "Added" : "Modified")}",
            AllowClose = true,
            AlertStyle = Radzen.AlertStyle.Success,
            Variant = Radzen.Variant.Filled
        });
    }

    protected override async Task OnInitializedAsync()
    {
        _iconText = "add_circle_outline";
        _buttonText = "Create";
        _title = "Create Department";

        // If the lookup returns null, the create labels and empty fields stay in place.
        if (Id != DepartmentId.Empty)
        {
            var data = await DeptDb.SelectOne(p => p.Id == Id);
            if (data is not null)
            {
                _departmentName = data.DepartmentName;
                _desc = data.Description;
                _iconText = "edit";
                _buttonText = "Modify";
                _title = "Modify Department";
            }
        }
        // Set after the lookup so that the fieldset first appears with its final labels and
        // values.
        _isVisible = true;
    }

    /// <summary>
    /// Each sequence number is a fixed constant at its call site, which Blazor's diffing relies on.
    /// The fieldset holds three cards: name, description and the action button.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenFieldset>(0);
        builder.AddComponentParameter(1, "Text", _title);
        builder.AddComponentParameter(2, "Visible", _isVisible);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(fieldset =>
        {
            fieldset.OpenElement(4, "div");
            fieldset.AddAttribute(5, "class", "mt-2");
            fieldset.OpenComponent<RadzenCard>(6);
            fieldset.AddAttribute(7, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<RadzenText>(8);
                card.AddComponentParameter(9, "TextStyle", Radzen.Blazor.TextStyle.Subtitle2);
                card.AddComponentParameter(10, "TagName", Radzen.Blazor.TagName.H5);
                card.AddComponentParameter(11, "Text", "Department Name");
                card.CloseComponent();
                card.AddMarkupContent(12, "\r\n            ");
                card.OpenComponent<RadzenTextBox>(13);
                card.AddComponentParameter(14, "Placeholder", "Enter Department name");
                card.AddComponentParameter(15, "class", "form-control");
                card.AddComponentParameter(16, "aria-label", "Department name");
                // Value, ValueChanged and ValueExpression together work like @bind-Value. Creating
                // the callback with this as the receiver makes the component re-render after each
                // change.
                card.AddComponentParameter(17, "Value", _departmentName);
                card.AddComponentParameter(18, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => _departmentName = value));
                card.AddComponentParameter(19, "ValueExpression", (Expression<Func<string>>)(() => _departmentName));
                card.CloseComponent();
            }));
            fieldset.CloseComponent();
            fieldset.CloseElement();
            fieldset.AddMarkupContent(20, "\r\n    ");

            fieldset.OpenElement(21, "div");
            fieldset.AddAttribute(22, "class", "mt-2");
            fieldset.OpenComponent<RadzenCard>(23);
            fieldset.AddAttribute(24, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<RadzenText>(25);
                card.AddComponentParameter(26, "TextStyle", Radzen.Blazor.TextStyle.Subtitle2);
                card.AddComponentParameter(27, "TagName", Radzen.Blazor.TagName.H5);
                card.AddComponentParameter(28, "Text", "Department Description");
                card.CloseComponent();
                card.AddMarkupContent(29, "\r\n            ");
                card.OpenComponent<RadzenTextBox>(30);
                card.AddComponentParameter(31, "Placeholder", "Enter Department Description");
                card.AddComponentParameter(32, "class", "form-control");
                card.AddComponentParameter(33, "aria-label", "Department Description");
                card.AddComponentParameter(34, "Value", _desc);
                card.AddComponentParameter(35, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => _desc = value));
                card.AddComponentParameter(36, "ValueExpression", (Expression<Func<string>>)(() => _desc));
                card.CloseComponent();
            }));
            fieldset.CloseComponent();
            fieldset.CloseElement();
            fieldset.AddMarkupContent(37, "\r\n    ");

            fieldset.OpenElement(38, "div");
            fieldset.AddAttribute(39, "class", "text-alignt: end");
            fieldset.OpenComponent<RadzenCard>(40);
            fieldset.AddAttribute(41, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<RadzenButton>(42);
                // Clicking runs CreateModifyDepartment; the EventCallback re-renders this
                // component once its task completes.
                card.AddComponentParameter(43, "Click",
                    EventCallback.Factory.Create<MouseEventArgs>(this, CreateModifyDepartment));
                // Text and icon come from OnInitializedAsync and show whether clicking creates or
                // modifies.
                card.AddComponentParameter(44, "Text", _buttonText);
                card.AddComponentParameter(45, "Icon", _iconText);
                card.AddComponentParameter(46, "ButtonStyle", Radzen.ButtonStyle.Info);
                card.CloseComponent();
            }));
            fieldset.CloseComponent();
            fieldset.CloseElement();
        }));
        builder.CloseComponent();
    }
}
