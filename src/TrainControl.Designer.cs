using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BranoNex
{
    partial class TrainControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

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


        /// <summary>
        /// Speed runs from 0 to 100 with steps of 20, 5 and 1. S starts checked to match the
        /// initial stop direction. Tab order R, S, F follows the buttons' left-to-right placement.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.multiNumericUpDown1 = new MultiNumericUpDown();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.radioButtonS = new System.Windows.Forms.RadioButton();
            this.radioButtonR = new System.Windows.Forms.RadioButton();
            this.radioButtonF = new System.Windows.Forms.RadioButton();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.multiNumericUpDown1);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.radioButtonS);
            this.panel1.Controls.Add(this.radioButtonR);
            this.panel1.Controls.Add(this.radioButtonF);
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(123, 91);
            this.panel1.TabIndex = 6;
            this.panel1.TabStop = true;
            this.panel1.Paint += new PaintEventHandler(this.panel1_Paint);
            // 
            // multiNumericUpDown1
            // 
            this.multiNumericUpDown1.ButtonTabStop = false;
            this.multiNumericUpDown1.Location = new System.Drawing.Point(8, 6);
            this.multiNumericUpDown1.MajorIncrement = 20;
            this.multiNumericUpDown1.Maximum = 100;
            this.multiNumericUpDown1.MidIncrement = 5;
            this.multiNumericUpDown1.Minimum = 0;
            this.multiNumericUpDown1.MinorIncrement = 1;
            this.multiNumericUpDown1.MnudLabel = "";
            this.multiNumericUpDown1.MnudPanelBorder = System.Windows.Forms.BorderStyle.None;
            this.multiNumericUpDown1.Name = "multiNumericUpDown1";
            this.multiNumericUpDown1.Size = new System.Drawing.Size(102, 32);
            this.multiNumericUpDown1.TabIndex = 11;
            this.multiNumericUpDown1.Value = 0;
            this.multiNumericUpDown1.OnLeaveMnud += new OnLeaveMnudEventHandler(this.multiNumericUpDown1_OnLeaveMnud);
            this.multiNumericUpDown1.OnTextBoxKeyDown += new OnKeyDownTextBoxEventHandler(this.multiNumericUpDown1_OnTextBoxKeyDown);
            this.multiNumericUpDown1.OnChanged += new OnChangedEventHandler(this.multiNumericUpDown1_OnChanged);
            this.multiNumericUpDown1.OnPreviewKeyDownMnud += new OnPreviewKeyDownMnudEventHandler(this.multiNumericUpDown1_OnPreviewKeyDownMnud);
            this.multiNumericUpDown1.PreviewKeyDown += new PreviewKeyDownEventHandler(this.multiNumericUpDown1_PreviewKeyDown);
            // 
            // panel2
            // 
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Location = new System.Drawing.Point(3, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(113, 37);
            this.panel2.TabIndex = 7;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 67);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "Track";
            // 
            // radioButtonS
            // 
            this.radioButtonS.AutoSize = true;
            this.radioButtonS.Checked = true;
            this.radioButtonS.Location = new System.Drawing.Point(43, 47);
            this.radioButtonS.Name = "radioButtonS";
            this.radioButtonS.Size = new System.Drawing.Size(32, 17);
            this.radioButtonS.TabIndex = 71;
            this.radioButtonS.TabStop = true;
            this.radioButtonS.Text = "S";
            this.radioButtonS.UseVisualStyleBackColor = true;
            this.radioButtonS.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            this.radioButtonS.Enter += new System.EventHandler(radioButton_Enter);
            this.radioButtonS.Leave += new System.EventHandler(radioButton_Leave);
            // 
            // radioButtonR
            // 
            this.radioButtonR.AutoSize = true;
            this.radioButtonR.Location = new System.Drawing.Point(5, 47);
            this.radioButtonR.Name = "radioButtonR";
            this.radioButtonR.Size = new System.Drawing.Size(33, 17);
            this.radioButtonR.TabIndex = 70;
            this.radioButtonR.Text = "R";
            this.radioButtonR.UseVisualStyleBackColor = true;
            this.radioButtonR.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            this.radioButtonR.Enter += new System.EventHandler(radioButton_Enter);
            this.radioButtonR.Leave += new System.EventHandler(radioButton_Leave);
            // 
            // radioButtonF
            // 
            this.radioButtonF.AutoSize = true;
            this.radioButtonF.Location = new System.Drawing.Point(81, 47);
            this.radioButtonF.Name = "radioButtonF";
            this.radioButtonF.Size = new System.Drawing.Size(31, 17);
            this.radioButtonF.TabIndex = 72;
            this.radioButtonF.Text = "F";
            this.radioButtonF.UseVisualStyleBackColor = true;
            this.radioButtonF.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            this.radioButtonF.Enter += new System.EventHandler(radioButton_Enter);
            this.radioButtonF.Leave += new System.EventHandler(radioButton_Leave);
            // 
            // TrainControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Name = "TrainControl";
            this.Size = new System.Drawing.Size(129, 94);
            this.Load += new System.EventHandler(this.TrainControl_Load);
            this.Click += new System.EventHandler(this.TrainControl_Click);
            this.Enter += new System.EventHandler(this.TrainControl_Enter);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TrainControl_MouseDown);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        private Panel panel1;
        private Panel panel2;
        private Label label1;
        private RadioButton radioButtonS;
        private RadioButton radioButtonR;
        private RadioButton radioButtonF;
        private MultiNumericUpDown multiNumericUpDown1;
    }
}
