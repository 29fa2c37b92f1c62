/*
 * Holds one task in a project, as work on a database for one target language under a task
 * definition. It tracks progress as counts of total and done texts. It also carries a TaskState
 * and optional start and finish dates with a duration. Name and type are fixed at construction.
 * The other values can be changed later.
 */
using System;

namespace TEMaster
{
    /// <summary>
    /// Progress state of a task. Separate from the per-text EditState.
    /// </summary>
    public enum TaskState
    {
	Finished,
	NotFinished,
	Problem,
	ProblemSolved
    }

    public class Task : DBObject
    {
	private Guid _id;
	private Guid _projectid;
	private Guid _databaseid;
	private Guid _taskdefinitionid;
	private string _taskname;
	private TaskType _tasktype;
	private Guid _targetlanguageid;
	/// <summary>
	/// The target language name is stored next to its id and is not derived from it. The two can
	/// drift apart if only one is set.
	/// </summary>
	private string _targetlanguage;
	/// <summary>
	/// Total number of texts in the task. TextNDone counts the finished ones, and nothing here
	/// keeps done at or below total.
	/// </summary>
	private int _textntotal;
	private int _textndone;
	private TaskState _taskstate;
	private Nullable<DateTime> _startdate;
	private double _duration;
	private Nullable<DateTime> _finishdate;

	public Task()
	{
	}

	public Task(Guid id, Guid projectid, Guid databaseid, Guid taskdefinitionid, string taskname, TaskType tasktype, Guid targetlanguageid, string targetlanguage, int textntotal, int textndone, TaskState state, Nullable<DateTime> startdate, double duration, Nullable<DateTime> finishdate)
	{
	    _id = id;
	    _projectid = projectid;
	    _databaseid = databaseid;
	    _taskdefinitionid = taskdefinitionid;
	    _taskname = taskname;
	    _tasktype = tasktype;
	    _targetlanguageid = targetlanguageid;
	    _targetlanguage = targetlanguage;
	    _textntotal = textntotal;
	    _textndone = textndone;
	    _taskstate = state;
	    _startdate = startdate;
	    _duration = duration;
	    _finishdate = finishdate;
	}

	public Guid Id
	{
	    get { return _id; }
	    set { _id = value; }
	}

	public Guid ProjectId
	{
	    get { return _projectid; }
	    set { _projectid = value; }
	}

	public Guid DatabaseId
	{
	    get { return _databaseid; }
	    set { _databaseid = value; }
	}

	public Guid TaskDefinitionId
	{
	    get { return _taskdefinitionid; }
	    set { _taskdefinitionid = value; }
	}

	/// <summary>
	/// Read-only. Set only by the full constructor, so a parameterless Task has a null name.
	/// </summary>
	public string TaskName
	{
	    get { return _taskname; }
	}

	/// <summary>
	/// Read-only. A parameterless Task keeps the default value 0, which is TaskType.Project.
	/// </summary>
	public TaskType TaskType
	{
	    get { return _tasktype; }
	}
	
	public string TargetLanguage
	{
	    get { return _targetlanguage; }
	    set { _targetlanguage = value; }
	}

	public Guid TargetLanguageId
	{
	    get { return _targetlanguageid; }
	    set { _targetlanguageid = value; }
	}

	public int TextNTotal
	{
	    get { return _textntotal; }
	    set { _textntotal = value; }
	}

	public int TextNDone
	{
	    get { return _textndone; }
	    set { _textndone = value; }
	}

	public TaskState TaskState
	{
	    get { return _taskstate; }
	    set { _taskstate = value; }
	}

	public Nullable<DateTime> StartDate
	{
	    get { return _startdate; }
	    set { _startdate = value; }
	}

	public double Duration
	{
	    get { return _duration; }
	    set { _duration = value; }
	}

	public Nullable<DateTime> FinishDate
	{
	    get { return _finishdate; }
	    set { _finishdate = value; }
	}
    }
}
