using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;

namespace BelneLia.ProcessTools.Rules
{
    /// <summary>
    /// Gives advice on an XML document: validates it against a schema, then runs each rule
    /// of a rule set over it.
    /// </summary>
    /// <remarks>
    /// <para>The rules document holds <c>rule</c> elements (anywhere below its root). Each has a
    /// <c>match</c> attribute, an XPath expression selecting nodes of the checked document, and
    /// the advice text as its content; the advice is given once for every node the expression
    /// selects.</para>
    /// <para>In the text, <c>{path}</c> is replaced by the string value of the XPath expression
    /// <c>path</c> evaluated from the selected node, e.g. <c>{FurnaceName}</c> or
    /// <c>{TubeTemperature/@value}</c>; <c>{{</c> and <c>}}</c> stand for braces.</para>
    /// </remarks>
    public class AdviceRuleEngine
    {
        #region Private Fields

        /// <summary>
        /// The XML schema (XSD) that the checked document must follow.
        /// </summary>
        private XPathNavigator _schema;

        /// <summary>
        /// The rules document.
        /// </summary>
        private XPathNavigator _rules;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the XML schema (XSD) that the checked document must follow; when
        /// <see langword="null" />, the document is not validated.
        /// </summary>
        public XPathNavigator Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }

        /// <summary>
        /// Gets or sets the rules document (see the class remarks for its form).
        /// </summary>
        public XPathNavigator Rules
        {
            get { return _rules; }
            set { _rules = value; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Validates <paramref name="document" /> against <see cref="Schema" /> and runs
        /// every rule of <see cref="Rules" /> over it.
        /// </summary>
        /// <param name="document">The document to advise on.</param>
        /// <returns>The advice lines, in the order of the rules.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="document" /> cannot be
        /// <see langword="null" />.</exception>
        /// <exception cref="InvalidOperationException"><see cref="Rules" /> is not set.</exception>
        /// <exception cref="XmlSchemaException">The schema is not valid, or the document does
        /// not follow it.</exception>
        /// <exception cref="XPathException">A rule's expression is not valid XPath.</exception>
        public IList<String> Advise(IXPathNavigable document)
        {
            if (document == null) { throw new ArgumentNullException("document"); }
            if (_rules == null) { throw new InvalidOperationException("The advice rules are not set."); }
            XPathNavigator navigator = document.CreateNavigator();
            if (_schema != null)
            {
                Validate(navigator);
            }
            List<String> advice = new List<String>();
            XPathNodeIterator rules = _rules.Select("//rule");
            while (rules.MoveNext())
            {
                String match = rules.Current.GetAttribute("match", String.Empty);
                String text = rules.Current.Value.Trim();
                XPathNodeIterator nodes = navigator.Select(match);
                while (nodes.MoveNext())
                {
                    advice.Add(Expand(text, nodes.Current));
                }
            }
            return advice;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Validates the document at <paramref name="navigator" /> against <see cref="Schema" />.
        /// </summary>
        /// <param name="navigator">The document to validate.</param>
        /// <exception cref="XmlSchemaException">The schema is not valid, or the document does
        /// not follow it.</exception>
        private void Validate(XPathNavigator navigator)
        {
            XmlSchemaSet schemas = new XmlSchemaSet();
            using (XmlReader reader = _schema.ReadSubtree())
            {
                schemas.Add(XmlSchema.Read(reader, null));
            }
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ConformanceLevel = ConformanceLevel.Auto;
            settings.ValidationType = ValidationType.Schema;
            settings.Schemas = schemas;
            // With no handler set, the reader throws on the first validation error.
            using (XmlReader reader = XmlReader.Create(navigator.ReadSubtree(), settings))
            {
                while (reader.Read())
                {
                }
            }
        }

        /// <summary>
        /// Replaces each <c>{path}</c> of <paramref name="text" /> by the string value of the
        /// XPath expression <c>path</c> evaluated from <paramref name="node" />.
        /// </summary>
        /// <param name="text">The advice text.</param>
        /// <param name="node">The node the rule matched.</param>
        /// <returns>The advice line.</returns>
        private static String Expand(String text, XPathNavigator node)
        {
            StringBuilder line = new StringBuilder();
            Int32 index = 0;
            while (index < text.Length)
            {
                Char ch = text[index];
                if ((ch == '{' || ch == '}') && index + 1 < text.Length && text[index + 1] == ch)
                {
                    line.Append(ch);
                    index += 2;
                }
                else if (ch == '{' && text.IndexOf('}', index) > index)
                {
                    Int32 end = text.IndexOf('}', index);
                    String path = text.Substring(index + 1, end - index - 1);
                    line.Append(Convert.ToString(node.Evaluate("string(" + path + ")"), CultureInfo.InvariantCulture));
                    index = end + 1;
                }
                else
                {
                    line.Append(ch);
                    index++;
                }
            }
            return line.ToString();
        }
        #endregion
    }
}
