/*
 * Holds a project database's descriptive fields and its audit fields (creation and change date and
 * user, version) as one object, with System.ComponentModel Category and DisplayName attributes
 * that group and label it for a property grid. The first category's values can be changed after
 * construction. The Misc values are get-only and come only from the constructor.
 */
using System;
using System.ComponentModel;

namespace Telvinia.TE.DataSource
{
    public class DBProperties
    {
        private string _Art;
        private string _KundenNr;
        private string _OrgName;
        private bool _StateFinished;
        private string _ProjektNr;
        private string _Cultures;
        private string _ProjektTyp;
        private DateTime _CreateDate, _ChangeDate;
        private string _CreateUser, _ChangeUser;
        private int _Version;

        /// <summary>
        /// The numbered prefixes in the category and display names set the display order, because a
        /// property grid sorts both alphabetically. That order differs from declaration order:
        /// Fertig shows second.
        /// </summary>
        [Category("1. Project description"), DisplayName("  1. Art")]
        public string Art
        {
            get { return _Art; }
            set { _Art = value; }
        }

        [Category("1. Project description"), DisplayName("  3. KundenNummer")]
        public string KundenNummer
        {
            get { return _KundenNr; }
            set { _KundenNr = value; }
        }

        [Category("1. Project description"), DisplayName("  4. OrgName")]
        public string OrgName
        {
            get { return _OrgName; }
            set { _OrgName = value; }
        }

        /// <summary>
        /// Shown as Fertig but stored in _StateFinished, which the constructor's statefinished
        /// parameter sets.
        /// </summary>
        [Category("1. Project description"), DisplayName("  2. Fertig")]
        public bool Fertig
        {
            get { return _StateFinished; }
            set { _StateFinished = value; }
        }

        [Category("1. Project description"), DisplayName("  5. ProjektNummer")]
        public string ProjektNummer
        {
            get { return _ProjektNr; }
            set { _ProjektNr = value; }
        }

        [Category("1. Project description"), DisplayName("  6. Sprachen")]
        public string Sprachen
        {
            get { return _Cultures; }
            set { _Cultures = value; }
        }

        [Category("1. Project description"), DisplayName("  7. Projektierung")]
        public string Projektierung
        {
            get { return _ProjektTyp; }
            set { _ProjektTyp = value; }
        }

        /// <summary>
        /// With no setter, a grid shows this entry and the other Misc entries as read-only.
        /// </summary>
        [Category("2. Misc"), DisplayName("  CreateDate")]
        public DateTime CreateDate
        {
            get { return _CreateDate; }
        }

        [Category("2. Misc"), DisplayName("  ChangeDate")]
        public DateTime ChangeDate
        {
            get { return _ChangeDate; }
        }

        [Category("2. Misc"), DisplayName("  CreateUser")]
        public string CreateUser
        {
            get { return _CreateUser; }
        }

        [Category("2. Misc"), DisplayName("  ChangeUser")]
        public string ChangeUser
        {
            get { return _ChangeUser; }
        }

        [Category("2. Misc"), DisplayName("  Version")]
        public int Version
        {
            get { return _Version; }
        }

        /// <summary>
        /// Copies arguments into their backing fields without checks, so null strings pass straight
        /// through to the getters. This is the only place the Misc fields are set.
        /// </summary>
        public DBProperties(string art, string kundennr, string orgname,
            string projektnr, string languages, string projecttype, string dbname,
            int version, bool statefinished, DateTime createdate, DateTime changedate,
            string createuser, string changeuser)
        {
            _Art = art;
            _KundenNr = kundennr;
            _OrgName = orgname;
            _ProjektNr = projektnr;
            _Cultures = languages;
            _ProjektTyp = projecttype;
            _Version = version;
            _StateFinished = statefinished;
            _CreateDate = createdate;
            _ChangeDate = changedate;
            _CreateUser = createuser;
            _ChangeUser = changeuser;
        }
    }
}
