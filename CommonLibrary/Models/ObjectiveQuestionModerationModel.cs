/*
 * An objective question as it moves through moderation. It takes the QuestionId, flags and comment
 * from the base record and adds the question text, four options, answer, passage fields and links
 * to its exam and question bank. Because this is a record, two instances are equal when their
 * member values match, but the nested list is compared by reference.
 */
namespace CommonLibrary.Models;

public record ObjectiveQuestionModerationModel : ModerationQuestionIdModel
{
    public string Answer { get; set; } = string.Empty;
    public string CourseOutlineId { get; set; } = string.Empty;
    public QuestionId DependentQuestionId { get; set; }
    public CommonLibrary.DatabaseLayer.SqlClient.Utility Direction { get; set; }
    public CommonLibrary.EntryFramework.EntryStatus EntryStatus { get; set; }
    public ExamId ExamId { get; set; }
    /// <summary>
    /// An int, separate from the QuestionId inherited from ModerationQuestionIdModel.
    /// </summary>
    public int Id { get; set; }
    public string Instruction { get; set; } = string.Empty;
    public bool IsSelected { get; set; }
    public DateTimeOffset LastModified { get; set; }
    /// <summary>
    /// Defaults to IsAccepted, the zero value, until it is set.
    /// </summary>
    public CommonLibrary.Enums.ModerationAction ModerationAction { get; set; }
    public string NumberOfModeration { get; set; } = string.Empty;
    public string Obedient { get; set; } = string.Empty;
    /// <summary>
    /// A list of the same record type that starts empty, so one question can hold others.
    /// </summary>
    public List<ObjectiveQuestionModerationModel> ObjectiveQuestionModels { get; set; } = [];
    public string Option1 { get; set; } = string.Empty;
    public string Option2 { get; set; } = string.Empty;
    public string Option3 { get; set; } = string.Empty;
    public string Option4 { get; set; } = string.Empty;
    public string Options { get; set; } = string.Empty;
    public string Passage { get; set; } = string.Empty;
    public string PassageId { get; set; } = string.Empty;
    public string PassageLanguage { get; set; } = string.Empty;
    public string ProposeHodModel { get; set; } = string.Empty;
    public string Question { get; set; } = string.Empty;
    public string QuestionBankId { get; set; } = string.Empty;
    public string QuestionBankSubject { get; set; } = string.Empty;
    public string QuestionBankSuggestions { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to OptionId.None; its values Option1 to Option4 match the four option strings
    /// above.
    /// </summary>
    public OptionId SelectedOption { get; set; }
    public string SpecialCharacterPassage { get; set; } = string.Empty;
    public string SpecialCharacterTitle { get; set; } = string.Empty;
    public bool Submitted { get; set; }
    public string TeacherModel { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string WordingId { get; set; } = string.Empty;
}
