using System;
using System.Collections.Generic;//interface collection
using System.Linq;
using Telvinia.Globalization;

namespace Telvinia.TE.Components.Search
{
	/// <summary>
	/// this stores all info about the current search to be processed
	/// </summary>
	public class SearchEventArgs : ICloneable
	{
		
		//action cache object
		//hirachy:: Engine Bit stream as Search=>Mask=>
    	//extrasettings = as delivered from libcontructor 
		//options == extrasettings but with saved defaults added
		//set = saved settings
		protected Searchsettings _settings;
		string _searchString;
		protected SearchExtraSettings _options;
		//------PROPERTIES---------------
	    public ISearchEngine Engine {get;set;}
	    public SearchAction Action {get;set;}
	    public Searchsettings Settings{get{return _settings;}set{_settings=value;}}
	    public string SearchText//two semantic meanings >> New search and resume search
	    {get{return _searchString;}set{_searchString = value;}}
	    public string ReplaceText {get;set;}
	    public bool Invert{get;set;}
	    public bool SearchDown{get;set;}
	    public int[] ColIndices {get;set;}
	    public SearchExtraSettings Options{get{return _options;}set{_options=value;}}
		//-------														   		
		//------MASK-------------
	   public bool MatchCase{get{return _options.matchCase;}}
	   public bool MatchWord{get{return _options.wholeWord;}}
	   public bool MatchCell{get{return _options.wholeCell;}}
		//-------
	    public GridPosition SearchStart {get;set;}
		public bool ResetStart {get;set;}//DataGridView do not forget it
		
		public virtual object Clone()
		{
			var result = new SearchEventArgs()
			{
				SearchText = SearchText,
				Action = Action,
				Options = Options,
				ReplaceText = ReplaceText,
				SearchDown = SearchDown,
				Engine = Engine,
			};
			return result;
		}
	}

}
