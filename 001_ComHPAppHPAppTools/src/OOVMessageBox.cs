/*
 * Shows a modal message dialog with a title, a message, an optional status icon and one of three
 * button layouts. Callers go through the static Show methods, which build the form, fill in the
 * texts and set the public button and image fields, then call ShowDialog. OnLoad reads those
 * fields once: it loads and scales the icon from embedded resources or removes it, removes the
 * unused buttons and panels, and makes the form taller if the measured message is taller than the
 * label. Each remaining button carries a DialogResult, so clicking it closes the dialog, and Show
 * returns that result.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace Com.HP.App.HPAppTools
{
    /// <summary>
    /// Chooses which button panel OnLoad keeps; OkCancel and YesNo share pnlOkCancel, so the pair
    /// that is not wanted is removed from it.
    /// </summary>
    public enum OOVMessageBoxButtons
	{
		Ok,				//OK Button
		OkCancel,		//OK & CANCEL Button
		YesNo			//YES & NO Button
	}

	/// <summary>
	/// None makes OnLoad remove the picture box and its right separator and center the message
	/// text.
	/// </summary>
	public enum OOVMessageBoxImageType
	{
		None,			//NO IMAGE
		Warning,		//ORANGE TRIANGULAR WARNING IMAGE
		Error,			//RED CROSS ERROR IMAGE
		NotAllowed,		//RED NO ENTRY IMAGE
		Question,		//MAGNIFIER VIEW IMAGE
		Information		//LOOK INFORMATIVE IMAGE
	}

	/// <summary>
    /// HP compliant Message box
	/// </summary>
    public class OOVMessageBox : System.Windows.Forms.Form
	{
		/// <summary>
		/// These are read only in OnLoad, so they must be set before the form is shown.
		/// </summary>
		public OOVMessageBoxImageType _selectedImg = OOVMessageBoxImageType.None;
		public OOVMessageBoxButtons _msgButtons = OOVMessageBoxButtons.Ok;
	
		#region Declaratioin
			private System.Windows.Forms.Panel mainPanel;
			private System.Windows.Forms.Panel pnlInfo;
			private System.Windows.Forms.Panel pnlLower;
			public System.Windows.Forms.Label lblMessage;
			private System.Windows.Forms.PictureBox picStatusSymbol;
			private System.Windows.Forms.Panel pnlMessage;
			private System.Windows.Forms.Panel pnlTop15;
			private System.Windows.Forms.Panel pnlOkButton;
			private Com.HP.App.HPAppTools.OOVButton btnOk;
			private System.Windows.Forms.Panel pnlOkCancel;
			private Com.HP.App.HPAppTools.OOVButton btnOkCancelOk;
			private Com.HP.App.HPAppTools.OOVButton btnOkCancelCancel;
			private Com.HP.App.HPAppTools.OOVButton btnYesNoYes;
			private Com.HP.App.HPAppTools.OOVButton btnYesNoNo;
			private Panel pnlRightPicSeparator;
			private Panel pnlLeftPicSeparator;
			private Panel pnlMessageButtonSeparator;
			private System.ComponentModel.IContainer components = null;
        #endregion

        #region Constructors and destrutors
		/// <summary>
		/// Protected, so outside subclasses instances come only from the static Show methods.
		/// </summary>
		protected OOVMessageBox()
		{
			this.InitializeComponent();
			this._msgButtons = OOVMessageBoxButtons.Ok;
			this._selectedImg = OOVMessageBoxImageType.None;
		}
   
		protected override void OnLoad(System.EventArgs e)
		{	
			// Each icon is scaled to 26x26, which matches the picture box width set in
			// InitializeComponent.
			switch(this._selectedImg)
			{
				case OOVMessageBoxImageType.NotAllowed:
					this.picStatusSymbol.Image = new Bitmap(GetImage("HPAppTools.images.status_notallowed_32.png"), new Size(26, 26));
					break;
				case OOVMessageBoxImageType.Error:
					this.picStatusSymbol.Image = new Bitmap(GetImage("HPAppTools.images.status_critical_32.png"), new Size(26, 26));
					break;
				case OOVMessageBoxImageType.Warning:
					this.picStatusSymbol.Image = new Bitmap(GetImage("HPAppTools.images.status_minor_32.png"), new Size(26, 26));
					break;
				case OOVMessageBoxImageType.Information:
					this.picStatusSymbol.Image = new Bitmap(GetImage("HPAppTools.images.status_informational_32.png"), new Size(26, 26));
					break;
				case OOVMessageBoxImageType.Question:
					this.picStatusSymbol.Image = new Bitmap(GetImage("HPAppTools.images.status_unknown_32.png"), new Size(26, 26));
					break;
				case OOVMessageBoxImageType.None:
					// The left separator stays, so the centered label still keeps a 15-pixel left
					// margin.
					this.pnlMessage.Controls.Remove(this.picStatusSymbol);
					this.pnlMessage.Controls.Remove(this.pnlRightPicSeparator);
					this.lblMessage.TextAlign = ContentAlignment.MiddleCenter;
					break;
			}

			// Both button pairs sit at the same positions (x 150 and 243), so the pair not wanted
			// must be removed or the two pairs would overlap.
			switch(this._msgButtons)
			{
				case OOVMessageBoxButtons.Ok:
					this.btnOk.Text = "OK";
					this.btnOk.AccessibleName = "OK";
					this.pnlOkButton.Dock = System.Windows.Forms.DockStyle.Fill;
					this.pnlLower.Controls.Remove(this.pnlOkCancel);
					break;

				case OOVMessageBoxButtons.OkCancel:
					this.btnOkCancelOk.Text = "OK";
					this.btnOkCancelOk.AccessibleName = "OK";
					this.btnOkCancelCancel.Text = "Cancel";
					this.btnOkCancelCancel.AccessibleName = "Cancel";
					this.pnlOkCancel.Dock = System.Windows.Forms.DockStyle.Fill;
					this.pnlOkCancel.Controls.Remove(this.btnYesNoYes);
					this.pnlOkCancel.Controls.Remove(this.btnYesNoNo);
					this.pnlLower.Controls.Remove(this.pnlOkButton);
					break;

				case OOVMessageBoxButtons.YesNo:
					this.btnYesNoYes.Text = "Yes";
					this.btnYesNoYes.AccessibleName = "Yes";
					this.btnYesNoNo.Text = "No";
					this.btnYesNoNo.AccessibleName = "No";
					this.pnlOkCancel.Dock = System.Windows.Forms.DockStyle.Fill;
					this.pnlOkCancel.Controls.Remove(this.btnOkCancelOk);
					this.pnlOkCancel.Controls.Remove(this.btnOkCancelCancel);
					this.pnlLower.Controls.Remove(this.pnlOkButton);
					break;
			}

			Graphics g=this.CreateGraphics(); 
			try
			{
				// The label width fixes where lines wrap; 600 caps the measured height.
				SizeF newSize=new SizeF(this.lblMessage.Size.Width,600);
				SizeF mesSize= g.MeasureString(this.lblMessage.Text,this.lblMessage.Font,newSize);
                
				string[] strMsg=(this.lblMessage.Text.Split(new char[]{'\n'}));

				//Need to take account of any carriage returns in the text in the label
				float heightReq;
				// For example, with a measured height of 45, a Font.Height of 13 and the text
				// "a\nb\nc" (three parts), heightReq is 45 + 13*2 = 71; one part would give 45 +
				// 13 = 58.
				if(strMsg.Length>1)
				{
					heightReq = mesSize.Height+this.Font.Height*(strMsg.Length-1); 
				}
				else
				{
					heightReq = mesSize.Height+this.Font.Height;
				}

				if (heightReq>this.lblMessage.Size.Height)
				{
					// With heightReq 71, a label height of 53 and Font.Height 13, resize is 71 -
					// 53 + 27 = 45, and the docked label grows by the same 45 as the form.
					int resize=(int)heightReq-this.lblMessage.Size.Height+(2*this.Font.Height+1);

					System.Drawing.Size sz = new System.Drawing.Size (this.Size.Width,this.Size.Height+resize);
					
					this.Size = sz;
				}
			}
			finally
			{
				// Runs even if measuring throws, so the Graphics from CreateGraphics is always
				// released.
				g.Dispose();
			}

            // Called last, so the Load event fires after the icon, buttons and size are final.
            base.OnLoad(e);
		}
        #endregion

        #region Private methods

        /// <summary>
        /// Reads the named embedded resource from the assembly of the runtime type into a byte
        /// array and lets ImageConverter build an Image from the bytes. A name that matches no
        /// resource gives a null stream, and reading its Length then throws.
        /// </summary>
        private Image GetImage(string imageName)
        {
            Image image;
            Stream myStream = base.GetType().Assembly.GetManifestResourceStream(imageName);
            byte[] imageBytes = new byte[myStream.Length];
            myStream.Read(imageBytes, 0, Convert.ToInt32(myStream.Length));
            myStream.Close();
            ImageConverter imgConvert = new ImageConverter();
            imgConvert.CanConvertFrom(imageBytes.GetType());
            image = (Image)imgConvert.ConvertFrom(imageBytes);
            return image;
        }
        #endregion

    #region Public methods
		public static System.Windows.Forms.DialogResult Show(string title,string msg, OOVMessageBoxButtons msgButtons, OOVMessageBoxImageType imageType)
		{
            OOVMessageBox msgDialog=new OOVMessageBox();
			msgDialog.Text=title;
			msgDialog.lblMessage.Text=msg;
			msgDialog._msgButtons=msgButtons;
			msgDialog._selectedImg=imageType;
			msgDialog.AccessibleName=title;
			msgDialog.lblMessage.AccessibleName=msg;

			// The using block disposes the form once ShowDialog returns, because a form shown
			// modally is not disposed when it closes.
			using (msgDialog)
			{
				return msgDialog.ShowDialog();
			}
		}

		/// <summary>
		/// _selectedImg keeps the constructor's None, so this overload shows no icon and centers
		/// the text.
		/// </summary>
		public static System.Windows.Forms.DialogResult Show(string title,string msg, OOVMessageBoxButtons msgButtons)
		{
            OOVMessageBox msgDialog=new OOVMessageBox();
			msgDialog.Text=title;
			msgDialog.lblMessage.Text=msg;
			msgDialog._msgButtons=msgButtons;			
			msgDialog.AccessibleName=title;
			msgDialog.lblMessage.AccessibleName=msg;

			using (msgDialog)
			{
				return msgDialog.ShowDialog();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

        #region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.mainPanel = new System.Windows.Forms.Panel();
            this.pnlInfo = new System.Windows.Forms.Panel();
            this.pnlMessage = new System.Windows.Forms.Panel();
            this.lblMessage = new System.Windows.Forms.Label();
            this.pnlRightPicSeparator = new System.Windows.Forms.Panel();
            this.picStatusSymbol = new System.Windows.Forms.PictureBox();
            this.pnlLeftPicSeparator = new System.Windows.Forms.Panel();
            this.pnlTop15 = new System.Windows.Forms.Panel();
            this.pnlMessageButtonSeparator = new System.Windows.Forms.Panel();
            this.pnlLower = new System.Windows.Forms.Panel();
            this.pnlOkCancel = new System.Windows.Forms.Panel();
            this.btnYesNoNo = new Com.HP.App.HPAppTools.OOVButton();
            this.btnYesNoYes = new Com.HP.App.HPAppTools.OOVButton();
            this.btnOkCancelCancel = new Com.HP.App.HPAppTools.OOVButton();
            this.btnOkCancelOk = new Com.HP.App.HPAppTools.OOVButton();
            this.pnlOkButton = new System.Windows.Forms.Panel();
            this.btnOk = new Com.HP.App.HPAppTools.OOVButton();
            this.mainPanel.SuspendLayout();
            this.pnlInfo.SuspendLayout();
            this.pnlMessage.SuspendLayout();
            this.pnlLower.SuspendLayout();
            this.pnlOkCancel.SuspendLayout();
            this.pnlOkButton.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(204)))), ((int)(((byte)(204)))));
            this.mainPanel.Controls.Add(this.pnlInfo);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(0, 0);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(338, 120);
            this.mainPanel.TabIndex = 1;
            // 
            // pnlInfo
            // 
            this.pnlInfo.BackColor = System.Drawing.Color.White;
            this.pnlInfo.Controls.Add(this.pnlMessage);
            this.pnlInfo.Controls.Add(this.pnlLower);
            this.pnlInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlInfo.Location = new System.Drawing.Point(0, 0);
            this.pnlInfo.Name = "pnlInfo";
            this.pnlInfo.Size = new System.Drawing.Size(338, 120);
            this.pnlInfo.TabIndex = 11;
            // 
            // pnlMessage
            // 
            this.pnlMessage.Controls.Add(this.lblMessage);
            this.pnlMessage.Controls.Add(this.pnlRightPicSeparator);
            this.pnlMessage.Controls.Add(this.picStatusSymbol);
            this.pnlMessage.Controls.Add(this.pnlLeftPicSeparator);
            this.pnlMessage.Controls.Add(this.pnlTop15);
            this.pnlMessage.Controls.Add(this.pnlMessageButtonSeparator);
            this.pnlMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMessage.Location = new System.Drawing.Point(0, 0);
            this.pnlMessage.Name = "pnlMessage";
            this.pnlMessage.Size = new System.Drawing.Size(338, 88);
            this.pnlMessage.TabIndex = 2;
            // 
            // lblMessage
            // 
            this.lblMessage.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.lblMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblMessage.Font = new System.Drawing.Font("Arial", 9.75F);
            this.lblMessage.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblMessage.Location = new System.Drawing.Point(56, 15);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(282, 53);
            this.lblMessage.TabIndex = 5;
            // 
            // pnlRightPicSeparator
            // 
            this.pnlRightPicSeparator.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlRightPicSeparator.Location = new System.Drawing.Point(41, 15);
            this.pnlRightPicSeparator.Name = "pnlRightPicSeparator";
            this.pnlRightPicSeparator.Size = new System.Drawing.Size(15, 53);
            this.pnlRightPicSeparator.TabIndex = 4;
            // 
            // picStatusSymbol
            // 
            this.picStatusSymbol.BackColor = System.Drawing.Color.Transparent;
            this.picStatusSymbol.Dock = System.Windows.Forms.DockStyle.Left;
            this.picStatusSymbol.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.picStatusSymbol.Location = new System.Drawing.Point(15, 15);
            this.picStatusSymbol.Name = "picStatusSymbol";
            this.picStatusSymbol.Size = new System.Drawing.Size(26, 53);
            this.picStatusSymbol.TabIndex = 15;
            this.picStatusSymbol.TabStop = false;
            // 
            // pnlLeftPicSeparator
            // 
            this.pnlLeftPicSeparator.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlLeftPicSeparator.Location = new System.Drawing.Point(0, 15);
            this.pnlLeftPicSeparator.Name = "pnlLeftPicSeparator";
            this.pnlLeftPicSeparator.Size = new System.Drawing.Size(15, 53);
            this.pnlLeftPicSeparator.TabIndex = 3;
            // 
            // pnlTop15
            // 
            this.pnlTop15.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop15.Location = new System.Drawing.Point(0, 0);
            this.pnlTop15.Name = "pnlTop15";
            this.pnlTop15.Size = new System.Drawing.Size(338, 15);
            this.pnlTop15.TabIndex = 2;
            // 
            // pnlMessageButtonSeparator
            // 
            this.pnlMessageButtonSeparator.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlMessageButtonSeparator.Location = new System.Drawing.Point(0, 68);
            this.pnlMessageButtonSeparator.Name = "pnlMessageButtonSeparator";
            this.pnlMessageButtonSeparator.Size = new System.Drawing.Size(338, 20);
            this.pnlMessageButtonSeparator.TabIndex = 6;
            // 
            // pnlLower
            // 
            this.pnlLower.Controls.Add(this.pnlOkCancel);
            this.pnlLower.Controls.Add(this.pnlOkButton);
            this.pnlLower.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlLower.Location = new System.Drawing.Point(0, 88);
            this.pnlLower.Name = "pnlLower";
            this.pnlLower.Size = new System.Drawing.Size(338, 32);
            this.pnlLower.TabIndex = 13;
            // 
            // pnlOkCancel
            // 
            this.pnlOkCancel.BackColor = System.Drawing.Color.White;
            this.pnlOkCancel.Controls.Add(this.btnYesNoNo);
            this.pnlOkCancel.Controls.Add(this.btnYesNoYes);
            this.pnlOkCancel.Controls.Add(this.btnOkCancelCancel);
            this.pnlOkCancel.Controls.Add(this.btnOkCancelOk);
            this.pnlOkCancel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlOkCancel.Location = new System.Drawing.Point(0, 0);
            this.pnlOkCancel.Name = "pnlOkCancel";
            this.pnlOkCancel.Size = new System.Drawing.Size(338, 32);
            this.pnlOkCancel.TabIndex = 7;
            // 
            // btnYesNoNo
            // 
            this.btnYesNoNo.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnYesNoNo.BackColor = System.Drawing.Color.White;
            this.btnYesNoNo.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnYesNoNo.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btnYesNoNo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnYesNoNo.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnYesNoNo.ForeColor = System.Drawing.Color.White;
            this.btnYesNoNo.Location = new System.Drawing.Point(243, 0);
            this.btnYesNoNo.Name = "btnYesNoNo";
            this.btnYesNoNo.Size = new System.Drawing.Size(86, 21);
            this.btnYesNoNo.TabIndex = 9;
            // 
            // btnYesNoYes
            // 
            this.btnYesNoYes.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnYesNoYes.BackColor = System.Drawing.Color.White;
            this.btnYesNoYes.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnYesNoYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.btnYesNoYes.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnYesNoYes.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnYesNoYes.ForeColor = System.Drawing.Color.White;
            this.btnYesNoYes.Location = new System.Drawing.Point(150, 0);
            this.btnYesNoYes.Name = "btnYesNoYes";
            this.btnYesNoYes.Size = new System.Drawing.Size(86, 21);
            this.btnYesNoYes.TabIndex = 8;
            // 
            // btnOkCancelCancel
            // 
            this.btnOkCancelCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnOkCancelCancel.BackColor = System.Drawing.Color.White;
            this.btnOkCancelCancel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnOkCancelCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnOkCancelCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOkCancelCancel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnOkCancelCancel.ForeColor = System.Drawing.Color.White;
            this.btnOkCancelCancel.Location = new System.Drawing.Point(243, 0);
            this.btnOkCancelCancel.Name = "btnOkCancelCancel";
            this.btnOkCancelCancel.Size = new System.Drawing.Size(86, 21);
            this.btnOkCancelCancel.TabIndex = 9;
            this.btnOkCancelCancel.Text = "Cancel";
            // 
            // btnOkCancelOk
            // 
            this.btnOkCancelOk.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnOkCancelOk.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnOkCancelOk.BackColor = System.Drawing.Color.White;
            this.btnOkCancelOk.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnOkCancelOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOkCancelOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOkCancelOk.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold);
            this.btnOkCancelOk.ForeColor = System.Drawing.Color.White;
            this.btnOkCancelOk.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnOkCancelOk.Location = new System.Drawing.Point(150, 0);
            this.btnOkCancelOk.Name = "btnOkCancelOk";
            this.btnOkCancelOk.Size = new System.Drawing.Size(88, 21);
            this.btnOkCancelOk.TabIndex = 8;
            this.btnOkCancelOk.Text = "OK";
            // 
            // pnlOkButton
            // 
            this.pnlOkButton.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.pnlOkButton.BackColor = System.Drawing.Color.White;
            this.pnlOkButton.Controls.Add(this.btnOk);
            this.pnlOkButton.Location = new System.Drawing.Point(8, 8);
            this.pnlOkButton.Name = "pnlOkButton";
            this.pnlOkButton.Size = new System.Drawing.Size(338, 32);
            this.pnlOkButton.TabIndex = 12;
            // 
            // btnOk
            // 
            this.btnOk.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnOk.BackColor = System.Drawing.Color.White;
            this.btnOk.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOk.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold);
            this.btnOk.ForeColor = System.Drawing.Color.White;
            this.btnOk.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnOk.Location = new System.Drawing.Point(125, 0);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(88, 21);
            this.btnOk.TabIndex = 8;
            this.btnOk.Text = "OK";
            // 
            // OOVMessageBox
            // 
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Alert;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(338, 120);
            this.Controls.Add(this.mainPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OOVMessageBox";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Load += new System.EventHandler(this.OOVMessageBox_Load);
            this.mainPanel.ResumeLayout(false);
            this.pnlInfo.ResumeLayout(false);
            this.pnlMessage.ResumeLayout(false);
            this.pnlLower.ResumeLayout(false);
            this.pnlOkCancel.ResumeLayout(false);
            this.pnlOkButton.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// Wired to Load in InitializeComponent; it is empty, so the base.OnLoad call that raises
		/// Load adds nothing to the layout.
		/// </summary>
		private void OOVMessageBox_Load(object sender, System.EventArgs e)
		{
		
		}
	}
}
