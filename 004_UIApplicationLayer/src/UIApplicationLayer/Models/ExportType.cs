/*
 * Names the PDF and Excel download, upload and template-summary export kinds.
 */
namespace UIApplicationLayer.Models;

public enum ExportTypeEnum
{
    DownloadPdf,
    UploadPdf,
    DownloadExcel,
    UploadExcel,
    TemplateSummaryPdf,
    TemplateSummaryExcel
}
