/*
 * Handles the right-click menu on a student row of a data grid, and the reload after a successful
 * save. RowContextMenu finds the student's assigned-subject record in _assignedClassSubjectsList.
 * It then opens a menu with Edit and, when subjects exist, Delete, and passes the choice to a
 * nested handler. Delete asks for confirmation and calls the server; on success it removes the
 * local record, starts a background sync and sends a SuccessfulActionModel. OnSave takes that
 * message type, then closes the dialog, reloads the class's records from the local store and
 * re-renders.
 */
using AsyncAwaitBestPractices;
using Galrotro.UILibrary.Processors;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Radzen;

namespace Galrotro.UILibrary.Components.Pages.Student
{
    #region AssignStudentSubject

    public partial class AssignStudentSubject : ComponentBase
    {
        // This method is called when a row is right-clicked
        async Task RowContextMenu(DataGridCellMouseEventArgs<StudentDetailsModel> args)
        {
            // Prevent the context menu from opening automatically
            ContextMenuService.Close();

            // Only the first record with this student's Id is used. A student with no record gets
            // no menu, because everything below is inside the null check.
            var studentSubject = _assignedClassSubjectsList.FirstOrDefault(p => p.StudentId == args.Data.Id);
            if(studentSubject != null)
            {
                // Edit (value 1) is always offered. These int values are what the switch in
                // OnSelected unboxes, so they must stay int.
                var options = new List<Radzen.ContextMenuItem>
                {
                    new Radzen.ContextMenuItem
                    {
                        Text = "Edit Student Subject",
                        Value = 1,
                        Icon = "edit",
                    }

                };

                // Delete (value 2) is added only when the record holds at least one subject, so an
                // empty SubjectList gives a one-item menu.
                if (studentSubject.SubjectList.Count > 0) { options.Add(new Radzen.ContextMenuItem() { Text = "Delete Student Subject", Value = 2, Icon = "person_remove" }); }

                Action<MenuItemEventArgs> Selected(StudentDetailsModel data)
                {
                    async Task OnSelected(MenuItemEventArgs e)
                    {
                        ContextMenuService.Close();

                        // The record is looked up again at click time, because OnSave can replace
                        // _assignedClassSubjectsList while the menu is open. A missing record ends
                        // the click quietly.
                        var studentSubject = _assignedClassSubjectsList.FirstOrDefault(p => p.StudentId == data.Id);

                        if (studentSubject == null) return;

                        // The cast unboxes the item's Value, so it throws if an item is ever given
                        // a non-int value.
                        switch ((int)e.Value)
                        {
                            //Case 2, Delete
                            case 2:
                                // The name is HTML-encoded before it goes inside the <b> markup,
                                // so a < or & in a name shows as text. Any answer other than true
                                // (No, Esc, overlay click, close) stops here.
                                if (await DialogService.Confirm(GetRf.Rf("Do you wish to delete <b>" + System.Net.WebUtility.HtmlEncode(CommonLibrary.Processor.FullnameExtension.Fullname(data)) + "</b> Assigned Subjects?"), "Delete Student Subject", new ConfirmOptions()
                                {
                                    Resizable = false,
                                    Draggable = false,
                                    CloseDialogOnEsc = true,
                                    CloseDialogOnOverlayClick = true,
                                    ShowClose = true,
                                    ShowTitle = true,
                                    CancelButtonText = "No",
                                    OkButtonText = "Delete"
                                }) != true) return;

                                //Create a timer for 2 minutes
                                var cts = new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;

                                //Show Loader
                                Functions.ShowLoader(true);
                                //Confirm Deletion
                                var delete = await HttpClient.HttpClientDelete<QueryMessage, StudentSubjectId>(studentSubject.Id, "Student", "DeleteStudentSubjects", cts);
                                // A null result is treated as failure to reach the server.
                                if (delete == null)
                                {
                                    #region *****Fail to Connect*****
                                    ////Display notification
                                    WeakReferenceMessenger.Default.Send(new NotificationMessage()
                                    {
                                        Summary = "Delete Psychomotor",
                                        Detail = "Error connecting to server",
                                        Severity = NotificationSeverity.Error,
                                        CloseOnClick = true,
                                        Duration = 4000
                                    });

                                    #endregion****Fail to Connect****
                                }
                                else if (delete.StatusCode == QueryMessage.Status.Success || delete.StatusCode == QueryMessage.Status.AlreadyExists)
                                {

                                    ////Synchronise local Data
                                    await StudentSubjectDb.Delete(p => p.Id == studentSubject.Id);
                                    // Success and AlreadyExists both count as done. The local copy
                                    // is removed first, then the sync starts without being
                                    // awaited.
                                    Sync.SynchroniseStudentSubject().SafeFireAndForget();
                                    // This is the message type OnSave takes; OnSave acts only when
                                    // IsActionSuccessful is true and _classTeacher is set.
                                    WeakReferenceMessenger.Default.Send(new SuccessfulActionModel { IsActionSuccessful = true });

                                    //Display notification
                                    WeakReferenceMessenger.Default.Send(new NotificationMessage()
                                    {
                                        Summary = "Delete Psychomotor",
                                        Detail = delete.Message,
                                        Severity = NotificationSeverity.Success,
                                        CloseOnClick = true,
                                        Duration = 4000
                                    });
                                    //Refresh page
                                    await InvokeAsync(StateHasChanged);
                                }
                                else
                                {
                                    //Show Notification
                                    WeakReferenceMessenger.Default.Send(new NotificationMessage()
                                    {
                                        Summary = "Delete Psychomotor",
                                        Detail = delete.Message,
                                        Severity = NotificationSeverity.Warning,
                                        CloseOnClick = true,
                                        Duration = 4000
                                    });
                                }

                                // All three result branches reach this line, so the loader is
                                // hidden after each of them.
                                Functions.ShowLoader(false);
                                break;

                            //Edit
                            case 1:
                                //Display Edit Student Subject
                                _selectedStudent = studentSubject.StudentId;
                                await StudentSelected(_selectedStudent);
                                break;
                        }
                    }

                    // The menu service expects a synchronous Action, so the async handler is
                    // started with SafeFireAndForget and not awaited.
                    return args => OnSelected(args).SafeFireAndForget();
                }

                //Display Context Menu
                ContextMenuService.Open(args, options, Selected(args.Data));
            }

        }

        //Load Subject based on current selected Student

        #region **************Students Subject class*************

        private async void OnSave(object sender, SuccessfulActionModel result)
        {
            // The administrator's view has no class of its own to reload (and reads none).
            if (!result.IsActionSuccessful || _classTeacher is null) return;

            //Close Dialog
            DialogService.Close();

            //Sync Data
            Sync.SynchroniseStudentSubject().SafeFireAndForget();

            //Reload Assigned Subjects
            var studentSubject = await StudentSubjectDb.Select(p => p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId && p.ClassId == _classTeacher.ClassId, 0, 5000, null, false, "OnInitializedAsync", "D:\\AllProgram\\GalrotroSchoolManagement\\Galrotro.UILibrary\\Components\\Pages\\Student\\AssignStudentSubject.razor", 111);

            // OnSave first loads the records for the current session, term and class teacher's
            // ClassId. This filter then keeps only records whose StudentId is in
            // _allClassStudents, so a record for a student no longer in the class is dropped.
            // LoadAssignedSubjects and the re-render run after it and see the filtered list.
            _assignedClassSubjectsList = studentSubject.Where(p => _allClassStudents.Exists(q => q.Id == p.StudentId)).ToList();

            //Reload Assigned Subjects
            await LoadAssignedSubjects();
            //Invoke StateHasChanged
            await InvokeAsync(StateHasChanged);
        }
        #endregion
    }
    #endregion
}
