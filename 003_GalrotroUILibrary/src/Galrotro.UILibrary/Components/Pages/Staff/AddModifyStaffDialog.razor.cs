/*
 * Backs a routed staff dialog that either creates a staff record or edits an existing one, chosen
 * by whether the route Id is empty. OnInitializedAsync fills the form model from the local store
 * for an edit, and AddModify validates that model, then inserts or updates the record. Validation
 * failures and results go out as messenger messages rather than return values. A successful save
 * starts a background staff sync when the session reports internet access.
 */
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Processors;
using static CommonLibrary.Models.UserDetailsModel;
using static CommonLibrary.Models.StaffModel;
using CommunityToolkit.Mvvm.Messaging;
using Radzen;
using AsyncAwaitBestPractices;
using System.Globalization;

namespace Galrotro.UILibrary.Components.Pages.Staff;

[Authorize]
[Route("/Staff/AddModify/{Id}")]
public partial class AddModifyStaffDialog
{
    [Inject] private ILocalDataAccess<StaffModel> StaffDb { get; set; } = default!;
    [Inject] private UserLocalData SessionVariables { get; set; } = default!;
    [Inject] private IClientServerSynchronise Sync { get; set; } = default!;
    [Inject] private DialogService DialogService { get; set; } = default!;
    [Parameter] public UserId Id { get; set; }
    private string _title = string.Empty;
    private bool _isVisible;
    /// <summary>
    /// Form state bound to the dialog; it is replaced on load and reset to blank after each
    /// successful save.
    /// </summary>
    private AddModifyStaffModel _addModify = new();
    /// <summary>
    /// Uses the culture current when the component is created for the title-casing of names.
    /// </summary>
    private readonly TextInfo _txt = CultureInfo.CurrentCulture.TextInfo;

    protected override async Task OnInitializedAsync()
    {
        // A non-empty Id means edit mode. If no record matches, the title stays empty and the form
        // stays blank, but the dialog is still shown.
        if(Id != UserId.Empty)
        {
            var currentStaff = await StaffDb.SelectOne(p => p.Id == Id);
            if(currentStaff != null)
            {
                _addModify = new()
                {
                    Surname = currentStaff.Lastname,
                    Firstname = currentStaff.Firstname,
                    Othernames = !string.IsNullOrWhiteSpace(currentStaff.Othernames) ? currentStaff.Othernames : "",
                    Gender = currentStaff.Gender,
                    Email = currentStaff.Email,
                    Telephone = currentStaff.Telephone,
                    Category = currentStaff.Category
                };
                _title = "Modify Staff Details";
            }
        }
        else
        {
            _title = "Add Staff";
            _addModify = new();
        }
        // Set after loading so the form renders with the loaded values rather than the blank
        // model.
        _isVisible = true;
    }

    /// <summary>
    /// Each failed check sends an alert and returns before any store access, so nothing is written
    /// on invalid input.
    /// </summary>
    private async Task AddModify()
    {
        if ((string.IsNullOrWhiteSpace(_addModify.Surname)) || (string.IsNullOrWhiteSpace(_addModify.Firstname)))
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel()
            {
                Title = "Empty Name",
                Message = "Surname or Firstname cannot be empty",
                OkText = "Ok"
            });
            return;
        }
        if(_addModify.Gender is Sex.None)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel()
            {
                Title = "Gender",
                Message = "Select Gender",
                OkText = "Ok"
            });
            return;
        }
        // The new record gets a fresh Id and registration time, is marked active, and belongs to
        // the session's license.
        if(Id == UserId.Empty)
        {
            var staff = new StaffModel()
            {
                Id = UserId.New(),
                Lastname = _txt.ToTitleCase(_addModify.Surname.ToLowerInvariant()),
                Firstname = _txt.ToTitleCase(_addModify.Firstname.ToLowerInvariant()),
                Othernames = _txt.ToTitleCase(_addModify.Othernames.ToLowerInvariant()),
                Gender = _addModify.Gender,
                Email = _addModify.Email.ToLowerInvariant(),
                Telephone = _addModify.Telephone,
                Category = _addModify.Category,
                LicenseId = SessionVariables.LicenseId,
                RegistrationDate = DateTime.UtcNow,
                IsAccountActive = true,
                LastModified = new()
            };
            var staffExist = await StaffDb.SelectOne(p => p.Email == staff.Email);
            if(staffExist is not null)
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel()
                {
                    Title = "Record Exist",
                    Message = "Staff with this Email exist",
                    OkText = "Ok"
                });
                return;
            }
            await StaffDb.Insert(staff);
        }
        else
        {
            // The record is fetched again at save time, so any fields not on the form keep their
            // stored values.
            var currentStaff = await StaffDb.SelectOne(p => p.Id == Id);
            if (currentStaff is null)
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel()
                {
                    Title = "Not Found",
                    Message = "Cannot get staff details",
                    OkText = "Ok"
                });
                return;
            }
            // The with-expression copies the stored record, so Id, RegistrationDate and
            // IsAccountActive carry over. Names are title-cased without lowercasing, so an
            // all-uppercase word such as "SMITH" is kept as entered.
            var updateStaff = currentStaff with
            {
                Email = _addModify.Email.ToLowerInvariant(),
                Lastname = _txt.ToTitleCase(_addModify.Surname),
                Firstname = _txt.ToTitleCase(_addModify.Firstname),
                Gender = _addModify.Gender,
                Othernames = _txt.ToTitleCase(_addModify.Othernames),
                Telephone = _addModify.Telephone,
                Category = _addModify.Category,
                LicenseId = SessionVariables.LicenseId,
                LastModified = new()
            };
            await StaffDb.Update(updateStaff);
        }
        // The sync is not awaited; SafeFireAndForget lets the dialog continue while it runs.
        if(SessionVariables.IsInternetAvailable)
            Sync.SynchroniseStaff().SafeFireAndForget();

        WeakReferenceMessenger.Default.Send(new SuccessfulActionModel()
        {
            IsActionSuccessful = true
        });
        // Clears the form so that, in add mode, the still-open dialog is ready for another entry.
        _addModify = new();
        // Id still holds its route value, so it decides both the wording and whether the password
        // note is added. Duration is in milliseconds, so the notification shows for four seconds.
        WeakReferenceMessenger.Default.Send(new NotificationMessage()
        {
            Summary = Id != UserId.Empty ? "Staff Modification" : "Add Staff",
            Detail = $"Staff {(Id != UserId.Empty ? "Modified" : "Added")} successfully. {(Id == UserId.Empty ? "Password is sent to the Email Address" : "")}",
            Severity = NotificationSeverity.Success,
            CloseOnClick = true,
            Duration = 4000
        });
        
        // Only the edit dialog closes itself; in add mode the dialog stays open for further
        // entries.
        if(Id != UserId.Empty)
            DialogService.Close();
    }

    public class GenderDisplay
    {
        public Sex Gender { get; set; }
        public string Name { get; set; } = string.Empty;
    }
    public class CategoryDisplay
    {
        public UserCategory Category { get; set; }
        public string Name { get; set; } = string.Empty;
    }

    /// <summary>
    /// Holds the dialog's input. Strings default to empty so the trimming and casing calls in
    /// AddModify get a non-null value when a field is left untouched.
    /// </summary>
    public class AddModifyStaffModel
    {
        public string Firstname { get; set; } = string.Empty;
        public string Surname { get; set; } = string.Empty;
        public string Othernames { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string Telephone { get; set; } = string.Empty;
        public Sex Gender { get; set; }
        public UserCategory Category { get; set; }
    }
}
