/*
 * Builds the bodies of the exam dashboard's dialogs as render fragments, and handles two exam
 * actions. SetExamDialogBody and ExportPasswordDialogContent both end with the button row from
 * AddDialogButtons. Its Close and confirm buttons close the dialog with false or true, and that
 * value is the result the code that opened the dialog receives. AddQuestion goes to the
 * add-question page for an exam that can still be edited. ClearExamQns asks for confirmation,
 * empties one question list of an exam, saves it, and reloads the dashboard through SetUp.
 */
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection.Metadata;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using UIApplicationLayer;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Models;


namespace Galrotro.UILibrary.Components.AAAComponent;

[Authorize]
public partial class ExamDashboardComponent : ComponentBase
{
    /// <summary>
    /// The caller's card content comes first at sequence 0. The buttons take sequence 2 because
    /// opening the card and adding its ChildContent attribute use 0 and 1.
    /// </summary>
    private RenderFragment SetExamDialogBody(DialogService ds, RenderFragment cardContent) => builder =>
    {
        builder.OpenComponent<RadzenCard>(0);
        builder.AddAttribute(1, "ChildContent", cardContent);
        builder.CloseComponent();
        AddDialogButtons(builder, 2, ds, "Set Exam");
    };

    /// <summary>
    /// The password field is bound both ways to _encryptExamPassword: Value shows it, ValueChanged
    /// stores each edit, and ValueExpression names it. After the dialog closes, the typed password
    /// is left in that field.
    /// </summary>
    private RenderFragment ExportPasswordDialogContent(DialogService ds) => builder =>
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddComponentParameter(1, "Gap", "1.5rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<RadzenCard>(0);
            stack.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<RadzenText>(0);
                card.AddComponentParameter(1, "TextStyle", TextStyle.Subtitle2);
                card.AddComponentParameter(2, "TagName", TagName.H3);
                card.AddComponentParameter(3, "Text", "Protection Password");
                card.CloseComponent();
                card.OpenComponent<RadzenPassword>(4);
                card.AddComponentParameter(5, "Placeholder", "Enter Encryption Password");
                card.AddAttribute(6, "class", "form-control");
                card.AddComponentParameter(7, "AutoComplete", "false");
                card.AddComponentParameter(8, "Value", _encryptExamPassword);
                card.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _encryptExamPassword = value));
                card.AddComponentParameter(10, "ValueExpression", (Expression<Func<string>>)(() => _encryptExamPassword));
                card.CloseComponent();
            }));
            stack.CloseComponent();
            // Sequence 2 follows the card at 0 in this inner stack builder, and the region inside
            // AddDialogButtons keeps its own numbers apart.
            AddDialogButtons(stack, 2, ds, "Export");
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Everything is wrapped in one region at the caller's sequence, so the inner numbers 0 to 13
    /// restart and cannot collide with the caller's numbers. Close passes false to ds.Close and the
    /// confirm button passes true.
    /// </summary>
    private void AddDialogButtons(RenderTreeBuilder builder, int sequence, DialogService ds, string confirmText)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-6 text-start");
        builder.OpenComponent<RadzenButton>(4);
        builder.AddComponentParameter(5, "Text", "Close");
        builder.AddComponentParameter(6, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ds.Close(false)));
        builder.AddComponentParameter(7, "ButtonStyle", ButtonStyle.Light);
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "col-6 text-end");
        builder.OpenComponent<RadzenButton>(10);
        builder.AddComponentParameter(11, "Text", confirmText);
        builder.AddComponentParameter(12, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ds.Close(true)));
        builder.AddComponentParameter(13, "Icon", "enhanced_encryption");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Navigation happens only when the exam exists, is not yet sent for moderation, and the chosen
    /// item's Value parses as a QuestionType name. The type goes into the path as its integer
    /// value.
    /// </summary>
    private async Task AddQuestion(ExamId examId, RadzenSplitButtonItem splitButton)
    {
        if (splitButton is null)
        {
            return;
        }

        var exam = await ExamModerateDb.SelectOne(p => p.Id == examId);
        if (exam is not null && !exam.IsSentForModeration && Enum.TryParse<QuestionType>(splitButton.Value, out var questionType))
        {
            NavManager.NavigateTo($"Examination/AddQuestion/{examId.Value}/{(int)questionType}");
        }
    }

    private async Task ClearExamQns(ExamId examId, bool objective)
    {
        var exam = await ExamModerateDb.SelectOne(p => p.Id == examId);
        if (exam == null)
        {
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel { Message = "Error getting Examination" });
            return;
        }

        var questionKind = objective ? "Objective" : "Theory";
        var confirmed = await DialogService.Confirm(
            $"Do you wish to Clear {exam.ExaminationName} Examination {questionKind} Questions?",
            $"Clear {exam.ExaminationType.DisplayName()} {questionKind} Questions",
            new ConfirmOptions
            {
                Resizable = false,
                Draggable = false,
                CloseDialogOnEsc = true,
                CloseDialogOnOverlayClick = true,
                ShowClose = true,
                ShowTitle = true,
                CancelButtonText = "No",
                OkButtonText = "Clear"
            });
        // Confirm yields null when the dialog is dismissed by Esc, by the overlay or by the close
        // button. GetValueOrDefault turns that into false, so only the Clear button lets the
        // method go on.
        if (!confirmed.GetValueOrDefault())
        {
            return;
        }

        // The record copy replaces only the chosen list with an empty one; the other question list
        // and every other field are kept.
        exam = objective
            ? exam with { ObjectiveQuestions = [] }
            : exam with { TheoryQuestions = [] };

        await ExamModerateDb.Update(exam);
        // The stored exam is reloaded through SetUp and the view is redrawn, so the dashboard
        // shows the emptied list.
        await SetUp();
        await InvokeAsync(StateHasChanged);
    }
}
