/*
 * Describes a named role. It carries an optional base role, project and task ids that scope it,
 * and a set of nullable permission flags. Each flag is a bool?, so a role can leave a permission
 * unset instead of false. The same flag set appears on User. There TaskRights reads it through
 * TEMasterDB.IsAllowed. The role itself only stores the values and applies no rule to them.
 */
using System;

namespace TEMaster
{
    [Serializable]
    public class Role : DBObject
    {
        private Guid _id;
        /// <summary>
        /// Starts as "" rather than null, so a role built with the parameterless constructor has an
        /// empty name and description. The three-argument constructor can still store null.
        /// </summary>
        private string _rolename = "";
        private string _description = "";
        /// <summary>
        /// The base role is held both as an id and as a name. The two are set separately and
        /// nothing here keeps them consistent.
        /// </summary>
        private Guid _baseroleid;
        private string _baserolename;
        private bool? _isadmin;
        private bool? _canseeprojects;
        private bool? _cancreateprojects;
        private bool? _canadminroles;
        private bool? _canadminusers;
        private bool? _canseeothertasks;
	/// <summary>
	/// Guid.Empty until set. The role does not check this against any project.
	/// </summary>
	private Guid _projectid;
        private bool? _cancreatetasks;
        private bool? _canassigntasks;
        private bool? _canseeproject;
        private bool? _caneditproject;
	/// <summary>
	/// Guid.Empty until set, like ProjectId.
	/// </summary>
	private Guid _taskid;
	/// <summary>
	/// Read and write flags for four areas: translation, terminology, translation memory and text
	/// state. These match the User flags that TaskRights checks.
	/// </summary>
	private bool? _trans_r, _trans_w;
	private bool? _term_r, _term_w;
	private bool? _tm_r, _tm_w;
	private bool? _state_r, _state_w;

        public Role()
        {
        }

        public Role(Guid id, string rolename, string desc)
        {
	    _id = id;
	    _rolename = rolename;
	    _description = desc;
	}

	public Guid Id
	{
	    get { return _id; }
	    set { _id = value; }
	}

	public string RoleName
	{
	    get { return _rolename; }
	    set { _rolename = value; }
	}

	public string Description
	{
	    get { return _description; }
	    set { _description = value; }
	}

	public Guid BaseRoleId
	{
	    get { return _baseroleid; }
	    set { _baseroleid = value; }
	}

	public string BaseRoleName
	{
	    get { return _baserolename; }
	    set { _baserolename = value; }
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

	public Guid ProjectId
	{
	    get { return _projectid; }
	    set { _projectid = value; }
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

	public Guid TaskId
	{
	    get { return _taskid; }
	    set { _taskid = value; }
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
