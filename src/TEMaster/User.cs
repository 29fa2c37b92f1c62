/*
 * Holds one user: login and full names, extra info and a role id. It also has the same nullable
 * permission flags as Role and activity timestamps. TaskRights reads the TransR to StateW flags
 * and IsAdmin to decide what the user may do in a task. User itself applies no rule to any flag.
 * The flags are separate from the role's, and nothing here copies them from the role named by
 * UserRoleId.
 */
using System;

namespace TEMaster
{
    public class User : DBObject
    {
        private Guid _id;
        private string _username;
        private string _fullname;
        private string _additionalinfo;
        /// <summary>
        /// Refers to a Role by id only. The user's own flag fields are not loaded from it here.
        /// </summary>
        private Guid _userroleid;
        /// <summary>
        /// Like the role flags, each can be null, true or false. TaskRights passes the value to
        /// TEMasterDB.IsAllowed and does not read it directly.
        /// </summary>
        private bool? _isadmin;
        private bool? _canseeprojects;
        private bool? _cancreateprojects;
        private bool? _canadminroles;
        private bool? _canadminusers;
        private bool? _canseeothertasks;
        private bool? _cancreatetasks;
        private bool? _canassigntasks;
        private bool? _canseeproject;
        private bool? _caneditproject;
        /// <summary>
        /// Public field set to the local time when the object is created, even when it is then
        /// filled from stored data.
        /// </summary>
        public System.DateTime CreationDate = System.DateTime.Now;
        /// <summary>
        /// These dates start at DateTime.MinValue until they are assigned.
        /// </summary>
        public System.DateTime LastActivityDate = System.DateTime.MinValue;
        public System.DateTime LastLoginDate = System.DateTime.MinValue;
        public System.DateTime LastPasswordChangeDate = System.DateTime.MinValue;
        /// <summary>
        /// Read and write pairs for translation, terminology, translation memory and text state.
        /// These are the flags the TaskRights properties check.
        /// </summary>
        private bool? _trans_r, _trans_w;
        private bool? _term_r, _term_w;
        private bool? _tm_r, _tm_w;
        private bool? _state_r, _state_w;

        public User()
        {
        }
        
        public User(Guid id, string username, string fullname, Guid userroleid)
        {
	    _id = id;
	    _username = username;
	    _fullname = fullname;
	    _userroleid = userroleid;
	}

	public Guid Id
	{
	    get { return _id; }
	    set { _id = value; }
	}

	public string UserName
	{
	    get { return _username; }
	    set { _username = value; }
	}

	public string FullName
	{
	    get { return _fullname; }
	    set { _fullname = value; }
	}

	public Guid UserRoleId
	{
	    get { return _userroleid; }
	    set { _userroleid = value; }
	}

	public string AdditionalInfo
	{
	    get { return _additionalinfo; }
	    set { _additionalinfo = value; }
	}

	public bool? IsAdmin
	{
	    get { return _isadmin; }
	    set { _isadmin = value; }
	}

	public bool? CanSeeProjects
	{
	    get { return _canseeprojects; }
	    set { _canseeprojects = value; }
	}

	public bool? CanCreateProjects
	{
	    get { return _cancreateprojects; }
	    set { _cancreateprojects = value; }
	}

	public bool? CanAdminRoles
	{
	    get { return _canadminroles; }
	    set { _canadminroles = value; }
	}

	public bool? CanAdminUsers
	{
	    get { return _canadminusers; }
	    set { _canadminusers = value; }
	}

	public bool? CanSeeOtherTasks
	{
	    get { return _canseeothertasks; }
	    set { _canseeothertasks = value; }
	}

	public bool? CanCreateTasks
	{
	    get { return _cancreatetasks; }
	    set { _cancreatetasks = value; }
	}

	public bool? CanAssignTasks
	{
	    get { return _canassigntasks; }
	    set { _canassigntasks = value; }
	}
	
	public bool? CanSeeProject
	{
	    get { return _canseeproject; }
	    set { _canseeproject = value; }
	}

	public bool? CanEditProject
	{
	    get { return _caneditproject; }
	    set { _caneditproject = value; }
	}

	public bool? TransR
	{
	    get { return _trans_r; }
	    set { _trans_r = value; }
	}

	public bool? TransW
	{
	    get { return _trans_w; }
	    set { _trans_w = value; }
	}

	public bool? TermR
	{
	    get { return _term_r; }
	    set { _term_r = value; }
	}

	public bool? TermW
	{
	    get { return _term_w; }
	    set { _term_w = value; }
	}

	public bool? TmR
	{
	    get { return _tm_r; }
	    set { _tm_r = value; }
	}

	public bool? TmW
	{
	    get { return _tm_w; }
	    set { _tm_w = value; }
	}
	
	public bool? StateR
	{
	    get { return _state_r; }
	    set { _state_r = value; }
	}

	public bool? StateW
	{
	    get { return _state_w; }
	    set { _state_w = value; }
	}
   }
}
