/*
 * Loads the data for assigning subjects to students. LoadAdminInterface starts a background sync
 * without awaiting it, then reads this session and term's student-subject rows and the students
 * they name, sorted by surname and then first name. LoadAssignedSubjects filters those loaded
 * lists, so it needs LoadAdminInterface to have run first.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using BootstrapBlazor.Components;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations;
using AsyncAwaitBestPractices;
using UIApplicationLayer.DataAccess;
using CommonLibrary.Models;
using CommonLibrary.Processor;

namespace Galrotro.UILibrary.Components.Pages.Student
{
    [Authorize]
    public partial class AssignStudentSubject : ComponentBase
    {
        /// <summary>
        /// The sync is not awaited, so the reads below may run before it finishes.
        /// </summary>
        async Task LoadAdminInterface()
        {
            //Need to synchronize central data store with local database
            //This calls the data sync method
            Sync.SynchroniseStudentSubject().SafeFireAndForget();

            //Load assignned class subject
            _assignedClassSubjectsList = await StudentSubjectDb.Select(p =>
                p.SessionId == SessionVariables.SessionId
                && p.TermId == SessionVariables.TermId, 0, 5000);

            //Load students with assigned subjects
            _allClassStudents = (await StudentDb.Select(p =>
                _assignedClassSubjectsList.Select(a => a.StudentId)
                .Any(q => q == p.Id), 0, 5000)).OrderBy(p => p.Surname).ThenBy(p => p.Firstname).ToList();

            _isVisible = true;
        }

        async Task LoadAssignedSubjects()
        {
            // With no class teacher, both lists keep their earlier values.
            if (_classTeacher is not null)
            {
                //Generate Assigned subject and student to class assigned to
                _assignedClassStudents = _allClassStudents.Where(p =>
                    _assignedClassSubjectsList.Any(q => q.StudentId == p.Id)).ToList();

                // Drops class-arm students already in _assignedClassStudents, leaving only
                // students without subject rows this term.
                _classStudents = (await StudentDb.Select(p =>
                    p.CurrentClassId == _classTeacher.ClassId
                    && p.ClassArmId == _classTeacher.ClassArmId, 0, 5000)).Where(p => _assignedClassStudents.Exists(q => q.Id == p.Id) == false).OrderBy(p => p.Surname).ThenBy(p => p.Firstname).ToList();
            }
        }
    }
}
