/*
 * Exports one examination as a PDF, protected by a password the user types in. The handler reads
 * the question type from the clicked split-button item and loads the examination from the local
 * moderation store. It checks that theory instructions are present, then opens a hand-built Radzen
 * dialog that writes the password into the shared `_encryptExamPassword` field. The password is
 * checked by the server's `TestPassword` endpoint before `ExportExam` is posted, and the returned
 * filename is shown in a `PdfViewerComponent` dialog. Problems are reported as alerts through
 * `WeakReferenceMessenger`, and exceptions are logged to the database rather than rethrown.
 */
using System.Linq.Expressions;
using AsyncAwaitBestPractices;
using UIApplicationLayer.Models;
using Galrotro.UILibrary.Components.MiniComponent;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;

namespace Galrotro.UILibrary.Components.AAAComponent;

[Authorize]
partial class ExamDashboardComponent
{
    /// <summary>
    /// Runs in order: validate input, prompt for the password, test the password, export, preview.
    /// Each step can end the method early, either silently or with an alert, so later steps only
    /// run once the earlier ones have succeeded.
    /// </summary>
    private async Task ExportExaminationInBrainBuster(ExamId examId, RadzenSplitButtonItem splitButton)
    {
        try
        {
            // The item's `Value` must parse to a `QuestionType`. If the item is null or the text
            // is unknown, nothing happens and no alert is shown. For example, "BrainBuster" parses
            // to `QuestionType.BrainBuster`, which later makes the export route end in "true".
            if (splitButton is null || !Enum.TryParse(splitButton.Value, out QuestionType questionType)) return;
            // Fetches the single moderation record whose `Id` matches `examId`; a null result
            // means no match was found locally.
            ModerateExamModel examination = await ExamModerateDb.SelectOne(p => p.Id == examId, "ExportMainExam").ConfigureAwait(false);
            if (examination is null)
            {
                // Starts a moderation resynchronisation without awaiting it. The warning is sent
                // and the method returns straight away, without waiting for the sync to finish.
                Sync.SynchroniseModerationExamination().SafeFireAndForget();
                WeakReferenceMessenger.Default.Send(new AlertDisplayModel() { AllowClose = false, AlertStyle = AlertStyle.Warning, Variant = Variant.Filled, Message = "Error loading examination" });
                return;
            }
            // An empty theory list skips this check. Any theory question requires non-blank
            // instructions before export may continue.
            if (examination.TheoryQuestions.Count > 0 && string.IsNullOrWhiteSpace(examination.TheoryQuestionInstructions))
            {
                WeakReferenceMessenger.Default.Send(new AlertDisplayModel() { AllowClose = false, AlertStyle = AlertStyle.Warning, Variant = Variant.Filled, Message = "Instructions for Theory is not specified" });
                return;
            }
            // Cleared before the dialog opens, so a password from an earlier export is not
            // prefilled.
            _encryptExamPassword = string.Empty;
            // The dialog content is built directly with the render tree builder. The sequence
            // numbers 0 to 46 are fixed literals that Blazor uses for diffing, so they must stay
            // unique and must not be computed. `ds` is the dialog service handed to the fragment
            // and is used to close the dialog.
            var result = await DialogService.OpenAsync("Examination Protection Password", (ds) => builder =>
            {
                builder.OpenComponent<RadzenTemplateForm<string>>(0);
                // Gives the form the field's current value at render time; later typing reaches
                // the field only through `ValueChanged` below.
                builder.AddAttribute(1, "Data", _encryptExamPassword);
                builder.AddAttribute(2, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                {
                    formBuilder.OpenElement(3, "div");
                    formBuilder.AddAttribute(4, "class", "row justify-content-lg-center");
                    formBuilder.OpenElement(5, "div");
                    formBuilder.AddAttribute(6, "class", "col-xl-4");
                    formBuilder.OpenComponent<RadzenPanel>(7);
                    formBuilder.AddAttribute(8, "Style", "border-radius: var(--rz-border-radius)");
                    formBuilder.AddAttribute(9, "HeaderTemplate", (RenderFragment)(headerBuilder =>
                    {
                        headerBuilder.OpenComponent<RadzenText>(10);
                        headerBuilder.AddAttribute(11, "TextStyle", TextStyle.H6);
                        headerBuilder.AddAttribute(12, "TagName", TagName.H3);
                        headerBuilder.AddAttribute(13, "Style", "margin: 0; flex-grow: 1; color: var(--rz-primary)");
                        headerBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddMarkupContent(15, "<strong>Enter Password</strong>")));
                        headerBuilder.CloseComponent();
                    }));
                    formBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(bodyBuilder =>
                    {
                        bodyBuilder.OpenElement(17, "div");
                        bodyBuilder.AddAttribute(18, "class", "row w-100");
                        bodyBuilder.OpenElement(19, "div");
                        bodyBuilder.AddAttribute(20, "class", "col-12");
                        bodyBuilder.OpenComponent<RadzenFormField>(21);
                        bodyBuilder.AddAttribute(22, "Text", "Password");
                        bodyBuilder.AddAttribute(23, "Style", "width: 100%");
                        bodyBuilder.AddAttribute(24, "ChildContent", (RenderFragment)(fieldBuilder =>
                        {
                            fieldBuilder.OpenComponent<RadzenPassword>(25);
                            fieldBuilder.AddAttribute(26, "Name", "password");
                            fieldBuilder.AddAttribute(27, "Value", _encryptExamPassword);
                            // Each keystroke writes back to `_encryptExamPassword`. This field,
                            // not the dialog result, is what the code reads once the dialog
                            // closes.
                            fieldBuilder.AddAttribute(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _encryptExamPassword = value));
                            // The `ValueExpression` lets the form's `EditContext` identify the
                            // bound field for validation.
                            fieldBuilder.AddAttribute(29, "ValueExpression", (Expression<Func<string>>)(() => _encryptExamPassword));
                            fieldBuilder.AddAttribute(30, "AllowClear", true);
                            fieldBuilder.CloseComponent();
                        }));
                        bodyBuilder.AddAttribute(31, "Helper", (RenderFragment)(helperBuilder =>
                        {
                            helperBuilder.OpenComponent<RadzenRequiredValidator>(32);
                            // "password" must match the `Name` given to the `RadzenPassword`
                            // above, or the required validator will not attach to it.
                            helperBuilder.AddAttribute(33, "Component", "password");
                            helperBuilder.AddAttribute(34, "Text", "Password is required");
                            helperBuilder.AddAttribute(35, "Popup", true);
                            helperBuilder.CloseComponent();
                        }));
                        bodyBuilder.CloseComponent();
                        bodyBuilder.CloseElement();
                        bodyBuilder.CloseElement();
                        bodyBuilder.OpenElement(36, "div");
                        bodyBuilder.AddAttribute(37, "class", "row mt-3");
                        bodyBuilder.OpenElement(38, "div");
                        bodyBuilder.AddAttribute(39, "class", "col-12 d-grid");
                        bodyBuilder.OpenComponent<RadzenButton>(40);
                        bodyBuilder.AddAttribute(41, "ButtonType", ButtonType.Submit);
                        bodyBuilder.AddAttribute(42, "Text", "Submit");
                        bodyBuilder.AddAttribute(43, "ButtonStyle", ButtonStyle.Primary);
                        // Closes the dialog with `true`; this value becomes `result` in the
                        // awaited `OpenAsync` call.
                        bodyBuilder.AddAttribute(44, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ds.Close(true)));
                        bodyBuilder.CloseComponent();
                        bodyBuilder.CloseElement();
                        bodyBuilder.CloseElement();
                    }));
                    formBuilder.AddAttribute(45, "FooterTemplate", (RenderFragment)(footerBuilder =>
                        footerBuilder.AddMarkupContent(46, "<span style=\"color: var(--rz-primary)\"><em class=\"fab fa-first-order\" style=\"vertical-align: middle\"></em><strong>Galrotro School System</strong></span>")));
                    formBuilder.CloseComponent();
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();
                }));
                builder.CloseComponent();
            }, new DialogOptions
            {
                ShowClose = true, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = false, ShowTitle = true,
            }).ConfigureAwait(false);
            // Closing with the X or Esc yields null, and the pattern treats both null and false as
            // cancelled, so only the Submit path continues.
            bool isFormCompleted = result as bool? == true;
            if (!isFormCompleted) return;
            // Length is checked only after the dialog closes. For example, "abc12" (5 characters)
            // is rejected with an info alert, while "abc123" (6 characters) proceeds.
            if (_encryptExamPassword.Length < 6)
            {
                WeakReferenceMessenger.Default
                                      .Send(new AlertDisplayModel
                                      {
                                          AllowClose  = false,
                                          AlertStyle  = AlertStyle.Info,
                                          Variant     = Variant.Filled,
                                          Message     = "Encryption Password cannot be less than 6 characters",
                                      });
                return;
            }

            // From here on, each exit path through a failed check hides the loader again before
            // returning.
            Functions.ShowLoader(true);
            EncryptExamModel examModel = new EncryptExamModel
            {
                Password = _encryptExamPassword,
                ExamId = examination.Id,
            };
            // A single token with a ten-minute limit is shared by both server calls, so the test
            // and the export together must finish within that time.
            CancellationToken cancellationToken = new CancellationTokenSource(TimeSpan.FromMinutes(10)).Token;
            // The password is checked against the server before exporting. A null reply is treated
            // as a connection failure, and any non-success status is treated as a wrong password.
            QueryMessage resultMessage = await Client.HttpClientQuery<QueryMessage>(examModel, "Examination", "TestPassword", cancellationToken).ConfigureAwait(false);
            if (resultMessage == null)
            {
                WeakReferenceMessenger.Default.Send(new AlertDisplayModel { Message = "Error connecting to server" });
                Functions.ShowLoader(false);
                return;
            }
            if (resultMessage.StatusCode != QueryMessage.Status.Success)
            {
                WeakReferenceMessenger.Default.Send(new AlertDisplayModel { Message = "Examination Password is wrong" });
                Functions.ShowLoader(false);
                return;
            }

            // The route's last segment is "true" only for `BrainBuster` and "false" for every
            // other question type. The same model, holding the password and exam id, is posted
            // again.
            string filename = await Client.ExporterPostToFile(examModel, "ExportExam", $"ExportMainExam/{(questionType == QuestionType.BrainBuster ? "true" : "false")}", cancellationToken).ConfigureAwait(false);
            // A blank filename signals that the export produced no file; the alert names the
            // question type through `DisplayName()`.
            if (string.IsNullOrWhiteSpace(filename))
            {
                WeakReferenceMessenger.Default.Send(new AlertDisplayModel { Message = $"Error Exporting {questionType.DisplayName()} Examination" });
                Functions.ShowLoader(false);
                return;
            }
            Functions.ShowLoader(false);
            // The filename is passed as the viewer's `Filename` parameter. The preview dialog
            // ignores Esc and overlay clicks, so it can only be closed with its close button.
            await DialogService.OpenAsync<PdfViewerComponent>("Preview Pdf",
                                                              new Dictionary<string, object>
                                                              {
                                                                  { "Filename", filename },
                                                              },
                                                              new DialogOptions
                                                              {
                                                                  Resizable               = false, Draggable = true, CloseDialogOnOverlayClick = false, ShowClose = true, ShowTitle = true, CloseDialogOnEsc = false,
                                                                  Style = "width: 80%; height: 90%",
                                                              }).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Any exception from loading, the dialogs or the server calls ends here. It is logged
            // with this component's type name and is not rethrown to the caller.
            await Functions.LogErrorToDbAsync(ex, GetType().Name);
        }
    }
}
