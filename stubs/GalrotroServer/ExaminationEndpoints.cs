// Part of the stand-in for the Galrotro server (see README): examinations and their moderation — pushing an exam for
// moderation and back, the moderators team, setting an exam (kept encrypted with its password), the password test,
// deletions, the pushed exams, the students' written exams the server holds.
using System.Security.Cryptography;
using JsonSerializer = System.Text.Json.JsonSerializer;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using LiteDB;
using static GalrotroServer.SetupEndpoints;

namespace GalrotroServer;

/// <summary>A set exam: its questions, encrypted (AES-GCM) with a key drawn from its password.</summary>
public class ExamVault
{
    public Guid Id { get; set; }
    public LicenseId LicenseId { get; set; }
    public byte[] Salt { get; set; } = [];
    public byte[] Nonce { get; set; } = [];
    public byte[] Tag { get; set; } = [];
    public byte[] Cipher { get; set; } = [];
}

/// <summary>What a set exam holds: the exam and its questions as they were when it was set.</summary>
public record SetExam(ModerateExamModel Exam, List<QuestionModel> Objective, List<TheoryQuestionModel> Theory);

/// <summary>One student's written exam, as the students' exam client hands it to the server.</summary>
public class StudentExamRecord
{
    public Guid Id { get; set; }
    public LicenseId LicenseId { get; set; }
    public ExamId ExamId { get; set; }
    public StudentId StudentId { get; set; }
    public SessionId SessionId { get; set; }
    public TermId TermId { get; set; }
    public ClassId ClassId { get; set; }
    public DateTime WrittenDate { get; set; }
    public List<StudentAnswer> Answers { get; set; } = [];
}

public class StudentAnswer
{
    public QuestionId QuestionId { get; set; }
    public string Answer { get; set; } = string.Empty;
    public DateTime AnswerTime { get; set; }
}

public static class ExaminationEndpoints
{
    public static void MapExamination(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<ServerStore>();

        app.MapPost("/Moderation/PushExam", (ModerateExamModel exam, HttpContext context) =>
        {
            store.Store(context.Caller().LicenseId, [exam with { LicenseId = context.Caller().LicenseId }], context.BearerToken());
            return Done(exam.IsSentForModeration ? "Examination pushed for moderation" : "Examination sent for correction");
        });

        // A moderator's access to class and subject pairs; an empty access takes the member out of the team.
        app.MapPost("/Moderation/Add", (ModerationTeamModel team, HttpContext context) =>
        {
            var school = context.Caller().LicenseId;
            var old = store.Changed<ModerationTeamModel>(school).FirstOrDefault(p => p.UserId == team.UserId);
            if (team.Access.Count == 0)
            {
                if (old is not null)
                    store.RecordDeletion(school, ClientServerSyncType.ModeratorTeam, old.Id.Value);
                return Done("Moderator removed from the team");
            }

            team.Id = old?.Id ?? team.Id;
            team.LicenseId = school;
            store.Store(school, [team], context.BearerToken());
            return Done("Moderator saved");
        });

        app.MapDelete("/Moderation/DeleteModeratorExam/{id:guid}", (Guid id, HttpContext context) =>
        {
            if (store.Vaults.Exists(p => p.Id == id))
                return Refused("The examination has been set and cannot be deleted here");
            store.RecordDeletion(context.Caller().LicenseId, ClientServerSyncType.ModeratorExamination, id);
            return Done("Examination deleted");
        });

        app.MapPost("/Examination/Set", (EncryptExamModel model, HttpContext context) => SetExam(store, context, model, false));
        app.MapPost("/Examination/ChangePassword", (EncryptExamModel model, HttpContext context) => SetExam(store, context, model, true));

        app.MapPost("/Examination/TestPassword", (EncryptExamModel model, HttpContext context) =>
            store.OpenExam(context.Caller().LicenseId, model) is null ? Refused("Examination Password is wrong") : Done("Examination Password is correct"));

        app.MapDelete("/Examination/Delete/{id:guid}", (Guid id, HttpContext context) =>
        {
            var school = context.Caller().LicenseId;
            var exam = store.Changed<EncryptExaminationModel>(school).FirstOrDefault(p => p.Id.Value == id);
            if (exam is null)
                return Refused("Examination not found");
            if (exam.IsActivated || exam.IsWritten)
                return Refused("The examination has been activated and cannot be deleted");

            store.Vaults.Delete(id);
            store.RecordDeletion(school, ClientServerSyncType.Examination, id);
            return Done("Examination deleted");
        });

        app.MapGet("/Examination/GetPushedExams/{*any}", (HttpContext context) =>
            store.Changed<EncryptExaminationModel>(context.Caller().LicenseId).Select(Functions.MapData<EncryptExaminationModel, ExamCommonModel>));

        app.MapGet("/Examination/GetStudentExaminationsSummary/{sessionId:guid}/{termId:guid}/{classId:guid}/{studentId:guid}",
            (Guid sessionId, Guid termId, Guid classId, Guid studentId, HttpContext context) =>
            {
                var school = context.Caller().LicenseId;
                var exams = store.Changed<EncryptExaminationModel>(school);
                return store.Written.FindAll().Where(p => p.LicenseId == school && p.StudentId.Value == studentId)
                    .Where(p => p.SessionId.Value == sessionId && p.TermId.Value == termId && p.ClassId.Value == classId)
                    .Select(p => exams.FirstOrDefault(e => e.Id == p.ExamId) is { } e
                        ? new ExaminationModel { Id = e.Id, SubjectId = e.SubjectId, ExaminationName = e.ExaminationName, ExaminationType = e.ExaminationType, WrittenDate = p.WrittenDate }
                        : null)
                    .OfType<ExaminationModel>();
            });

        // Each answer beside its question and the right answer (objective answers are marked, theory answers are for the teacher).
        app.MapGet("/Examination/GetStudentExaminations/{examId:guid}/{studentId:guid}", (Guid examId, Guid studentId, HttpContext context) =>
        {
            var school = context.Caller().LicenseId;
            var written = store.Written.FindAll().FirstOrDefault(p => p.LicenseId == school && p.ExamId.Value == examId && p.StudentId.Value == studentId);
            var objective = store.Changed<QuestionModel>(school);
            var theory = store.Changed<TheoryQuestionModel>(school);
            return (written?.Answers ?? []).Select(a =>
            {
                var q = objective.FirstOrDefault(p => p.Id == a.QuestionId);
                var t = theory.FirstOrDefault(p => p.Id == a.QuestionId);
                var dependent = q?.DependentQuestionId ?? t?.DependentQuestionId ?? QuestionId.Empty;
                return new StudentExaminationDisplayDto
                {
                    Question = q?.Question ?? t?.Question ?? string.Empty,
                    DependentQuestion = objective.FirstOrDefault(p => p.Id == dependent)?.Question ?? theory.FirstOrDefault(p => p.Id == dependent)?.Question ?? string.Empty,
                    Answer = q?.Answer ?? string.Empty,
                    StudentAnswer = a.Answer,
                    IsCorrect = q is not null && string.Equals(q.Answer.Trim(), a.Answer.Trim(), StringComparison.OrdinalIgnoreCase),
                    AnswerTime = a.AnswerTime
                };
            });
        });

        MapExports(app, store);
    }

    /// <summary>The PDFs of an exam: its paper, its questions with their answers, its results and its summary.</summary>
    private static void MapExports(WebApplication app, ServerStore store)
    {
        // The set exam, opened with its password (the program tests the password first).
        app.MapPost("/ExportExam/ExportMainExam/{brainBuster:bool}", (bool brainBuster, EncryptExamModel model, HttpContext context) =>
            store.OpenExam(context.Caller().LicenseId, model) is { } set
                ? Pdf(Paper(store, context, set, objective: true, theory: !brainBuster, answers: brainBuster, fillable: false))
                : Results.BadRequest());

        app.MapGet("/ExportMainExam/{kind}/{id:guid}", (string kind, Guid id, HttpContext context) =>
            Exam(store, context, id) is not { } set || kind is not ("ObjectiveExam" or "TheoryExam" or "FillAbleExam")
                ? Results.NotFound()
                : Pdf(Paper(store, context, set, kind != "TheoryExam", kind != "ObjectiveExam", answers: false, fillable: kind == "FillAbleExam")));

        app.MapGet("/ExportMainExamQuestion/{kind}/{id:guid}", (string kind, Guid id, HttpContext context) =>
        {
            if (Exam(store, context, id) is not { } set || kind is not ("ObjectiveQuestions" or "TheoryQuestions"))
                return Results.NotFound();
            var report = new PdfReport($"{set.Exam.ExaminationName}: {(kind == "ObjectiveQuestions" ? "objective" : "theory")} questions");
            if (kind == "ObjectiveQuestions")
                report.Table(["No", "Question", "A", "B", "C", "D", "Answer", "Moderation"], set.Objective.Select((q, i) => (IReadOnlyList<string>)
                    [$"{i + 1}", Text(q.Question), Text(q.Option1), Text(q.Option2), Text(q.Option3), Text(q.Option4), Text(q.Answer), Moderation(set.Exam.ObjectiveQuestions.FirstOrDefault(p => p.QuestionId == q.Id))]));
            else
                report.Table(["No", "Question", "Moderation"], set.Theory.Select((q, i) => (IReadOnlyList<string>)
                    [$"{i + 1}", Text(q.Question), Moderation(set.Exam.TheoryQuestions.FirstOrDefault(p => p.QuestionId == q.Id))]));
            return Pdf(report);
        });

        app.MapGet("/ExporterExaminationResult/{kind}/{id:guid}", (string kind, Guid id, HttpContext context) =>
        {
            if (Exam(store, context, id) is not { } set || kind is not ("Objective" or "Theory"))
                return Results.NotFound();
            var students = store.Changed<StudentDetailsModel>(context.Caller().LicenseId);
            var report = new PdfReport($"{set.Exam.ExaminationName}: {kind.ToLowerInvariant()} results");
            foreach (var written in store.Written.FindAll().Where(p => p.ExamId.Value == id).ToList())
            {
                var name = students.FirstOrDefault(p => p.Id == written.StudentId) is { } s ? $"{s.Surname} {s.Firstname}" : $"{written.StudentId}";
                if (kind == "Objective")
                    report.Line($"{name}: {Score(set, written)} of {set.Objective.Count}", bold: true);
                else
                {
                    report.Line(name, bold: true);
                    foreach (var (q, i) in set.Theory.Select((q, i) => (q, i)))
                        Wrap(report, $"{i + 1}. {Text(written.Answers.FirstOrDefault(a => a.QuestionId == q.Id)?.Answer ?? "(no answer)")}");
                }
            }
            return Pdf(report);
        });

        app.MapGet("/ExportExam/ExamSummary/{id:guid}", (Guid id, HttpContext context) =>
        {
            if (Exam(store, context, id) is not { } set)
                return Results.NotFound();
            var report = Heading(store, context, set.Exam, $"{set.Exam.ExaminationName}: summary");
            var written = store.Written.FindAll().Where(p => p.ExamId.Value == id).ToList();
            report.Line($"Objective questions: {set.Objective.Count}    Theory questions: {set.Theory.Count}    Written by: {written.Count} students");
            var students = store.Changed<StudentDetailsModel>(context.Caller().LicenseId);
            report.Table(["Student", "Written", "Objective score"], written.Select(w => (IReadOnlyList<string>)
                [students.FirstOrDefault(p => p.Id == w.StudentId) is { } s ? $"{s.Surname} {s.Firstname}" : $"{w.StudentId}", $"{w.WrittenDate:g}", $"{Score(set, w)} of {set.Objective.Count}"]));
            return Pdf(report);
        });
    }

    /// <summary>The exam as the server holds it (pushed for moderation, with its questions), for the exports that need no password.</summary>
    private static SetExam? Exam(ServerStore store, HttpContext context, Guid id)
    {
        var school = context.Caller().LicenseId;
        if (store.Changed<ModerateExamModel>(school).FirstOrDefault(p => p.Id.Value == id) is not { } exam)
            return null;
        var objective = store.Changed<QuestionModel>(school);
        var theory = store.Changed<TheoryQuestionModel>(school);
        return new SetExam(exam,
            [.. exam.ObjectiveQuestions.Select(p => objective.FirstOrDefault(q => q.Id == p.QuestionId)).OfType<QuestionModel>()],
            [.. exam.TheoryQuestions.Select(p => theory.FirstOrDefault(q => q.Id == p.QuestionId)).OfType<TheoryQuestionModel>()]);
    }

    private static PdfReport Heading(ServerStore store, HttpContext context, ModerateExamModel exam, string title)
    {
        var school = context.Caller().LicenseId;
        var report = new PdfReport(title);
        report.Line(store.Changed<SchoolDetailsModel>(school).FirstOrDefault()?.Name ?? store.SchoolName, bold: true);
        report.Line($"{exam.ExaminationType.Description()}    Class: {store.Changed<SchoolClassesModel>(school).FirstOrDefault(p => p.Id == exam.ClassId)?.ClassName}    " +
            $"Subject: {store.Changed<SubjectModel>(school).FirstOrDefault(p => p.Id == exam.SubjectId)?.SubjectName}    Time: {Functions.SecondsToReadableTime(exam.TotalTime.ToTimeSpan().TotalSeconds)}");
        return report;
    }

    /// <summary>The exam paper: objective questions with their options, then the theory instructions and questions.</summary>
    private static PdfReport Paper(ServerStore store, HttpContext context, SetExam set, bool objective, bool theory, bool answers, bool fillable)
    {
        var report = Heading(store, context, set.Exam, set.Exam.ExaminationName);
        if (fillable)
            report.Line("Name: ______________________________    Registration number: ________________");
        if (objective && set.Objective.Count > 0)
        {
            report.Line("Section A: objective questions. Choose the right option.", bold: true);
            foreach (var (q, i) in set.Objective.Select((q, i) => (q, i)))
            {
                Wrap(report, $"{i + 1}. {Text(q.Question)}");
                report.Line($"    A. {Text(q.Option1)}    B. {Text(q.Option2)}    C. {Text(q.Option3)}    D. {Text(q.Option4)}");
                if (answers)
                    report.Line($"    Answer: {Text(q.Answer)}", bold: true);
                else if (fillable)
                    report.Line("    Answer: ____");
            }
        }
        if (theory && set.Theory.Count > 0)
        {
            report.Line("Section B: theory questions.", bold: true);
            Wrap(report, Text(set.Exam.TheoryQuestionInstructions));
            foreach (var (q, i) in set.Theory.Select((q, i) => (q, i)))
            {
                Wrap(report, $"{i + 1}. {Text(q.Question)}");
                for (var line = 0; fillable && line < 4; line++)
                    report.Line("    ________________________________________________________________________");
            }
        }
        return report;
    }

    private static int Score(SetExam set, StudentExamRecord written)
        => set.Objective.Count(q => written.Answers.Any(a => a.QuestionId == q.Id && string.Equals(a.Answer.Trim(), q.Answer.Trim(), StringComparison.OrdinalIgnoreCase)));

    private static string Moderation(ModerationQuestionIdModel? q)
        => q is null || !q.IsModerated ? "Not moderated" : q.IsAccepted ? "Accepted" : $"Rejected: {q.Comment}";

    /// <summary>The text of a question's HTML.</summary>
    private static string Text(string html)
        => System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(html ?? string.Empty, "<[^>]+>", " ")).Trim();

    /// <summary>Long text over several lines.</summary>
    private static void Wrap(PdfReport report, string text, int width = 100)
    {
        var line = string.Empty;
        foreach (var word in text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            if (line.Length + word.Length >= width)
            {
                report.Line(line);
                line = "    ";
            }
            line += word + " ";
        }
        if (line.Trim().Length > 0)
            report.Line(line);
    }

    private static IResult Pdf(PdfReport report) => Results.File(report.ToBytes(), "application/pdf");

    /// <summary>Sets an exam (or sets it again under a new password): its questions are kept encrypted with the password.</summary>
    private static QueryMessage SetExam(ServerStore store, HttpContext context, EncryptExamModel model, bool changePassword)
    {
        var school = context.Caller().LicenseId;
        if (model.Password.Length < 6)
            return Refused("Encryption Password cannot be less than 6 characters");

        var exam = store.Changed<ModerateExamModel>(school).FirstOrDefault(p => p.Id == model.ExamId);
        if (exam is null)
            return Refused("Examination not found: push it for moderation first");

        var set = store.Changed<EncryptExaminationModel>(school).FirstOrDefault(p => p.Id == model.ExamId);
        if (set is not null && !changePassword)
            return Refused("Examination has been set already: change its password instead");
        if (set is null && changePassword)
            return Refused("Examination has not been set");
        if (set?.HasDecrypt == true)
            return Refused("Examination has been decrypted already");

        if (model.ObjectiveQuestions.Count > 0 || model.TheoryQuestions.Count > 0)
            exam = exam with { ObjectiveQuestions = model.ObjectiveQuestions, TheoryQuestions = model.TheoryQuestions };
        var objectiveIds = exam.ObjectiveQuestions.Select(p => p.QuestionId).ToHashSet();
        var theoryIds = exam.TheoryQuestions.Select(p => p.QuestionId).ToHashSet();
        var content = new SetExam(exam,
            [.. store.Changed<QuestionModel>(school).Where(p => objectiveIds.Contains(p.Id))],
            [.. store.Changed<TheoryQuestionModel>(school).Where(p => theoryIds.Contains(p.Id))]);
        store.Vaults.Upsert(ExamCipher.Encrypt(model.ExamId.Value, school, model.Password, JsonSerializer.SerializeToUtf8Bytes(content)));

        var record = Functions.MapData<ModerateExamModel, EncryptExaminationModel>(exam);
        record.LicenseId = school;
        record.EncryptedId = Convert.ToHexString(SHA256.HashData(store.Vaults.FindById(model.ExamId.Value).Cipher))[..16];
        record.TotalNumberOfObjectivesToSetFor = content.Objective.Count;
        store.Store(school, [record], context.BearerToken());
        return Done(changePassword ? "Examination password changed" : $"{exam.ExaminationName} has been set");
    }
}

public static class ExamCipher
{
    public static ExamVault Encrypt(Guid id, LicenseId school, string password, byte[] content)
    {
        var vault = new ExamVault { Id = id, LicenseId = school, Salt = RandomNumberGenerator.GetBytes(16), Nonce = RandomNumberGenerator.GetBytes(12), Tag = new byte[16], Cipher = new byte[content.Length] };
        using var aes = new AesGcm(Key(password, vault.Salt), 16);
        aes.Encrypt(vault.Nonce, content, vault.Cipher, vault.Tag);
        return vault;
    }

    /// <summary>The content, or null for a wrong password.</summary>
    public static byte[]? Decrypt(ExamVault vault, string password)
    {
        var content = new byte[vault.Cipher.Length];
        using var aes = new AesGcm(Key(password, vault.Salt), 16);
        try
        {
            aes.Decrypt(vault.Nonce, vault.Cipher, vault.Tag, content);
            return content;
        }
        catch (AuthenticationTagMismatchException)
        {
            return null;
        }
    }

    private static byte[] Key(string password, byte[] salt) => Rfc2898DeriveBytes.Pbkdf2(password, salt, 100_000, HashAlgorithmName.SHA256, 32);
}

public sealed partial class ServerStore
{
    public ILiteCollection<ExamVault> Vaults => Database.GetCollection<ExamVault>("ExamVaults");
    public ILiteCollection<StudentExamRecord> Written => Database.GetCollection<StudentExamRecord>("StudentExaminations");

    /// <summary>A set exam of the school opened with the password given, or null when it is not set or the password is wrong.</summary>
    public SetExam? OpenExam(LicenseId school, EncryptExamModel model)
        => Vaults.FindById(model.ExamId.Value) is { } vault && vault.LicenseId == school && ExamCipher.Decrypt(vault, model.Password) is { } content
            ? JsonSerializer.Deserialize<SetExam>(content)
            : null;
}
