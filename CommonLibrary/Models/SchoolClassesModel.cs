/*
 * Record for one school class of a license: its names, type, whether it has arms, and the times it
 * was added and changed. It carries two ClassId members, Id and ClassId.
 */
namespace CommonLibrary.Models;

public record SchoolClassesModel
{
    public DateTime Added { get; set; }
    public string Class { get; set; } = string.Empty;
    public ClassId ClassId { get; set; }
    public string ClassName { get; set; } = string.Empty;
    public SchoolClassesModel.ClassTypeEnum ClassType { get; set; }
    public bool HasArm { get; set; }
    public ClassId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }

    /// <summary>
    /// ALevel is the zero value, so an unset ClassType reads as ALevel, not None.
    /// </summary>
    public enum ClassTypeEnum
    {
        ALevel,
        CollegeDegree,
        JHS,
        JuniorSecondary,
        None,
        Nurseary,
        Nursery,
        OLevel,
        PrePrimary,
        PreSecondary,
        Primary,
        SHS,
        Secondary,
        SeniorSecondary,
        Tertiary,
        UpperPrimary,
    }

    public enum MenuItems
    {
        Delete,
        Modify,
    }
}
