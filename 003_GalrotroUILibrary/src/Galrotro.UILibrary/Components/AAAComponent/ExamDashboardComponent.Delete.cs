/*
 * Deletes exams from the dashboard in two ways: a moderation copy or a main examination. Each way
 * asks the user to confirm in a Radzen dialog, shows a loader and sends an HTTP delete with a
 * 60-second cancellation token. On success it removes the matching local record, rebuilds the
 * dashboard with SetUp and re-renders. All outcomes are reported by sending AlertDisplayModel
 * messages through the default WeakReferenceMessenger.
 */
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using UIApplicationLayer.Models;

namespace Galrotro.UILibrary.Components.AAAComponent
{
    public partial class ExamDashboardComponent : ComponentBase
    {
        /// <summary>
        /// Deletes a moderation exam only when its local copy exists, has not been sent for
        /// moderation, and has no objective or theory question that is moderated or accepted.
        /// Otherwise it returns without showing a dialog or alert.
        /// </summary>
        private async Task DeleteModeratedExam(ExamId id)
        {
            var q = await ExamModerateDb.SelectOne(p=>p.Id == id, "DeleteExam");
            if (q != null && !q.IsSentForModeration && 
                    !q.ObjectiveQuestions.Exists(p=>p.IsModerated || p.IsAccepted) && 
                    !q.TheoryQuestions.Exists(p => p.IsModerated || p.IsAccepted))
            {
                // The `is true` check treats a null dialog result, from Esc, an overlay click or
                // the close button, the same as No.
                if (await this.DialogService.Confirm($"Do you wish to delete {q.ExaminationName} Examination?", $"Delete {q.ExaminationType.DisplayName()} ", new ConfirmOptions { Resizable = false, Draggable = false, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = true, ShowClose = true, ShowTitle = true, CancelButtonText = "No", OkButtonText = "Delete" }) is true)
                {
                    Functions.ShowLoader(true);
                    CancellationToken cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token;
                    var response = await this.Client.HttpClientDelete<QueryMessage, ExamId>(id, "Moderation", "DeleteModeratorExam", cancellationToken);
                    // A null response is reported as a connection failure, and the loader is
                    // hidden before returning so it is not left on screen.
                    if (response == null)
                    {
                        WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Info, Variant = Variant.Filled, Message = "Error connecting to server" });
                        Functions.ShowLoader(false);
                        return;
                    }
                    Functions.ShowLoader(false);
                    if (response.StatusCode == QueryMessage.Status.Success)
                    {
                        // The local record is removed only after the server reports success, so a
                        // failed server delete leaves the cached exam in place.
                        await this.ExamModerateDb.Delete(p => p.Id == id, "DeleteExam");
                        WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Success, Variant = Variant.Filled, Message = $"{q.ExaminationType.DisplayName()} deleted successfully" });
                        await SetUp();

                        // InvokeAsync runs the re-render on the component's renderer context after
                        // the awaited calls.
                        await this.InvokeAsync(this.StateHasChanged);
                    }
                    else
                    { WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Danger, Variant = Variant.Filled, Message = $"Error deleting Examination" }); }
                }
            }
        }

        #region Moderator

        /// <summary>
        /// Deletes a main examination after confirmation, without the local moderation-state checks
        /// that DeleteModeratedExam applies.
        /// </summary>
        private async Task DeleteExam(ExamId id)
        {
            if(await this.DialogService.Confirm($"Do you wish to delete this Examination?", $"Delete Examination", new ConfirmOptions { Resizable = false, Draggable = false, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = true, ShowClose = true, ShowTitle = true, CancelButtonText = "No", OkButtonText = "Delete" }) is true)
            {
                Functions.ShowLoader(true);
                CancellationToken cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token;
                var response = await this.Client.HttpClientDelete<QueryMessage, ExamId>(id, "Examination", "Delete", cancellationToken);
                if (response == null)
                {
                    WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Info, Variant = Variant.Filled, Message = "Error connecting to server" });
                    Functions.ShowLoader(false);
                    return;
                }
                if (response.StatusCode == QueryMessage.Status.Success)
                {
                    await this.EncryptExamDb.Delete(p => p.Id == id, "DeleteMainExam");
                    // After the local encrypted copy is deleted, examinations are synchronised
                    // before SetUp, so the dashboard is rebuilt from refreshed data.
                    await this.Sync.SynchroniseExamination();
                    WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Success, Variant = Variant.Filled, Message = $"Examination deleted successfully" });
                    await this.SetUp();
                    this.StateHasChanged();
                }
                else
                {
                    // On a non-success status, the server's own message is shown as a warning.
                    WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Warning, Variant = Variant.Filled, Message = response.Message });
                }
                // Unlike the moderated path, the loader is hidden only after the result is
                // handled, so it stays visible during the local delete, the sync and SetUp.
                Functions.ShowLoader(false);
                // This re-render runs after both success and failure, so success triggers both
                // StateHasChanged calls.
                await this.InvokeAsync(this.StateHasChanged);
            }
        }

        #endregion
    }
}
