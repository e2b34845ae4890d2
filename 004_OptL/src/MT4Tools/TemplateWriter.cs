using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace MT4Tools
{
    /// <summary>
    /// Writes a document read through TemplateReader back in MT4's line format: an element with
    /// child elements as "&lt;name&gt;" ... "&lt;/name&gt;" lines, any other as "name=value".
    /// </summary>
    public static class TemplateWriter
    {
        public static void Write(XmlDocument document, string templatePath)
        {
            using (var writer = new StreamWriter(templatePath, false, Encoding.GetEncoding(1251)))
            {
                writer.NewLine = "\r\n";
                WriteElement(writer, document.DocumentElement);
            }
        }

        static void WriteElement(TextWriter writer, XmlElement element)
        {
            var children = element.ChildNodes.OfType<XmlElement>().ToList();
            if (children.Count == 0)
            {
                writer.WriteLine(element.LocalName + "=" + element.InnerText);
                return;
            }
            writer.WriteLine("<" + element.LocalName + ">");
            foreach (var child in children)
                WriteElement(writer, child);
            writer.WriteLine("</" + element.LocalName + ">");
        }
    }
}
