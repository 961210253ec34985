namespace FendaLix
{
    partial class FormatForm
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
                this.labelDrive = new System.Windows.Forms.Label();
                this.comboBoxDrive = new System.Windows.Forms.ComboBox();
                this.labelType = new System.Windows.Forms.Label();
                this.comboBoxType = new System.Windows.Forms.ComboBox();
                this.buttonOK = new System.Windows.Forms.Button();
                this.buttonCancel = new System.Windows.Forms.Button();
                this.SuspendLayout();
                // 
                // labelDrive
                // 
                this.labelDrive.AutoSize = true;
                this.labelDrive.Location = new System.Drawing.Point(20, 25);
                this.labelDrive.Name = "labelDrive";
                this.labelDrive.Size = new System.Drawing.Size(43, 16);
                this.labelDrive.TabIndex = 0;
                this.labelDrive.Text = "Drive";
                // 
                // comboBoxDrive
                // 
                this.comboBoxDrive.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
                this.comboBoxDrive.Location = new System.Drawing.Point(130, 22);
                this.comboBoxDrive.Name = "comboBoxDrive";
                this.comboBoxDrive.Size = new System.Drawing.Size(150, 24);
                this.comboBoxDrive.TabIndex = 1;
                // 
                // labelType
                // 
                this.labelType.AutoSize = true;
                this.labelType.Location = new System.Drawing.Point(20, 60);
                this.labelType.Name = "labelType";
                this.labelType.Size = new System.Drawing.Size(85, 16);
                this.labelType.TabIndex = 2;
                this.labelType.Text = "File system";
                // 
                // comboBoxType
                // 
                this.comboBoxType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
                this.comboBoxType.Items.AddRange(new object[] {
                "FAT32",
                "NTFS",
                "exFAT"});
                this.comboBoxType.Location = new System.Drawing.Point(130, 57);
                this.comboBoxType.Name = "comboBoxType";
                this.comboBoxType.Size = new System.Drawing.Size(150, 24);
                this.comboBoxType.TabIndex = 3;
                // 
                // buttonOK
                // 
                this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.buttonOK.Location = new System.Drawing.Point(80, 100);
                this.buttonOK.Name = "buttonOK";
                this.buttonOK.Size = new System.Drawing.Size(90, 28);
                this.buttonOK.TabIndex = 4;
                this.buttonOK.Text = "OK";
                this.buttonOK.UseVisualStyleBackColor = true;
                this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
                // 
                // buttonCancel
                // 
                this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                this.buttonCancel.Location = new System.Drawing.Point(190, 100);
                this.buttonCancel.Name = "buttonCancel";
                this.buttonCancel.Size = new System.Drawing.Size(90, 28);
                this.buttonCancel.TabIndex = 5;
                this.buttonCancel.Text = "Cancel";
                this.buttonCancel.UseVisualStyleBackColor = true;
                // 
                // FormatForm
                // 
                this.AcceptButton = this.buttonOK;
                this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.CancelButton = this.buttonCancel;
                this.ClientSize = new System.Drawing.Size(304, 146);
                this.Controls.Add(this.buttonCancel);
                this.Controls.Add(this.buttonOK);
                this.Controls.Add(this.comboBoxType);
                this.Controls.Add(this.labelType);
                this.Controls.Add(this.comboBoxDrive);
                this.Controls.Add(this.labelDrive);
                this.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                this.MaximizeBox = false;
                this.MinimizeBox = false;
                this.Name = "FormatForm";
                this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                this.Text = "Recover Disk";
                this.Load += new System.EventHandler(this.FormatForm_Load);
                this.ResumeLayout(false);
                this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelDrive;
        private System.Windows.Forms.ComboBox comboBoxDrive;
        private System.Windows.Forms.Label labelType;
        private System.Windows.Forms.ComboBox comboBoxType;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
    }
}
