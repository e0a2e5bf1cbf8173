/*
 * Modal name-entry dialog for opening or saving a file, chosen by the constructor flag. OK builds
 * FileName as InitialDirectory, the typed name and an optional "." plus Type, then checks it
 * against the file system before closing with DialogResult.OK. Opening requires the file to exist;
 * saving over an existing file asks for confirmation. The soft input panel is shown while the name
 * box has focus and hidden on close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace Registry_Manager
{
	public class FileDlg : System.Windows.Forms.Form
	{
		#region Class member declaration

		private System.Windows.Forms.Label lblMode;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbName;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
		private System.Windows.Forms.Panel pnlHeading;
		private System.Windows.Forms.MainMenu mainMenu1;

		#endregion

		#region Class private property

		string _filename = "";
		string _initialDirectory = "";
		string _type = "";
		bool fileOpen = true;

		#endregion

		#region Class public properties
		public string FileName
		{
			get
			{
				return _filename;
			}
		}
		public string InitialDirectory
		{
			get
			{
				return _initialDirectory;
			}
			set
			{
				_initialDirectory = value;
			}
		}
		public string Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}
		#endregion

		/// <summary>
		/// True gives the Open mode, false the Save As mode; Load applies the mode to the heading
		/// and OK button.
		/// </summary>
		public FileDlg(bool modeFileOpen)
		{
			fileOpen = modeFileOpen;

			InitializeComponent();

		}

		#region Overriden dispose method
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		#endregion

		#region Private Methods
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.lblMode = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.tbName = new System.Windows.Forms.TextBox();
			this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
			this.pnlHeading = new System.Windows.Forms.Panel();
			// 
			// lblMode
			// 
			this.lblMode.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.lblMode.ForeColor = System.Drawing.Color.Green;
			this.lblMode.Location = new System.Drawing.Point(8, 8);
			this.lblMode.Size = new System.Drawing.Size(221, 18);
			this.lblMode.Text = "Caption";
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
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(6, 58);
			this.label1.Size = new System.Drawing.Size(54, 14);
			this.label1.Text = "Name:";
			// 
			// tbName
			// 
			this.tbName.Location = new System.Drawing.Point(84, 57);
			this.tbName.Size = new System.Drawing.Size(144, 21);
			this.tbName.Text = "Name";
			this.tbName.GotFocus += new System.EventHandler(this.tbName_GotFocus);
			// 
			// pnlHeading
			// 
			this.pnlHeading.BackColor = System.Drawing.SystemColors.WindowText;
			this.pnlHeading.Location = new System.Drawing.Point(0, 32);
			this.pnlHeading.Size = new System.Drawing.Size(240, 1);
			// 
			// FileDlg
			// 
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.ControlBox = false;
			this.Controls.Add(this.pnlHeading);
			this.Controls.Add(this.tbName);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.lblMode);
			this.Menu = this.mainMenu1;
			this.Text = "File";
			this.Closed += new System.EventHandler(this.FileDlg_Closed);
			this.Resize += new System.EventHandler(this.FileDlg_Resize);
			this.Load += new System.EventHandler(this.FileDlg_Load);

		}

		private void FileDlg_Load(object sender, System.EventArgs e)
		{
			string modeHeading = "";
			if(fileOpen)
			{
				modeHeading = "Open";
			}
			else
			{
				modeHeading = "Save As";
				btnOK.Text = "Save";
			}
			lblMode.Text = modeHeading;
			tbName.Text = "";
			tbName.Focus();
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// InitialDirectory is joined with no separator, so it must end with one: "\\Temp\\" +
			// "a" with Type "reg" gives "\\Temp\\a.reg".
			_filename = _initialDirectory + tbName.Text;
			if(_type.Length > 0)
			{
				_filename += string.Format(".{0}", _type);
			}
			if(fileOpen && !File.Exists(_filename))
			{
				MessageBox.Show("File not found\n", "Open", MessageBoxButtons.OK,
					MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				tbName.Focus();
				return;
			}
			// Any answer but Yes keeps the dialog open for another name.
			if(!fileOpen && File.Exists(_filename))
			{
				string message = "Overwrite existing file?\n";
				DialogResult result = MessageBox.Show(message, "Confirm", 
					MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
					MessageBoxDefaultButton.Button2);
				switch(result)
				{
					case DialogResult.Yes :
						break;
					default :
						tbName.Focus();
						return;
				}
			}
			DialogResult = DialogResult.OK;
			this.Close();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Cancel closes with DialogResult.No, so callers should test for OK rather than
			// Cancel.
			DialogResult = DialogResult.No;
			this.Close();
		}

		private void tbName_GotFocus(object sender, System.EventArgs e)
		{
			inputPanel1.Enabled = true;
			
		}
		private void FileDlg_Closed(object sender, System.EventArgs e)
		{
			inputPanel1.Enabled = false;
		}

		/// <summary>
		/// Keeps the one-pixel heading rule as wide as the form.
		/// </summary>
		private void FileDlg_Resize(object sender, System.EventArgs e)
		{
			Size size = this.ClientSize;
			pnlHeading.Width = size.Width;	
		}
		#endregion

	}
}
