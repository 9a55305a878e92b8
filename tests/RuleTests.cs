/*
 * These tests check the limits that the Configure dialog applies to typed and device-set values,
 * and how its timer writes a corrected value back. They also check that the dialog leaves memory
 * untouched when no device is open. A second class covers PMACSupport's failure paths: a missing
 * device, a null device object, a failing download line, a spurious interrupt and hidden message
 * events.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static CSTargetWindow.Tests.Harness;

namespace CSTargetWindow.Tests
{
    /// <summary>
    /// The Configure dialog's rules: clamping, the timer's correction, no device open.
    /// </summary>
    public class ConfigureRuleTests
    {
        [Fact]
        public void TypedValuesAreClampedBeforeTheyAreShownAndWritten()
        {
            Start();
            using (Configure dlg = new Configure())
            {
                Enter(dlg, "tbSlewRunning", "500");
                Enter(dlg, "tbFastAccel", "0.5");

                // 500 exceeds the slew maximum of 300, so both the box and memory hold 300.
                Assert.Equal("300", Field<TextBox>(dlg, "tbSlewRunning").Text);
                // 0.5 becomes 50 hundredths, which is clamped to the slider maximum of 21, and the
                // box then shows 0.21.
                Assert.Equal(21, Field<TrackBar>(dlg, "tkbFastAccel").Value);
                Assert.Equal("0.21", Field<TextBox>(dlg, "tbFastAccel").Text);
            }
            // These reads run after the dialog is disposed and confirm that the clamped values
            // reached memory, not the typed ones.
            Assert.Equal(300, Short(4652));
            Assert.Equal(0.21, Float(4656));
        }

        [Fact]
        public void TimerTickWritesBackAValueTheDeviceSetOutOfRange()
        {
            Start();
            bool ok;
            using (Configure dlg = new Configure())
            {
                // An accel whose hundredths are not exact in floating point, such as 0.07, is no
                // change, so text being typed in a box is left alone.
                Enter(dlg, "tbFastAccel", "0.07");
                Field<TextBox>(dlg, "tbSlowAccel").Text = "0.1";
                Call(dlg, "timer1_Tick", null, null);
                // The tick leaves text typed in another box alone while the stored accelerations
                // are unchanged.
                Assert.Equal("0.1", Field<TextBox>(dlg, "tbSlowAccel").Text);

                // The device itself writes an out-of-range 400, and the next tick must clamp it to
                // 300 and write that back.
                PMACSupport.DPRSetShort(4654, 400, out ok);
                Call(dlg, "timer1_Tick", null, null);
                Assert.Equal(300, Field<TrackBar>(dlg, "tkbSlewStopped").Value);
            }
            Assert.Equal(300, Short(4654));
        }

        [Fact]
        public void WithNoDeviceOpenTheDialogWritesNothing()
        {
            Start();
            bool ok;
            PMACSupport.DPRSetShort(4652, 77, out ok);
            PMACSupport.ClosePMACDevice();
            using (Configure dlg = new Configure())
            {
                // With the device closed, the dialog shows the default 150, not the 77 in memory.
                Assert.Equal(150, Field<TrackBar>(dlg, "tkbSlewRunning").Value);
                Enter(dlg, "tbSlewRunning", "120");
                Assert.Equal(120, Field<TrackBar>(dlg, "tkbSlewRunning").Value);
            }
            // Memory still holds 77, so neither opening the dialog nor entering 120 wrote
            // anything.
            Assert.Equal(77, Short(4652));
        }
    }

    /// <summary>
    /// PMACSupport's rules and error paths.
    /// </summary>
    public class PMACSupportRuleTests
    {
        [Fact]
        public void OpeningADeviceThatIsNotThereFails()
        {
            CNCRunTarget window = Start();
            PMACSupport.ClosePMACDevice();
            // Only device 0 opens, so device 3 fails and the failure is listed as a line starting
            // with ERROR.
            PMACSupport.m_nDevice = 3;

            Assert.Equal(0, PMACSupport.OpenPMACDevice());
            Assert.False(PMACSupport.IsAlive);
            Assert.StartsWith("ERROR:", Lines(window).Last());
        }

        [Fact]
        public void AShortKeepsOnlyItsLow16Bits()
        {
            Start();
            bool ok;
            PMACSupport.DPRSetShort(4652, 70000, out ok);
            // 70000 - 65536 = 4464, which is the low 16 bits that remain.
            Assert.Equal(4464, Short(4652));
        }

        [Fact]
        public void WithNoDeviceObjectCallsFail()
        {
            Start();
            // With no device object, the reply is a fixed text and every memory call reports
            // failure.
            PMACSupport.Pmac = null;
            string reply;
            int i;
            double d;
            bool getShort, setLong, getFloat;

            PMACSupport.GetResponse("P1", out reply);
            PMACSupport.DPRGetShort(4652, out i, out getShort);
            PMACSupport.DPRSetLong(4652, 1, out setLong);
            PMACSupport.DPRGetFloat(4656, out d, out getFloat);

            Assert.Equal("Device not opened.", reply);
            Assert.False(getShort || setLong || getFloat);
        }

        [Fact]
        public void AFailedDownloadLineSetsTheErrorFlag()
        {
            Start();
            PMACSupport.m_PMACErrorOccured = false;
            // The second line matches no command, so the download fails and the error handler sets
            // the flag. The flag is reset in finally because it is static.
            string file = TempFile("P1=1", "NOT A COMMAND");
            try
            {
                Assert.False(PMACSupport.DownloadFile(file));
                Assert.True(PMACSupport.m_PMACErrorOccured);
            }
            finally
            {
                File.Delete(file);
                PMACSupport.m_PMACErrorOccured = false;
            }
        }

        [Fact]
        public void AnInterruptLevelOfSeveralBitsIsSpurious()
        {
            CNCRunTarget window = Start();
            // Level 3 is binary 11, which has two bits set, so it names no single interrupt.
            Call(typeof(PMACSupport), "OnInterrupt", 0, 3);
            Assert.Equal("** Interrupt-> Spurious **", Lines(window).Last());
        }

        [Fact]
        public void MessagesAreHiddenWhenShowOnMessageEventsIsFalse()
        {
            CNCRunTarget window = Start();
            string file = TempFile("P1=1");
            try
            {
                // The same file is downloaded twice, and only the second run, with the flag on,
                // may list OnMessage lines. The flag is restored in finally for the other tests.
                PMACSupport.ShowOnMessageEvents = false;
                PMACSupport.DownloadFile(file);
                Assert.DoesNotContain(Lines(window), line => line.StartsWith("OnMessage:"));

                PMACSupport.ShowOnMessageEvents = true;
                PMACSupport.DownloadFile(file);
                Assert.Contains(Lines(window), line => line.StartsWith("OnMessage:"));
            }
            finally
            {
                File.Delete(file);
                PMACSupport.ShowOnMessageEvents = true;
            }
        }
    }
}
