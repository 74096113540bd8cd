namespace ImportData
{
    partial class FormMainNetwork
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMainNetwork));
            this.btnImport = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.txtBrowseFilePath = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.pnlHeader = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.rdbHolidayMaker = new System.Windows.Forms.RadioButton();
            this.rdbHolidayMakerAndHistory = new System.Windows.Forms.RadioButton();
            this.rdbOwnerAndProperty = new System.Windows.Forms.RadioButton();
            this.pnlHeader.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnImport
            // 
            this.btnImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnImport.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnImport.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnImport.Image = ((System.Drawing.Image)(resources.GetObject("btnImport.Image")));
            this.btnImport.Location = new System.Drawing.Point(359, 216);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(78, 26);
            this.btnImport.TabIndex = 4;
            this.btnImport.Text = "&Import";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // btnExit
            // 
            this.btnExit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnExit.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnExit.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnExit.Image = ((System.Drawing.Image)(resources.GetObject("btnExit.Image")));
            this.btnExit.Location = new System.Drawing.Point(275, 216);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(78, 26);
            this.btnExit.TabIndex = 5;
            this.btnExit.Text = "E&xit";
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // txtBrowseFilePath
            // 
            this.txtBrowseFilePath.Location = new System.Drawing.Point(105, 66);
            this.txtBrowseFilePath.MaxLength = 50;
            this.txtBrowseFilePath.Name = "txtBrowseFilePath";
            this.txtBrowseFilePath.ReadOnly = true;
            this.txtBrowseFilePath.Size = new System.Drawing.Size(251, 22);
            this.txtBrowseFilePath.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(12, 69);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(87, 14);
            this.label1.TabIndex = 1;
            this.label1.Text = "Database File";
            // 
            // pnlHeader
            // 
            this.pnlHeader.BackgroundImage = global::ImportData.Properties.Resources.title;
            this.pnlHeader.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlHeader.Controls.Add(this.label5);
            this.pnlHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlHeader.Location = new System.Drawing.Point(0, 0);
            this.pnlHeader.Name = "pnlHeader";
            this.pnlHeader.Size = new System.Drawing.Size(449, 44);
            this.pnlHeader.TabIndex = 0;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.label5.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.ForeColor = System.Drawing.Color.White;
            this.label5.Location = new System.Drawing.Point(12, 13);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(245, 16);
            this.label5.TabIndex = 0;
            this.label5.Text = "Please Select a Source Database File";
            // 
            // btnBrowse
            // 
            this.btnBrowse.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnBrowse.Image = global::ImportData.Properties.Resources.button_hot;
            this.btnBrowse.Location = new System.Drawing.Point(362, 66);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnBrowse.TabIndex = 3;
            this.btnBrowse.Text = "&Browse";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // rdbHolidayMaker
            // 
            this.rdbHolidayMaker.AutoSize = true;
            this.rdbHolidayMaker.Location = new System.Drawing.Point(105, 115);
            this.rdbHolidayMaker.Name = "rdbHolidayMaker";
            this.rdbHolidayMaker.Size = new System.Drawing.Size(127, 18);
            this.rdbHolidayMaker.TabIndex = 6;
            this.rdbHolidayMaker.Text = "Holiday Maker Only";
            this.rdbHolidayMaker.UseVisualStyleBackColor = true;
            // 
            // rdbHolidayMakerAndHistory
            // 
            this.rdbHolidayMakerAndHistory.AutoSize = true;
            this.rdbHolidayMakerAndHistory.Location = new System.Drawing.Point(105, 139);
            this.rdbHolidayMakerAndHistory.Name = "rdbHolidayMakerAndHistory";
            this.rdbHolidayMakerAndHistory.Size = new System.Drawing.Size(221, 18);
            this.rdbHolidayMakerAndHistory.TabIndex = 7;
            this.rdbHolidayMakerAndHistory.Text = "Holiday Maker and their History Only";
            this.rdbHolidayMakerAndHistory.UseVisualStyleBackColor = true;
            // 
            // rdbOwnerAndProperty
            // 
            this.rdbOwnerAndProperty.AutoSize = true;
            this.rdbOwnerAndProperty.Checked = true;
            this.rdbOwnerAndProperty.Location = new System.Drawing.Point(105, 163);
            this.rdbOwnerAndProperty.Name = "rdbOwnerAndProperty";
            this.rdbOwnerAndProperty.Size = new System.Drawing.Size(254, 18);
            this.rdbOwnerAndProperty.TabIndex = 8;
            this.rdbOwnerAndProperty.TabStop = true;
            this.rdbOwnerAndProperty.Text = "Owner, M.Provider, Property and H.Maker";
            this.rdbOwnerAndProperty.UseVisualStyleBackColor = true;
            // 
            // FormMainNetwork
            // 
            this.AcceptButton = this.btnImport;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(210)))), ((int)(((byte)(200)))));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.CancelButton = this.btnExit;
            this.ClientSize = new System.Drawing.Size(449, 254);
            this.Controls.Add(this.rdbOwnerAndProperty);
            this.Controls.Add(this.rdbHolidayMakerAndHistory);
            this.Controls.Add(this.rdbHolidayMaker);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.btnImport);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.txtBrowseFilePath);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pnlHeader);
            this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FormMainNetwork";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Holiday Manager : Database Importer";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMainNetwork_FormClosed);
            this.pnlHeader.ResumeLayout(false);
            this.pnlHeader.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.TextBox txtBrowseFilePath;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel pnlHeader;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.RadioButton rdbHolidayMaker;
        private System.Windows.Forms.RadioButton rdbHolidayMakerAndHistory;
        private System.Windows.Forms.RadioButton rdbOwnerAndProperty;
    }
}
