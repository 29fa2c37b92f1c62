using System;

namespace TEMaster
{
    /// <summary>
    /// Base of the master database records: who created and last changed a row, and when.
    /// </summary>
    [Serializable]
    public class DBObject
    {
        private string _createuser;
        private DateTime _createdate;
        private string _changeuser;
        private DateTime _changedate;

        public string CreateUser
        {
            get { return _createuser; }
            set { _createuser = value; }
        }

        public DateTime CreateDate
        {
            get { return _createdate; }
            set { _createdate = value; }
        }

        public string ChangeUser
        {
            get { return _changeuser; }
            set { _changeuser = value; }
        }

        public DateTime ChangeDate
        {
            get { return _changedate; }
            set { _changedate = value; }
        }
    }
}
