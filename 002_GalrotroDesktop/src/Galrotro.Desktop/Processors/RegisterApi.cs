/*
 * Registers one transient factory per model type on a dependency-injection service collection, so
 * each ILocalDataAccess<T> the app asks for is a new LocalDatabaseAccess<T>. Every factory follows
 * the same path: it creates a scope from the resolving provider, takes IUserDb from that scope,
 * and passes it with a fixed name string to the LocalDatabaseAccess constructor. Nothing runs at
 * registration time. The lambdas execute only when a consumer resolves the interface, so IUserDb
 * just has to be in the collection before the provider is built. Each of the 39 registrations
 * pairs a distinct model type with a distinct name string.
 */
using Galrotro.Desktop.DataAccess;
using CommonLibrary.Models;
using UIApplicationLayer.DataAccess;

namespace Galrotro.Desktop.Processors;

/// <summary>
/// Static so that its one member can be an extension method on IServiceCollection; it holds no
/// fields and keeps no state between calls.
/// </summary>
public static class RegisterDb
{
    /// <summary>
    /// Adds 39 transient registrations and returns the same collection. Calling it twice adds every
    /// registration again; with the default container a single resolution then uses the later one,
    /// while resolving IEnumerable&lt;ILocalDataAccess&lt;T&gt;&gt; yields two instances.
    /// </summary>
    public static IServiceCollection RegisterDbApplicationServices(this IServiceCollection services)
    {
        // LICENSE DATABASE 
        services.AddTransient<ILocalDataAccess<LicenseModel>>(o =>
        {
            // Each resolution opens a fresh scope from the resolving provider. If IUserDb is
            // registered as scoped, this factory receives an instance tied to the new scope rather
            // than to the caller's scope; with a singleton registration the scope makes no
            // difference to which instance comes back.
            IServiceScope scope = o.CreateScope();
            // GetRequiredService throws InvalidOperationException when IUserDb has no
            // registration, so that failure surfaces when ILocalDataAccess<LicenseModel> is first
            // resolved, not when this method runs.
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            // Besides the type argument, this string is the only value that separates the
            // instances; every factory below passes an IUserDb obtained the same way and differs
            // just in model type and name.
            return new LocalDatabaseAccess<LicenseModel>(userDb, "SchoolLicense");
        });


        // AUTOMATIC COMMENT DATABASE 
        services.AddTransient<ILocalDataAccess<PrincipalTeachersCommentModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<PrincipalTeachersCommentModel>(userDb, "AutomaticComment");
        });



        // USERS DATABASE  
        services.AddTransient<ILocalDataAccess<StaffModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<StaffModel>(userDb, "Users");
        });
        // Worked example of the transient lifetime: two consumers that each take
        // ILocalDataAccess<UserRolesModel> in their constructors get two separate
        // LocalDatabaseAccess<UserRolesModel> objects. Each is built here with its own scope and
        // given "Permissions".
        services.AddTransient<ILocalDataAccess<UserRolesModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<UserRolesModel>(userDb, "Permissions");
        });


        // SETTINGS DATABASE  
        services.AddTransient<ILocalDataAccess<SchoolSettingsModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<SchoolSettingsModel>(userDb, "Settings");
        });
        // The type argument is the lookup key: a consumer asking for
        // ILocalDataAccess<SchoolSettingsModel> never receives this SchoolDetailsModel instance,
        // even though both sit under the settings heading.
        services.AddTransient<ILocalDataAccess<SchoolDetailsModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<SchoolDetailsModel>(userDb, "SchoolDetails");
        });
        // The heading comments only group the registrations; where a registration sits in this
        // method has no effect on its lifetime or on how it resolves.
        services.AddTransient<ILocalDataAccess<RefreshTokenModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<RefreshTokenModel>(userDb, "RefreshToken");
        });


        // EXAM MODERATION DATABASE  
        services.AddTransient<ILocalDataAccess<ModerationTeamModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<ModerationTeamModel>(userDb, "ModerationTeam");
        });
        services.AddTransient<ILocalDataAccess<ModerateExamModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<ModerateExamModel>(userDb, "ExamModeration");
        });


        // STUDENT DATABASE  
        services.AddTransient<ILocalDataAccess<StudentDetailsModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<StudentDetailsModel>(userDb, "Students");
        });

        // AddStudentDto gets its own service type and the name "TempStudent", kept apart from
        // "Students" above. A model type not listed in this method resolves to null through
        // GetService and throws through GetRequiredService.
        services.AddTransient<ILocalDataAccess<AddStudentDto>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<AddStudentDto>(userDb, "TempStudent");
        });

        services.AddTransient<ILocalDataAccess<StudentSubjectModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<StudentSubjectModel>(userDb, "StudentSubjects");
        });


        // QUESTION DATABASE 
        services.AddTransient<ILocalDataAccess<QuestionModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<QuestionModel>(userDb, "Question");
        });
        services.AddTransient<ILocalDataAccess<TheoryQuestionModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<TheoryQuestionModel>(userDb, "TheoryQuestions");
        });
        // When adding a model, copy this shape and keep the string unique. Every name used here is
        // distinct, and two models handed the same string would give LocalDatabaseAccess the same
        // name to work with.
        services.AddTransient<ILocalDataAccess<ObjectiveQuestionModerationModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<ObjectiveQuestionModerationModel>(userDb, "ModerationQuestions");
        });


        // SUBJECT DATABASE 
        services.AddTransient<ILocalDataAccess<TeachersSubjectModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<TeachersSubjectModel>(userDb, "TeacherSubjects");
        });
        services.AddTransient<ILocalDataAccess<SubjectModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<SubjectModel>(userDb, "Subjects");
        });
        services.AddTransient<ILocalDataAccess<DepartmentModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<DepartmentModel>(userDb, "Department");
        });


        // EXAMINATION DATABASE 
        services.AddTransient<ILocalDataAccess<ExaminationModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<ExaminationModel>(userDb, "Examination");
        });
        services.AddTransient<ILocalDataAccess<EncryptExaminationModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<EncryptExaminationModel>(userDb, "EncryptExam");
        });


        // CLASSES DATABASE 
        services.AddTransient<ILocalDataAccess<SchoolClassesModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<SchoolClassesModel>(userDb, "Classes");
        });
        services.AddTransient<ILocalDataAccess<ClassArmsModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<ClassArmsModel>(userDb, "ClassArm");
        });
        services.AddTransient<ILocalDataAccess<ClassTeacherModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<ClassTeacherModel>(userDb, "ClassTeacher");
        });


        // TIMETABLE DATABASE
        services.AddTransient<ILocalDataAccess<TermModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<TermModel>(userDb, "Term");
        });


        // SESSION DATABASE
        services.AddTransient<ILocalDataAccess<RegistrationNumberModel>>(o =>
        {
            // The factory parameter o is the IServiceProvider doing the resolution, which may be
            // the root provider or a scoped one depending on the caller; CreateScope can be called
            // on either.
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<RegistrationNumberModel>(userDb, "RegistrationNumber");
        });
        services.AddTransient<ILocalDataAccess<SchoolSessionModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<SchoolSessionModel>(userDb, "Session");
        });


        // ASSESSMENT DATABASE  
        services.AddTransient<ILocalDataAccess<ContinuousAssessmentModel>>(o =>
        {
            // ContinuousAssessmentModel and StudentAssessmentModel resolve independently, so a
            // consumer that needs both takes two constructor parameters and triggers two factory
            // runs, each opening its own scope.
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<ContinuousAssessmentModel>(userDb, "Assessment");
        });
        services.AddTransient<ILocalDataAccess<StudentAssessmentModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<StudentAssessmentModel>(userDb, "StudentAssessment");
        });
        services.AddTransient<ILocalDataAccess<AffectiveTypesModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<AffectiveTypesModel>(userDb, "AffectiveTypes");
        });
        services.AddTransient<ILocalDataAccess<AffectivePsychMotorModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<AffectivePsychMotorModel>(userDb, "Psychomotors");
        });

        
        // SCHOOL FEES DATABASE  
        services.AddTransient<ILocalDataAccess<SchoolFeeModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<SchoolFeeModel>(userDb, "SchoolFees");
        });
        services.AddTransient<ILocalDataAccess<StudentSchoolFeesModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<StudentSchoolFeesModel>(userDb, "StudentFees");
        });        
        // The scope created here is not handed to LocalDatabaseAccess; only the IUserDb taken from
        // it is, along with the "FeeReceipt" name.
        services.AddTransient<ILocalDataAccess<PaymentReceiptDto>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<PaymentReceiptDto>(userDb, "FeeReceipt");
        });


        // INVENTORY DATABASE 
        services.AddTransient<ILocalDataAccess<ItemsModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<ItemsModel>(userDb, "InventoryItems");
        });
        services.AddTransient<ILocalDataAccess<UnitModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<UnitModel>(userDb, "Unit");
        });
        // The string is passed exactly as written, so changing "UnitConv" changes what
        // LocalDatabaseAccess receives for every consumer of
        // ILocalDataAccess<UnitConversionModel>.
        services.AddTransient<ILocalDataAccess<UnitConversionModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<UnitConversionModel>(userDb, "UnitConv");
        });


        // STOCK DATABASE 
        services.AddTransient<ILocalDataAccess<StockBookModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<StockBookModel>(userDb, "StockBook");
        });
        services.AddTransient<ILocalDataAccess<StockModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<StockModel>(userDb, "Stock");
        });




        // STUDENT SALES DATABASE  
        services.AddTransient<ILocalDataAccess<StudentSalesModel>>(o =>
        {
            IServiceScope scope = o.CreateScope();
            IUserDb userDb = scope.ServiceProvider.GetRequiredService<IUserDb>();

            return new LocalDatabaseAccess<StudentSalesModel>(userDb, "StudentSales");
        });



        
        // Returning the collection it received lets startup code chain further registrations onto
        // this call.
        return services;
    }
}
