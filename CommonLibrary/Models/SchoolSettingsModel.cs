namespace CommonLibrary.Models;

public class SchoolSettingsModel
{
    public byte[] HeadTeacherSignature { get; set; } = [];
    public LicenseId LicenseId { get; set; }
    public int MaximumCaPerTerm { get; set; }
    public int MaximumExamPerTerm { get; set; }
    public string NextTermBegin { get; set; } = string.Empty;
    public byte[] PrincipalSignature { get; set; } = [];
}
