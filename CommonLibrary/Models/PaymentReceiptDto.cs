/*
 * One receipt for a student fee: its bytes (an empty array by default), extension, ids and last
 * change time.
 */
namespace CommonLibrary.Models;

public class PaymentReceiptDto
{
    public string Extension { get; set; } = string.Empty;
    public StudentFeesId FeeId { get; set; }
    public ReceiptId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public byte[] Receipt { get; set; } = [];
}
