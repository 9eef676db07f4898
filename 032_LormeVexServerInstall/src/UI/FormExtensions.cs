using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace LormeVexServer.Install.UI
{
    public static class FormExtensions
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        [PreserveSig]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Brings the form's window to the front. Reading Handle creates the window if it does not
        /// exist yet. Where there is no user32 (Mono on another system), the window stays where it is.
        /// </summary>
        public static void MakeForegroundWindow(this Form form)
        {
            try
            {
                SetForegroundWindow(form.Handle);
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
        }
    }
}
