//======================================================================
//* STAND-IN       : PCOMMSERVERLib
//* DESCRIPTION    : A plain stand-in of the interop library of the PComm32
//*                  COM server, which talks to a PMAC motion controller.
//*                  Neither the server nor the device can be had here, so
//*                  this keeps one controller, device 0, in memory: its
//*                  I, M, P and Q variables, the positions of motors 1 to 8,
//*                  the program text it was given and a block of dual-ported
//*                  memory. It stands in for the device; it is not a PMAC.
//========================================================================
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace PCOMMSERVERLib
{
    public delegate void _IPmacDeviceEvents_UnsolicitedEventHandler(int device, string text);
    public delegate void _IPmacDeviceEvents_ProgressEventHandler(int device, int percent);
    public delegate void _IPmacDeviceEvents_MessageEventHandler(int device, string text, bool linefeed);
    public delegate void _IPmacDeviceEvents_ErrorEventHandler(int device, string file, int errorNumber, int lineNumber, string text);
    public delegate void _IPmacDeviceEvents_InterruptEventHandler(int device, int level);

    /// <summary>
    /// Chooses what Upload gives back: a field that is not 0 takes that kind of entity.
    /// </summary>
    public struct DEVUPLOAD
    {
        public int comp_tables;
        public int coord_sys;
        public int important_register;
        public int ivar;
        public int macro;
        public int motion;
        public int mvar;
        public int option_16;
        public int option_16e;
        public int plc;
        public int plcc;
        public int pvar;
        public int qvar;
        public int racro_ring_order;
        public int single_backup;
        public int user_backup;
    }

    /// <summary>
    /// Downloading[device] is true while Download runs for that device.
    /// </summary>
    public class DownloadState
    {
        internal int device = -1;

        public bool this[int device]
        {
            get
            {
                return device == this.device;
            }
        }
    }

    /// <summary>
    /// The controller: replies to a tiny command set and holds its state in memory.
    /// </summary>
    public class PmacDeviceClass
    {
        private const string ErrorReply = "ERR003";    // reply to a command it does not know

        private readonly SortedDictionary<string, double> variables = new SortedDictionary<string, double>();
        private readonly double[] motors = new double[8];
        private readonly StringBuilder programs = new StringBuilder();
        private readonly byte[] dpr = new byte[16384];
        private readonly DownloadState downloading = new DownloadState();

        public event _IPmacDeviceEvents_UnsolicitedEventHandler Unsolicited;
        public event _IPmacDeviceEvents_ProgressEventHandler Progress;
        public event _IPmacDeviceEvents_MessageEventHandler Message;
        public event _IPmacDeviceEvents_ErrorEventHandler Error;
        public event _IPmacDeviceEvents_InterruptEventHandler Interrupt;

        public DownloadState Downloading
        {
            get
            {
                return downloading;
            }
        }

        //======================================================================
        //* Open, close and logging: device 0 is the one controller present.
        //========================================================================

        public void Open(int device, out bool success)
        {
            success = (device == 0);
        }

        public void Close(int device)
        {}

        public void SetCommandLogging(int device, bool on, string file, out bool success)
        {
            // No log is kept.
            success = true;
        }

        //======================================================================
        //* Commands
        //========================================================================

        public void GetResponseEx(int device, string command, bool addLinefeed, out string reply, out int status)
        {
            reply = Run(device, command.Trim()) ?? ErrorReply;
            status = 0;
        }

        public void GetControlResponseEx(int device, short question, out string reply, out int status)
        {
            reply = "";
            // Ctrl-P asks for the positions of the motors.
            if (question == 16)
            {
                string[] positions = new string[motors.Length];
                for (int i = 0; i < motors.Length; i++)
                {
                    positions[i] = motors[i].ToString(CultureInfo.InvariantCulture);
                }
                reply = string.Join(" ", positions);
            }
            status = 0;
        }

        /// <summary>
        /// Runs one command line; returns the reply, or null when the command is an error.
        /// </summary>
        private string Run(int device, string command)
        {
            double value;

            // I, M, P or Q variable: "P1=5" stores, "P1" replies the value.
            Match m = Regex.Match(command, @"^([IMPQ])(\d+)\s*(=\s*(.+))?$", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                string name = m.Groups[1].Value.ToUpperInvariant() + int.Parse(m.Groups[2].Value);
                if (!m.Groups[3].Success)
                {
                    variables.TryGetValue(name, out value);
                    return value.ToString(CultureInfo.InvariantCulture);
                }
                if (!double.TryParse(m.Groups[4].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    return null;
                }
                variables[name] = value;
                return "";
            }

            // "#n J=pos": motor n is at pos at once, so it reports in position.
            m = Regex.Match(command, @"^#\s*(\d+)\s*J\s*=\s*(\S+)$", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                int motor = int.Parse(m.Groups[1].Value);
                if (motor < 1 || motor > motors.Length ||
                    !double.TryParse(m.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    return null;
                }
                motors[motor - 1] = value;
                Interrupt?.Invoke(device, 1);
                return "";
            }

            // SEND"text" comes back as unsolicited text.
            m = Regex.Match(command, "^SEND\\s*\"(.*)\"$", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                Unsolicited?.Invoke(device, m.Groups[1].Value);
                return "";
            }
            return null;
        }

        //======================================================================
        //* Download and upload
        //========================================================================

        public void Download(int device, string file, bool saveToFlash, bool start, bool plc, bool kinematic, out bool success)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(file);
            }
            catch (Exception)
            {
                success = false;
                return;
            }

            success = true;
            downloading.device = device;
            bool inProgram = false;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                // Lines from OPEN PROG n or OPEN PLC n to CLOSE are program text; the rest are run.
                if (Regex.IsMatch(line, @"^OPEN\s+(PROG|PLC)\s*\d+$", RegexOptions.IgnoreCase))
                {
                    inProgram = true;
                }
                if (inProgram)
                {
                    programs.AppendLine(line);
                    inProgram = !line.Equals("CLOSE", StringComparison.OrdinalIgnoreCase);
                }
                else if (line.Length > 0 && Run(device, line) == null)
                {
                    success = false;
                    Error?.Invoke(device, file, 3, i + 1, ErrorReply + " in \"" + line + "\"");
                }
                Progress?.Invoke(device, (i + 1) * 100 / lines.Length);
            }
            Message?.Invoke(device, "Downloaded " + file, true);
            downloading.device = -1;
        }

        public void Upload(int device, DEVUPLOAD what, out string text, out int error)
        {
            string kinds = (what.ivar != 0 ? "I" : "") + (what.mvar != 0 ? "M" : "") +
                           (what.pvar != 0 ? "P" : "") + (what.qvar != 0 ? "Q" : "");
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, double> v in variables)
            {
                if (kinds.IndexOf(v.Key[0]) >= 0)
                {
                    sb.AppendLine(v.Key + "=" + v.Value.ToString(CultureInfo.InvariantCulture));
                }
            }
            if (what.motion != 0 || what.plc != 0)
            {
                sb.Append(programs);
            }
            text = sb.ToString();
            error = 0;
        }

        //======================================================================
        //* Dual-ported memory: byte addresses into the block it holds
        //========================================================================

        public void DPRGetShort(int device, int address, out short value, out bool success)
        {
            success = InBlock(address, 2);
            value = success ? BitConverter.ToInt16(dpr, address) : (short)0;
        }

        public void DPRSetShort(int device, int address, short value, out bool success)
        {
            success = Store(address, BitConverter.GetBytes(value));
        }

        public void DPRGetLong(int device, int address, out int value, out bool success)
        {
            success = InBlock(address, 4);
            value = success ? BitConverter.ToInt32(dpr, address) : 0;
        }

        public void DPRSetLong(int device, int address, int value, out bool success)
        {
            success = Store(address, BitConverter.GetBytes(value));
        }

        public void DPRGetFloat(int device, int address, out float value, out bool success)
        {
            success = InBlock(address, 4);
            value = success ? BitConverter.ToSingle(dpr, address) : 0f;
        }

        public void DPRSetFloat(int device, int address, float value, out bool success)
        {
            success = Store(address, BitConverter.GetBytes(value));
        }

        private bool InBlock(int address, int size)
        {
            return address >= 0 && address + size <= dpr.Length;
        }

        private bool Store(int address, byte[] bytes)
        {
            if (!InBlock(address, bytes.Length))
            {
                return false;
            }
            Array.Copy(bytes, 0, dpr, address, bytes.Length);
            return true;
        }
    }
}
