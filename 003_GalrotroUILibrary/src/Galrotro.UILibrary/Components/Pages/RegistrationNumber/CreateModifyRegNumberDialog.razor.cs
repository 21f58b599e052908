/*
 * Builds a dialog for creating or editing a registration-number format. The user assembles an
 * ordered list of formatter pieces (year, static text, random characters, incremental or random
 * numbers, separators), picks the classes it applies to, and submits it to the server. Each Add*
 * button opens one input section and starts a fresh draft in _tempFormatter. That section's
 * confirm button copies the draft into _allFormatters through AddToFormat, which then rebuilds the
 * full sample with PreviewReg and reloads the grid. OnInitializedAsync loads the stored record
 * when Id is not empty, plus the license's classes, before the fieldset becomes visible.
 * CreateModifyReg validates the class choice, builds or copies the model, posts it, and reports
 * progress and results through WeakReferenceMessenger messages.
 */
using System;
using System.Collections.Generic;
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
using System.Text.RegularExpressions;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Models;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.RegistrationNumber;

/// <summary>
/// Requires an authenticated user. The route's {Id} segment is bound to the Id parameter, and
/// RegNumberId.Empty selects create mode throughout the component.
/// </summary>
[Authorize]
[Route("/Dialogs/CreateModifyRegNumber/{Id}")]
public class CreateModifyRegNumberDialog : ComponentBase
{
    /// <summary>
    /// Compared with RegNumberId.Empty in OnInitializedAsync and CreateModifyReg to choose between
    /// loading and modifying a stored record or creating a new one.
    /// </summary>
    [Parameter] public RegNumberId Id { get; set; }

    /// <summary>
    /// Local store of registration numbers, read on load to fill the editor and again on submit to
    /// get the record being modified.
    /// </summary>
    [Inject] private ILocalDataAccess<RegistrationNumberModel> RegDb { get; set; } = default!;

    /// <summary>
    /// Local store of classes, filtered by the session's license to fill the class picker.
    /// </summary>
    [Inject] private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; } = default!;

    /// <summary>
    /// Sends the model to the server's School endpoints; CreateModifyReg treats a null result as a
    /// connection failure.
    /// </summary>
    [Inject] private IHttpClientService HttpClient { get; set; } = default!;

    /// <summary>
    /// Called only after a successful server response, to refresh the local registration-number
    /// data.
    /// </summary>
    [Inject] private IClientServerSynchronization Sync { get; set; } = default!;

    [Inject] private TooltipService TooltipService { get; set; } = default!;

    /// <summary>
    /// Supplies LicenseId, used both to stamp new records and to filter the classes offered.
    /// </summary>
    [Inject] private UserLocalData SessionVariables { get; set; } = default!;

    /// <summary>
    /// Submit handler. It rejects an empty class selection, closes the modal, then builds the
    /// payload: a copy of the stored record in modify mode, or a new record in create mode. It
    /// posts the payload under a loader and routes the outcome to alerts, syncing local data and
    /// signalling success only when the server reports Success.
    /// </summary>
    private async Task CreateModifyReg()
    {
        // At least one class must be selected. With none, an alert is raised and the method
        // returns before the modal is closed, so the user can still fix the selection.
        if (_classIds.Count <= 0)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel()
            {
                Title = "Empty Class",
                Message = "Kindly select atleast 1 Class",
                OkText = "Ok",
            });
            return;
        }
        // The modal closes before any lookup or server call, so every later failure is reported
        // through alerts rather than inside the dialog.
        WeakReferenceMessenger.Default.Send(new ModalModel()
        {
            Close = true,
        });

        RegistrationNumberModel? regId;
        if (Id != RegNumberId.Empty)
        {
            // In modify mode the stored record is re-read, so fields not edited here, such as
            // LicenseId and Id, keep their stored values.
            regId = await RegDb.SelectOne(p => p.Id == Id);
            // Nothing is sent if the record is missing. The alert cannot be dismissed because
            // AllowClose is false, and the loader was not shown yet, so there is nothing to hide.
            if (regId is null)
            {
                WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
                {
                    AllowClose = false,
                    AlertStyle = AlertStyle.Info,
                    Variant = Variant.Filled,
                    Message = "Error getting Registration Number details"
                });
                return;
            }

            // Non-destructive copy of the stored record with only the class list and the formatter
            // list replaced.
            regId = regId with
            {
                ClassIds = _classIds,
                Formats = _allFormatters,
            };
        }
        else
        {
            // Create mode: a fresh Id is generated here on the client, and the record is tied to
            // the current session's license.
            regId = new RegistrationNumberModel
            {
                ClassIds = _classIds,
                Formats = _allFormatters,
                Id = RegNumberId.New(),
                LicenseId = SessionVariables.LicenseId,
            };
        }

        // The loader stays up during the server call and is hidden by the last message of this
        // method after any of the three response branches.
        WeakReferenceMessenger.Default.Send(new ShowLoaderModel()
        {
            ShowLoader = true,
        });

        // The request is cancelled after two minutes through this token.
        var cts = new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;
        // The same payload goes to the School controller; the action is CreateRegNumber when
        // creating and Modify when editing.
        var classResponse = Id == RegNumberId.Empty
            ? await HttpClient.HttpClientQuery<QueryMessage>(regId, "School", "CreateRegNumber", cts)
            : await HttpClient.HttpClientQuery<QueryMessage>(regId, "School", "Modify", cts);

        // A null response is reported as a connection problem rather than a server-side rejection.
        if (classResponse is null)
        {
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
            {
                Message = "Error connecting to server",
                AllowClose = true,
                AlertStyle = AlertStyle.Info,
                Variant = Variant.Filled
            });
        }
        else if (classResponse.StatusCode != QueryMessage.Status.Success)
        {
            // The server answered but with a non-success status; its own message is shown to the
            // user.
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
            {
                Message = classResponse.Message,
                AllowClose = true,
                AlertStyle = AlertStyle.Info,
                Variant = Variant.Filled
            });
        }
        else
        {
            // since the action was successful and the info has been stored to the DB, 
            // we want to refresh all lookup data
            await Sync.SynchroniseRegistrationNumber();

            // Tells listeners the action succeeded, for example so a parent list can refresh. This
            // is sent only on the success branch.
            WeakReferenceMessenger.Default.Send(new SuccessfulActionModel()
            {
                IsActionSuccessful = true
            });

            // The server's message is reused as the success text, with the Success style instead
            // of Info.
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
            {
                Message = classResponse.Message,
                AllowClose = true,
                AlertStyle = AlertStyle.Success,
                Variant = Variant.Filled
            });
        }
        // Hides the loader on every branch that reached the server call.
        WeakReferenceMessenger.Default.Send(new ShowLoaderModel()
        {
            ShowLoader = false,
        });
    }

    /// <summary>
    /// Options for the separator radio list. StringValue ("slash" or "dash") is what gets stored in
    /// a formatter's Value, and it is mapped to "/" or "-" in PreviewReg and in the grid.
    /// </summary>
    private List<RadioSelector> _separators = [];

    /// <summary>
    /// Ids of the classes this format applies to. It is bound two-way to the multi-select dropdown
    /// and must be non-empty for CreateModifyReg to proceed.
    /// </summary>
    private List<ClassId> _classIds = [];

    /// <summary>
    /// Draft formatter for the open section. The bound inputs write Value and AdditionalValue into
    /// it, and AddToFormat copies it into _allFormatters before replacing it.
    /// </summary>
    private RegNumberFormatter _tempFormatter = new();

    /// <summary>
    /// Ordered formatter pieces; their order is the order of the generated registration number.
    /// This same list is the grid's Data, so the grid must be reloaded after each change.
    /// </summary>
    private readonly List<RegNumberFormatter> _allFormatters = [];

    /// <summary>
    /// Matches when the input ends in at least one letter, digit, slash or hyphen; only then does
    /// OnChange update the partial preview.
    /// </summary>
    private readonly Regex _rgx = new(@"[a-zA-Z0-9/-]+$");

    /// <summary>
    /// Classes of the current license sorted by name; null until OnInitializedAsync has loaded
    /// them.
    /// </summary>
    private IEnumerable<SchoolClassesModel>? _classes;

    /// <summary>
    /// Fieldset heading, switched to the modify wording when a stored record loads.
    /// </summary>
    private string? _title;

    /// <summary>
    /// Text/value pair for the separator radio list, read by the list through its TextProperty and
    /// ValueProperty names.
    /// </summary>
    private class RadioSelector
    {
        public string Name { get; set; } = string.Empty;
        public string StringValue { get; set; } = string.Empty;
    }

    /// <summary>
    /// Sample of the whole registration number, built by PreviewReg from _allFormatters and shown
    /// above the grid.
    /// </summary>
    private string? _previewReg;

    /// <summary>
    /// Visibility flags for the six input sections. Each Add* method sets exactly one of them and
    /// clears the rest, so only one section is open at a time.
    /// </summary>
    private bool _showStaticText;
    private bool _showRandomCharacters;
    private bool _showRandomNumbers;
    private bool _showSeperator;
    private bool _showDateType;
    private bool _showIncrementalNumbers;
    /// <summary>
    /// Sample of only the draft piece, shown in each section's preview row. It is cleared whenever
    /// a draft is started or added.
    /// </summary>
    private string _partialPreviewText = String.Empty;

    /// <summary>
    /// Submit button label and icon, switched from Create to Modify when a stored record loads.
    /// </summary>
    private string? _buttonText;

    private string? _iconText;

    /// <summary>
    /// Captured from the rendered data grid. AddToFormat and RemoveFromList call Reload on it after
    /// changing _allFormatters.
    /// </summary>
    private RadzenDataGrid<RegNumberFormatter>? _listRef;

    /// <summary>
    /// Keeps the fieldset hidden until OnInitializedAsync has finished loading.
    /// </summary>
    private bool _isVisible;

    protected override async Task OnInitializedAsync()
    {
        // Only two separator choices exist, and their StringValue keys are the only ones
        // PreviewReg and the grid translate to characters.
        _separators =
        [
            new RadioSelector
            {
                Name = "Forward Slash (/)",
                StringValue = "slash"
            },
            new RadioSelector
            {
                Name = "Hyphen (-)",
                StringValue = "dash"
            }
        ];

        // Create-mode defaults. They are replaced below only when a non-empty Id has a stored
        // record.
        _iconText = "add_circle_outline";
        _buttonText = "Create";
        _title = "Create Class";

        if (Id != RegNumberId.Empty)
        {
            // If no record is found, the create-mode labels and empty lists remain.
            var registration = await RegDb.SelectOne(p => p.Id == Id);
            if (registration is not null)
            {
                _classIds = registration.ClassIds;
                // The stored formats are appended to the still-empty list, and PreviewReg runs so
                // the full sample shows immediately.
                _allFormatters.AddRange(registration.Formats);
                PreviewReg();
                _iconText = "edit";
                _buttonText = "Modify";
                _title = "Modify Reg. Number";
            }
        }

        // loadclasses
        var r = await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        // Filtered to the session's license and sorted by ClassName for the dropdown.
        _classes = r.OrderBy(p => p.ClassName);

        // Set last, so the fieldset appears only once both the record and the class list are in
        // place.
        _isVisible = true;
    }

    /// <summary>
    /// Rebuilds _previewReg by concatenating one sample per formatter in list order and uppercasing
    /// the result. For example, Text "edu", then Separator "slash", then RandomNumber with
    /// AdditionalValue 3 gives "EDU/" followed by Randomise over the digits with length 3. Random
    /// parts are recomputed on every call.
    /// </summary>
    private void PreviewReg()
    {
        _previewReg = "";
        foreach (var item in _allFormatters)
        {
            var currentString = "";
            switch (item.Format)
            {
                case RegNumberFormatter.RegFormatterEnum.DateFormatter: // Dates
                    // AdditionalValue 2 selects a two-digit year; any other value, including 0
                    // when nothing was chosen, gives four digits.
                    currentString = item.AdditionalValue == 2 ? DateTime.Now.ToString("yy") : DateTime.Now.ToString("yyyy");
                    break;
                case RegNumberFormatter.RegFormatterEnum.TextFormatter: // Texts
                    currentString = item.Value;
                    break;
                case RegNumberFormatter.RegFormatterEnum.RandomCharacterFormatter: //Characters
                    // Commas are stripped from the entered list, so "A,B,C" becomes "ABC". That
                    // character set and the length AdditionalValue are then passed to Randomise.
                    currentString = item.Value.Replace(",", "").Randomise(item.AdditionalValue);
                    break;
                case RegNumberFormatter.RegFormatterEnum.Separator: // separator
                    // Only the two stored keys map to characters; a blank or any other value
                    // contributes nothing to the sample.
                    if (!string.IsNullOrWhiteSpace(item.Value))
                        currentString = item.Value switch
                        {
                            "slash" => "/",
                            "dash" => "-",
                            _ => "",
                        };
                    break;
                case RegNumberFormatter.RegFormatterEnum.IncrementalNumberFormatter: // increments
                    // Counter sample starting at 0, with AdditionalValue passed as its digit
                    // count.
                    currentString = Functions.Incremental(0, item.AdditionalValue);
                    break;
                case RegNumberFormatter.RegFormatterEnum.RandomNumberFormatter: // random numbers
                    // Digits only, with AdditionalValue as the count passed to Randomise.
                    currentString = "0123456789".Randomise(item.AdditionalValue);
                    break;
                // An enum value outside these cases throws, which aborts the whole preview rather
                // than skipping the piece.
                default:
                    currentString = "";
                    throw new ArgumentOutOfRangeException();
            }
            _previewReg += currentString;
        }
        // Uppercasing happens once, here, so stored values may keep lowercase while the preview is
        // always uppercase.
        _previewReg = _previewReg.ToUpperInvariant();
    }

    /// <summary>
    /// Called on every keystroke of the two text boxes. It only refreshes _partialPreviewText; the
    /// draft's Value is written by the separate Value binding.
    /// </summary>
    private void OnChange(RegNumberFormatter.RegFormatterEnum format, string text)
    {
        if (_rgx.IsMatch(text))
        {
            // For random characters the preview is a random sample rather than the raw input. For
            // example, "a,b,c" becomes "abc" and goes to Randomise with the draft's current length
            // before uppercasing.
            if (format == RegNumberFormatter.RegFormatterEnum.RandomCharacterFormatter)
            {
                //randomise
                text = text.Replace(",", "").Randomise(_tempFormatter.AdditionalValue);
            }

            _partialPreviewText = text.ToUpperInvariant();
        }
    }

    private void Callback(ElementReference obj)
    {
        TooltipService.Open(obj, "Hello!");
    }

    /// <summary>
    /// Change handler of the two numeric inputs. When isIncremental is true it shows a counter
    /// sample of obj digits; otherwise it shows obj random digits. Only the partial preview
    /// changes; the draft's AdditionalValue is set by its own binding.
    /// </summary>
    private void NumberCallBack(int obj, bool isIncremental)
    {
        var incremental = isIncremental ? Functions.Incremental(0, obj) : Functions.Randomise("0123456789", obj);
        _partialPreviewText = incremental;
    }

    /// <summary>
    /// Opens the year section and starts a new draft with its own time-ordered Guid. RemoveFromList
    /// later matches grid rows by this Guid.
    /// </summary>
    private void AddYear()
    {
        _showStaticText = false;
        _showRandomCharacters = false;
        _showRandomNumbers = false;
        _showSeperator = false;
        _showDateType = true;
        _showIncrementalNumbers = false;
        _tempFormatter = new RegNumberFormatter
        {
            Format = RegNumberFormatter.RegFormatterEnum.DateFormatter,
            Id = Guid.CreateVersion7()
        };
        _partialPreviewText = String.Empty;
    }

    /// <summary>
    /// Opens the static-text section; the draft's Value comes from the uppercase text box binding.
    /// </summary>
    private void AddStaticText()
    {
        _showStaticText = true;
        _showRandomCharacters = false;
        _showRandomNumbers = false;
        _showSeperator = false;
        _showDateType = false;
        _showIncrementalNumbers = false;
        _tempFormatter = new RegNumberFormatter
        {
            Format = RegNumberFormatter.RegFormatterEnum.TextFormatter,
            Id = Guid.CreateVersion7()
        };
        _partialPreviewText = String.Empty;
    }

    /// <summary>
    /// Opens the random-character section; Value will hold the comma-separated set and
    /// AdditionalValue the length.
    /// </summary>
    private void AddRandomCharacters()
    {
        _showStaticText = false;
        _showRandomCharacters = true;
        _showRandomNumbers = false;
        _showSeperator = false;
        _showDateType = false;
        _showIncrementalNumbers = false;

        _tempFormatter = new RegNumberFormatter
        {
            Format = RegNumberFormatter.RegFormatterEnum.RandomCharacterFormatter,
            Id = Guid.CreateVersion7()
        };
        _partialPreviewText = String.Empty;
    }

    /// <summary>
    /// Opens the incremental-number section; AdditionalValue becomes the counter's digit count.
    /// </summary>
    private void AddIncrementalNumbers()
    {
        _showStaticText = false;
        _showRandomCharacters = false;
        _showRandomNumbers = false;
        _showSeperator = false;
        _showDateType = false;
        _showIncrementalNumbers = true;
        _tempFormatter = new RegNumberFormatter
        {
            Format = RegNumberFormatter.RegFormatterEnum.RandomNumberFormatter,
            Id = Guid.CreateVersion7()
        };
        _partialPreviewText = String.Empty;
    }

    /// <summary>
    /// Opens the random-number section; AdditionalValue becomes how many digits are drawn.
    /// </summary>
    private void AddRandomNumbers()
    {
        _showStaticText = false;
        _showRandomCharacters = false;
        _showRandomNumbers = true;
        _showSeperator = false;
        _showDateType = false;
        _showIncrementalNumbers = false;

        _tempFormatter = new RegNumberFormatter
        {
            Format = RegNumberFormatter.RegFormatterEnum.RandomNumberFormatter,
            Id = Guid.CreateVersion7()
        };
        _partialPreviewText = String.Empty;
    }

    /// <summary>
    /// Opens the separator section; its radio list writes "slash" or "dash" into the draft's Value.
    /// </summary>
    private void AddSeperator()
    {
        _showStaticText = false;
        _showRandomCharacters = false;
        _showRandomNumbers = false;
        _showSeperator = true;
        _showDateType = false;
        _showIncrementalNumbers = false;

        _tempFormatter = new RegNumberFormatter
        {
            Format = RegNumberFormatter.RegFormatterEnum.Separator,
            Id = Guid.CreateVersion7()
        };
        _partialPreviewText = String.Empty;
    }

    /// <summary>
    /// Appends a copy of the draft, then starts a new draft with a fresh Id so the next confirm
    /// cannot add a second entry with the same Id. The open section stays visible with reset
    /// inputs, and the full preview, grid and render are refreshed afterwards.
    /// </summary>
    private void AddToFormat(RegNumberFormatter.RegFormatterEnum format)
    {
        // The stored Format is the one passed by the section's confirm button, not
        // _tempFormatter.Format.
        _allFormatters.Add(new RegNumberFormatter
        {
            Format = format,
            Value = _tempFormatter.Value,
            AdditionalValue = _tempFormatter.AdditionalValue,
            Id = _tempFormatter.Id,
        });

        _tempFormatter = new RegNumberFormatter
        {
            Id = Guid.CreateVersion7(),
        };
        _partialPreviewText = String.Empty;
        PreviewReg();
        // _listRef is assigned by the grid's reference capture once the list column has rendered.
        _listRef!.Reload();
        StateHasChanged();
    }

    /// <summary>
    /// Removes the first entry with the given Id. An unknown Id changes nothing and skips the
    /// refresh.
    /// </summary>
    private void RemoveFromList(Guid id)
    {
        var idx = _allFormatters.FindIndex(p => p.Id == id);
        if (idx >= 0)
        {
            _allFormatters.RemoveAt(idx);
            PreviewReg();
            _listRef!.Reload();
            StateHasChanged();
        }
    }

    /// <summary>
    /// Hand-written render tree. A fieldset holds a row with the options column (4 of 12 on large
    /// screens) and the list column (8 of 12), followed by a card holding the submit button.
    /// Sequence numbers restart inside each RenderFragment lambda because every fragment renders
    /// through its own builder.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenFieldset>(0);
        builder.AddComponentParameter(1, "Text", _title);
        // Hidden until OnInitializedAsync sets _isVisible.
        builder.AddComponentParameter(2, "Visible", _isVisible);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(fieldset =>
        {
            fieldset.OpenComponent<RadzenRow>(0);
            fieldset.AddComponentParameter(1, "Gap", "0.2rem");
            fieldset.AddComponentParameter(2, "RowGap", "0.2rem");
            fieldset.AddAttribute(3, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(0);
                row.AddComponentParameter(1, "Size", (int?)12);
                row.AddComponentParameter(2, "SizeLG", (int?)4);
                row.AddComponentParameter(3, "SizeMD", (int?)5);
                row.AddComponentParameter(4, "class", "pe-4 ps-2");
                row.AddAttribute(5, "ChildContent", (RenderFragment)RenderFormatterOptions);
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(6);
                row.AddComponentParameter(7, "Size", (int?)12);
                row.AddComponentParameter(8, "SizeMD", (int?)7);
                row.AddComponentParameter(9, "SizeLG", (int?)8);
                row.AddComponentParameter(10, "class", "pe-2 ps-2");
                row.AddAttribute(11, "ChildContent", (RenderFragment)RenderFormatterList);
                row.CloseComponent();
            }));
            fieldset.CloseComponent();

            fieldset.OpenComponent<RadzenCard>(4);
            fieldset.AddComponentParameter(5, "Style", "width: 100%");
            fieldset.AddComponentParameter(6, "class", "text-end mt-2");
            fieldset.AddAttribute(7, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<RadzenButton>(0);
                // Submit runs CreateModifyReg. An EventCallback created with this component as
                // receiver re-renders it after the handler completes.
                card.AddComponentParameter(1, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CreateModifyReg));
                card.AddComponentParameter(2, "Text", _buttonText);
                card.AddComponentParameter(3, "Icon", _iconText);
                card.AddComponentParameter(4, "ButtonStyle", ButtonStyle.Success);
                card.CloseComponent();
            }));
            fieldset.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders six sections, then the class picker. Each section has a button that starts a draft,
    /// inputs visible only while that section is open, and a preview row with a confirm button.
    /// </summary>
    private void RenderFormatterOptions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(row =>
        {
            RenderSection(row, 0, section =>
            {
                RenderFormatterButton(section, 0, "calendar_month", "Year", ButtonStyle.Info, AddYear);
                // Year length choice bound to the draft's AdditionalValue; 4 and 2 are the values
                // PreviewReg and the grid distinguish.
                section.OpenComponent<RadzenRadioButtonList<int>>(1);
                section.AddComponentParameter(2, "class", "mt-2");
                section.AddComponentParameter(3, "Visible", _showDateType);
                AddAdditionalValueBinding(section, 4);
                section.AddAttribute(7, "Items", (RenderFragment)(items =>
                {
                    items.OpenComponent<RadzenRadioButtonListItem<int>>(0);
                    items.AddComponentParameter(1, "Text", "4 Digit Year");
                    items.AddComponentParameter(2, "Value", 4);
                    items.CloseComponent();
                    items.OpenComponent<RadzenRadioButtonListItem<int>>(3);
                    items.AddComponentParameter(4, "Text", "2 Digit Year");
                    items.AddComponentParameter(5, "Value", 2);
                    items.CloseComponent();
                }));
                section.CloseComponent();
                // Sequence 8 follows the binding slots 4 to 6 and the Items attribute at 7.
                RenderPreviewRow(section, 8, _showDateType, RegNumberFormatter.RegFormatterEnum.DateFormatter);
            });

            RenderSection(row, 1, section =>
            {
                RenderFormatterButton(section, 0, "text_format", "Static Text", ButtonStyle.Secondary, AddStaticText);
                section.OpenComponent<RadzenFormField>(1);
                section.AddComponentParameter(2, "Text", "E.g EDU, ACADEMY e.t.c");
                section.AddComponentParameter(3, "Style", "width: 100%;");
                section.AddComponentParameter(4, "Visible", _showStaticText);
                section.AddAttribute(5, "ChildContent", (RenderFragment)(field =>
                    RenderUppercaseTextBox(field, RegNumberFormatter.RegFormatterEnum.TextFormatter)));
                section.CloseComponent();
                RenderPreviewRow(section, 6, _showStaticText, RegNumberFormatter.RegFormatterEnum.TextFormatter);
            });

            RenderSection(row, 2, section =>
            {
                RenderFormatterButton(section, 0, "abc", "Random Characters", ButtonStyle.Primary, AddRandomCharacters);
                section.OpenComponent<RadzenRow>(1);
                section.AddComponentParameter(2, "Visible", _showRandomCharacters);
                section.AddComponentParameter(3, "RowGap", "0.2rem");
                section.AddComponentParameter(4, "class", "mt-2 mb-2");
                section.AddAttribute(5, "ChildContent", (RenderFragment)(inputs =>
                {
                    inputs.OpenComponent<RadzenColumn>(0);
                    inputs.AddComponentParameter(1, "Size", (int?)12);
                    inputs.AddComponentParameter(2, "class", "pe-2 ps-2");
                    inputs.AddAttribute(3, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenFormField>(0);
                        column.AddComponentParameter(1, "Text", "Enter Length e.g. 2 for either AE or CE");
                        column.AddComponentParameter(2, "Style", "width: 100%;");
                        column.AddAttribute(3, "ChildContent", (RenderFragment)(field =>
                        {
                            field.OpenComponent<RadzenNumeric<int>>(0);
                            // Length of the random-character piece, limited by the input to 2
                            // through 5.
                            field.AddComponentParameter(1, "Max", (decimal?)5);
                            field.AddComponentParameter(2, "Min", (decimal?)2);
                            field.AddComponentParameter(3, "class", "form-control");
                            AddAdditionalValueBinding(field, 4);
                            field.CloseComponent();
                        }));
                        column.CloseComponent();
                    }));
                    inputs.CloseComponent();

                    inputs.OpenComponent<RadzenColumn>(4);
                    inputs.AddComponentParameter(5, "Size", (int?)12);
                    inputs.AddComponentParameter(6, "class", "pe-2 ps-2");
                    inputs.AddAttribute(7, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenFormField>(0);
                        column.AddComponentParameter(1, "Text", "Comma(,) separated. E.g A,B,C,D,E...");
                        column.AddComponentParameter(2, "Style", "width: 100%;");
                        column.AddAttribute(3, "ChildContent", (RenderFragment)(field =>
                            RenderUppercaseTextBox(field, RegNumberFormatter.RegFormatterEnum.RandomCharacterFormatter)));
                        column.CloseComponent();
                    }));
                    inputs.CloseComponent();
                }));
                section.CloseComponent();
                RenderPreviewRow(section, 6, _showRandomCharacters, RegNumberFormatter.RegFormatterEnum.RandomCharacterFormatter);
            });

            RenderSection(row, 3, section =>
            {
                RenderFormatterButton(section, 0, "123", "Incremental Numbers", ButtonStyle.Base, AddIncrementalNumbers);
                // Digit count for the counter, limited to 2 through 10. Change updates the
                // preview, while the binding writes AdditionalValue.
                section.OpenComponent<RadzenNumeric<int>>(1);
                section.AddComponentParameter(2, "Min", (decimal?)2);
                section.AddComponentParameter(3, "Max", (decimal?)10);
                section.AddComponentParameter(4, "class", "form-control m-2");
                section.AddComponentParameter(5, "Placeholder", "Maximum Increment Count");
                section.AddComponentParameter(6, "Change", EventCallback.Factory.Create<int>(this, i => NumberCallBack(i, true)));
                section.AddComponentParameter(7, "Visible", _showIncrementalNumbers);
                AddAdditionalValueBinding(section, 8);
                section.CloseComponent();
                // The confirm button here stores the piece as IncrementalNumberFormatter.
                RenderPreviewRow(section, 11, _showIncrementalNumbers, RegNumberFormatter.RegFormatterEnum.IncrementalNumberFormatter);
            });

            RenderSection(row, 4, section =>
            {
                RenderFormatterButton(section, 0, "shuffle_on", "Random Numbers", ButtonStyle.Warning, AddRandomNumbers);
                section.OpenComponent<RadzenNumeric<int>>(1);
                section.AddComponentParameter(2, "Min", (decimal?)2);
                section.AddComponentParameter(3, "Max", (decimal?)10);
                section.AddComponentParameter(4, "class", "form-control m-2");
                section.AddComponentParameter(5, "Placeholder", "Total Random Number to Generate");
                section.AddComponentParameter(6, "Change", EventCallback.Factory.Create<int>(this, i => NumberCallBack(i, false)));
                section.AddComponentParameter(7, "Visible", _showRandomNumbers);
                // Gives the numeric input an accessible name, since it has no visible label beyond
                // its placeholder.
                section.AddComponentParameter(8, "InputAttributes", (IReadOnlyDictionary<string, object>)new Dictionary<string, object>
                {
                    { "aria-label", "enter length" }
                });
                AddAdditionalValueBinding(section, 9);
                section.CloseComponent();
                RenderPreviewRow(section, 12, _showRandomNumbers, RegNumberFormatter.RegFormatterEnum.RandomNumberFormatter);
            });

            RenderSection(row, 5, section =>
            {
                RenderFormatterButton(section, 0, "pen_size_1", "Seperator", ButtonStyle.Danger, AddSeperator);
                // Separator choice bound to the draft's string Value through each option's
                // StringValue.
                section.OpenComponent<RadzenRadioButtonList<string>>(1);
                section.AddComponentParameter(2, "Data", (System.Collections.IEnumerable)_separators);
                section.AddComponentParameter(3, "TextProperty", "Name");
                section.AddComponentParameter(4, "ValueProperty", "StringValue");
                section.AddComponentParameter(5, "class", "m-2");
                section.AddComponentParameter(6, "Visible", _showSeperator);
                AddValueBinding(section, 7);
                section.CloseComponent();
                RenderPreviewRow(section, 10, _showSeperator, RegNumberFormatter.RegFormatterEnum.Separator);
            });

            row.OpenComponent<RadzenColumn>(6);
            row.AddComponentParameter(7, "Size", (int?)12);
            row.AddComponentParameter(8, "SizeLG", (int?)12);
            row.AddComponentParameter(9, "class", "mt-3");
            row.AddAttribute(10, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenText>(0);
                column.AddComponentParameter(1, "TextStyle", TextStyle.Subtitle2);
                column.AddComponentParameter(2, "TagName", TagName.H5);
                column.AddComponentParameter(3, "Text", "Select Classes");
                column.CloseComponent();

                // Multi-select over the license's classes. It stores their Id values in _classIds,
                // and CreateModifyReg rejects an empty selection.
                column.OpenComponent<RadzenDropDown<List<ClassId>>>(4);
                column.AddComponentParameter(5, "Data", _classes);
                column.AddComponentParameter(6, "class", "form-select");
                column.AddComponentParameter(7, "TextProperty", "ClassName");
                column.AddComponentParameter(8, "ValueProperty", "Id");
                column.AddComponentParameter(9, "Name", "SelectClass");
                column.AddComponentParameter(10, "Multiple", true);
                column.AddComponentParameter(11, "AllowClear", true);
                column.AddComponentParameter(12, "Placeholder", "Select Classes to apply this Reg. Number");
                column.AddComponentParameter(13, "Value", _classIds);
                column.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<List<ClassId>>(this, value => { _classIds = value; }));
                column.AddComponentParameter(15, "ValueExpression", (Expression<Func<List<ClassId>>>)(() => _classIds));
                column.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows the full uppercase preview above a paged grid of _allFormatters, ten rows per page.
    /// </summary>
    private void RenderFormatterList(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddComponentParameter(1, "SizeSM", (int?)12);
        builder.AddComponentParameter(2, "class", "mt-2 mb-2");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(column => column.AddMarkupContent(0, "<hr>")));
        builder.CloseComponent();

        builder.OpenComponent<RadzenRow>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(0);
            row.AddComponentParameter(1, "Size", (int?)12);
            row.AddComponentParameter(2, "class", "mb-3");
            row.AddAttribute(3, "ChildContent", (RenderFragment)(column =>
            {
                column.AddMarkupContent(0, "<p>Preview: </p>");
                column.AddContent(1, _previewReg);
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(4);
            row.AddComponentParameter(5, "Size", (int?)12);
            row.AddAttribute(6, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenDataGrid<RegNumberFormatter>>(0);
                column.AddComponentParameter(1, "AllowPaging", true);
                column.AddComponentParameter(2, "PageSize", 10);
                column.AddComponentParameter(3, "ColumnWidth", "200px");
                column.AddComponentParameter(4, "AllowSorting", true);
                column.AddComponentParameter(5, "Data", (IEnumerable<RegNumberFormatter>)_allFormatters);
                column.AddComponentParameter(6, "EmptyText", "No Format has been added");
                column.AddComponentParameter(7, "AllowAlternatingRows", true);
                column.AddAttribute(8, "Columns", (RenderFragment)RenderFormatterColumns);
                // Reference capture fills _listRef, which is needed to Reload the grid after the
                // list is changed in place.
                column.AddComponentReferenceCapture(9, component => _listRef = (RadzenDataGrid<RegNumberFormatter>)component);
                column.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderFormatterColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenDataGridColumn<RegNumberFormatter>>(0);
        builder.AddComponentParameter(1, "Width", "50px");
        builder.AddComponentParameter(2, "Title", "S/No");
        builder.AddComponentParameter(3, "Sortable", false);
        builder.AddComponentParameter(4, "Filterable", false);
        builder.AddComponentParameter(5, "Groupable", false);
        builder.AddComponentParameter(6, "Reorderable", false);
        builder.AddComponentParameter(7, "TextAlign", TextAlign.Center);
        // The serial number is the entry's position in _allFormatters plus one, so it follows list
        // order even when the grid is sorted by another column.
        builder.AddComponentParameter(8, "Template", (RenderFragment<RegNumberFormatter>)(data => cell =>
            cell.AddContent(0, _allFormatters.IndexOf(data) + 1)));
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<RegNumberFormatter>>(9);
        builder.AddComponentParameter(10, "Title", "Format Type");
        builder.AddComponentParameter(11, "Template", (RenderFragment<RegNumberFormatter>)(type => cell =>
            cell.AddContent(0, type.Format.DisplayName())));
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<RegNumberFormatter>>(12);
        builder.AddComponentParameter(13, "Title", "Value");
        builder.AddComponentParameter(14, "Template", (RenderFragment<RegNumberFormatter>)(val => cell =>
        {
            // Dates show their length label and separators their character; every other kind shows
            // its Value in uppercase.
            switch (val.Format)
            {
                case RegNumberFormatter.RegFormatterEnum.DateFormatter:
                    cell.AddContent(0, val.AdditionalValue == 2 ? "2 Digit Year" : "4 Digit Year");
                    break;
                case RegNumberFormatter.RegFormatterEnum.Separator:
                    cell.AddContent(1, val.Value == "slash" ? "/" : val.Value == "dash" ? "-" : "");
                    break;
                default:
                    cell.AddContent(2, val.Value?.ToUpperInvariant());
                    break;
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<RegNumberFormatter>>(15);
        builder.AddComponentParameter(16, "Title", "Additional Value");
        builder.AddComponentParameter(17, "Property", "AdditionalValue");
        builder.AddComponentParameter(18, "Template", (RenderFragment<RegNumberFormatter>)(item => cell =>
        {
            // An AdditionalValue of 0 shows "None", and an incremental counter with 4 shows "4
            // Digits". Other kinds show the bare number, so a random-character length of 3 shows
            // 3.
            object content = item.AdditionalValue != 0
                ? (item.Format == RegNumberFormatter.RegFormatterEnum.IncrementalNumberFormatter
                    ? $"{item.AdditionalValue} Digits"
                    : item.AdditionalValue)
                : "None";
            cell.AddContent(0, content);
        }));
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<RegNumberFormatter>>(19);
        builder.AddComponentParameter(20, "Title", "Action");
        builder.AddComponentParameter(21, "Template", (RenderFragment<RegNumberFormatter>)(action => cell =>
        {
            cell.OpenComponent<RadzenButton>(0);
            cell.AddComponentParameter(1, "Icon", "delete");
            // Each row's delete button captures that row's Id and passes it to RemoveFromList.
            cell.AddComponentParameter(2, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveFromList(action.Id)));
            cell.AddComponentParameter(3, "ButtonStyle", ButtonStyle.Danger);
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps content in a full-width column and uses sequence through sequence+3.
    /// </summary>
    private static void RenderSection(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.OpenComponent<RadzenColumn>(sequence);
        builder.AddComponentParameter(sequence + 1, "Size", (int?)12);
        builder.AddComponentParameter(sequence + 2, "class", "mt-2");
        builder.AddAttribute(sequence + 3, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence through sequence+4. onClick is wrapped in an EventCallback, so the component
    /// re-renders after the Add* method changes the flags.
    /// </summary>
    private void RenderFormatterButton(RenderTreeBuilder builder, int sequence, string icon, string text, ButtonStyle style, Action onClick)
    {
        builder.OpenComponent<RadzenButton>(sequence);
        builder.AddComponentParameter(sequence + 1, "Icon", icon);
        builder.AddComponentParameter(sequence + 2, "Text", text);
        builder.AddComponentParameter(sequence + 3, "ButtonStyle", style);
        builder.AddComponentParameter(sequence + 4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.CloseComponent();
    }

    /// <summary>
    /// The text-uppercase class only changes how text is displayed. The Value written to the draft
    /// keeps the typed case, and uppercasing happens in the previews and the grid.
    /// </summary>
    private void RenderUppercaseTextBox(RenderTreeBuilder builder, RegNumberFormatter.RegFormatterEnum format)
    {
        builder.OpenComponent<RadzenTextBox>(0);
        // Fires per keystroke and passes the current text, with this box's format, to OnChange.
        builder.AddComponentParameter(1, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, args => OnChange(format, args.Value?.ToString()!)));
        builder.AddComponentParameter(2, "class", "form-control rz-textbox text-uppercase");
        builder.AddComponentParameter(3, "Style", "width: 100%");
        AddValueBinding(builder, 4);
        builder.CloseComponent();
    }

    /// <summary>
    /// The preview text takes 8 of 12 columns and the confirm button 4. The button adds the draft
    /// under the format passed here, and the row uses sequence through sequence+3.
    /// </summary>
    private void RenderPreviewRow(RenderTreeBuilder builder, int sequence, bool visible, RegNumberFormatter.RegFormatterEnum format)
    {
        builder.OpenComponent<RadzenRow>(sequence);
        builder.AddComponentParameter(sequence + 1, "Visible", visible);
        builder.AddComponentParameter(sequence + 2, "class", "mt-2");
        builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(0);
            row.AddComponentParameter(1, "Size", (int?)8);
            row.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
            {
                column.AddMarkupContent(0, "Preview: ");
                column.AddContent(1, _partialPreviewText);
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(3);
            row.AddComponentParameter(4, "Size", (int?)4);
            row.AddAttribute(5, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenButton>(0);
                column.AddComponentParameter(1, "Icon", "check_circle");
                column.AddComponentParameter(2, "ButtonStyle", ButtonStyle.Success);
                column.AddComponentParameter(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddToFormat(format)));
                column.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void AddAdditionalValueBinding(RenderTreeBuilder builder, int sequence)
    {
        builder.AddComponentParameter(sequence, "Value", _tempFormatter.AdditionalValue);
        builder.AddComponentParameter(sequence + 1, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { _tempFormatter.AdditionalValue = value; }));
        builder.AddComponentParameter(sequence + 2, "ValueExpression", (Expression<Func<int>>)(() => _tempFormatter.AdditionalValue));
    }

    /// <summary>
    /// Same three-part binding for the draft's string Value, used by the text boxes and the
    /// separator radio list.
    /// </summary>
    private void AddValueBinding(RenderTreeBuilder builder, int sequence)
    {
        builder.AddComponentParameter(sequence, "Value", _tempFormatter.Value);
        builder.AddComponentParameter(sequence + 1, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _tempFormatter.Value = value; }));
        builder.AddComponentParameter(sequence + 2, "ValueExpression", (Expression<Func<string>>)(() => _tempFormatter.Value));
    }
}
