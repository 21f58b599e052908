/*
 * Polls internet connectivity on a background loop and publishes each result as a
 * NotifyInternetModel message on the default WeakReferenceMessenger and in the shared
 * UserLocalData. MonitorInternet takes a static semaphore, waits ten seconds, then starts the loop
 * without awaiting it.
 */
using System;
using System.Threading.Tasks;
using CommonLibrary.Processor;
using UIApplicationLayer.Models;
using CommunityToolkit.Mvvm.Messaging;
using System.Threading;
using AsyncAwaitBestPractices;

namespace Galrotro.Desktop.Processors
{
    public class InternetMonitoring
    {
        private CheckInternetStatus _internetStatus = null;
        private UserLocalData _userLocalData = null;
        public InternetMonitoring(CheckInternetStatus internet, UserLocalData sessionVariables)
        {
            _internetStatus = internet;
            _userLocalData = sessionVariables;
        }
        /// <summary>
        /// Static, so all instances share one slot; a later call waits up to ten minutes for it and
        /// starts no loop if the wait times out.
        /// </summary>
        readonly private static SemaphoreSlim SemaphoreSlim = new(1, 1);
        public async Task MonitorInternet()
        {
            if (await SemaphoreSlim.WaitAsync(TimeSpan.FromMinutes(10)))
            {
                await Task.Delay(TimeSpan.FromSeconds(10));
                Task.Factory.StartNew(InternetMonitorThreadMethod, TaskCreationOptions.LongRunning).SafeFireAndForget();
            }
        }
        private async Task InternetMonitorThreadMethod()
        {
            while (true)
            {
                var internetavailable = await _internetStatus.CheckForInternetConnection();
                WeakReferenceMessenger.Default.Send(new NotifyInternetModel() { IsAvailable = internetavailable });
                _userLocalData.IsInternetAvailable = internetavailable;
                // A change in connectivity can go unreported for up to five minutes.
                await Task.Delay(TimeSpan.FromMinutes(5));
            }
        }
    }
}
