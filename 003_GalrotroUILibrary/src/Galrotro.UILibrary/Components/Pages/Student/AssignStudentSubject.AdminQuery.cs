/*
 * Lists students for an admin in the student subject assignment page, either by a name search or
 * by class, arm and subject filters. Both methods filter against _assignedClassSubjectsList, so
 * that list must be loaded before either runs. Each writes its sorted result to
 * _assignedClassStudents and then re-renders.
 */
using CommonLibrary.Models;
using CommonLibrary.Processor;
using UIApplicationLayer.DataAccess;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Galrotro.UILibrary.Components.Pages.Student;

[Authorize]
public partial class AssignStudentSubject : ComponentBase
{
    #region Query Filters

    private async Task SearchSubject(string search)
    {
        if (SelectedSubject != SubjectId.Empty)
        {
            SelectedSubject = SubjectId.Empty;
        }

        // A blank or whitespace search skips the query and reloads the full admin view through
        // LoadAdminInterface.
        if (string.IsNullOrWhiteSpace(search))
        {
            await LoadAdminInterface();
            await InvokeAsync(StateHasChanged);
            return;
        }

        // A student matches only when their Id appears in _assignedClassSubjectsList, so an empty
        // list yields no students. Rows 0 to 5000 are read.
        var result = await StudentDb.Select(p =>
            p.LicenseId == SessionVariables.LicenseId
            && (p.Firstname.Contains(search)
                || p.Surname.Contains(search)
                || p.Othernames.Contains(search))
            && _assignedClassSubjectsList.Select(a => a.StudentId).Any(a => a == p.Id),
            0, 5000,
            callerMethod: "AdminSearchBox");
        _assignedClassStudents = result
            .OrderBy(p => p.Surname)
            .ThenBy(p => p.Firstname)
            .ToList();

        await InvokeAsync(StateHasChanged);
    }

    private async Task QueryAdmin()
    {
        // The filter always starts with the current license. Each selection that is not Empty is
        // ANDed on, so choosing both a class and an arm narrows the result to both.
        _expression = p => p.LicenseId == SessionVariables.LicenseId;

        if (_adminSelectedClassId != ClassId.Empty)
        {
            _expression = _expression.AndAlso(p =>
                p.CurrentClassId == _adminSelectedClassId);
        }

        if (_adminSelectedArmId != ClassArmId.Empty)
        {
            _expression = _expression.AndAlso(p =>
                p.ClassArmId == _adminSelectedArmId);
        }

        if (AdminSelectedSubject != SubjectId.Empty)
        {
            // Only assignment records for the current session and term whose SubjectList holds the
            // chosen subject count toward the subject filter.
            var selectedSubjectStudents = _assignedClassSubjectsList.Where(p =>
                    p.SessionId == SessionVariables.SessionId
                    && p.TermId == SessionVariables.TermId
                    && p.SubjectList.Contains(AdminSelectedSubject));
            _expression = _expression.AndAlso(p => selectedSubjectStudents.Select(studentSubjectModel => studentSubjectModel.StudentId).Any(q => q == p.Id));
        }

        var result = await StudentDb.Select(_expression, 0, 5000, callerMethod: "AdminQueryStudent");
        // Results are limited to students with any assignment record and sorted by surname, then
        // first name.
        _assignedClassStudents = result
            .Where(p => _assignedClassSubjectsList.Any(q => q.StudentId == p.Id))
            .OrderBy(p => p.Surname)
            .ThenBy(p => p.Firstname)
            .ToList();

        await InvokeAsync(StateHasChanged);
    }

    #endregion
}
