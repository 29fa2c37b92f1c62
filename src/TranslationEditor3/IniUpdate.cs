/*
 * Migrates a settings object from the version stored under Version/VersionNo to 1.3.0. Update
 * parses that version into three numbers and passes them to a chain of steps. Each step writes the
 * keys its version introduced, stamps the new version number and raises the shared minor and patch
 * counters, so the next step sees the upgraded version.
 */
using System;
using System.Windows.Forms;

using Telvinia.Data;

using Telvinia.TE.XML;
using Telvinia.TE.DataSource;
using Telvinia.TE.Forms;
using Telvinia.TE.ApplicationSettings;

using TranslationEditor3.Windows;
using System.Xml.Serialization;
using Telvinia.Data.RalroRix;

namespace TranslationEditor3
{
    public sealed class IniUpdate
    {
        public static void Update(IniObject ini, SessionData session)
        {
            string ver = ini.GetSectionValue("Version", "VersionNo");
            // The settings are already current, so they are left untouched and no parsing is
            // attempted.
            if (ver == "1.3.0")
            {
                return;
            }

            int major, minor, minimi;
            // The version must have at least three dot-separated numeric parts: "1.2" makes
            // vals[2] throw, and "1.x.0" makes Convert.ToInt32 throw.
            string[] vals = ver.Split('.');
             
            major = Convert.ToInt32(vals[0]);
            minor = Convert.ToInt32(vals[1]);
            minimi = Convert.ToInt32(vals[2]);

            UpdateToLatest(ini, session, major, minor, minimi);
        }

        static void UpdateToLatest(IniObject ini, SessionData session, Int32 major, Int32 minor, Int32 minimi)
        {
            // Steps must run oldest first. From "1.0.4" all three apply in turn and end at 1.3.0,
            // while "1.2.0" runs only the last. A major other than 1 changes nothing.
            UpdateToVersion110(ini, session, ref major, ref minor, ref minimi);
            UpdateToVersion120(ini, session, ref major, ref minor, ref minimi);
            UpdateToVersion130(ini, session, ref major, ref minor, ref minimi);
        }

        static void UpdateToVersion110(IniObject ini, SessionData session, ref Int32 major, ref Int32 minor, ref Int32 minimi)
        {
            if (major == 1 && minor < 1)
            {
                // The new keys are seeded from the values currently held in the session's user
                // settings rather than from fixed defaults.
                Boolean spellCheck = session.UserSettings.ActivateSpellCheck;
                Boolean targetHilite = session.UserSettings.ActivateTargetHighlight;

                ini.SetSectionValue("Languages", "EnableSpellCheck", spellCheck.ToString());
                ini.SetSectionValue("Display", "EnableTargetHighlight", targetHilite.ToString());
                ini.SetSectionValue("Version", "VersionNo", "1.1.0");

                // Raising minor to 1 still satisfies the next step's minor < 2 check, so the chain
                // continues.
                minor = 1;
                minimi = 0;
            }
        }

        static void UpdateToVersion120(IniObject ini, SessionData session, ref Int32 major, ref Int32 minor, ref Int32 minimi)
        {
            if (major == 1 && minor < 2)
            {
                ini.SetSectionValue("Display", "HighlightAbsolute", "20");
                ini.SetSectionValue("Display", "HighlightMode", HighlightMode.Comparative.ToString());
                ini.SetSectionValue("Version", "VersionNo", "1.2.0");

                minor = 2;
                minimi = 0;
            }
        }

        static void UpdateToVersion130(IniObject ini, SessionData session, ref Int32 major, ref Int32 minor, ref Int32 minimi)
        {
            if (major == 1 && minor < 3)
            {
                ini.SetSectionValue("Display", "ShowBlanks", false.ToString());
                ini.SetSectionValue("Display", "ShowLineFeed", false.ToString());
                ini.SetSectionValue("Display", "ShowTab", false.ToString());
                ini.SetSectionValue("Display", "ShowDirectional", false.ToString());
                ini.SetSectionValue("Version", "VersionNo", "1.3.0");

                minor = 3;
                minimi = 0;
            }
        }
    }
}
