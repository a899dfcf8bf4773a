/*
 * Subclasses the BrightIdeasSoftware ToolTipControl; both overrides only call the base
 * implementation, so it behaves like the base control.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZalveRo.ToolTipModel
{
    class OLVToolTipExtra : BrightIdeasSoftware.ToolTipControl
    {
        #region -------- CONSTRUCTOR/DESTRUCTOR --------
        public OLVToolTipExtra() : base()
        {
        }
        #endregion -------- CONSTRUCTOR/DESTRUCTOR --------

        #region -------- OVERRIDES --------
        protected override void OnPop(EventArgs e)
        {
            base.OnPop(e);
        }

        protected override void OnShowing(BrightIdeasSoftware.ToolTipShowingEventArgs e)
        {
            base.OnShowing(e);
        }
        #endregion -------- OVERRIDES --------
    }
}
