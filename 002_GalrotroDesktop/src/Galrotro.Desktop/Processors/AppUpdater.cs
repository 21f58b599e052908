/*
 * Checks a remote endpoint for the latest software release and compares it with the running
 * assembly's version. When the release is newer, it downloads the release archive into a
 * TempUpdate folder under the document root and then ends the process. A static semaphore lets
 * only one check run at a time. A caller that cannot get the semaphore within ten minutes returns
 * without checking. Alerts go out through the weak-reference messenger before the download and
 * again before the exit.
 */
using System.Reflection;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Interfaces;

namespace Galrotro.Desktop.Processors;

public class AppUpdater(IHttpClientService httpClient) : IAppUpdater
{
    /// <summary>
    /// Static, so every AppUpdater instance shares it, and with a count of one only one update
    /// check can be in progress across the process.
    /// </summary>
    private static readonly SemaphoreSlim SemaphoreSlim = new(1, 1);

    public async Task CheckAppUpdate()
    {
        var acquiredLock =
            await SemaphoreSlim.WaitAsync(
                TimeSpan.FromMinutes(10));

        if (!acquiredLock)
        {
            return;
        }

        try
        {
            var tempDirectory =
                Path.Combine(
                    Functions.DocumentRoot,
                    "TempUpdate");

            Directory.CreateDirectory(tempDirectory);

            var filePath = Path.Combine(
                tempDirectory,
                "update.zip");

            // Removes an archive left by an earlier run, so the File.Exists check after the
            // download reflects only this attempt.
            if (File.Exists(filePath))
                File.Delete(filePath);

            // Limits the release query to thirty minutes, matching the timeout passed alongside
            // it.
            var cancellation =
                new CancellationTokenSource(
                    TimeSpan.FromMinutes(30))
                    .Token;

            var latestRelease =
                await httpClient.HttpClientQueryGet<SoftwareUpdateModel>(
                    $"{1001}/{1010}",
                    "Software",
                    "LastUpdate",
                    cancellation,
                    TimeSpan.FromMinutes(30));

            if (latestRelease is null)
                return;

            var currentVersion =
                Assembly.GetExecutingAssembly()
                    .GetName()
                    .Version;

            if (currentVersion == null || currentVersion >= latestRelease.Version)
                return;

            WeakReferenceMessenger.Default.Send(
                new AlertDisplayModel
                {
                    AllowClose = false,

                    AlertStyle = Radzen.AlertStyle.Success,

                    Variant = Radzen.Variant.Filled,

                    Message =
                        $"New Version ({latestRelease.Version}) is available. " +
                        "Update will continue in background..."
                });

            var downloadCancellation =
                new CancellationTokenSource(
                    TimeSpan.FromHours(1))
                    .Token;

            // The download gets its own one-hour token, separate from the query's thirty minutes.
            await httpClient.DownloadFile(
                latestRelease.DirectUrl!,
                filePath,
                downloadCancellation);

            // The process only exits when the archive is actually on disk at the expected path.
            if (File.Exists(filePath))
            {
                WeakReferenceMessenger.Default.Send(
                    new AlertDisplayModel
                    {
                        AllowClose = false,

                        AlertStyle = Radzen.AlertStyle.Success,

                        Variant = Radzen.Variant.Filled,

                        Message = "Installing. Pls wait..."
                    });

                Environment.Exit(0);
            }
        }
        finally
        {
            SemaphoreSlim.Release();
        }
    }
}
