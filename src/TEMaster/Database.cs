/*
 * Holds one versioned database record: its server, port, owning project, version number and text,
 * and the ids of the previous and next versions. The stored name is the internal form, such as
 * "trans_rohstoff_V1". Databasename strips that form back to the bare name, and the other name
 * properties build on it. The Version setter rebuilds the internal name from the bare name, so the
 * name and the number stay in step. Clone copies every field into a new instance. Equals compares
 * by bare name, server, port and version, and ignores Id.
 */
using System;
using System.Text.RegularExpressions;

namespace TEMaster
{
    [Serializable]
    public class Database : DBObject, ICloneable, IEquatable<Database>
    {
        private Guid _id;
        private string _databasename;
        private string _server;
        private int _port;
	private int _version;
	private string _versiontext;
	private Guid _projectid;
	private Guid _previousversionid;
	private Guid _nextversionid;

        public Database() 
        {
        }

	public Database(Guid id, string dbname, string server, int port,
		Guid projectid,
		int version, string versiontext,
		Guid previousversionid, Guid nextversionid)
	{
	    _id = id;
	    _databasename = dbname;
	    _server = server;
	    _port = port;
	    _projectid = projectid;
	    _version = version;
	    _versiontext = versiontext;
	    _previousversionid = previousversionid;
	    _nextversionid = nextversionid;
        }

	public Guid Id
	{
	    get { return _id; }
            set { _id = value; }
        }

	/***********************************************************************
	 * Get the database name without the version tag, e.g. "rohstoff"
	***********************************************************************/
	public string Databasename
	{
	    get
	    {
		// Trace: "trans_rohstoff_V1" loses the 6-character prefix to give "rohstoff_V1". The regex
		// then finds "_V1" at the end, and Remove cuts from the last '_' to give "rohstoff".
		string dbname = _databasename;

		if (dbname.StartsWith("trans_"))
		{
		    dbname = dbname.Substring(6);
		}
		// The suffix is cut only when it is "_V" plus digits at the very end. A name such as
		// "rohstoff_X" or "rohstoff_V" keeps its last underscore part.
		if (Regex.Match(dbname, @"_V\d+$").Success)
		{
		    dbname = dbname.Remove(dbname.LastIndexOf('_'));
		}

                return dbname;
	    }
	}

	/***********************************************************************
	 * Get the database name with the version tag, e.g. "rohstoff V1"
	 ***********************************************************************/
	public string DatabasenameVersion
	{
	    // Uses the version field, not any suffix left in the stored name. Example:
	    // "trans_rohstoff_V1" with _version 1 gives "rohstoff V1".
	    get { return Databasename + " V" + _version; }
	}

	/***********************************************************************
	 * Get the internal database name with the version tag,
	 * e.g. "trans_rohstoff_V1".
	 * 
	 * This is the actual database name on the server.
	 ***********************************************************************/
	public string DatabasenameInternal
	{
	    get { return _databasename; }
	}

	public string Server
	{
	    get { return _server; }
	    set { _server = value; }
	}

	public int Port
	{
	    get { return _port; }
	    set { _port = value; }
	}

	public string FullName
	{
	    get { return string.Format("{0}@{1}:{2} Version {3}",
		    Databasename, _server, _port, _version); }
	}

	public Guid ProjectId
	{
	    get { return _projectid; }
	    set { _projectid = value; }
	}

	public int Version
	{
	    get { return _version; }
	    // Rewrites the internal name around the new number. "trans_rohstoff_V1" set to 2 becomes
	    // "trans_rohstoff_V2". A name without the prefix, such as "rohstoff", becomes
	    // "trans_rohstoff_V2" as well.
	    set
	    {
		_version = value;
		// The null check keeps Databasename from running on an unset name, since its StartsWith
		// call would throw on null.
		if (_databasename != null)
		    _databasename = "trans_" + Databasename + "_V" + _version;
	    }
	}

	public string VersionText
	{
	    get { return _versiontext; }
	    set { _versiontext = value; }
	}

	public Guid PreviousVersionId
	{
	    get { return _previousversionid; }
	    set { _previousversionid = value; }
	}

	public Guid NextVersionId
	{
	    get { return _nextversionid; }
	    set { _nextversionid = value; }
	}

	/*** ICloneable ***/

	public object Clone()
	{
	    return new Database(_id, _databasename, _server, _port,
		    _projectid, _version, _versiontext,
		    _previousversionid, _nextversionid);
	}

	/*** IEquatable ***/
	
	public bool Equals(Database other)
	{
	    // Two records with different Ids but the same bare name, server, port and version count as
	    // equal.
	    return   Databasename == other.Databasename
		  && Server == other.Server
		  && Port == other.Port
		  && _version == other.Version;
	}
    }
}
