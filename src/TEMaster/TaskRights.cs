/*
 * Works out what a user may do within one type of task. Each permission property reads one or two
 * of the user's nullable flags through TEMasterDB.IsAllowed. A null user is granted every
 * permission. IsSupportedEditState limits which edit states a task type accepts. ResolveSystemTask
 * maps the empty task id to the ReadOnly type.
 */
using System;

namespace TEMaster
{
    /// <summary>
    /// The values are given explicitly. ReadOnly sits apart at 999.
    /// </summary>
    public enum TaskType
    {
	Project               =   0,
	Preparation           =   1,
	TerminologyCreation   =   2,
	TerminologyTranslation=   3,
	Translation           =   4,
	Correction            =   5,
	Revision              =   6,
	CentralQA             =   7,
	ReadOnly              = 999,
    }

    public class TaskRights
    {
	private User m_user;
	private TaskType m_tasktype;

	/// <summary>
	/// An undefined value such as (TaskType)42 falls back to Project. IsSupportedEditState then
	/// reaches its default branch and accepts every state.
	/// </summary>
	public TaskRights(User user, TaskType tasktype)
	{
	    m_user = user;
	    if (Enum.IsDefined(typeof(TaskType), tasktype))
	    {
		m_tasktype = tasktype;
	    }
	    else
	    {
		m_tasktype = TaskType.Project;
	    }
	}

	public User User
	{
	    get { return m_user; }
	}

	public TaskType TaskType
	{
	    get { return m_tasktype; }
	}

	public bool IsAdmin
	{
	    get
	    {
		// With no user, the check short-circuits to true, so every property of this class grants
		// access.
		return m_user == null  ||  TEMasterDB.IsAllowed(m_user.IsAdmin);
	    }
	}

	public bool CanReadTranslation
	{
	    get
	    {
		return m_user == null  ||  TEMasterDB.IsAllowed(m_user.TransR);
	    }
	}

	public bool CanWriteTranslation
	{
	    get
	    {
		return m_user == null  ||  TEMasterDB.IsAllowed(m_user.TransW);
	    }
	}

	public bool CanReadTerminology
	{
	    get
	    {
		return m_user == null  ||  TEMasterDB.IsAllowed(m_user.TermR);
	    }
	}

	public bool CanWriteTerminology
	{
	    get
	    {
		return m_user == null  ||  TEMasterDB.IsAllowed(m_user.TermW);
	    }
	}

	/// <summary>
	/// Source and target terminology writes use the same TermW flag as CanWriteTerminology. The
	/// same holds for creating terminology below.
	/// </summary>
	public bool CanWriteTerminologySource
	{
	    get
	    {
		return m_user == null  ||  TEMasterDB.IsAllowed(m_user.TermW);
	    }
	}

	public bool CanWriteTerminologyTarget
	{
	    get
	    {
		return m_user == null  ||  TEMasterDB.IsAllowed(m_user.TermW);
	    }
	}

	public bool CanCreateOrAddTerminology
	{
	    get
	    {
		return m_user == null  ||  TEMasterDB.IsAllowed(m_user.TermW);
	    }
	}

	public bool CanReadTranslationMemory
	{
	    get
	    {
		return m_user == null  ||  TEMasterDB.IsAllowed(m_user.TmR);
	    }
	}

	public bool CanWriteTranslationMemory
	{
	    get
	    {
		return m_user == null  ||  TEMasterDB.IsAllowed(m_user.TmW);
	    }
	}

	public bool CanCreateOrAddTranslationMemory
	{
	    get
	    {
		return m_user == null  ||  TEMasterDB.IsAllowed(m_user.TmW);
	    }
	}

	/// <summary>
	/// Needs both flags: write access to translations and read access to the translation memory.
	/// Each flag gets its own null-user check.
	/// </summary>
	public bool CanTMTranslateAutomatically
	{
	    get
	    {
		return (m_user == null || TEMasterDB.IsAllowed(m_user.TransW))
		    && (m_user == null || TEMasterDB.IsAllowed(m_user.TmR));
	    }
	}

	/// <summary>
	/// Importing files and importing translations both depend only on TransW.
	/// </summary>
	public bool CanImportFiles
	{
	    get
	    {
		return m_user == null || TEMasterDB.IsAllowed(m_user.TransW);
	    }
	}

	public bool CanImportTranslation
	{
	    get
	    {
		return m_user == null || TEMasterDB.IsAllowed(m_user.TransW);
	    }
	}

	public bool CanReadTextState
	{
	    get
	    {
		return m_user == null || TEMasterDB.IsAllowed(m_user.StateR);
	    }
	}

	public bool CanWriteTextState
	{
	    get
	    {
		return m_user == null || TEMasterDB.IsAllowed(m_user.StateW);
	    }
	}

	/// <summary>
	/// Example: a Translation task accepts Edited, Translated and Question, but not Approved.
	/// Project, CentralQA and any other value not listed accept every state.
	/// </summary>
	public bool IsSupportedEditState(EditState state)
	{
	    switch (m_tasktype)
	    {
	    case TaskType.Preparation:
		return state == EditState.NotEdited
		    || state == EditState.Edited;
	    case TaskType.TerminologyCreation:
	    case TaskType.TerminologyTranslation:
	    case TaskType.ReadOnly:
		return false;
	    case TaskType.Translation:
		return state == EditState.Edited
		    || state == EditState.Translated
		    || state == EditState.Question;
	    case TaskType.Correction:
	    case TaskType.Revision:
		return state == EditState.NeedsCorrection
		    || state == EditState.Approved;
	    default:
		return true;
	    }
	}

	/// <summary>
	/// Only Guid.Empty resolves, to ReadOnly. Any other id throws an ArgumentException naming the
	/// taskid parameter.
	/// </summary>
	public static TaskType ResolveSystemTask(Guid taskid)
	{
	    if (taskid == Guid.Empty)
		return TaskType.ReadOnly;
	    else
		throw new ArgumentException("unknown system task id", "taskid");
	}
    }
}
