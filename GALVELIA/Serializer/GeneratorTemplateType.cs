/*
 * Loads an XML document of named text templates from an embedded assembly resource and returns
 * template bodies by name through the indexer, while holding a string writer that callers fill
 * with generated text. Disposing releases the writer; the finalizer path leaves it alone.
 */
using System;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace GALVELIA.Serializer
{

    public class GeneratorTemplateType : IDisposable
    {
        TextWriter m_Writer;

        /// <summary>
        /// a write to this element contributes to the text
        /// </summary>
        public TextWriter Writer
        {
            get
            {
                return this.m_Writer;
            }
        }

        private readonly XmlDocument _templatesDoc;

        public string this[string name]
        {
            get 
            {
                // A document with no root element fails here rather than in the search below.
                if (_templatesDoc.DocumentElement == null)
                    throw new ApplicationException("Invalid template document");

                // Checks each Template child of the root in document order, and the first exact,
                // case-sensitive name match wins.
                foreach (XmlNode node in _templatesDoc.DocumentElement.SelectNodes("Template"))
                {
                    var element = node as XmlElement;
                    if (element != null && element.HasAttribute("name") && element.GetAttribute("name") == name)
                        return node.InnerText.TrimStart('\r','\n');
                }
                throw new ArgumentException(string.Format("Unable to find a template called {0}", name));
            }
        }

        /// <summary>
        /// load the named template document from the assembly resources
        /// </summary>
        public GeneratorTemplateType(string template)
        {
            var assem = typeof(GeneratorTemplateType).Assembly;
            // The resource name is built from the argument, so "Foo" looks for
            // "GALVELIA.Serializer.Foo.xml"; a missing resource gives a null stream.
            var templateStream = assem.GetManifestResourceStream(string.Format("GALVELIA.Serializer.{0}.xml", template));

            _templatesDoc = new XmlDocument();
            if (templateStream == null)
                throw new ApplicationException("unexpected null stream - should be an assembly resource");

            _templatesDoc.Load(templateStream);
            // Numbers and dates formatted into the writer follow the current culture.
            m_Writer = new StringWriter(CultureInfo.CurrentCulture);
        }

        ~GeneratorTemplateType()
        {
            this.Dispose(false);
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose call disposes the writer.
            if (disposing)
            {
                m_Writer.Dispose();
            }
        }
        #endregion
    }
}
