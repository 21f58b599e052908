/*
 * Blazor page, open only to authorized users, that shows and edits the school record for the
 * current session's license, with its render tree built by hand. OnInitializedAsync loads the
 * record from local data. If none is found, it starts a background sync and reloads the app at the
 * root. Otherwise it fills an editable view model and six separate email and phone strings. Users
 * with the ModifySchoolDetails role get the editor; everyone else gets a read-only table. On Save,
 * ModifyDetails packs the editor state and any pending logo uploads into a DTO, posts it to the
 * server, awaits a sync, and re-renders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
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
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.School;

[Authorize]
[Route("/School/SchoolDetails")]
public class SchoolDetails : ComponentBase
{
    /// <summary>
    /// Radzen utility classes shared by the label and value cells of both views. The Save cell
    /// appends an alignment class to it.
    /// </summary>
    private const string CellClass = "rz-background-color-info-lighter rz-color-on-info-lighter rz-p-2";

    [Inject] private TooltipService TooltipService { get; set; } = null!;
    [Inject] private NavigationManager NavManager { get; set; } = null!;
    [Inject] private IHttpClientService Client { get; set; } = null!;
    [Inject] private ILocalDataAccess<SchoolDetailsModel> DetailsDb { get; set; } = null!;
    [Inject] private UserLocalData SessionVariables { get; set; } = null!;
    [Inject] private IClientServerSynchronise Sync { get; set; } = null!;
    
    /// <summary>
    /// Stays null until OnInitializedAsync finds a record. If the lookup does not complete
    /// synchronously, the first render shows the error text until it does.
    /// </summary>
    private SchoolDetailsModel? _schoolDetails;
    /// <summary>
    /// Editor state. RenderContent shows the editor only when this is non-null and the user has the
    /// modify role, so read-only users never reach the editing paths.
    /// </summary>
    private SchoolDetailsViewModel? _modify;
    
    // Temporary email model. Since the database only takes email, phone as array just for vertical ui positioning
    // I have to separate them and later join them before Update.
    private string _email1 = string.Empty;
    private string _email2 = string.Empty;
    private string _email3 = string.Empty;
    private string _phone1 = string.Empty;
    private string _phone2 = string.Empty;
    private string _phone3 = string.Empty;
    
    /// <summary>
    /// Captured by AddComponentReferenceCapture when RenderLogoUploads renders the uploader.
    /// UploadChanged uses it to reset the control after each file.
    /// </summary>
    private RadzenUpload? _uploaderRef;
    /// <summary>
    /// Drives the uploader column's Visible flag. It is true when no stored logos exist at load,
    /// becomes false once three uploads are pending, and only ClearLogos sets it back to true.
    /// </summary>
    private bool _showUploadLogo;

    /// <summary>
    /// Wraps all content in a non-collapsible fieldset. Sequence numbers are fixed literals per
    /// call site, which Blazor's diffing relies on to match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenFieldset>(0);
        builder.AddComponentParameter(1, "Text", "School Details");
        builder.AddComponentParameter(2, "Icon", "quiz");
        builder.AddComponentParameter(3, "AllowCollapse", false);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Picks one of three branches: error text, editor, or read-only details. Each branch uses
    /// distinct sequence numbers (0, 3, 7), so the diff treats a switch between them as different
    /// frames rather than patching one into another.
    /// </summary>
    private void RenderContent(RenderTreeBuilder builder)
    {
        if (_schoolDetails == null)
        {
            builder.OpenComponent<RadzenText>(0);
            builder.AddComponentParameter(1, "TextStyle", TextStyle.DisplayH5);
            builder.AddComponentParameter(2, "Text", "Error getting School Details");
            builder.CloseComponent();
            return;
        }

        if (SessionVariables.Roles().Contains(ApplicationRoles.Roles.ModifySchoolDetails) && _modify != null)
        {
            builder.OpenComponent<RadzenRow>(3);
            builder.AddComponentParameter(4, "Gap", "1rem");
            builder.AddComponentParameter(5, "class", "rz-border-info-light");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderEditor);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<RadzenRow>(7);
        builder.AddComponentParameter(8, "Gap", "1rem");
        builder.AddComponentParameter(9, "class", "rz-border-info-light");
        builder.AddAttribute(10, "ChildContent", (RenderFragment)RenderDetails);
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out six responsive cells through RenderColumn, each in its own region, followed by a
    /// full-width Save button. The Name, Address and Motto inputs bind straight to _modify, while
    /// emails and phones bind to the six string fields that ModifyDetails later joins.
    /// </summary>
    private void RenderEditor(RenderTreeBuilder builder)
    {
        RenderColumn(builder, 0, column =>
        {
            RenderLabel(column, 0, "School Name");
            RenderInput<RadzenTextBox>(column, 1, "Enter School Name", "School name", _modify!.Name, value => _modify.Name = value, () => _modify.Name);
        });

        RenderColumn(builder, 1, column =>
        {
            RenderLabel(column, 0, "School Address");
            RenderInput<RadzenTextArea>(column, 1, "Enter School Address", "School Address", _modify!.Address, value => _modify.Address = value, () => _modify.Address);
        });

        RenderColumn(builder, 2, column =>
        {
            RenderLabel(column, 0, "School Motto");
            RenderInput<RadzenTextArea>(column, 1, "Enter School Motto", "School Motto", _modify!.Motto, value => _modify.Motto = value, () => _modify.Motto);
        });

        RenderColumn(builder, 3, column =>
        {
            RenderLabel(column, 0, "Email Address");
            column.OpenComponent<RadzenRow>(1);
            column.AddComponentParameter(2, "Gap", "0.3rem");
            column.AddComponentParameter(3, "class", "rz-border-info-light");
            column.AddAttribute(4, "ChildContent", (RenderFragment)(row =>
            {
                RenderField(row, 0, "Email Address 1", "Enter School Email 1", "School Email Address 1", _email1, value => _email1 = value, () => _email1);
                RenderField(row, 1, "Email Address 2", "Enter School Email 2", "School Email Address 2", _email2, value => _email2 = value, () => _email2);
                RenderField(row, 2, "Email Address 3", "Enter School Email 3", "School Email Address 3", _email3, value => _email3 = value, () => _email3);
            }));
            column.CloseComponent();
        });

        RenderColumn(builder, 4, column =>
        {
            RenderLabel(column, 0, "Telephones");
            column.OpenComponent<RadzenRow>(1);
            column.AddComponentParameter(2, "Gap", "1rem");
            column.AddComponentParameter(3, "class", "rz-border-info-light");
            column.AddAttribute(4, "ChildContent", (RenderFragment)(row =>
            {
                RenderField(row, 0, "Telephone 1", "Enter School Telephone 1", "School Telephone 1", _phone1, value => _phone1 = value, () => _phone1);
                RenderField(row, 1, "Telephone 2", "Enter School Telephone 2", "School Telephone 2", _phone2, value => _phone2 = value, () => _phone2);
                RenderField(row, 2, "Telephone 3", "Enter School Telephone 3", "School Telephone 3", _phone3, value => _phone3 = value, () => _phone3);
            }));
            column.CloseComponent();
        });

        RenderColumn(builder, 5, column =>
        {
            RenderLabel(column, 0, "Logos");

            // When stored logos exist, the cell shows them with a Clear All button instead of the
            // uploader. Uploading becomes possible only after ClearLogos empties the list. The
            // return exits only this lambda.
            if (_schoolDetails!.Logos.Count > 0)
            {
                column.OpenComponent<RadzenRow>(1);
                column.AddComponentParameter(2, "Gap", "0.2rem");
                column.AddComponentParameter(3, "class", "rz-border-info-light");
                column.AddAttribute(4, "ChildContent", (RenderFragment)RenderCurrentLogos);
                column.CloseComponent();
                return;
            }

            column.OpenComponent<RadzenRow>(5);
            column.AddComponentParameter(6, "Gap", "0.2rem");
            column.AddAttribute(7, "ChildContent", (RenderFragment)RenderLogoUploads);
            column.CloseComponent();
        });

        // Full-width cell holding the Save button, which calls ModifyDetails.
        builder.OpenComponent<RadzenColumn>(6);
        builder.AddComponentParameter(7, "Size", 12);
        builder.AddComponentParameter(8, "class", CellClass + " rz-text-align-end");
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenButton>(0);
            column.AddComponentParameter(1, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ModifyDetails));
            column.AddComponentParameter(2, "Text", "Save");
            column.AddComponentParameter(3, "Icon", "save");
            column.AddComponentParameter(4, "ButtonStyle", ButtonStyle.Success);
            column.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows the stored logos from their URLs, followed by a button that calls ClearLogos.
    /// ClearLogos only empties the local list and reveals the uploader; it makes no server call
    /// itself.
    /// </summary>
    private void RenderCurrentLogos(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddComponentParameter(1, "Size", 12);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(column => RenderLogoStack(column, 0)));
        builder.CloseComponent();

        builder.OpenComponent<RadzenColumn>(3);
        builder.AddComponentParameter(4, "Size", 12);
        builder.AddComponentParameter(5, "class", "text-center");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenButton>(0);
            column.AddComponentParameter(1, "ButtonStyle", ButtonStyle.Warning);
            column.AddComponentParameter(2, "Icon", "clear_all");
            column.AddComponentParameter(3, "MouseEnter", EventCallback.Factory.Create<ElementReference>(this, args => ShowTooltip(args, "Clear all Logos")));
            column.AddComponentParameter(4, "Text", "Clear All Logos");
            column.AddComponentParameter(5, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ClearLogos));
            column.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the single-file uploader, shown only while _showUploadLogo is true. Below it, each
    /// pending upload gets a preview and a delete button.
    /// </summary>
    private void RenderLogoUploads(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddComponentParameter(1, "Size", 12);
        builder.AddComponentParameter(2, "class", "mb-2");
        builder.AddComponentParameter(3, "Visible", _showUploadLogo);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenUpload>(0);
            // One file per selection keeps UploadChanged simple, since it reads only the first
            // file. The three-logo total is enforced in UploadChanged, not by the control.
            column.AddComponentParameter(1, "Multiple", false);
            column.AddComponentParameter(2, "MaxFileCount", 1);
            column.AddComponentParameter(3, "ChooseText", "Select School Logo. Max of 3 logos allowed");
            column.AddComponentParameter(4, "Icon", "attach_file");
            column.AddComponentParameter(5, "Accept", "image/*");
            column.AddComponentParameter(6, "ImageAlternateText", "Logo");
            column.AddComponentParameter(7, "Change", EventCallback.Factory.Create<UploadChangeEventArgs>(this, UploadChanged));
            column.AddComponentParameter(8, "Style", "width: 100%;");
            column.AddComponentReferenceCapture(9, value => _uploaderRef = (RadzenUpload)value);
            column.CloseComponent();
        }));
        builder.CloseComponent();

        // With no pending uploads, there is nothing to preview.
        if (_modify!.Logos.Count <= 0)
            return;

        // All iterations reuse the same sequence numbers, as Blazor expects for loops. Each
        // iteration gets its own logo variable, so each closure below refers to its own upload.
        foreach (LogoUpload logo in _modify.Logos)
        {
            builder.OpenComponent<RadzenColumn>(5);
            builder.AddComponentParameter(6, "Size", 12);
            builder.AddComponentParameter(7, "SizeMD", 6);
            builder.AddComponentParameter(8, "SizeLG", 4);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenRow>(0);
                column.AddComponentParameter(1, "Gap", "0.2rem");
                column.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(0);
                    row.AddComponentParameter(1, "Size", 10);
                    row.AddAttribute(2, "ChildContent", (RenderFragment)(image =>
                    {
                        image.OpenComponent<RadzenImage>(0);
                        // Builds a data URL from the uploaded bytes so the preview needs no server
                        // round-trip. The media type is always written as png, whatever the file's
                        // extension.
                        image.AddComponentParameter(1, "Path", "data:image/png;base64," + Convert.ToBase64String(logo.Logo));
                        image.AddComponentParameter(2, "AlternateText", "Logo");
                        image.AddComponentParameter(3, "Style", "width: 100%; height: 100%");
                        image.CloseComponent();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<RadzenColumn>(3);
                    row.AddComponentParameter(4, "Size", 2);
                    row.AddAttribute(5, "ChildContent", (RenderFragment)(button =>
                    {
                        button.OpenComponent<RadzenButton>(0);
                        button.AddComponentParameter(1, "ButtonStyle", ButtonStyle.Warning);
                        button.AddComponentParameter(2, "Icon", "delete");
                        button.AddComponentParameter(3, "Size", ButtonSize.ExtraSmall);
                        button.AddComponentParameter(4, "MouseEnter", EventCallback.Factory.Create<ElementReference>(this, args => ShowTooltip(args, "Remove Logo")));
                        // Removes by RandomId rather than by position, so the button still targets
                        // the right upload after other entries have been removed.
                        button.AddComponentParameter(5, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, _ => RemoveLogo(logo.RandomId)));
                        button.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                column.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    private void RenderDetails(RenderTreeBuilder builder)
    {
        RenderDetailRow(builder, 0, "School Name", value => value.AddContent(0, _schoolDetails!.Name));
        RenderDetailRow(builder, 1, "Address", value => value.AddContent(0, _schoolDetails!.Address));
        RenderDetailRow(builder, 2, "Email", value => value.AddContent(0, string.Join(", ", _schoolDetails!.Emails)));
        RenderDetailRow(builder, 3, "Telephone", value => value.AddContent(0, string.Join(", ", _schoolDetails!.Phones)));
        RenderDetailRow(builder, 4, "Logos", value =>
        {
            if (_schoolDetails!.Logos.Count > 0)
                RenderLogoStack(value, 0);
        });
    }

    /// <summary>
    /// One label/value pair split 5/12 and 7/12 across the row. The outer region lets callers pass
    /// their own sequence while inner numbers restart at 0.
    /// </summary>
    private static void RenderDetailRow(RenderTreeBuilder builder, int sequence, string label, RenderFragment value)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddComponentParameter(1, "Size", 5);
        builder.AddComponentParameter(2, "class", CellClass);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(column => column.AddContent(0, label)));
        builder.CloseComponent();

        builder.OpenComponent<RadzenColumn>(4);
        builder.AddComponentParameter(5, "Size", 7);
        builder.AddComponentParameter(6, "class", CellClass);
        builder.AddAttribute(7, "ChildContent", value);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Vertical stack of stored logos loaded from DirectUrl, capped at 100px each. Both the editor
    /// and the read-only view use it.
    /// </summary>
    private void RenderLogoStack(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenStack>(0);
        builder.AddComponentParameter(1, "Orientation", Orientation.Vertical);
        builder.AddComponentParameter(2, "Gap", "0.2rem");
        builder.AddComponentParameter(3, "AlignItems", AlignItems.Center);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
        {
            foreach (SchoolLogo logo in _schoolDetails!.Logos)
            {
                stack.OpenComponent<RadzenImage>(0);
                stack.AddComponentParameter(1, "Path", logo.DirectUrl);
                stack.AddComponentParameter(2, "AlternateText", "Logo");
                stack.AddComponentParameter(3, "class", "rz-border-radius-3");
                stack.AddComponentParameter(4, "Style", "max-width: 100px; max-height: 100px;");
                stack.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Responsive cell: full width on small screens, half from the MD breakpoint, a third from LG.
    /// The region keeps the caller's sequence separate from the fixed inner ones.
    /// </summary>
    private static void RenderColumn(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddComponentParameter(1, "Size", 12);
        builder.AddComponentParameter(2, "SizeMD", 6);
        builder.AddComponentParameter(3, "SizeLG", 4);
        builder.AddComponentParameter(4, "class", CellClass);
        builder.AddAttribute(5, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Full-width sub-cell holding a label and a text box. Used for each of the three email and
    /// three phone slots.
    /// </summary>
    private void RenderField(RenderTreeBuilder builder, int sequence, string label, string placeholder, string ariaLabel, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddComponentParameter(1, "Size", 12);
        builder.AddComponentParameter(2, "class", CellClass);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(column =>
        {
            RenderLabel(column, 0, label);
            RenderInput<RadzenTextBox>(column, 1, placeholder, ariaLabel, value, setValue, valueExpression);
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void RenderLabel(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenText>(0);
        builder.AddComponentParameter(1, "TextStyle", TextStyle.Subtitle2);
        builder.AddComponentParameter(2, "TagName", TagName.H5);
        builder.AddComponentParameter(3, "Text", text);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Emits the Value, ValueChanged and ValueExpression trio that Radzen inputs use for two-way
    /// binding. The callback is created with this component as receiver, so the page re-renders
    /// after setValue runs. TInput must accept Placeholder, Value and the other parameters set
    /// here.
    /// </summary>
    private void RenderInput<TInput>(RenderTreeBuilder builder, int sequence, string placeholder, string ariaLabel, string value, Action<string> setValue, Expression<Func<string>> valueExpression) where TInput : IComponent
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<TInput>(0);
        builder.AddComponentParameter(1, "Placeholder", placeholder);
        builder.AddComponentParameter(2, "aria-label", ariaLabel);
        builder.AddComponentParameter(3, "Style", "width: 100%;");
        builder.AddComponentParameter(4, "Value", value);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddComponentParameter(6, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }
    
    protected override async Task OnInitializedAsync()
    {
        
        // Looks up the single local record whose LicenseId matches the session's license.
        _schoolDetails = await DetailsDb.SelectOne(p => p.LicenseId == SessionVariables.LicenseId);
        
        if (_schoolDetails == null)
        {
            // The sync runs without being awaited, and its errors are not rethrown here.
            // NavigateTo with forceLoad and replace reloads the app at the root, replacing the
            // current history entry so Back does not return to this page.
            Sync.SynchroniseSchoolDetails().SafeFireAndForget();
            NavManager.NavigateTo("/", true, true);
            return;
        }
        

        // Get a copy of the details to allow modification without changing global settings
        _modify = new SchoolDetailsViewModel()
        {
            Name = _schoolDetails.Name,
            Address = _schoolDetails.Address,
            Motto = _schoolDetails.Motto,
            Emails = _schoolDetails.Emails,
            Phones = _schoolDetails.Phones,
            Logos = [],
        };

        // Spreads the stored lists into fixed slots by index. For example, Emails ["a", "b"] gives
        // _email1 "a", _email2 "b" and _email3 empty. Entries beyond the third are not shown.
        _email1 = _schoolDetails.Emails.Count > 0 ? _schoolDetails.Emails[0] : string.Empty;
        _email2 = _schoolDetails.Emails.Count > 1 ? _schoolDetails.Emails[1] : string.Empty;
        _email3 = _schoolDetails.Emails.Count > 2 ? _schoolDetails.Emails[2] : string.Empty;

        _phone1 = _schoolDetails.Phones.Count > 0 ? _schoolDetails.Phones[0] : string.Empty;
        _phone2 = _schoolDetails.Phones.Count > 1 ? _schoolDetails.Phones[1] : string.Empty;
        _phone3 = _schoolDetails.Phones.Count > 2 ? _schoolDetails.Phones[2] : string.Empty;
        
        // The uploader starts visible only when no stored logos exist. Otherwise the stored logos
        // and the Clear All button are shown.
        _showUploadLogo = _schoolDetails.Logos.Count <= 0;
        
        
    }

    /// <summary>
    /// Editable form state. Name, Address and Motto are strings copied at load. Emails and Phones
    /// are assigned the same list instances as the loaded record. Logos holds only new uploads
    /// (LogoUpload), never the stored SchoolLogo entries.
    /// </summary>
    public class SchoolDetailsViewModel
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public List<string> Emails { get; set; }
        public List<string> Phones { get; set; }
        public string Motto { get; set; }
        public List<LogoUpload> Logos { get; set; }
    }

    /// <summary>
    /// Save path. It validates the name, builds the DTO, shows the loader, posts to
    /// School/UpdateSchoolDetails, reports the outcome, awaits a sync, then hides the loader.
    /// </summary>
    private async Task ModifyDetails()
    {
        if(_modify == null || _schoolDetails == null)
            return;
        
        // The name is the only field checked; an empty or whitespace-only name stops the save with
        // an alert.
        if (string.IsNullOrWhiteSpace(_modify.Name))
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel() { Title = "Empty Name", Message = "School Name cannot be empty", OkText = "Ok"});
            return;
        }
            
        SchoolDetailsDto dto = new()
        {
            Name = _modify.Name,
            Address = _modify.Address,
            Motto =  _modify.Motto,
            Emails = [_email1, _email2, _email3],
            Phones = [_phone1, _phone2, _phone3],
            Id = _schoolDetails.Id,
            LicenseId = _schoolDetails.LicenseId,
            LogoUploads = _modify.Logos,
        };

        // The loader must be hidden on every exit after this, which is why both the null branch
        // and the end of the method call ShowLoader(false).
        Functions.ShowLoader(true);
            
        // The token cancels the request after five minutes. A null result is treated as a
        // connection error below.
        QueryMessage? m = await Client.HttpClientQuery<QueryMessage?>(dto, "School", "UpdateSchoolDetails", new CancellationTokenSource(TimeSpan.FromMinutes(5)).Token);

        if (m == null)
        {
            // Hidden before returning so the loader does not stay on screen after a failed
            // request.
            Functions.ShowLoader(false);
            
            WeakReferenceMessenger.Default.Send(new NotificationMessage()
            {
                Summary = "School Details",
                Detail = "Error connecting to server",
                Severity = NotificationSeverity.Error,
                CloseOnClick = true,
                Duration = 5000
            });
            return;
        }
            
        // Shows the server's own message: Success status maps to a success toast, and any other
        // status to a warning.
        WeakReferenceMessenger.Default.Send(new NotificationMessage()
        {
            Summary = "School Details",
            Detail = m.Message,
            Severity = m.StatusCode == QueryMessage.Status.Success ? NotificationSeverity.Success : NotificationSeverity.Warning,
            CloseOnClick = true,
            Duration = 5000
        });
        
        // Updated server Logo info. Return value from server is ignored for ease of processing
        await Sync.SynchroniseSchoolDetails();
        
        // Hidden only after the sync completes, so the loader covers both the update and the
        // refresh of local data.
        Functions.ShowLoader(false);
        
        // Update the UI Widgets
        await InvokeAsync(StateHasChanged);
    }
    
    /// <summary>
    /// Reads the first selected file into memory and adds it to the pending uploads. Every
    /// exception is caught and shown as an alert, so a bad file never escapes the event handler.
    /// </summary>
    private async Task UploadChanged(UploadChangeEventArgs args)
    {
        // An empty file set means there is nothing to add.
        if(!args.Files.Any()) return;

        try
        {
            Radzen.FileInfo? file = args.Files.FirstOrDefault();

            if (file == null)
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel() { Title = "File Error", Message = "Error getting File", OkText = "Ok"});
                return;
            }
            
            // The limit is 102400 bytes, that is 100 × 1024. The size is checked before opening
            // the stream so an oversized file is rejected with a clear message, and the uploader
            // is cleared so another file can be chosen.
            if (file.Size > 102400)
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel() { Title = "File Size", Message = "File Size cannot be greater than 100kb", OkText = "Ok"});
                await _uploaderRef!.ClearFiles();
                return;
            }

            byte[] getFile;
            
            // Open a file stream (max allowed size is set to size limit, 100kb)
            Stream fstream = file.OpenReadStream(maxAllowedSize: 102400);
            
            // Move filestream to a memory stream
            await using (MemoryStream mStream = new())
            {
                await fstream.CopyToAsync(mStream);
                // Copies the whole file into a byte array, which is kept in the view model and
                // later sent to the server.
                getFile = mStream.ToArray();
                
                // The extension comes from the file name; for example, "crest.png" gives ".png".
                // The version-7 GUID gives RemoveLogo a unique key for this entry.
                _modify!.Logos.Add(new LogoUpload()
                {
                    Extension = Path.GetExtension(file.Name),
                    Logo = getFile,
                    RandomId = Guid.CreateVersion7()
                });
            } // Dispose the memory stream
            
            // Closes the browser file stream once its bytes have been copied.
            fstream.Close();

            // Resets the control so the next logo can be picked.
            await _uploaderRef!.ClearFiles();
            
            // The third pending upload hides the uploader. Removing a logo afterwards does not
            // show it again.
            if (_modify.Logos.Count == 3)
                _showUploadLogo = false;

        }
        catch (Exception e)
        {
            // Any failure while reading or clearing lands here, with the exception's message
            // appended to the alert text.
            WeakReferenceMessenger.Default.Send(new AlertModalModel() { Title = "File Size", Message = $"Error uploading File. {e.Message}", OkText = "Ok"});
        }
        
    }

    /// <summary>
    /// Empties the stored logo list in memory and shows the uploader. RenderEditor then switches
    /// the Logos cell from the stored images to the upload area on the next render.
    /// </summary>
    private void ClearLogos()
    {
        _schoolDetails?.Logos.Clear();
        _showUploadLogo = true;

        // The render task is discarded because this handler is synchronous.
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Opens a tooltip with default options on the element that raised MouseEnter.
    /// </summary>
    private void ShowTooltip(ElementReference elementReference, string text) => TooltipService.Open(elementReference, text, new TooltipOptions());
    
    private void RemoveLogo(Guid id)
    {
        // FindIndex returns -1 when the id is no longer present, for example after a repeated
        // click, and the method then returns without changing anything.
        int index = _modify!.Logos.FindIndex(p => p.RandomId == id);

        if (index < 0)
            return;
        
        _modify.Logos.RemoveAt(index);
        
        // Re-renders so the removed preview disappears.
        _= InvokeAsync(StateHasChanged);
    }
}
