/*
 * Holds one template record as a serializable data object: an identifier, a name and a
 * description, each exposed as a plain read-write property that stores any value without checks.
 */
using System;

namespace TEMaster
{
    /// <summary>
    /// A project template (tbl_templates): a named list of template tasks.
    /// </summary>
    [Serializable]
    public class Template : DBObject
    {
        private Guid _id;
        private string _name;
        private string _description;

        public Template()
        {
        }

        /// <summary>
        /// Stores the three values as given; null strings and an empty Guid are accepted.
        /// </summary>
        public Template(Guid id, string name, string description)
        {
            _id = id;
            _name = name;
            _description = description;
        }

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
    }
}
