namespace TFT_UPDATE
{
    partial class TFTUpdMain
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。
        /// このメソッドの内容をコード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TFTUpdMain));
            
            this.BtnFileSelect = new System.Windows.Forms.Button();
            this.LblFilePath = new System.Windows.Forms.Label();
            this.GpboxFileSelect = new System.Windows.Forms.GroupBox();
            this.LblFileSize = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.CmbBoxCOMSel = new System.Windows.Forms.ComboBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.BtnCancel = new System.Windows.Forms.Button();
            this.ProgUpdate = new System.Windows.Forms.ProgressBar();
            this.BtnUpdate = new System.Windows.Forms.Button();
            this.LblStatus = new System.Windows.Forms.Label();
            this.LblInfoTime = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.BtnEnd = new System.Windows.Forms.Button();
            this.PicBox_Logo = new System.Windows.Forms.PictureBox();
            this.GPBox_Title = new System.Windows.Forms.GroupBox();
            this.LBL_Maker_Name = new System.Windows.Forms.Label();
            this.Lbl_APP_NAME = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.GpboxFileSelect.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PicBox_Logo)).BeginInit();
            this.GPBox_Title.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // BtnFileSelect
            // 
            this.BtnFileSelect.Location = new System.Drawing.Point(310, 40);
            this.BtnFileSelect.Name = "BtnFileSelect";
            this.BtnFileSelect.Size = new System.Drawing.Size(100, 23);
            this.BtnFileSelect.TabIndex = 0;
            this.BtnFileSelect.Text = "FileSelect";
            this.BtnFileSelect.UseVisualStyleBackColor = true;
            this.BtnFileSelect.Click += new System.EventHandler(this.BtnFileSelect_Click);
            // 
            // LblFilePath
            // 
            this.LblFilePath.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left));
            this.LblFilePath.AutoEllipsis = true;
            this.LblFilePath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.LblFilePath.Location = new System.Drawing.Point(10, 14);
            this.LblFilePath.Margin = new System.Windows.Forms.Padding(0);
            this.LblFilePath.Name = "LblFilePath";
            this.LblFilePath.Size = new System.Drawing.Size(400, 20);
            this.LblFilePath.TabIndex = 1;
            this.LblFilePath.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // GpboxFileSelect
            // 
            this.GpboxFileSelect.Controls.Add(this.LblFileSize);
            this.GpboxFileSelect.Controls.Add(this.LblFilePath);
            this.GpboxFileSelect.Controls.Add(this.BtnFileSelect);
            this.GpboxFileSelect.Location = new System.Drawing.Point(10, 101);
            this.GpboxFileSelect.Margin = new System.Windows.Forms.Padding(0);
            this.GpboxFileSelect.Name = "GpboxFileSelect";
            this.GpboxFileSelect.Size = new System.Drawing.Size(420, 70);
            this.GpboxFileSelect.TabIndex = 2;
            this.GpboxFileSelect.TabStop = false;
            this.GpboxFileSelect.Text = "Update File Select";
            // 
            // LblFileSize
            // 
            this.LblFileSize.Location = new System.Drawing.Point(12, 45);
            this.LblFileSize.Name = "LblFileSize";
            this.LblFileSize.Size = new System.Drawing.Size(100, 15);
            this.LblFileSize.TabIndex = 2;
            this.LblFileSize.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.CmbBoxCOMSel);
            this.groupBox2.Location = new System.Drawing.Point(0, 2);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(112, 45);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "COM Port Select";
            // 
            // CmbBoxCOMSel
            // 
            this.CmbBoxCOMSel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CmbBoxCOMSel.FormattingEnabled = true;
            this.CmbBoxCOMSel.Location = new System.Drawing.Point(10, 15);
            this.CmbBoxCOMSel.Name = "CmbBoxCOMSel";
            this.CmbBoxCOMSel.Size = new System.Drawing.Size(96, 20);
            this.CmbBoxCOMSel.TabIndex = 0;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.BtnCancel);
            this.groupBox3.Controls.Add(this.ProgUpdate);
            this.groupBox3.Controls.Add(this.BtnUpdate);
            this.groupBox3.Location = new System.Drawing.Point(10, 172);
            this.groupBox3.Margin = new System.Windows.Forms.Padding(0);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(420, 106);
            this.groupBox3.TabIndex = 4;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Execute Update";
            // 
            // BtnCancel
            // 
            this.BtnCancel.Location = new System.Drawing.Point(310, 76);
            this.BtnCancel.Name = "BtnCancel";
            this.BtnCancel.Size = new System.Drawing.Size(100, 23);
            this.BtnCancel.TabIndex = 2;
            this.BtnCancel.Text = "Cancel";
            this.BtnCancel.UseVisualStyleBackColor = true;
            this.BtnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // ProgUpdate
            // 
            this.ProgUpdate.Location = new System.Drawing.Point(10, 50);
            this.ProgUpdate.Name = "ProgUpdate";
            this.ProgUpdate.Size = new System.Drawing.Size(400, 20);
            this.ProgUpdate.TabIndex = 1;
            // 
            // BtnUpdate
            // 
            this.BtnUpdate.Location = new System.Drawing.Point(10, 20);
            this.BtnUpdate.Name = "BtnUpdate";
            this.BtnUpdate.Size = new System.Drawing.Size(100, 23);
            this.BtnUpdate.TabIndex = 0;
            this.BtnUpdate.Text = "Update";
            this.BtnUpdate.UseVisualStyleBackColor = true;
            this.BtnUpdate.Click += new System.EventHandler(this.BtnUpdate_Click);
            // 
            // LblStatus
            // 
            this.LblStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.LblStatus.Location = new System.Drawing.Point(10, 289);
            this.LblStatus.Name = "LblStatus";
            this.LblStatus.Size = new System.Drawing.Size(420, 20);
            this.LblStatus.TabIndex = 5;
            this.LblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LblInfoTime
            // 
            this.LblInfoTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.LblInfoTime.Location = new System.Drawing.Point(119, 15);
            this.LblInfoTime.Name = "LblInfoTime";
            this.LblInfoTime.Size = new System.Drawing.Size(132, 23);
            this.LblInfoTime.TabIndex = 6;
            this.LblInfoTime.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // BtnEnd
            // 
            this.BtnEnd.Location = new System.Drawing.Point(280, 317);
            this.BtnEnd.Name = "BtnEnd";
            this.BtnEnd.Size = new System.Drawing.Size(150, 30);
            this.BtnEnd.TabIndex = 7;
            this.BtnEnd.Text = "End";
            this.BtnEnd.UseVisualStyleBackColor = true;
            this.BtnEnd.Click += new System.EventHandler(this.BtnEnd_Click);
            // 
            // PicBox_Logo
            // 
            this.PicBox_Logo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.PicBox_Logo.Image = ((System.Drawing.Image)(resources.GetObject("PicBox_Logo.Image")));
            this.PicBox_Logo.Location = new System.Drawing.Point(267, 13);
            this.PicBox_Logo.Name = "PicBox_Logo";
            this.PicBox_Logo.Size = new System.Drawing.Size(141, 24);
            this.PicBox_Logo.TabIndex = 9;
            this.PicBox_Logo.TabStop = false;
            // 
            // GPBox_Title
            // 
            this.GPBox_Title.Controls.Add(this.LBL_Maker_Name);
            this.GPBox_Title.Controls.Add(this.Lbl_APP_NAME);
            this.GPBox_Title.Location = new System.Drawing.Point(10, 7);
            this.GPBox_Title.Name = "GPBox_Title";
            this.GPBox_Title.Size = new System.Drawing.Size(420, 37);
            this.GPBox_Title.TabIndex = 10;
            this.GPBox_Title.TabStop = false;
            // 
            // LBL_Maker_Name
            // 
            this.LBL_Maker_Name.Location = new System.Drawing.Point(254, 15);
            this.LBL_Maker_Name.Name = "LBL_Maker_Name";
            this.LBL_Maker_Name.Size = new System.Drawing.Size(100, 15);
            this.LBL_Maker_Name.TabIndex = 1;
            this.LBL_Maker_Name.Text = "DALTEZO MUSEN";
            this.LBL_Maker_Name.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Lbl_APP_NAME
            // 
            this.Lbl_APP_NAME.Location = new System.Drawing.Point(52, 15);
            this.Lbl_APP_NAME.Name = "Lbl_APP_NAME";
            this.Lbl_APP_NAME.Size = new System.Drawing.Size(100, 15);
            this.Lbl_APP_NAME.TabIndex = 0;
            this.Lbl_APP_NAME.Text = "TFW V01-00";
            this.Lbl_APP_NAME.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.PicBox_Logo);
            this.panel1.Controls.Add(this.LblInfoTime);
            this.panel1.Controls.Add(this.groupBox2);
            this.panel1.Location = new System.Drawing.Point(10, 47);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(420, 49);
            this.panel1.TabIndex = 11;
            // 
            // TFTUpdMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(442, 359);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.GPBox_Title);
            this.Controls.Add(this.BtnEnd);
            this.Controls.Add(this.LblStatus);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.GpboxFileSelect);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "TFTUpdMain";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TFT Flash Writer";
            this.Load += new System.EventHandler(this.TFTUpdMain_Load);
            this.GpboxFileSelect.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PicBox_Logo)).EndInit();
            this.GPBox_Title.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button BtnFileSelect;
        private System.Windows.Forms.Button BtnUpdate;
        private System.Windows.Forms.Button BtnCancel;
        private System.Windows.Forms.ComboBox CmbBoxCOMSel;
        private System.Windows.Forms.GroupBox GpboxFileSelect;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label LblFilePath;
        private System.Windows.Forms.Label LblStatus;
        private System.Windows.Forms.Label LblFileSize;
        private System.Windows.Forms.ProgressBar ProgUpdate;
        private System.Windows.Forms.Label LblInfoTime;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Button BtnEnd;
        private System.Windows.Forms.PictureBox PicBox_Logo;
        private System.Windows.Forms.GroupBox GPBox_Title;
        private System.Windows.Forms.Label Lbl_APP_NAME;
        private System.Windows.Forms.Label LBL_Maker_Name;
        private System.Windows.Forms.Panel panel1;
    }
}
