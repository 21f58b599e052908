// Part of the stand-in for the Galrotro server (see README): the PDFs its export routes send, written with
// PdfSharpCore in the DejaVu fonts of /usr/share/fonts — a title, lines of text and plain tables, pages added as they fill.
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace GalrotroServer;

public sealed class PdfReport
{
    private const double Margin = 40, RowHeight = 16;
    private readonly PdfDocument _document = new();
    private readonly XFont _font = new("DejaVu Sans", 9), _bold = new("DejaVu Sans", 9, XFontStyle.Bold);
    private XGraphics _page = null!;
    private double _y;

    public PdfReport(string title)
    {
        _document.Info.Title = title;
        NewPage();
        _page.DrawString(title, new XFont("DejaVu Sans", 15, XFontStyle.Bold), XBrushes.Black, Margin, _y + 15);
        _y += 28;
    }

    private double Width => _page.PageSize.Width - 2 * Margin;

    private void NewPage()
    {
        _page?.Dispose();
        _page = XGraphics.FromPdfPage(_document.AddPage());
        _y = Margin;
    }

    private void Room(double height)
    {
        if (_y + height > _page.PageSize.Height - Margin)
            NewPage();
    }

    public PdfReport Line(string text, bool bold = false)
    {
        Room(RowHeight);
        _page.DrawString(Fit(text, bold ? _bold : _font, Width), bold ? _bold : _font, XBrushes.Black, Margin, _y + 11);
        _y += RowHeight;
        return this;
    }

    /// <summary>A table with a bold header row; columns as wide as their longest text, repeated header on new pages.</summary>
    public PdfReport Table(IReadOnlyList<string> header, IEnumerable<IReadOnlyList<string>> rows)
    {
        var all = rows.ToList();
        var chars = header.Select((h, i) => Math.Max(3, all.Select(r => i < r.Count ? r[i].Length : 0).Append(h.Length).Max())).ToArray();
        var widths = chars.Select(c => Width * c / chars.Sum()).ToArray();
        _y += 4;
        Row(header, widths, true);
        foreach (var row in all)
        {
            if (_y + RowHeight > _page.PageSize.Height - Margin)
            {
                NewPage();
                Row(header, widths, true);
            }
            Row(row, widths, false);
        }
        _y += 8;
        return this;
    }

    private void Row(IReadOnlyList<string> cells, double[] widths, bool header)
    {
        Room(RowHeight);
        var x = Margin;
        for (var i = 0; i < widths.Length; i++)
        {
            var box = new XRect(x, _y, widths[i], RowHeight);
            if (header)
                _page.DrawRectangle(XBrushes.LightGray, box);
            _page.DrawRectangle(XPens.Gray, box);
            _page.DrawString(Fit(i < cells.Count ? cells[i] : string.Empty, header ? _bold : _font, widths[i] - 6), header ? _bold : _font, XBrushes.Black, x + 3, _y + 11);
            x += widths[i];
        }
        _y += RowHeight;
    }

    private string Fit(string text, XFont font, double width)
    {
        while (text.Length > 0 && _page.MeasureString(text, font).Width > width)
            text = text[..^1];
        return text;
    }

    public byte[] ToBytes()
    {
        _page.Dispose();
        using var stream = new MemoryStream();
        _document.Save(stream);
        return stream.ToArray();
    }
}
