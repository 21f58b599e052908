/*
 * Record for one department of a license: name, description, date and last-modified time; strings
 * start empty.
 */
namespace CommonLibrary.Models;

public record DepartmentModel
{
    public DateTime Date { get; set; }
    public string DepartmentName { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public DepartmentId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
}
