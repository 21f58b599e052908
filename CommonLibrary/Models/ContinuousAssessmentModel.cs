/*
 * One assessment of a license: its type, a total score, and the classes it applies to, an empty
 * list by default. The enum below gives each type a display name and a shorter name.
 */
using System.ComponentModel.DataAnnotations;

namespace CommonLibrary.Models;

public class ContinuousAssessmentModel
{
    public List<ClassId> AffectedClasses { get; set; } = [];
    public AssessmentId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public int TotalScore { get; set; }
    public ContinuousAssessmentModel.AssessmentTypeEnum Type { get; set; }

    /// <summary>The assessments of a term, in the order they are taken.</summary>
    public enum AssessmentTypeEnum
    {
        /// <summary>
        /// This is the zero value, so a model whose Type is never set reads as FirstTest.
        /// </summary>
        [Display(Name = "First Test", ShortName = "1st CA")] FirstTest,
        [Display(Name = "Second Test", ShortName = "2nd CA")] SecondTest,
        [Display(Name = "Third Test", ShortName = "3rd CA")] ThirdTest,
        [Display(Name = "Examination", ShortName = "Exam")] Exam,
    }
}
