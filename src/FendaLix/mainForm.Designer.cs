using System;
using System.Windows.Forms;

namespace FendaLix
{
    partial class mainForm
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
                System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(mainForm));
                this.radioButton1 = new System.Windows.Forms.RadioButton();
                this.radioButton2 = new System.Windows.Forms.RadioButton();
                this.radioButton3 = new System.Windows.Forms.RadioButton();
                this.radioButton4 = new System.Windows.Forms.RadioButton();
                this.textBoxLog = new System.Windows.Forms.TextBox();
                this.radioButton5 = new System.Windows.Forms.RadioButton();
                this.radioButton6 = new System.Windows.Forms.RadioButton();
                this.SuspendLayout();
                // 
                // radioButton1
                // 
                this.radioButton1.AutoSize = true;
                this.radioButton1.Location = new System.Drawing.Point(20, 25);
                this.radioButton1.Margin = new System.Windows.Forms.Padding(4);
                this.radioButton1.Name = "radioButton1";
                this.radioButton1.Size = new System.Drawing.Size(188, 20);
                this.radioButton1.TabIndex = 0;
                this.radioButton1.TabStop = true;
                this.radioButton1.Text = "Scan Device Information";
                this.radioButton1.UseVisualStyleBackColor = true;
                // 
                // radioButton2
                // 
                this.radioButton2.AutoSize = true;
                this.radioButton2.Location = new System.Drawing.Point(20, 55);
                this.radioButton2.Margin = new System.Windows.Forms.Padding(4);
                this.radioButton2.Name = "radioButton2";
                this.radioButton2.Size = new System.Drawing.Size(214, 20);
                this.radioButton2.TabIndex = 1;
                this.radioButton2.TabStop = true;
                this.radioButton2.Text = "Connection To QuadeTec";
                this.radioButton2.UseVisualStyleBackColor = true;
                // 
                // radioButton3
                // 
                this.radioButton3.AutoSize = true;
                this.radioButton3.Location = new System.Drawing.Point(20, 85);
                this.radioButton3.Margin = new System.Windows.Forms.Padding(4);
                this.radioButton3.Name = "radioButton3";
                this.radioButton3.Size = new System.Drawing.Size(210, 20);
                this.radioButton3.TabIndex = 2;
                this.radioButton3.TabStop = true;
                this.radioButton3.Text = "Download Update Tool Kit";
                this.radioButton3.UseVisualStyleBackColor = true;
                // 
                // radioButton4
                // 
                this.radioButton4.AutoSize = true;
                this.radioButton4.Location = new System.Drawing.Point(20, 115);
                this.radioButton4.Margin = new System.Windows.Forms.Padding(4);
                this.radioButton4.Name = "radioButton4";
                this.radioButton4.Size = new System.Drawing.Size(118, 20);
                this.radioButton4.TabIndex = 3;
                this.radioButton4.TabStop = true;
                this.radioButton4.Text = "Tool Kit UnZip";
                this.radioButton4.UseVisualStyleBackColor = true;
                // 
                // textBoxLog
                // 
                this.textBoxLog.Location = new System.Drawing.Point(334, 27);
                this.textBoxLog.Margin = new System.Windows.Forms.Padding(4);
                this.textBoxLog.Multiline = true;
                this.textBoxLog.Name = "textBoxLog";
                this.textBoxLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
                this.textBoxLog.Size = new System.Drawing.Size(475, 305);
                this.textBoxLog.TabIndex = 4;
                // 
                // radioButton5
                // 
                this.radioButton5.AutoSize = true;
                this.radioButton5.Location = new System.Drawing.Point(20, 145);
                this.radioButton5.Margin = new System.Windows.Forms.Padding(4);
                this.radioButton5.Name = "radioButton5";
                this.radioButton5.Size = new System.Drawing.Size(145, 20);
                this.radioButton5.TabIndex = 5;
                this.radioButton5.TabStop = true;
                this.radioButton5.Text = "Execution Tool Kit";
                this.radioButton5.UseVisualStyleBackColor = true;
                // 
                // radioButton6
                // 
                this.radioButton6.AutoSize = true;
                this.radioButton6.Location = new System.Drawing.Point(20, 173);
                this.radioButton6.Margin = new System.Windows.Forms.Padding(4);
                this.radioButton6.Name = "radioButton6";
                this.radioButton6.Size = new System.Drawing.Size(110, 20);
                this.radioButton6.TabIndex = 6;
                this.radioButton6.TabStop = true;
                this.radioButton6.Text = "Recover Disk";
                this.radioButton6.UseVisualStyleBackColor = true;
                this.radioButton6.Visible = false;
                // 
                // mainForm
                // 
                this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.ClientSize = new System.Drawing.Size(833, 356);
                this.Controls.Add(this.radioButton6);
                this.Controls.Add(this.radioButton5);
                this.Controls.Add(this.textBoxLog);
                this.Controls.Add(this.radioButton4);
                this.Controls.Add(this.radioButton3);
                this.Controls.Add(this.radioButton2);
                this.Controls.Add(this.radioButton1);
                this.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
                this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
                this.Margin = new System.Windows.Forms.Padding(4);
                this.Name = "mainForm";
                this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                this.Text = "QuadeTec recovery Tool Version 1.01";
                this.Load += new System.EventHandler(this.mainForm_Load);
                this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.mainForm_FormClosing);
                this.ResumeLayout(false);
                this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.RadioButton radioButton3;
        private System.Windows.Forms.RadioButton radioButton4;
        private System.Windows.Forms.TextBox textBoxLog;
        private System.Windows.Forms.RadioButton radioButton5;
        private System.Windows.Forms.RadioButton radioButton6;
    }
}
