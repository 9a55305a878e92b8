/*
 * Edits four tracking parameters held in a motion controller: two integer slew rates and two accel
 * rates, each shown as a trackbar with a text box beside it. Q31 to Q34 are the form's copies of
 * them; GetParams reads them from the controller and SetParams writes them back, and both do
 * nothing when PMACSupport.IsAlive is false. Each edit sets a field, then UpdateControls clamps it
 * to the trackbar range and refreshes both controls before SetParams writes it, so the clamped
 * value is what the controller gets. A 500 ms timer polls the controller and refreshes the form
 * when its values differ, and the edit handlers pause that timer while they work.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using LBSoft.IndustrialCtrls.Leds;


namespace CSTargetWindow
{
	public class Configure : System.Windows.Forms.Form
	{
        private System.Windows.Forms.TrackBar tkbFastAccel;
        private System.Windows.Forms.TrackBar tkbSlowAccel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox tbSlowAccel;
        private System.Windows.Forms.TextBox tbFastAccel;
        private System.Windows.Forms.TrackBar tkbSlewStopped;
        private System.Windows.Forms.TrackBar tkbSlewRunning;
        private System.Windows.Forms.TextBox tbSlewStopped;
        private System.Windows.Forms.TextBox tbSlewRunning;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button butDefaults;
        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// Created hidden (Visible is false in InitializeComponent); its state is set by the
        /// constructor, the two slew commits and UpdateIndicator.
        /// </summary>
        private LBSoft.IndustrialCtrls.Leds.LBLed lbLed1;
        /// <summary>
        /// Owns toolTip1 and timer1, which are both created with it, so disposing it in Dispose
        /// also disposes the timer and stops its ticks.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Slew-running rate, paired with tkbSlewRunning and tbSlewRunning, exchanged with the
        /// controller as a short at address 4652 and kept within 10 to 300 by CheckBounds.
        /// </summary>
        private int Q31;
        /// <summary>
        /// Slew-stopped rate, paired with tkbSlewStopped and tbSlewStopped, exchanged as a short at
        /// address 4654 and kept within 10 to 300.
        /// </summary>
        private int Q32;
        /// <summary>
        /// Fast accel, exchanged as a float at address 4656; its slider shows it times 100, so 0.1
        /// is position 10 and the allowed range is 0.01 to 0.21.
        /// </summary>
        private double Q33;
        /// <summary>
        /// Slow accel, exchanged as a float at address 4660, with the same times-100 slider scale
        /// and the same 0.01 to 0.21 range as Q33.
        /// </summary>
        private double Q34;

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
            this.components = new System.ComponentModel.Container();
            this.tkbFastAccel = new System.Windows.Forms.TrackBar();
            this.tkbSlowAccel = new System.Windows.Forms.TrackBar();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.tbSlewStopped = new System.Windows.Forms.TextBox();
            this.tbSlewRunning = new System.Windows.Forms.TextBox();
            this.tkbSlewStopped = new System.Windows.Forms.TrackBar();
            this.tkbSlewRunning = new System.Windows.Forms.TrackBar();
            this.tbSlowAccel = new System.Windows.Forms.TextBox();
            this.tbFastAccel = new System.Windows.Forms.TextBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.butDefaults = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.lbLed1 = new LBSoft.IndustrialCtrls.Leds.LBLed();
            ((System.ComponentModel.ISupportInitialize)(this.tkbFastAccel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tkbSlowAccel)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tkbSlewStopped)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tkbSlewRunning)).BeginInit();
            this.SuspendLayout();
            // 
            // tkbFastAccel
            // 
            this.tkbFastAccel.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right;
            this.tkbFastAccel.LargeChange = 2;
            this.tkbFastAccel.Location = new System.Drawing.Point(97, 19);
            this.tkbFastAccel.Maximum = 21;
            this.tkbFastAccel.Minimum = 1;
            this.tkbFastAccel.Name = "tkbFastAccel";
            this.tkbFastAccel.Size = new System.Drawing.Size(315, 30);
            this.tkbFastAccel.TabIndex = 0;
            this.tkbFastAccel.TabStop = false;
            this.tkbFastAccel.TickFrequency = 2;
            this.toolTip1.SetToolTip(this.tkbFastAccel, "This is the accel rate used when traking in fast mode");
            this.tkbFastAccel.Value = 10;
            this.tkbFastAccel.Scroll += new System.EventHandler(this.tkbFastAccel_Scroll);
            this.tkbFastAccel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tkbFastAccel_MouseUp);
            // 
            // tkbSlowAccel
            // 
            this.tkbSlowAccel.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right;
            this.tkbSlowAccel.LargeChange = 2;
            this.tkbSlowAccel.Location = new System.Drawing.Point(97, 48);
            this.tkbSlowAccel.Maximum = 21;
            this.tkbSlowAccel.Minimum = 1;
            this.tkbSlowAccel.Name = "tkbSlowAccel";
            this.tkbSlowAccel.Size = new System.Drawing.Size(315, 30);
            this.tkbSlowAccel.TabIndex = 1;
            this.tkbSlowAccel.TabStop = false;
            this.tkbSlowAccel.TickFrequency = 2;
            this.toolTip1.SetToolTip(this.tkbSlowAccel, "This is the accel rate used when traking in the slower modes");
            this.tkbSlowAccel.Value = 8;
            this.tkbSlowAccel.Scroll += new System.EventHandler(this.tkbSlowAccel_Scroll);
            this.tkbSlowAccel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tkbSlowAccel_MouseUp);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right;
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.tbSlewStopped);
            this.groupBox1.Controls.Add(this.tbSlewRunning);
            this.groupBox1.Controls.Add(this.tkbSlewStopped);
            this.groupBox1.Controls.Add(this.tkbSlewRunning);
            this.groupBox1.Controls.Add(this.tbSlowAccel);
            this.groupBox1.Controls.Add(this.tbFastAccel);
            this.groupBox1.Controls.Add(this.tkbSlowAccel);
            this.groupBox1.Controls.Add(this.tkbFastAccel);
            this.groupBox1.Location = new System.Drawing.Point(15, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(462, 143);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Settings";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(13, 105);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(73, 13);
            this.label4.TabIndex = 11;
            this.label4.Text = "Slew Stopped";
            this.toolTip1.SetToolTip(this.label4, "How fast the override percentage changes when the handwheel is not being turned");
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(13, 78);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(73, 13);
            this.label3.TabIndex = 10;
            this.label3.Text = "Slew Running";
            this.toolTip1.SetToolTip(this.label3, "How fast the override percentage changes when the handwheel is being turned");
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(28, 51);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(60, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "Slow Accel";
            this.toolTip1.SetToolTip(this.label2, "This is the accel rate used when traking in the slower modes");
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(31, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(57, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Fast Accel";
            this.toolTip1.SetToolTip(this.label1, "This is the accel rate used when traking in fast mode");
            // 
            // tbSlewStopped
            // 
            this.tbSlewStopped.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.tbSlewStopped.Location = new System.Drawing.Point(415, 102);
            this.tbSlewStopped.Name = "tbSlewStopped";
            this.tbSlewStopped.Size = new System.Drawing.Size(38, 20);
            this.tbSlewStopped.TabIndex = 7;
            this.tbSlewStopped.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbSlewStopped_KeyDown);
            this.tbSlewStopped.Leave += new System.EventHandler(this.tbSlewStopped_Leave);
            // 
            // tbSlewRunning
            // 
            this.tbSlewRunning.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.tbSlewRunning.Location = new System.Drawing.Point(415, 75);
            this.tbSlewRunning.Name = "tbSlewRunning";
            this.tbSlewRunning.Size = new System.Drawing.Size(38, 20);
            this.tbSlewRunning.TabIndex = 6;
            this.tbSlewRunning.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbSlewRunning_KeyDown);
            this.tbSlewRunning.Leave += new System.EventHandler(this.tbSlewRunning_Leave);
            // 
            // tkbSlewStopped
            // 
            this.tkbSlewStopped.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right;
            this.tkbSlewStopped.LargeChange = 10;
            this.tkbSlewStopped.Location = new System.Drawing.Point(97, 102);
            this.tkbSlewStopped.Maximum = 300;
            this.tkbSlewStopped.Minimum = 10;
            this.tkbSlewStopped.Name = "tkbSlewStopped";
            this.tkbSlewStopped.Size = new System.Drawing.Size(315, 30);
            this.tkbSlewStopped.SmallChange = 5;
            this.tkbSlewStopped.TabIndex = 5;
            this.tkbSlewStopped.TabStop = false;
            this.tkbSlewStopped.TickFrequency = 29;
            this.toolTip1.SetToolTip(this.tkbSlewStopped, "How fast the override percentage changes when the handwheel is stopped");
            this.tkbSlewStopped.Value = 10;
            this.tkbSlewStopped.Scroll += new System.EventHandler(this.tkbSlewStopped_Scroll);
            this.tkbSlewStopped.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tkbSlewStopped_MouseUp);
            // 
            // tkbSlewRunning
            // 
            this.tkbSlewRunning.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right;
            this.tkbSlewRunning.LargeChange = 10;
            this.tkbSlewRunning.Location = new System.Drawing.Point(97, 75);
            this.tkbSlewRunning.Maximum = 300;
            this.tkbSlewRunning.Minimum = 10;
            this.tkbSlewRunning.Name = "tkbSlewRunning";
            this.tkbSlewRunning.Size = new System.Drawing.Size(315, 30);
            this.tkbSlewRunning.SmallChange = 5;
            this.tkbSlewRunning.TabIndex = 4;
            this.tkbSlewRunning.TabStop = false;
            this.tkbSlewRunning.TickFrequency = 29;
            this.toolTip1.SetToolTip(this.tkbSlewRunning, "How fast the override percentage changes when the handwheel is being turned");
            this.tkbSlewRunning.Value = 50;
            this.tkbSlewRunning.Scroll += new System.EventHandler(this.tkbSlewRunning_Scroll);
            this.tkbSlewRunning.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tkbSlewRunning_MouseUp);
            // 
            // tbSlowAccel
            // 
            this.tbSlowAccel.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.tbSlowAccel.Location = new System.Drawing.Point(415, 48);
            this.tbSlowAccel.Name = "tbSlowAccel";
            this.tbSlowAccel.Size = new System.Drawing.Size(38, 20);
            this.tbSlowAccel.TabIndex = 3;
            this.tbSlowAccel.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbSlowAccel_KeyDown);
            this.tbSlowAccel.Leave += new System.EventHandler(this.tbSlowAccel_Leave);
            // 
            // tbFastAccel
            // 
            this.tbFastAccel.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.tbFastAccel.Location = new System.Drawing.Point(415, 21);
            this.tbFastAccel.Name = "tbFastAccel";
            this.tbFastAccel.Size = new System.Drawing.Size(38, 20);
            this.tbFastAccel.TabIndex = 2;
            this.tbFastAccel.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbFastAccel_KeyDown);
            this.tbFastAccel.Leave += new System.EventHandler(this.tbFastAccel_Leave);
            // 
            // butDefaults
            // 
            this.butDefaults.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.butDefaults.Location = new System.Drawing.Point(15, 161);
            this.butDefaults.Name = "butDefaults";
            this.butDefaults.Size = new System.Drawing.Size(86, 23);
            this.butDefaults.TabIndex = 14;
            this.butDefaults.TabStop = false;
            this.butDefaults.Text = "Defaults";
            this.butDefaults.UseVisualStyleBackColor = true;
            this.butDefaults.Click += new System.EventHandler(this.butDefaults_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // lbLed1
            // 
            this.lbLed1.BackColor = System.Drawing.Color.Transparent;
            this.lbLed1.BlinkInterval = 500;
            this.lbLed1.LabelBottom = "";
            this.lbLed1.LabelPosition = LBSoft.IndustrialCtrls.Leds.LBLed.LedLabelPosition.Top;
            this.lbLed1.LabelTop = "";
            this.lbLed1.LedColorOff = System.Drawing.Color.Empty;
            this.lbLed1.LedColorOn = System.Drawing.Color.Red;
            this.lbLed1.LedSize = new System.Drawing.SizeF(10F, 10F);
            this.lbLed1.Location = new System.Drawing.Point(467, 171);
            this.lbLed1.Name = "lbLed1";
            this.lbLed1.Renderer = null;
            this.lbLed1.Shape = LBSoft.IndustrialCtrls.Leds.LBLed.LedShape.Square;
            this.lbLed1.Size = new System.Drawing.Size(13, 13);
            this.lbLed1.State = LBSoft.IndustrialCtrls.Leds.LBLed.LedState.On;
            this.lbLed1.TabIndex = 15;
            this.lbLed1.Visible = false;
            // 
            // Configure
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(492, 194);
            this.Controls.Add(this.lbLed1);
            this.Controls.Add(this.butDefaults);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximumSize = new System.Drawing.Size(500, 220);
            this.MinimumSize = new System.Drawing.Size(275, 220);
            this.Name = "Configure";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configure Traking";
            ((System.ComponentModel.ISupportInitialize)(this.tkbFastAccel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tkbSlowAccel)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tkbSlewStopped)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tkbSlewRunning)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

		public Configure()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// With no controller answering, the defaults fill the fields, and the SetParams inside
			// SetDefaults returns without writing; otherwise the controller's current values are
			// loaded.
			if( !PMACSupport.IsAlive )
			{
				SetDefaults();
			}
			else
			{
				GetParams();
			}

            // Clamps the fields and shows them; from then on each tick compares the controller's
            // values with these sliders.
            UpdateControls();
            timer1.Enabled = true;
            lbLed1.State = LBLed.LedState.On;
        }

        //===========================================================
        //===========================================================

        public void GetParams()
        {
			// Returns with the fields unchanged when no controller answers, so they keep whatever
			// was last read, typed or defaulted.
			if( !PMACSupport.IsAlive )
			{
				return;
			}

			bool RespOK;
			PMACSupport.DPRGetShort( 4652, out Q31, out RespOK );
			PMACSupport.DPRGetShort( 4654, out Q32, out RespOK );
			PMACSupport.DPRGetFloat( 4656, out Q33, out RespOK );
			PMACSupport.DPRGetFloat( 4660, out Q34, out RespOK );

            // Rounds both accels to two places, so a read such as 0.1000000015 becomes 0.1 and the
            // text boxes show short values.
            Q33 = Math.Round( Q33, 2 );
            Q34 = Math.Round( Q34, 2 );
        }

        //===========================================================
        //===========================================================

        public void SetParams()
        {
			// Does nothing while the controller is down, so SetDefaults then changes only the
			// fields.
			if( !PMACSupport.IsAlive )
			{
				return;
			}

			bool RespOK;
			PMACSupport.DPRSetShort( 4652, Q31, out RespOK );
			PMACSupport.DPRSetShort( 4654, Q32, out RespOK );
			// Accels are rounded to two places on the way out: 0.123 typed in the box is written
			// as 0.12, while Q33 keeps 0.123 until the next read replaces it.
			PMACSupport.DPRSetFloat( 4656, Math.Round( Q33, 2 ), out RespOK );
			PMACSupport.DPRSetFloat( 4660, Math.Round( Q34, 2 ), out RespOK );
        }

        //===========================================================
        //===========================================================

        public void CheckBounds()
        {
            // Clamps each field to its trackbar's range, because TrackBar.Value throws
            // ArgumentOutOfRangeException for a number outside Minimum to Maximum. Slew values
            // compare directly, so 5 becomes 10 and 400 becomes 300.
            if( Q31 < tkbSlewRunning.Minimum )
            {
                Q31 = tkbSlewRunning.Minimum;
            }
            if( Q31 > tkbSlewRunning.Maximum )
            {
                Q31 = tkbSlewRunning.Maximum;
            }
            if( Q32 < tkbSlewStopped.Minimum )
            {
                Q32 = tkbSlewStopped.Minimum;
            }
            if( Q32 > tkbSlewStopped.Maximum )
            {
                Q32 = tkbSlewStopped.Maximum;
            }
            // Accels compare at slider scale: 0.005 gives 0.5, below 1, so it becomes 0.01; 0.5
            // gives 50, above 21, so it becomes 0.21. Values inside the range stay as they are,
            // fractions of a hundredth included.
            if( Q33*100 < tkbFastAccel.Minimum )
            {
                Q33 = tkbFastAccel.Minimum/100.0;
            }
            if( Q33*100 > tkbFastAccel.Maximum )
            {
                Q33 = tkbFastAccel.Maximum/100.0;
            }
            if( Q34*100 < tkbSlowAccel.Minimum )
            {
                Q34 = tkbSlowAccel.Minimum/100.0;
            }
            if( Q34*100 > tkbSlowAccel.Maximum )
            {
                Q34 = tkbSlowAccel.Maximum/100.0;
            }
        }

        //===========================================================
        //===========================================================

        public void SetDefaults()
        {
            // All four defaults lie inside the slider ranges; the accels 0.1 and 0.02 sit at
            // positions 10 and 2.
            Q31 = 150;
            Q32 = 200;
            Q33 = 0.1;
            Q34 = 0.02;
            // Only the controller is written here; the controls change when the caller runs
            // UpdateControls, as the constructor and butDefaults_Click do.
            SetParams();
        }

        //===========================================================
        //===========================================================

        public void UpdateControls()
        {
            // Has to come first, because the slider Value setters below reject out-of-range
            // numbers.
            CheckBounds();
            tkbSlewRunning.Value = Q31;
            tkbSlewStopped.Value = Q32;
            // Position is the accel times 100, truncated toward zero: 0.105 gives 10.5 and so
            // position 10, while the text box still shows 0.105.
            tkbFastAccel.Value = (int) ( Q33*100.0 );
            tkbSlowAccel.Value = (int) ( Q34*100.0 );
            tbSlewRunning.Text   = Q31.ToString();
            tbSlewStopped.Text   = Q32.ToString();
            tbFastAccel.Text     = Q33.ToString();
            tbSlowAccel.Text     = Q34.ToString();
        }

        //===========================================================
        //===========================================================

        private void butDefaults_Click(object sender, System.EventArgs e)
        {
            // Writes the defaults to the controller first; UpdateControls then shows them.
            SetDefaults();
            UpdateControls();
        }

        //===========================================================
        //===========================================================

        private void tbSlewRunning_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Only Return and Tab commit the text; other keys just edit it.
            if( e.KeyCode == Keys.Return || e.KeyCode == Keys.Tab )
            {
                try
                {
                    // The timer stays off through parsing, writing and any message box, whose
                    // modal loop would otherwise let a tick run GetParams and rewrite the text box
                    // meanwhile.
                    timer1.Enabled = false;
                    // Empty or non-integer text such as "12.5" throws FormatException, and a
                    // number past Int32 range throws OverflowException; either way Q31 is left
                    // unchanged. An integer outside 10 to 300 is accepted and clamped, so 500 is
                    // shown and written as 300.
                    Q31 = Convert.ToInt32( tbSlewRunning.Text );
                    // Runs before SetParams, so the clamped value, not the typed one, reaches the
                    // controller.
                    UpdateControls();
                    SetParams();
                }
                catch(Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                    MessageBox.Show( "The text entered \"" + tbSlewRunning.Text + "\" is in a format that is unrecognizable. Please correct." );
                }
                timer1.Enabled = true;
            }
        }

        //===========================================================
        //===========================================================

        private void tbSlewRunning_Leave(object sender, System.EventArgs e)
        {
            // Same commit as the KeyDown handler, run when focus leaves the box; on bad text,
            // focus is put back so the entry has to be corrected.
            try
            {
                timer1.Enabled = false;
                Q31 = Convert.ToInt32( tbSlewRunning.Text );
                UpdateControls();
                SetParams();
            }
            catch(Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                MessageBox.Show( "The text entered \"" + tbSlewRunning.Text + "\" is in a format that is unrecognizable. Please correct." );
                tbSlewRunning.Focus();
            }
            timer1.Enabled = true;
        }

        //===========================================================
        //===========================================================

        private void tkbSlewRunning_Scroll(object sender, System.EventArgs e)
        {
            // The timer stays off while dragging so a tick does not snap the slider back. A drag
            // is committed on MouseUp; a move by keys or wheel, with no button down, at once.
            timer1.Enabled = false;
            tbSlewRunning.Text = tkbSlewRunning.Value.ToString();
            if( Control.MouseButtons == MouseButtons.None )
            {
                tkbSlewRunning_MouseUp( sender, null );
            }
        }

        //===========================================================
        //===========================================================

        private void tkbSlewRunning_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
                // Committing writes the slider value to the controller and restarts the timer that
                // Scroll stopped. Scroll calls this too, with no event arguments.
                Q31 = tkbSlewRunning.Value;
                UpdateControls();
                SetParams();
                timer1.Enabled = true;
                // Set On here, while the slew-stopped commit sets it Off.
                lbLed1.State = LBLed.LedState.On;
        }

        //===========================================================
        //===========================================================

        private void tbSlewStopped_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if( e.KeyCode == Keys.Return || e.KeyCode == Keys.Tab )
            {
                try
                {
                    timer1.Enabled = false;
                    // Parsed and clamped like Q31: non-integer text leaves Q32 unchanged, and 5 is
                    // shown and written as 10.
                    Q32 = Convert.ToInt32( tbSlewStopped.Text );
                    UpdateControls();
                    SetParams();
                }
                catch(Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                    MessageBox.Show( "The text entered \"" + tbSlewStopped.Text + "\" is in a format that is unrecognizable. Please correct." );
                }
                timer1.Enabled = true;
            }
        }
    
        //===========================================================
        //===========================================================

        private void tbSlewStopped_Leave(object sender, System.EventArgs e)
        {
            try
            {
                timer1.Enabled = false;
                // Same commit as the KeyDown handler; bad text returns focus to this box.
                Q32 = Convert.ToInt32( tbSlewStopped.Text );
                UpdateControls();
                SetParams();
            }
            catch(Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                MessageBox.Show( "The text entered \"" + tbSlewStopped.Text + "\" is in a format that is unrecognizable. Please correct." );
                tbSlewStopped.Focus();
            }
            timer1.Enabled = true;
        }

        //===========================================================
        //===========================================================

        private void tkbSlewStopped_Scroll(object sender, System.EventArgs e)
        {
            // Paused so no tick can reset the slider while it is being dragged; MouseUp turns the
            // timer back on.
            timer1.Enabled = false;
            tbSlewStopped.Text = tkbSlewStopped.Value.ToString();
            // With no button held, as for a keyboard or wheel move, the value is committed at once
            // through the MouseUp handler, which never reads its null event arguments.
            if( Control.MouseButtons == MouseButtons.None )
            {
                tkbSlewStopped_MouseUp( sender, null );
            }
        }

        //===========================================================
        //===========================================================

        private void tkbSlewStopped_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Q32 = tkbSlewStopped.Value;
            UpdateControls();
            SetParams();
            timer1.Enabled = true;
            // Set Off here, the opposite of the slew-running commit.
            lbLed1.State = LBLed.LedState.Off;
        }

        //===========================================================
        //===========================================================

        private void tbFastAccel_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if( e.KeyCode == Keys.Return || e.KeyCode == Keys.Tab )
            {
                try
                {
                    timer1.Enabled = false;
                    Q33 = Convert.ToDouble( tbFastAccel.Text );
                    UpdateControls();
                    SetParams();
                }
                catch(FormatException)
                {
                    MessageBox.Show( "The text entered \"" + tbFastAccel.Text + "\" is in a format that is unrecognizable. Please correct." );
                }
                timer1.Enabled = true;
            }
        }

        //===========================================================
        //===========================================================

        private void tbFastAccel_Leave(object sender, System.EventArgs e)
        {
            try
            {
                timer1.Enabled = false;
                // Same parsing and clamping as the KeyDown handler, with focus returned to the box
                // on bad text.
                Q33 = Convert.ToDouble( tbFastAccel.Text );
                UpdateControls();
                SetParams();
            }
            catch(FormatException)
            {
                MessageBox.Show( "The text entered \"" + tbFastAccel.Text + "\" is in a format that is unrecognizable. Please correct." );
                tbFastAccel.Focus();
            }
            timer1.Enabled = true;
        }

        //===========================================================
        //===========================================================

        private void tkbFastAccel_Scroll(object sender, System.EventArgs e)
        {
            timer1.Enabled = false;
            // The box shows the slider position divided by 100, so position 7 reads 0.07.
            tbFastAccel.Text = (tkbFastAccel.Value/100.0).ToString();
            if( Control.MouseButtons == MouseButtons.None )
            {
                tkbFastAccel_MouseUp( sender, null );
            }
        }

        //===========================================================
        //===========================================================

        private void tkbFastAccel_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Position 21 commits as 0.21; unlike the slew commits, this one leaves lbLed1 alone.
            Q33 = tkbFastAccel.Value/100.0;
            UpdateControls();
            SetParams();
            timer1.Enabled = true;
        }

        //===========================================================
        //===========================================================

        private void tbSlowAccel_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if( e.KeyCode == Keys.Return || e.KeyCode == Keys.Tab )
            {
                try
                {
                    timer1.Enabled = false;
                    // Parsed like the fast accel, with the same 0.01 to 0.21 clamp; "0.02" gives
                    // slider position 2.
                    Q34 = Convert.ToDouble( tbSlowAccel.Text );
                    UpdateControls();
                    SetParams();
                }
                catch(FormatException)
                {
                    MessageBox.Show( "The text entered \"" + tbSlowAccel.Text + "\" is in a format that is unrecognizable. Please correct." );
                }
                timer1.Enabled = true;
            }
        }

        //===========================================================
        //===========================================================

        private void tbSlowAccel_Leave(object sender, System.EventArgs e)
        {
            try
            {
                timer1.Enabled = false;
                // Same commit as the KeyDown handler; bad text returns focus to this box.
                Q34 = Convert.ToDouble( tbSlowAccel.Text );
                UpdateControls();
                SetParams();
            }
            catch(FormatException)
            {
                MessageBox.Show( "The text entered \"" + tbSlowAccel.Text + "\" is in a format that is unrecognizable. Please correct." );
                tbSlowAccel.Focus();
            }
            timer1.Enabled = true;
        }

        //===========================================================
        //===========================================================

        private void tkbSlowAccel_Scroll(object sender, System.EventArgs e)
        {
            timer1.Enabled = false;
            // Position 2 shows as 0.02.
            tbSlowAccel.Text = (tkbSlowAccel.Value/100.0).ToString();
            if( Control.MouseButtons == MouseButtons.None )
            {
                tkbSlowAccel_MouseUp( sender, null );
            }
        }

        //===========================================================
        //===========================================================

        private void tkbSlowAccel_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Converts the slider position back to accel units, so position 8 commits as 0.08.
            Q34 = tkbSlowAccel.Value/100.0;
            UpdateControls();
            SetParams();
            timer1.Enabled = true;
        }

        //===========================================================
        //===========================================================

        public void UpdateIndicator(bool onOff)
        {
            // Sets On for true and Off for false.
            if (onOff == true)
                lbLed1.State = LBLed.LedState.On;
            if (onOff == false)
                lbLed1.State = LBLed.LedState.Off;
        }

        //===========================================================
        //===========================================================

        private void timer1_Tick(object sender, System.EventArgs e)
        {
            // With no controller answering, the fields stay as UpdateControls last left them, so
            // they already match the sliders and the tick does nothing.
            GetParams();
            // Accels are compared as the slider position UpdateControls gives them, so a value
            // such as 0.07, whose hundredths are not exact, is no change. Any difference,
            // including a controller value outside the slider range, refreshes the controls and
            // writes the clamped values back. Example: 400 read for Q31 is shown and written as
            // 300.
            if( Q31 != tkbSlewRunning.Value || Q32 != tkbSlewStopped.Value || (int) ( Q33*100.0 ) != tkbFastAccel.Value || (int) ( Q34*100.0 ) != tkbSlowAccel.Value )
            {
                UpdateControls();
                SetParams();
            }
        }

        /// <summary>
        /// Takes a single bool, the same signature as UpdateIndicator, so that method fits it.
        /// </summary>
        public delegate void myDelegate(bool onOff);
    }
}
