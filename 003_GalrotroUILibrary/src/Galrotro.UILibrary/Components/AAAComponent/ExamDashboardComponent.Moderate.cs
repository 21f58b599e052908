/*
 * Pushes a locally stored exam to the server for moderation. It reloads the exam and rejects it if
 * it was already sent, or if it has theory questions but no theory instructions. It then rebuilds
 * each objective and theory question entry from the local question stores, marking entries that
 * have dependents as accepted and moderated and clearing their comments. If any question is
 * missing locally, it starts a full resync and stops; otherwise it syncs the unsynchronised
 * questions, sends the updated exam and, on success, starts a background moderation sync and
 * reloads the dashboard. The loader is shown from the question lookups onward and hidden before
 * each later return.
 */
using AsyncAwaitBestPractices;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using UIApplicationLayer.DataAccess;

namespace Galrotro.UILibrary.Components.AAAComponent;

public partial class ExamDashboardComponent : ComponentBase
{
    #region Methods

    private async Task OnModerateExam(ExamId id)
    {
        var moderatedExam = await ExamModerateDb.SelectOne(p => p.Id == id, "PushExamination");
        // A missing or already-sent exam exits silently, before the loader is shown and without an
        // alert.
        if (moderatedExam == null || moderatedExam.IsSentForModeration)
        {
            return;
        }

        // Instructions are only required when at least one theory question exists, so an exam with
        // no theory questions and blank instructions passes.
        if (moderatedExam.TheoryQuestions.Count > 0 &&
            string.IsNullOrWhiteSpace(moderatedExam.TheoryQuestionInstructions))
        {
            _ = WeakReferenceMessenger.Default.Send(new AlertDisplayModel
            {
                AllowClose = false,
                AlertStyle = Radzen.AlertStyle.Warning,
                Variant = Radzen.Variant.Filled,
                Message = "Theory Instructions not specified"
            });
            return;
        }

        Functions.ShowLoader(true);
        // One three-minute token covers both targeted syncs and the push request, so time spent
        // syncing shortens what remains for the push.
        var token = new CancellationTokenSource(TimeSpan.FromMinutes(3)).Token;
        var emptyObj = new List<QuestionId>();
        var emptyTheoryObj = new List<QuestionId>();
        var objectiveModel = new List<ObjectiveQuestionModerationModel>();
        var theoryModel = new List<TheoryQuestionModerationModel>();
        foreach (var t in moderatedExam.ObjectiveQuestions)
        {
            var q = await QuestionDb.SelectOne(p => p.Id == t.QuestionId, "PushExamination");
            if (q != null)
            {
                // For example, a question with HasDependent true and IsAccepted false gets
                // IsAccepted and IsModerated both true; without a dependent, both copy
                // t.IsAccepted.
                var comment = t with
                {
                    HasDependent = q.HasDependent,
                    IsAccepted = q.HasDependent || t.IsAccepted,
                    IsModerated = q.HasDependent || t.IsAccepted,
                    Comment = string.Empty
                };
                // Questions not yet synchronised are collected here for a targeted sync before the
                // push.
                if(!q.IsSynchronize)
                    emptyObj.Add(q.Id);
                objectiveModel.Add(comment);
            }
        }

        foreach (var t in moderatedExam.TheoryQuestions)
        {
            var q = await TheoryQuestionDb.SelectOne(p => p.Id == t.QuestionId, "PushExamination");
            if (q != null)
            {
                var comment = t with
                {
                    HasDependent = q.HasDependent,
                    IsAccepted = q.HasDependent || t.IsAccepted,
                    IsModerated = q.HasDependent || t.IsAccepted,
                    Comment = string.Empty
                };
                if(!q.IsSynchronize)
                    emptyTheoryObj.Add(q.Id);
                theoryModel.Add(comment);
            }
        }

        // A count mismatch means a lookup returned null for some question, so a full objective
        // resync runs and the user is asked to retry instead of pushing an incomplete exam.
        if(objectiveModel.Count != moderatedExam.ObjectiveQuestions.Count)
        {
            await Sync.SynchroniseQuestion();
            _ = WeakReferenceMessenger.Default.Send(new AlertDisplayModel
            {
                AllowClose = false,
                AlertStyle = Radzen.AlertStyle.Info,
                Variant = Radzen.Variant.Filled,
                Message = "Some questions are missing. Kindly try again later"
            });
            Functions.ShowLoader(false);
            return;
        }
        // This check is reached only when the objective counts match, so at most one of the two
        // full resyncs runs per call.
        if(theoryModel.Count != moderatedExam.TheoryQuestions.Count)
        {
            await Sync.SynchroniseTheoryQuestion();
            _ = WeakReferenceMessenger.Default.Send(new AlertDisplayModel
            {
                AllowClose = false,
                AlertStyle = Radzen.AlertStyle.Info,
                Variant = Radzen.Variant.Filled,
                Message = "Some questions are missing. Kindly try again later"
            });
            Functions.ShowLoader(false);
            return;
        }

        if (emptyObj.Count > 0)
        {
            // This passes true with the objective IDs, while the theory IDs below pass false to
            // the same method.
            await Sync.SynchroniseQuestion(emptyObj, true, token);
        }
        if (emptyTheoryObj.Count > 0)
        {
            await Sync.SynchroniseQuestion(emptyTheoryObj, false, token);
        }

        // Only this copy carries the rebuilt lists, the current user as AddedBy and
        // IsSentForModeration set to true; the local record loaded above is not changed by this
        // method.
        moderatedExam = moderatedExam with
        {
            AddedBy = SessionVariables.UserId,
            IsSentForModeration = true,
            ObjectiveQuestions = objectiveModel,
            TheoryQuestions = theoryModel
        };

        var appResponse = await Client.HttpClientQuery<QueryMessage>(moderatedExam, "Moderation", "PushExam", token);
        // A null response is reported as a connection failure and the push stops.
        if (appResponse is null)
        {
            _ = WeakReferenceMessenger.Default.Send(new AlertDisplayModel
            {
                AllowClose = false,
                AlertStyle = Radzen.AlertStyle.Info,
                Variant = Radzen.Variant.Filled,
                Message = "Error connecting to server"
            });
            Functions.ShowLoader(false);
            return;
        };

        // Any non-success status shows the server's own message as a warning.
        if (appResponse.StatusCode != QueryMessage.Status.Success)
        {
            _ = WeakReferenceMessenger.Default.Send(new AlertDisplayModel
            {
                AllowClose = false,
                AlertStyle = Radzen.AlertStyle.Warning,
                Variant = Radzen.Variant.Filled,
                Message = appResponse.Message
            });
            Functions.ShowLoader(false);
            return;
        }

        // This sync is not awaited, so the success alert and SetUp run without waiting for it.
        Sync.SynchroniseLocalModerationExam().SafeFireAndForget();
        _ = WeakReferenceMessenger.Default.Send(new AlertDisplayModel
        {
            AllowClose = false,
            AlertStyle = Radzen.AlertStyle.Success,
            Variant = Radzen.Variant.Filled,
            Message = "Examination pushed for moderation"
        });
        await SetUp();
        Functions.ShowLoader(false);
        // InvokeAsync makes sure the re-render runs on the component's dispatcher after the
        // awaited work.
        await InvokeAsync(StateHasChanged);
    }

    #endregion
}
