using System;
using System.Windows.Forms;

namespace BelneLia.Ethylene.Furnace
{
    /// <summary>
    /// A form reviewing the limits of furnace banks, a tab per bank.
    /// </summary>
    public class FurnaceLimitReview : Form
    {
        #region Infrastructure

        /// <summary>
        /// Initializes a new instance of the <see cref="FurnaceLimitReview" /> class.
        /// </summary>
        public FurnaceLimitReview()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a tab reviewing the limits of the furnace bank of <paramref name="input" />
        /// and <paramref name="output" />.
        /// </summary>
        /// <param name="input">The furnace bank input.</param>
        /// <param name="output">The furnace bank output calculated from <paramref name="input" />.</param>
        /// <exception cref="ArgumentNullException"><paramref name="input" /> or
        /// <paramref name="output" /> cannot be <see langword="null"/>.</exception>
        public void AddCacheTab(FurnaceBankInput input, FurnaceBankOutput output)
        {
            FurnaceLimitReviewControl control = new FurnaceLimitReviewControl(input, output);
            control.Dock = DockStyle.Fill;
            TabPage page = new TabPage(input.FurnaceBankName);
            page.Controls.Add(control);
            tabControl.TabPages.Add(page);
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

        #region Windows Form Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl = new System.Windows.Forms.TabControl();
            this.SuspendLayout();
            //
            // tabControl
            //
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Name = "tabControl";
            this.tabControl.TabIndex = 0;
            //
            // FurnaceLimitReview
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(760, 480);
            this.Controls.Add(this.tabControl);
            this.Name = "FurnaceLimitReview";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Furnace Limit Review";
            this.ResumeLayout(false);
        }
        #endregion

        private System.Windows.Forms.TabControl tabControl;
    }
}
