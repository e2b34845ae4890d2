// Stand-in for iTextSharp 5's text-reading API (iTextSharp 5 is not served here): only the members that
// CMEDBParser and CMEDB_ExtractionStrategy call. PdfPig interprets each page; every letter it finds is
// reported to the IRenderListener as one TextRenderInfo.
using System;
using System.IO;

namespace iTextSharp.text.pdf.parser
{
    public interface IRenderListener
    {
        void BeginTextBlock();
        void RenderText(TextRenderInfo renderInfo);
        void EndTextBlock();
        void RenderImage(ImageRenderInfo renderInfo);
    }

    public interface ITextExtractionStrategy : IRenderListener
    {
        string GetResultantText();
    }

    public abstract class RenderFilter
    {
        public virtual bool AllowText(TextRenderInfo renderInfo)
        {
            return true;
        }
    }

    /// <summary>Hands on to its delegate only the text that every filter allows.</summary>
    public class FilteredTextRenderListener : IRenderListener
    {
        readonly IRenderListener deleg;
        readonly RenderFilter[] filters;

        public FilteredTextRenderListener(IRenderListener deleg, RenderFilter[] filters)
        {
            this.deleg = deleg;
            this.filters = filters;
        }

        public void BeginTextBlock() { deleg.BeginTextBlock(); }

        public void EndTextBlock() { deleg.EndTextBlock(); }

        /// <summary>
        /// Images reach the delegate unfiltered here, while iTextSharp's FilteredTextRenderListener
        /// passes an image on only when every filter's AllowImage allows it.
        /// </summary>
        public void RenderImage(ImageRenderInfo renderInfo) { deleg.RenderImage(renderInfo); }

        public void RenderText(TextRenderInfo renderInfo)
        {
            foreach (var filter in filters)
                if (!filter.AllowText(renderInfo))
                    return;
            deleg.RenderText(renderInfo);
        }
    }

    public class ImageRenderInfo
    {
    }

    public static class ContentByteUtils
    {
        /// <summary>The page's content stream, written out from the operations PdfPig read.</summary>
        public static byte[] GetContentBytesForPage(PdfReader reader, int pageN)
        {
            var output = new MemoryStream();
            foreach (var operation in reader.GetPageN(pageN).GetAsDict(PdfName.RESOURCES).Page.Operations)
                operation.Write(output);
            return output.ToArray();
        }
    }

    public class PdfContentStreamProcessor
    {
        readonly IRenderListener renderListener;

        public PdfContentStreamProcessor(IRenderListener renderListener)
        {
            this.renderListener = renderListener;
        }

        /// <summary>
        /// Reports each letter of the page that the resources belong to: its text, its baseline and, as
        /// single space width, its advance width (PdfPig gives no per-font space width).
        /// </summary>
        public void ProcessContent(byte[] contentBytes, PdfDictionary resources)
        {
            // contentBytes is ignored, and the letters come from the PdfPig page that resources
            // carries, inside one Begin/EndTextBlock pair per call; iTextSharp instead parses the
            // bytes and reports each text-showing operator's string within its own BT/ET block.
            renderListener.BeginTextBlock();
            foreach (var letter in resources.Page.Letters)
            {
                var start = new Vector((float)letter.StartBaseLine.X, (float)letter.StartBaseLine.Y, 1);
                var end = new Vector((float)letter.EndBaseLine.X, (float)letter.EndBaseLine.Y, 1);
                renderListener.RenderText(new TextRenderInfo(letter.Value, new LineSegment(start, end), (float)letter.Width));
            }
            renderListener.EndTextBlock();
        }
    }

    public class TextRenderInfo
    {
        readonly string text;
        readonly LineSegment baseline;
        readonly float singleSpaceWidth;

        public TextRenderInfo(string text, LineSegment baseline, float singleSpaceWidth)
        {
            this.text = text;
            this.baseline = baseline;
            this.singleSpaceWidth = singleSpaceWidth;
        }

        public string GetText() { return text; }

        public LineSegment GetBaseline() { return baseline; }

        public float GetSingleSpaceWidth() { return singleSpaceWidth; }
    }

    public class LineSegment
    {
        readonly Vector startPoint;
        readonly Vector endPoint;

        public LineSegment(Vector startPoint, Vector endPoint)
        {
            this.startPoint = startPoint;
            this.endPoint = endPoint;
        }

        public Vector GetStartPoint() { return startPoint; }

        public Vector GetEndPoint() { return endPoint; }
    }

    public class Vector
    {
        public const int I1 = 0;
        public const int I2 = 1;
        public const int I3 = 2;

        readonly float[] values;

        public Vector(float x, float y, float z)
        {
            values = new[] { x, y, z };
        }

        public float this[int index] { get { return values[index]; } }

        public float Length { get { return (float)Math.Sqrt(Dot(this)); } }

        public Vector Subtract(Vector v)
        {
            return new Vector(values[I1] - v[I1], values[I2] - v[I2], values[I3] - v[I3]);
        }

        public Vector Normalize()
        {
            float l = Length;
            return new Vector(values[I1] / l, values[I2] / l, values[I3] / l);
        }

        /// <summary>The cross product of this vector and v.</summary>
        public Vector Cross(Vector v)
        {
            return new Vector(
                values[I2] * v[I3] - values[I3] * v[I2],
                values[I3] * v[I1] - values[I1] * v[I3],
                values[I1] * v[I2] - values[I2] * v[I1]);
        }

        public float Dot(Vector v)
        {
            return values[I1] * v[I1] + values[I2] * v[I2] + values[I3] * v[I3];
        }

        public override string ToString()
        {
            return values[I1] + "," + values[I2] + "," + values[I3];
        }
    }
}
