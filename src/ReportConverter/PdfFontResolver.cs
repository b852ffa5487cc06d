using System;
using System.IO;
using PdfSharp.Fonts;

namespace TorteBex.ReportConverter
{
    /// <summary>
    /// Gives PdfReport its one typeface, DejaVu Sans (regular and bold), from Debian's fonts-dejavu
    /// folder or the system's fonts folder.
    /// </summary>
    internal sealed class PdfFontResolver : IFontResolver
    {
        private static readonly string[] Folders =
        {
            "/usr/share/fonts/truetype/dejavu",
            Environment.GetFolderPath(Environment.SpecialFolder.Fonts)
        };

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            return new FontResolverInfo(bold ? "DejaVuSans-Bold" : "DejaVuSans");
        }

        public byte[] GetFont(string faceName)
        {
            foreach (string lFolder in Folders)
            {
                string lPath = Path.Combine(lFolder, faceName + ".ttf");
                if (File.Exists(lPath))
                    return File.ReadAllBytes(lPath);
            }
            throw new FileNotFoundException("The font " + faceName + ".ttf is in none of: " + string.Join(", ", Folders));
        }
    }
}
