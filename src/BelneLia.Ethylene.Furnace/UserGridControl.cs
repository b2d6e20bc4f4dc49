using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.XPath;

using BelneLia.Common.Library;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Furnace
{
    /// <summary>
    /// User control to display results in a grid format.
    /// </summary>
    public class UserGridControl : UserControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserGridControl" /> class with
        /// the specified XML <paramref name="data"/>.
        /// </summary>
        /// <param name="data">The data to be shown.</param>
        public UserGridControl(XPathNavigator data)
        {
            InitializeComponent();
            if (data == null) { return; }
            listView.BeginUpdate();
            try
            {
                XPathNodeIterator headers = data.Select("//header");
                while (headers.MoveNext())
                {
                    ColumnHeader column = new ColumnHeader();
                    switch (headers.Current.GetAttribute("align", String.Empty))
                    {
                        case "right":
                            column.TextAlign = HorizontalAlignment.Right;
                            break;
                        case "centre":
                        case "center":
                            column.TextAlign = HorizontalAlignment.Center;
                            break;
                    }
                    column.Text = headers.Current.GetAttribute("name", String.Empty);
                    listView.Columns.Add(column);
                }
                XPathNodeIterator rows = data.Select("//row");
                while (rows.MoveNext())
                {
                    ListViewItem item = new ListViewItem();
                    XPathNodeIterator cols = rows.Current.Select("col");
                    while (cols.MoveNext())
                    {
                        ListViewItem.ListViewSubItem value;
                        if (cols.CurrentPosition <= 1)
                        {
                            value = item.SubItems[0];
                        }
                        else
                        {
                            value = new ListViewItem.ListViewSubItem();
                        }
                        value.Text = cols.Current.Value;
                        switch (cols.Current.GetAttribute("state", String.Empty))
                        {
                            case "warn":
                            case "warning":
                                item.UseItemStyleForSubItems = false;
                                value.BackColor = LimitReviewControl.ColourWarning;
                                break;
                            case "error":
                                item.UseItemStyleForSubItems = false;
                                value.BackColor = LimitReviewControl.ColourError;
                                break;
                        }
                        if (cols.CurrentPosition > 1)
                        {
                            item.SubItems.Add(value);
                        }
                        value = null;
                    }
                    listView.Items.Add(item);
                }
                foreach (ColumnHeader value in listView.Columns)
                {
                    value.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                    value.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                }
            }
            finally
            {
                listView.EndUpdate();
            }
        }

        #region Event Handlers

        /// <summary>
        /// Re-arrange the items when a column header is clicked.
        /// </summary>
        /// <param name="sender">The <see cref="System.Object"/> firing the
        /// event.</param>
        /// <param name="e">The information passed from the event.</param>
        private void listView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            ListViewSupport.ColumnSorter(this.listView, e.Column);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Send the limit report to the default printer.
        /// </summary>
        /// <param name="title">The report title.</param>
        /// <remarks>The underlying <see cref="ListView"/> must be in report mode.
        /// </remarks>
        public void Report(String title)
        {
            ListViewSupport.Report(this.listView, title, false);
        }
        #endregion

        #region IDisposable Override
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"><see langword="true"/> if managed resources
        /// should be disposed; otherwise, <see langword="false"/>.</param>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.listView = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // listView
            // 
            this.listView.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.listView.AllowColumnReorder = true;
            this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView.FullRowSelect = true;
            this.listView.GridLines = true;
            this.listView.HotTracking = true;
            this.listView.HoverSelection = true;
            this.listView.Location = new System.Drawing.Point(0, 0);
            this.listView.Name = "listView";
            this.listView.Size = new System.Drawing.Size(530, 406);
            this.listView.TabIndex = 0;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView_ColumnClick);
            // 
            // UserGridControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listView);
            this.Name = "UserGridControl";
            this.Size = new System.Drawing.Size(530, 406);
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.ListView listView;
    }
}
