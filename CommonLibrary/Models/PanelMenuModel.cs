/*
 * Defines the side menu as data. There are seven page groups, each with a display title and a
 * Description string, and a static list of pages built by a private factory. Every page gives its
 * group, a label, an icon string, a route and the roles tied to it. No role check happens in this
 * class; whatever reads AllPanels decides how to use Permissions.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using CommonLibrary.Models.ApplicationRoles;

namespace CommonLibrary.Models;

/// <summary>
/// One page of the side menu: its group, name, icon, route and the roles that may see it (none: everyone).
/// </summary>
public class PanelMenuModel
{
    public ParentMenuEnum Parent { get; set; }
    public string Name { get; set; } = string.Empty;
    public string IconName { get; set; } = string.Empty;
    /// <summary>
    /// The route the page opens; every entry's Path starts with a slash.
    /// </summary>
    public string Path { get; set; } = string.Empty;
    /// <summary>
    /// This is an empty array by default, and also whenever Page is called with no roles. 23 of the
    /// 42 AllPanels entries end up with an empty array.
    /// </summary>
    public Roles[] Permissions { get; set; } = [];

    /// <summary>
    /// The values run 0 to 6 in declaration order. Display(Name) is the group title, and
    /// Description holds a short string of the same form as the pages' IconName values.
    /// </summary>
    public enum ParentMenuEnum
    {
        /// <summary>
        /// Settings is the zero value, so a model whose Parent is never set falls under School
        /// Settings.
        /// </summary>
        [Display(Name = "School Settings"), Description("settings")]
        Settings,
        [Display(Name = "Staff"), Description("badge")]
        Staff,
        [Display(Name = "Students"), Description("groups")]
        Students,
        [Display(Name = "Assessment and Results"), Description("grading")]
        Assessment,
        [Display(Name = "Questions and Examinations"), Description("quiz")]
        Examination,
        [Display(Name = "School Fees"), Description("payments")]
        SchoolFees,
        [Display(Name = "Inventory and Sales"), Description("inventory_2")]
        Inventory
    }

    /// <summary>
    /// A private factory that keeps each AllPanels entry on one line. The params argument lets a
    /// call list any number of roles, and a call with none yields an empty array, not null.
    /// </summary>
    private static PanelMenuModel Page(ParentMenuEnum parent, string name, string icon, string path, params Roles[] permissions)
        => new() { Parent = parent, Name = name, IconName = icon, Path = path, Permissions = permissions };

    /// <summary>
    /// The list is built once by the static initializer and returned as a mutable List, so code
    /// that adds, removes or edits entries changes the menu for every later reader. Its 42 entries
    /// are grouped in enum order: Settings 9, Staff 4, Students 2, Assessment 7, Examination 12,
    /// SchoolFees 2, Inventory 6. The Settings page is the only one whose roles include
    /// Roles.Admin. Psychomotor is the only Assessment page with roles, and Moderate Examinations
    /// is the only Examination page with roles. Stock Summary is the only Inventory page without
    /// any roles. The two passage pages differ only in the last segment of their route.
    /// </summary>
    public static List<PanelMenuModel> AllPanels { get; } =
    [
        Page(ParentMenuEnum.Settings, "Sessions", "date_range", "/Session/SchoolSession", Roles.CreateSession, Roles.ManageSession, Roles.DeleteSession),
        Page(ParentMenuEnum.Settings, "Terms", "event", "/Session/Term", Roles.CanSetSession),
        Page(ParentMenuEnum.Settings, "Classes", "class", "/Classes/ViewClass", Roles.AddClass, Roles.ViewClass, Roles.EditClass, Roles.DeleteClass),
        Page(ParentMenuEnum.Settings, "Class Arms", "account_tree", "/Classes/ViewClassArms", Roles.CLASS_ARM_CREATE, Roles.CLASS_ARM_LIST, Roles.CLASS_ARM_UPDATE, Roles.CLASS_ARM_DELETE),
        Page(ParentMenuEnum.Settings, "Departments", "domain", "/Department/ViewDepartment", Roles.AddDepartment, Roles.UpdateDepartment, Roles.DeleteDepartment),
        Page(ParentMenuEnum.Settings, "Subjects", "menu_book", "/Subject/SchoolSubjects", Roles.AddSubject, Roles.ModifySubject, Roles.DeleteSubject),
        Page(ParentMenuEnum.Settings, "Registration Numbers", "pin", "/School/RegistrationNumber", Roles.EditingRegNumberFormats, Roles.DeleteRegNumberFormats),
        Page(ParentMenuEnum.Settings, "School Details", "school", "/School/SchoolDetails", Roles.ModifySchoolDetails),
        Page(ParentMenuEnum.Settings, "Settings", "tune", "/School/Settings", Roles.Admin),
        Page(ParentMenuEnum.Staff, "Staff", "badge", "/Staff/ViewStaff", Roles.RegisterStaff),
        Page(ParentMenuEnum.Staff, "Staff Roles", "admin_panel_settings", "/Staff/Roles"),
        Page(ParentMenuEnum.Staff, "Teacher Subjects", "assignment_ind", "/Teacher/AssignSubject"),
        Page(ParentMenuEnum.Staff, "Class Teachers", "supervisor_account", "/Teacher/AssignClassTeacher"),
        Page(ParentMenuEnum.Students, "Students", "person_add", "/Students/AddStudent"),
        Page(ParentMenuEnum.Students, "Student Subjects", "library_books", "/Students/AssignSubject"),
        Page(ParentMenuEnum.Assessment, "Enter Scores", "edit_note", "/Teacher/Assessment"),
        Page(ParentMenuEnum.Assessment, "Continuous Assessment", "fact_check", "/Teacher/VerifyCa"),
        Page(ParentMenuEnum.Assessment, "Affective Domains", "psychology", "/Teacher/Affective"),
        Page(ParentMenuEnum.Assessment, "Psychomotor", "sports_handball", "/Teacher/Psychomotor", Roles.Add_Psychomotor, Roles.Teacher_Student_Affective_Psychomotor, Roles.Admin_Student_Affective_Psychomotor, Roles.Delete_Psychomotor),
        Page(ParentMenuEnum.Assessment, "Principal's Remarks", "rate_review", "/Teacher/PrincipalRemark"),
        Page(ParentMenuEnum.Assessment, "Generate Results", "summarize", "/Result/GenerateResult"),
        Page(ParentMenuEnum.Assessment, "View Results", "description", "/Result/ViewResults"),
        Page(ParentMenuEnum.Examination, "Question Bank", "dashboard", "/Question/Dashboard"),
        Page(ParentMenuEnum.Examination, "Add Objective Question", "post_add", "/Question/Add"),
        Page(ParentMenuEnum.Examination, "Add Theory Question", "edit_note", "/Question/AddTheory"),
        Page(ParentMenuEnum.Examination, "View Questions", "list_alt", "/Question/ViewQuestion"),
        Page(ParentMenuEnum.Examination, "Objective Passages", "article", "/Question/DependentQns/100"),
        Page(ParentMenuEnum.Examination, "Theory Passages", "subject", "/Question/DependentQns/110"),
        Page(ParentMenuEnum.Examination, "Examinations", "assignment", "/Examination/Dashboard"),
        Page(ParentMenuEnum.Examination, "View Examinations", "visibility", "/Examination/ViewExam"),
        Page(ParentMenuEnum.Examination, "Moderate Examinations", "fact_check", "/Examination/Moderate", Roles.Moderator, Roles.AcademicModerator, Roles.ExamModerator),
        Page(ParentMenuEnum.Examination, "Moderators", "groups_2", "/Examination/ModeratorTeam"),
        Page(ParentMenuEnum.Examination, "Pushed Examinations", "send", "/Examination/PushExamList"),
        Page(ParentMenuEnum.Examination, "Student Examinations", "manage_search", "/Examination/QueryStudentExam"),
        Page(ParentMenuEnum.SchoolFees, "School Fees", "request_quote", "/SchoolFee/Create", Roles.AddSchoolFees, Roles.UpdateSchoolFees, Roles.DeleteSchoolFees),
        Page(ParentMenuEnum.SchoolFees, "Student Fees", "receipt_long", "/SchoolFee/StudentFee", Roles.ADD_SCHOOL_FEES_FOR_STUDENT, Roles.UPDATE_SCHOOL_FEES_FOR_STUDENT, Roles.DELETE_SCHOOL_FEES_FOR_STUDENT),
        Page(ParentMenuEnum.Inventory, "Units", "straighten", "/Inventory/Units", Roles.AddUnit, Roles.EditUnit, Roles.DeleteUnit),
        Page(ParentMenuEnum.Inventory, "Unit Conversions", "swap_horiz", "/Inventory/UnitConv", Roles.AddUnitConverter, Roles.ModifyUnitConverter, Roles.DeleteUnitConverter),
        Page(ParentMenuEnum.Inventory, "Items", "category", "/Inventory/Items", Roles.InventoryAdd, Roles.InventoryUpdate, Roles.InventoryDelete),
        Page(ParentMenuEnum.Inventory, "Stocks", "warehouse", "/Inventory/Stocks", Roles.AddStock, Roles.ModifyStock, Roles.DeleteStock),
        Page(ParentMenuEnum.Inventory, "Stock Summary", "analytics", "/Inventory/StockSummary"),
        Page(ParentMenuEnum.Inventory, "Student Sales", "point_of_sale", "/Inventory/Sales", Roles.AddSalesPage, Roles.ModifySalesPage, Roles.DeleteSalesPage)
    ];
}
