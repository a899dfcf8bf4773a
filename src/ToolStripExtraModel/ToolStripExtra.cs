/*
 * Provides a toolbar of ten ButtonExtra buttons in a row, each with an icon loaded from the
 * control's resources and a three-part tooltip. The buttons are public so the owning form can hook
 * their clicks and switch Responsive and Visible. Every button starts unresponsive, and the binary
 * download and Bluetooth buttons also start hidden. The constructor first builds the buttons, then
 * registers their tooltips on one shared ToolTipExtra.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using ZalveRo.ToolTipModel;
using ZalveRo.ResourceModel.Strings;
namespace ZalveRo.ToolStripExtraModel
{
	public class ToolStripExtra : System.Windows.Forms.UserControl
	{
        private System.ComponentModel.IContainer components = null;
        public ButtonExtra searchButton;
        public ButtonExtra programButton;
        public ButtonExtra exitButton;
        public ButtonExtra eraseButton;
        public ButtonExtra aboutButton;
        public ButtonExtra binaryFileButton;
        public ButtonExtra eraseProgramButton;
        public ButtonExtra binaryDownloadButton;
        public ButtonExtra syncTimeButton;
        public ButtonExtra bluetoothButton;
        /// <summary>
        /// One tooltip instance serves every button; the field initializer creates it before the
        /// constructor body runs.
        /// </summary>
        private ZalveRo.ToolTipModel.ToolTipExtra toolTip = new ToolTipModel.ToolTipExtra();

        public ToolStripExtra()
		{
			InitializeComponent();
            // Must follow InitializeComponent, because the button fields are null until it has
            // run.
            AddToolTips();
        }

        /// <summary>
        /// Registers a header, body and footer for each button, taken from the SRToolTip_Strings
        /// resources; the sync-time button uses the SetClock strings.
        /// </summary>
        private void AddToolTips()
        {
            toolTip.SetToolTip(searchButton, 
                               new ToolTipExtraItem(SRToolTip_Strings.SearchButtonHeader, 
                                              SRToolTip_Strings.SearchButtonText, 
                                              SRToolTip_Strings.SearchButtonFooter));
            toolTip.SetToolTip(eraseButton, 
                               new ToolTipExtraItem(SRToolTip_Strings.EraseButtonHeader, 
                                              SRToolTip_Strings.EraseButtonText, 
                                              SRToolTip_Strings.EraseButtonFooter));
            toolTip.SetToolTip(programButton, 
                               new ToolTipExtraItem(SRToolTip_Strings.ProgramButtonHeader, 
                                              SRToolTip_Strings.ProgramButtonText, 
                                              SRToolTip_Strings.ProgramButtonFooter));
            toolTip.SetToolTip(eraseProgramButton, 
                               new ToolTipExtraItem(SRToolTip_Strings.EraseProgramButtonHeader, 
                                              SRToolTip_Strings.EraseProgramButtonText, 
                                              SRToolTip_Strings.EraseProgramButtonFooter));
            toolTip.SetToolTip(syncTimeButton, 
                               new ToolTipExtraItem(SRToolTip_Strings.SetClockButtonHeader, 
                                              SRToolTip_Strings.SetClockButtonText, 
                                              SRToolTip_Strings.SetClockButtonFooter));
            toolTip.SetToolTip(binaryFileButton, 
                               new ToolTipExtraItem(SRToolTip_Strings.BinaryFileButtonHeader, 
                                              SRToolTip_Strings.BinaryFileButtonText, 
                                              SRToolTip_Strings.BinaryFileButtonFooter));
            toolTip.SetToolTip(binaryDownloadButton, 
                               new ToolTipExtraItem(SRToolTip_Strings.BinaryDownloadButtonHeader,
                                              SRToolTip_Strings.BinaryDownloadButtonText,
                                              SRToolTip_Strings.BinaryDownloadButtonFooter));
            toolTip.SetToolTip(bluetoothButton, 
                               new ToolTipExtraItem(SRToolTip_Strings.BluetoothButtonHeader,
                                                    SRToolTip_Strings.BluetoothButtonText,
                                                    SRToolTip_Strings.BluetoothButtonFooter));
            toolTip.SetToolTip(aboutButton, 
                               new ToolTipExtraItem(SRToolTip_Strings.AboutButtonHeader, 
                                              SRToolTip_Strings.AboutButtonText, 
                                              SRToolTip_Strings.AboutButtonFooter));
            toolTip.SetToolTip(exitButton, 
                               new ToolTipExtraItem(SRToolTip_Strings.ExitButtonHeader, 
                                              SRToolTip_Strings.ExitButtonText, 
                                              SRToolTip_Strings.ExitButtonFooter));
        }
		
		
        
		#region -------- RAW FORM STUFF --------
		 
		/// <summary>
		/// Disposes the designer container when disposing; the base control's own disposal releases
		/// the child buttons.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		/// <summary>
		/// Setting each button's Image here already runs the ButtonExtra Image setter, so the faded
		/// copies exist before Responsive is set to false. The right-anchored Bluetooth, about and
		/// exit buttons stay at the right edge when the toolbar is resized.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToolStripExtra));
            this.binaryFileButton = new ZalveRo.ToolStripExtraModel.ButtonExtra();
            this.aboutButton = new ZalveRo.ToolStripExtraModel.ButtonExtra();
            this.eraseButton = new ZalveRo.ToolStripExtraModel.ButtonExtra();
            this.exitButton = new ZalveRo.ToolStripExtraModel.ButtonExtra();
            this.programButton = new ZalveRo.ToolStripExtraModel.ButtonExtra();
            this.searchButton = new ZalveRo.ToolStripExtraModel.ButtonExtra();
            this.eraseProgramButton = new ZalveRo.ToolStripExtraModel.ButtonExtra();
            this.binaryDownloadButton = new ZalveRo.ToolStripExtraModel.ButtonExtra();
            this.syncTimeButton = new ZalveRo.ToolStripExtraModel.ButtonExtra();
            this.bluetoothButton = new ZalveRo.ToolStripExtraModel.ButtonExtra();
            this.SuspendLayout();
            // 
            // binaryFileButton
            // 
            this.binaryFileButton.FlatAppearance.BorderSize = 0;
            this.binaryFileButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.binaryFileButton.Image = ((System.Drawing.Image)(resources.GetObject("binaryFileButton.Image")));
            this.binaryFileButton.Location = new System.Drawing.Point(203, 3);
            this.binaryFileButton.Name = "binaryFileButton";
            this.binaryFileButton.Responsive = false;
            this.binaryFileButton.Size = new System.Drawing.Size(34, 34);
            this.binaryFileButton.TabIndex = 5;
            this.binaryFileButton.UseVisualStyleBackColor = true;
            // 
            // aboutButton
            // 
            this.aboutButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.aboutButton.FlatAppearance.BorderSize = 0;
            this.aboutButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.aboutButton.Image = ((System.Drawing.Image)(resources.GetObject("aboutButton.Image")));
            this.aboutButton.Location = new System.Drawing.Point(397, 3);
            this.aboutButton.Name = "aboutButton";
            this.aboutButton.Responsive = false;
            this.aboutButton.Size = new System.Drawing.Size(34, 34);
            this.aboutButton.TabIndex = 4;
            this.aboutButton.UseVisualStyleBackColor = true;
            // 
            // eraseButton
            // 
            this.eraseButton.FlatAppearance.BorderSize = 0;
            this.eraseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.eraseButton.Image = ((System.Drawing.Image)(resources.GetObject("eraseButton.Image")));
            this.eraseButton.Location = new System.Drawing.Point(43, 3);
            this.eraseButton.Name = "eraseButton";
            this.eraseButton.Responsive = false;
            this.eraseButton.Size = new System.Drawing.Size(34, 34);
            this.eraseButton.TabIndex = 3;
            this.eraseButton.UseVisualStyleBackColor = true;
            // 
            // exitButton
            // 
            this.exitButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.exitButton.FlatAppearance.BorderSize = 0;
            this.exitButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.exitButton.Image = ((System.Drawing.Image)(resources.GetObject("exitButton.Image")));
            this.exitButton.Location = new System.Drawing.Point(437, 3);
            this.exitButton.Name = "exitButton";
            this.exitButton.Responsive = false;
            this.exitButton.Size = new System.Drawing.Size(34, 34);
            this.exitButton.TabIndex = 2;
            this.exitButton.UseVisualStyleBackColor = true;
            // 
            // programButton
            // 
            this.programButton.FlatAppearance.BorderSize = 0;
            this.programButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.programButton.Image = ((System.Drawing.Image)(resources.GetObject("programButton.Image")));
            this.programButton.Location = new System.Drawing.Point(83, 3);
            this.programButton.Name = "programButton";
            this.programButton.Responsive = false;
            this.programButton.Size = new System.Drawing.Size(34, 34);
            this.programButton.TabIndex = 1;
            this.programButton.UseVisualStyleBackColor = true;
            // 
            // searchButton
            // 
            this.searchButton.FlatAppearance.BorderSize = 0;
            this.searchButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.searchButton.Image = ((System.Drawing.Image)(resources.GetObject("searchButton.Image")));
            this.searchButton.Location = new System.Drawing.Point(3, 3);
            this.searchButton.Name = "searchButton";
            this.searchButton.Responsive = false;
            this.searchButton.Size = new System.Drawing.Size(34, 34);
            this.searchButton.TabIndex = 0;
            this.searchButton.UseVisualStyleBackColor = true;
            // 
            // eraseProgramButton
            // 
            this.eraseProgramButton.FlatAppearance.BorderSize = 0;
            this.eraseProgramButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.eraseProgramButton.Image = ((System.Drawing.Image)(resources.GetObject("eraseProgramButton.Image")));
            this.eraseProgramButton.Location = new System.Drawing.Point(123, 3);
            this.eraseProgramButton.Name = "eraseProgramButton";
            this.eraseProgramButton.Responsive = false;
            this.eraseProgramButton.Size = new System.Drawing.Size(34, 34);
            this.eraseProgramButton.TabIndex = 6;
            this.eraseProgramButton.UseVisualStyleBackColor = true;
            // 
            // binaryDownloadButton
            // 
            this.binaryDownloadButton.FlatAppearance.BorderSize = 0;
            this.binaryDownloadButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.binaryDownloadButton.Image = ((System.Drawing.Image)(resources.GetObject("binaryDownloadButton.Image")));
            this.binaryDownloadButton.Location = new System.Drawing.Point(243, 3);
            this.binaryDownloadButton.Name = "binaryDownloadButton";
            this.binaryDownloadButton.Responsive = false;
            this.binaryDownloadButton.Size = new System.Drawing.Size(34, 34);
            this.binaryDownloadButton.TabIndex = 7;
            this.binaryDownloadButton.UseVisualStyleBackColor = true;
            this.binaryDownloadButton.Visible = false;
            // 
            // syncTimeButton
            // 
            this.syncTimeButton.FlatAppearance.BorderSize = 0;
            this.syncTimeButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.syncTimeButton.Image = ((System.Drawing.Image)(resources.GetObject("syncTimeButton.Image")));
            this.syncTimeButton.Location = new System.Drawing.Point(163, 3);
            this.syncTimeButton.Name = "syncTimeButton";
            this.syncTimeButton.Responsive = false;
            this.syncTimeButton.Size = new System.Drawing.Size(34, 34);
            this.syncTimeButton.TabIndex = 8;
            this.syncTimeButton.UseVisualStyleBackColor = true;
            // 
            // bluetoothButton
            // 
            this.bluetoothButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bluetoothButton.FlatAppearance.BorderSize = 0;
            this.bluetoothButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bluetoothButton.Image = ((System.Drawing.Image)(resources.GetObject("bluetoothButton.Image")));
            this.bluetoothButton.Location = new System.Drawing.Point(357, 3);
            this.bluetoothButton.Name = "bluetoothButton";
            this.bluetoothButton.Responsive = false;
            this.bluetoothButton.Size = new System.Drawing.Size(34, 34);
            this.bluetoothButton.TabIndex = 9;
            this.bluetoothButton.UseVisualStyleBackColor = true;
            this.bluetoothButton.Visible = false;
            // 
            // ToolStripExtra
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.bluetoothButton);
            this.Controls.Add(this.syncTimeButton);
            this.Controls.Add(this.binaryDownloadButton);
            this.Controls.Add(this.eraseProgramButton);
            this.Controls.Add(this.binaryFileButton);
            this.Controls.Add(this.aboutButton);
            this.Controls.Add(this.eraseButton);
            this.Controls.Add(this.exitButton);
            this.Controls.Add(this.programButton);
            this.Controls.Add(this.searchButton);
            this.Name = "ToolStripExtra";
            this.Size = new System.Drawing.Size(474, 40);
            this.ResumeLayout(false);

        }
		#endregion -------- RAW FORM STUFF --------
	}
}
