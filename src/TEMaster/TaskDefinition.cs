/*
 * Names one kind of task, with a description and a step number. Task and TemplateTask refer to it
 * through TaskDefinitionId. Nothing here orders or validates the step numbers.
 */
using System;

namespace TEMaster
{
    public class TaskDefinition : DBObject
    {
        private Guid _id;
        private string _taskname;
        private string _description;
        private int _taskstep;

        public TaskDefinition()
        {
        }
        
        public TaskDefinition(Guid id, string taskname, string description, int taskstep)
        {
	    _id = id;
	    _taskname = taskname;
	    _description = description;
	    _taskstep = taskstep;
	}

	public Guid Id
	{
	    get { return _id; }
	    set { _id = value; }
	}

	public string TaskName
	{
	    get { return _taskname; }
	    set { _taskname = value; }
	}

	public string Description
	{
	    get { return _description; }
	    set { _description = value; }
	}

	public int TaskStep
	{
	    get { return _taskstep; }
	    set { _taskstep = value; }
	}
    }
}
