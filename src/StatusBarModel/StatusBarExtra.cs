/*
 * Provides a status strip made of a text label, a progress bar and a Cancel button, with
 * pass-through properties for the label text and the progress range and value. Callers choose
 * which of the three parts are visible by passing flag combinations to ShowStatusItems and
 * HideStatusItems. They subscribe to CancelClick to learn when the button is pressed. The
 * constructor builds and lays out the child controls in InitializeComponent before any property
 * can be used.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Media;
using System.Windows.Forms;
namespace ZalveRo.StatusBarModel
{
    public class StatusBarExtra : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Backing delegate for the CancelClick event; it stays null until a handler is added.
        /// </summary>
        EventHandler _CancelClick = null;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button cancelButton;
        private ProgressBarExtra progressBar;
        private System.Windows.Forms.Label label;

        /// <summary>
        /// Each value is a single bit, so parts can be combined with |. E_SDI_MIN and E_SDI_MAX
        /// reuse the label and cancel-button bits, so passing E_SDI_MAX acts on the cancel button
        /// only.
        /// </summary>
        [FlagsAttribute]
        public enum EStatusDisplayItem
        {
            E_SDI_MIN             = 0x00000001,
            E_SDI_LABEL           = 0x00000001,
            E_SDI_PROGRESS_BAR    = 0x00000002,
            E_SDI_CANCEL_BUTTON   = 0x00000004,
            E_SDI_MAX             = 0x00000004
        };

        public StatusBarExtra()
        {
            InitializeComponent();
        }

        #region -------- PROPERTIES --------
        public string LabelText
        {
            get
            {
                return label.Text;
            }
            set
            {
                if ( label.Text != value )
                {
                    label.Text = value;
                }
            }
        }

        public int ProgressMin
        {
            get
            {
                return progressBar.Minimum;
            }
            set
            {
                progressBar.Minimum = value;
            }
        }

        public int ProgressMax
        {
            get
            {
                return progressBar.Maximum;
            }
            set
            {
                progressBar.Maximum = value;
            }
        }

        public int ProgressValue
        {
            get
            {
                return progressBar.Value;
            }
            set
            {
                // Passed straight to the progress bar, whose designer range is 0 to 100 unless
                // ProgressMin or ProgressMax are changed.
                progressBar.Value = value;
            }
        }

        public event EventHandler CancelClick
        {
            add
            {
                _CancelClick += value;
            }
            remove
            {
                _CancelClick -= value;
            }
        }
        #endregion -------- PROPERTIES --------


        #region -------- EVENT HANDLERS --------
        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Raises CancelClick with this control as sender; with no subscribers the click has no
            // effect.
            if ( _CancelClick != null )
            {
                _CancelClick(this, new EventArgs());
            }
        }
        #endregion -------- EVENT HANDLERS --------
        #region -------- METHODS --------
        /// <summary>
        /// Makes each part whose bit is set visible and leaves the others untouched; for example
        /// E_SDI_LABEL | E_SDI_CANCEL_BUTTON (value 5) shows the label and the button and keeps the
        /// progress bar as it was.
        /// </summary>
        public void ShowStatusItems(EStatusDisplayItem state)
        {
            if ((state&EStatusDisplayItem.E_SDI_LABEL) == EStatusDisplayItem.E_SDI_LABEL)
            {
                label.Visible = true;
            }

            if ((state&EStatusDisplayItem.E_SDI_PROGRESS_BAR) == EStatusDisplayItem.E_SDI_PROGRESS_BAR)
            {
                progressBar.Visible = true;
            }

            if ((state&EStatusDisplayItem.E_SDI_CANCEL_BUTTON) == EStatusDisplayItem.E_SDI_CANCEL_BUTTON)
            {
                cancelButton.Visible = true;
            }
        }

        /// <summary>
        /// Counterpart of ShowStatusItems: hides each flagged part and leaves unflagged parts as
        /// they are.
        /// </summary>
        public void HideStatusItems(EStatusDisplayItem state)
        {
            if ((state&EStatusDisplayItem.E_SDI_LABEL) == EStatusDisplayItem.E_SDI_LABEL)
            {
                label.Visible = false;
            }

            if ((state&EStatusDisplayItem.E_SDI_PROGRESS_BAR) == EStatusDisplayItem.E_SDI_PROGRESS_BAR)
            {
                progressBar.Visible = false;
            }

            if ((state&EStatusDisplayItem.E_SDI_CANCEL_BUTTON) == EStatusDisplayItem.E_SDI_CANCEL_BUTTON)
            {
                cancelButton.Visible = false;
            }
        }
        #endregion -------- METHODS --------

        #region -------- RAW FORM STUFF --------
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if( components != null )
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Places the label at the left edge and stretches it with the control's width, while the
        /// progress bar and Cancel button are anchored to the top right. The label starts as Ready
        /// and the bar at 0 of 100, shown as a percentage.
        /// </summary>
        private void InitializeComponent()
        {
            this.cancelButton = new System.Windows.Forms.Button();
            this.progressBar = new StatusBarModel.ProgressBarExtra();
            this.label = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.cancelButton.Location = new System.Drawing.Point(632, 3);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 0;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.BarColour = System.Drawing.SystemColors.GradientActiveCaption;
            this.progressBar.Location = new System.Drawing.Point(426, 1);
            this.progressBar.Maximum = 100;
            this.progressBar.Minimum = 0;
            this.progressBar.Name = "progressBar";
            this.progressBar.NumberMode = ZalveRo.StatusBarModel.ProgressBarExtra.ENumberMode.ENM_PERCENTAGE;
            this.progressBar.Size = new System.Drawing.Size(200, 27);
            this.progressBar.TabIndex = 1;
            this.progressBar.Value = 0;
            // 
            // label
            // 
            this.label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label.Location = new System.Drawing.Point(3, 8);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(417, 13);
            this.label.TabIndex = 2;
            this.label.Text = "Ready";
            // 
            // StatusBarExtra
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(label);
            this.Controls.Add(progressBar);
            this.Controls.Add(cancelButton);
            this.Name = "StatusBarExtra";
            this.Size = new System.Drawing.Size(710, 29);
            this.ResumeLayout(false);

        }
        #endregion -------- RAW FORM STUFF --------
    }
}
