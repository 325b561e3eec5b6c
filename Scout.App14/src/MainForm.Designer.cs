using System;
using System.Windows.Forms;

namespace Scout.App14
{
    partial class MainForm
    {
        /// <summary>
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.ComboBox cboLanguage;
        private System.Windows.Forms.PictureBox logo;
        private System.Windows.Forms.Label lblLanguage;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.LinkLabel lblWebsite;
        private System.Windows.Forms.Label lblContext;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label txtStatus;
        private System.Windows.Forms.Label txtAdapter;
        private System.Windows.Forms.Label txtContext;
        private System.Windows.Forms.Button btnPair;
        private System.Windows.Forms.Label txtPOS;
        private System.Windows.Forms.Label lblPOS;
        private System.Windows.Forms.PictureBox userStatus;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.Button btnRestart;
        private System.Windows.Forms.Label lblAdapter;
        private System.Windows.Forms.Label lblMirrorTable;
        private System.Windows.Forms.Label txtMirrorTable;
        private System.Windows.Forms.Button btnMirrorTable;
        private System.Windows.Forms.Button btnMirrorTableClear;

        /// <summary>
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur Windows Form

        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.cboLanguage = new System.Windows.Forms.ComboBox();
            this.logo = new System.Windows.Forms.PictureBox();
            this.lblLanguage = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.lblWebsite = new System.Windows.Forms.LinkLabel();
            this.lblContext = new System.Windows.Forms.Label();
            this.lblStatus = new System.Windows.Forms.Label();
            this.txtStatus = new System.Windows.Forms.Label();
            this.txtAdapter = new System.Windows.Forms.Label();
            this.txtContext = new System.Windows.Forms.Label();
            this.btnPair = new System.Windows.Forms.Button();
            this.txtPOS = new System.Windows.Forms.Label();
            this.lblPOS = new System.Windows.Forms.Label();
            this.userStatus = new System.Windows.Forms.PictureBox();
            this.btnHelp = new System.Windows.Forms.Button();
            this.btnRestart = new System.Windows.Forms.Button();
            this.lblAdapter = new System.Windows.Forms.Label();
            this.lblMirrorTable = new System.Windows.Forms.Label();
            this.txtMirrorTable = new System.Windows.Forms.Label();
            this.btnMirrorTable = new System.Windows.Forms.Button();
            this.btnMirrorTableClear = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.logo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.userStatus)).BeginInit();
            this.SuspendLayout();
            // 
            // cboLanguage
            // 
            this.cboLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboLanguage.FormattingEnabled = true;
            this.cboLanguage.Location = new System.Drawing.Point(510, 21);
            this.cboLanguage.Name = "cboLanguage";
            this.cboLanguage.Size = new System.Drawing.Size(364, 28);
            this.cboLanguage.Sorted = true;
            this.cboLanguage.TabIndex = 12;
            this.cboLanguage.SelectedIndexChanged += new System.EventHandler(this.cboLanguage_SelectedIndexChanged);
            // 
            // logo
            // 
            this.logo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.logo.Image = global::Scout.App14.Properties.Resources.image_logo;
            this.logo.Location = new System.Drawing.Point(14, 14);
            this.logo.Margin = new System.Windows.Forms.Padding(0);
            this.logo.Name = "logo";
            this.logo.Padding = new System.Windows.Forms.Padding(2);
            this.logo.Size = new System.Drawing.Size(260, 260);
            this.logo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.logo.TabIndex = 15;
            this.logo.TabStop = false;
            // 
            // lblLanguage
            // 
            this.lblLanguage.Location = new System.Drawing.Point(304, 25);
            this.lblLanguage.Name = "lblLanguage";
            this.lblLanguage.Size = new System.Drawing.Size(200, 20);
            this.lblLanguage.TabIndex = 11;
            this.lblLanguage.Text = "$Language";
            this.lblLanguage.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(880, 409);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(109, 39);
            this.btnClose.TabIndex = 17;
            this.btnClose.Text = "$Ok";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // lblWebsite
            // 
            this.lblWebsite.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWebsite.LinkColor = System.Drawing.Color.Black;
            this.lblWebsite.Location = new System.Drawing.Point(12, 283);
            this.lblWebsite.Name = "lblWebsite";
            this.lblWebsite.Size = new System.Drawing.Size(260, 20);
            this.lblWebsite.TabIndex = 25;
            this.lblWebsite.TabStop = true;
            this.lblWebsite.Text = "https://www.vendor.example";
            this.lblWebsite.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.lblWebsite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblWebsite_LinkClicked);
            // 
            // lblContext
            // 
            this.lblContext.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.lblContext.Location = new System.Drawing.Point(304, 108);
            this.lblContext.Name = "lblContext";
            this.lblContext.Size = new System.Drawing.Size(200, 20);
            this.lblContext.TabIndex = 4;
            this.lblContext.Text = "$Context";
            this.lblContext.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(304, 150);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(200, 20);
            this.lblStatus.TabIndex = 10;
            this.lblStatus.Text = "$Status";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtStatus
            // 
            this.txtStatus.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.txtStatus.Location = new System.Drawing.Point(546, 145);
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.Size = new System.Drawing.Size(328, 129);
            this.txtStatus.TabIndex = 18;
            this.txtStatus.TextChanged += new System.EventHandler(this.txtStatus_TextChanged);
            // 
            // txtAdapter
            // 
            this.txtAdapter.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.txtAdapter.Location = new System.Drawing.Point(510, 60);
            this.txtAdapter.Name = "txtAdapter";
            this.txtAdapter.Size = new System.Drawing.Size(364, 26);
            this.txtAdapter.TabIndex = 19;
            this.txtAdapter.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtContext
            // 
            this.txtContext.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.txtContext.Location = new System.Drawing.Point(510, 105);
            this.txtContext.Name = "txtContext";
            this.txtContext.Size = new System.Drawing.Size(364, 26);
            this.txtContext.TabIndex = 20;
            this.txtContext.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnPair
            // 
            this.btnPair.Enabled = false;
            this.btnPair.Location = new System.Drawing.Point(880, 99);
            this.btnPair.Name = "btnPair";
            this.btnPair.Size = new System.Drawing.Size(109, 39);
            this.btnPair.TabIndex = 21;
            this.btnPair.Text = "$Pair";
            this.btnPair.UseVisualStyleBackColor = true;
            this.btnPair.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // txtPOS
            // 
            this.txtPOS.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.txtPOS.Location = new System.Drawing.Point(510, 289);
            this.txtPOS.Name = "txtPOS";
            this.txtPOS.Size = new System.Drawing.Size(364, 26);
            this.txtPOS.TabIndex = 22;
            this.txtPOS.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.txtPOS.Click += new System.EventHandler(this.txtPOS_Click);
            // 
            // lblPOS
            // 
            this.lblPOS.Location = new System.Drawing.Point(389, 293);
            this.lblPOS.Name = "lblPOS";
            this.lblPOS.Size = new System.Drawing.Size(115, 20);
            this.lblPOS.TabIndex = 23;
            this.lblPOS.Text = "$POS";
            this.lblPOS.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblPOS.Click += new System.EventHandler(this.lblPOS_Click);
            // 
            // userStatus
            // 
            this.userStatus.Location = new System.Drawing.Point(507, 145);
            this.userStatus.Margin = new System.Windows.Forms.Padding(0);
            this.userStatus.Name = "userStatus";
            this.userStatus.Padding = new System.Windows.Forms.Padding(2);
            this.userStatus.Size = new System.Drawing.Size(36, 36);
            this.userStatus.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.userStatus.TabIndex = 27;
            this.userStatus.TabStop = false;
            // 
            // btnHelp
            // 
            this.btnHelp.Location = new System.Drawing.Point(880, 150);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(109, 39);
            this.btnHelp.TabIndex = 30;
            this.btnHelp.Text = "$Help";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // btnRestart
            // 
            this.btnRestart.Enabled = false;
            this.btnRestart.Location = new System.Drawing.Point(880, 54);
            this.btnRestart.Name = "btnRestart";
            this.btnRestart.Size = new System.Drawing.Size(109, 39);
            this.btnRestart.TabIndex = 31;
            this.btnRestart.Text = "$Restart";
            this.btnRestart.UseVisualStyleBackColor = true;
            this.btnRestart.Visible = false;
            this.btnRestart.Click += new System.EventHandler(this.btnRestart_Click);
            // 
            // lblAdapter
            // 
            this.lblAdapter.Location = new System.Drawing.Point(304, 64);
            this.lblAdapter.Name = "lblAdapter";
            this.lblAdapter.Size = new System.Drawing.Size(200, 20);
            this.lblAdapter.TabIndex = 9;
            this.lblAdapter.Text = "$Adapter";
            this.lblAdapter.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblMirrorTable
            // 
            this.lblMirrorTable.Location = new System.Drawing.Point(288, 326);
            this.lblMirrorTable.Name = "lblMirrorTable";
            this.lblMirrorTable.Size = new System.Drawing.Size(216, 20);
            this.lblMirrorTable.TabIndex = 33;
            this.lblMirrorTable.Text = "$MirrorTable";
            this.lblMirrorTable.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtMirrorTable
            // 
            this.txtMirrorTable.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.txtMirrorTable.Location = new System.Drawing.Point(510, 326);
            this.txtMirrorTable.Name = "txtMirrorTable";
            this.txtMirrorTable.Size = new System.Drawing.Size(364, 26);
            this.txtMirrorTable.TabIndex = 32;
            this.txtMirrorTable.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnMirrorTable
            // 
            this.btnMirrorTable.Enabled = false;
            this.btnMirrorTable.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.btnMirrorTable.Location = new System.Drawing.Point(929, 320);
            this.btnMirrorTable.Name = "btnMirrorTable";
            this.btnMirrorTable.Size = new System.Drawing.Size(60, 39);
            this.btnMirrorTable.TabIndex = 34;
            this.btnMirrorTable.Text = "...";
            this.btnMirrorTable.UseVisualStyleBackColor = true;
            this.btnMirrorTable.Click += new System.EventHandler(this.btnMirror_Click);
            // 
            // btnMirrorTableClear
            // 
            this.btnMirrorTableClear.Enabled = false;
            this.btnMirrorTableClear.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.btnMirrorTableClear.Location = new System.Drawing.Point(880, 320);
            this.btnMirrorTableClear.Name = "btnMirrorTableClear";
            this.btnMirrorTableClear.Size = new System.Drawing.Size(43, 39);
            this.btnMirrorTableClear.TabIndex = 35;
            this.btnMirrorTableClear.Text = "x";
            this.btnMirrorTableClear.UseVisualStyleBackColor = true;
            this.btnMirrorTableClear.Click += new System.EventHandler(this.btnMirrorTableClear_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1019, 482);
            this.Controls.Add(this.btnMirrorTableClear);
            this.Controls.Add(this.btnMirrorTable);
            this.Controls.Add(this.lblMirrorTable);
            this.Controls.Add(this.txtMirrorTable);
            this.Controls.Add(this.btnRestart);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.userStatus);
            this.Controls.Add(this.lblWebsite);
            this.Controls.Add(this.lblPOS);
            this.Controls.Add(this.txtPOS);
            this.Controls.Add(this.btnPair);
            this.Controls.Add(this.txtContext);
            this.Controls.Add(this.txtAdapter);
            this.Controls.Add(this.txtStatus);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.logo);
            this.Controls.Add(this.cboLanguage);
            this.Controls.Add(this.lblLanguage);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblAdapter);
            this.Controls.Add(this.lblContext);
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "$Platform - $Module";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_FormClosing);
            this.Load += new System.EventHandler(this.Form_Load);
            ((System.ComponentModel.ISupportInitialize)(this.logo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.userStatus)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
