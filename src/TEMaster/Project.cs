/*
 * Holds one project: its name, source language id, start date, a duration as a double and an
 * optional finish date. The type keeps each value as given. It does not relate the duration to the
 * start or finish date.
 */
using System;

namespace TEMaster
{
    public class Project : DBObject
    {
        private Guid _id;
        private string _name;
        private Guid _sourcelanguageid;
        private DateTime _startdate;
        private double _duration;
        /// <summary>
        /// Nullable, so a project can exist without a finish date. The parameterless constructor
        /// leaves it null.
        /// </summary>
        private Nullable<DateTime> _finishdate;

        public Project()
        {
        }

        public Project(Guid id, string name, Guid sourcelanguageid, DateTime startdate, double duration, Nullable<DateTime> finishdate)
        {
	    _id = id;
	    _name = name;
	    _sourcelanguageid = sourcelanguageid;
	    _startdate = startdate;
	    _duration = duration;
	    _finishdate = finishdate;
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

	public Guid SourceLanguageId
	{
	    get { return _sourcelanguageid; }
	    set { _sourcelanguageid = value; }
	}

	public DateTime StartDate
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
