/*
 * Reaches the same MaxIm camera object through the MSScriptControl scripting engine instead of
 * reflection. open_COM creates the COM object and a VBScript engine, registers the object under
 * the name COM, and loads twelve small VBScript functions that read or set its properties and call
 * its methods. Each camera member then runs one of those functions by name with an argument array.
 * Until open_COM succeeds COM is null, so the camera members return false or 0 or do nothing.
 * close_COM or the finalizer releases both objects.
 */
using System;

namespace mivoTro
{
    // This class is test code to use VBS for
    // handling hardware.
    public class useCOM
    {

#region variables

        /// <summary>
        /// Registered in the script engine as COM; null means the wrapper is closed.
        /// </summary>
        private object COM;
        private MSScriptControl.ScriptControl VBS;
        /// <summary>
        /// Cached link state, updated only by the connect getter and setter; both expose overloads
        /// also require it to be true.
        /// </summary>
        private bool Connected;
        /// <summary>
        /// Each of these constants is the name of a VBScript function defined in init and passed to
        /// VBS.Run.
        /// </summary>
        private const string READY = "connect";
        private const string LINK = "doconnect";
        private const string EXPOSE = "expose";
        private const string ImageReady = "ImageReady";
        private const string XYBinning = "XYBinning";
        private const string BinX = "BinX";
        private const string BinY = "BinY";
        private const string BinXset = "BinXset";
        private const string BinYset = "BinYset";
        private const string EXPOSE2 = "expose2";
        private const string Quit = "Quit";
        //
        private string progID = "MaxIm.CCDCamera";
        /// <summary>
        /// These names are spliced into the script text, so the scripts call the camera members
        /// they name.
        /// </summary>
        private string Connect = "LinkEnabled";
        private string Expose = "Expose";
        private string SaveImage = "SaveImage";
        /// <summary>
        /// Holds the twelve script texts filled by init; getCode exposes the same array.
        /// </summary>
        private string[] cods = new string[12];
#endregion

#region construct

        public useCOM()
        {

        }
        //---
        ~useCOM()
        {
            // Releases both COM objects when the wrapper is garbage-collected without close_COM.
            distruct();
        }
        //---
        private void init()
        {
            try
            {
                // Any failure in creating either object becomes an ApplicationException, which
                // open_COM catches.
                COM = Activator.CreateInstance(Type.GetTypeFromProgID(progID));
                VBS = new MSScriptControl.ScriptControlClass();

            }
            catch
            {
                throw new ApplicationException("No Object");
            }
            VBS.Language = "VBScript";
            // The name "COM" given here is the one every script below refers to.
            VBS.AddObject("COM", COM, false);
            // Connect ready check
            cods[0] = "function connect()\r\n"
                    + "connect = COM." + Connect + "\r\n"
                    + "end function\r\n";
            // Connect doing
            cods[1] = "function doconnect(bool)\r\n"
                    + "COM." + Connect + " = bool\r\n"
                    + "end function\r\n";
            // Expose
            cods[2] = "function expose(sec, light, filter)\r\n"
                    + "expose = COM." + Expose + "(sec, light, filter)\r\n"
                    + "end function\r\n";
            // Check ImageReady
            cods[3] = "function ImageReady()\r\n"
                    + "ImageReady = COM.ImageReady\r\n"
                    + "end function\r\n";
            // SaveImage
            cods[4] = "function " + SaveImage + "(file)\r\n"
                    + SaveImage + " = COM." + SaveImage + "(file)\r\n"
                    + "end function\r\n";
            // XYBinning
            cods[5] = "function XYBinning()\r\n"
                    + "XYBinning = COM.XYBinning\r\n"
                    + "end function\r\n";
            // check BinX
            cods[6] = "function BinX()\r\n"
                    + "BinX = COM.BinX\r\n"
                    + "end function\r\n";
            // check BinY
            cods[7] = "function BinY()\r\n"
                    + "BinY = COM.BinY\r\n"
                    + "end function\r\n";
            // BinX set
            cods[8] = "function BinXset(bin)\r\n"
                    + "COM.BinX = bin\r\n"
                    + "end function\r\n";
            // BinY set
            cods[9] = "function BinYset(bin)\r\n"
                    + "COM.BinY = bin\r\n"
                    + "end function\r\n";
            //
            // Expose
            cods[10] = "function expose2(sec, light)\r\n"
                    + "expose2 = COM." + Expose + "(sec, light)\r\n"
                    + "end function\r\n";
            // Quit the COM
            cods[11] = "function Quit()\r\n"
                    + "COM.Quit\r\n"
                    + "end function\r\n";

            // Each function is added to the engine in turn, so each later Run call can find it by
            // name.
            foreach (string d in cods) VBS.AddCode(d);
        }
        //---
        private void distruct()
        {
            if (VBS != null)
            {
                // The engine is released before the camera object, errors are ignored and both
                // fields are cleared, so a second call does nothing.
                try { System.Runtime.InteropServices.Marshal.ReleaseComObject(VBS); }
                catch { }
                VBS = null;
            }
            if (COM != null)
            {
                try { System.Runtime.InteropServices.Marshal.ReleaseComObject(COM); }
                catch { }
                COM = null;
            }
        }
#endregion

#region property
        //---
        public string[] getCode { get { return cods; } }
        //---
        public bool connect
        {
            get
            {
                Connected = false;
                if (COM != null)
                {
                    object[] prms = new object[] { };
                    // Runs the connect script, which returns the camera's LinkEnabled value.
                    Connected = (bool)VBS.Run(READY, ref prms);
                }
                return Connected;
            }
            set
            {
                if (COM != null)
                {
                    object[] prms = new object[] { };
                    // Reads the current state first and writes LinkEnabled only when it differs,
                    // then reads it back into Connected.
                    Connected = (bool)VBS.Run(READY, ref prms);
                    if (Connected != value)
                    {
                        prms = new object[] { value };
                        VBS.Run(LINK, ref prms);
                        prms = new object[] { };
                        Connected = (bool)VBS.Run(READY, ref prms);
                    }
                }
                else
                {
                    Connected = false;
                }
            }
        }
        //---
        public void QUIT()
        {
            if (COM != null)
            {
                object[] prms = new object[] { };
                VBS.Run(Quit, ref prms);
            }
        }
        //---
        public bool IMAGEREADY
        {
            get
            {
                if (COM != null)
                {
                    object[] prms = new object[] { };
                    return (bool)VBS.Run(ImageReady, ref prms);
                }
                return false;
            }
        }
        //---
        public bool SAVEIMAGE(string file)
        {
            if (COM != null)
            {
                object[] prms = new object[] { file };
                return (bool)VBS.Run(SaveImage, ref prms);
            }
            return false;
        }

        /// <summary>
        /// Needs both the cached Connected flag and a live LinkEnabled check; the filter is sent as
        /// short here, and any script error returns false.
        /// </summary>
        public bool expose(int sec, int light, int filter)
        {
            if ((COM != null) && Connected)
            {
                object[] prms = new object[] { };
                if ((bool)VBS.Run(READY, ref prms))
                {
                    prms = new object[] { (double)sec, (short)light, (short)filter };
                    try
                    {
                        return (bool)VBS.Run(EXPOSE, ref prms);
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            return false;
        }  
        //---
        public bool expose(int sec, int light  )
        {
            if ((COM != null) && Connected)
            {
                object[] prms = new object[] { };
                if ((bool)VBS.Run(READY, ref prms))
                {
                    prms = new object[] { (double)sec, (short)light };  
                    try
                    {
                        return (bool)VBS.Run( EXPOSE2, ref prms);
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            return false;
        }   

        //---
        public bool xybinning
        {
            get
            {
                if (COM != null)
                {
                    object[] prms = new object[] { };
                    return (bool)VBS.Run(XYBinning, ref prms);
                }
                return false;
            }
        }
        //---
        public int binx
        {
            get
            {
                if (COM != null)
                {
                    object[] prms = new object[] { };
                    // The script result is unboxed as short and widened to int.
                    return (short)VBS.Run(BinX, ref prms);
                }
                return 0;
            }
            set
            {
                if (COM != null)
                {
                    object[] prms = new object[] { (short)value };
                    VBS.Run(BinXset, ref prms);
                }
            }
        }
        //---
        public int biny
        {
            get
            {
                if (COM != null)
                {
                    object[] prms = new object[] { };
                    return (short)VBS.Run(BinY, ref prms);
                }
                return 0;
            }
            set
            {
                // The Y binning is written only when the camera reports XYBinning; otherwise the
                // call does nothing.
                if ((COM != null)&&(xybinning))
                {
                    object[] prms = new object[] { (short)value };
                    VBS.Run(BinYset, ref prms);
                }
            }
        }
        //
        //---
        //
        public bool close_COM()
        {
            // Always leaves Connected false and returns false, whether or not anything was open.
            if (COM != null)
            {
                distruct();
            }
            Connected = false;
            return Connected;
        }
        //---
        public bool open_COM()
        {
            // An existing object returns true without checking the link again.
            if (COM != null)
            {
                return true;
            }
            try
            {
                init();
                // The connect setter turns the link on and updates Connected; a link that does not
                // come up closes everything again, so false means nothing stays open.
                connect = true;
                if (!Connected) close_COM();
                return Connected;
            }
            catch
            {
                close_COM();
            }
            return false;
        }
#endregion  // property

    }
}
