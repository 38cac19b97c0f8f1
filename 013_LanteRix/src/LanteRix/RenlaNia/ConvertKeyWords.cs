/*
 * Turns keyword strings from icon settings into launch targets, images and display text.
 * convertlaunch replaces a few case-insensitive keywords with help page paths, the control.exe
 * path or the SupportURL value from the registry; any other input is returned unchanged.
 * convertImage takes the image from the resources of a private IconGadget, from an icon resource
 * inside a module named as "icon:index,file", or from a path or URI. convertContent resolves
 * "string:key" through the same gadget resources. The gadget created in the constructor is the
 * shared resource source for all three methods.
 */
using System;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Drawing;

using IconGadget;

namespace LanteRix.RenlaNia
{
    class ConvertKeyWords
    {
        [DllImport("user32.dll")]
        static extern public IntPtr DestroyIcon(IntPtr hIcon);

        [DllImport("kernel32.dll")]
        static extern public IntPtr LoadLibrary(String lpFilename);

        [DllImport("kernel32.dll")]
        static extern public IntPtr FreeLibrary(IntPtr hModule);

        [DllImport("user32.dll")]
        static extern public IntPtr LoadImage(IntPtr hInstance, Int32 filename, UInt32 uType, Int32 cxDesired, Int32 cyDesired, UInt32 fuLoad);

        private const String CONTROL_PATH = "%windir%\\system32\\control.exe";

        /// <summary>
        /// Used only as a source for FindResource lookups.
        /// </summary>
        private IconGadget.IconGadget gadget;

        public ConvertKeyWords()
        {
            gadget = new IconGadget.IconGadget(0, 0);
        }

        /// <summary>
        /// Every keyword comparison ignores case. A null path matches no keyword and is returned as
        /// null.
        /// </summary>
        public String convertlaunch(String path)
        {
            String returntext = path;

            if (String.Compare(returntext, "Bulletin_Help", true) == 0)
            {
                string helppath = LanteRix.Functions.ConvertWithProgramFiles("%ProgramFiles%\\SOLVIMEX\\BulletinBoard\\HELP\\Home.html");
                string resopath = LanteRix.Functions.GetMUIPath(helppath);
                returntext = resopath;
            }
            else if (String.Compare(returntext, "timeline_help", true) == 0)
            {
                string helppath = LanteRix.Functions.ConvertWithProgramFiles("%ProgramFiles%\\SOLVIMEX\\ReelTime\\HELP\\Home.html");
                string resopath = LanteRix.Functions.GetMUIPath(helppath);
                returntext = resopath;
            }
            else if ((String.Compare(returntext, "mobility", true) == 0) ||
                (String.Compare(returntext, "welcome", true) == 0))
            {
                // Both keywords launch the same control.exe path.
                returntext = LanteRix.Functions.ConvertWithProgramFiles(CONTROL_PATH);
            }
            else if (String.Compare(returntext, "support", true) == 0)
            {
                // If the OEMInformation key is absent, or anything in this block throws, "support"
                // is returned unchanged.
                try
                {
                    Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\OEMInformation");
                    if (rk != null)
                    {
                        String value = (String)rk.GetValue("SupportURL");

                        returntext = LanteRix.Functions.ConvertWithProgramFiles(value);
                        rk.Close();
                    }
                }
                catch
                {
                }
            }

            return returntext;
        }

        /// <summary>
        /// The steps run in this order: a few built-in names return at once from gadget resources;
        /// "welcome" and "mobility" are rewritten into the "icon:" form; "icon:" specs are loaded
        /// from a module; anything else is treated as a path or URI. A null name returns null.
        /// </summary>
        public BitmapSource convertImage(String imageName)
        {


            String returnimage = imageName;
            BitmapSource bmpImage = null;

            if (returnimage != null)
            {
                String origImage = returnimage;

                if (String.Compare(origImage, "manual", true) == 0 ||
                    String.Compare(origImage, "help", true) == 0 ||
                    String.Compare(origImage, "web01", true) == 0 ||
                    String.Compare(origImage, "web02", true) == 0 ||
                    String.Compare(origImage, "web03", true) == 0 ||
                    String.Compare(origImage, "support", true) == 0)
                {
                    bmpImage = gadget.FindResource(origImage) as BitmapImage;
                    return bmpImage;
                }

                // These rewrites fall through into the "icon:" branch below rather than returning.
                if (String.Compare(origImage, "welcome", true) == 0)
                {
                    origImage = "icon:1076,branding\\shellbrd\\shellbrd.dll";
                }

                if (String.Compare(origImage, "mobility", true) == 0)
                {
                    origImage = "icon:100,mblctr.exe";
                }

                // The prefix check ignores case, and the rest is split on commas. For example,
                // "icon:100,mblctr.exe" gives index 100 and file mblctr.exe. A non-numeric index
                // or a missing comma throws, and nothing here catches it.
                if (origImage != null && origImage.Length >= 5 && String.Compare(origImage.Substring(0, 5), "icon:", true) == 0)
                {
                    string[] strArray = origImage.Substring(5).Split(new Char[] { ',' });
                    int index = Int32.Parse(strArray[0]);
                    string fName = strArray[1];
                    IntPtr hinst = LoadLibrary(fName);
                    if (hinst != IntPtr.Zero)
                    {
                        IntPtr hIcon;
                        // Type 1 is IMAGE_ICON; the index is passed as an integer resource ID at a
                        // requested size of 256×256, with no load flags.
                        hIcon = LoadImage(hinst, index, 1, 256, 256, 0);
                        if (hIcon != IntPtr.Zero)
                        {
                            Icon icon = Icon.FromHandle(hIcon);
                            BitmapSource bs = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                                icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()
);
                            bmpImage = bs;
                            // The icon handle and then the module are released once the
                            // BitmapSource has been built. If LoadImage failed, only the module is
                            // freed and bmpImage stays null.
                            DestroyIcon(hIcon);
                        }
                        FreeLibrary(hinst);
                    }
                    // Clearing origImage keeps an "icon:" spec from also being tried as a file
                    // path below, so a failed load returns null.
                    origImage = null;
                }

                // Any remaining string is taken as a path or URI. If building the bitmap throws,
                // the "manual" resource is returned instead.
                if (origImage != null)
                {
                    try
                    {
                        string sImagePath = LanteRix.Functions.ConvertWithProgramFiles(origImage);

                        bmpImage = new BitmapImage(new System.Uri(sImagePath, UriKind.RelativeOrAbsolute));
                    }
                    catch
                    {
                        bmpImage = gadget.FindResource("manual") as BitmapImage;
                    }
                }
            }
            return bmpImage;
        }

        /// <summary>
        /// Content longer than 8 characters with a case-insensitive "string:" prefix is looked up
        /// by the text after the prefix. For example, "string:AB" uses key "AB", while "string:A"
        /// (8 characters) is returned as is. Null content throws at Length.
        /// </summary>
        public String convertContent(String content)
        {
            String returncontent = content;

            if ((returncontent.Length > 8) && (String.Compare(returncontent.Substring(0, 7), "string:", true) == 0))
            {
                returncontent = (String)gadget.FindResource(returncontent.Substring(7));
            }
            return returncontent;
        }
    }
}
