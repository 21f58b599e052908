/*
 * Declares the state for this authorization-gated partial Blazor component: a Radzen data grid
 * reference over student details, lists of classes, class arms, students and student subjects, and
 * nullable class, arm and subject selections.
 */
using BootstrapBlazor.Components;
using Galrotro.UILibrary.Extensions;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen.Blazor;
using System.Collections.Generic;
using UIApplicationLayer.Implementation.AAA.Student;
using UIApplicationLayer.Implementation.School.Classes;
using UIApplicationLayer.Implementation.School.Subject;

namespace Galrotro.UILibrary.Components.Pages.Student;


[Authorize]
public partial class AssignStudentSubject : ComponentBase
{
    #region Fields
    /// <summary>
    /// Nullable, so it holds no grid until one is assigned; check for null before calling into it.
    /// </summary>
    RadzenDataGrid<StudentDetailsModel>? _studentSubjectGrid;


    /// <summary>
    /// Starting the lists empty lets code enumerate them before any data is loaded, without null
    /// checks.
    /// </summary>
    List<SchoolClassesModel> _classes = new();
    List<ClassArmsModel> _allClassesArm = new();

    List<StudentDetailsModel> _assignedClassStudents = new();
    List<StudentSubjectModel> _assignedClassSubjectsList = new();

    UserLocalData? SessionVariables { get; set; }
    /// <summary>
    /// All three selections start as null until a value is assigned.
    /// </summary>
    ClassId? AdminSelectedClass { get; set; } = null;
    ClassArmId? AdminSelectedArmId { get; set; } = null;
    SubjectId? AdminSelectedSubject { get; set; } = null;
    #endregion



}
