namespace CommonLibrary.Models;

public class SchoolSettingsModel
{
    public byte[] HeadTeacherSignature { get; set; } = [];
    public LicenseId LicenseId { get; set; }
    public int MaximumCaPerTerm { get; set; }
    public int MaximumExamPerTerm { get; set; }
    public DateTime? NextTermBegin { get; set; }
    public byte[] PrincipalSignature { get; set; } = [];

    /// <summary>The settings the Settings page lists, each by the property it edits.</summary>
    public static List<SettingsList> Settings { get; } =
    [
        new() { PropertyName = nameof(MaximumCaPerTerm), DisplayName = "Maximum CA per Term", Description = "How many continuous assessments a subject may have in a term", SettingsType = SettingsList.SettingsTypeEnum.Int },
        new() { PropertyName = nameof(MaximumExamPerTerm), DisplayName = "Maximum Examinations per Term", Description = "How many examinations a subject may have in a term", SettingsType = SettingsList.SettingsTypeEnum.Int }
    ];
}

/// <summary>One editable school setting: the property, its label and help, and the kind of value.</summary>
public class SettingsList
{
    public string PropertyName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public SettingsTypeEnum SettingsType { get; set; }

    public enum SettingsTypeEnum
    {
        Int,
        Bool,
        String
    }
}
