/*
 * Shows the crash dialog and binds its details, email and description boxes to a controller, so
 * typed text reaches the controller at once. Each dialog leads to at most one report. Send sends
 * the full report, while Cancel or any other close sends the silent one. Every close also stores a
 * changed email.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.CrashReport
{
    public class ExceptionReportingForm : Form
    {
        private Panel panelEmail;
        private Label label3;
        private Button sendErrorReport;
        private TextBox email;
        private Label labelEmail;
        private Label label1;
        private Label label4;
        private TextBox errorDetails;
        private Label label2;
        private Panel buttonPanel;
        private PictureBox pictureBox1;
        private GroupBox theGrayLine;
        private TextBox userDescription;
        private Button cancelNotify;

        private readonly ExceptionReportingController _exceptionReportingController;

        public ExceptionReportingForm(ExceptionReportingController exceptionReportingController) : this()
        {
            _exceptionReportingController = exceptionReportingController;
            // OnPropertyChanged mode writes to the controller on every keystroke rather than when
            // focus leaves the box, so the values are current when Send is clicked.
            errorDetails.DataBindings.Add(new Binding("Text", _exceptionReportingController, "ErrorDetails", false, DataSourceUpdateMode.OnPropertyChanged));
            email.DataBindings.Add(new Binding("Text", _exceptionReportingController, "UserEmail", false, DataSourceUpdateMode.OnPropertyChanged));
            userDescription.DataBindings.Add(new Binding("Text", _exceptionReportingController, "UserDescription", false, DataSourceUpdateMode.OnPropertyChanged));
        }

        /// <summary>
        /// Builds the controls only; the constructor that takes a controller chains here before
        /// adding its bindings.
        /// </summary>
        public ExceptionReportingForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ExceptionReportingForm));
            panelEmail = new Panel();
            theGrayLine = new GroupBox();
            pictureBox1 = new PictureBox();
            buttonPanel = new Panel();
            sendErrorReport = new Button();
            userDescription = new TextBox();
            label4 = new Label();
            errorDetails = new TextBox();
            label2 = new Label();
            label1 = new Label();
            labelEmail = new Label();
            email = new TextBox();
            label3 = new Label();
            cancelNotify = new Button();
            panelEmail.SuspendLayout();
            ((ISupportInitialize)(pictureBox1)).BeginInit();
            buttonPanel.SuspendLayout();
            SuspendLayout();
            // 
            // panelEmail
            // 
            panelEmail.Controls.Add(theGrayLine);
            panelEmail.Controls.Add(pictureBox1);
            panelEmail.Controls.Add(buttonPanel);
            panelEmail.Controls.Add(userDescription);
            panelEmail.Controls.Add(label4);
            panelEmail.Controls.Add(errorDetails);
            panelEmail.Controls.Add(label2);
            panelEmail.Controls.Add(label1);
            panelEmail.Controls.Add(labelEmail);
            panelEmail.Controls.Add(email);
            panelEmail.Controls.Add(label3);
            panelEmail.Location = new System.Drawing.Point(9, 5);
            panelEmail.Name = "panelEmail";
            panelEmail.Size = new Size(413, 434);
            panelEmail.TabIndex = 4;
            // 
            // theGrayLine
            // 
            theGrayLine.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right));
            theGrayLine.BackColor = Color.Black;
            theGrayLine.FlatStyle = FlatStyle.Flat;
            theGrayLine.ForeColor = Color.Black;
            theGrayLine.Location = new System.Drawing.Point(-114, 396);
            theGrayLine.Name = "theGrayLine";
            theGrayLine.Size = new Size(640, 1);
            theGrayLine.TabIndex = 20;
            theGrayLine.TabStop = false;
            // 
            // pictureBox1
            // 
            pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
            pictureBox1.Location = new System.Drawing.Point(16, 39);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(32, 32);
            pictureBox1.TabIndex = 19;
            pictureBox1.TabStop = false;
            // 
            // buttonPanel
            // 
            buttonPanel.BackColor = SystemColors.Control;
            buttonPanel.Controls.Add(cancelNotify);
            buttonPanel.Controls.Add(sendErrorReport);
            buttonPanel.Dock = DockStyle.Bottom;
            buttonPanel.Location = new System.Drawing.Point(0, 396);
            buttonPanel.Name = "buttonPanel";
            buttonPanel.Size = new Size(413, 38);
            buttonPanel.TabIndex = 18;
            // 
            // sendErrorReport
            // 
            sendErrorReport.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
            sendErrorReport.FlatStyle = FlatStyle.System;
            sendErrorReport.Location = new System.Drawing.Point(207, 7);
            sendErrorReport.Name = "sendErrorReport";
            sendErrorReport.Size = new Size(105, 24);
            sendErrorReport.TabIndex = 1;
            sendErrorReport.Text = "&Send Error Report";
            sendErrorReport.Click += OnSendReport;
            // 
            // userDescription
            // 
            userDescription.Location = new System.Drawing.Point(15, 195);
            userDescription.Multiline = true;
            userDescription.Name = "userDescription";
            userDescription.Size = new Size(382, 128);
            userDescription.TabIndex = 4;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(12, 179);
            label4.Name = "label4";
            label4.Size = new Size(269, 13);
            label4.TabIndex = 16;
            label4.Text = "Describe what you were doing when the error occurred:";
            // 
            // errorDetails
            // 
            errorDetails.Location = new System.Drawing.Point(15, 98);
            errorDetails.Multiline = true;
            errorDetails.Name = "errorDetails";
            errorDetails.ReadOnly = true;
            errorDetails.ScrollBars = ScrollBars.Vertical;
            errorDetails.Size = new Size(382, 60);
            errorDetails.TabIndex = 3;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(12, 82);
            label2.Name = "label2";
            label2.Size = new Size(65, 13);
            label2.TabIndex = 14;
            label2.Text = "Error details:";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Tahoma", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            label1.Location = new System.Drawing.Point(12, 11);
            label1.Name = "label1";
            label1.Size = new Size(241, 19);
            label1.TabIndex = 13;
            label1.Text = "Notify ZalriLio of this error";
            // 
            // labelEmail
            // 
            labelEmail.FlatStyle = FlatStyle.System;
            labelEmail.Location = new System.Drawing.Point(13, 339);
            labelEmail.Name = "labelEmail";
            labelEmail.Size = new Size(288, 17);
            labelEmail.TabIndex = 9;
            labelEmail.Text = "&Your email - so we can notify you of a fix:";
            // 
            // email
            // 
            email.Location = new System.Drawing.Point(15, 359);
            email.Name = "email";
            email.Size = new Size(298, 20);
            email.TabIndex = 5;
            // 
            // label3
            // 
            label3.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            label3.FlatStyle = FlatStyle.System;
            label3.Location = new System.Drawing.Point(55, 39);
            label3.Name = "label3";
            label3.Size = new Size(342, 43);
            label3.TabIndex = 10;
            label3.Text = "A full report of the error will be sent to ZalriLio to inform them of the problem you encountered.";
            // 
            // cancelNotify
            // 
            cancelNotify.DialogResult = DialogResult.Cancel;
            cancelNotify.Location = new System.Drawing.Point(326, 8);
            cancelNotify.Name = "cancelNotify";
            cancelNotify.Size = new Size(75, 23);
            cancelNotify.TabIndex = 2;
            cancelNotify.Text = "Cancel";
            cancelNotify.UseVisualStyleBackColor = true;
            cancelNotify.Click += OnCancel;
            // 
            // ExceptionReportingForm
            // 
            AutoScaleBaseSize = new Size(5, 13);
            BackColor = SystemColors.Window;
            CancelButton = cancelNotify;
            ClientSize = new Size(434, 443);
            Controls.Add(panelEmail);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ExceptionReportingForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "SQL Prompt";
            TopMost = true;
            FormClosed += OnFormClosed;
            panelEmail.ResumeLayout(false);
            panelEmail.PerformLayout();
            ((ISupportInitialize)(pictureBox1)).EndInit();
            buttonPanel.ResumeLayout(false);
            ResumeLayout(false);
        }

        private void OnSendReport(object sender, EventArgs e)
        {
            _exceptionReportingController.SendFullReportWithUIData();
            // Close raises FormClosed, whose WasReportSent guard then sends nothing more.
            Close();
        }

        private void OnCancel(object sender, EventArgs e)
        {
            // Under Mono the button's DialogResult closes the form, and OnFormClosed sends, before
            // Click is raised.
            if (!_exceptionReportingController.WasReportSent)
                _exceptionReportingController.SendReportIfPromptCanSendProductReports();
            Close();
        }

        private void OnFormClosed(object sender, FormClosedEventArgs e)
        {
            _exceptionReportingController.PersistEmailIfNecessary();
            if (!_exceptionReportingController.WasReportSent)
                _exceptionReportingController.SendReportIfPromptCanSendProductReports();
        }
    }
}
