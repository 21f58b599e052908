/*
 * Lets a user set which subjects a student takes in the current session and term. StudentSelected
 * loads any saved record and splits subjects into selected and still available ones, filtered by
 * the class type. Save writes the selection back, starts a background sync, broadcasts success
 * messages and clears the selected student. Both methods share `_selectedStudent`, `_class` and
 * `SessionVariables`.
 */
using AsyncAwaitBestPractices;
using BootstrapBlazor.Components;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using UIApplicationLayer.DataAccess;

using SchoolClassesModel = CommonLibrary.Models.SchoolClassesModel;
using UserModel = CommonLibrary.Models.UserModel;
using UserType = CommonLibrary.Models.UserModel.UserType;
using UserLocalData = CommonLibrary.Processor.UserLocalData;

namespace Galrotro.UILibrary.Components.Pages.Student
{
    [Authorize]
    public partial class AssignStudentSubject : ComponentBase
    {
        private async Task StudentSelected(StudentId studentId)
        {
            // The record is matched on the `_selectedStudent` field plus the current session and
            // term; null means nothing has been saved yet.
            StudentSubjectModel? studentSubject =
                await StudentSubjectDb.SelectOne(p => p.StudentId == _selectedStudent && p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId, nameof(StudentSelected));

            // With no saved record the selection starts empty.
            SelectedStudentSubjects = studentSubject == null ? new List<SubjectId>() : studentSubject.SubjectList;

            // Subjects tagged Both are always offered, plus those matching the class type; for
            // example, a Primary class gets Both and Primary subjects but not Nursery ones. Any
            // other class type gets only Both.
            var subjects = _class.ClassType switch
            {
                SchoolClassesModel.ClassTypeEnum.Nursery => _subjects.Where(p => p.SubjectCategory is SubjectModel.Category.Both or SubjectModel.Category.Nursery),
                SchoolClassesModel.ClassTypeEnum.Primary => _subjects.Where(p => p.SubjectCategory is SubjectModel.Category.Both or SubjectModel.Category.Primary),
                SchoolClassesModel.ClassTypeEnum.OLevel => _subjects.Where(p => p.SubjectCategory is SubjectModel.Category.Both or SubjectModel.Category.OLevel),
                SchoolClassesModel.ClassTypeEnum.ALevel => _subjects.Where(p => p.SubjectCategory is SubjectModel.Category.Both or SubjectModel.Category.ALevel),
                SchoolClassesModel.ClassTypeEnum.CollegeDegree => _subjects.Where(p => p.SubjectCategory is SubjectModel.Category.Both or SubjectModel.Category.CollegeDegree),
                var _ => _subjects.Where(p => p.SubjectCategory is SubjectModel.Category.Both)
            };

            // Subjects already in the saved list are left out of the available set.
            AvailableSubject = studentSubject != null ? subjects.Where(p => !studentSubject.SubjectList.Contains(p.Id)).Select(p => p.Id) : subjects.Select(p => p.Id);

            // Re-renders through the component's dispatcher.
            await InvokeAsync(StateHasChanged);
        }

        private async Task Save()
        {
            // Reads the stored record again instead of reusing the one loaded on selection.
            StudentSubjectModel? studentSubject =
                await StudentSubjectDb.SelectOne(p => p.StudentId == _selectedStudent && p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId, nameof(Save));
            if (studentSubject == null)
            {

                // A new record takes its arm from the class teacher and a fresh id.
                studentSubject = new()
                {
                    Id = StudentSubjectId.New(),
                    LicenseId = SessionVariables.LicenseId,
                    TermId = SessionVariables.TermId,
                    SessionId = SessionVariables.SessionId,
                    ClassId = _class.Id,
                    ArmId = _classTeacher.ClassArmId,
                    StudentId = _selectedStudent

                };
            }

            // `with` copies the record, storing a snapshot of the selection and resetting
            // LastModified to its default.
            StudentSubjectModel studentSubject1 = studentSubject with
            {
                SubjectList = SelectedStudentSubjects.ToList(),
                LastModified = default
            };

            await StudentSubjectDb.Update(studentSubject1, nameof(Save));
            // Sync is not awaited; SafeFireAndForget keeps its exceptions from reaching Save.
            Sync.SynchroniseStudentSubject().SafeFireAndForget();
            WeakReferenceMessenger.Default.Send(new SuccessfulActionModel { IsActionSuccessful = true });
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = Radzen.AlertStyle.Success, Variant = Radzen.Variant.Filled, Message = "Student Subjects Updated" });
            // Clearing the student resets the page for the next pick.
            _selectedStudent = StudentId.Empty;
            await InvokeAsync(StateHasChanged);
        }
    }
}
