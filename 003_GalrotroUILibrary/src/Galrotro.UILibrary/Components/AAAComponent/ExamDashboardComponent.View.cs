/*
 * Opens a dialog showing one examination's questions for the question type picked from a split
 * button. The exam record is looked up by id first. The dialog opens only when that record exists
 * and the item's value names a QuestionType, and it receives the id and type as parameters. After
 * the dialog closes, SetUp runs again when the current user is a moderator.
 */
using Galrotro.UILibrary.Components.Dialogs;
using CommonLibrary;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Models;

namespace Galrotro.UILibrary.Components.AAAComponent
{
    public partial class ExamDashboardComponent : ComponentBase
    {

        private async Task ViewExamination(ExamId examId, RadzenSplitButtonItem splitButton)
        {
            // With no split-button item there is no question type to show, so the method returns
            // before touching the database.
            if (splitButton != null)
            {
                var result = await ExamModerateDb.SelectOne(p => p.Id == examId);
                // TryParse matches the item's string value against QuestionType names or numeric
                // values; an unknown value or a missing exam ends the method with no dialog and no
                // message.
                if (result != null && Enum.TryParse(splitButton.Value, out QuestionType Type))
                {
                    dynamic? Value = await DialogService.OpenAsync<ViewOrModerateExamQuestion>($"View {result.ExaminationType.DisplayName()}",
                                            new Dictionary<string, object>()
                                            {
                                                { "ExamId", examId },
                                                { "Type", Type }
                                            },
                                                new DialogOptions()
                                                {
                                                    Resizable = false,
                                                    Draggable = false,
                                                    CloseDialogOnEsc = true,
                                                    CloseDialogOnOverlayClick = true,
                                                    ShowClose = true,
                                                    ShowTitle = true,
                                                    Width = "80%"
                                                });

                    // A null, true or false dialog result leads a moderator back through SetUp;
                    // for other users nothing further runs after the dialog closes.
                    if ((Value == null || Value == false || Value == true) && this.IsModerator)
                    {
                        await SetUp();
                    }

                }
            }
        }
    }
}
