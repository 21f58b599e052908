/*
 * Backs a school settings page in Blazor. On init it loads the settings record for the session's
 * license from local storage, and if none is found it runs one server sync and queries again.
 * Edits are collected in PropertyVars as strings keyed by property name, and SaveSettings copies
 * them onto the model by reflection, posts the model and resyncs local data on success. Signature
 * uploads write file bytes straight into the model, so they reach the server only on the next
 * save.
 */
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;
using Galrotro.UILibrary.Processors;

namespace Galrotro.UILibrary.Components.Pages.School;

public partial class Settings : ComponentBase
{
    [Inject]
    private IJSRuntime JsRuntime { get; set; } = null!;

    [Inject]
    private ILocalDataAccess<SchoolSettingsModel> SettingsDb { get; set; } = null!;

    [Inject]
    private UserLocalData SessionVariables { get; set; } = null!;

    [Inject]
    private IHttpClientService Client { get; set; } = null!;

    [Inject]
    private IClientServerSynchronization Sync { get; set; } = null!;
    
    [Inject]
    private DialogService DialogService { get; set; } = null!;

    private SchoolSettingsModel _settings = null!;

    /// <summary>
    /// Pending edits live here as text, and _settings is untouched until SaveSettings runs. Entries
    /// are not removed after a save.
    /// </summary>
    public Dictionary<string, string> PropertyVars { get; set; } = new();

    /// <summary>
    /// This becomes true only at the end of OnInitializedAsync, after _settings and _screenSize are
    /// set.
    /// </summary>
    private bool _visible;

    private RadzenUpload _uploadRef = null!, _uploadRefHeadTeacher = null!;

    private BrowserSizeEnum _screenSize;

    protected override async Task OnInitializedAsync()
    {
        _settings = await SettingsDb.SelectOne(p => p.LicenseId == SessionVariables.LicenseId);
        // _settings can still be null here if the sync brings no matching record.
        if (_settings == null)
        {
            await Sync.SynchroniseSchoolSettings();
            
            _settings = await SettingsDb.SelectOne(p => p.LicenseId == SessionVariables.LicenseId);
        }

        _screenSize = await GetRf.GetBrowserSize(JsRuntime);
        _visible = true;
    }

    private async Task SaveSettings()
    {
        foreach (var variable in PropertyVars)
        {
            // A key naming no property gives null, which falls to the last branch, where
            // ?.SetValue does nothing.
            var property = _settings.GetType().GetProperty(variable.Key);
            // An int that fails to parse, such as "12a", is skipped, so the old value stays.
            if (property?.PropertyType == typeof(int))
            {
                if (int.TryParse(variable.Value, out var intValue))
                {
                    _settings.GetType().GetProperty(variable.Key)?.SetValue(_settings, intValue);
                }
            }
            else if (property?.PropertyType == typeof(bool))
            {
                // Only the exact text "true" sets true. Anything else, including "True", sets
                // false.
                _settings.GetType().GetProperty(variable.Key)?.SetValue(_settings, variable.Value == "true");
            }
            else
            {
                _settings.GetType().GetProperty(variable.Key)?.SetValue(_settings, variable.Value);
            }
        }

        Functions.ShowLoader();

        // The request is cancelled if it takes longer than five minutes.
        var cancellationToken = new CancellationTokenSource(TimeSpan.FromMinutes(5)).Token;

        var send = await Client.HttpClientQuery<QueryMessage>(_settings, "School", "UpdateSettings", cancellationToken).ConfigureAwait(true);

        // A null reply is treated as a connection failure, and the loader is hidden before
        // returning.
        if (send == null)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel()
            {
                Title = "Connection Error",
                Message = "Error connecting to server",
                OkText = "Ok"
            });
            Functions.ShowLoader(false);
            return;
        }

        // On success the local store is refreshed from the server before re-rendering, so the page
        // shows the stored copy.
        if (send.StatusCode == QueryMessage.Status.Success)
        {
            await Sync.SynchroniseSchoolSettings();

            await InvokeAsync(StateHasChanged).ConfigureAwait(true);
        }

        // The server's message is shown in both cases, styled as a warning when the status is not
        // Success.
        WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
        {
            Message = send.Message,
            AlertStyle = send.StatusCode == QueryMessage.Status.Success ? AlertStyle.Success : AlertStyle.Warning
        });

        Functions.ShowLoader(false);
    }
    
    private async Task UploadChanged(UploadChangeEventArgs args, bool isPrincipal)
    {
        if (!args.Files.Any())
        {
            return;
        }

        try
        {
            var file = args.Files.FirstOrDefault();
            if (file == null)
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel()
                {
                    Title = "File Error",
                    Message = "Error getting File",
                    OkText = "Ok"
                });
                return;
            }

            // 102400 is 100 × 1024. A larger file is rejected, and the matching upload control is
            // cleared so a new file can be picked.
            if (file.Size > 102400) // 100 KB in bytes
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel()
                {
                    Title = "File Size",
                    Message = "File Size cannot be greater than 100kb",
                    OkText = "Ok"
                });

                if (isPrincipal)
                {
                    await _uploadRef.ClearFiles();
                }
                else
                {
                    await _uploadRefHeadTeacher.ClearFiles();
                }

                return;
            }
            // The read limit equals the size check above, so an accepted file never exceeds it.
            var stream = file.OpenReadStream(102400);

            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            // A true isPrincipal targets the principal field, and false targets the head teacher
            // field.
            if (isPrincipal)
            {
                _settings.PrincipalSignature = memoryStream.ToArray();
            }
            else
            {
                _settings.HeadTeacherSignature = memoryStream.ToArray();
            }
            stream.Close();
        }
        catch (Exception err)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel()
            {
                Title = "File Size",
                Message = $"Error uploading File. {err.Message}",
                OkText = "Ok"
            });
        }
    }

    private void ClearSignature(bool isPrincipal)
    {
        if (isPrincipal)
        {
            // Clearing stores an empty array, not null.
            _settings.PrincipalSignature = [];
        }
        else
        {
            _settings.HeadTeacherSignature = [];
        }

        InvokeAsync(StateHasChanged);
    }
    
    private void PropertyChanged(string propertyName, bool value)
    {
        // Booleans are stored as "true"/"false" to match the string test SaveSettings uses for
        // bool properties.
        PropertyVars[propertyName] = value ? "true" : "false";
    }
}
