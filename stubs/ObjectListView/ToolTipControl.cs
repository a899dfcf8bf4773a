// Stand-in for BrightIdeasSoftware.ToolTipControl of ObjectListView, which no
// package registry here serves. It holds only what OLVToolTipExtra uses; the
// real control owns a tooltip window, this one nothing.
using System;

namespace BrightIdeasSoftware
{
    public class ToolTipControl
    {
        public ToolTipControl()
        {
        }

        protected virtual void OnPop(EventArgs e)
        {
        }

        protected virtual void OnShowing(ToolTipShowingEventArgs e)
        {
        }
    }

    public class ToolTipShowingEventArgs : EventArgs
    {
    }
}
