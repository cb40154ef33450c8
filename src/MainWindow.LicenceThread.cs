/*
 * Marks the calling thread as background and then reads the entry assembly's version. It passes
 * that version, with lic and the unprotected configured email, to UseHelper.GetVersionAndLogUse
 * and stores the trimmed reply on dq as a new OhVersion. On success it marks the licence Checked;
 * on failure it records the error on dq instead of throwing.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace ZalreVo
{
    public partial class MainWindow : Window
    {
        private enum LicenceCheckedstate { None, Checking, Checked, Done };
        private enum Dragstate { None, MouseDown, Dragging, MouseUp }
        private sealed partial class au
        {
            public void dt()
            {
                Thread.CurrentThread.IsBackground = true;
                try
                {
                    var version = Assembly.GetEntryAssembly().GetName().Version;
                    // An empty char array makes TrimStart and TrimEnd strip whitespace from both
                    // ends of the returned string.
                    dq.OhVersion = new OhVersion(lic, UseHelper.GetVersionAndLogUse(lic, StringHandler.Unprotect(dq.Config.Email), version).TrimStart(new char[0]).TrimEnd(new char[0]));
                    dq.LicenceState = MainWindow.LicenceCheckedstate.Checked;
                }
                catch (Exception ex)
                {
                    // LicenceState is left unchanged here, so only a successful call reaches
                    // Checked.
                    dq.ThreadErrMessage = ex.Message;
                    dq.ThreadErrStackTrace = ex.StackTrace;
                }
            }
        }
    }
}
