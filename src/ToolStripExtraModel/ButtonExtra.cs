/*
 * Extends the standard button with a Responsive switch. When it is off, clicks are swallowed and
 * the button paints a half-transparent copy of its image over a plain background instead of its
 * normal face. Setting Image builds that faded copy once, and OnPaint draws it centred whenever
 * the button is unresponsive. The button owns the faded bitmap and releases it in Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace ZalveRo.ToolStripExtraModel
{
    /// <summary>Application specific button, that allows disabling of images
    ///                                        and click events.</summary>
    /// 
    public class ButtonExtra : System.Windows.Forms.Button
    {
        /// <summary>
        /// Faded copy of Image; it is rebuilt on each Image assignment and is null when no image is
        /// set.
        /// </summary>
        Bitmap unresponsiveImage = null;
        bool   responsive = true;

        #region -------- CONSTRUCTOR/DESTRUCTOR --------
        /// <summary>Constructor for ButtonExtra.</summary>
        /// 
        public ButtonExtra() : base()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && unresponsiveImage != null)
            {
                unresponsiveImage.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion -------- CONSTRUCTOR/DESTRUCTOR --------

        #region -------- PROPERTIES ------ 

        /// <summary>Get/set ability to respond to click events.</summary>
        /// <value>bool - set or clear.</value>
        public bool Responsive
        {
            get
            {
                return responsive;
            }
            set
            {
                // Keeps the old value so the button repaints only when the state actually flips.
                bool sensitiveTemp = responsive; 
                responsive = value;
                if (responsive != sensitiveTemp)
                    this.Refresh();
            }
        }

        #region -------- INNER PROPERTIES NEED TO BE OVERRIDEN ---------
        public new Image Image
        {
            get
            {
                return base.Image;
            }
            set
            {
                base.Image = value;

                if (value != null)
                {
                    // The image must be a Bitmap for this cast to succeed; the faded copy is made
                    // from the image held by the base class.
                    unresponsiveImage = ConvertToFaded((Bitmap)base.Image);
                }
                else
                {
                    unresponsiveImage = null;
                }
            }
        }
        #endregion ---------- INNER PROPERTIES NEED TO BE OVERRIDEN ---------
        #endregion -------- PROPERTIES --------

        #region -------- OVERRIDES --------
        protected override void OnClick(EventArgs e)
        {
            // While the button is unresponsive the click never reaches base.OnClick, so Click
            // handlers do not run.
            if (Responsive)
            {
                base.OnClick(e);
            }
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            if (Responsive == false)
            {
                // The base paint runs first and is then covered by a fill in the default control
                // colour, which hides the usual button face.
                base.OnPaint(pevent);
                Brush b = new SolidBrush(Control.DefaultBackColor);
                pevent.Graphics.FillRectangle(b, this.ClientRectangle);
                b.Dispose();

                if (unresponsiveImage != null)
                {
                    Size adjust = SystemInformation.BorderSize;
                    // Centres the faded image and shifts it by the system border size; for a 34 by
                    // 34 client area and a 24 by 24 image, the offset on each axis is 5 plus the
                    // border size.
                    Rectangle drawRect = new Rectangle(((this.ClientRectangle.Width - unresponsiveImage.Width) / 2) + adjust.Width, 
                                                       ((this.ClientRectangle.Height - unresponsiveImage.Height) / 2) + adjust.Height,
                                                       unresponsiveImage.Width,
                                                       unresponsiveImage.Height);

                    pevent.Graphics.DrawImageUnscaled(unresponsiveImage, drawRect);
                }
            }
            else
            {
                base.OnPaint(pevent);
            }
        }
        #endregion -------- OVERRIDES --------

       /// <summary>
       /// Builds a new bitmap of the same size pixel by pixel. Fully transparent white pixels are
       /// copied as they are. Every other pixel keeps its colour with its alpha halved by integer
       /// division, so 255 becomes 127.
       /// </summary>
       protected Bitmap ConvertToFaded(Bitmap source) 
        {
            Bitmap bmp;
            int x, y;

            bmp = new Bitmap(source.Width, source.Height);

            for (y = 0; y < bmp.Height; y++)
            {
                for (x = 0; x < bmp.Width; x++)
                {
                    Color c = source.GetPixel(x, y);

                    if (c == Color.FromArgb(0, 255, 255, 255))
                    {
                        bmp.SetPixel(x, y, c);
                    }
                    else
                    {
                        bmp.SetPixel(x, y, Color.FromArgb(c.A / 2, c.R, c.G, c.B));
                    }
                }
            }

            return bmp;
        }
    }
}
