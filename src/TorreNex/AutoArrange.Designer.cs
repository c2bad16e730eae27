using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TorreNex 
{
  partial class AutoArrange : Form
  {
    private Button buttonCancel;
    private Button buttonOK;
    private Panel panelPreview;
    private GroupBox groupResize;
    private TextBox textBoxHeight;
    private Label label5;
    private Label label6;
    private TextBox textBoxWidth;
    private RadioButton radioButtonRowMatrix;
    private GroupBox groupBoxRowMatrix;
    private Label label1;
    private TextBox textNumRows;
    private RadioButton radioButtonColumnMatrix;
    private GroupBox groupBoxColumnMatrix;
    private Label label2;
    private TextBox textNumColumns;
    
    #region Windows Form Designer generated code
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
      this.buttonCancel = new System.Windows.Forms.Button();
      this.buttonOK = new System.Windows.Forms.Button();
      this.panelPreview = new System.Windows.Forms.Panel();
      this.groupResize = new System.Windows.Forms.GroupBox();
      this.textBoxHeight = new System.Windows.Forms.TextBox();
      this.label5 = new System.Windows.Forms.Label();
      this.label6 = new System.Windows.Forms.Label();
      this.textBoxWidth = new System.Windows.Forms.TextBox();
      this.radioButtonRowMatrix = new System.Windows.Forms.RadioButton();
      this.groupBoxRowMatrix = new System.Windows.Forms.GroupBox();
      this.label1 = new System.Windows.Forms.Label();
      this.textNumRows = new System.Windows.Forms.TextBox();
      this.radioButtonColumnMatrix = new System.Windows.Forms.RadioButton();
      this.groupBoxColumnMatrix = new System.Windows.Forms.GroupBox();
      this.label2 = new System.Windows.Forms.Label();
      this.textNumColumns = new System.Windows.Forms.TextBox();
      this.groupResize.SuspendLayout();
      this.groupBoxRowMatrix.SuspendLayout();
      this.groupBoxColumnMatrix.SuspendLayout();
      this.SuspendLayout();
      // 
      // buttonCancel
      // 
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Location = new System.Drawing.Point(564, 309);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(75, 23);
      this.buttonCancel.TabIndex = 10;
      this.buttonCancel.Text = Resource.Cancel;
      this.buttonCancel.UseVisualStyleBackColor = true;
      // 
      // buttonOK
      // 
      this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.buttonOK.Location = new System.Drawing.Point(465, 309);
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.Size = new System.Drawing.Size(75, 23);
      this.buttonOK.TabIndex = 9;
      this.buttonOK.Text = Resource.OK;
      this.buttonOK.UseVisualStyleBackColor = true;
      // 
      // panelPreview
      // 
      this.panelPreview.BackColor = System.Drawing.Color.Transparent;
      this.panelPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.panelPreview.Location = new System.Drawing.Point(12, 12);
      this.panelPreview.Name = "panelPreview";
      this.panelPreview.Size = new System.Drawing.Size(320, 320);
      this.panelPreview.TabIndex = 14;
      // 
      // groupResize
      // 
      this.groupResize.Controls.Add(this.textBoxHeight);
      this.groupResize.Controls.Add(this.label5);
      this.groupResize.Controls.Add(this.label6);
      this.groupResize.Controls.Add(this.textBoxWidth);
      this.groupResize.Location = new System.Drawing.Point(351, 237);
      this.groupResize.Name = "groupResize";
      this.groupResize.Size = new System.Drawing.Size(288, 57);
      this.groupResize.TabIndex = 15;
      this.groupResize.TabStop = false;
      this.groupResize.Text = Resource.TargetImageSize;
      // 
      // textBoxHeight
      // 
      this.textBoxHeight.Location = new System.Drawing.Point(232, 19);
      this.textBoxHeight.MaxLength = 5;
      this.textBoxHeight.Name = "textBoxHeight";
      this.textBoxHeight.Size = new System.Drawing.Size(50, 20);
      this.textBoxHeight.TabIndex = 4;
      this.textBoxHeight.Text = "1200";
      this.textBoxHeight.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      this.textBoxHeight.TextChanged += new System.EventHandler(this.textBoxHeight_TextChanged);
      // 
      // label5
      // 
      this.label5.Location = new System.Drawing.Point(148, 22);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(84, 13);
      this.label5.TabIndex = 2;
      this.label5.Text = Resource.Height;
      this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // label6
      // 
      this.label6.Location = new System.Drawing.Point(6, 22);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(86, 13);
      this.label6.TabIndex = 1;
      this.label6.Text = Resource.Width;
      this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // textBoxWidth
      // 
      this.textBoxWidth.Location = new System.Drawing.Point(92, 19);
      this.textBoxWidth.MaxLength = 5;
      this.textBoxWidth.Name = "textBoxWidth";
      this.textBoxWidth.Size = new System.Drawing.Size(50, 20);
      this.textBoxWidth.TabIndex = 3;
      this.textBoxWidth.Text = "1600";
      this.textBoxWidth.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      this.textBoxWidth.TextChanged += new System.EventHandler(this.textBoxWidth_TextChanged);
      // 
      // radioButtonRowMatrix
      // 
      this.radioButtonRowMatrix.AutoSize = true;
      this.radioButtonRowMatrix.Checked = true;
      this.radioButtonRowMatrix.Location = new System.Drawing.Point(355, 52);
      this.radioButtonRowMatrix.Name = "radioButtonRowMatrix";
      this.radioButtonRowMatrix.Size = new System.Drawing.Size(14, 13);
      this.radioButtonRowMatrix.TabIndex = 21;
      this.radioButtonRowMatrix.TabStop = true;
      this.radioButtonRowMatrix.UseVisualStyleBackColor = true;
      this.radioButtonRowMatrix.CheckedChanged += new System.EventHandler(this.radioButtonRowMatrix_CheckedChanged);
      // 
      // groupBoxRowMatrix
      // 
      this.groupBoxRowMatrix.Controls.Add(this.label1);
      this.groupBoxRowMatrix.Controls.Add(this.textNumRows);
      this.groupBoxRowMatrix.Location = new System.Drawing.Point(375, 32);
      this.groupBoxRowMatrix.Name = "groupBoxRowMatrix";
      this.groupBoxRowMatrix.Size = new System.Drawing.Size(264, 44);
      this.groupBoxRowMatrix.TabIndex = 20;
      this.groupBoxRowMatrix.TabStop = false;
      this.groupBoxRowMatrix.Text = Resource.RowMatrix;
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(6, 20);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(128, 13);
      this.label1.TabIndex = 15;
      this.label1.Text = Resource.NumberRows;
      this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // textNumRows
      // 
      this.textNumRows.Location = new System.Drawing.Point(140, 17);
      this.textNumRows.Name = "textNumRows";
      this.textNumRows.Size = new System.Drawing.Size(118, 20);
      this.textNumRows.TabIndex = 16;
      this.textNumRows.TextChanged += new System.EventHandler(this.textNumRows_TextChanged);
      // 
      // radioButtonColumnMatrix
      // 
      this.radioButtonColumnMatrix.AutoSize = true;
      this.radioButtonColumnMatrix.Location = new System.Drawing.Point(355, 119);
      this.radioButtonColumnMatrix.Name = "radioButtonColumnMatrix";
      this.radioButtonColumnMatrix.Size = new System.Drawing.Size(14, 13);
      this.radioButtonColumnMatrix.TabIndex = 23;
      this.radioButtonColumnMatrix.UseVisualStyleBackColor = true;
      this.radioButtonColumnMatrix.CheckedChanged += new System.EventHandler(this.radioButtonColumnMatrix_CheckedChanged);
      // 
      // groupBoxColumnMatrix
      // 
      this.groupBoxColumnMatrix.Controls.Add(this.label2);
      this.groupBoxColumnMatrix.Controls.Add(this.textNumColumns);
      this.groupBoxColumnMatrix.Enabled = false;
      this.groupBoxColumnMatrix.Location = new System.Drawing.Point(375, 99);
      this.groupBoxColumnMatrix.Name = "groupBoxColumnMatrix";
      this.groupBoxColumnMatrix.Size = new System.Drawing.Size(264, 44);
      this.groupBoxColumnMatrix.TabIndex = 22;
      this.groupBoxColumnMatrix.TabStop = false;
      this.groupBoxColumnMatrix.Text = Resource.ColumnMatrix;
      // 
      // label2
      // 
      this.label2.Location = new System.Drawing.Point(6, 20);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(128, 13);
      this.label2.TabIndex = 15;
      this.label2.Text = Resource.NumberColumns;
      this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // textNumColumns
      // 
      this.textNumColumns.Location = new System.Drawing.Point(140, 17);
      this.textNumColumns.Name = "textNumColumns";
      this.textNumColumns.Size = new System.Drawing.Size(118, 20);
      this.textNumColumns.TabIndex = 16;
      this.textNumColumns.TextChanged += new System.EventHandler(this.textNumColumns_TextChanged);
      // 
      // AutoArrange
      // 
      this.AcceptButton = this.buttonOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(651, 341);
      this.Controls.Add(this.radioButtonColumnMatrix);
      this.Controls.Add(this.groupBoxColumnMatrix);
      this.Controls.Add(this.radioButtonRowMatrix);
      this.Controls.Add(this.groupBoxRowMatrix);
      this.Controls.Add(this.groupResize);
      this.Controls.Add(this.panelPreview);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AutoArrange";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = Resource.MenuAutoArrange;
      this.Load += new System.EventHandler(this.AutoArrange_Load);
      this.groupResize.ResumeLayout(false);
      this.groupResize.PerformLayout();
      this.groupBoxRowMatrix.ResumeLayout(false);
      this.groupBoxRowMatrix.PerformLayout();
      this.groupBoxColumnMatrix.ResumeLayout(false);
      this.groupBoxColumnMatrix.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion
  }
}
