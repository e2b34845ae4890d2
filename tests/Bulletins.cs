using System.IO;
using System.Linq;
using CMEDB;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace Tests
{
    /// <summary>
    /// Makes bulletin section PDFs: each line in Courier at font size CharSpacing/0.6, so one
    /// character is one column of the format's ruler, starting half a character in.
    /// </summary>
    static class Bulletins
    {
        public const string Footer = "THE INFORMATION CONTAINED IN THIS REPORT IS COMPILED FOR THE CONVENIENCE OF SUBSCRIBERS";

        public static byte[] Pdf(float charSpacing, params string[][] pages)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Courier);
            foreach (var lines in pages)
            {
                var page = builder.AddPage(700, 900);
                for (int i = 0; i < lines.Length; i++)
                    if (lines[i].Length > 0)
                        page.AddText(lines[i], charSpacing / 0.6, new PdfPoint(charSpacing / 2, 880 - 8 * i), font);
            }
            return builder.Build();
        }

        /// <summary>A page: FINAL, the header, the body and the footer as its last line.</summary>
        public static string[] Page(string header, params string[] body)
        {
            return new[] { "FINAL", header }.Concat(body).Concat(new[] { Footer }).ToArray();
        }

        /// <summary>Each value written from the column that the ruler gives it.</summary>
        public static string Row(int[] positions, params string[] values)
        {
            var line = new string(' ', positions.Last() + 20).ToCharArray();
            for (int i = 0; i < values.Length; i++)
                values[i].CopyTo(0, line, positions[i], values[i].Length);
            return new string(line).TrimEnd();
        }

        public static int[] OptColumns(int sectionCode)
        {
            return CMEDBParser.supportedFormats.Single(f => f.SectionCode == sectionCode).SplitPositionsOpt;
        }

        public static string Write(string directory, string name, byte[] data)
        {
            var path = Path.Combine(directory, name);
            File.WriteAllBytes(path, data);
            return path;
        }
    }
}
