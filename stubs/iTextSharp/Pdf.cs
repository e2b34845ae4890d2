// Stand-in for iTextSharp 5's text-reading API (iTextSharp 5 is not served here): only the members that
// CMEDBParser calls. The served package PdfPig opens and reads the document.
using System.Collections.Generic;
using System.IO;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace iTextSharp.text.pdf
{
    public class PdfReader
    {
        readonly PdfDocument document;
        readonly Dictionary<int, PdfDictionary> pages = new Dictionary<int, PdfDictionary>();

        /// <summary>Reads the stream to its end and leaves it open, so a caller can go on reading the next zip entry.</summary>
        public PdfReader(Stream source)
        {
            var buffer = new MemoryStream();
            source.CopyTo(buffer);
            document = PdfDocument.Open(buffer.ToArray());
        }

        public PdfReader(string path)
        {
            document = PdfDocument.Open(File.ReadAllBytes(path));
        }

        public int NumberOfPages { get { return document.NumberOfPages; } }

        public void Close()
        {
            document.Dispose();
        }

        /// <summary>The page dictionary of page n, counted from 1; PdfPig reads each page once.</summary>
        public PdfDictionary GetPageN(int n)
        {
            PdfDictionary page;
            if (!pages.TryGetValue(n, out page))
            {
                pages.Add(n, page = new PdfDictionary(document.GetPage(n)));
                page.Put(PdfName.RESOURCES, new PdfDictionary(page.Page));
            }
            return page;
        }
    }

    public class PdfName
    {
        public static readonly PdfName RESOURCES = new PdfName("Resources");

        readonly string name;

        public PdfName(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return "/" + name;
        }
    }

    /// <summary>A page's dictionary, or its resources; both know the PdfPig page they belong to.</summary>
    public class PdfDictionary
    {
        readonly Dictionary<PdfName, PdfDictionary> entries = new Dictionary<PdfName, PdfDictionary>();

        internal Page Page { get; private set; }

        internal PdfDictionary(Page page)
        {
            Page = page;
        }

        internal void Put(PdfName key, PdfDictionary value)
        {
            entries[key] = value;
        }

        public PdfDictionary GetAsDict(PdfName key)
        {
            PdfDictionary value;
            return entries.TryGetValue(key, out value) ? value : null;
        }
    }
}
