/*
 * Logon dialog that collects domain, user name and password. Its ILogonDialog.ShowDialog prefills
 * user name and domain from the user principal name or the environment, clears the password, and
 * shows the form modally. OK returns a LogonInformation with the entered values; any other result
 * returns LogonInformation.Canceled. Layout and texts come from resources applied in
 * InitializeComponent.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using Jaltalia.Diagnostics;
using Jaltalia.Security.Internal;

namespace Jaltalia.Windows.Forms.Dialogs
{
    /// <summary>
    /// Default logon dialog implementation.
    /// </summary>
    public sealed class XtraLogonDialog : XtraForm, ILogonDialog
	{
        #region Fields

        private IContainer components;

        private GroupControl pnlApplication;
        private GroupControl pnlLogonData;

		private LabelControl lbApplicationDescription;
        private LabelControl lbApplication;
        private SimpleButton btnOK;
        private SimpleButton btnCancel;
        private TextEdit edUsername;
        private LabelControl lbLogonDomain;
        private LabelControl lbPassword;
        private LabelControl lbUserName;
        private TextEdit edLogonDomain;
        private TextEdit edPassword;
        private PictureEdit pictureEdit1;

    #endregion

        #region  Constructors and destructors

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
		public XtraLogonDialog()
		{
            InitializeComponent();

            // Set after InitializeComponent, because ApplyResources there would otherwise replace
            // this text.
            lbApplication.Text = EnvironmentHelper.ApplicationName;
		}

        #endregion

        #region  Interface implementations

        #region ILogonDialog

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        LogonInformation ILogonDialog.ShowDialog()
        {
            // A principal name such as user@realm splits into user and realm; without an @ there
            // is one element, so the domain falls back to Environment.UserDomainName.
            var userParser = EnvironmentHelper.UserPrincipalName.Split('@');
            // Fields are filled only when empty, so values left from an earlier showing of the
            // same dialog are kept.
            if (edUsername.Text.IsNullOrEmpty()) {
                edUsername.Text = userParser[0].IsNullOrEmpty() == false ? userParser[0] : Environment.UserName;
            }
            if (edLogonDomain.Text.IsNullOrEmpty()) {
                edLogonDomain.Text = userParser.Length > 1 && userParser[1].IsNullOrEmpty() == false ? userParser[1] : Environment.UserDomainName;
            }
            // The password is cleared on every showing, unlike user name and domain.
            edPassword.Text = string.Empty;

            // OK comes from btnOK, which is also the AcceptButton, so pressing Enter confirms;
            // Escape or btnCancel cancels.
            if (ShowDialog() == DialogResult.OK)
            {
                return new LogonInformation(true, edLogonDomain.Text, edUsername.Text, edPassword.Text);
            }
            else
            {
                return LogonInformation.Canceled;
            }
        }

        /// <summary>
        /// Shows the exception dialog.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void ShowException(Exception exception)
        {
            // The exception dialog is modal and disposed once it closes.
            using var errorDialog = new ExceptionDialog(exception);

            errorDialog.ShowDialog();
        }

        #endregion

        #endregion

        #region  Methods

        #region  Protected methods

        #region Dispose

        /// <summary>
        /// Releases the resources used by the dialog.
        /// </summary>
        protected override void Dispose(bool disposing)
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

        #endregion

        #region Private methods

        #region InitializeComponent

		/// <summary>
		/// Controls are created, then layout is suspended and BeginInit called, so applying
		/// resources keyed by control name does not trigger layout repeatedly; EndInit and
		/// ResumeLayout at the end must match each begin.
		/// </summary>
		private void InitializeComponent()
		{
            var resources = new ComponentResourceManager(typeof(XtraLogonDialog));
            pnlApplication = new GroupControl();
            lbApplication = new LabelControl();
            lbApplicationDescription = new LabelControl();
            pnlLogonData = new GroupControl();
            edLogonDomain = new TextEdit();
            edPassword = new TextEdit();
            edUsername = new TextEdit();
            lbLogonDomain = new LabelControl();
            lbPassword = new LabelControl();
            lbUserName = new LabelControl();
            btnOK = new SimpleButton();
            btnCancel = new SimpleButton();
            pictureEdit1 = new PictureEdit();
            ((ISupportInitialize)pnlApplication).BeginInit();
            pnlApplication.SuspendLayout();
            ((ISupportInitialize)pnlLogonData).BeginInit();
            pnlLogonData.SuspendLayout();
            ((ISupportInitialize)edLogonDomain.Properties).BeginInit();
            ((ISupportInitialize)edPassword.Properties).BeginInit();
            ((ISupportInitialize)edUsername.Properties).BeginInit();
            ((ISupportInitialize)pictureEdit1.Properties).BeginInit();
            SuspendLayout();
            //
            // pnlApplication
            //
            resources.ApplyResources(pnlApplication, "pnlApplication");
            pnlApplication.Controls.Add(lbApplication);
            pnlApplication.Controls.Add(lbApplicationDescription);
            pnlApplication.Name = "pnlApplication";
            pnlApplication.ShowCaption = false;
            //
            // lbApplication
            //
            resources.ApplyResources(lbApplication, "lbApplication");
            lbApplication.Name = "lbApplication";
            //
            // lbApplicationDescription
            //
            resources.ApplyResources(lbApplicationDescription, "lbApplicationDescription");
            lbApplicationDescription.Name = "lbApplicationDescription";
            //
            // pnlLogonData
            //
            resources.ApplyResources(pnlLogonData, "pnlLogonData");
            pnlLogonData.Controls.Add(edLogonDomain);
            pnlLogonData.Controls.Add(edPassword);
            pnlLogonData.Controls.Add(edUsername);
            pnlLogonData.Controls.Add(lbLogonDomain);
            pnlLogonData.Controls.Add(lbPassword);
            pnlLogonData.Controls.Add(lbUserName);
            pnlLogonData.Name = "pnlLogonData";
            pnlLogonData.ShowCaption = false;
            //
            // edLogonDomain
            //
            resources.ApplyResources(edLogonDomain, "edLogonDomain");
            edLogonDomain.Name = "edLogonDomain";
            //
            // edPassword
            //
            resources.ApplyResources(edPassword, "edPassword");
            edPassword.Name = "edPassword";
            edPassword.Properties.PasswordChar = '*';
            //
            // edUsername
            //
            resources.ApplyResources(edUsername, "edUsername");
            edUsername.Name = "edUsername";
            //
            // lbLogonDomain
            //
            resources.ApplyResources(lbLogonDomain, "lbLogonDomain");
            lbLogonDomain.Name = "lbLogonDomain";
            //
            // lbPassword
            //
            resources.ApplyResources(lbPassword, "lbPassword");
            lbPassword.Name = "lbPassword";
            //
            // lbUserName
            //
            resources.ApplyResources(lbUserName, "lbUserName");
            lbUserName.Name = "lbUserName";
            //
            // btnOK
            //
            resources.ApplyResources(btnOK, "btnOK");
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Name = "btnOK";
            //
            // btnCancel
            //
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Name = "btnCancel";
            //
            // pictureEdit1
            //
            pictureEdit1.EditValue = FormImages.ImageKeys;
            resources.ApplyResources(pictureEdit1, "pictureEdit1");
            pictureEdit1.Name = "pictureEdit1";
            //
            // XtraLogonDialog
            //
            AcceptButton = btnOK;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            Controls.Add(pictureEdit1);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Controls.Add(pnlLogonData);
            Controls.Add(pnlApplication);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "XtraLogonDialog";
            ShowIcon = false;
            SizeGripStyle = SizeGripStyle.Hide;
            ((ISupportInitialize)pnlApplication).EndInit();
            pnlApplication.ResumeLayout(false);
            pnlApplication.PerformLayout();
            ((ISupportInitialize)pnlLogonData).EndInit();
            pnlLogonData.ResumeLayout(false);
            pnlLogonData.PerformLayout();
            ((ISupportInitialize)edLogonDomain.Properties).EndInit();
            ((ISupportInitialize)edPassword.Properties).EndInit();
            ((ISupportInitialize)edUsername.Properties).EndInit();
            ((ISupportInitialize)pictureEdit1.Properties).EndInit();
            ResumeLayout(false);
        }

        #endregion

        #endregion

        #endregion
    }
}
