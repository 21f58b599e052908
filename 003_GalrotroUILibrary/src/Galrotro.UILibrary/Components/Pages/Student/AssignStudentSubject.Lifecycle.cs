/*
 * Loads what the student-subject page needs on first initialization and subscribes it to save
 * messages. Subjects, arms and classes for the current license are read first. An admin then goes
 * to LoadAdminInterface, while a class teacher gets their class, its students and this session and
 * term's assignments before LoadAssignedSubjects runs. _isVisible is set at the end of each path.
 */
using AsyncAwaitBestPractices;
using BootstrapBlazor.Components;
using CommonLibrary.Enums;
using CommunityToolkit.Mvvm.Messaging;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using System;
using System.Linq;
using System.Threading.Tasks;
using UIApplicationLayer.DataAccess;

namespace Galrotro.UILibrary.Components.Pages.Student;

[Authorize]
public partial class AssignStudentSubject : ComponentBase, IDisposable
{
    // A page left behind stops hearing the saves of other pages (its OnSave closes the open dialog).
    public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);

    protected override async Task OnInitializedAsync()
    {
        // The check stops a second initialization from registering again, which
        // WeakReferenceMessenger rejects for the same recipient and message type.
        if (!WeakReferenceMessenger.Default.IsRegistered<SuccessfulActionModel>(this))
        {
            WeakReferenceMessenger.Default.Register<SuccessfulActionModel>(this, OnSave);
        }

        _subjects = await SubjectDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        // Subjects "Maths" and "Biology" give Biology's id first.
        _arrangedSubjectsIds = _subjects.OrderBy(p => p.SubjectName).Select(p => p.Id).ToList();
        _allClassesArm = await ArmDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        _classes = await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId);

        if (SessionVariables.UserId == SessionVariables.AdminId)
        {
            await LoadAdminInterface();
            _isVisible = true;
            return;
        }

        // This sync is not awaited, so the reads below may not yet include its results.
        Sync.SynchroniseStudentSubject().SafeFireAndForget();
        var classTeacher = await ClassTeacherDb.SelectOne(p => p.TeacherId == SessionVariables.UserId);

        // A user with no class-teacher record waits for that sync and sees the page with no
        // students loaded.
        if (classTeacher == null)
        {
            await Sync.SynchroniseClassTeacher();
            _isVisible = true;
            return;
        }

        _classTeacher = classTeacher;
        var currentClass = await ClassDb.SelectOne(p => p.Id == classTeacher.ClassId);

        if (currentClass != null)
        {
            _class = currentClass;
        }

        var students = await StudentDb.Select(p => p.CurrentClassId == _classTeacher.ClassId && 
                                                   p.ClassArmId == _classTeacher.ClassArmId);
        _allClassStudents = students.OrderBy(p => p.Surname).ThenBy(p => p.Firstname).ToList();
        var assignedSubjects = await StudentSubjectDb.Select(p => p.SessionId == SessionVariables.SessionId && 
                                                                  p.TermId == SessionVariables.TermId &&
                                                                  p.ClassId == _classTeacher.ClassId);
        // The query matched only the class, so assignments are narrowed to students of the
        // teacher's arm here.
        _assignedClassSubjectsList = assignedSubjects.Where(s => _allClassStudents.Any(p => p.Id == s.StudentId)).ToList();
        await LoadAssignedSubjects();
        _isVisible = true;
    }
}
