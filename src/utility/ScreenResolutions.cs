/*
 * Lists the display modes Windows reports for the current display as "WIDTHxHEIGHT" strings, with
 * duplicates removed. It calls user32 EnumDisplaySettings with rising mode indexes, and each call
 * fills a DEVMODE by reference. Only the width and height fields of that structure are read
 * afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace RFLauncher.utility
{
    class ScreenResolutions
    {

        /// <summary>
        /// Sequential layout keeps the fields in the order of the native structure. The two
        /// 32-character strings are marshaled inline, so reordering or resizing any field shifts
        /// the offsets the native call writes to.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DEVMODE
        {
            private const int CCHDEVICENAME = 32;
            private const int CCHFORMNAME = 32;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public ScreenOrientation dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        };

        //READ SCREEN RESOLUTIONS FROM USER SCREEN
        //------------------------------------------------------------------------------------

        const int ENUM_CURRENT_SETTINGS = -1;
        const int ENUM_REGISTRY_SETTINGS = -2;

        [DllImport("user32.dll")]
        public static extern bool EnumDisplaySettings(string deviceName, int modeNum,
        ref DEVMODE devMode);

        /// <summary>
        /// Mode indexes start at 0 and climb until EnumDisplaySettings returns false. A null device
        /// name targets the current display, and the same DEVMODE is reused for every call.
        /// </summary>
        public List<string> getResolutions()
        {
            List<string> resolutions = new List<string>();

            int i = 0;
            DEVMODE vDevMode = new DEVMODE();
            while (EnumDisplaySettings(null, i, ref vDevMode))
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append(vDevMode.dmPelsWidth);
                stringBuilder.Append("x");
                stringBuilder.Append(vDevMode.dmPelsHeight);
                resolutions.Add(stringBuilder.ToString());
                i++;
            }

            // Modes that differ only in colour depth or refresh rate give the same text, for
            // example two 1920x1080 modes at different frequencies. Distinct keeps the first of
            // each, in enumeration order.
            return resolutions.Distinct().ToList();
        }
    }
}
