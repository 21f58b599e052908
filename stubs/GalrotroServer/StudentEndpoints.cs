// Part of the stand-in for the Galrotro server (see README): students — registration numbers for those captured without one,
// deletions, their subjects carried over from the last term, and the student list as a PDF.
using CommonLibrary.Models;
using CommonLibrary.Processor;
using LiteDB;
using Formatter = CommonLibrary.Processor.RegNumberFormatter.RegFormatterEnum;
using static GalrotroServer.SetupEndpoints;

namespace GalrotroServer;

public static class StudentEndpoints
{
    public static void MapStudents(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<ServerStore>();

        app.MapDelete("/Student/Delete/{id:guid}", (Guid id, HttpContext context) =>
        {
            var student = store.Changed<StudentDetailsModel>(context.Caller().LicenseId).FirstOrDefault(p => p.Id.Value == id);
            if (student is null)
                return Refused("Student not found");

            store.RecordDeletion(context.Caller().LicenseId, ClientServerSyncType.StudentDetails, id);
            return Done($"{student.Fullname()} deleted");
        });

        app.MapDelete("/Student/DeleteStudentSubjects/{id:guid}", (Guid id, HttpContext context) =>
            store.Records(typeof(StudentSubjectModel)).DeleteMany(Query.And(Query.EQ("_id", id), Query.EQ(nameof(LicenseId), context.Caller().LicenseId.Value))) > 0
                ? Done("Student subjects deleted")
                : Refused("Student subjects not found"));

        // The subjects of the last term that has any before the current one.
        app.MapGet("/Student/GetPreviousSubjects", (HttpContext context) =>
        {
            var (session, term) = Current(store, context.Caller().LicenseId);
            var earlier = store.Changed<StudentSubjectModel>(context.Caller().LicenseId).Where(p => p.SessionId != session || p.TermId != term).ToList();
            var last = earlier.MaxBy(p => p.LastModified);
            return earlier.Where(p => p.SessionId == last?.SessionId && p.TermId == last.TermId).ToList();
        });

        // Each student's subjects of an earlier term become his subjects of the current term in his current class and arm, unless he has some already.
        app.MapPost("/Student/MigratePreviousSubjects", (List<StudentSubjectModel> subjects, HttpContext context) =>
        {
            var school = context.Caller().LicenseId;
            var (session, term) = Current(store, school);
            var assigned = store.Changed<StudentSubjectModel>(school).Where(p => p.SessionId == session && p.TermId == term).Select(p => p.StudentId).ToHashSet();
            var students = store.Changed<StudentDetailsModel>(school).ToDictionary(p => p.Id);
            var moved = store.Store(school, subjects.Where(p => !assigned.Contains(p.StudentId)).DistinctBy(p => p.StudentId)
                .Select(p => p with { Id = StudentSubjectId.New(), SessionId = session, TermId = term,
                    ClassId = students.GetValueOrDefault(p.StudentId)?.CurrentClassId ?? p.ClassId, ArmId = students.GetValueOrDefault(p.StudentId)?.ClassArmId ?? p.ArmId }), context.BearerToken());
            return Done($"{moved.Count} student(s) subjects migrated");
        });

        app.MapGet("/ExportReport/StudentListTemplate/{classId:guid}/{armId:guid}/{subjectId:guid}/pdf", (Guid classId, Guid armId, Guid subjectId, HttpContext context) =>
            Results.File(StudentList(store, context.Caller().LicenseId, new(classId), new(armId), new(subjectId)), "application/pdf", "StudentList.pdf"));
    }

    private static (SessionId, TermId) Current(ServerStore store, LicenseId school)
        => (store.Changed<SchoolSessionModel>(school).FirstOrDefault(p => p.IsSessionActive)?.Id ?? SessionId.Empty,
            store.Changed<TermModel>(school).FirstOrDefault(p => p.IsActive)?.Id ?? TermId.Empty);

    /// <summary>
    /// A student captured on a device as the school keeps him: a new one gets the school's next admission number and, without a
    /// registration number, one from the format of his class; a modified one keeps his admission number, and his passport and
    /// registration number when the capture carries none.
    /// </summary>
    public static StudentDetailsModel Admit(ServerStore store, LicenseId school, AddStudentDto capture)
    {
        var students = store.Changed<StudentDetailsModel>(school);
        var old = students.FirstOrDefault(p => p.Id == capture.Id);
        var student = Functions.MapData<AddStudentDto, StudentDetailsModel>(capture);
        if (old is not null && student.Passport.Length == 0)
            student = student with { Passport = old.Passport, Extension = old.Extension, DirectUrl = old.DirectUrl };
        student = student with { AdmissionNumber = old?.AdmissionNumber is > 0 and var admitted ? admitted : students.Select(p => p.AdmissionNumber).DefaultIfEmpty().Max() + 1 };
        if (!string.IsNullOrWhiteSpace(student.RegistrationNumber))
            return student;

        var format = store.Changed<RegistrationNumberModel>(school).FirstOrDefault(p => p.ClassIds.Contains(student.CurrentClassId));
        var numbered = students.Count(p => p.Id != student.Id && format?.ClassIds.Contains(p.CurrentClassId) == true && !string.IsNullOrEmpty(p.RegistrationNumber));
        return student with { RegistrationNumber = old?.RegistrationNumber is { Length: > 0 } kept ? kept : format is null ? string.Empty : RegistrationNumber(format, numbered) };
    }

    /// <summary>The number a format gives the student after the given count, its parts as CreateModifyRegNumberDialog previews them.</summary>
    public static string RegistrationNumber(RegistrationNumberModel format, int numbered)
        => string.Concat(format.Formats.Select(p => p.Format switch
        {
            Formatter.DateFormatter => DateTime.Now.ToString(p.AdditionalValue == 2 ? "yy" : "yyyy"),
            Formatter.TextFormatter => p.Value,
            Formatter.RandomCharacterFormatter => p.Value.Replace(",", "").Randomise(p.AdditionalValue),
            Formatter.Separator => p.Value switch { "slash" => "/", "dash" => "-", _ => "" },
            Formatter.IncrementalNumberFormatter => Functions.Incremental(numbered, p.AdditionalValue),
            Formatter.RandomNumberFormatter => "0123456789".Randomise(p.AdditionalValue),
            _ => "",
        })).ToUpperInvariant();

    /// <summary>The school's students of a class, arm and subject (an empty id: all), as the list page filters them.</summary>
    private static byte[] StudentList(ServerStore store, LicenseId school, ClassId classId, ClassArmId armId, SubjectId subjectId)
    {
        var classes = store.Changed<SchoolClassesModel>(school);
        var arms = store.Changed<ClassArmsModel>(school);
        var subject = store.Changed<SubjectModel>(school).FirstOrDefault(p => p.Id == subjectId);
        var (session, term) = Current(store, school);
        var taking = store.Changed<StudentSubjectModel>(school).Where(p => p.SessionId == session && p.TermId == term && p.SubjectList.Contains(subjectId)).Select(p => p.StudentId).ToHashSet();
        var students = store.Changed<StudentDetailsModel>(school)
            .Where(p => (classId == ClassId.Empty || p.CurrentClassId == classId) && (armId == ClassArmId.Empty || p.ClassArmId == armId) && (subject is null || taking.Contains(p.Id)))
            .OrderBy(p => p.Surname).ThenBy(p => p.Firstname).ToList();

        return new PdfReport("Student List")
            .Line(store.SchoolName, bold: true)
            .Line($"Class: {classes.FirstOrDefault(p => p.Id == classId)?.ClassName ?? "All Classes"}    Arm: {arms.FirstOrDefault(p => p.Id == armId)?.Name ?? "All Arms"}    Subject: {subject?.SubjectName ?? "All Subjects"}")
            .Table(["#", "Reg. Number", "Name", "Gender", "Class", "Arm", "Status"], students.Select((p, i) => (IReadOnlyList<string>)
                [$"{i + 1}", p.RegistrationNumber, p.Fullname(), p.Gender.ToString(), classes.FirstOrDefault(c => c.Id == p.CurrentClassId)?.ClassName ?? "", arms.FirstOrDefault(a => a.Id == p.ClassArmId)?.Name ?? "", p.Status.ToString()]))
            .Line($"{students.Count} student(s)")
            .ToBytes();
    }
}
