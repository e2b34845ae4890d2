/*
 * Rebuilds page text from the positioned text runs that an iTextSharp content parser reports.
 * RenderText turns each run's baseline into a TextChunk holding its direction, its offset across
 * the line and its start and end along it, and counts the run's single-space width in stats. Both
 * result methods share one sort of the chunks, then walk them in order and start a new line
 * whenever a chunk is not on the same line as the one before. GetResultantText joins each line's
 * text directly, while GetFormattedText lays every character out in fixed-width columns. Every run
 * should arrive before the first result call, because only that call sorts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using iTextSharp.text.pdf.parser;
using iTextSharp.text.pdf;
using iTextSharp.text;

namespace CMEDB {
    class CMEDB_ExtractionStrategy : ITextExtractionStrategy, IRenderListener {
        /// <summary>
        /// Chunks stay in arrival order until the first result call sorts this list in place by
        /// direction, line and position along the line.
        /// </summary>
        private List<TextChunk> locationalResult = new List<TextChunk>();

        /// <summary>
        /// Set by whichever result method sorts first, so the other method and any repeated call
        /// reuse that order without sorting again.
        /// </summary>
        private bool IsLocationalResultSorted = false;

        /// <summary>
        /// Maps each single-space width seen by RenderText to the number of runs that reported it;
        /// a width seen for the first time is added with 0 and then counted once.
        /// </summary>
        public Dictionary<float, int> stats = new Dictionary<float, int>();
        
        public void BeginTextBlock() {
        }

        public void EndTextBlock() {
        }
        /// <summary>
        /// Returns the page as plain lines with chunks joined directly, with no column spacing; the
        /// chunks still in the buffer after the loop make the last line.
        /// </summary>
        public string GetResultantText() {
            if (!IsLocationalResultSorted) {
                locationalResult.Sort();
                IsLocationalResultSorted = true;
            }

            StringBuilder sb = new StringBuilder();
            TextChunk lastChunk = null;
            List<TextChunk> buffer = new List<TextChunk>();
            foreach (TextChunk chunk in locationalResult) {

                if (lastChunk != null) {
                    // Each chunk is compared only with its predecessor, so a line is a run of
                    // consecutive sorted chunks whose perpendicular offsets stay within 2.5 of
                    // their neighbours.
                    if (!chunk.SameLine(lastChunk)) {
                        sb.AppendLine(String.Join("", buffer.ConvertAll(c => c.text).ToArray()));
                        buffer.Clear();
                    }
                }
                buffer.Add(chunk);
                lastChunk = chunk;
            }
            // Writes the last buffered line; with no chunks at all it still appends an empty line,
            // so the result is a single line break.
            sb.AppendLine(String.Join("", buffer.ConvertAll(c => c.text).ToArray()));
            string sss = sb.ToString();
            return sss;
        }

        public string GetFormattedText(DBPDFFormatInfo formatInfo) {
            if (!IsLocationalResultSorted) {
                locationalResult.Sort();
                IsLocationalResultSorted = true;
            }

            StringBuilder sb = new StringBuilder();
            TextChunk lastChunk = null;
            List<TextChunk> buffer = new List<TextChunk>();
            double averCharSpacing = 0;
            int charSpacingSampleCount = 0;
            int currLine = 0;
            foreach (TextChunk chunk in locationalResult) {
                if (currLine > 60 && currLine < 95) {
                    if (chunk.charSpaceWidth < 10) {
                        charSpacingSampleCount++;
                        averCharSpacing += chunk.charSpaceWidth;
                    }
                }
                if (lastChunk != null) {
                    if (!chunk.SameLine(lastChunk)) {
                        // The finished line goes to ProcessLine with the character spacing from
                        // formatInfo as the column width.
                        ProcessLine(buffer, sb, formatInfo.CharSpacing);
                        buffer.Clear();
                        // The line break is appended only when a new line starts, so the final
                        // buffered line is passed to ProcessLine after the loop.
                        sb.AppendLine();
                        currLine++;
                    }
                }
                buffer.Add(chunk);
                lastChunk = chunk;
            }
            ProcessLine(buffer, sb, formatInfo.CharSpacing);

            return sb.ToString();
        }

        /// <summary>
        /// Pairs one non-space character with its estimated position along the line, so that
        /// ProcessLine can sort the characters of all chunks on a line from start to end.
        /// </summary>
        struct CP : IComparable<CP> {
            public char Char;
            public float Position;

            public int CompareTo(CP other) {
                return Position.CompareTo(other.Position);
            }

            public override string ToString() {
                return Char.ToString();
            }
        }

        /// <summary>
        /// Estimates where each non-space character sits along the line, sorts the characters by
        /// that position and writes them to sb, padding with spaces so each character lands near
        /// the column its position divided by charSpacing gives.
        /// </summary>
        private void ProcessLine(List<TextChunk> lineChunks, StringBuilder sb, float charSpacing) {
            List<CP> positions = new List<CP>();

            float pos = 0;

            foreach (TextChunk chunk in lineChunks) {
                float chunkWidth = chunk.distParallelEnd - chunk.distParallelStart;
                int spacesCount = 0;
                int charCount = 0;

                foreach (char ch in chunk.text) {
                    if (ch == ' ') spacesCount++;
                    else charCount++;
                }

                // Spaces are assumed to take the run's space width and the other characters to
                // share the rest evenly: a chunk "AB C" from 100 to 130 with space width 6 has one
                // space and three characters, so (30 - 6) / 3 = 8. An all-space chunk divides by
                // zero here, but no character then uses the result.
                float charWidth = (chunkWidth - spacesCount * chunk.charSpaceWidth) / charCount;

                // Each chunk restarts at its own start offset, so the gaps between chunks come
                // from where they were drawn. In the example A sits at 100, B at 108, the space
                // moves pos to 122 and C sits at 122.
                pos = chunk.distParallelStart;
                foreach (char ch in chunk.text) {
                    if (ch == ' ') {
                        pos += chunk.charSpaceWidth;
                    } else {
                        positions.Add(new CP() { Char = ch, Position = pos });
                        pos += charWidth;
                    }
                }
            }

            // List.Sort is not stable, so characters that share one position may come out in
            // either order.
            positions.Sort();

            int writtenChars = 0;
            foreach (CP cp in positions) {
                // writtenChars counts the columns already filled. With charSpacing 5: A at 100
                // needs 20 spaces and leaves writtenChars at 21; B at 108 gives 21.6 - 21 = 0.6,
                // truncated to 0; C at 122 gives 24.4 - 22 = 2.4, so 2 spaces. A character whose
                // column was already passed is written right after the previous one, since the
                // count is clamped at zero.
                int posInCharSpace = (int)Math.Max(0, cp.Position / charSpacing - writtenChars);
                sb.Append(new String(' ', posInCharSpace));
                sb.Append(cp.Char);
                writtenChars += posInCharSpace + 1;
            }
        }

        public void RenderText(TextRenderInfo renderInfo) {
            LineSegment baseline = renderInfo.GetBaseline();
            float width = renderInfo.GetSingleSpaceWidth();

            // A width not yet in the dictionary is added with 0 so that the increment below can
            // count it.
            if (!stats.ContainsKey(width)) stats.Add(width, 0);
            ++stats[width];

            // The baseline's ends fix the chunk's direction and its offsets; the space width is
            // kept for the spacing estimates in ProcessLine.
            TextChunk chunk = new TextChunk(renderInfo.GetText(), baseline.GetStartPoint(), baseline.GetEndPoint(), width);
            locationalResult.Add(chunk);
        }

        public void RenderImage(ImageRenderInfo renderInfo) {
        }

        
        /**
		 * Represents a chunk of text, it's orientation, and location relative to the orientation vector
		 */
        private class TextChunk : IComparable<TextChunk> {
            internal String text;
            internal Vector startLocation;
            internal Vector endLocation;
            internal Vector orientationVector;
            internal int orientationMagnitude;
            internal float distPerpendicular;
            internal float distParallelStart;
            internal float distParallelEnd;
            internal float charSpaceWidth;

            public TextChunk(String str, Vector startLocation, Vector endLocation, float charSpaceWidth) {
                this.text = str;
                this.startLocation = startLocation;
                this.endLocation = endLocation;
                this.charSpaceWidth = charSpaceWidth;

                Vector oVector = endLocation.Subtract(startLocation);
                // A zero-length baseline has no direction, so it is treated as horizontal text,
                // (1, 0, 0), before normalising.
                if (oVector.Length == 0) {
                    oVector = new Vector(1, 0, 0);
                }
                orientationVector = oVector.Normalize();
                // The angle in radians times 1000, truncated to int: horizontal text gives 0 and
                // text running straight up gives atan2(1, 0) * 1000, about 1570. Chunks must match
                // exactly on this value to share a line.
                orientationMagnitude = (int)(Math.Atan2(orientationVector[Vector.I2], orientationVector[Vector.I1]) * 1000);

                // see http://mathworld.wolfram.com/Point-LineDistance3-Dimensional.html
                Vector origin = new Vector(0, 0, 1);
                // For horizontal text this value depends only on the baseline's y coordinate, so
                // chunks on one baseline share it and lines at different heights differ.
                distPerpendicular = (startLocation.Subtract(origin)).Cross(orientationVector)[Vector.I3];

                // Offsets of the baseline ends along the text direction; for horizontal text they
                // are the x coordinates.
                distParallelStart = orientationVector.Dot(startLocation);
                distParallelEnd = orientationVector.Dot(endLocation);
            }

            public void PrintDiagnostics() {
                Console.WriteLine("Text (@" + startLocation + " -> " + endLocation + "): " + text);
                Console.WriteLine("orientationMagnitude: " + orientationMagnitude);
                Console.WriteLine("distPerpendicular: " + distPerpendicular);
                Console.WriteLine("distParallel: " + distParallelStart);
            }

            public bool SameLine(TextChunk a) {
                if (orientationMagnitude != a.orientationMagnitude) return false;
                // Offsets of 700.0 and 701.9 count as one line, while 700 and 703 do not.
                if (CompareFloats(distPerpendicular, a.distPerpendicular, 2.5f) != 0) return false;

                return true;
            }

            /// <summary>
            /// Gap from the end of other to the start of this chunk along the line; it is negative
            /// when the two overlap.
            /// </summary>
            public float DistanceFromEndOf(TextChunk other) {
                float dist = (distParallelStart - other.distParallelEnd);
                return dist;
            }

            /// <summary>
            /// Orders by direction, then by line, then left to right. Because of the 2.5 tolerance,
            /// this order is not strictly transitive across chained near-equal lines.
            /// </summary>
            public int CompareTo(TextChunk rhs) {
                if (this == rhs) return 0;

                int rslt;
                rslt = CompareInts(orientationMagnitude, rhs.orientationMagnitude);
                if (rslt != 0) return rslt;

                rslt = CompareFloats(distPerpendicular, rhs.distPerpendicular, 2.5f);
                if (rslt != 0) return rslt;

                rslt = distParallelStart.CompareTo(rhs.distParallelStart);
                return rslt;
            }

            private static int CompareInts(int int1, int int2) {
                return int1 == int2 ? 0 : int1 < int2 ? -1 : 1;
            }

            /// <summary>
            /// A difference smaller than threshold counts as equal: 10 and 12 with threshold 2.5
            /// give 0, while 10 and 13 give -1. With the default threshold of 0 the test never
            /// passes, so the values are compared exactly.
            /// </summary>
            private static int CompareFloats(float f1, float f2, float threshold = 0) {
                if (Math.Abs(f1 - f2) < threshold) return 0;
                return f1.CompareTo(f2);
            }

            public override string ToString() {
                return text;
            }
        }
    }
}
