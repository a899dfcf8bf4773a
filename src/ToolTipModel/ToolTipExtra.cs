/*
 * Draws custom tooltips with a bold header, a regular body and a bold footer, separated by lines
 * on a vertical gradient. SetToolTip stores the full item for each control in a hashtable and
 * gives the base ToolTip only the body text. When a tip appears, the Popup handler measures the
 * three strings to size the window, and the Draw handler then paints into that size. Both handlers
 * create the fonts at their start and dispose of them at their end, so the font fields are null
 * between events.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections;
using ZalveRo.ResourceModel.Strings;

namespace ZalveRo.ToolTipModel
{
    class ToolTipExtra : ToolTip
    {
        #region -------- MEMBER DECLARATIONS --------
        /// <summary>
        /// Vertical gap in pixels; a gap sits on each side of both separator lines, four gaps in
        /// all.
        /// </summary>
        private const int LINE_SKIP_Y = 8;
        Font headerFont;
		Font textFont;
		Font footerFont;

		/// <summary>
		/// Maps each control to its ToolTipExtraItem; SetToolTip, the Popup and Draw handlers, and
		/// RemoveAll all use it.
		/// </summary>
		Hashtable hashtable = new Hashtable();
        #endregion -------- MEMBER DECLARATIONS --------

        #region -------- CONSTRUCTOR/DESTRUCTOR --------
        public ToolTipExtra() : base()
        {
            // Setup to custom draw the ToolTip contents.
            OwnerDraw = true;
            this.Popup += new PopupEventHandler(this.ToolTipExtra_Popup);
            this.Draw += new DrawToolTipEventHandler(this.ToolTipExtra_Draw);

            // Ensures tooltip is showed even if form is not active.
            ShowAlways = true;
        }
        #endregion -------- CONSTRUCTOR/DESTRUCTOR --------

        #region -------- EVENT HANDLERS --------
        /// <summary>
        /// The lookup assumes the control was registered through the item overload of SetToolTip;
        /// otherwise the item is null.
        /// </summary>
        private void ToolTipExtra_Popup(object sender, PopupEventArgs e)
        {
            // Create fonts "on-the-fly" because they are quite expensive to create.
            CreateFonts();

            // Retrieve our tool tip data structure
			ToolTipExtraItem item = (ToolTipExtraItem)hashtable[e.AssociatedControl];

            // Determine the size that is needed and specify the tooltip window size.
            Size headerSize = GetTextSize(item.header, headerFont);
			Size textSize   = GetTextSize(item.text, textFont);
			Size footerSize = GetTextSize(item.footer, footerFont);
			Size taller     = GetTextSize("WW", textFont);

			// The window is as wide as the widest of the three strings, each already padded by the
			// width of WW.
			int width = Math.Max(Math.Max(headerSize.Width, textSize.Width), footerSize.Width);
			int height = headerSize.Height + textSize.Height + footerSize.Height;
			// The extra height of WW covers the top margin and the space below the footer, and the
			// four gaps add 32 pixels. For example, string heights 15, 13 and 15 with a WW height
			// of 13 give 15 + 13 + 15 + 13 + 32 = 88.
			height += taller.Height;
            height += LINE_SKIP_Y * 4;


            e.ToolTipSize = new Size(width, height);
            DestroyFonts();
        }

        private void ToolTipExtra_Draw(object sender, DrawToolTipEventArgs e)
        {
            // Simple wrapper var, no new object is created.
            Graphics g = e.Graphics;

            // Retrieve Tooltip data and calc size of each string required.
            ToolTipExtraItem item = (ToolTipExtraItem)hashtable[e.AssociatedControl];
            Color color1   = Color.FromArgb(254, 255, 255); //  r_Min, g_Min, b_Min);
            Color color2   = Color.FromArgb(202, 218, 239); //  r_Max, g_Min, b_Min);
            Color lineColor= Color.FromArgb(118, 118, 118); //  R,G,B Line color
            Color textColor= Color.FromArgb( 70,  70,  70); //  R,G,B Text color
            // An angle of 90 degrees runs the gradient from color1 at the top to color2 at the
            // bottom.
            LinearGradientBrush brush1     = new LinearGradientBrush(e.Bounds, color1, color2, 90.0f);
            Brush textBrush                = new SolidBrush(textColor);
            Brush lineBrush                = new SolidBrush(lineColor);
            Pen linePen                    = new Pen(lineBrush);
            Pen separatorPen               = new Pen(lineBrush, 2);

            // Create and measure all we are going to draw.
            CreateFonts();
            Size headerSize = GetTextSize(item.header, this.headerFont);
			Size textSize   = GetTextSize(item.text, this.textFont);
			Size footerSize = GetTextSize(item.footer, this.footerFont);

            // Create the tooltip based on the content.
            g.FillRectangle(brush1, e.Bounds);
            // Width and height are reduced by one so the right and bottom border edges fall inside
            // the bounds.
            g.DrawRectangle(linePen, new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width-1, e.Bounds.Height-1));

            // Actually draw the text.
            int cursorX = 6;
            int cursorY = 6;

            int left    = e.Bounds.X + 6; int right   = e.Bounds.X + e.Bounds.Width - 6;

            g.DrawString(item.header, headerFont, textBrush, new PointF(e.Bounds.X + cursorX, e.Bounds.Y + cursorY));
            // After each block the cursor moves down by the block's measured height plus one gap,
            // then by another gap past the separator.
            cursorY += headerSize.Height;
            cursorY += LINE_SKIP_Y;
		
            g.DrawLine(separatorPen, left, cursorY, right, cursorY);
            cursorY += LINE_SKIP_Y;

            g.DrawString(item.text, textFont, textBrush, new PointF(e.Bounds.X + cursorX, e.Bounds.Y + cursorY));
            cursorY += textSize.Height;
            cursorY += LINE_SKIP_Y;

            g.DrawLine(separatorPen, left, cursorY, right, cursorY);
            cursorY += LINE_SKIP_Y;

            g.DrawString(item.footer, footerFont, textBrush, new PointF(e.Bounds.X + cursorX, e.Bounds.Y + cursorY));

            // Dispose of all that was created.
            linePen.Dispose();
            separatorPen.Dispose();
            brush1.Dispose();
            lineBrush.Dispose();
            textBrush.Dispose();
            DestroyFonts();
        }
        #endregion -------- EVENT HANDLERS --------

        #region -------- ADD/DELETE --------
        public void SetToolTip(Control control, ToolTipExtraItem item)
        {
            // The base ToolTip receives only the body text, which registers the control and leads
            // to the Popup and Draw events. Registering the same control again replaces its item.
            base.SetToolTip(control, item.text);
			hashtable[control] = item;
		}

		/// <summary>
		/// Clears every tip from the base ToolTip and every stored item, for all controls.
		/// </summary>
		public void RemoveAll(Control control)
        {
            base.RemoveAll();
            hashtable.Clear();
        }
        #endregion -------- ADD/DELETE --------

        #region -------- INTERNALS --------
        // Helper methods for the rest of our code.
		private void CreateFonts()
		{
			headerFont  = new Font(Control.DefaultFont, FontStyle.Bold);
			textFont    = new Font(Control.DefaultFont, FontStyle.Regular);
			footerFont  = new Font(Control.DefaultFont, FontStyle.Bold);
		}
		
		private void DestroyFonts()
		{
			// Must follow a matching CreateFonts call, because the fields are null after this runs
			// and a second call would throw.
			headerFont.Dispose();
			headerFont = null;
			textFont.Dispose();
			textFont = null;
			footerFont.Dispose();
			footerFont = null;
		}

        private Size GetTextSize(string text, Font font)
        {
            // Returns the measured size with the width of WW added as horizontal padding; the
            // height is the text's own.
            Size txtSize = TextRenderer.MeasureText(text, font);
            Size size = TextRenderer.MeasureText("WW", font);
            txtSize.Width += size.Width;
            return txtSize;
        }
        #endregion -------- INTERNALS --------
    }

    public class ToolTipExtraItem
	{
		/// <summary>
		/// All three parts default to empty strings, so an item built with only body text has an
		/// empty header and footer.
		/// </summary>
		public string header = String.Empty;				// Header
		public string text   = String.Empty;				// Contents
		public string footer = String.Empty;				// Footer

        public ToolTipExtraItem()
        {
        }

        public ToolTipExtraItem(string textIn) : this()
        {
            text = textIn;
        }

        public ToolTipExtraItem(string headerIn, string textIn, string footerIn) : this(textIn)
        {
            header = headerIn;
            footer = footerIn;
        }
    }
}
