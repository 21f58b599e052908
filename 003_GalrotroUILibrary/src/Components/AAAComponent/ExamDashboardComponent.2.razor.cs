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
        private async Task DeleteModeratedExam(ExamId id)
        {
            var q = await ExamModerateDb.SelectOne(p=>p.Id == id, "DeleteExam");
            if (q != null && !q.IsSentForModeration && 
                    !q.ObjectiveQuestions.Exists(p=>p.IsModerated || p.IsAccepted) && 
                    !q.TheoryQuestions.Exists(p => p.IsModerated || p.IsAccepted))
            {
                if (await this.DialogService.Confirm($"Do you wish to delete {q.ExaminationName} Examination?", $"Delete {q.ExaminationType.DisplayName()} ", new ConfirmOptions { Resizable = false, Draggable = false, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = true, ShowClose = true, ShowTitle = true, CancelButtonText = "No", OkButtonText = "Delete" }) is true)
                {
                    Functions.ShowLoader(true);
                    CancellationToken cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token;
                    var response = await this.Client.HttpClientDelete<QueryMessage, ExamId>(id, "Moderation", "DeleteModeratorExam", cancellationToken);
                    if (response == null)
                    {
                        WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Info, Variant = Variant.Filled, Message = "Error connecting to server" });
                        Functions.ShowLoader(false);
                        return;
                    }
                    Functions.ShowLoader(false);
                    if (response.StatusCode == QueryMessage.Status.Created || response.StatusCode == QueryMessage.Status.Successful)
                    {
                        await this.ExamModerateDb.Delete(p => p.Id == id, "DeleteExam");
                        WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Success, Variant = Variant.Filled, Message = $"{q.ExaminationType.DisplayName()} deleted successfully" });
                        await SetUp();

                        await this.InvokeAsync(this.StateHasChanged);
                    }
                    else
                    { WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Danger, Variant = Variant.Filled, Message = $"Error deleting Examination" }); }
                }
            }
        }

        #region Moderator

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
                if (response.StatusCode == QueryMessage.Status.Created || response.StatusCode == QueryMessage.Status.Successful)
                {
                    await this.EncryptExamDb.Delete(p => p.Id == id, "DeleteMainExam");
                    await this.Sync.SynchroniseExamination();
                    WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Success, Variant = Variant.Filled, Message = $"Examination deleted successfully" });
                    await this.SetUp();
                    this.StateHasChanged();
                }
                else
                {
                    WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Warning, Variant = Variant.Filled, Message = response.Message });
                }
                Functions.ShowLoader(false);
                await this.InvokeAsync(this.StateHasChanged);
            }
        }

        public async Task ActionButtonClicked(ExamId examId, RadzenSplitButtonItem splitButton)
        {
            QuestionType question_type = QuestionType.Objective;
            var q = await ExamModerateDb.SelectOne(p => p.Id == examId);
            var m = await EncryptExamDb.SelectOne(p => p.Id == examId);
            var cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token;
            switch (splitButton.Value)
            {
                case "Delete":

                    #region Delete_Clicked
                    if (q != null)
                    {
                        if (q.IsSentForModeration && q.ObjectiveQuestions.Exists(p => p.IsEditted || p.IsAccepted) ||
                    q.IsSentForModeration && q.TheoryQuestions.Exists(p => p.IsEditted || p.IsAccepted))
                        {
                            await this.DeleteModeratedExam(examId);
                        }
                        else
                        {
                            if (await this.DialogService.Confirm($"Do you wish to delete {q.ExaminationName} Examination?", $"Delete Examination", new ConfirmOptions { Resizable = false, Draggable = false, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = true, ShowClose = true, ShowTitle = true, CancelButtonText = "No", OkButtonText = "Delete" }) is true)
                            {
                                Functions.ShowLoader(true);
                                var response = await this.Client.HttpClientDelete<QueryMessage, ExamId>(examId, "Examination", "Delete", cancellationToken);
                                if (response == null)
                                {
                                    WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Danger, Variant = Variant.Outlined, Message = "Error connecting to server" });
                                    Functions.ShowLoader(false);
                                    return;
                                }
                                Functions.ShowLoader(false);
                                if (response.StatusCode == QueryMessage.Status.Created || response.StatusCode == QueryMessage.Status.Successful)
                                {
                                    await this.ExamModerateDb.Delete(p => p.Id == examId, "DeleteExam");

                                    WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Success, Variant = Variant.Outlined, Message = $"{q.ExaminationType.DisplayName()} deleted successfully" });
                                    await this.InvokeAsync(this.StateHasChanged);

                                }
                                else
                                { WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Danger, Variant = Variant.Outlined, Message = $"Error deleting Examination" }); }
                            }
                        }
                    }
                    break;
                    #endregion
                case "Edit":
                    #region Non_Objective
                    if (q != null)
                    {
                        if (q.IsEditted && q.ObjectiveQuestions.Exists(p => p.IsEditted && p.IsAccepted is false) ||
                        q.IsEditted && q.TheoryQuestions.Exists(p => p.IsEditted && p.IsAccepted is false))
                        {
                            await this.DialogService.Alert("Can not edit exam while it is on moderation!", $"Action denied", new AlertOptions { OkButtonText = "ok", CloseDialogOnEsc = true, CloseDialogOnOverlayClick = false, Resizable = false, ShowClose = false });
                            CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(new CommonLibrary.Models.Notification.AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Warning, Variant = Variant.Outlined, Message = "Can not edit exam while it is on moderation!" });
                            break;
                        }
                    }
                    if (m != null)
                    {
                        if (m.IsEditted && m.ObjectiveQuestions.Exists(p => p.IsEditted && p.IsAccepted is false) ||
                            m.IsEditted && m.TheoryQuestions.Exists(p => p.IsEditted && p.IsAccepted is false))
                        {
                            await this.DialogService.Alert("Exam already in use in a classroom, editting denied!", $"Action denied", new AlertOptions { OkButtonText = "ok", CloseDialogOnEsc = true, CloseDialogOnOverlayClick = false, Resizable = false, ShowClose = false });
                        }
                        else
                        {
                            this.IsEdit = true;
                            await ExamWizard.FillValues(m);
                        }
                        break;
                    }
                    CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(new CommonLibrary.Models.Notification.AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Warning, Variant = Variant.Outlined, Message = "Sorry, you can not edit exam. Instead, create a new one!" });
                    break;
                    #endregion

                case "Get Report":
                    var examModel = await this.ExamModerateDb.SelectOne(p => p.Id == examId);

                    if (examModel != null)
                    {
                        var assessments = examModel.ExaminationType == ExaminationType.BTE ? examModel.ObjectiveQuestions.ConvertAll(p => p as ICoreQuestionModel) : examModel.TheoryQuestions.ConvertAll(p => p as ICoreQuestionModel);
                        if (assessments.Count == 0)
                        { WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Danger, Variant = Variant.Outlined, Message = "Record is empty!" }); return; }
                        Functions.ShowLoader(true);
                        await this.DownloadFile(examModel.Id);
                        Functions.ShowLoader(false);
                    }
                    break;
                case "Make CAT":

                    if (q != null)
                    {
                        if (await this.DialogService.OpenAsync<CreateSecondaryExam>(q.IsEditted ? "Edit CAT" : "CAT", new Dictionary<string, object>() { { "ModeratorExam", q } }, new DialogOptions() { ShowTitle = true, AutoFocusFirstElement = true, Resizable = false, Width = "500px", Draggable = true, ShowClose = true, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = false }) is ConfigMessage message)
                        {
                            if (message.ExamId != null)
                            {
                                WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Success, Variant = Variant.Outlined, Message = $"{q.ExaminationType.DisplayName()} generated successfully" });
                                await SetUp();
                                this.StateHasChanged();
                            }
                        }
                    }
                    else
                    {
                        CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(new CommonLibrary.Models.Notification.AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Warning, Variant = Variant.Outlined, Message = "Examination has been moderated before!" });
                    }
                    break;
                case "Make Exam":
                    #region Non_Objective
                    question_type = QuestionType.Theory;
                    if(m != null)
                    {
                        if (await this.DialogService.OpenAsync<CreateQuestion>(Regex.Split(splitButton.Value, @"(?<!^)(?=[A-Z])").Aggregate((i, j) => i + " " + j),
                        new Dictionary<string, object>() { { "ExamType", m.ExaminationType }, { "ExamName", m.ExaminationName }, { "Duration", m.Duration }, { "ExamClass", m.ClassName }, { "SessionTerm", m.SessionTerm }, { "ObjectiveCount", m.NumberOfObjectiveQuestionPerExam }, { "TheoryCount", m.NumberOfTheoryQuestionPerExam }, { "StudentNames", new List<ExamRecordProcessModel>() }, { "ExamId", m.Id}, { "HideStudentAffectedField", true }},
                        new DialogOptions() { ShowTitle = false, Resizable = false, Width = "70%", Height = "70%", Draggable = false, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = false }) is ConfigMessage message)
                        {
                            if (message.ExamId != null)
                            {
                                await SaveDraftQuestion(message.ExamId.QuestionId, message.ExamId.ExamType, message.Message);
                                WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Success, Variant = Variant.Outlined, Message = $"{m.ExaminationType.DisplayName()} generated successfully" });
                                await SetUp();
                                this.StateHasChanged();
                            }
                            else 
                            {
                                CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(new CommonLibrary.Models.Notification.AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Warning, Variant = Variant.Outlined, Message = "Examination has been moderated before!" });
                                break;
                            }
                        }
                        else break;
                    }

                    if (q != null)
                    {
                        if (q.TheoryQuestions.Count >= q.NumberOfTheoryQuestionPerExam)
                        {
                            CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(new CommonLibrary.Models.Notification.AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Info, Variant = Variant.Outlined, Message = "Question composition is already complete!" });
                            break;
                        }
                        if (await this.DialogService.OpenAsync<CreateQuestion>(Regex.Split(splitButton.Value, @"(?<!^)(?=[A-Z])").Aggregate((i, j) => i + " " + j),
                        new Dictionary<string, object>() { { "ExamType", q.ExaminationType }, { "ExamName", q.ExaminationName }, { "Duration", q.Duration }, { "ExamClass", q.ClassName }, { "SessionTerm", q.SessionTerm }, { "ObjectiveCount", q.NumberOfObjectiveQuestionPerExam }, { "TheoryCount", q.NumberOfTheoryQuestionPerExam }, { "StudentNames", q.StudentRecordModel }, { "ExamId", q.Id} },
                        new DialogOptions() { ShowTitle = false, Resizable = false, Width = "70%", Height = "70%", Draggable = false, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = false }) is ConfigMessage message)
                        {
                            if (message.ExamId != null)
                            {
                                await SaveDraftQuestion(message.ExamId.QuestionId, message.ExamId.ExamType, message.Message);
                                WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Success, Variant = Variant.Outlined, Message = $"{q.ExaminationType.DisplayName()} generated successfully" });
                                await SetUp();
                                this.StateHasChanged();
                            }
                        }
                    }
                    else { WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Info, Variant = Variant.Outlined, Message = "Examination has been moderated before!" }); }
                    break;
                    #endregion
                case "Make BTE":
                    question_type = QuestionType.Objective;
                    if (q == null && m != null)
                    {
                        if (await this.DialogService.OpenAsync<CreateQuestion>(Regex.Split(splitButton.Value, @"(?<!^)(?=[A-Z])").Aggregate((i, j) => i + " " + j),
                        new Dictionary<string, object>() { { "ExamType", m.ExaminationType }, { "ExamName", m.ExaminationName }, { "Duration", m.Duration }, { "ExamClass", m.ClassName }, { "SessionTerm", m.SessionTerm }, { "ObjectiveCount", m.NumberOfObjectiveQuestionPerExam }, { "TheoryCount", m.NumberOfTheoryQuestionPerExam }, { "StudentNames", new List<ExamRecordProcessModel>() }, { "ExamId", m.Id}, { "HideStudentAffectedField", true }},
                        new DialogOptions() { ShowTitle = false, Resizable = false, Width = "70%", Height = "70%", Draggable = false, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = false }) is ConfigMessage message)
                        {
                            if (message.ExamId != null)
                            {
                                await SaveDraftQuestion(message.ExamId.QuestionId, message.ExamId.ExamType, message.Message);
                                WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Success, Variant = Variant.Outlined, Message = $"{m.ExaminationType.DisplayName()} generated successfully" });
                                await SetUp();
                                this.StateHasChanged();
                            }
                        }
                        break;
                    }
                    if (q != null)
                    {
                        if (q.ObjectiveQuestions.Count >= q.NumberOfObjectiveQuestionPerExam)
                        {
                            CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(new CommonLibrary.Models.Notification.AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Info, Variant = Variant.Outlined, Message = "Question composition is already complete!" });
                            break;
                        }
                        if (await this.DialogService.OpenAsync<CreateQuestion>(Regex.Split(splitButton.Value, @"(?<!^)(?=[A-Z])").Aggregate((i, j) => i + " " + j),
                        new Dictionary<string, object>() { { "ExamType", q.ExaminationType }, { "ExamName", q.ExaminationName }, { "Duration", q.Duration }, { "ExamClass", q.ClassName }, { "SessionTerm", q.SessionTerm }, { "ObjectiveCount", q.NumberOfObjectiveQuestionPerExam }, { "TheoryCount", q.NumberOfTheoryQuestionPerExam }, { "StudentNames", q.StudentRecordModel }, { "ExamId", q.Id} },
                        new DialogOptions() { ShowTitle = false, Resizable = false, Width = "70%", Height = "70%", Draggable = false, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = false }) is ConfigMessage message)
                        {
                            if (message.ExamId != null)
                            {
                                await SaveDraftQuestion(message.ExamId.QuestionId, message.ExamId.ExamType, message.Message);
                                WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Success, Variant = Variant.Outlined, Message = $"{q.ExaminationType.DisplayName()} generated successfully" });
                                await SetUp();
                                this.StateHasChanged();
                            }
                        }
                    }
                    else { WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Info, Variant = Variant.Outlined, Message = "Examination has been moderated before!" }); }
                    break;
                case "Send Moderator":
                    if (m != null)
                    {
                        if (m.IsEditted && m.ObjectiveQuestions.Exists(p => p.IsEditted && p.IsAccepted is false) ||
                        m.IsEditted && m.TheoryQuestions.Exists(p => p.IsEditted && p.IsAccepted is false))
                        {
                            await this.DialogService.Alert("Exam already in use in a classroom, can not not resend exam to moderation!", $"Action denied", new AlertOptions { OkButtonText = "ok", CloseDialogOnEsc = true, CloseDialogOnOverlayClick = false, Resizable = false, ShowClose = false });
                            CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(new CommonLibrary.Models.Notification.AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Warning, Variant = Variant.Outlined, Message = "Exam already in use in a classroom, can not resend exam to moderation!" });
                            return;
                        }
                    }
                    if (await this.DialogService.Confirm($"Do you wish to send {q?.ExaminationName ?? m?.ExaminationName ?? examId.ExamName} Examination to moderator?", $"Moderate {examId.ExamType.DisplayName()} ", new ConfirmOptions { Resizable = false, Draggable = false, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = true, ShowClose = true, ShowTitle = true, CancelButtonText = "No", OkButtonText = "Send" }) is true)
                    {
                        Functions.ShowLoader(true);
                        var response = await this.Client.HttpClientPost<CreateModerateExam, ConfigMessage>(new CreateModerateExam { ExamId = examId, IsUpdate = false }, "Examination", "Moderate", cancellationToken);
                        if (response == null)
                        {
                            WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Danger, Variant = Variant.Outlined, Message = "Error connecting to server" });
                            Functions.ShowLoader(false);
                            return;
                        }
                        Functions.ShowLoader(false);
                        if (response.ServerResponsePost.Status == QueryMessage.Status.Created || response.ServerResponsePost.Status == QueryMessage.Status.Successful)
                        {
                            WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Success, Variant = Variant.Outlined, Message = $"{q?.ExaminationType.DisplayName() ?? m?.ExaminationType.DisplayName() ?? examId.ExamType.DisplayName()} sent successfully" });
                            await SetUp();
                            this.StateHasChanged();
                        }
                        else
                        { WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Danger, Variant = Variant.Outlined, Message = $"Error sending Examination to moderator" }); }
                    }
                    break;
            }
            await this.InvokeAsync(this.StateHasChanged);
        }
        #endregion
    }
}
