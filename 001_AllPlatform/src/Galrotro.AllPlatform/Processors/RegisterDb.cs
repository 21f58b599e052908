/*
 * Registers one transient ILocalDataAccess<T> for each of 39 model and DTO types with the
 * Microsoft dependency injection container. Each one is built as a LocalDatabaseAccess<T> from an
 * IUserDb and a fixed name string. On every resolution the factory opens a new service scope from
 * the resolving provider, takes an IUserDb from that scope and passes it to the accessor together
 * with the type's name. IUserDb is not registered here, so it must be added to the same collection
 * before any accessor is resolved. All 39 name strings are distinct, so no two types share a name.
 */
using CommonLibrary.Models;
using Microsoft.Extensions.DependencyInjection;
using UIApplicationLayer.DataAccess;

namespace Galrotro.AllPlatform.Processors;

/// <summary>
/// Static holder so the registration can be called as an extension method on IServiceCollection
/// during startup.
/// </summary>
public static class RegisterDb
{
    /// <summary>
    /// Adds the registrations to the given collection. Calling it twice adds a second registration
    /// per type, and for single-instance requests the container then resolves the later one.
    /// </summary>
    public static IServiceCollection RegisterDbApplicationServices(this IServiceCollection services)
    {
        // The factory runs on every resolution because the lifetime is transient, so each
        // injection gets a new LocalDatabaseAccess. CreateScope is called inside the factory, so
        // the accessor's IUserDb comes from a new scope, not the caller's. Whether accessors share
        // one IUserDb depends on how IUserDb is registered: scoped gives a new instance per scope,
        // singleton gives a shared one. GetRequiredService throws if IUserDb is missing.
        services.AddTransient<ILocalDataAccess<LicenseModel>>(o =>
            new LocalDatabaseAccess<LicenseModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "SchoolLicense"));

        // The name string is fixed per type and does not follow the type name:
        // PrincipalTeachersCommentModel maps to "AutomaticComment". Renaming the class keeps the
        // same name, but editing the string hands the type a different one.
        services.AddTransient<ILocalDataAccess<PrincipalTeachersCommentModel>>(o =>
            new LocalDatabaseAccess<PrincipalTeachersCommentModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "AutomaticComment"));

        // StaffModel is bound to "Users", not a name derived from Staff, so anything looking these
        // records up by name has to use "Users".
        services.AddTransient<ILocalDataAccess<StaffModel>>(o =>
            new LocalDatabaseAccess<StaffModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "Users"));

        // UserRolesModel uses "Permissions". Every entry follows this same pattern, and only the
        // generic type and the string change.
        services.AddTransient<ILocalDataAccess<UserRolesModel>>(o =>
            new LocalDatabaseAccess<UserRolesModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "Permissions"));

        services.AddTransient<ILocalDataAccess<SchoolSettingsModel>>(o =>
            new LocalDatabaseAccess<SchoolSettingsModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "Settings"));

        services.AddTransient<ILocalDataAccess<SchoolDetailsModel>>(o =>
            new LocalDatabaseAccess<SchoolDetailsModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "SchoolDetails"));

        // Refresh token records get their own name, "RefreshToken", separate from the staff
        // records under "Users".
        services.AddTransient<ILocalDataAccess<RefreshTokenModel>>(o =>
            new LocalDatabaseAccess<RefreshTokenModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "RefreshToken"));
        
        services.AddTransient<ILocalDataAccess<ModerationTeamModel>>(o =>
            new LocalDatabaseAccess<ModerationTeamModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "ModerationTeam"));
        
        // ModerateExamModel ("ExamModeration") and ModerationTeamModel ("ModerationTeam") are
        // separate types with separate names, each resolved through its own accessor.
        services.AddTransient<ILocalDataAccess<ModerateExamModel>>(o =>
            new LocalDatabaseAccess<ModerateExamModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "ExamModeration"));

        services.AddTransient<ILocalDataAccess<StudentDetailsModel>>(o =>
            new LocalDatabaseAccess<StudentDetailsModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "Students"));      
        
        // DTO types such as AddStudentDto are registered the same way as models. AddStudentDto
        // gets "TempStudent", while StudentDetailsModel above gets "Students", so the two types
        // are handed different names.
        services.AddTransient<ILocalDataAccess<AddStudentDto>>(o =>
            new LocalDatabaseAccess<AddStudentDto>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "TempStudent"));

        services.AddTransient<ILocalDataAccess<StudentSubjectModel>>(o =>
            new LocalDatabaseAccess<StudentSubjectModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "StudentSubjects"));

        services.AddTransient<ILocalDataAccess<QuestionModel>>(o =>
            new LocalDatabaseAccess<QuestionModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "Question"));

        services.AddTransient<ILocalDataAccess<TheoryQuestionModel>>(o =>
            new LocalDatabaseAccess<TheoryQuestionModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "TheoryQuestions"));

        // ObjectiveQuestionModerationModel uses "ModerationQuestions", distinct from
        // QuestionModel's "Question" and TheoryQuestionModel's "TheoryQuestions".
        services.AddTransient<ILocalDataAccess<ObjectiveQuestionModerationModel>>(o =>
            new LocalDatabaseAccess<ObjectiveQuestionModerationModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "ModerationQuestions"));

        services.AddTransient<ILocalDataAccess<TeachersSubjectModel>>(o =>
            new LocalDatabaseAccess<TeachersSubjectModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "TeacherSubjects"));

        services.AddTransient<ILocalDataAccess<SubjectModel>>(o =>
            new LocalDatabaseAccess<SubjectModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "Subjects"));

        services.AddTransient<ILocalDataAccess<DepartmentModel>>(o =>
            new LocalDatabaseAccess<DepartmentModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "Department"));

        services.AddTransient<ILocalDataAccess<ExaminationModel>>(o =>
            new LocalDatabaseAccess<ExaminationModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "Examination"));
        
        // EncryptExaminationModel gets "EncryptExam", a name apart from ExaminationModel's
        // "Examination".
        services.AddTransient<ILocalDataAccess<EncryptExaminationModel>>(o =>
            new LocalDatabaseAccess<EncryptExaminationModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "EncryptExam"));

        services.AddTransient<ILocalDataAccess<SchoolClassesModel>>(o =>
            new LocalDatabaseAccess<SchoolClassesModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "Classes"));

        services.AddTransient<ILocalDataAccess<ClassArmsModel>>(o =>
            new LocalDatabaseAccess<ClassArmsModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "ClassArm"));
        
        services.AddTransient<ILocalDataAccess<ClassTeacherModel>>(o =>
            new LocalDatabaseAccess<ClassTeacherModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "ClassTeacher"));

        services.AddTransient<ILocalDataAccess<TermModel>>(o =>
            new LocalDatabaseAccess<TermModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "Term"));
        
        services.AddTransient<ILocalDataAccess<RegistrationNumberModel>>(o =>
            new LocalDatabaseAccess<RegistrationNumberModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "RegistrationNumber"));

        // SchoolSessionModel is bound to the short name "Session" rather than its type name.
        services.AddTransient<ILocalDataAccess<SchoolSessionModel>>(o =>
            new LocalDatabaseAccess<SchoolSessionModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "Session"));

        services.AddTransient<ILocalDataAccess<ContinuousAssessmentModel>>(o =>
            new LocalDatabaseAccess<ContinuousAssessmentModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "Assessment"));

        services.AddTransient<ILocalDataAccess<StudentAssessmentModel>>(o =>
            new LocalDatabaseAccess<StudentAssessmentModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "StudentAssessment"));

        services.AddTransient<ILocalDataAccess<AffectiveTypesModel>>(o =>
            new LocalDatabaseAccess<AffectiveTypesModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "AffectiveTypes"));
        
        // AffectivePsychMotorModel maps to "Psychomotors", while AffectiveTypesModel above keeps
        // "AffectiveTypes".
        services.AddTransient<ILocalDataAccess<AffectivePsychMotorModel>>(o =>
            new LocalDatabaseAccess<AffectivePsychMotorModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "Psychomotors"));
        
        services.AddTransient<ILocalDataAccess<SchoolFeeModel>>(o =>
            new LocalDatabaseAccess<SchoolFeeModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "SchoolFees"));

        services.AddTransient<ILocalDataAccess<StudentSchoolFeesModel>>(o =>
            new LocalDatabaseAccess<StudentSchoolFeesModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "StudentFees"));

        // PaymentReceiptDto is given "FeeReceipt". Like the other DTO here, the container treats
        // it the same as any model type.
        services.AddTransient<ILocalDataAccess<PaymentReceiptDto>>(o =>
            new LocalDatabaseAccess<PaymentReceiptDto>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "FeeReceipt"));
        
        // The inventory group from here on (items, units, unit conversions, stock book, stock and
        // student sales) uses the same per-resolution scope and IUserDb lookup as the school
        // records above.
        services.AddTransient<ILocalDataAccess<ItemsModel>>(o =>
            new LocalDatabaseAccess<ItemsModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "InventoryItems"));
        
        services.AddTransient<ILocalDataAccess<UnitModel>>(o =>
            new LocalDatabaseAccess<UnitModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "Unit"));
        
        // UnitConversionModel uses the abbreviated name "UnitConv", not its full type name.
        services.AddTransient<ILocalDataAccess<UnitConversionModel>>(o =>
            new LocalDatabaseAccess<UnitConversionModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "UnitConv"));

        services.AddTransient<ILocalDataAccess<StockBookModel>>(o =>
            new LocalDatabaseAccess<StockBookModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "StockBook"));

        services.AddTransient<ILocalDataAccess<StockModel>>(o =>
            new LocalDatabaseAccess<StockModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "Stock"));

        // This is the last of the 39 registrations. A new model type needs its own AddTransient
        // entry with a name no other entry uses, or this method gives the container no
        // ILocalDataAccess<T> for it.
        services.AddTransient<ILocalDataAccess<StudentSalesModel>>(o =>
            new LocalDatabaseAccess<StudentSalesModel>(
                o.CreateScope().ServiceProvider.GetRequiredService<IUserDb>(),
                "StudentSales"));

        // Returns the same collection it received, so startup code can chain further registrations
        // after this call.
        return services;
    }
}
