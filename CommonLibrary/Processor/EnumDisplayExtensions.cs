/*
 * Turns enum values into their [Display] name or short name or their [Description], falling back
 * to the member name, and turns staff or student models into a full name, surname first and blank
 * parts skipped.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace CommonLibrary.Processor;

/// <summary>
/// The texts an enum value carries in its [Display] and [Description] attributes, or its name.
/// </summary>
public static class EnumDisplayExtensions
{
    public static string DisplayName(this System.Enum value)
        => Member(value)?.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? value.ToString();

    /// <summary>
    /// GetShortName falls back to the Display Name when no ShortName is set; with no attribute the
    /// member name is used.
    /// </summary>
    public static string ShortName(this System.Enum value)
        => Member(value)?.GetCustomAttribute<DisplayAttribute>()?.GetShortName() ?? value.ToString();

    public static string Description(this System.Enum value)
        => Member(value)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();

    /// <summary>
    /// Undefined or combined values print as numbers or comma lists that match no member, so this
    /// gives null and callers fall back to ToString.
    /// </summary>
    private static MemberInfo? Member(System.Enum value)
        => value.GetType().GetMember(value.ToString()).FirstOrDefault();
}

public static class FullnameExtension
{
    public static string Fullname(this CommonUserModel user)
        => string.Join(' ', new[] { user.Lastname, user.Firstname, user.Othernames }.Where(p => !string.IsNullOrWhiteSpace(p)));

    public static string Fullname(this StudentDetailsModel student)
        => string.Join(' ', new[] { student.Surname, student.Firstname, student.Othernames }.Where(p => !string.IsNullOrWhiteSpace(p)));
}
