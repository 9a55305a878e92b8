/*
 * Each test builds the main window through Start, which opens device 0 and sends the device's
 * output to the window's list. It then drives PMACSupport's static calls or a Configure dialog and
 * checks the list, the dialog's controls or the device memory read back. PMACSupport's state is
 * static and shared, so each test sets the values it asserts on rather than relying on earlier
 * tests.
 */
using System.IO;
using System.Windows.Forms;
using LBSoft.IndustrialCtrls.Leds;
using Xunit;
using static CSTargetWindow.Tests.Harness;

namespace CSTargetWindow.Tests
{
    /// <summary>
    /// One test a job of ../shared/JOBS.md, through the main window as the program starts it.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void StartOpensTheDeviceAndListsWhatItSends()
        {
            CNCRunTarget window = Start();

            Assert.True(PMACSupport.IsAlive);
            // These two lines are expected to be the whole list, so opening the device is expected
            // to add nothing more.
            Assert.Equal(new[] { "Opening Motion Control Device.  Please wait...", "Motion Control Device 0 is open." }, Lines(window));
        }

        [Fact]
        public void ConfigureShowsTheDeviceMemoryAndDefaultsWriteIt()
        {
            Start();
            bool ok;
            // The four addresses hold the running and stopped slew rates as shorts at 4652 and
            // 4654, and the fast and slow accelerations as floats at 4656 and 4660.
            PMACSupport.DPRSetShort(4652, 120, out ok);
            PMACSupport.DPRSetShort(4654, 250, out ok);
            PMACSupport.DPRSetFloat(4656, 0.05, out ok);
            PMACSupport.DPRSetFloat(4660, 0.15, out ok);

            using (Configure dlg = new Configure())
            {
                Assert.Equal(120, Field<TrackBar>(dlg, "tkbSlewRunning").Value);
                Assert.Equal(250, Field<TrackBar>(dlg, "tkbSlewStopped").Value);
                // The accelerations are shown in hundredths on the sliders, so 0.05 becomes 5 and
                // 0.15 becomes 15.
                Assert.Equal(5, Field<TrackBar>(dlg, "tkbFastAccel").Value);
                Assert.Equal(15, Field<TrackBar>(dlg, "tkbSlowAccel").Value);
                Assert.Equal("0.15", Field<TextBox>(dlg, "tbSlowAccel").Text);

                // The dialog is shown so the slider can receive the key event.
                dlg.Show();
                // A slider moved by key has no mouse release, and is written at once.
                Call(Field<TrackBar>(dlg, "tkbSlewRunning"), "OnKeyDown", new KeyEventArgs(Keys.Right));
                // One Right key press moves the slider from 120 to 125, and that value must
                // already be in memory without a mouse release.
                Assert.Equal(125, Short(4652));

                Field<Button>(dlg, "butDefaults").PerformClick();
            }
            // Float rounds to four places because a float such as 0.1f widens to a double that is
            // not exactly 0.1.
            Assert.Equal(new double[] { 150, 200, 0.1, 0.02 }, new[] { Short(4652), Short(4654), Float(4656), Float(4660) });
        }

        [Fact]
        public void UpdateIndicatorTurnsTheLedOffAndOn()
        {
            Start();
            using (Configure dlg = new Configure())
            {
                LBLed led = Field<LBLed>(dlg, "lbLed1");
                dlg.UpdateIndicator(false);
                Assert.Equal(LBLed.LedState.Off, led.State);
                // Calling through myDelegate mirrors how the indicator is updated from another
                // thread, and it must give the same result as a direct call.
                new Configure.myDelegate(dlg.UpdateIndicator)(true);
                Assert.Equal(LBLed.LedState.On, led.State);
            }
        }

        [Fact]
        public void GetResponseRepliesWhatWasSet()
        {
            Start();
            string reply;
            PMACSupport.GetResponse("P1=5", out reply);
            PMACSupport.GetResponse("P1", out reply);
            Assert.Equal("5", reply);
        }

        [Fact]
        public void ControlResponseGivesTheMotorPositions()
        {
            Start();
            string reply;
            PMACSupport.GetResponse("#1J=100", out reply);
            PMACSupport.GetControlResponse(16, out reply);
            // Motor 1 was moved to 100 with #1J=100, and motor 2 is expected to read 0. Question
            // 16 asks for all motor positions, separated by spaces.
            Assert.StartsWith("100 0 ", reply);
        }

        [Fact]
        public void DownloadFileRunsTheFileAndMovesTheProgressBar()
        {
            Start();
            ProgressBar bar = new ProgressBar();
            PMACSupport.SetProgressBar(bar);
            // P10=3 lies outside the program, so it runs at once. P11=1 lies between OPEN PLC 1
            // and CLOSE, so it is only stored as program text.
            string file = TempFile("P10=3", "OPEN PLC 1", "CLEAR", "P11=1", "CLOSE");
            try
            {
                Assert.True(PMACSupport.DownloadFile(file));
            }
            finally
            {
                File.Delete(file);
                PMACSupport.SetProgressBar(null);
            }
            string p10, p11;
            PMACSupport.GetResponse("P10", out p10);
            PMACSupport.GetResponse("P11", out p11);
            // P11 was never set, so it reads 0, which is the value an unset variable reports.
            Assert.Equal(new[] { "3", "0" }, new[] { p10, p11 });
            // The fifth of five lines reports 5 * 100 / 5 = 100 percent.
            Assert.Equal(100, bar.Value);
        }

        [Fact]
        public void UploadAllHoldsVariablesAndUploadPLCsOnlyPrograms()
        {
            Start();
            string file = TempFile("I10=1", "M5=2", "OPEN PLC 1", "CLOSE");
            PMACSupport.DownloadFile(file);
            File.Delete(file);

            string all, plcs;
            Assert.Equal(0, PMACSupport.UploadAll(out all));
            PMACSupport.UploadPLCs(out plcs);

            Assert.Contains("I10=1", all);
            Assert.Contains("M5=2", all);
            Assert.Contains("OPEN PLC 1", all);
            Assert.Contains("OPEN PLC 1", plcs);
            // The PLC upload holds only program text, and OPEN PLC 1 and CLOSE contain no "=", so
            // no variable has leaked in.
            Assert.DoesNotContain("=", plcs);
        }

        [Fact]
        public void DualPortedMemoryGivesBackALong()
        {
            Start();
            bool set, get;
            int value;
            PMACSupport.DPRSetLong(100, 123456789, out set);
            PMACSupport.DPRGetLong(100, out value, out get);
            Assert.True(set && get);
            Assert.Equal(123456789, value);

            // An address outside the memory fails, and the failure reaches the caller.
            PMACSupport.DPRSetShort(1 << 20, 1, out set);
            PMACSupport.DPRGetShort(1 << 20, out value, out get);
            Assert.False(set || get);
        }

        [Fact]
        public void DeviceReportsReachTheWindow()
        {
            CNCRunTarget window = Start();
            string reply;
            PMACSupport.GetResponse("SEND\"Homed\"", out reply);
            PMACSupport.GetResponse("#2 J=5", out reply);
            Assert.Contains("Homed", Lines(window));
            // A jog raises interrupt level 1, which the window lists as In Position.
            Assert.Contains("** Interrupt-> In Position **", Lines(window));
        }

        [Fact]
        public void ClosingTheWindowClosesTheDevice()
        {
            CNCRunTarget window = Start();
            window.Show();
            window.Close();
            Assert.False(PMACSupport.IsAlive);
            // A second close returns 0 because nothing is open. The close after reopening returns
            // 1.
            Assert.Equal(0, PMACSupport.ClosePMACDevice());

            PMACSupport.OpenPMACDevice();
            Assert.Equal(1, PMACSupport.ClosePMACDevice());
            Assert.False(PMACSupport.IsAlive);
        }
    }
}
