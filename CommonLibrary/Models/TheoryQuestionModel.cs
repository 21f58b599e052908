/*
 * A theory question with its text, instruction, options and any passage, title and passage each
 * also held in a special-character form, tied to class, subject, term and the user who entered it.
 */
namespace CommonLibrary.Models;

public record TheoryQuestionModel
{
    public string Title { get; set; } = string.Empty;
    public string SpecialCharacterTitle { get; set; } = string.Empty;
    public string SpecialCharacterPassage { get; set; } = string.Empty;
    public string QuestionBankSubject { get; set; } = string.Empty;
    public string QuestionBankId { get; set; } = string.Empty;
    public string PassageLanguage { get; set; } = string.Empty;
    public string PassageId { get; set; } = string.Empty;
    public string Passage { get; set; } = string.Empty;
    public string Options { get; set; } = string.Empty;
    public string Instruction { get; set; } = string.Empty;
    public ClassId ClassId { get; set; }
    public DateTime DateEntered { get; set; }
    /// <summary>
    /// Same type as Id, so it can name another question record; HasDependent is a separate flag,
    /// and nothing here keeps the two in step.
    /// </summary>
    public QuestionId DependentQuestionId { get; set; }
    public bool HasDependent { get; set; }
    public QuestionId Id { get; set; }
    public bool IsSynchronize { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public string Question { get; set; } = string.Empty;
    public SubjectId SubjectId { get; set; }
    public TermId TermId { get; set; }
    public UserId UserId { get; set; }
}
