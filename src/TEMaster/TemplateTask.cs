/*
 * Holds one task line of a template. It records which task definition the line uses, a name and a
 * planned duration as a double. Unlike Task, it has no project, database, language, progress
 * counts or dates.
 */
using System;

namespace TEMaster
{
    [Serializable]
    public class TemplateTask : DBObject
    {
        private Guid _id;
        private Guid _taskdefinitionid;
        private string _taskname;
        private double _taskduration;

        public TemplateTask()
        {
        }

        public TemplateTask(Guid id, Guid taskdefinitionid, string taskname, double taskduration)
        {
	    _id = id;
	    _taskdefinitionid = taskdefinitionid;
	    _taskname = taskname;
	    _taskduration = taskduration;
	}

	public Guid Id
	{
	    get { return _id; }
	    set { _id = value; }
	}

	public Guid TaskDefinitionId
	{
	    get { return _taskdefinitionid; }
	    set { _taskdefinitionid = value; }
	}

	public string TaskName
	{
	    get { return _taskname; }
	    set { _taskname = value; }
	}

	public double TaskDuration
	{
	    get { return _taskduration; }
	    set { _taskduration = value; }
	}
    }
}
