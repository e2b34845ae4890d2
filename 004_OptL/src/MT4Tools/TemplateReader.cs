/*
 * Presents a line-based template file as an XmlReader stream, one line at a time. Lines "<name>"
 * and "</name>" become start and end elements, a "key=value" line becomes an element named key
 * that holds a text node, and an empty line becomes whitespace. Attributes, namespaces and depth
 * are not provided: attribute queries report none, and most other members throw
 * NotSupportedException.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;

namespace MT4Tools
{
    public class TemplateReader : XmlReader
    {
        /// <summary>
        /// All lines are read at construction; lineN indexes the next one, and CurrentLine becomes
        /// null once it passes the end, which makes Read return false.
        /// </summary>
        string[] lines;

        public int lineN = 0;

        string CurrentLine { get { return lineN >= lines.Length ? null : lines[lineN]; } }

        
        ReadState state;

        public TemplateReader(string templatePath)
        {
            // The file is decoded with code page 1251.
            lines = File.ReadAllLines(templatePath, Encoding.GetEncoding(1251));
            this.state = ReadState.Initial;
        }

        

        public override int AttributeCount
        {
            get { return 0; }
        }

        public override string BaseURI
        {
            get { return "Не используется в данном проекте"; }
        }

        public override void Close()
        {
            throw new NotSupportedException();
        }

        public override int Depth
        {
            get { throw new NotSupportedException(); }
        }

        public override bool EOF
        {
            get { throw new NotSupportedException(); }
        }

        public override string GetAttribute(int i)
        {
            throw new NotSupportedException();
        }

        public override string GetAttribute(string name, string namespaceURI)
        {
            throw new NotSupportedException();
        }

        public override string GetAttribute(string name)
        {
            throw new NotSupportedException();
        }

        public override bool HasValue
        {
            get { throw new NotSupportedException(); }
        }

        public override bool IsEmptyElement
        {
            get { return false; }
        }
        string localName;
        public override string LocalName
        {
            get { return localName; }
        }

        public override string LookupNamespace(string prefix)
        {
            throw new NotSupportedException();
        }

        public override bool MoveToAttribute(string name, string ns)
        {
            throw new NotSupportedException();
        }

        public override bool MoveToAttribute(string name)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only switches the node type back to Element, since there is never an attribute position
        /// to leave.
        /// </summary>
        public override bool MoveToElement()
        {
            this.nodeType = XmlNodeType.Element;
            return true;
        }

        public override bool MoveToFirstAttribute()
        {
            return false;
        }

        public override bool MoveToNextAttribute()
        {
            return false;
        }

        public override XmlNameTable NameTable
        {
            get { throw new NotSupportedException(); }
        }

        public override string NamespaceURI
        {
            get { return string.Empty; }
        }

        XmlNodeType nodeType = XmlNodeType.None;
        /// <summary>
        /// Tracks which of the three nodes of a key=value line comes next; the line is consumed
        /// only after the last one.
        /// </summary>
        SimpleElementState readingSimpleElementState = SimpleElementState.none;
        enum SimpleElementState { none, content, end };
        public override XmlNodeType NodeType
        {
            get { return this.nodeType; }
        }

        public override string Prefix
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Each call advances at most one line; state becomes Interactive on the first call and
        /// stays so after the end.
        /// </summary>
        public override bool Read()
        {
            this.state = ReadState.Interactive;

            string line =CurrentLine;
            if (line == null)
            {
                return false;
            }
            if (line.StartsWith("</"))
            {
                this.nodeType = XmlNodeType.EndElement;
                this.lineN++;
            }
            else if (line.StartsWith("<"))
            {
                // Strips the first and last characters, so "<chart>" yields chart; end lines keep
                // the previous LocalName.
                this.localName = line.Substring(1, line.Length - 2);
                this.nodeType = XmlNodeType.Element;
                this.lineN++;
            }
            else if (line.Contains("="))
            {
                // One line yields three reads: "period=60" gives Element "period", then Text "60",
                // then EndElement. The split is at the first '=', so "a=b=c" gives the value
                // "b=c".
                switch (readingSimpleElementState)
                {
                    case SimpleElementState.none:
                        this.nodeType = XmlNodeType.Element;
                        this.localName = line.Substring(0, line.IndexOf('='));
                        readingSimpleElementState = SimpleElementState.content;
                        break;

                    case SimpleElementState.content:
                        this.nodeType = XmlNodeType.Text;
                        readingSimpleElementState = SimpleElementState.end;
                        this.currentValue = line.Substring(line.IndexOf('=')+1);
                        break;
                    case SimpleElementState.end:
                        readingSimpleElementState = SimpleElementState.none;
                        this.nodeType = XmlNodeType.EndElement;
                        this.lineN++;

                        break;
                }

            }
            else if (string.IsNullOrEmpty(line))
            {
                // Empty lines are reported as whitespace; any other line with neither a leading
                // '<' nor an '=' throws.
                this.nodeType = XmlNodeType.Whitespace;
                this.lineN++;
            }
            else throw new Exception();
            
            return true;
        }

        public override bool ReadAttributeValue()
        {
            return false;
        }

        public override ReadState ReadState
        {
            get { return state; }
        }

        public override void ResolveEntity()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Set only by text nodes and kept until the next one, so Value on an element node returns
        /// the last text read.
        /// </summary>
        string currentValue;
        public override string Value
        {
            get { return currentValue; }
        }
    }
}
