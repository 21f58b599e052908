using CommonLibrary.Models;
namespace UIApplicationLayer.Processors;

/// <summary>
/// Handles synchronisation of data.
/// </summary>
[ClientToServerSync]
public class SynchroniseGenerator
{
    /// <summary>
    /// Synchronises the school details.
    /// </summary>
    [SyncServer<SchoolDetailsModel>("School", "SyncSchoolDetails",
    [ApplicationRoles.Roles.SchoolDetailsSync],
    ApplicationRoles.Roles.SchoolDetailsView, ApplicationRoles.Roles.SchoolDetailsChanged)]
    private static void SynchroniseSchoolDetails() { }

    /// <summary>
    /// Synchronises the staff data.
    /// </summary>
    [SyncServer<StaffModel>("User", "Synchronise",
    [ApplicationRoles.Roles.RegisterStaff, ApplicationRoles.Roles.RegisterTeacher],
    ApplicationRoles.Roles.StaffDataChanged, ApplicationRoles.Roles.TeacherDataChanged)]
    private static void SynchroniseStaff() { }

    /// <summary>
    /// Synchronises the class data.
    /// </summary>
    [SyncServer<SchoolClassesModel>("Class", "SyncClass",
    [ApplicationRoles.Roles.RegisterClass, ApplicationRoles.Roles.CreateClass],
    ApplicationRoles.Roles.ClassDataChanged)]
    private static void SynchroniseClass() { }

    /// <summary>
    /// Synchronises the class arm data.
    /// </summary>
    [SyncServer<ClassArmsModel>("Class", "SyncClassArm",
    [ApplicationRoles.Roles.CreateClassArm, ApplicationRoles.Roles.RegisterArm],
    ApplicationRoles.Roles.ClassArmDataChanged)]
    private static void SynchroniseClassArm() { }

    /// <summary>
    /// Synchronises the department data.
    /// </summary>
    [SyncServer<DepartmentModel>("Department", "Synchronise",
    [ApplicationRoles.Roles.CreateDepartment, ApplicationRoles.Roles.RegisterDepartment],
    ApplicationRoles.Roles.DepartmentDataChanged)]
    private static void SynchroniseDepartment() { }

    /// <summary>
    /// Synchronises the school subject data.
    /// </summary>
    [SyncServer<SubjectModel>("Subject", "Synchronise",
    [ApplicationRoles.Roles.CreateSchoolSubjects, ApplicationRoles.Roles.CreateAndRegisterSchoolSubject],
    ApplicationRoles.Roles.SchoolSubjectsDataChanged)]
    private static void SynchroniseSubject() { }

    /// <summary>
    /// Synchronises the student subject data.
    /// </summary>
    [SyncServer<StudentSubjectModel>("Student", "SyncSubject",
        [ApplicationRoles.Roles.StudentSubjectsDataChanged],
    ApplicationRoles.Roles.StudentSubjectsDataChanged,
    ApplicationRoles.Roles.StudentSubjectDataViewed, ApplicationRoles.Roles.StudentDataViewed)]
    private static void SynchroniseStudentSubject(){ }
    
    /// <summary>
    /// Synchronize class teacher.
    /// </summary>
    [SyncServer<ClassTeacherModel>("Teacher", "SyncClassTeacher",
    [ApplicationRoles.Roles.AssignClassTeacher],
    ApplicationRoles.Roles.StudentSubjectsDataChanged)]
    private static void SynchroniseClassTeacher(){}

    /// <summary>
    /// Synchronizes affective types.
    /// </summary>
    [SyncServer<AffectiveTypesModel>("AffectivePsychomotor", "SyncAffective",
        [ApplicationRoles.Roles.CreateAffectiveDomain],
    ApplicationRoles.Roles.AffectiveTypesChanged,
    ApplicationRoles.Roles.AffectiveTypesViewed)]
    private static void SynchroniseAffective() { }

    /// <summary>
    /// Synchronizes data for affective and psychomotor.
    /// </summary>
    [SyncServer<AffectivePsychMotorModel>("AffectivePsychomotor", "SyncPsychomotor",
    [ApplicationRoles.Roles.RateStudent, ApplicationRoles.Roles.StudentDataViewed, ApplicationRoles.Roles.StudentTermlyRemarkChanged],
    [ApplicationRoles.Roles.AffectiveTypesChanged, ApplicationRoles.Roles.AffectiveTypesViewed,
    ApplicationRoles.Roles.StudentDataViewed, ApplicationRoles.Roles.StudentTermlyRemarkChanged])]
    private static void SynchronisePsychomotor(){}

    /// <summary>
    /// Synchronizes continuous assessment data.
    /// </summary>
    [SyncServer<ContinuousAssessmentModel>("Assessment", "SyncAssessment",
    [ApplicationRoles.Roles.RegisterAssessment], ApplicationRoles.Roles.AssessmentDataChanged)]
    private static void SynchroniseAssessment(){}

    /// <summary>
    /// Synchronised student mark.
    /// </summary>
    [SyncServer<StudentAssessmentModel>("Assessment", "SyncStudentAssessment",
        [ApplicationRoles.Roles.AssessmentDataChanged],
    ApplicationRoles.Roles.StudentMarkChanged, ApplicationRoles.Roles.StudentMarkViewed,
    ApplicationRoles.Roles.StudentDataViewed, ApplicationRoles.Roles.StudentTermlyRemarkChanged)]
    private static void SynchroniseStudentAssessment(){}

    /// <summary>
    /// Synchronizes school fees data.
    /// </summary>
    [SyncServer<SchoolFeeModel>("SchoolFees", "SyncSchoolFees",
    [ApplicationRoles.Roles.RegisterSchoolFees],
    ApplicationRoles.Roles.SchoolFeesChanged, ApplicationRoles.Roles.StudentSchoolFeesDataChanged)]
    private static void SynchroniseSchoolFees(){}

    /// <summary>
    /// Synchronizes student school fees data.
    /// </summary>
    [SyncServer<StudentSchoolFeesModel>("SchoolFees", "SyncStudentFees",
    [ApplicationRoles.Roles.RegisterStudentForSchoolFee], ApplicationRoles.Roles.StudentSchoolFeesDataChanged)]
    private static void SynchroniseStudentFees(){}

    /// <summary>
    /// Synchronizes unit data.
    /// </summary>
    [SyncServer<UnitModel>("Inventory", "SyncUnits",
    [ApplicationRoles.Roles.RegisterUnit, ApplicationRoles.Roles.CreateUnit],
    ApplicationRoles.Roles.UnitDataChanged)]
    private static void SynchroniseUnits(){}

    /// <summary>
    /// Synchronizes unit conversion data.
    /// </summary>
    [SyncServer<UnitConversionModel>("Inventory", "SyncUnitConv",
    [ApplicationRoles.Roles.CreateUnitConverter, ApplicationRoles.Roles.RegisterUnitConverter],
    ApplicationRoles.Roles.UnitConValueDataChanged)]
    private static void SynchroniseUnitConverter(){}

    /// <summary>
    /// Synchronizes inventory items data.
    /// </summary>
    [SyncServer<ItemsModel>("Inventory", "SyncItems",
    [ApplicationRoles.Roles.CreateItems, ApplicationRoles.Roles.RegisterItems],
    ApplicationRoles.Roles.ItemsDataChanged)]
    private static void SynchroniseItems(){}

    /// <summary>
    /// Synchronizes inventory stock data.
    /// </summary>
    [SyncServer<StockModel>("Inventory", "SyncStocks",
    [ApplicationRoles.Roles.CreateStock, ApplicationRoles.Roles.SupplyStock],
    ApplicationRoles.Roles.UpdateStock)]
    private static void SynchroniseStock(){}

    /// <summary>
    /// Synchronizes inventory stock book data.
    /// </summary>
    [SyncServer<StockBookModel>("Inventory", "SyncStockBooks",
    [],
    ApplicationRoles.Roles.UpdateStock)]
    private static void SynchroniseStockBooks(){}

    /// <summary>
    /// Synchronizes student sales records data.
    /// </summary>
    [SyncServer<StudentSalesModel>("Sales", "SyncStudentSales",
    [ApplicationRoles.Roles.RecordStudentPurchases, ApplicationRoles.Roles.MakePurchase],
    ApplicationRoles.Roles.StudentSalesDataChanged)]
    private static void SynchroniseStudentSales(){}

}
