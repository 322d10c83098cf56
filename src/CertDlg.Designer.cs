namespace LTDClient.Core
{
    partial class CertDlg
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.listViewEx1 = new LTDClient.Core.Windows.ListViewEx();
            this.columnHeaderSubject = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderIssuer = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderValidTo = new System.Windows.Forms.ColumnHeader();
            this.contextMenuStripListViewEx1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemShowCertificateDetailsInfo = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonImport = new System.Windows.Forms.Button();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.buttonUseSelected = new System.Windows.Forms.Button();
            this.buttonDetails = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panelBody = new System.Windows.Forms.Panel();
            this.comboReason = new System.Windows.Forms.ComboBox();
            this.comboEx1 = new System.Windows.Forms.ComboBox();
            this.textBoxPolicyId = new System.Windows.Forms.TextBox();
            this.checkBoxWSTimeStamp = new System.Windows.Forms.CheckBox();
            this.panelVisible = new System.Windows.Forms.Panel();
            this.checkBoxImg = new System.Windows.Forms.CheckBox();
            this.checkBoxSigDisableImg = new System.Windows.Forms.CheckBox();
            this.buttonSigImageFileSelect = new System.Windows.Forms.Button();
            this.pictureBoxSigImg = new System.Windows.Forms.PictureBox();
            this.pictureBoxSignatureDrawingCanvas = new System.Windows.Forms.PictureBox();
            this.contextMenuStripListViewEx1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panelBody.SuspendLayout();
            this.panelVisible.SuspendLayout();
            this.SuspendLayout();
            // 
            // listViewEx1
            // 
            this.listViewEx1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderSubject,
            this.columnHeaderIssuer,
            this.columnHeaderValidTo});
            this.listViewEx1.ContextMenuStrip = this.contextMenuStripListViewEx1;
            this.listViewEx1.FullRowSelect = true;
            this.listViewEx1.HideSelection = false;
            this.listViewEx1.Location = new System.Drawing.Point(12, 12);
            this.listViewEx1.MultiSelect = false;
            this.listViewEx1.Name = "listViewEx1";
            this.listViewEx1.Size = new System.Drawing.Size(560, 180);
            this.listViewEx1.View = System.Windows.Forms.View.Details;
            this.listViewEx1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewEx1_ColumnClick);
            this.listViewEx1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listViewEx1_MouseDown);
            this.columnHeaderSubject.Text = "Subject";
            this.columnHeaderSubject.Width = 220;
            this.columnHeaderIssuer.Text = "Issuer";
            this.columnHeaderIssuer.Width = 220;
            this.columnHeaderValidTo.Text = "Valid to";
            this.columnHeaderValidTo.Width = 100;
            // 
            // contextMenuStripListViewEx1
            // 
            this.contextMenuStripListViewEx1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemShowCertificateDetailsInfo});
            this.contextMenuStripListViewEx1.Name = "contextMenuStripListViewEx1";
            this.contextMenuStripListViewEx1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.contextMenuStripListViewEx1_ItemClicked);
            this.toolStripMenuItemShowCertificateDetailsInfo.Name = "toolStripMenuItemShowCertificateDetailsInfo";
            this.toolStripMenuItemShowCertificateDetailsInfo.Text = "Certificate details";
            // 
            // buttons
            // 
            this.buttonImport.Location = new System.Drawing.Point(12, 200);
            this.buttonImport.Name = "buttonImport";
            this.buttonImport.Size = new System.Drawing.Size(100, 23);
            this.buttonImport.Text = "Import...";
            this.buttonImport.Click += new System.EventHandler(this.buttonImport_Click);
            this.buttonRefresh.Location = new System.Drawing.Point(118, 200);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(100, 23);
            this.buttonRefresh.Text = "Refresh";
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            this.buttonUseSelected.Location = new System.Drawing.Point(224, 200);
            this.buttonUseSelected.Name = "buttonUseSelected";
            this.buttonUseSelected.Size = new System.Drawing.Size(130, 23);
            this.buttonUseSelected.Text = "Show all certificates";
            this.buttonUseSelected.Click += new System.EventHandler(this.buttonUseSelected_Click);
            this.buttonDetails.Location = new System.Drawing.Point(391, 420);
            this.buttonDetails.Name = "buttonDetails";
            this.buttonDetails.Size = new System.Drawing.Size(100, 23);
            this.buttonDetails.Text = "Details...";
            this.buttonDetails.Click += new System.EventHandler(this.buttonDetails_Click);
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(497, 420);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.Text = "OK";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.panelBody);
            this.panel2.Controls.Add(this.panelVisible);
            this.panel2.Location = new System.Drawing.Point(12, 230);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(560, 184);
            this.panel2.SizeChanged += new System.EventHandler(this.panel2_SizeChanged);
            // 
            // panelBody
            // 
            this.panelBody.Controls.Add(this.comboReason);
            this.panelBody.Controls.Add(this.comboEx1);
            this.panelBody.Controls.Add(this.textBoxPolicyId);
            this.panelBody.Controls.Add(this.checkBoxWSTimeStamp);
            this.panelBody.Location = new System.Drawing.Point(0, 0);
            this.panelBody.Name = "panelBody";
            this.panelBody.Size = new System.Drawing.Size(555, 62);
            this.comboReason.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboReason.Items.AddRange(new object[] {
            "I am the author of this document",
            "Other reason..."});
            this.comboReason.Location = new System.Drawing.Point(0, 4);
            this.comboReason.Name = "comboReason";
            this.comboReason.Size = new System.Drawing.Size(270, 21);
            this.comboReason.SelectedIndexChanged += new System.EventHandler(this.comboReason_SelectedIndexChanged);
            this.comboEx1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboEx1.Items.AddRange(new object[] {
            "No signature policy",
            "Signature policy"});
            this.comboEx1.Location = new System.Drawing.Point(280, 4);
            this.comboEx1.Name = "comboEx1";
            this.comboEx1.Size = new System.Drawing.Size(140, 21);
            this.comboEx1.SelectedIndexChanged += new System.EventHandler(this.comboEx1_SelectedIndexChanged);
            this.textBoxPolicyId.Location = new System.Drawing.Point(430, 4);
            this.textBoxPolicyId.Name = "textBoxPolicyId";
            this.textBoxPolicyId.Size = new System.Drawing.Size(125, 20);
            this.checkBoxWSTimeStamp.Location = new System.Drawing.Point(0, 34);
            this.checkBoxWSTimeStamp.Name = "checkBoxWSTimeStamp";
            this.checkBoxWSTimeStamp.Size = new System.Drawing.Size(300, 24);
            this.checkBoxWSTimeStamp.Text = "Add a timestamp from the signing service";
            this.checkBoxWSTimeStamp.CheckedChanged += new System.EventHandler(this.checkBoxWSTimeStamp_CheckedChanged);
            // 
            // panelVisible
            // 
            this.panelVisible.Controls.Add(this.checkBoxImg);
            this.panelVisible.Controls.Add(this.checkBoxSigDisableImg);
            this.panelVisible.Controls.Add(this.buttonSigImageFileSelect);
            this.panelVisible.Controls.Add(this.pictureBoxSigImg);
            this.panelVisible.Controls.Add(this.pictureBoxSignatureDrawingCanvas);
            this.panelVisible.Location = new System.Drawing.Point(0, 66);
            this.panelVisible.Name = "panelVisible";
            this.panelVisible.Size = new System.Drawing.Size(555, 118);
            this.checkBoxImg.Location = new System.Drawing.Point(0, 4);
            this.checkBoxImg.Name = "checkBoxImg";
            this.checkBoxImg.Size = new System.Drawing.Size(200, 24);
            this.checkBoxImg.Text = "Signature image";
            this.checkBoxImg.CheckedChanged += new System.EventHandler(this.checkBoxImg_CheckedChanged);
            this.checkBoxSigDisableImg.Enabled = false;
            this.checkBoxSigDisableImg.Location = new System.Drawing.Point(0, 30);
            this.checkBoxSigDisableImg.Name = "checkBoxSigDisableImg";
            this.checkBoxSigDisableImg.Size = new System.Drawing.Size(200, 24);
            this.checkBoxSigDisableImg.Text = "Text only";
            this.buttonSigImageFileSelect.Enabled = false;
            this.buttonSigImageFileSelect.Location = new System.Drawing.Point(0, 60);
            this.buttonSigImageFileSelect.Name = "buttonSigImageFileSelect";
            this.buttonSigImageFileSelect.Size = new System.Drawing.Size(120, 23);
            this.buttonSigImageFileSelect.Text = "Choose image...";
            this.pictureBoxSigImg.Enabled = false;
            this.pictureBoxSigImg.Location = new System.Drawing.Point(220, 4);
            this.pictureBoxSigImg.Name = "pictureBoxSigImg";
            this.pictureBoxSigImg.Size = new System.Drawing.Size(128, 110);
            this.pictureBoxSigImg.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBoxSignatureDrawingCanvas.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxSignatureDrawingCanvas.Location = new System.Drawing.Point(360, 4);
            this.pictureBoxSignatureDrawingCanvas.Name = "pictureBoxSignatureDrawingCanvas";
            this.pictureBoxSignatureDrawingCanvas.Size = new System.Drawing.Size(195, 110);
            this.pictureBoxSignatureDrawingCanvas.Click += new System.EventHandler(this.PictureBoxSignatureDrawingCanvas_Click);
            // 
            // CertDlg
            // 
            this.AcceptButton = this.buttonOK;
            this.ClientSize = new System.Drawing.Size(584, 455);
            this.Controls.Add(this.listViewEx1);
            this.Controls.Add(this.buttonImport);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.buttonUseSelected);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.buttonDetails);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "CertDlg";
            this.Text = "Choose a certificate";
            this.Load += new System.EventHandler(this.CertDlg_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CertDlg_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.CertDlg_FormClosed);
            this.contextMenuStripListViewEx1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panelBody.ResumeLayout(false);
            this.panelBody.PerformLayout();
            this.panelVisible.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private LTDClient.Core.Windows.ListViewEx listViewEx1;
        private System.Windows.Forms.ColumnHeader columnHeaderSubject;
        private System.Windows.Forms.ColumnHeader columnHeaderIssuer;
        private System.Windows.Forms.ColumnHeader columnHeaderValidTo;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripListViewEx1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemShowCertificateDetailsInfo;
        private System.Windows.Forms.Button buttonImport;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.Button buttonUseSelected;
        private System.Windows.Forms.Button buttonDetails;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panelBody;
        private System.Windows.Forms.ComboBox comboReason;
        private System.Windows.Forms.ComboBox comboEx1;
        private System.Windows.Forms.TextBox textBoxPolicyId;
        private System.Windows.Forms.CheckBox checkBoxWSTimeStamp;
        private System.Windows.Forms.Panel panelVisible;
        private System.Windows.Forms.CheckBox checkBoxImg;
        private System.Windows.Forms.CheckBox checkBoxSigDisableImg;
        private System.Windows.Forms.Button buttonSigImageFileSelect;
        private System.Windows.Forms.PictureBox pictureBoxSigImg;
        private System.Windows.Forms.PictureBox pictureBoxSignatureDrawingCanvas;
    }
}
