// Part of the stand-in for the Galrotro server (see README): the school's assessment models (from its settings), deletions of
// traits and ratings, and the term results computed from the stored scores, with their report cards.
using CommonLibrary.Models;
using CommonLibrary.Processor;
using static GalrotroServer.SetupEndpoints;

namespace GalrotroServer;

/// <summary>A student's term result: the total of each subject, their sum and average, and the place in the class.</summary>
public record StudentResult
{
    public StudentId StudentId { get; set; }
    public List<SubjectTotal> Subjects { get; set; } = [];
    public int Total { get; set; }
    public decimal Average { get; set; }
    public int Position { get; set; }
}

public record SubjectTotal
{
    public SubjectId SubjectId { get; set; }
    public int Total { get; set; }
}

/// <summary>The results of a class for a session and term, as generated.</summary>
public class GeneratedResult
{
    public Guid Id { get; set; }
    public LicenseId LicenseId { get; set; }
    public ResultSummaryDto Summary { get; set; } = new();
    public List<StudentResult> Students { get; set; } = [];
}

public static class AssessmentEndpoints
{
    public static void MapAssessment(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<ServerStore>();

        app.MapDelete("/AffectivePsychomotor/DeleteAffectiveType/{id:guid}", (Guid id, HttpContext context) =>
            Delete<AffectiveTypesModel>(store, context, id, ClientServerSyncType.Affective, "Affective type"));
        app.MapDelete("/AffectivePsychomotor/DeleteStudentPsychomotor/{id:guid}", (Guid id, HttpContext context) =>
            Delete<AffectivePsychMotorModel>(store, context, id, ClientServerSyncType.AffectivePsychomotor, "Psychomotor"));

        // The class's results for the school's current session and term (the client sends the class alone).
        app.MapGet("/Result/GenerateResult/{classId:guid}", (Guid classId, HttpContext context) =>
        {
            var caller = context.Caller();
            var session = store.Changed<SchoolSessionModel>(caller.LicenseId).FirstOrDefault(p => p.IsSessionActive);
            var term = store.Changed<TermModel>(caller.LicenseId).FirstOrDefault(p => p.IsActive);
            if (session is null || term is null)
                return Refused("No current session and term");

            var scores = store.Changed<StudentAssessmentModel>(caller.LicenseId).Where(p => p.ClassId.Value == classId && p.SessionId == session.Id && p.TermId == term.Id).ToList();
            if (scores.Count == 0)
                return Refused("No assessment has been recorded for this class");

            var summary = new ResultSummaryDto { SessionId = session.Id, TermId = term.Id, ClassId = new ClassId(classId), Generated = DateTime.UtcNow, GeneratedBy = caller.UserId };
            store.Results.DeleteMany(p => p.Id == ResultKey(summary.SessionId, summary.TermId, summary.ClassId));
            store.Results.Insert(new GeneratedResult { Id = ResultKey(summary.SessionId, summary.TermId, summary.ClassId), LicenseId = caller.LicenseId, Summary = summary, Students = Compute(scores) });
            return Done($"Result of {scores.Count} students generated");
        });

        app.MapGet("/Result/GetResultSummary/{sessionId:guid}/{termId:guid}", (Guid sessionId, Guid termId, HttpContext context) =>
            store.Results.Find(p => p.LicenseId == context.Caller().LicenseId).Select(p => p.Summary).Where(p => p.SessionId.Value == sessionId && p.TermId.Value == termId).ToList());

        app.MapGet("/Result/GetResult/{sessionId:guid}/{termId:guid}/{classId:guid}/{armId:guid?}", (Guid sessionId, Guid termId, Guid classId, Guid? armId, HttpContext context) =>
        {
            var school = context.Caller().LicenseId;
            var students = store.Changed<StudentDetailsModel>(school);
            return (store.Result(school, new(sessionId), new(termId), new(classId))?.Students ?? [])
                .Where(p => armId is null || students.Any(s => s.Id == p.StudentId && s.ClassArmId.Value == armId))
                .Select(p => new ResultModel { Id = new ResultId(p.StudentId.Value), StudentId = p.StudentId, SessionId = new(sessionId), TermId = new(termId), ClassId = new(classId) })
                .ToList();
        });

        app.MapDelete("/Result/Delete/{sessionId:guid}/{termId:guid}/{classId:guid}", (Guid sessionId, Guid termId, Guid classId, HttpContext context) =>
            store.Result(context.Caller().LicenseId, new(sessionId), new(termId), new(classId)) is { } result && store.Results.Delete(result.Id) ? Done("Result deleted") : Refused("Result not found"));

        app.MapGet("/ExportReport/DownloadResult/{sessionId:guid}/{termId:guid}/{classId:guid}/{studentId:guid}", (Guid sessionId, Guid termId, Guid classId, Guid studentId, HttpContext context) =>
        {
            var school = context.Caller().LicenseId;
            var result = store.Result(school, new(sessionId), new(termId), new(classId));
            var students = result?.Students.Where(p => studentId == Guid.Empty || p.StudentId.Value == studentId).ToList() ?? [];
            return students.Count == 0 ? Results.NotFound() : Results.File(ReportCards(store, school, result!, students), "application/pdf", "result.pdf");
        });

        // A filled score sheet of a class and subject: the scores it holds beside those stored, for the teacher to confirm.
        app.MapPost("/Assessment/UploadCa/{classId:guid}/{subjectId:guid}", (Guid classId, Guid subjectId, byte[] sheet, HttpContext context) =>
            ReadScoreSheet(store, context.Caller(), new ClassId(classId), new SubjectId(subjectId), sheet));
    }

    /// <summary>The report cards of a class's generated result (or of one student of it): scores, total, average, place, ratings and remarks.</summary>
    public static byte[] ReportCards(ServerStore store, LicenseId school, GeneratedResult result, IEnumerable<StudentResult> students)
    {
        var (session, term, @class) = (result.Summary.SessionId, result.Summary.TermId, result.Summary.ClassId);
        var details = store.Changed<StudentDetailsModel>(school);
        var subjects = store.Changed<SubjectModel>(school);
        var traits = store.Changed<AffectiveTypesModel>(school);
        var scores = store.Changed<StudentAssessmentModel>(school).Where(p => p.SessionId == session && p.TermId == term && p.ClassId == @class).ToList();
        var ratings = store.Changed<AffectivePsychMotorModel>(school).Where(p => p.SessionId == session && p.TermId == term).ToList();
        var assessments = store.Changed<ContinuousAssessmentModel>(school).Where(p => p.AffectedClasses.Contains(@class)).OrderBy(p => p.Type).ToList();
        var heading = $"{store.Changed<SchoolClassesModel>(school).FirstOrDefault(p => p.Id == @class)?.ClassName}, {store.Changed<SchoolSessionModel>(school).FirstOrDefault(p => p.Id == session)?.SessionName}, {store.Changed<TermModel>(school).FirstOrDefault(p => p.Id == term)?.TermName}";

        var report = new PdfReport($"{store.SchoolName}: Term Result");
        foreach (var student in students)
        {
            var detail = details.FirstOrDefault(p => p.Id == student.StudentId);
            var subjectScores = scores.FirstOrDefault(p => p.StudentId == student.StudentId)?.SubjectsAssessment ?? [];
            var rating = ratings.FirstOrDefault(p => p.StudentId == student.StudentId);
            report.Line($"{detail?.Surname} {detail?.Firstname} {detail?.Othernames}  ({detail?.RegistrationNumber})", true).Line(heading)
                .Table(["Subject", .. assessments.Select(a => a.Type.ShortName()), "Total"], student.Subjects.Select(p => (IReadOnlyList<string>)
                    [subjects.FirstOrDefault(s => s.Id == p.SubjectId)?.SubjectName ?? string.Empty,
                     .. assessments.Select(a => $"{subjectScores.FirstOrDefault(s => s.SubjectId == p.SubjectId)?.Assessments.FirstOrDefault(s => s.AssessmentId == a.Id)?.Score}"), $"{p.Total}"]))
                .Line($"Total: {student.Total}    Average: {student.Average}    Position: {student.Position} of {result.Students.Count}", true);
            if (rating is not null)
                report.Table(["Trait", "Group", "Rating"], rating.AffectivePsych.Select(p => (IReadOnlyList<string>)
                    [traits.FirstOrDefault(t => t.Id == p.AffectivePsychId)?.Name ?? string.Empty, traits.FirstOrDefault(t => t.Id == p.AffectivePsychId)?.Group ?? string.Empty, p.Rating.DisplayName()]));
            report.Line($"Class teacher's remark: {rating?.ClassTeacherComment}").Line($"Principal's remark: {rating?.PrincipalComment}").Line(string.Empty);
        }
        return report.ToBytes();
    }

    /// <summary>
    /// The rows of a score sheet (a column RegistrationNumber, and a column an assessment of the class headed by its short name, name or type)
    /// as the students' scores of the subject; rows of students not in the class and scores outside an assessment's range are left out.
    /// </summary>
    public static CaUploadResponseDto ReadScoreSheet(ServerStore store, Caller caller, ClassId @class, SubjectId subject, byte[] sheet)
    {
        var session = store.Changed<SchoolSessionModel>(caller.LicenseId).FirstOrDefault(p => p.IsSessionActive)?.Id ?? default;
        var term = store.Changed<TermModel>(caller.LicenseId).FirstOrDefault(p => p.IsActive)?.Id ?? default;
        var students = store.Changed<StudentDetailsModel>(caller.LicenseId).Where(p => p.CurrentClassId == @class).ToList();
        var assessments = store.Changed<ContinuousAssessmentModel>(caller.LicenseId).Where(p => p.AffectedClasses.Contains(@class)).ToList();
        var uploaded = new List<StudentAssessmentModel>();
        foreach (IDictionary<string, object?> row in MiniExcelLibs.MiniExcel.Query(new MemoryStream(sheet), useHeaderRow: true))
        {
            var cells = row.ToDictionary(p => p.Key.Replace(" ", string.Empty), p => $"{p.Value}".Trim(), StringComparer.OrdinalIgnoreCase);
            if (students.FirstOrDefault(p => p.RegistrationNumber == cells.GetValueOrDefault("RegistrationNumber")) is not { } student)
                continue;
            var scores = assessments.Select(a => (a, text: new[] { a.Type.ShortName(), a.Type.DisplayName(), a.Type.ToString() }.Select(h => cells.GetValueOrDefault(h.Replace(" ", string.Empty))).FirstOrDefault(v => v is not null)))
                .Where(p => int.TryParse(p.text, out var score) && score >= 0 && score <= p.a.TotalScore)
                .Select(p => new AssessmentCaPost { AssessmentId = p.a.Id, Score = int.Parse(p.text!) }).ToList();
            uploaded.Add(new StudentAssessmentModel
            {
                Id = StudentAssessmentId.New(), LicenseId = caller.LicenseId, ClassId = @class, SessionId = session, TermId = term, StudentId = student.Id,
                SubjectsAssessment = [new SubjectAssessmentModel { SubjectId = subject, Posted = DateTime.UtcNow, PostedBy = caller.UserId, Assessments = scores }]
            });
        }

        var former = store.Changed<StudentAssessmentModel>(caller.LicenseId).Where(p => p.SessionId == session && p.TermId == term && uploaded.Any(u => u.StudentId == p.StudentId)).ToList();
        return new CaUploadResponseDto { ClassId = @class, SubjectId = subject, UploadedAssessment = uploaded, FormerAssessment = former };
    }

    /// <summary>
    /// Each student's total of each subject (the sum of its assessment scores), the sum of those totals, their average over the
    /// student's subjects, and the place in the class by that average: students with the same average share a place, and the
    /// next place counts them all (1, 1, 3).
    /// </summary>
    public static List<StudentResult> Compute(IEnumerable<StudentAssessmentModel> scores)
    {
        var results = scores.Select(p =>
        {
            var totals = p.SubjectsAssessment.GroupBy(s => s.SubjectId).Select(s => new SubjectTotal { SubjectId = s.Key, Total = s.SelectMany(a => a.Assessments).Sum(a => a.Score) }).ToList();
            var total = totals.Sum(s => s.Total);
            return new StudentResult { StudentId = p.StudentId, Subjects = totals, Total = total, Average = totals.Count == 0 ? 0 : Math.Round((decimal)total / totals.Count, 2) };
        }).ToList();
        return [.. results.Select(p => p with { Position = 1 + results.Count(q => q.Average > p.Average) }).OrderBy(p => p.Position)];
    }

    /// <summary>The school's assessment models from the settings, applying to all its classes (called before the models are read).</summary>
    public static void RefreshAssessmentModels(ServerStore store, LicenseId school)
    {
        var classes = store.Changed<SchoolClassesModel>(school).Select(p => p.Id).OrderBy(p => p.Value).ToList();
        store.Store(school, store.AssessmentModels.Select(p => new ContinuousAssessmentModel { Id = p.Id, Type = p.Type, TotalScore = p.TotalScore, AffectedClasses = classes }));
    }

    public static Guid ResultKey(SessionId session, TermId term, ClassId @class)
        => new(System.Security.Cryptography.MD5.HashData([.. session.Value.ToByteArray(), .. term.Value.ToByteArray(), .. @class.Value.ToByteArray()]));

    private static QueryMessage Delete<T>(ServerStore store, HttpContext context, Guid id, ClientServerSyncType type, string name)
    {
        if (store.Records(typeof(T)).FindOne(LiteDB.Query.And(LiteDB.Query.EQ("_id", id), LiteDB.Query.EQ(nameof(LicenseId), context.Caller().LicenseId.Value))) is null)
            return Refused($"{name} not found");

        store.RecordDeletion(context.Caller().LicenseId, type, id);
        return Done($"{name} deleted");
    }
}

public sealed partial class ServerStore
{
    public LiteDB.ILiteCollection<GeneratedResult> Results => Database.GetCollection<GeneratedResult>("Results");

    public GeneratedResult? Result(LicenseId school, SessionId session, TermId term, ClassId @class)
        => Results.FindOne(p => p.Id == AssessmentEndpoints.ResultKey(session, term, @class) && p.LicenseId == school);

    /// <summary>The school's assessment models of a term (type, maximum mark and id), from the settings.</summary>
    public List<ContinuousAssessmentModel> AssessmentModels => [.. _settings.GetSection("Assessments").GetChildren().Select(p => new ContinuousAssessmentModel
    {
        Id = new AssessmentId(Guid.Parse(p["Id"]!)), Type = System.Enum.Parse<ContinuousAssessmentModel.AssessmentTypeEnum>(p["Type"]!), TotalScore = int.Parse(p["TotalScore"]!)
    })];
}
