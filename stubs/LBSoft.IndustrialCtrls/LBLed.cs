//======================================================================
//* REPLACEMENT    : LBSoft.IndustrialCtrls.Leds.LBLed
//* DESCRIPTION    : A small replacement of the LED control of the LBSoft
//*                  industrial controls library, which no registry serves.
//*                  Written from what Configure.cs sets and reads: it draws
//*                  an LED of LedSize in LedColorOn when State is On and in
//*                  LedColorOff when Off, with LabelTop above it and
//*                  LabelBottom below it.
//========================================================================
using System.Drawing;
using System.Windows.Forms;

namespace LBSoft.IndustrialCtrls.Leds
{
    public class LBLed : Control
    {
        public enum LedLabelPosition { Top }
        public enum LedShape { Square }
        public enum LedState { Off, On }

        private LedState state = LedState.Off;

        public LBLed()
        {
            // The designer gives it a transparent background, which a control must allow.
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public int BlinkInterval { get; set; }
        public string LabelTop { get; set; }
        public string LabelBottom { get; set; }
        public LedLabelPosition LabelPosition { get; set; }
        public Color LedColorOn { get; set; }
        public Color LedColorOff { get; set; }
        public SizeF LedSize { get; set; }
        public LedShape Shape { get; set; }

        /// <summary>
        /// The designer sets it to null; this control always draws itself.
        /// </summary>
        public object Renderer { get; set; }

        public LedState State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            float top = string.IsNullOrEmpty(LabelTop) ? 0 : Font.Height;
            using (Brush text = new SolidBrush(ForeColor))
            using (Brush led = new SolidBrush(State == LedState.On ? LedColorOn : LedColorOff))
            {
                if (top > 0)
                {
                    e.Graphics.DrawString(LabelTop, Font, text, 0, 0);
                }
                e.Graphics.FillRectangle(led, (Width - LedSize.Width) / 2, top, LedSize.Width, LedSize.Height);
                if (!string.IsNullOrEmpty(LabelBottom))
                {
                    e.Graphics.DrawString(LabelBottom, Font, text, 0, top + LedSize.Height);
                }
            }
            base.OnPaint(e);
        }
    }
}
