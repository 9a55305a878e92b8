using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


namespace CSTargetWindow
{
	/// <summary>
	/// Main window. On construction it creates the device library and opens the device; its list
	/// shows every line PMACSupport sends, its Configure button opens the tracking dialog, and
	/// closing it closes the device.
	/// </summary>
	public class CNCRunTarget : System.Windows.Forms.Form
	{
        private System.Windows.Forms.ListBox lbOutput;
        private System.Windows.Forms.Button butConfigure;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Held for the window's life, since the PMACSupport destructor closes the device.
        /// </summary>
        private PMACSupport pmacSupport;

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
		private void InitializeComponent()
		{
            this.lbOutput = new System.Windows.Forms.ListBox();
            this.butConfigure = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbOutput
            // 
            this.lbOutput.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right;
            this.lbOutput.FormattingEnabled = true;
            this.lbOutput.HorizontalScrollbar = true;
            this.lbOutput.Location = new System.Drawing.Point(12, 12);
            this.lbOutput.Name = "lbOutput";
            this.lbOutput.Size = new System.Drawing.Size(468, 225);
            this.lbOutput.TabIndex = 0;
            // 
            // butConfigure
            // 
            this.butConfigure.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.butConfigure.Location = new System.Drawing.Point(12, 247);
            this.butConfigure.Name = "butConfigure";
            this.butConfigure.Size = new System.Drawing.Size(86, 23);
            this.butConfigure.TabIndex = 1;
            this.butConfigure.Text = "Configure";
            this.butConfigure.UseVisualStyleBackColor = true;
            this.butConfigure.Click += new System.EventHandler(this.butConfigure_Click);
            // 
            // CNCRunTarget
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(492, 282);
            this.Controls.Add(this.butConfigure);
            this.Controls.Add(this.lbOutput);
            this.Name = "CNCRunTarget";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CNC Run Target";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CNCRunTarget_FormClosing);
            this.ResumeLayout(false);

        }
		#endregion

		public CNCRunTarget()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // The PMACSupport constructor resets the output function, so it comes first.
            pmacSupport = new PMACSupport();
            PMACSupport.SetOutputFunction( new PMACSupport.OutputDirector( AddToList ) );
            PMACSupport.DeviceInit();
            PMACSupport.OpenPMACDevice();
        }

        //===========================================================
        //===========================================================

        private void AddToList(String str)
        {
            lbOutput.Items.Add( str );
        }

        //===========================================================
        //===========================================================

        private void butConfigure_Click(object sender, System.EventArgs e)
        {
            using( Configure dlg = new Configure() )
            {
                dlg.ShowDialog( this );
            }
        }

        //===========================================================
        //===========================================================

        private void CNCRunTarget_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            PMACSupport.ClosePMACDevice();
        }
	}
}
