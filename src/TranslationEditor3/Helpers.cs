/*
 * Static helpers shared by the editor windows. They send clipboard commands to a control as window
 * messages, find the active control and the main form, and keep per-culture font settings in an
 * ini object. They also parse PostgreSQL pseudo file names, check file locks and host names,
 * answer license queries and lay out toolstrips. SetToolstripPositions and SaveToolstripPositions
 * share one "Dock,X,Y" string per strip in the user settings, so what one writes the other reads
 * back. Besides DefaultCellFont, the flag bitmap cache is the only static state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Text;

using Telvinia.Diagnostics;
using Telvinia.Data;
using Telvinia.Globalization;
using Telvinia.TE.Forms;
using Telvinia.TE.DataSource;
using Telvinia.TE.ApplicationSettings;
using Params = Telvinia.Diagnostics.Win32Helpers.Params;
using Telvinia.TE.LicenseCheck;
using System.IO;

namespace TranslationEditor3
{
    internal sealed class Helpers
    {
        /// <summary>
        /// Sends WM_CUT to the control's window handle, so the control itself cuts its selection. A
        /// null control is ignored. Reading Handle creates the window handle if it does not exist
        /// yet.
        /// </summary>
        public static void CutFromControl(Control control)
        {
            if (control != null)
                Win32Helpers.SendMessage(control.Handle, WindowsMessages.WM_CUT, Params.None, IntPtr.Zero);
        }

        /// <summary>
        /// Same pattern as CutFromControl, with WM_COPY.
        /// </summary>
        public static void CopyFromControl(Control control)
        {
            if (control != null)
                Win32Helpers.SendMessage(control.Handle, WindowsMessages.WM_COPY, Params.None, IntPtr.Zero);
        }

        /// <summary>
        /// Same pattern as CutFromControl, with WM_PASTE.
        /// </summary>
        public static void PasteToControl(Control control)
        {
            if (control != null)
                Win32Helpers.SendMessage(control.Handle, WindowsMessages.WM_PASTE, Params.None, IntPtr.Zero);
        }

        /// <summary>
        /// Same pattern as CutFromControl, with WM_CLEAR.
        /// </summary>
        public static void ClearControl(Control control)
        {
            if (control != null)
                Win32Helpers.SendMessage(control.Handle, WindowsMessages.WM_CLEAR, Params.None, IntPtr.Zero);
        }

        /// <summary>
        /// Follows ActiveControl down through nested container controls. TETextBox is tested first,
        /// so one is returned even if it is itself a container. Any other control is returned as
        /// found, and a container with no active control returns that container.
        /// </summary>
        public static Control GetActiveControl(ContainerControl control)
        {
            Control active = control.ActiveControl;
            if (active is TETextBox)
                return active;
            else if (active is ContainerControl)
                return GetActiveControl((ContainerControl)active);
            else if (active != null)
                return active;
            else
                return control;
        }

        /// <summary>
        /// Climbs the ParentForm links from the control's own form up to the topmost form. If the
        /// control is not on a form, FindForm gives null and null is returned.
        /// </summary>
        public static Form GetMainForm(Control c)
        {
            Form f = c.FindForm();
            Form previousForm = f;
            while (previousForm != null)
            {
                f = previousForm;
                previousForm = f.ParentForm;
            }
            return f;
        }

        /// <summary>
        /// Joins two parts with '#'. For example, ("de-DE", "FontName") gives "de-DE#FontName", the
        /// key format used in the ini "Columns" section.
        /// </summary>
        public static string BuildIniName(string p1, string p2)
        {
            return string.Format("{0}#{1}", p1, p2);
        }

        /// <summary>
        /// Reverses BuildIniName, but RemoveEmptyEntries drops empty parts. "#FontName" yields one
        /// element, so callers cannot rely on index positions when a part was empty.
        /// </summary>
        public static string[] SplitIniName(string p)
        {
            return p.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static Font DefaultCellFont = new Font("Arial", 9, System.Drawing.FontStyle.Regular);
        /// <summary>
        /// Reads font name, size and style for the culture from the ini "Columns" section. Each
        /// missing value is written back with its default, so the ini is complete after the first
        /// call. The defaults are SimSun for culture names starting with "zh-" and Arial otherwise,
        /// size 11, and Regular.
        /// </summary>
        public static Font BuildIniFont(IniObject ini, Cul culture)
        {
            string fontname = ini.GetSectionValue("Columns", BuildIniName(culture.Name, "FontName"));
            if (fontname == null)
            {
                if (culture.Name.StartsWith("zh-"))
                    fontname = "SimSun";
                else
                    fontname = "Arial";

                ini.SetSectionValue("Columns", BuildIniName(culture.Name, "FontName"), fontname);
            }

            string fontSizeStr = ini.GetSectionValue("Columns", BuildIniName(culture.Name, "FontSize"));
            if (fontSizeStr == null)
            {
                fontSizeStr = "11";
                ini.SetSectionValue("Columns", BuildIniName(culture.Name, "FontSize"), fontSizeStr);
            }
            // Convert.ToSingle parses with the current culture, and a non-numeric stored size
            // throws FormatException.
            float fontsize = Convert.ToSingle(fontSizeStr);


            string fontStyleStr = ini.GetSectionValue("Columns", BuildIniName(culture.Name, "FontStyle"));
            if (fontStyleStr == null)
            {
                fontStyleStr = FontStyle.Regular.ToString();
                ini.SetSectionValue("Columns", BuildIniName(culture.Name, "FontStyle"), fontStyleStr);
            }
            // Parsing ignores case and accepts a comma-separated list, so "Bold, Italic" combines
            // both flags. An unknown name throws ArgumentException.
            FontStyle fontstyle = (FontStyle)Enum.Parse(typeof(FontStyle), fontStyleStr, true);

            return new System.Drawing.Font(fontname, fontsize, fontstyle);
        }


        public static String GetAssemblyVersions()
        {
            StringBuilder result = new StringBuilder();
            try
            {
                Assembly[] asses = AppDomain.CurrentDomain.GetAssemblies();
                Array.Sort(asses, delegate(Assembly a, Assembly b) { return a.GetName().Name.CompareTo(b.GetName().Name); });
                foreach (Assembly ass in asses)
                {
                    if (result.Length != 0)
                        result = result.Append(";");
                    result = result.Append(ass.GetName().Name);
                    result = result.Append(", ");
                    result = result.Append(ass.GetName().Version.ToString());
                    result = result.Append(", ");
                    if (!ass.IsDynamic && ass.CodeBase.StartsWith("file:///"))
                        result = result.Append(System.IO.File.GetLastWriteTime(ass.Location).ToString());
                    else
                        result = result.Append("Unknown");
                }
            }
            catch (Exception exp)
            {
                ErrorManager.Write("Could not build Assembly version info", exp);
            }

            return result.ToString();
        }

        /// <summary>
        /// Shows the exception message of a grid data error. ThrowException is set to false so the
        /// DataGridView does not throw it afterwards.
        /// </summary>
        internal static void HandleDataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            if ((e.Context & DataGridViewDataErrorContexts.Commit) == DataGridViewDataErrorContexts.Commit)
            {
                TEMessageBox.ShowError("error.GenericError", e.Exception.Message);
            }
            else
                TEMessageBox.ShowError("error.GenericError", e.Exception.Message);

            e.ThrowException = false;
        }

        public static string GetPGSQLDatabasePart(string filename)
        {
            int pos = filename.LastIndexOf(".postgresql");
            if (pos == -1)
                throw new ArgumentException("invalid PostgreSQL filename", "filename");
            filename = filename.Remove(pos);
            return filename.Split('@')[0];
        }

        /// <summary>
        /// Parses like GetPGSQLDatabasePart but takes the element after the first '@', which is
        /// "dbhost" in that example. A name without '@' leaves Split with one element, so the index
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static string GetPGSQLServerPart(string filename)
        {
            int pos = filename.LastIndexOf(".postgresql");
            if (pos == -1)
                throw new ArgumentException("invalid PostgreSQL filename", "filename");
            filename = filename.Remove(pos);
            return filename.Split('@')[1];
        }

        /// <summary>
        /// Reports whether the file can be opened for exclusive read/write access. A read-only
        /// attribute gives a localized message. Otherwise the file is opened with FileShare.None
        /// and closed at once, so an open by another process or a missing file (FileMode.Open)
        /// fails, and the exception message is returned in help.
        /// </summary>
        public static bool CheckExclusive(string filename, out string help)
        {
            try
            {
                FileInfo fi = new FileInfo(filename);
                if (fi.Exists && fi.IsReadOnly)
                {
                    help = LanguageTexts.DefaultTexts.GetText("file.IsReadOnly");
                    return false;
                }

                FileStream fs = System.IO.File.Open(filename, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);
                fs.Close();
                help = null;
                return true;
            }
            catch (Exception exp)
            {
                help = exp.Message;
                return false;
            }
        }

        public static bool IsDataSourceLicensed(Telvinia.TE.DataSource.DataSourceBase ds)
        {
            // Excel is always licensed
            if (ds.ApplicationType == ApplicationType.Excel)
                return true;
            else
            {
                // is current culture as well as the program category valid?
                return Telvinia.TE.LicenseCheck.ValidateLicense.IsValid(Telvinia.TE.DataSource.Helpers.GetApplicationName(ds.ApplicationType), ds.EffTgtCul);

            }
        }

        /// <summary>
        /// Keeps each effective culture that is licensed for the data source's application type, in
        /// the order getAllCuls returns them. An empty list means none is licensed.
        /// </summary>
        public static List<Cul> GetLicensedCultures(SessionData data)
        {
            List<Cul> targetCultures = new List<Cul>();
            foreach (CultureEntry cuen in data.DataSource.CulCol.getAllCuls())
            {
                // is current culture as well as the program category valid?
                if (ValidateLicense.IsValid(Telvinia.TE.DataSource.Helpers.GetApplicationName(data.DataSource.ApplicationType), cuen.Eff))
                    targetCultures.Add(cuen.Eff);
            }
            return targetCultures;
        }

        /// <summary>
        /// True only for the three networked program styles.
        /// </summary>
        public static bool IsNetworkingLicensed()
        {
            LicDte.PrgStyle valid = ValidateLicense.ProgramStyle;
            if (valid == LicDte.PrgStyle.TeNet || valid == LicDte.PrgStyle.TeEnterprise || valid == LicDte.PrgStyle.TeNetExt)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Bitmaps are cached per unRefered culture and compared with CC.IETF; entries are never
        /// removed.
        /// </summary>
        static SortedDictionary<Cul, Bitmap> m_flagcache = new SortedDictionary<Cul, Bitmap>(CC.IETF);
        /// <summary>
        /// Looks up the resource "ImageFlag_" plus FlagStr of the neutral culture and caches the
        /// result. A missing resource makes GetObject return null, and that null is cached too.
        /// </summary>
        public static Bitmap GetNationalFlag(Cul cul)
        {
            Cul neutralCul = cul.unRefered;
            if (!m_flagcache.ContainsKey(neutralCul))
            {
                m_flagcache.Add(neutralCul, (Bitmap)Resources.Properties.Resources.ResourceManager.GetObject("ImageFlag_" + neutralCul.ConvertNeutralCulture.FlagStr));
            }
            return m_flagcache[neutralCul];
        }

        /// <summary>
        /// Reads the first line of TranslationEditor3.dat in the startup folder to choose the
        /// version-check address. If the file cannot be read, a warning is logged and the empty
        /// type falls through to the standard address. intern only matters for the TE3NETEXT type,
        /// where it picks a file share path over the web address.
        /// </summary>
        public static string GetVersionFile(bool intern)
        {
            string tetype = "";
            try
            {
                System.IO.StreamReader reader = new StreamReader(Application.StartupPath + "\\TranslationEditor3.dat");
                tetype = reader.ReadLine();
            }
            catch (Exception)
            {
                Telvinia.Diagnostics.ErrorManager.Write("TranslationEditor3.dat not found. Using fallback.", Telvinia.Diagnostics.ErrorType.Warning);
            }

            if (tetype == "TE3EXT")
                return "http://updates.example/versioncheck/te3/freelancer/actualversion.xml";
            else if (tetype == "TE3NETEXT" && intern)
                return "file://\\\\fileserver.example\\Daten\\Programme\\Vendor\\actualversion.xml";
            else if (tetype == "TE3NETEXT" && !intern)
                return "http://updates.example/versioncheck/te3/netext/actualversion.xml";
            else if (tetype == "TE3ENTERPRISE")
                return "http://updates.example/versioncheck/te3/enterprise/actualversion.xml";
            else
                return "http://updates.example/versioncheck/te3/standard/actualversion.xml";
        }

        /// <summary>
        /// Restores toolstrips from the "Dock,X,Y" strings in the user settings. A strip with no
        /// saved string, or one without exactly three parts, goes straight to the top panel; the
        /// rest are collected per panel. A first part other than Top, Left, Right or Bottom puts
        /// the strip in no list, so it is not added here. Non-numeric coordinates make int.Parse
        /// throw.
        /// </summary>
        public static void SetToolstripPositions(SessionData session, ToolStripContainer container, List<ToolStrip> toolstrips)
        {
            container.SuspendLayout();
            List<TELVINIAToolStrip> Top = new List<TELVINIAToolStrip>();
            List<TELVINIAToolStrip> Left = new List<TELVINIAToolStrip>();
            List<TELVINIAToolStrip> Right = new List<TELVINIAToolStrip>();
            List<TELVINIAToolStrip> Bottom = new List<TELVINIAToolStrip>();
            foreach (ToolStrip ts in toolstrips)
            {
                string location = null;
                if (ts.Name == "tsFileEdit")
                    location = session.UserSettings.tsFileEditLocation;
                else if (ts.Name == "tsLayout")
                    location = session.UserSettings.tsLayoutLocation;
                else if (ts.Name == "tsQSFilter")
                    location = session.UserSettings.tsQSFilterLocation;
                else if (ts.Name == "tsWinCCFlex")
                    location = session.UserSettings.tsWinCCFlexLocation;
                // at its own size: Mono's panel puts back a strip it resizes where it stood before, over its neighbours
                ts.Size = ts.GetPreferredSize(Size.Empty);

                if (location == null)
                    container.TopToolStripPanel.Controls.Add(ts);
                else
                {
                    string[] temp = location.Split(',');
                    if (temp.Length != 3)
                        container.TopToolStripPanel.Controls.Add(ts);
                    else
                    {
                        TELVINIAToolStrip tStrip = new TELVINIAToolStrip();
                        tStrip.location = new Point(int.Parse(temp[1]), int.Parse(temp[2]));
                        tStrip.toolstrip = ts;

                        if (temp[0] == "Top")
                            Top.Add(tStrip);
                        else if (temp[0] == "Left")
                            Left.Add(tStrip);
                        else if (temp[0] == "Right")
                            Right.Add(tStrip);
                        else if (temp[0] == "Bottom")
                            Bottom.Add(tStrip);
                    }
                }
            }
            // Top and bottom strips are ordered with the horizontal comparer, left and right
            // strips with the vertical one, before any of them is added.
            Top.Sort(new HorizontalToolstripComparer());
            Bottom.Sort(new HorizontalToolstripComparer());
            Left.Sort(new VerticalToolstripComparer());
            Right.Sort(new VerticalToolstripComparer());

            // Layout stays suspended on all four panels while strips are added and positioned, and
            // resumes afterwards together with the container.
            container.TopToolStripPanel.SuspendLayout();
            container.LeftToolStripPanel.SuspendLayout();
            container.RightToolStripPanel.SuspendLayout();
            container.BottomToolStripPanel.SuspendLayout();

            // Each panel first receives all its strips; a second pass then sets every saved
            // location.
            foreach (TELVINIAToolStrip tslist in Top)
                container.TopToolStripPanel.Controls.Add(tslist.toolstrip);
            foreach (TELVINIAToolStrip tslist in Top)
                tslist.toolstrip.Location = tslist.location;

            foreach (TELVINIAToolStrip tslist in Bottom)
                container.BottomToolStripPanel.Controls.Add(tslist.toolstrip);
            foreach (TELVINIAToolStrip tslist in Bottom)
                tslist.toolstrip.Location = tslist.location;

            foreach (TELVINIAToolStrip tslist in Left)
                container.LeftToolStripPanel.Controls.Add(tslist.toolstrip);
            foreach (TELVINIAToolStrip tslist in Left)
                tslist.toolstrip.Location = tslist.location;

            foreach (TELVINIAToolStrip tslist in Right)
                container.RightToolStripPanel.Controls.Add(tslist.toolstrip);
            foreach (TELVINIAToolStrip tslist in Right)
                tslist.toolstrip.Location = tslist.location;

            container.TopToolStripPanel.ResumeLayout();
            container.LeftToolStripPanel.ResumeLayout();
            container.RightToolStripPanel.ResumeLayout();
            container.BottomToolStripPanel.ResumeLayout();

            container.ResumeLayout();
        }

        /// <summary>
        /// Writes each strip's position as "Dock,X,Y", taking the dock from the panel that holds
        /// it. For example, a strip at (3,25) in the top panel gives "Top,3,25", which
        /// SetToolstripPositions reads back. Strips with other names are skipped, and a strip with
        /// no parent throws NullReferenceException.
        /// </summary>
        public static void SaveToolstripPositions(SessionData session, List<ToolStrip> toolstrips)
        {
            foreach (ToolStrip ts in toolstrips)
            {
                string newLocation = string.Format("{0},{1},{2}", ts.Parent.Dock.ToString(), ts.Location.X, ts.Location.Y);
                if (ts.Name == "tsFileEdit")
                    session.UserSettings.tsFileEditLocation = newLocation;
                else if (ts.Name == "tsLayout")
                    session.UserSettings.tsLayoutLocation = newLocation;
                else if (ts.Name == "tsQSFilter")
                    session.UserSettings.tsQSFilterLocation = newLocation;
                else if (ts.Name == "tsWinCCFlex")
                    session.UserSettings.tsWinCCFlexLocation = newLocation;
            }
        }

        /// <summary>
        /// Sets the message box license text from the license model. Each listed model counts as
        /// licensed; any other model clears the text and marks the program unlicensed.
        /// </summary>
        public static void UpdateLicenseMessage()
        {
            switch (ValidateLicense.licModel)
            {
                case LicDte.LicenseModel.MatrixDongleLPT:
                    TEMessageBox.LicenseInfo = "Matrix LPT";
                    TEMessageBox.Licensed = true;
                    break;
                case LicDte.LicenseModel.MatrixDongleUSB:
                    TEMessageBox.LicenseInfo = "Matrix USB";
                    TEMessageBox.Licensed = true;
                    break;
                case LicDte.LicenseModel.NetRockey4NdUSB:
                    TEMessageBox.LicenseInfo = "RockeyND USB";
                    TEMessageBox.Licensed = true;
                    break;
                case LicDte.LicenseModel.Rockey4DongleUSB:
                    TEMessageBox.LicenseInfo = "Rockey USB";
                    TEMessageBox.Licensed = true;
                    break;
                case LicDte.LicenseModel.LicenseFile:
                    TEMessageBox.LicenseInfo = "License file";
                    TEMessageBox.Licensed = true;
                    break;
                default:
                    TEMessageBox.Licensed = false;
                    TEMessageBox.LicenseInfo = null; break;
            }
        }
        /// <summary>
        /// Uses the same texts as the overload above, but Licensed takes the given value for every
        /// model. An unlisted model shows "Demo" instead of no text.
        /// </summary>
        public static void UpdateLicenseMessage(bool licensed)
        {
            switch (ValidateLicense.licModel)
            {
                case LicDte.LicenseModel.MatrixDongleLPT:
                    TEMessageBox.LicenseInfo = "Matrix LPT";
                    TEMessageBox.Licensed = licensed;
                    break;
                case LicDte.LicenseModel.MatrixDongleUSB:
                    TEMessageBox.LicenseInfo = "Matrix USB";
                    TEMessageBox.Licensed = licensed;
                    break;
                case LicDte.LicenseModel.NetRockey4NdUSB:
                    TEMessageBox.LicenseInfo = "RockeyND USB";
                    TEMessageBox.Licensed = licensed;
                    break;
                case LicDte.LicenseModel.Rockey4DongleUSB:
                    TEMessageBox.LicenseInfo = "Rockey USB";
                    TEMessageBox.Licensed = licensed;
                    break;
                case LicDte.LicenseModel.LicenseFile:
                    TEMessageBox.LicenseInfo = "License file";
                    TEMessageBox.Licensed = licensed;
                    break;
                default:
                    TEMessageBox.Licensed = licensed;
                    TEMessageBox.LicenseInfo = "Demo"; break;
            }
        }

        /// <summary>
        /// Translation columns are named "txt|&lt;IETF tag&gt;", such as "txt|de-DE", and the tag
        /// after the first '|' becomes the culture. Any other name, or a tag that CulFac.FromIETF
        /// rejects with ArgumentException, gives the invariant culture.
        /// </summary>
        public static Cul GetCultureFromTranslationColumn(DataGridViewColumn column)
        {
            Cul cul = Cul.InvariantCulture;
            if (column.Name.StartsWith("txt|"))
            {
                string[] data = column.Name.Split('|');
                try
                {
                    cul = CulFac.FromIETF(data[1], false); 
                }
                catch (ArgumentException) { }
            }
            return cul;
        }

        /// <summary>
        /// Returns a display name for the listed application types; every other type falls back to
        /// its enum name.
        /// </summary>
        public static string GetApplicationTypeFullName(ApplicationType type)
        {
            switch (type)
            {
                case Telvinia.TE.DataSource.ApplicationType.EPlan5:
                    return "EPlan 5";
                case Telvinia.TE.DataSource.ApplicationType.InTouch:
                    return "Intouch";
                case Telvinia.TE.DataSource.ApplicationType.ProTool:
                    return "ProTool";
                case Telvinia.TE.DataSource.ApplicationType.SimpleXLS:
                    return "Simple";
                case Telvinia.TE.DataSource.ApplicationType.WinCC7:
                    return "WinCC 7.0";
                case Telvinia.TE.DataSource.ApplicationType.WinCCFlex2004:
                    return "WinCC Flexible 2004";
                case Telvinia.TE.DataSource.ApplicationType.WinCCFlex2005:
                    return "WinCC Flexible 2005";
                case Telvinia.TE.DataSource.ApplicationType.WinCCTL:
                    return "WinCC 6.x Text Library";
                case Telvinia.TE.DataSource.ApplicationType.WinCCVF:
                    return "WinCC 6.x Dialog Texts";
                default:
                    return type.ToString();
            }
        }

        /// <summary>
        /// Collects file patterns for the open-file filter from the application types that are
        /// licensed, each checked with a null culture. The Contains checks keep each pattern once
        /// even when several types share it. For example, with only SimpleXLS and JavaProperties
        /// licensed, the result is "*.xls", "*.xlsx", "*.properties".
        /// </summary>
        public static List<string> GetLicensedFilters()
        {
            List<string> _temp = new List<string>();
            if (Telvinia.TE.LicenseCheck.ValidateLicense.IsValid(Telvinia.TE.DataSource.Helpers.GetApplicationName(Telvinia.TE.DataSource.ApplicationType.ProToolDtx), null))
            {
                if (!_temp.Contains("*.dtx"))
                    _temp.Add("*.dtx");
            }
            if (Telvinia.TE.LicenseCheck.ValidateLicense.IsValid(Telvinia.TE.DataSource.Helpers.GetApplicationName(Telvinia.TE.DataSource.ApplicationType.Frame), null) || Telvinia.TE.LicenseCheck.ValidateLicense.IsValid(Telvinia.TE.DataSource.Helpers.GetApplicationName(Telvinia.TE.DataSource.ApplicationType.IEImport), null))
            {
                if (!_temp.Contains("*.xml"))
                    _temp.Add("*.xml");
            }
            if (Telvinia.TE.LicenseCheck.ValidateLicense.IsValid(Telvinia.TE.DataSource.Helpers.GetApplicationName(Telvinia.TE.DataSource.ApplicationType.InTouch), null)||
                Telvinia.TE.LicenseCheck.ValidateLicense.IsValid(Telvinia.TE.DataSource.Helpers.GetApplicationName(Telvinia.TE.DataSource.ApplicationType.WinCCTL), null)||
                Telvinia.TE.LicenseCheck.ValidateLicense.IsValid(Telvinia.TE.DataSource.Helpers.GetApplicationName(Telvinia.TE.DataSource.ApplicationType.WinCCVF), null) ||
                Telvinia.TE.LicenseCheck.ValidateLicense.IsValid(Telvinia.TE.DataSource.Helpers.GetApplicationName(Telvinia.TE.DataSource.ApplicationType.ProTool), null) ||
                Telvinia.TE.LicenseCheck.ValidateLicense.IsValid(Telvinia.TE.DataSource.Helpers.GetApplicationName(Telvinia.TE.DataSource.ApplicationType.WinCCFlex2004), null))
            {
                if (!_temp.Contains("*.csv"))
                    _temp.Add("*.csv");
            }
            if (Telvinia.TE.LicenseCheck.ValidateLicense.IsValid(Telvinia.TE.DataSource.Helpers.GetApplicationName(Telvinia.TE.DataSource.ApplicationType.SimpleXLS), null))
            {
                if (!_temp.Contains("*.xls"))
                    _temp.Add("*.xls");
                if (!_temp.Contains("*.xlsx"))
                    _temp.Add("*.xlsx");
            }
            if (Telvinia.TE.LicenseCheck.ValidateLicense.IsValid(Telvinia.TE.DataSource.Helpers.GetApplicationName(Telvinia.TE.DataSource.ApplicationType.WinCCFlex2005), null))
            {
                if (!_temp.Contains("*.csv"))
                    _temp.Add("*.csv");
                if (!_temp.Contains("*.xls"))
                    _temp.Add("*.xls");
            }
            if (Telvinia.TE.LicenseCheck.ValidateLicense.IsValid(Telvinia.TE.DataSource.Helpers.GetApplicationName(ApplicationType.WinCC7), null))
            {
                if (!_temp.Contains("*.csv"))
                    _temp.Add("*.csv");
                if (!_temp.Contains("*.txt"))
                    _temp.Add("*.txt");
            }
            if (Telvinia.TE.LicenseCheck.ValidateLicense.IsValid(Telvinia.TE.DataSource.Helpers.GetApplicationName(ApplicationType.JavaProperties), null))
            {
                if (!_temp.Contains("*.properties"))
                    _temp.Add("*.properties");
            }
            if (Telvinia.TE.LicenseCheck.ValidateLicense.IsValid(Telvinia.TE.DataSource.Helpers.GetApplicationName(ApplicationType.TIA), null))
            {
                if (!_temp.Contains("*.xlsx"))
                    _temp.Add("*.xlsx");
            }
            return _temp;
        }

        /// <summary>
        /// Checks each configured server key, either "host" or "host:port", and returns true only
        /// if all of them pass; an empty list passes. The first failing entry throws, and that
        /// exception is caught, shown under error.InvalidDBServername with its message, and makes
        /// the result false.
        /// </summary>
        public static bool CheckFQDN(TEUserSettings settings)
        {
            try
            {
                #region FQDN check
                foreach (string s in settings.Servers.Keys)
                {
                    //We default to PostgreSQLs default port
                    int port = 5432;

                    string hostname = null;
                    string[] splitted = s.Split(':');

                    // More than one colon is rejected, which also excludes IPv6 literals. The port
                    // defaults to 5432 and must parse as an integer.
                    if (splitted.Length > 2)
                        throw new Exception("Invalid hostname");
                    else
                        if (splitted.Length < 2)
                        hostname = s;
                    else
                        if (splitted.Length == 2)
                    {
                        if (!Int32.TryParse(splitted[1], out port))
                            throw new InvalidOperationException("Invalid port number");

                        hostname = splitted[0];
                    }

                    //check whether the hostname might be an ip-address
                    System.Net.IPAddress ipaddr;
                    // Host names that parse as an IP address are rejected, since a name is
                    // required.
                    bool isAnIpAddress = System.Net.IPAddress.TryParse(hostname, out ipaddr);
                    if (isAnIpAddress)
                        throw new Exception("Invalid Fully qualified domain name, it looks like an ip address");

                    // The pattern limits the whole name to 1-254 characters. Each label has 1-63
                    // letters, digits, '_' or '-', may not start with '-' or be digits followed by
                    // a dot, and may not end with '-'. The name must end with at least two
                    // letters.
                    System.Text.RegularExpressions.Regex fqdnMatcher_ = new System.Text.RegularExpressions.Regex("(?=^.{1,254}$)(^(?:(?!\\d+\\.|-)[a-zA-Z0-9_\\-]{1,63}(?!-)\\.?)+(?:[a-zA-Z]{2,})$)");
                    // A single label such as "localhost" matches the pattern, so the dot test
                    // below is what rejects it.
                    System.Text.RegularExpressions.Match fqdnMatch = fqdnMatcher_.Match(hostname);
                    //check whether fqdn check succeded and no hostname got input
                    if (!fqdnMatch.Success || !hostname.Contains("."))
                        throw new Exception("Invalid Fully qualified domain name");
                }
                return true;
                #endregion
            }
            catch (Exception ex)
            {
                TEMessageBox.ShowError("error.InvalidDBServername", ex.Message);
            }
            return false;
        }
    }
}
