/*
 * Shows localized WinForms message boxes. Each method looks up a format string by text id through
 * DefaultTexts.GetText, fills it with the params arguments using string.Format, and looks up the
 * caption the same way. Most methods make the open form named "frmMain" the owner, while one
 * ShowInfo overload takes an explicit owner. Licensed and LicenseInfo are static settings shared
 * across the process. They are read only when an error box builds its version prefix.
 */
using System;
using System.Windows.Forms;
using static Telvinia.Globalization.LanguageTexts;

namespace Telvinia.Globalization
{
    public class TEMessageBox
    {
        private static bool _licensed;
        public static bool Licensed {
            get {
                return _licensed;
            }
            set {
                _licensed = value;
            }
        }
        private static string _licenseinfo;
        public static string LicenseInfo {
            get { return _licenseinfo; }
            set { _licenseinfo = value; }
        }
        /// <summary>
        /// Example: with LicenseInfo unset and Licensed false, the result reads "[Version
        /// &lt;ProductVersion&gt;, &lt;current time&gt;, Demo, demo]". DateTime.Now is formatted
        /// with the current culture.
        /// </summary>
        static string GetVersionFormatString()
        {
            string info = _licenseinfo;
            if (info == null)
                info = "Demo";
            if (_licensed)
                return String.Format("[Version {0}, {1}, {2}, licensed]", Application.ProductVersion, DateTime.Now, info);
            else
                return String.Format("[Version {0}, {1}, {2}, demo]", Application.ProductVersion, DateTime.Now, info);
        }

        public static void ShowError(string textid, params object[] p)
        {
            // The owner lookup yields null when no open form is named frmMain. Only errors carry
            // the version prefix, separated from the message by a blank line. If the looked-up
            // text has placeholders beyond the supplied arguments, string.Format throws
            // FormatException.
            MessageBox.Show(Application.OpenForms["frmMain"], string.Format("{0}\n\n{1}", GetVersionFormatString(), string.Format(
                                                                                                      DefaultTexts.GetText(textid), p)),
                DefaultTexts.GetText("msgBox.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowInfo(string textid, params object[] p)
        {
            MessageBox.Show(Application.OpenForms["frmMain"], string.Format(DefaultTexts.GetText(textid), p),
                DefaultTexts.GetText("msgBox.Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void ShowInfo (IWin32Window win, string textid, params object[] p)
        {
            MessageBox.Show(win, string.Format (DefaultTexts.GetText (textid), p),
                DefaultTexts.GetText ("msgBox.Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void ShowWarning(string textid, params object[] p)
        {
            MessageBox.Show(Application.OpenForms["frmMain"], string.Format(DefaultTexts.GetText(textid), p),
                DefaultTexts.GetText("msgBox.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Here title is also a text id, not literal caption text. Button1 makes Yes the default
        /// answer.
        /// </summary>
        public static DialogResult ShowYesNo(string title, string textid, params object[] p)
        {
            return MessageBox.Show(Application.OpenForms["frmMain"], string.Format(DefaultTexts.GetText(textid), p),
                DefaultTexts.GetText(title), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Identical to ShowYesNo except that Button2 makes No the default answer.
        /// </summary>
        public static DialogResult ShowYesNoNoAsDefault(string title, string textid, params object[] p)
        {
            return MessageBox.Show(Application.OpenForms["frmMain"], string.Format(DefaultTexts.GetText(textid), p),
                DefaultTexts.GetText(title), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
        }

        /// <summary>
        /// Button3 of a YesNoCancel box is Cancel, so pressing Enter cancels.
        /// </summary>
        public static DialogResult ShowYesNoCancel(string title, string textid, params object[] p)
        {
            return MessageBox.Show(Application.OpenForms["frmMain"], string.Format(DefaultTexts.GetText(textid), p),
                DefaultTexts.GetText(title), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button3);
        }

        /// <summary>
        /// Button2 of a YesNoCancel box is No, so No is the default answer.
        /// </summary>
        public static DialogResult ShowYesNoCancelNoAsDefault(string title, string textid, params object[] p)
        {
            return MessageBox.Show(Application.OpenForms["frmMain"],
                                   string.Format(DefaultTexts.GetText(textid), p),
                                   DefaultTexts.GetText(title), MessageBoxButtons.YesNoCancel,
                                   MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
        }

        /// <summary>
        /// Button1 makes Abort the default; the box uses the Question icon like the yes/no
        /// variants.
        /// </summary>
        public static DialogResult ShowAbortRetryIgnore(string title, string textid, params object[] p)
        {
            return MessageBox.Show(Application.OpenForms["frmMain"], string.Format(DefaultTexts.GetText(textid), p),
                DefaultTexts.GetText(title), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
        }

    }
}
