/*
 * Links a source language and a target language by their ids under a pair id. All three ids are
 * settable. The parameterless constructor leaves each of them as Guid.Empty.
 */
using System;

namespace TEMaster
{
    [Serializable]
    public class LanguagePair : DBObject
    {
	private Guid _id;
	private Guid _sourcelanguageid;
	private Guid _targetlanguageid;

	public LanguagePair()
	{
	}

	public LanguagePair(Guid id, Guid srclangid, Guid tgtlangid)
	{
	    _id = id;
	    _sourcelanguageid = srclangid;
	    _targetlanguageid = tgtlangid;
	}

	public Guid Id
	{
	    get { return _id; }
	    set { _id = value; }
	}

	public Guid SourceLanguageId
	{
	    get { return _sourcelanguageid; }
	    set { _sourcelanguageid = value; }
	}
	
	public Guid TargetLanguageId
	{
	    get { return _targetlanguageid; }
	    set { _targetlanguageid = value; }
	}
    }
}
