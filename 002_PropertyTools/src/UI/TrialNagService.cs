/*
 * The trial check that runs on every document activation. At most once per UTC day it logs what
 * the licence check knows (working state, trial start date, licence expiry) and, in Freeware,
 * shows it in a window that does not block. It grants nothing and never throws into the host.
 */
using PropertyTools.Utilities;

namespace PropertyTools.UI
{
    internal static class TrialNagService
    {
        private static DateTime? s_lastShownDate;
        private static TrialSplashScreen s_notice;

        public static void CheckAndNag()
        {
            try
            {
                var today = DateTime.UtcNow.Date;
                if (s_lastShownDate == today) return;
                s_lastShownDate = today;

                string status = TrialSplashScreen.BuildStatusText();
                PropertyToolsLog.Write("TrialNagService", status.Replace(System.Environment.NewLine, "; "));
                if (LicenseHelper.CurrentWorkingState != AddonWorkingState.Freeware) return;
                if (s_notice != null && !s_notice.IsDisposed) return;

                s_notice = new TrialSplashScreen();
                s_notice.Show();
            }
            catch (Exception ex)
            {
                PropertyToolsLog.Write("TrialNagService", "Trial check failed.", ex);
            }
        }

        /// <summary>The splash has just shown the status; no nag is due before the next day.</summary>
        internal static void NoteStatusShown()
        {
            s_lastShownDate = DateTime.UtcNow.Date;
        }
    }
}
