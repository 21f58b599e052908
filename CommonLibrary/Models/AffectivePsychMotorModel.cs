/*
 * Record for one student's affective and psychomotor entry in a class, session and term, holding a
 * list of trait ratings and two comments.
 */
namespace CommonLibrary.Models;

public record AffectivePsychMotorModel
{
    /// <summary>
    /// Starts as an empty list; each entry pairs an AffectiveId with a rating.
    /// </summary>
    public List<AffectivePsychModel> AffectivePsych { get; set; } = [];
    public ClassId ClassId { get; set; }
    public string ClassTeacherComment { get; set; } = string.Empty;
    public AffectivePsychId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public DateTime Posted { get; set; }
    public UserId PostedBy { get; set; }
    public string PrincipalComment { get; set; } = string.Empty;
    public SessionId SessionId { get; set; }
    public StudentId StudentId { get; set; }
    public TermId TermId { get; set; }
}
