/*
 * An edit dialog for one value: the caller fills NAME, TYPE and VALUE, shows the form modally, and
 * reads VALUE back when the result is OK. The three properties read and write the text boxes
 * directly, and the name and type boxes are read-only. Both buttons carry a DialogResult and are
 * set as AcceptButton and CancelButton, so Enter and Escape end the dialog without any handler
 * code.
 */
using System;

namespace Registry_Manager
{
	/// <summary>
	/// Shows a value's name and type and lets its data be changed; the caller reads VALUE
	/// after OK.
	/// </summary>
	public class FrmModifyValue : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.TextBox textName;
		private System.Windows.Forms.Label lblType;
		private System.Windows.Forms.TextBox textType;
		private System.Windows.Forms.Label lblValue;
		private System.Windows.Forms.TextBox textValue;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
      this.lblName = new System.Windows.Forms.Label();
      this.textName = new System.Windows.Forms.TextBox();
      this.lblType = new System.Windows.Forms.Label();
      this.textType = new System.Windows.Forms.TextBox();
      this.lblValue = new System.Windows.Forms.Label();
      this.textValue = new System.Windows.Forms.TextBox();
      this.btnOK = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // lblName
      // 
      this.lblName.Location = new System.Drawing.Point(8, 12);
      this.lblName.Size = new System.Drawing.Size(60, 20);
      this.lblName.Text = "Name:";
      // 
      // textName
      // 
      this.textName.Location = new System.Drawing.Point(72, 9);
      this.textName.ReadOnly = true;
      this.textName.Size = new System.Drawing.Size(240, 20);
      // 
      // lblType
      // 
      this.lblType.Location = new System.Drawing.Point(8, 40);
      this.lblType.Size = new System.Drawing.Size(60, 20);
      this.lblType.Text = "Type:";
      // 
      // textType
      // 
      this.textType.Location = new System.Drawing.Point(72, 37);
      this.textType.ReadOnly = true;
      this.textType.Size = new System.Drawing.Size(240, 20);
      // 
      // lblValue
      // 
      this.lblValue.Location = new System.Drawing.Point(8, 68);
      this.lblValue.Size = new System.Drawing.Size(60, 20);
      this.lblValue.Text = "Value:";
      // 
      // textValue
      // 
      this.textValue.Location = new System.Drawing.Point(72, 65);
      this.textValue.Size = new System.Drawing.Size(240, 20);
      // 
      // btnOK
      // 
      this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnOK.Location = new System.Drawing.Point(156, 100);
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.Text = "OK";
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(237, 100);
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.Text = "Cancel";
      // 
      // FrmModifyValue
      // 
      this.AcceptButton = this.btnOK;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(320, 132);
      this.Controls.Add(this.lblName);
      this.Controls.Add(this.textName);
      this.Controls.Add(this.lblType);
      this.Controls.Add(this.textType);
      this.Controls.Add(this.lblValue);
      this.Controls.Add(this.textValue);
      this.Controls.Add(this.btnOK);
      this.Controls.Add(this.btnCancel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "FrmModifyValue";
      this.Text = "Modify Value";
      this.ResumeLayout(false);
      this.PerformLayout();
		}
		#endregion

		public string NAME
		{
			get
			{
				return textName.Text;
			}
			set
			{
				textName.Text = value;
			}
		}
		public string TYPE
		{
			get
			{
				return textType.Text;
			}
			set
			{
				textType.Text = value;
			}
		}
		public string VALUE
		{
			get
			{
				return textValue.Text;
			}
			set
			{
				textValue.Text = value;
			}
		}

		public
			FrmModifyValue()
		{
			InitializeComponent();
		}
	}
}
