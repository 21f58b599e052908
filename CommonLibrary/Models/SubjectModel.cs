/*
 * A subject with its name, department and category; it carries both an Id and a SubjectId of the
 * same type.
 */
namespace CommonLibrary.Models;

public record SubjectModel
{
    public int AdmissionNumber { get; set; }
    public DepartmentId DepartmentId { get; set; }
    public SubjectId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public SubjectModel.Category SubjectCategory { get; set; }
    public SubjectId SubjectId { get; set; }
    public string SubjectName { get; set; } = string.Empty;

    /// <summary>Starts at 1: the default value stands for "no category chosen".</summary>
    public enum Category
    {
        /// <summary>
        /// Later members count on from here in declared order, Both being 2 and UpperPrimary 18, so
        /// a member inserted mid-list renumbers every one after it.
        /// </summary>
        ALevel = 1,
        Both,
        CollegeDegree,
        Crèche,
        JHS,
        JuniorSecondary,
        Nursery,
        Nusery,
        OLevel,
        PrePrimary,
        PreSecondary,
        Primary,
        SHS,
        School,
        Secondary,
        SeniorSecondary,
        Tertiary,
        UpperPrimary,
    }
}
