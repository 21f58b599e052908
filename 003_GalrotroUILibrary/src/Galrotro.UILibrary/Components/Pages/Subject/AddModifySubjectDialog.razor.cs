/*
 * A routed, authorized Blazor dialog that adds a subject or edits one, chosen by the route Id,
 * where SubjectId.Empty means add. OnInitializedAsync fills the form from the local subject store
 * when the Id matches a record, switches the labels to modify mode, loads the license's
 * departments and then sets _isVisible. CreateModifySubject checks the inputs, closes the modal,
 * writes the record locally, starts a background subject sync and broadcasts success through
 * WeakReferenceMessenger.
 */
using AsyncAwaitBestPractices;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using static CommonLibrary.Models.SubjectModel;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Models;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Subject;

[Authorize]
[Route("/Dialogs/AddModifySubject/{Id}")]
public partial class AddModifySubjectDialog
{
    [Parameter] public SubjectId Id { get; set; }
    [Inject] private UserLocalData SessionVariables { get; set; }
    [Inject] private IClientServerSynchronise Sync { get; set; }
    [Inject] private ILocalDataAccess<DepartmentModel> DeptDb { get; set; }
    [Inject] private ILocalDataAccess<SubjectModel> SubjectDb { get; set; }
    /// <summary>
    /// Starts as the default value, which CreateModifySubject treats as no department chosen until
    /// the user picks one or an edit fills it in.
    /// </summary>
    private DepartmentId _departmentId;
    private Category _category;
    private List<DepartmentModel> _allDepts = [];
    private readonly IEnumerable<Category> _subjectCategories = Enum.GetValues<Category>().Where(p => p != default).ToList();
    private string _title = string.Empty;
    private string _subjectName = string.Empty;
    private string _buttonText = string.Empty;
    private string _iconText = string.Empty;
    /// <summary>
    /// Set to true only after OnInitializedAsync has finished loading.
    /// </summary>
    private bool _isVisible; 

    #region API Calls
    async Task CreateModifySubject()
    {
        // The name, department and category checks run in that order; the first one that fails
        // shows an alert and returns before the modal is closed.
        if (string.IsNullOrWhiteSpace(_subjectName))
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Empty Name",
                Message = "Subject name cannot be empty",
                OkText = "Ok"
            });
            return;
        }

        if (_departmentId == DepartmentId.Empty)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Empty Department",
                Message = "Kindly select department",
                OkText = "Ok"
            });
            return;
        }

        if (_category == default)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Empty Category",
                Message = "Kindly select Subject Category",
                OkText = "Ok"
            });
            return;
        }

        // The modal closes before the write, so a later failure shows up as an alert after the
        // dialog is gone.
        WeakReferenceMessenger.Default.Send(new ModalModel { Close = true });

        SubjectModel? updateSubjectRes;

        if (Id != SubjectId.Empty)
        {
            // The record is read again here instead of reusing the form values, so fields the
            // dialog does not edit are kept by the with copy below.
            var selectedItem = await SubjectDb.SelectOne(p => p.Id == Id);
            if (selectedItem == null)
            {
                WeakReferenceMessenger.Default.Send(new AlertDisplayModel
                {
                    AllowClose = false,
                    AlertStyle = Radzen.AlertStyle.Info,
                    Variant = Radzen.Variant.Filled,
                    Message = "Error getting subject details"
                });
                return;
            }
            // Copies the stored record and replaces only the edited fields; LastModified is reset
            // to default in both branches.
            updateSubjectRes = selectedItem with
            {
                SubjectName = _subjectName,
                DepartmentId = _departmentId,
                SubjectCategory = _category,
                LastModified = default
            };
        }
        else
        {
            updateSubjectRes = new SubjectModel
            {
                Id = SubjectId.New(),
                LicenseId = SessionVariables.LicenseId,
                SubjectName = _subjectName,
                DepartmentId = _departmentId,
                SubjectCategory = _category,
                LastModified = default
            };
        }
        // Update is called for both a new subject and a changed one.
        await SubjectDb.Update(updateSubjectRes);
        // The sync is not awaited, so this method finishes without waiting for it to complete.
        Sync.SynchroniseSubject().SafeFireAndForget();
        WeakReferenceMessenger.Default.Send(new SuccessfulActionModel { IsActionSuccessful = true });

        WeakReferenceMessenger.Default.Send(new AlertDisplayModel
        {
            Message = $"Subject {(Id == SubjectId.Empty ? "Added" : "Modified")}",
            AllowClose = true,
            AlertStyle = Radzen.AlertStyle.Success,
            Variant = Radzen.Variant.Filled
        });
    }
    #endregion

    protected override async Task OnInitializedAsync()
    {
        _iconText = "add_circle_outline";
        _buttonText = "Create";
        _title = "Add Subject";

        if (Id != SubjectId.Empty)
        {
            var selectedItem = await SubjectDb.SelectOne(p => p.Id == Id);
            if (selectedItem != null)
            {
                _subjectName = selectedItem.SubjectName;
                _departmentId = selectedItem.DepartmentId;
                _category = selectedItem.SubjectCategory;

                _iconText = "edit";
                _buttonText = "Modify";
                _title = "Modify Subject";
            }
        }

        // Only departments of the session's license are listed, sorted by name and copied into a
        // list.
        _allDepts = [.. (await DeptDb.Select(p => p.LicenseId == SessionVariables.LicenseId)).OrderBy(p => p.DepartmentName)];
        _isVisible = true;
    }
}
