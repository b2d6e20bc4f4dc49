using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

using BelneLia.Ethylene.Database;

namespace BelneLia.Common.Library
{
    /// <summary>
    /// Writes an HTML report through an <see cref="System.Xml.XmlWriter" />: sections,
    /// paragraphs, bullet lists, tables and links, then saves or shows the document.
    /// </summary>
    /// <remarks>Call <see cref="DocumentBegin" /> first and <see cref="DocumentEnd" /> last,
    /// then <see cref="Save" /> or <see cref="Show" />.</remarks>
    public class Report
    {
        #region Private Fields

        /// <summary>
        /// The style sheet written in the document head.
        /// </summary>
        private const String StyleSheet =
            "body{font-family:sans-serif;font-size:10pt;}" +
            "table{border-collapse:collapse;margin:4px 0px;}" +
            "th,td{border:1px solid #a0a0a0;padding:2px 6px;vertical-align:top;}" +
            "th{background-color:#e8e8e8;}" +
            "th.left{text-align:left;}" +
            "div.footer{margin-top:12px;border-top:1px solid #a0a0a0;font-size:8pt;color:#606060;}";

        /// <summary>
        /// The stream the document is written to.
        /// </summary>
        private MemoryStream _stream;

        /// <summary>
        /// The writer over <see cref="_stream" />.
        /// </summary>
        private XmlWriter _writer;

        /// <summary>
        /// The depth of the open sections.
        /// </summary>
        private Int32 _depth;

        /// <summary>
        /// Whether <see cref="DocumentEnd" /> writes a footer line.
        /// </summary>
        private Boolean _includeFooter = true;
        #endregion

        #region Infrastructure

        /// <summary>
        /// Initializes a new instance of the <see cref="Report" /> class.
        /// </summary>
        public Report()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            settings.OmitXmlDeclaration = true;
            settings.Indent = false;
            _stream = new MemoryStream();
            _writer = XmlWriter.Create(_stream, settings);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the underlying <see cref="System.Xml.XmlWriter" />, to write elements
        /// that the report has no method for.
        /// </summary>
        public XmlWriter XmlWriter
        {
            get { return _writer; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether <see cref="DocumentEnd" /> adds a footer
        /// line (the program and the time the report was made). The default is
        /// <see langword="true" />.
        /// </summary>
        public Boolean IncludeFooter
        {
            get { return _includeFooter; }
            set { _includeFooter = value; }
        }
        #endregion

        #region Document

        /// <summary>
        /// Starts the document, writing the head and the <paramref name="title" /> as the
        /// main heading.
        /// </summary>
        /// <param name="title">The document title.</param>
        public void DocumentBegin(String title)
        {
            _writer.WriteDocType("html", null, null, null);
            _writer.WriteStartElement("html");
            _writer.WriteStartElement("head");
            _writer.WriteStartElement("meta");
            _writer.WriteAttributeString("charset", "utf-8");
            _writer.WriteEndElement();
            _writer.WriteStartElement("title");
            _writer.WriteString(title);
            _writer.WriteFullEndElement();
            _writer.WriteStartElement("style");
            _writer.WriteString(StyleSheet);
            _writer.WriteFullEndElement();
            _writer.WriteFullEndElement();
            _writer.WriteStartElement("body");
            _writer.WriteStartElement("h1");
            _writer.WriteString(title);
            _writer.WriteFullEndElement();
            _depth = 0;
        }

        /// <summary>
        /// Ends the document, adding the footer when <see cref="IncludeFooter" /> is set.
        /// </summary>
        public void DocumentEnd()
        {
            if (_includeFooter)
            {
                _writer.WriteStartElement("div");
                _writer.WriteAttributeString("class", "footer");
                _writer.WriteString(String.Format(CultureInfo.InvariantCulture, "{0} {1}, {2:yyyy-MM-dd HH:mm:ss}",
                    Assembly.GetExecutingAssembly().GetName().Name,
                    Assembly.GetExecutingAssembly().GetName().Version,
                    DateTime.Now));
                _writer.WriteFullEndElement();
            }
            // Close the body, the html element and anything still open.
            _writer.WriteEndDocument();
            _writer.Flush();
        }

        /// <summary>
        /// Writes the document to the file <paramref name="fileName" />.
        /// </summary>
        /// <param name="fileName">The path of the file to write.</param>
        public void Save(String fileName)
        {
            _writer.Flush();
            File.WriteAllBytes(fileName, _stream.ToArray());
        }

        /// <summary>
        /// Saves the document to a temporary file and opens it with the system's
        /// default program for HTML files (through <c>xdg-open</c> on Linux).
        /// </summary>
        /// <returns>The path of the temporary file.</returns>
        public String Show()
        {
            String fileName = DBSupport.TemporaryFile("Report" + Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture) + ".html");
            Save(fileName);
            ProcessStartInfo start;
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Mono's shell execute does not open documents: ask the desktop's opener.
                start = new ProcessStartInfo("xdg-open", "\"" + fileName + "\"");
                start.UseShellExecute = false;
            }
            else
            {
                start = new ProcessStartInfo(fileName);
                start.UseShellExecute = true;
            }
            using (Process.Start(start))
            {
            }
            return fileName;
        }
        #endregion

        #region Sections and Paragraphs

        /// <summary>
        /// Starts a section with the heading <paramref name="title" />; sections nest.
        /// </summary>
        /// <param name="title">The section heading.</param>
        public void SectionBegin(String title)
        {
            _depth++;
            _writer.WriteStartElement("div");
            _writer.WriteStartElement("h" + Math.Min(_depth + 1, 6).ToString(CultureInfo.InvariantCulture));
            _writer.WriteString(title);
            _writer.WriteFullEndElement();
        }

        /// <summary>
        /// Ends the section that <see cref="SectionBegin" /> started.
        /// </summary>
        public void SectionEnd()
        {
            _writer.WriteFullEndElement();
            _depth--;
        }

        /// <summary>
        /// Writes a paragraph holding <paramref name="text" />.
        /// </summary>
        /// <param name="text">The paragraph text.</param>
        public void Para(String text)
        {
            ParaBegin();
            _writer.WriteString(text);
            ParaEnd();
        }

        /// <summary>
        /// Starts a paragraph.
        /// </summary>
        public void ParaBegin()
        {
            _writer.WriteStartElement("p");
        }

        /// <summary>
        /// Ends the paragraph that <see cref="ParaBegin" /> started.
        /// </summary>
        public void ParaEnd()
        {
            _writer.WriteFullEndElement();
        }

        /// <summary>
        /// Starts a bullet list.
        /// </summary>
        public void BulletBegin()
        {
            _writer.WriteStartElement("ul");
        }

        /// <summary>
        /// Ends the bullet list that <see cref="BulletBegin" /> started.
        /// </summary>
        public void BulletEnd()
        {
            _writer.WriteFullEndElement();
        }

        /// <summary>
        /// Starts an item of a bullet list.
        /// </summary>
        public void ItemBegin()
        {
            _writer.WriteStartElement("li");
        }

        /// <summary>
        /// Ends the item that <see cref="ItemBegin" /> started.
        /// </summary>
        public void ItemEnd()
        {
            _writer.WriteFullEndElement();
        }
        #endregion

        #region Tables

        /// <summary>
        /// Starts a table.
        /// </summary>
        public void TableBegin()
        {
            _writer.WriteStartElement("table");
        }

        /// <summary>
        /// Ends the table that <see cref="TableBegin" /> started.
        /// </summary>
        public void TableEnd()
        {
            _writer.WriteFullEndElement();
        }

        /// <summary>
        /// Starts a table row.
        /// </summary>
        public void RowBegin()
        {
            _writer.WriteStartElement("tr");
        }

        /// <summary>
        /// Ends the row that <see cref="RowBegin" /> started.
        /// </summary>
        public void RowEnd()
        {
            _writer.WriteFullEndElement();
        }

        /// <summary>
        /// Writes a heading cell (centred) holding <paramref name="text" />.
        /// </summary>
        /// <param name="text">The heading text.</param>
        public void Head(String text)
        {
            _writer.WriteStartElement("th");
            _writer.WriteString(text);
            _writer.WriteFullEndElement();
        }

        /// <summary>
        /// Writes a left aligned heading cell holding <paramref name="text" />.
        /// </summary>
        /// <param name="text">The heading text.</param>
        public void HeadLeft(String text)
        {
            HeadLeftBegin();
            _writer.WriteString(text);
            HeadEnd();
        }

        /// <summary>
        /// Starts a left aligned heading cell.
        /// </summary>
        public void HeadLeftBegin()
        {
            _writer.WriteStartElement("th");
            _writer.WriteAttributeString("class", "left");
        }

        /// <summary>
        /// Ends the heading cell that <see cref="HeadLeftBegin" /> started.
        /// </summary>
        public void HeadEnd()
        {
            _writer.WriteFullEndElement();
        }

        /// <summary>
        /// Writes a cell holding <paramref name="text" />.
        /// </summary>
        /// <param name="text">The cell text.</param>
        public void Cell(String text)
        {
            CellBegin();
            _writer.WriteString(text);
            CellEnd();
        }

        /// <summary>
        /// Starts a cell.
        /// </summary>
        public void CellBegin()
        {
            _writer.WriteStartElement("td");
        }

        /// <summary>
        /// Ends the cell that <see cref="CellBegin" /> started.
        /// </summary>
        public void CellEnd()
        {
            _writer.WriteFullEndElement();
        }
        #endregion

        #region Text

        /// <summary>
        /// Writes <paramref name="text" />.
        /// </summary>
        /// <param name="text">The text to write.</param>
        public void Text(String text)
        {
            _writer.WriteString(text);
        }

        /// <summary>
        /// Writes a line break.
        /// </summary>
        public void Break()
        {
            _writer.WriteStartElement("br");
            _writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a new line character, for preformatted text.
        /// </summary>
        public void NewLine()
        {
            _writer.WriteString("\n");
        }

        /// <summary>
        /// Sets the style of the element just started; call it before writing any content
        /// into that element.
        /// </summary>
        /// <param name="style">The CSS declarations, e.g. "background-color:#ff0000;".</param>
        public void Style(String style)
        {
            _writer.WriteAttributeString("style", style);
        }

        /// <summary>
        /// Writes a link showing <paramref name="text" /> to <paramref name="reference" />.
        /// </summary>
        /// <param name="text">The text shown.</param>
        /// <param name="reference">The link target, e.g. "#V_name" for an anchor that
        /// <see cref="LinkDefine" /> wrote.</param>
        public void LinkTo(String text, String reference)
        {
            _writer.WriteStartElement("a");
            _writer.WriteAttributeString("href", reference);
            _writer.WriteString(text);
            _writer.WriteFullEndElement();
        }

        /// <summary>
        /// Writes <paramref name="text" /> as an anchor named <paramref name="name" />,
        /// the target of <see cref="LinkTo" /> with the reference "#" + name.
        /// </summary>
        /// <param name="text">The text shown.</param>
        /// <param name="name">The anchor name.</param>
        public void LinkDefine(String text, String name)
        {
            _writer.WriteStartElement("a");
            _writer.WriteAttributeString("id", name);
            _writer.WriteString(text);
            _writer.WriteFullEndElement();
        }
        #endregion
    }
}
