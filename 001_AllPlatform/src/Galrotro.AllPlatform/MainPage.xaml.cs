/*
 * Keeps the shared UserLocalData internet flag in step with device connectivity and broadcasts
 * each value as a NotifyInternetModel on the default WeakReferenceMessenger. On appearing, it
 * requests network and storage permissions in turn, then runs LocalLogin. When internet access
 * changes while a user is set, it starts a websocket connection without awaiting it.
 */
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using UIApplicationLayer.Models;
using System.Diagnostics;
using UIApplicationLayer.Processors;
using AsyncAwaitBestPractices;
using Galrotro.AllPlatform.Processors;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components.Authorization;

namespace Galrotro.AllPlatform;

public partial class MainPage : ContentPage
{
    private readonly IServiceProvider _serviceProvider;
    private readonly UserLocalData _sessionVariables;

    public MainPage(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        
        InitializeComponent();
        
        Connectivity.Current.ConnectivityChanged += NetworkChanged;
        _sessionVariables = serviceProvider.GetRequiredService<UserLocalData>();
        // Seeds the flag from the current state, because the change event only fires on later
        // transitions.
        _sessionVariables.IsInternetAvailable = Connectivity.Current.NetworkAccess == NetworkAccess.Internet;

        WeakReferenceMessenger.Default.Send(new NotifyInternetModel { IsAvailable = _sessionVariables.IsInternetAvailable});
    }

    /// <summary>
    /// Because the method is async void, exceptions are caught here, since the caller cannot
    /// observe them.
    /// </summary>
    protected override async void OnAppearing()
    {
        try
        {
            var permission = new PermissionRequest();
            await permission.NetworkState();
            await permission.ReadStorage();
            await permission.WriteStorage();
            
            // If another AuthenticationStateProvider is registered, the cast yields null and the
            // call below throws into the catch.
            var loginState = _serviceProvider.GetRequiredService<AuthenticationStateProvider>() as LoginAuthenticationStateProvider;
            await loginState!.LocalLogin();
        }
        catch (Exception e)
        {
            Debug.WriteLine(e);
        }
    }

    private void NetworkChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        _sessionVariables.IsInternetAvailable = e.NetworkAccess == NetworkAccess.Internet;
        WeakReferenceMessenger.Default.Send(new NotifyInternetModel { IsAvailable = _sessionVariables.IsInternetAvailable});

        // Skips reconnecting when offline or when no user id is known.
        if (!_sessionVariables.IsInternetAvailable || _sessionVariables.UserId == UserId.Empty)
        {
            return;
        }
        
        var remoteSocket = _serviceProvider.GetRequiredService<IWebSocketConnection>();
        // SafeFireAndForget lets the event handler return immediately while the connection runs.
        remoteSocket.ConnectWebSocket(false).SafeFireAndForget();
    }
}
