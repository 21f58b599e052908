/*
 * Two dashboard actions on an exam held in ExamModerateDb: sending it back for correction, and
 * setting it (or changing its password) with an encryption password. Each loads the exam by id,
 * asks the user through a Radzen dialog, posts to the server with Client.HttpClientQuery under a
 * timed cancellation token, and reports the outcome as an AlertDisplayModel broadcast through
 * WeakReferenceMessenger. The loader is shown around the server call, and on success the local
 * data is resynchronised and SetUp reloads the dashboard.
 */
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using System;
using Microsoft.AspNetCore.Components.Authorization;
using UIApplicationLayer.DataAccess;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.Messaging;

namespace Galrotro.UILibrary.Components.AAAComponent;

public partial class ExamDashboardComponent:ComponentBase
{
    //Send Exm back for correction
    private async Task SendForCorrection(ExamId examId)
    {
        // The string argument is passed as a label along with the id filter; if no exam matches,
        // the method ends silently.
        var mExam = await ExamModerateDb.SelectOne(p => p.Id == examId, "SendExamForCorrection");

        if (mExam != null)
        {
            //Confirmation
            var confirmResult = await DialogService.Confirm(
                $"Do you wish send this {mExam.ExaminationType.DisplayName()} back for correction?",
                $"Correct {mExam.ExaminationType.DisplayName()}",
                new ConfirmOptions()
                {
                    ShowClose = true, ShowTitle = true, Resizable = false, Draggable = false,
                    CloseDialogOnEsc = true, CloseDialogOnOverlayClick = true, CancelButtonText = "No",
                    OkButtonText = "Yes"
                });

            // Confirm can return null when the dialog is closed with Esc, overlay click or the
            // close button, so only an explicit Yes goes on.
            if (confirmResult == true)
            {
                //Set is send for correction to false
                mExam = mExam with
                {
                    IsSentForModeration = false, Moderator = SessionVariables.UserId
                };


                // Every branch below reaches the ShowLoader(false) call after the response
                // handling, so the loader is always hidden once the request returns.
                Functions.ShowLoader(showLoader: true);
                // The token cancels the request after two minutes.
                var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;
                var msg = await Client.HttpClientQuery<QueryMessage>(mExam, controller: "Moderation",
                    route: "PushExam", ctl: cts);

                // A null result is reported as a connection failure, and a non-success status
                // shows the server's own message.
                if (msg == null) 
                   WeakReferenceMessenger.Default.Send( new AlertDisplayModel
                    {
                        AllowClose = false, AlertStyle = AlertStyle.Info, Variant = Variant.Filled,
                        Message = "Error connecting to server"
                    });
                else if(msg.StatusCode != QueryMessage.Status.Success)
                    WeakReferenceMessenger.Default.Send( new AlertDisplayModel
                    {
                        AllowClose = false, AlertStyle = AlertStyle.Warning, Variant = Variant.Filled,
                        Message = msg.Message
                    });
                else
                {
                    // Moderation data is resynchronised in the background, without waiting, while
                    // SetUp is awaited so the dashboard reloads before the loader is hidden.
                    Sync.SynchroniseModerationExamination()
                        .SafeFireAndForget();
                    WeakReferenceMessenger.Default.Send( new AlertDisplayModel()
                    {
                        AllowClose = false, AlertStyle = AlertStyle.Success, Variant = Variant.Filled,
                        Message = "Examination sent for correction"
                    });


                    await SetUp();
                }

                Functions.ShowLoader(false);
            }
        }
    }

    /// <summary>
    /// When changePassword is true the same payload goes to the ChangePassword route instead of
    /// Set.
    /// </summary>
    private async Task SetExamination(ExamId examId, bool changePassword)
    {
        var exam = await ExamModerateDb.SelectOne(p => p.Id == examId, "SetExamination");
        if (exam == null)
        {
            // A missing local exam triggers a background resync of the moderation data before the
            // user is warned.
            Sync.SynchroniseModerationExamination()
                .SafeFireAndForget();
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
            {
                AllowClose = false,
                AlertStyle = AlertStyle.Warning,
                Variant = Variant.Filled,
                Message = "Error loading examination"
            });
            return;
        }

        // An exam with theory questions must carry theory instructions, for example one theory
        // question with blank or whitespace-only instructions stops here.
        if (exam.TheoryQuestions.Count is > 0
            && string.IsNullOrWhiteSpace(exam.TheoryQuestionInstructions))
        {
            WeakReferenceMessenger.Default.Send( new AlertDisplayModel()
            {
                AllowClose = false, AlertStyle = AlertStyle.Warning, Variant = Variant.Filled,
                Message = "Instructions for Theory is not specified"
            });
            return;
        }

        // Cleared before the dialog opens, so a password from an earlier call is never reused when
        // the length check below reads the field.
        _encryptExamPassword = string.Empty;
        dynamic confirmEncrypt =
            await DialogService.OpenAsync("Examination Protection Password", ExportPasswordDialogContent,
                new DialogOptions() {ShowClose = true, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = false, ShowTitle = true});


        // The dialog result is null when it is closed without a value; any other result is cast to
        // bool, and false also cancels.
        if (confirmEncrypt == null || !(bool)confirmEncrypt)
            return;

        // A 5-character password such as "abc12" is rejected, while 6 characters pass.
        if (_encryptExamPassword.Length < 6)
        {
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
            {
                AllowClose = false, AlertStyle = AlertStyle.Info, Variant = Variant.Filled,
                Message = "Encryption Password cannot be less than 6 characters"
            });
            return;
        }

        Functions.ShowLoader(showLoader: true);

        // Only the password, id and both question lists are sent for encryption, not the whole
        // exam record.
        var encryptExam = new EncryptExamModel()
        {
            Password = _encryptExamPassword,
            ExamId = exam.Id,
            ObjectiveQuestions = exam.ObjectiveQuestions,
            TheoryQuestions = exam.TheoryQuestions
        };

        //Send query for encryption
        var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(120)).Token;
        // The token cancels the request after 120 seconds.
        var response = await Client.HttpClientQuery<QueryMessage>(encryptExam, controller: "Examination",
            route: changePassword ? "ChangePassword" : "Set",
            ctl: cts);

        // Each early return here hides the loader itself, since nothing later in the method would.
        if (response == null)
        {
            WeakReferenceMessenger.Default.Send( new AlertDisplayModel
            {
                AllowClose = false, AlertStyle = AlertStyle.Info, Variant = Variant.Filled,
                Message = "Error connecting to server"
            });
            Functions.ShowLoader(showLoader: false);
            return;
        }

        if (response.StatusCode != QueryMessage.Status.Success)
        {
            WeakReferenceMessenger.Default.Send( new AlertDisplayModel()
            {
                AllowClose = false, AlertStyle = AlertStyle.Warning, Variant = Variant.Filled,
                Message = response.Message
            });
            Functions.ShowLoader(showLoader: false);
            return;
        }
        
        //Synchronise
        await Sync.SynchroniseExamination();
        
        // On success the alert shows the server's message rather than fixed text.
        WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
        {
            AllowClose = false, AlertStyle = AlertStyle.Success, Variant = Variant.Filled,
            Message = response.Message
        });
        Functions.ShowLoader(showLoader: false);
        await SetUp();
        // Rendering is requested through InvokeAsync so the refreshed dashboard state is drawn on
        // the component's dispatcher.
        await InvokeAsync(StateHasChanged);
    }
}
