/*
 * A modal registration dialog: the caller sets DEVICEID, shows the form, and after it closes reads
 * DialogResult and REGISTRATIONCODE. DEVICEID only reads and writes the label's text. OK copies
 * the text box into the private field, and Cancel resets the field to empty, so REGISTRATIONCODE
 * holds typed text only after an OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IXVALIO.Usage.Checker
{
	/// <summary>
	/// Shows the device id and takes the registration code bought for it.
	/// </summary>
	public class FrmReg : System.Windows.Forms.Form
	{
		#region Class member declaration

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblDeviceID;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbCode;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		#endregion

		#region Class private property

		/// <summary>
		/// Starts as an empty string, so reading REGISTRATIONCODE before either button is pressed
		/// gives empty rather than null.
		/// </summary>
		string _registrationCode = "";

		#endregion

		#region Class public properties
		public string DEVICEID
		{
			get
			{
				return lblDeviceID.Text;
			}
			set
			{
				lblDeviceID.Text = value;
			}
		}
		/// <summary>
		/// The code typed when OK was pressed; empty when cancelled.
		/// </summary>
		public string REGISTRATIONCODE
		{
			get
			{
				return _registrationCode;
			}
		}
		#endregion

		public FrmReg()
		{
			InitializeComponent();
		}

		#region Private Methods
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.lblDeviceID = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.tbCode = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(6, 16);
			this.label1.Size = new System.Drawing.Size(72, 14);
			this.label1.Text = "Device ID:";
			// 
			// lblDeviceID
			// 
			this.lblDeviceID.Location = new System.Drawing.Point(84, 16);
			this.lblDeviceID.Size = new System.Drawing.Size(144, 14);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(6, 58);
			this.label2.Size = new System.Drawing.Size(72, 14);
			this.label2.Text = "Code:";
			// 
			// tbCode
			// 
			this.tbCode.Location = new System.Drawing.Point(84, 57);
			this.tbCode.Size = new System.Drawing.Size(144, 21);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(37, 127);
			this.btnOK.Size = new System.Drawing.Size(88, 23);
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(141, 127);
			this.btnCancel.Size = new System.Drawing.Size(88, 23);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// FrmReg
			// 
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.ControlBox = false;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.tbCode);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.lblDeviceID);
			this.Controls.Add(this.label1);
			this.Text = "Registration";
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			_registrationCode = tbCode.Text;
			// Setting DialogResult ends a ShowDialog call with OK. The Close after it also closes
			// a form that was shown without ShowDialog.
			DialogResult = DialogResult.OK;
			this.Close();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Clearing the field here drops any code kept from an earlier OK on the same form.
			_registrationCode = "";
			DialogResult = DialogResult.Cancel;
			this.Close();
		}
		#endregion

	}
}
