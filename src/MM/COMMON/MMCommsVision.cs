/*
 * Drives an external capture-window program through a command stub. Each operation starts a new
 * hidden process whose command line names the window with -id and adds the options to change. Open
 * builds the id from the input number and the child marker and stores it in _id. It therefore has
 * to run before the window, OSD, zoom and audio updates and before Close, because they all send
 * that id. GetZoomString turns percentage zoom edges into a pixel crop, reading the source size
 * from the DirectShow capture device through GetSourceWidthAndHeight. Play, Pause and several
 * update methods send nothing and return ERROR_UNEXPECTED.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using MultiMedia;
using MM.SDK;

namespace MM.COMMON
{
    /// <summary>
    /// Each instance controls one capture window, identified to the stub only by the id string in
    /// _id, since every command runs in its own short-lived process.
    /// </summary>
    internal class MMCommsVision : MMComms
    {

        /// <summary>
        /// Every command runs this fixed executable path; the arguments passed to Load carry the
        /// options.
        /// </summary>
        private static readonly string _cmdStub = @"c:\Program Files (x86)\Vision\rgbxcmd.com";

        /// <summary>
        /// Replaced by a new MMProcess for each command, so it holds only the most recent one.
        /// </summary>
        private MMProcess _process = null;

        /// <summary>
        /// Null until Open runs; string.Format writes null as empty, so commands sent before Open
        /// carry an empty -id= value.
        /// </summary>
        private string _id = null;

        /// <summary>
        /// Input number parsed from the open arguments; it also forms the thousands part of _id.
        /// </summary>
        private int _input = 1;

        private IntPtr GetHWND()
        {

            // Returns the fixed value 1 rather than looking up a window, so Alive always hands
            // callers a non-zero handle.
            return (IntPtr)1;
        }
        /************************************************
        /// Alive()
        /// 
        /// In:
        /// 
        /// Out:
        ///
        /// Notes: the task is always reported as running 
        /// 
         /* **********************************************/
        public override IntPtr Alive()
        {
            return GetHWND();
        }

        /************************************************
        /// Open()
        /// 
        /// In:
        /// 
        /// Out:
        ///
        /// Notes: Open the capture window through the command stub
         /* **********************************************/
        public override mmStatus Open(MMParameters parms)
        {
            mmStatus status = mmStatus.SUCCESS;

       
            // Int32.Parse throws a FormatException if the arguments are not a plain integer, and
            // the exception leaves Open.
            _input = Int32.Parse(parms.Open.Arguments);
            // For example, input 2 with child marker 5 gives id "2005"; ids stay distinct per
            // input and marker as long as the marker stays within 0 to 999.
            _id = (_input * 1000 + parms.ChildMarker).ToString();
            _process = new MMProcess(true, System.Diagnostics.ProcessWindowStyle.Hidden, true);

            String cmdLine = string.Format("-id={0}", _id);

            cmdLine +=     string.Format( " -Input={0}", _input);
            cmdLine +=     string.Format( " -AudioEnable={0}", parms.AudioEnabled);  
            // The four edges go in the order top, left, right, bottom; UpdateWindow sends them in
            // the same order.
            cmdLine +=     string.Format( " -Window={0},{1},{2},{3}", parms.Window.WindowParms.Placement.Top, parms.Window.WindowParms.Placement.Left, parms.Window.WindowParms.Placement.Right, parms.Window.WindowParms.Placement.Bottom);
 
            // Adds the crop option from GetZoomString, so a window opened with a zoom already set
            // starts cropped.
            cmdLine +=      string.Format( " {0}", GetZoomString(parms));
            cmdLine +=      " -ShowMenuBar=0";
            cmdLine +=      " -WindowStyle=NoBorderOrTitleBar";
            cmdLine +=      " -CaptureFormat=Automatic";
            cmdLine +=      " -TransferData=DirectToGraphicsCard";
            cmdLine +=      " -Scaling=Fast";
 
            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Blue, cmdLine);

            // If the stub cannot be started, Open stops here with ERR_PROCESS and does not wait.
            if (!_process.Load(cmdLine, _cmdStub, false)) return mmStatus.ERR_PROCESS;

            // The wait, of up to 5000 ms, returns a value that is cast straight to mmStatus, so
            // the caller sees that value as the open status.
            status = (mmStatus)_process.WaitForExit(5000);          
                  

            return status;
        }
        /************************************************
        /// Play()
        /// 
        /// In:
        /// 
        /// Out:
        ///
        /// Notes: unsupported 
         /* **********************************************/
        public override mmStatus Play(MMParameters parms)
        {
            return mmStatus.ERROR_UNEXPECTED;
        }
        /************************************************
        /// Pause()
        /// 
        /// In:
        /// 
        /// Out:
        ///
        /// Notes: unsupported
         /* **********************************************/
        public override mmStatus Pause(MMParameters parms)
        {
             return mmStatus.ERROR_UNEXPECTED;
        }
        /************************************************
        /// Close()
        /// 
        /// In:
        /// 
        /// Out:
        ///
        /// Notes: Close the capture window.
        /// 
         /* **********************************************/
        public override mmStatus Close(MMParameters parms)
        {
            // Close does not wait for the stub and reports SUCCESS whether or not Load started it.
            _process = new MMProcess(true, System.Diagnostics.ProcessWindowStyle.Hidden, true);
            String cmdLine = string.Format("-id={0}", _id);
            cmdLine += " -Close";

            _process.Load(cmdLine, _cmdStub, false);
         
            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Blue, cmdLine);

            return mmStatus.SUCCESS;
        }

        /// <summary>
        /// Nothing is held across calls apart from the id and the last process, so there is nothing
        /// to release here.
        /// </summary>
        public override mmStatus Release()
        {
 
            return mmStatus.SUCCESS;
        }
        /************************************************
        /// UpdateWindow()
        /// 
        /// In:
        /// 
        /// Out:
        ///
        /// Notes: update the window placement, top-most flag and show state
        /// 
         /* **********************************************/
        public override mmStatus UpdateWindow(MMParameters parms, bool bfirstChild)
        {
         


            _process = new MMProcess(true, System.Diagnostics.ProcessWindowStyle.Hidden, true);

            String cmdLine = string.Format("-id={0}", _id);

             cmdLine +=     string.Format( " -Window={0},{1},{2},{3}", parms.Window.WindowParms.Placement.Top, parms.Window.WindowParms.Placement.Left, parms.Window.WindowParms.Placement.Right, parms.Window.WindowParms.Placement.Bottom);

            // A hidden window gets only the hide state; the top-most flag is sent only when the
            // window is shown in some form.
            if (parms.Window.WindowParms.ShowState == SHOWSTATE.HIDE)
            {
                cmdLine += " -ShowState=Hide";
            }
            else
            {

                if (parms.Window.WindowParms.TopMost) cmdLine += " -AlwaysOnTop=1";
                else cmdLine += " -AlwaysOnTop=0";

                switch (parms.Window.WindowParms.ShowState)
                {
                    case SHOWSTATE.MAXIMIZE: cmdLine += " -ShowState=Maximised"; break;
                    case SHOWSTATE.MINIMIZE: cmdLine += " -ShowState=Minimised"; break;
                    case SHOWSTATE.RESTORE: cmdLine += " -ShowState=Restored"; break;
                    // Any other show state, including a plain show, maps to Show.
                    default: cmdLine += " -ShowState=Show"; break;
                }
            }
            _process.Load(cmdLine, _cmdStub, false);


            // The 3000 ms wait result is ignored, and the method reports SUCCESS even on a timeout
            // or a failed Load.
            _process.WaitForExit(3000);


            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Blue, cmdLine);


            return mmStatus.SUCCESS;
        }
        /************************************************
        /// UpdateOpen()
        /// 
        /// In:
        /// 
        /// Out:
        ///
        /// Notes: unsupported 
         /* **********************************************/
        public override mmStatus UpdateOpen(MMParameters parms)
        {
         
            return mmStatus.ERROR_UNEXPECTED;
        }
        /************************************************
        /// UpdateDewarp()
        /// 
        /// In:
        /// 
        /// Out:
        ///
        /// Notes: unsupported 
         /* **********************************************/
        public override mmStatus UpdateDewarp(MMParameters parms)
        {
          
                return mmStatus.ERROR_UNEXPECTED;
        }
        /************************************************
        /// UpdateTitleText()
        /// 
        /// In:
        /// 
        /// Out:
        ///
        /// Notes: unsupported 
         /* **********************************************/
        public override mmStatus UpdateTitleText(String text)
        {

            return mmStatus.ERROR_UNEXPECTED;
        }

        public override mmStatus UpdateOSDText(String text)
        {

            String cmdLine = string.Format("-id={0}", _id);
            _process = new MMProcess(true, System.Diagnostics.ProcessWindowStyle.Hidden, true);


            // Null or empty text turns the overlay off instead of sending an empty string.
            if (String.IsNullOrEmpty(text))
            {
                cmdLine += " -OSDType=Disabled";
            }
            else
            {
                cmdLine += " -OSDType=SimpleText";
                // Double quotes in the text become single quotes, so the text cannot close the
                // quoted argument early and spill into further options.
                cmdLine += string.Format(" -OSDText=\"{0}\"", text.Replace("\"", "'"));
                cmdLine += " -OSDScaling=ScaleWithWindow";
                cmdLine += " -OSDFontName=Arial";
                cmdLine += " -OSDFontSize=15";
                cmdLine += " -OSDFontStyle=Regular";
                // WhiteSmoke gives 245,245,245 and Black gives 0,0,0, so the overlay is light text
                // on an opaque black box.
                cmdLine += string.Format(" -OSDFontColour={0},{1},{2}", Color.WhiteSmoke.R, Color.WhiteSmoke.G, Color.WhiteSmoke.B);
                cmdLine += " -OSDBackground=Opaque";
                cmdLine += string.Format(" -OSDBackgroundColour={0},{1},{2}", Color.Black.R, Color.Black.G, Color.Black.B);
                cmdLine += " -OSDTextWrap=Off";
                cmdLine += " -OSDHorizontalAlignment=Left";
                cmdLine += " -OSDVerticalAlignment=Top";
                cmdLine += " -OSDMargins=0,0,0,0";

            }
            _process.Load(cmdLine, _cmdStub, false);

          
            _process.WaitForExit(3000);

            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Blue, cmdLine);

            return mmStatus.SUCCESS;
        }
        /************************************************
        /// UpdateSource()
        /// 
        /// In:
        /// 
        /// Out:
        ///
        /// Notes: unsupported 
        /// 
         /* **********************************************/
        public override mmStatus UpdateSource(MMParameters parms)
        {
             return mmStatus.ERROR_UNEXPECTED;
  
        }


    public override mmStatus UpdateZoom(MMParameters parms)
        {

            // The trailing space separates the id from the crop option returned by GetZoomString.
            String cmdLine = string.Format("-id={0} ", _id) + GetZoomString(parms);

            _process = new MMProcess(true, System.Diagnostics.ProcessWindowStyle.Hidden, true);
            _process.Load(cmdLine, _cmdStub, false);

            _process.WaitForExit(3000);

            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Blue, cmdLine);

            return mmStatus.SUCCESS;
        }

        public string GetZoomString(MMParameters parms)
        {
            string cmdLine;

            // Edges of 0, 0, 100, 100 mean the full frame, so cropping is turned off without
            // querying the device.
            if ((parms.Zoom.ZoomParms.Bottom == 100) && (parms.Zoom.ZoomParms.Top == 0) && (parms.Zoom.ZoomParms.Left == 0) && (parms.Zoom.ZoomParms.Right == 100))
            {
                cmdLine = "-Cropping=0";
            }
            else
            {
                double perc;

                int swidth = 0;
                int sheight = 0;


                // URLSecondary is used as the device's friendly name; if no matching device
                // reports a video size, cropping is turned off rather than guessed.
                if (GetSourceWidthAndHeight(parms.Open.URLSecondary, ref swidth, ref sheight))
                {
                    // Each edge becomes the fraction v/100, capped at 1.0. For example, Top = 25
                    // gives 0.25. With a 1080-line source this gives (int)(0.25 * 1080.5) = 270.
                    perc = parms.Zoom.ZoomParms.Top / 100.0;
                    // Only values above 100 are capped; values below 0 pass through unchanged.
                    if (perc > 1.0) perc = 1.0;

                    int src_top = (int)(perc * (sheight + 0.5));

                    perc = parms.Zoom.ZoomParms.Left / 100.0;
                    if (perc > 1.0) perc = 1.0;
                    int src_left = (int)(perc * (swidth + 0.5));


                    perc = parms.Zoom.ZoomParms.Bottom / 100.0;
                    if (perc > 1.0) perc = 1.0;
                    int src_bottom = (int)(perc * (sheight + 0.5));


                    perc = parms.Zoom.ZoomParms.Right / 100.0;
                    if (perc > 1.0) perc = 1.0;
                    int src_right = (int) (perc * (swidth + 0.5));

                    // The option carries top, left, width and height. For example, a 1920x1080
                    // source with Top 25, Left 10, Bottom 75 and Right 60 gives 270, 192, then
                    // 1152 - 192 = 960 and 810 - 270 = 540.
                    cmdLine = string.Format("-Cropping=1,{0},{1},{2},{3}", src_top, src_left, src_right - src_left, src_bottom - src_top);
                }
                else
                    cmdLine = "-Cropping=0";
            }
            return cmdLine;
        }



        /************************************************
         /// UpdateAudio()
         ///
         /// In:
         ///
         /// Out:
         ///
         /// Notes: Enable/Disable the Audio Stream
         ///
          /* **********************************************/
        public override mmStatus UpdateAudio(MMParameters parms)
        {


            String cmdLine = string.Format("-id={0}", _id);
            _process = new MMProcess(true, System.Diagnostics.ProcessWindowStyle.Hidden, true);

            // Only the audio flag is sent along with the id.
            cmdLine += string.Format(" -AudioEnable={0}", parms.AudioEnabled);
            _process.Load(cmdLine, _cmdStub, false);


            _process.WaitForExit(3000);

            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Blue, cmdLine);

            return mmStatus.SUCCESS;
        }


        public override mmStatus ProcessExitEvent(System.EventHandler handler)
        {

            // No handler is stored, so callers get no exit notification from this class.
            return mmStatus.ERROR_UNEXPECTED;
        }


        private bool GetSourceWidthAndHeight(String devName, ref int width, ref int height)
        {
            // Declared outside the try so the finally block can free a format block left behind by
            // an exception.
            IntPtr addr = System.IntPtr.Zero;
            bool result = false;
            try
            {
                // The device is found by its friendly name among the video capture devices; the
                // first of its pins that reports a video format gives the size.
                MMDirectShow.ICreateDevEnum devEnum = (MMDirectShow.ICreateDevEnum)Activator.CreateInstance(
                    Type.GetTypeFromCLSID(MMDirectShow.CLSID_SystemDeviceEnum));
                Guid category = MMDirectShow.CLSID_VideoInputDeviceCategory;
                System.Runtime.InteropServices.ComTypes.IEnumMoniker monikers;
                // A non-zero HRESULT or a null enumerator, as when no video capture device is
                // present, ends the lookup with false.
                if (devEnum.CreateClassEnumerator(ref category, out monikers, 0) != 0 || monikers == null) return false;

                System.Runtime.InteropServices.ComTypes.IMoniker[] moniker = new System.Runtime.InteropServices.ComTypes.IMoniker[1];
                // Both loops test result, so the search ends at the first pin of the first
                // matching device that yields a video format.
                while (!result && monikers.Next(1, moniker, IntPtr.Zero) == 0)
                {
                    Guid bagId = typeof(MMDirectShow.IPropertyBag).GUID;
                    object bag, name, filter;
                    moniker[0].BindToStorage(null, null, ref bagId, out bag);
                    ((MMDirectShow.IPropertyBag)bag).Read("FriendlyName", out name, IntPtr.Zero);
                    // The name must match exactly, case included; devices with other names are
                    // skipped.
                    if ((name as String) != devName) continue;

                    Guid filterId = typeof(MMDirectShow.IBaseFilter).GUID;
                    moniker[0].BindToObject(null, null, ref filterId, out filter);
                    MMDirectShow.IEnumPins pins;
                    ((MMDirectShow.IBaseFilter)filter).EnumPins(out pins);
                    object[] pin = new object[1];
                    while (!result && pins.Next(1, pin, IntPtr.Zero) == 0)
                    {
                        MMDirectShow.IAMStreamConfig config = pin[0] as MMDirectShow.IAMStreamConfig;
                        // Pins without stream configuration, or whose current format cannot be
                        // read, are skipped.
                        if (config == null || config.GetFormat(out addr) != 0) continue;

                        MMDirectShow.AM_MEDIA_TYPE mediaType = (MMDirectShow.AM_MEDIA_TYPE)Marshal.PtrToStructure(addr, typeof(MMDirectShow.AM_MEDIA_TYPE));
                        if (mediaType.formattype == MMDirectShow.FORMAT_VideoInfo && mediaType.pbFormat != IntPtr.Zero)
                        {
                            width = Marshal.ReadInt32(mediaType.pbFormat, MMDirectShow.VIDEOINFO_WIDTH_OFFSET);
                            // Math.Abs is applied because a video header may store a negative
                            // height for a top-down image.
                            height = Math.Abs(Marshal.ReadInt32(mediaType.pbFormat, MMDirectShow.VIDEOINFO_HEIGHT_OFFSET));
                            result = true;
                        }
                        // Both the format block inside the media type and the media type block
                        // itself are freed; addr is then cleared so the finally block does not
                        // free it twice.
                        if (mediaType.pbFormat != IntPtr.Zero) Marshal.FreeCoTaskMem(mediaType.pbFormat);
                        Marshal.FreeCoTaskMem(addr);
                        addr = IntPtr.Zero;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Exceptions above are swallowed, so the method returns false unless a size was
                // already read; this frees a format block that an exception left pending.
                if (addr != System.IntPtr.Zero) Marshal.FreeCoTaskMem(addr);
            }

            return result;
        }
    }

   
}
