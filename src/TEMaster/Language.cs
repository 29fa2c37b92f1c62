/*
 * Holds one language: an id, a culture code read through LanguageISO and a full name. Only the id
 * can be changed after construction.
 */
using System;

namespace TEMaster
{
    public class Language : DBObject
    {
	private Guid _id;
	private string _culture;
	private string _language_full;

	public Language()
	{
	}

	public Language(Guid id, string culture, string fullname)
	{
	    _id = id;
	    _culture = culture;
	    _language_full = fullname;
	}

	public Guid Id
	{
	    get { return _id; }
	    set { _id = value; }
	}

	public string LanguageFull
	{
	    get { return _language_full; }
	}

	public string LanguageISO
	{
	    get { return _culture; }
	}
    }
}
