using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace BelneLia.Common.Library
{
    /// <summary>
    /// Helpers for a <see cref="ListView" /> in report (details) mode: column sizing,
    /// sorting by a clicked column and an HTML report of the list.
    /// </summary>
    public static class ListViewSupport
    {
        #region Public Methods

        /// <summary>
        /// Resizes every column of <paramref name="listView" /> to fit its content.
        /// </summary>
        /// <param name="listView">The list to resize.</param>
        /// <param name="includeHeader"><see langword="true" /> to make each column at least
        /// as wide as its header text; <see langword="false" /> to fit the items only.</param>
        public static void ResizeColumns(ListView listView, Boolean includeHeader)
        {
            if (listView == null) { throw new ArgumentNullException("listView"); }
            foreach (ColumnHeader column in listView.Columns)
            {
                Int32 header = 0;
                if (includeHeader)
                {
                    column.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                    header = column.Width;
                }
                column.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                if (column.Width < header)
                {
                    column.Width = header;
                }
            }
        }

        /// <summary>
        /// Sorts <paramref name="listView" /> by the column <paramref name="column" />;
        /// sorting again by the same column reverses the order. Call it from the list's
        /// <see cref="ListView.ColumnClick" /> event.
        /// </summary>
        /// <param name="listView">The list to sort.</param>
        /// <param name="column">The index of the column to sort by.</param>
        /// <remarks>Cells that both read as numbers are compared as numbers, others as text.</remarks>
        public static void ColumnSorter(ListView listView, Int32 column)
        {
            if (listView == null) { throw new ArgumentNullException("listView"); }
            ColumnComparer current = listView.ListViewItemSorter as ColumnComparer;
            Boolean descending = current != null && current.Column == column && !current.Descending;
            listView.ListViewItemSorter = new ColumnComparer(column, descending);
            listView.Sort();
        }

        /// <summary>
        /// Writes the items of <paramref name="listView" /> as a table in a <see cref="Report" />
        /// and shows it; cells keep their background colours.
        /// </summary>
        /// <param name="listView">The list to report on, in report (details) mode.</param>
        /// <param name="title">The report title.</param>
        /// <param name="selectedOnly"><see langword="true" /> to report only the selected items;
        /// <see langword="false" /> to report every item.</param>
        public static void Report(ListView listView, String title, Boolean selectedOnly)
        {
            if (listView == null) { throw new ArgumentNullException("listView"); }
            Report report = new Report();
            report.DocumentBegin(title);
            report.TableBegin();
            report.RowBegin();
            foreach (ColumnHeader column in listView.Columns)
            {
                if (column.TextAlign == HorizontalAlignment.Left)
                {
                    report.HeadLeft(column.Text);
                }
                else
                {
                    report.Head(column.Text);
                }
            }
            report.RowEnd();
            IEnumerable items = selectedOnly ? (IEnumerable)listView.SelectedItems : listView.Items;
            foreach (ListViewItem item in items)
            {
                report.RowBegin();
                for (Int32 index = 0; index < listView.Columns.Count; index++)
                {
                    report.CellBegin();
                    String style = String.Empty;
                    switch (listView.Columns[index].TextAlign)
                    {
                        case HorizontalAlignment.Right:
                            style += "text-align:right;";
                            break;
                        case HorizontalAlignment.Center:
                            style += "text-align:center;";
                            break;
                    }
                    if (index < item.SubItems.Count)
                    {
                        Color colour = item.UseItemStyleForSubItems ? item.BackColor : item.SubItems[index].BackColor;
                        if (colour != listView.BackColor)
                        {
                            style += "background-color:" + ColorTranslator.ToHtml(colour) + ";";
                        }
                    }
                    if (style.Length > 0)
                    {
                        report.Style(style);
                    }
                    if (index < item.SubItems.Count)
                    {
                        report.Text(item.SubItems[index].Text);
                    }
                    report.CellEnd();
                }
                report.RowEnd();
            }
            report.TableEnd();
            report.DocumentEnd();
            report.Show();
        }
        #endregion

        #region Private Classes

        /// <summary>
        /// Compares the items of a <see cref="ListView" /> by the text of one column.
        /// </summary>
        private class ColumnComparer : IComparer
        {
            /// <summary>
            /// The index of the column compared.
            /// </summary>
            private Int32 _column;

            /// <summary>
            /// Whether the order is reversed.
            /// </summary>
            private Boolean _descending;

            /// <summary>
            /// Initializes a new instance of the <see cref="ColumnComparer" /> class.
            /// </summary>
            /// <param name="column">The index of the column compared.</param>
            /// <param name="descending">Whether the order is reversed.</param>
            public ColumnComparer(Int32 column, Boolean descending)
            {
                _column = column;
                _descending = descending;
            }

            /// <summary>
            /// Gets the index of the column compared.
            /// </summary>
            public Int32 Column
            {
                get { return _column; }
            }

            /// <summary>
            /// Gets a value indicating whether the order is reversed.
            /// </summary>
            public Boolean Descending
            {
                get { return _descending; }
            }

            /// <summary>
            /// Compares two <see cref="ListViewItem" />s by the text of the column.
            /// </summary>
            /// <param name="x">The first item.</param>
            /// <param name="y">The second item.</param>
            /// <returns>Less than zero when <paramref name="x" /> comes first, zero when they
            /// are equal, more than zero when <paramref name="y" /> comes first.</returns>
            public Int32 Compare(Object x, Object y)
            {
                String textX = CellText((ListViewItem)x);
                String textY = CellText((ListViewItem)y);
                Double valueX;
                Double valueY;
                Int32 result;
                if (Double.TryParse(textX, NumberStyles.Float, CultureInfo.InvariantCulture, out valueX)
                    && Double.TryParse(textY, NumberStyles.Float, CultureInfo.InvariantCulture, out valueY))
                {
                    result = valueX.CompareTo(valueY);
                }
                else
                {
                    result = String.Compare(textX, textY, StringComparison.CurrentCultureIgnoreCase);
                }
                return _descending ? -result : result;
            }

            /// <summary>
            /// Gets the text of the column in <paramref name="item" />.
            /// </summary>
            /// <param name="item">The item.</param>
            /// <returns>The text, empty when the item has no such column.</returns>
            private String CellText(ListViewItem item)
            {
                return _column < item.SubItems.Count ? item.SubItems[_column].Text : String.Empty;
            }
        }
        #endregion
    }
}
