/*
 * Reads the header of a question list XML file: a numeric version from the root's Version
 * attribute and a name from its Name element. The private constructor means instances come only
 * from Load, which parses the whole file at once.
 */
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace CPSProUI.QuestionEditor.Model
{
    public class QuestionListFile
    {
        private QuestionListFile() { }

        public string FullPath { get; private set; }
        public string FileName => Path.GetFileNameWithoutExtension(FullPath);

        public string Name { get; private set; }
        public double Version { get; private set; }

        public static QuestionListFile Load(string path)
        {
            var file = new QuestionListFile { FullPath = path };

            file.ConvertFromXDocument(XDocument.Load(path));

            return file;
        }

        private void ConvertFromXDocument(XDocument theDoc)
        {
            // With no root, Version and Name keep their defaults of 0 and null.
            if (theDoc == null || theDoc.Root == null) return;

            var version = 1.0;
            var attr = theDoc.Root.Attribute("Version");
            // Uses the invariant culture, so "2.5" parses to 2.5 on any machine. A missing
            // attribute yields 1.0, but a value that cannot be parsed sets version to 0, because
            // TryParse overwrites it.
            double.TryParse(attr != null ? attr.Value : "1.0", NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out version);

            Version = version;

            if (theDoc.Root.Element("Name") == null)
            {
                Name = string.Empty;
                return;
            }

            Name = theDoc.Root.Element("Name").Value;
        }
    }
}
