using System;
using System.Windows;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Win32;
using PCOMMSERVERLib;

namespace CSTargetWindow
{
    /// <summary>
    /// This class is used to control the PMAC using the PPmac.dll or Pcomm32.dll
    /// </summary>
    public partial class PMACSupport
    {
        /// <summary>
        /// Points to an object of PCOMMSERVERLib.PmacDeviceClass
        /// </summary>
        public static PCOMMSERVERLib.PmacDeviceClass Pmac = null;               // active pmac device

        /// <summary>
        /// All state here is static, so every instance and every caller share one device, one
        /// progress bar and one output function.
        /// </summary>
        public static int m_nDevice = 0;                    // active pmac device
        public static int m_nMotor = 0;                     // active motor
        public static int m_nServo = 0;                     // active servo

        public static int m_nDPRBase = 0;                   // DPR base
        public static int m_nDPRSize = 0;                   // DPR size

        public static bool m_bDeviceOpen = false;
        public static bool m_bDPRAvailable = false;
        public static bool m_bTurbo = false;

        public static bool m_USEnabled = false;             // is ultralite channel active
        public static int m_USPeriod = 0;                   // ultralite scantime in ms

        public static ProgressBar m_pbar = null;            // progress bar

        public delegate void OutputDirector(String str);
        public static OutputDirector SendToList = new OutputDirector(NullOutput);

        // unsolicited/message/error callbacks

        public static bool m_bShowOnMessageEvents = true;   // show message event callbacks

        public static bool m_PMACErrorOccured = false;    // error callback was entered

        /// <summary>
        /// Default constructor
        /// </summary>
        public PMACSupport()
		{
            // Constructing any instance resets the shared state, including the output function, so
            // a form that set its own output must set it again after this.
            SendToList = new OutputDirector(NullOutput);

            m_nDevice = 0;              // first device
            m_nMotor = 0;               // motor 1
            m_nServo = 0;               // servo 1
            m_nDPRBase = 0;
            m_nDPRSize = 0;

            // PPmac.dll
            m_bDeviceOpen = false;

            m_bDPRAvailable = false;
            m_bTurbo = false;
		}

        /// <summary>
        /// Destructor
        /// </summary>
        ~PMACSupport()
		{
            // PPmac.dll
            ClosePMACDevice();
		}

        /// <summary>
        /// Returns true if the PMACSupport object has been created and the PCOMMSERVERLib.PmacDeviceClass object exists
        /// </summary>
        public static bool IsAlive
        {
            get
            {
                // Both checks matter: Pmac can exist while no device has been opened, and the flag
                // can be left set when DeviceInit replaces Pmac with null after a failure.
                if (Pmac == null || m_bDeviceOpen == false) {
                    return false;
                }
                return true;
            }
            // Assignments are accepted and discarded; the value is always computed from Pmac and
            // m_bDeviceOpen.
            set {}
        }

        /// <summary>
        /// Turns on or off verbose behavior of MessageEventArgs in the PCOMMSERVERLib.PmacDeviceClass object
        /// </summary>
        public static bool ShowOnMessageEvents
        {
            get
            {
                return m_bShowOnMessageEvents;
            }
            set
            {
                m_bShowOnMessageEvents = value;
            }
        }

        /// <summary>
        /// Specifies the SendToList output function used to display incoming text strings that have been received from the PCOMMSERVERLib.PmacDeviceClass object
        /// </summary>
        /// <param name="func"></param>
        public static void SetOutputFunction(OutputDirector func)
        {
            // Passing null here makes every later callback and status message throw, since
            // SendToList is called without a null check.
            SendToList = func;
        }

        /// <summary>
        /// Specifies the progress bar to update when download operations are under way
        /// </summary>
        /// <param name="pbar"></param>
        public static void SetProgressBar(ProgressBar pbar)
        {
            m_pbar = pbar;
        }

        /// <summary>
        /// Unused output display function that does nothing
        /// </summary>
        /// <param name="str"></param>
        private static void NullOutput(String str)
        {}

        /// <summary>
        /// Create the PmacDevice object. This will be our interface to the PMAC.
        /// </summary>
        public static void DeviceInit() 
        {
            try
            {
                // This only creates the COM object; nothing in this method opens the device or
                // sets m_bDeviceOpen, so IsAlive stays false until OpenPMACDevice opens it.
                Pmac = new PCOMMSERVERLib.PmacDeviceClass();
                // Handlers are attached right after creation so messages raised during the open
                // are not lost.
                SetAllEvents();
                SendToList("Opening Motion Control Device.  Please wait...");
            }
            catch
            {
                // On failure Pmac is set back to null, so every other method in this class takes
                // its "not open" branch.
                Pmac = null;
                SendToList("ERROR: Failed to open the Motion Control Device (PMAC).");
            }
        }

        /// <summary>
        /// Attaches the callbacks below to the events of the PmacDevice object
        /// </summary>
        private static void SetAllEvents()
        {
            Pmac.Unsolicited += new _IPmacDeviceEvents_UnsolicitedEventHandler(OnUnsolicited);
            Pmac.Progress += new _IPmacDeviceEvents_ProgressEventHandler(OnProgress);
            Pmac.Message += new _IPmacDeviceEvents_MessageEventHandler(OnMessage);
            Pmac.Error += new _IPmacDeviceEvents_ErrorEventHandler(OnError);
            Pmac.Interrupt += new _IPmacDeviceEvents_InterruptEventHandler(OnInterrupt);
        }

        /// <summary>
        /// Called back by the PmacDevice object when a spontaneous message is received
        /// </summary>
        /// <param name="device"></param>
        /// <param name="Text"></param>
        private static void OnUnsolicited(int device, string Text)
        {
            SendToList(Text);
        }

        /// <summary>
        /// Called back by the PmacDevice object during download to update a progress bar
        /// </summary>
        /// <param name="device"></param>
        /// <param name="percent"></param>
        private static void OnProgress(int device, int percent)
        {
            // The bar is assigned directly; the caller must keep percent within the bar's Minimum
            // and Maximum, or the assignment throws.
            if (m_pbar != null)
                m_pbar.Value = percent;
        }

        /// <summary>
        /// Called back by the PmacDevice object when a legacy (non-event) message is generated
        /// </summary>
        /// <param name="device"></param>
        /// <param name="Text"></param>
        /// <param name="linefeed"></param>
        private static void OnMessage(int device, string Text, bool linefeed)
        {
            if (ShowOnMessageEvents)
                SendToList("OnMessage: " + Text);
        }

        /// <summary>
        /// Called back by the PmacDevice object when an error message is generated
        /// </summary>
        /// <param name="device"></param>
        /// <param name="filename"></param>
        /// <param name="errorNumber"></param>
        /// <param name="lineNumber"></param>
        /// <param name="msg"></param>
        private static void OnError(int device, string filename, int errorNumber, int lineNumber, string msg)
        {
            // Only the flag is set and it is never cleared here; a caller wanting to detect a new
            // error must reset it before the operation.
            m_PMACErrorOccured = true;
        }

        /// <summary>
        /// Called back by the PmacDevice object when an interrupt message is generated
        /// </summary>
        /// <param name="device"></param>
        /// <param name="interruptLevel"></param>
        private static void OnInterrupt(int device, int interruptLevel)
        {
            String sout = "";
            // Each case is a single bit value; a value with several bits set, such as 3 or 12,
            // matches no case and is reported as spurious.
            switch(interruptLevel)
            {
                case 1:
                    sout = "** Interrupt-> In Position **";
                    break;
                case 2:
                    sout = "** Interrupt-> Buffer Request **";
                    break;
                case 4:
                    sout = "** Interrupt-> Warning Following Error **";
                    break;
                case 8:
                    sout = "** Interrupt-> Fatal Following Error **";
                    break;
                case 16:
                    sout = "** Interrupt-> Host Request **";
                    break;
                case 32:
                    sout = "** Interrupt-> IR5 **";
                    break;
                case 64:
                    sout = "** Interrupt-> IR6 **";
                    break;
                case 128:
                    sout = "** Interrupt-> IR7 **";
                    break;
                default:
                    sout = "** Interrupt-> Spurious **";
                    break;
            }
            SendToList(sout);
        }

        //======================================================================
        //* METHOD         : OpenPMACDevice()
        //* DESCRIPTION    : Opens the device identified by m_nDevice.
        //* PARAMETERS     : None.
        //* EFFECTS        : Opens communications to the pmac hardware.
        //* RETURN VALUE   : An integer value indicating the result of the open.
        //========================================================================
        /// <summary>
        /// This function opens the device identified by <i>m_nDevice</i>.
        /// </summary>
        /// <remarks> DeviceInit must have created the PmacDevice object
        /// first. ClosePMACDevice releases what the open takes.
        /// </remarks>
        /// <returns> 
        /// <list type="bullet">
        ///     <item>
        ///         <term>Success - </term>
        ///         <description>1</description>
        ///     </item><item>
        ///         <term>Failure - </term>
        ///         <description>0</description>
        ///     </item>
        /// </list>
        /// </returns>
        public static int OpenPMACDevice() 
        {
            bool bSucceeded;
            int nRetVal = 0;

            if (Pmac != null)
            {
                Pmac.Open(m_nDevice, out bSucceeded);
                m_bDeviceOpen = bSucceeded;

                if (m_bDeviceOpen == true)
                {
                    SendToList("Motion Control Device " + m_nDevice + " is open.");
                    nRetVal = 1;
                }
                else
                {
                    SendToList("ERROR: Motion Control Device " + m_nDevice + " did not open.");
                }
            }

            return (nRetVal);
        }

        //======================================================================
        //* METHOD         : ClosePMACDevice()
        //* DESCRIPTION    : Closes the device identified by m_nDevice.
        //* PARAMETERS     : None.
        //* EFFECTS        : Closes communications to the pmac hardware.
        //* RETURN VALUE   : An integer value indicating the result of the close.
        //========================================================================
        /// <summary>
        /// This function closes the device identified by <i>m_nDevice</i>.
        /// </summary>
        /// <remarks> This function must be called before the application
        /// terminates. Resources that are consumed when the device is opened
        /// are released.
        /// </remarks>
        /// <returns> 
        /// <list type="bullet">
        ///     <item>
        ///         <term>Success - </term>
        ///         <description>1</description>
        ///     </item><item>
        ///         <term>Failure - </term>
        ///         <description>0</description>
        ///     </item>
        /// </list>
        /// </returns>
        public static int ClosePMACDevice() 
        {
            bool bSucceeded;
            int nRetVal = 0;

            // Without an open device nothing is touched and 0 is returned, so calling this twice
            // is harmless.
            if (m_bDeviceOpen == true && Pmac != null)
            {
                // close ascii command logging
                Pmac.SetCommandLogging(m_nDevice, false, "c:/temp/1.txt", out bSucceeded);

                // close the device
                Pmac.Close(m_nDevice);

                m_bDeviceOpen = false;
                // m_nDevice goes back to 0, so the next open starts from the first device unless
                // the caller picks another.
                m_nDevice = 0;
                m_bDPRAvailable = false;
                m_nDPRBase = 0;
                m_nDPRSize = 0;

                nRetVal = 1;
           }           

            return (nRetVal);
        }

        //======================================================================
        //* METHOD         : DownloadFile(filename)
        //* DESCRIPTION    : Asks Pmac to download file 'filename'
        //* PARAMETERS     : filename.
        //* EFFECTS        : Calls Download method of the PmacDevice class.
        //* RETURN VALUE   : false if error.
        //========================================================================
        /// <summary>
        /// Downloads the specified file. Any previous settings are overwritten. PLCs and macros are downloaded.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool DownloadFile(string filename)
        {
            bool bSaveToFlash = true;    // Specifies whether loaded values are saved to flash memory
            bool bStart = true;         // To start the motor, if applicable
            bool bPLC = true;           // Indicates if PLCs are downloaded
            bool bKinematic = true;     // Indicates if Motion prog buffers are downloaded
            bool bSucceeded = false;    // Indicates if command has succeeded
            bool bRet;

            if (Pmac != null)
            {
                // first arg is the device, second is the file name, 3rd-6th are booleans indicating if certain steps should be taken. SaveToFlash = set I13, Start = start servo, PLC = set I18, Kinematic = set motion program buffers
                Pmac.Download(m_nDevice, filename, bSaveToFlash, bStart, bPLC, bKinematic, out bSucceeded);               
                // Download may return before the transfer ends; this loop polls until the device
                // reports it is no longer downloading.
                do
                {
                    // Sleep(0) only yields the time slice, so the loop keeps a core busy, and on
                    // the UI thread the form does not repaint during the download.
                    Thread.Sleep(0);
                    bRet = Pmac.Downloading[m_nDevice];
                }
                while (bRet == true);
            }

            // This is the result reported by the Download call itself, not the state after the
            // polling loop ends.
            return bSucceeded;
        }

        /// <summary>
        /// Request to the PMAC to upload all user-resident entities to a file
        /// </summary>
        /// <param name="uploaddata"></param>
        /// <returns></returns>
        public static int UploadAll(out string uploaddata)
        {
            int error;
            // Each field is a 0/1 flag selecting one kind of entity to include in the upload; here
            // I, M variables, motion programs and PLCs.
            DEVUPLOAD dev_upload = default(DEVUPLOAD);
            dev_upload.comp_tables = 0;
            dev_upload.coord_sys = 0;
            dev_upload.important_register = 0;
            dev_upload.ivar = 1;
            dev_upload.macro = 0;
            dev_upload.motion = 1;
            dev_upload.mvar = 1;
            dev_upload.option_16 = 0;
            dev_upload.option_16e = 0;
            dev_upload.plc = 1;
            dev_upload.plcc = 0;
            dev_upload.pvar = 0;
            dev_upload.qvar = 0;
            dev_upload.racro_ring_order = 0;
            dev_upload.single_backup = 0;
            dev_upload.user_backup = 0;

            // Unlike the other methods, this has no null check on Pmac and throws if DeviceInit
            // failed or was never called.
            Pmac.Upload(m_nDevice, dev_upload, out uploaddata, out error);
            return error;
        }

        public static int UploadPLCs(out string uploaddata)
        {
            int error;
            DEVUPLOAD dev_upload = default(DEVUPLOAD);
            dev_upload.comp_tables = 0;
            dev_upload.coord_sys = 0;
            dev_upload.important_register = 0;
            dev_upload.ivar = 0;
            dev_upload.macro = 0;
            // Motion program buffers are uploaded along with PLCs, so the output holds more than
            // PLCs alone.
            dev_upload.motion = 1;  // needed
            dev_upload.mvar = 0;
            dev_upload.option_16 = 0;
            dev_upload.option_16e = 0;
            dev_upload.plc = 1;     // needed
            dev_upload.plcc = 0;
            dev_upload.pvar = 0;
            dev_upload.qvar = 0;
            dev_upload.racro_ring_order = 0;
            dev_upload.single_backup = 0;
            dev_upload.user_backup = 0;

            // Same as UploadAll: no null check on Pmac, so this throws when no device object
            // exists.
            Pmac.Upload(m_nDevice, dev_upload, out uploaddata, out error);
            return error;
        }

        //======================================================================
        //    PCOMM method: GetResponse(device, cmd)
        //======================================================================
        //* METHOD         : GetResponse(device, cmd)
        //* DESCRIPTION    : Sends 'cmd' to Pmac and get back the reponse.
        //*                  'cmd' is a Pmac Ascii language command that
        //*                  may request a variable, axis position, assign 
        //*                  motor position, etc.
        //* PARAMETERS     : 
        //*    [in]device        - device
        //*    [in]cmd	          - Pmac Ascii Command
        //*    [in]response      - response from Pmac
        //* EFFECTS        : Asks Pmac to perform as command and provide response
        //* RETURN VALUE   : string.
        //========================================================================
        /// <summary>
        /// This method returns the value that was obtained when
        /// the <i>cmd</i> was sent to the PMAC. 
        /// </summary>
        /// <remarks>
        /// The <i>cmd</i> can be any command that would ordinarily be entered via
        /// the terminal. The command will result in a datum being
        /// fetched, a computation being performed, or a processing
        /// setting being changed. (See Pmac Language Reference
        /// Manual).
        /// </remarks>
        /// <param name="cmd"> 
        /// Command to Pmac
        /// </param>
        /// <param name="response"> 
        /// String containing the response.
        /// </param>
        /// <returns> 
        /// <list type="bullet">
        ///     <item>
        ///         <term>Success - </term><description>0</description>
        ///     </item>
        ///     <item>
        ///         <term>Failure - </term><description>-1</description>
        ///     </item>
        /// </list>
        /// In the case of response to an error, the return value will be 0 as
        /// the command will be executed. Thus, an unsuccessful response will
        /// not be linked to a non-zero return value of this function.
        /// </returns>
        public static int GetResponse(string cmd, out string response)
        {
            int nRetVal = 0;

            if (Pmac != null)
            {
                // nRetVal is filled by the library; an error reply from the controller is still
                // returned in response rather than as a failure code.
                Pmac.GetResponseEx(m_nDevice, cmd, false, out response, out nRetVal);
            }
            else
            {
                // With no device object the method fails with -1.
                response = "Device not opened.";
                nRetVal = -1;
            }

            return  (nRetVal);			
        }

        //======================================================================
        //    PCOMM method: GetControlResponseEx(device, question, response);
        //======================================================================
        //* METHOD         : GetControlResponseEx(device, question, response)
        //* DESCRIPTION    : Gets control response.
        //* PARAMETERS     : 
        //*    [in]device       - device
        //*    [in]question     - 
        //*    [out]response    - response
        //* EFFECTS        : 
        //* RETURN VALUE   : int.
        //========================================================================
        /// <summary>
        /// Asks Pmac to report on its data reply, PROMPT or CR response and receives a string back
        /// </summary>
        /// <param name="question"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static int GetControlResponse( short question, out string response) 
        {        
            int lret = 0;
            if (Pmac != null)
            {
                Pmac.GetControlResponseEx(m_nDevice, question, out response, out lret);
                return (lret);
            }
            else
            {
                response = "";
                // With no device object this returns 0 and an empty string.
                return (lret);
            }
        }

        //======================================================================
        //    PCOMM method: DPRGetShort(device, address, value, succeeded)
        //======================================================================
        //* METHOD         : DPRGetShort(device, address, value, succeeded)
        //* DESCRIPTION    : Gets a short of data from dual ported ram.
        //* PARAMETERS     : 
        //*    [in]device   - device
        //*    [in]address  - in bytes (should be divisible by 2)
        //*    [in]value    - returned value
        //*    [out]succeeded - success status
        //* EFFECTS        : 
        //* RETURN VALUE   : int.
        //========================================================================
        /// <summary>
        /// Uses the direct Dual Ported RAM interface to read a signed 16-bit short value from the PMAC.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="iVal"></param>
        /// <param name="success"></param>
        /// <returns></returns>
        public static int DPRGetShort(int address, out int iVal, out bool success) 
        {
            if (Pmac != null)
            {
                short val;
                // Address is in bytes.
                Pmac.DPRGetShort(m_nDevice, address, out val, out success);
                // The signed 16-bit value widens to int, so a stored 0xFFFF reads as -1, not
                // 65535.
                iVal = val;
            }
            else
            {
                success = false;
                iVal = 0;
            }
	        // The value is returned and also given through iVal; both are equal, and 0 when there
	        // is no device object.
	        return iVal; 
        }

        public static void DPRSetShort(int address, int newval, out bool success)
        {
            if (Pmac != null)
            {
                // The cast keeps only the low 16 bits, so 70000 is written as 4464 and 40000 as
                // -25536.
                Pmac.DPRSetShort(m_nDevice, address, (short)newval, out success);
            }
            else
            {
                success = false;
            }
        }

        //======================================================================
        //    PCOMM method: DPRGetLong(device, address, value, succeeded)
        //======================================================================
        //* METHOD         : DPRGetLong(device, address, value, succeeded)
        //* DESCRIPTION    : Gets a long of data from dual ported ram.
        //* PARAMETERS     : 
        //*    [in]device       - device
        //*    [in]address      - byte address (should be divisible by 4)
        //*    [in]value        - returned value
        //*    [out]succeeded   - success status
        //* EFFECTS        : 
        //* RETURN VALUE   : int.
        //========================================================================
        /// <summary>
        /// Uses the direct Dual Ported RAM interface to read a signed 32-bit integer value from the PMAC.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="iVal"></param>
        /// <param name="success"></param>
        /// <returns></returns>
        public static int DPRGetLong(int address, out int iVal, out bool success)
        {
            if (Pmac != null)
            {
                Pmac.DPRGetLong(m_nDevice, address, out iVal, out success);
            }
            else
            {
                success = false;
                iVal = 0;
            }
            return iVal;
        }

        public static void DPRSetLong(int address, int newval, out bool success)
        {
            if (Pmac != null)
            {
                Pmac.DPRSetLong(m_nDevice, address, newval, out success);
            }
            else
            {
                success = false;
            }
        }

        //======================================================================
        //    PCOMM method: DPRGetFloat(device, address, value, succeeded)
        //======================================================================
        //* METHOD         : DPRGetFloat(device, address, value, succeeded)
        //* DESCRIPTION    : Gets a float of data from dual ported ram.
        //* PARAMETERS     : 
        //*    [in]device       - device
        //*    [in]address      - byte address (should be divisible by 4)
        //*    [in]value        - returned value
        //*    [out]succeeded   - success status
        //* EFFECTS        : 
        //* RETURN VALUE   : double.
        //========================================================================
        /// <summary>
        /// Uses the direct Dual Ported RAM interface to read a 32-bit floating point value from the PMAC and converts it to a double.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="dVal"></param>
        /// <param name="success"></param>
        /// <returns></returns>
        public static double DPRGetFloat(int address, out double dVal, out bool success)
        {
            if (Pmac != null)
            {
                float val;
                Pmac.DPRGetFloat(m_nDevice, address, out val, out success);
                // Widening float to double is exact, but the value keeps only float precision, so
                // 0.1 reads back as about 0.100000001490116.
                dVal = val;
            }
            else
            {
                success = false;
                dVal = 0;
            }
            return dVal;
        }

        public static void DPRSetFloat(int address, double newval, out bool success)
        {
            if (Pmac != null)
            {
                // The cast rounds to the nearest float, so a double stored and read back may
                // differ, as 0.1 does.
                Pmac.DPRSetFloat(m_nDevice, address, (float)newval, out success);
            }
            else
            {
                success = false;
            }
        }
    }
}
