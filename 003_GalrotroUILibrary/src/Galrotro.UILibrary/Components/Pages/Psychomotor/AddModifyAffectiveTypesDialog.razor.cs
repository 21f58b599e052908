/*
 * Shows a dialog form that creates a new affective type or edits an existing one, depending on
 * whether the routed Id is empty. OnInitialized creates the view model that both text boxes bind
 * to. OnInitializedAsync then fills it from the local store when an Id is given. The submit button
 * calls AddModify, which validates the fields, writes the record through the local data access and
 * starts background synchronisation when the session reports internet access. It then broadcasts
 * success messages and closes the dialog.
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
using Microsoft.Extensions.Localization;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Psychomotor;

[Authorize]
[Route("/Teacher/AffectiveType/{Id}")]
public class AddModifyAffectiveTypesDialog : ComponentBase
{
    /// <summary>
    /// AffectiveId.Empty selects add mode and any other value selects modify mode; the choice
    /// affects the button label and icon, the load in OnInitializedAsync and the branch taken in
    /// AddModify.
    /// </summary>
    [Parameter] public AffectiveId Id { get; set; }
    [Inject] private DialogService DialogService { get; set; }
    [Inject] private ILocalDataAccess<AffectiveTypesModel> AffectiveDb { get; set; }
    [Inject] private IClientServerSynchronise Sync { get; set; }
    [Inject] private UserLocalData SessionVariables { get; set; }
    /// <summary>
    /// Holds the Name and Group being edited. It is created in OnInitialized before the first
    /// render reads it, and it is replaced with a blank instance after a successful save.
    /// </summary>
    private AffectiveTypeViewModel _addModify;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenFieldset>(0);
        builder.AddComponentParameter(1, "Text", "Add | Modify Affective Types");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(fieldset =>
        {
            fieldset.OpenComponent<RadzenRow>(3);
            fieldset.AddComponentParameter(4, "class", "rz-border-info-light");
            fieldset.AddComponentParameter(5, "Gap", "1rem");
            fieldset.AddAttribute(6, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(7);
                row.AddComponentParameter(8, "Size", (int?)6);
                row.AddComponentParameter(9, "class", "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-2");
                row.AddAttribute(10, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenText>(11);
                    column.AddComponentParameter(12, "TextStyle", TextStyle.Subtitle2);
                    column.AddComponentParameter(13, "TagName", TagName.H5);
                    column.AddComponentParameter(14, "Text", "Affective Name");
                    column.CloseComponent();

                    column.OpenComponent<RadzenTextBox>(16);
                    column.AddComponentParameter(17, "Placeholder", "Enter Affective Name");
                    column.AddComponentParameter(18, "class", "form-control");
                    // Value, ValueChanged and ValueExpression together give two-way binding:
                    // typing writes straight into _addModify.Name, and the expression identifies
                    // the bound field to the text box.
                    column.AddComponentParameter(19, "Value", _addModify.Name);
                    column.AddComponentParameter(20, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, value => _addModify.Name = value));
                    column.AddComponentParameter(21, "ValueExpression", (Expression<Func<string>>)(() => _addModify.Name));
                    column.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(23);
                row.AddComponentParameter(24, "Size", (int?)6);
                row.AddComponentParameter(25, "class", "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-2");
                row.AddAttribute(26, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenText>(27);
                    column.AddComponentParameter(28, "TextStyle", TextStyle.Subtitle2);
                    column.AddComponentParameter(29, "TagName", TagName.H5);
                    column.AddComponentParameter(30, "Text", "Affective Group");
                    column.CloseComponent();

                    column.OpenComponent<RadzenTextBox>(32);
                    column.AddComponentParameter(33, "Placeholder", "Enter Affective Group");
                    column.AddComponentParameter(34, "class", "form-control");
                    column.AddComponentParameter(35, "Value", _addModify.Group);
                    column.AddComponentParameter(36, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, value => _addModify.Group = value));
                    column.AddComponentParameter(37, "ValueExpression", (Expression<Func<string>>)(() => _addModify.Group));
                    column.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(39);
                row.AddComponentParameter(40, "Size", (int?)12);
                row.AddComponentParameter(41, "class", "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-5 text-end");
                row.AddAttribute(42, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenButton>(43);
                    // With an empty Id the button reads Add Affective Type and shows the add icon;
                    // otherwise it reads Modify Affective Type and shows the edit icon.
                    column.AddComponentParameter(44, "Text", Id == AffectiveId.Empty ? "Add Affective Type" : "Modify Affective Type");
                    column.AddComponentParameter(45, "ButtonStyle", ButtonStyle.Success);
                    column.AddComponentParameter(46, "ButtonType", ButtonType.Submit);
                    column.AddComponentParameter(47, "Icon", Id == AffectiveId.Empty ? "add" : "edit");
                    column.AddComponentParameter(48, "Variant", Variant.Filled);
                    column.AddComponentParameter(49, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddModify));
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            fieldset.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Runs before OnInitializedAsync and before the first render, so the bindings always have
        // a view model to read.
        _addModify = new AffectiveTypeViewModel();
    }

    protected override async Task OnInitializedAsync()
    {
        if (Id == AffectiveId.Empty)
            return;

        // If no record exists for this Id, the fields stay blank but the form still runs in modify
        // mode.
        var log = await AffectiveDb.SelectOne(p => p.Id == Id);

        if (log == null)
            return;

        _addModify.Name = log.Name;
        _addModify.Group = log.Group;
    }

    private async Task AddModify()
    {

        // Whitespace-only input counts as empty, so a Name of three spaces raises the alert and
        // nothing is written.
        if (string.IsNullOrWhiteSpace(_addModify.Group) || string.IsNullOrWhiteSpace(_addModify.Name))
        {
            // The alert is broadcast through the messenger rather than shown here. The method then
            // returns without closing the dialog, so the user can correct the fields.
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Empty",
                Message = "Affective Name or Group cannot be empty",
                OkText = "Ok"
            });
            return;
        }

        if (Id != AffectiveId.Empty)
        {
            // The record is fetched again here rather than reused from initialisation. If it is no
            // longer found, the method returns without saving, messaging or closing.
            var log = await AffectiveDb.SelectOne(p => p.Id == Id);

            if (log == null)
                return;

            // The with expression builds a copy that carries the edited Name and Group and a
            // LastModified of DateTimeOffset.MinValue, and it keeps every other property of the
            // stored record.
            log = log with
            {
                Name = _addModify.Name,
                Group = _addModify.Group,
                LastModified = DateTimeOffset.MinValue
            };

            await AffectiveDb.Update(log);
        }
        else
        {
            // A new record gets a fresh Id and the session's LicenseId. It is written with the
            // same Update call used for edits.
            var item = new AffectiveTypesModel
            {
                Id = AffectiveId.New(),
                LicenseId = SessionVariables!.LicenseId,
                LastModified = DateTimeOffset.MinValue,
                Name = _addModify.Name,
                Group = _addModify.Group
            };

            await AffectiveDb.Update(item);
        }

        // Both synchronisations start only when the session reports internet access.
        // SafeFireAndForget runs them without awaiting, so the dialog closes without waiting for
        // them.
        if (SessionVariables.IsInternetAvailable)
        {
            Sync.SynchroniseAffective().SafeFireAndForget();
            Sync.SynchronisePsychomotor().SafeFireAndForget();
        }

        WeakReferenceMessenger.Default.Send(new SuccessfulActionModel { IsActionSuccessful = true });
        _addModify = new AffectiveTypeViewModel();

        // The save does not change Id, so the summary and detail still tell an add from a modify;
        // for example, a non-empty Id gives "Item Modified successfully".
        WeakReferenceMessenger.Default.Send(new NotificationMessage
        {
            Summary = Id != AffectiveId.Empty ? "Affective Type Modification" : "Add Affective Type", 
            Detail = $"Item {(Id != AffectiveId.Empty ? "Modified" : "Added")} successfully",
            Severity = NotificationSeverity.Success,
            CloseOnClick = true, 
            Duration = 4000
        });
        DialogService.Close();
    }

    /// <summary>
    /// Plain form state. Both properties start as empty strings, which the validation in AddModify
    /// treats as missing.
    /// </summary>
    public class AffectiveTypeViewModel
    {
        public string Name { get; set; } = string.Empty;
        public string Group { get; set; } = string.Empty;
    }
}
