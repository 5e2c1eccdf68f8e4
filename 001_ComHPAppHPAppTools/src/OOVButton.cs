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
            Image _img;
            //if disabled
            if (!this.Enabled)
            {
                _img = imageList.Images[1];
            }
            else if (this.Focused && _mouseHover == false)
            {
                _img = imageList.Images[2];
            }
            else if (_mouseHover == true)
            {
                _img = imageList.Images[3];
            }
            else
            {
                _img = imageList.Images[0];
            }

            int Width = this.ClientRectangle.Width;
            int Height = this.ClientRectangle.Height;

            e.Graphics.DrawImage(_img,0,0,Width,Height);
            _img.Dispose();
            StringFormat stringformat=new StringFormat();
            stringformat.Trimming=StringTrimming.EllipsisCharacter;
            stringformat.FormatFlags =StringFormatFlags.NoWrap | StringFormatFlags.LineLimit;
            stringformat.HotkeyPrefix=HotkeyPrefix.Show;

            string strText = this.Text;
            Font objFont = this.Font;
            SolidBrush Brush;
            
            //if disabled
            if (!this.Enabled)
            {
                Brush = new SolidBrush(Color.FromArgb(235, 235, 235));
            }
            else
            {
                Brush = new SolidBrush(this.ForeColor);
            }

            //measure size of text in button
            SizeF textSize = e.Graphics.MeasureString(strText, objFont, Width ,stringformat);
            //this will give you the center of the text on the x-axis
            float textXCenter = textSize.Width / 2;
            //a little boring math here... this will give you the center of the button
            int buttonXCenter = Width / 2;
            //this simply subtracts the textCenter from buttonCenter to move the text over that value centering text horizontally
            float textXCoord = buttonXCenter - textXCenter;
            //this will give you the center of the text on the y-axis, this works just like the x-axis
            float textYCenter = textSize.Height / 2;
            int buttonYCenter = Height / 2;
            float textYCoord = buttonYCenter - textYCenter;

            e.Graphics.DrawString(strText, objFont, Brush, textXCoord, textYCoord, stringformat);
            Brush.Dispose();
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
