/*
 * Shows one inline alert card and passes on dialog and toast requests, all driven by messages sent
 * through the default WeakReferenceMessenger rather than by parameters. OnInitialized subscribes
 * the component to three message types. AlertDisplayModel messages show, update or hide the card
 * through Handler. AlertModalModel messages open a modal alert through DialogService, and
 * NotificationMessage messages go straight to NotificationService. The card reads its content from
 * the shared _alert instance and its visibility from _isAlertVisible, which Handler, the close
 * button and the auto-hide timer all write.
 */
using System;
using System.Threading.Tasks;
using CommonLibrary.Models.Notification;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;

namespace Galrotro.UILibrary.Components.MiniComponent;

[Authorize]
public class AlertDisplayComponent : ComponentBase
{
    /// <summary>
    /// Reused for every message: incoming fields are copied into this one instance rather than
    /// replacing it, so the render tree always reads the same object.
    /// </summary>
    private readonly AlertDisplayModel _alert = new();
    private bool _isAlertVisible;
    /// <summary>
    /// Time the latest alert was shown; the timer of an older alert checks it so that it never
    /// hides a newer one.
    /// </summary>
    private DateTime _lastCalled;
    
    [Inject]
    private NotificationService NotificationService { get; set; }
    [Inject]
    private DialogService DialogService { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<global::Radzen.Blazor.RadzenCard>(0);
        __builder.AddComponentParameter(1, "Visible", _isAlertVisible);
        __builder.AddComponentParameter(2, "class", "mb-2");
        __builder.AddAttribute(3, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<global::Radzen.Blazor.RadzenAlert>(4);
            __builder2.AddComponentParameter(5, "Variant", _alert.Variant);
            __builder2.AddComponentParameter(6, "AlertStyle", _alert.AlertStyle);
            __builder2.AddComponentParameter(7, "AllowClose", _alert.AllowClose);
            __builder2.AddComponentParameter(8, "Close", EventCallback.Factory.Create(this, AlertClosed));
            __builder2.AddAttribute(9, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.AddContent(10, _alert.Message);
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Register throws if this recipient already handles the type, so these checks keep a
        // repeated initialization from failing; weak references mean the messenger does not keep a
        // discarded component alive.
        if (!WeakReferenceMessenger.Default.IsRegistered<AlertDisplayModel>(this))
        {
            WeakReferenceMessenger.Default.Register<AlertDisplayModel>(this, Handler);
        }

        if (!WeakReferenceMessenger.Default.IsRegistered<AlertModalModel>(this))
        {
            WeakReferenceMessenger.Default.Register<AlertModalModel>(this, AlertModal);
        }

        if (!WeakReferenceMessenger.Default.IsRegistered<NotificationMessage>(this))
        {
            WeakReferenceMessenger.Default.Register<NotificationMessage>(this, (_, w) => { NotificationService.Notify(w); });
        }
    }

    private async void Handler(object r, AlertDisplayModel w)
    {
        try
        {
            if (w.Close)
            {
                _isAlertVisible = !w.Close;
                // Messages can arrive off the render thread, so StateHasChanged is marshalled
                // through InvokeAsync.
                await InvokeAsync(StateHasChanged);
                return;
            }

            _alert.AlertStyle = w.AlertStyle;
            _alert.AllowClose = w.AllowClose;
            _alert.Message = w.Message;
            _alert.Variant = w.Variant;

            _isAlertVisible = true;
            _lastCalled = DateTime.Now;
            await InvokeAsync(StateHasChanged);

            if (w == null || w.AllowClose || w.NoTimeout)
            {
                return;
            }

            // Auto-hide: if alert A is shown at t=0 and B at t=5, A wakes at t=10, where 10-8=2 is
            // before 5, so it returns; B wakes at t=15, where 7 is not before 5, so the card
            // hides. Closable or NoTimeout alerts stay until they are closed.
            await Task.Delay(TimeSpan.FromSeconds(10));
            if (DateTime.Now.AddSeconds(-8) < _lastCalled)
            {
                return;
            }

            _isAlertVisible = false;
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Called by the RadzenAlert close button; the EventCallback bound to this component re-renders
    /// it afterwards, so StateHasChanged is not called here.
    /// </summary>
    private void AlertClosed()
    {
        _isAlertVisible = false;
    }

    private async void AlertModal(object recipient, AlertModalModel message)
    {
        try
        {
            // A blank OkText falls back to "Ok"; Esc and overlay clicks are turned off, so only
            // the OK button or the title close button dismisses the dialog.
            await DialogService.Alert(message.Message, message.Title, new AlertOptions
            {
                Resizable = false,
                Draggable = false,
                CloseDialogOnEsc = false,
                CloseDialogOnOverlayClick = false,
                ShowClose = true,
                ShowTitle = true,
                OkButtonText = string.IsNullOrWhiteSpace(message.OkText) ? "Ok" : message.OkText
            });
        }
        catch (Exception)
        {
            throw;
        }
    }
}
