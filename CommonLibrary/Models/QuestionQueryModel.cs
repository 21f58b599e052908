/*
 * A question query where QType picks the request kind. Its inputs are question ids, objective or
 * theory question lists, user, session and term, and the lists start empty.
 */
namespace CommonLibrary.Models;

public class QuestionQueryModel
{
    public List<QuestionModel> ObjectiveQns { get; set; } = [];
    public QueryType QType { get; set; }
    public List<QuestionId> QnsIds { get; set; } = [];
    public SessionId SessionId { get; set; }
    public TermId TermId { get; set; }
    public List<TheoryQuestionModel> TheoryQns { get; set; } = [];
    public UserId UserId { get; set; }

    public enum QueryType
    {
        /// <summary>
        /// This is the zero value, so an unset QType reads as IDsFetcher.
        /// </summary>
        IDsFetcher,
        IDsFetcherTheory,
        SeverCheckForNotUploaded,
        SeverCheckForNotUploadedTheory,
        TheoryIdsLastModified,
        TheoryQuestions,
        infoForModerationObjective,
        infoForModerationTheory
    }
}
