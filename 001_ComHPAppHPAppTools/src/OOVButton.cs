using System;
using System.Resources;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;

namespace Com.HP.App.HPAppTools
{
	public class OOVButton : System.Windows.Forms.Button
    {
        //Declaratioin
        private bool _mouseHover = false;

        private System.Windows.Forms.ImageList imageList;
        private System.ComponentModel.IContainer components = null;

        public OOVButton()
        {
            this.InitializeComponent();
            this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint | System.Windows.Forms.ControlStyles.DoubleBuffer | System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {            
            // Each read of the image list gives a new copy, so only the one painted is taken.
            Image img;
            //if disabled
            if (!this.Enabled)
            {
                img = imageList.Images[1];
            }
            else if (this.Focused && _mouseHover == false)
            {
                img = imageList.Images[2];
            }
            else if (_mouseHover == true)
            {
                img = imageList.Images[3];
            }
            else
            {
                img = imageList.Images[0];
            }

            int width = this.ClientRectangle.Width;
            int height = this.ClientRectangle.Height;

            e.Graphics.DrawImage(img,0,0,width,height);
            img.Dispose();
            StringFormat stringformat=new StringFormat();
            stringformat.Trimming=StringTrimming.EllipsisCharacter;
            stringformat.FormatFlags =StringFormatFlags.NoWrap | StringFormatFlags.LineLimit;
            stringformat.HotkeyPrefix=HotkeyPrefix.Show;

            string strText = this.Text;
            Font objFont = this.Font;
            SolidBrush brush;
            
            //if disabled
            if (!this.Enabled)
            {
                brush = new SolidBrush(Color.FromArgb(235, 235, 235));
            }
            else
            {
                brush = new SolidBrush(this.ForeColor);
            }

            //measure size of text in button
            SizeF textSize = e.Graphics.MeasureString(strText, objFont, width ,stringformat);
            //this will give you the center of the text on the x-axis
            float textXCenter = textSize.Width / 2;
            //a little boring math here... this will give you the center of the button
            int buttonXCenter = width / 2;
            //this simply subtracts the textCenter from buttonCenter to move the text over that value centering text horizontally
            float textXCoord = buttonXCenter - textXCenter;
            //this will give you the center of the text on the y-axis, this works just like the x-axis
            float textYCenter = textSize.Height / 2;
            int buttonYCenter = height / 2;
            float textYCoord = buttonYCenter - textYCenter;

            e.Graphics.DrawString(strText, objFont, brush, textXCoord, textYCoord, stringformat);
            brush.Dispose();
            stringformat.Dispose();
        }
        
        protected override void OnMouseEnter(EventArgs e)
        {
            _mouseHover = true;
            Invalidate();
            base.OnMouseEnter(e); 
        }
        
        protected override void OnMouseLeave(EventArgs e)
        {
            _mouseHover = false;
            Invalidate();
            base.OnMouseLeave(e); 
        }

        protected override void OnGotFocus(EventArgs e)
        {
            this.Invalidate();
            base.OnGotFocus(e);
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

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(OOVButton));
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            // 
            // imageList
            // 
            this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            this.imageList.ImageSize = new System.Drawing.Size(86, 21);
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // OOVButton
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Cursor = System.Windows.Forms.Cursors.Hand;
            this.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            
            this.Font = new Font("Arial", 11.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.ForeColor = System.Drawing.Color.White;
            this.ImageList = this.imageList;
            this.Size = new System.Drawing.Size(86, 21);
            
        }
        #endregion
    }
}
