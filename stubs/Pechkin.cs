/*
 * Stand-in for the Pechkin HTML-to-PDF renderer. The renderer is not rebuilt: Convert writes a
 * minimal one-page PDF that holds the page's text, one table row or paragraph a line.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Pechkin
{
    /// <summary>
    /// The real GlobalConfig carries document settings such as paper size and margins; this stub
    /// has none.
    /// </summary>
    public class GlobalConfig
    {
    }

    public class SimplePechkin
    {
        private const int PAGE_WIDTH = 842, PAGE_HEIGHT = 595, MARGIN = 36, LINE_HEIGHT = 10;

        /// <summary>
        /// The config is ignored, so every PDF gets the fixed landscape page size and margins
        /// above, while the real SimplePechkin hands the config's settings to the renderer.
        /// </summary>
        public SimplePechkin(GlobalConfig config)
        {
        }

        public byte[] Convert(string html)
        {
            string text = Regex.Replace(html ?? "", "<(head|script|style)[^>]*>.*?</\\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "</tr>|<br[^>]*>|</p>|</h\\d>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "</td>", "  ", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));

            StringBuilder content = new StringBuilder("BT /F1 8 Tf " + LINE_HEIGHT + " TL " + MARGIN + " " + (PAGE_HEIGHT - MARGIN) + " Td\n");
            int maxLines = (PAGE_HEIGHT - 2 * MARGIN) / LINE_HEIGHT;
            int lineCount = 0;
            foreach (string line in text.Split('\n'))
            {
                string trimmed = Regex.Replace(line, "\\s+", " ").Trim();
                if (trimmed.Length == 0)
                    continue;
                // Text that doesn't fit on the one page is dropped, unlike the real renderer,
                // which lays the HTML out over as many pages as it needs.
                if (++lineCount > maxLines)
                    break;
                content.Append("(" + trimmed.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '\n");
            }
            content.Append("ET");

            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            string stream = content.ToString();
            List<string> objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + PAGE_WIDTH + " " + PAGE_HEIGHT + "] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + latin1.GetByteCount(stream) + " >>\nstream\n" + stream + "\nendstream"
            };

            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(latin1.GetByteCount(pdf.ToString()));
                pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            int xref = latin1.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10") + " 00000 n \n");
            pdf.Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return latin1.GetBytes(pdf.ToString());
        }
    }
}
