using System;

using Telvinia.TE.Components;

namespace Telvinia.Data.RalroRix
{
    /// <summary> Parses the Data for a TextData into and IDocument 
    ///   and vice versa
    /// </summary>
    public class TextParser : TextParserBase
    {
	    public TextParser() : base()
	    {
	    }

	    /// <summary> Parses the above mentioned Data for a Data into an IDocument 
	    /// and return the IDocument
	    /// </summary>
	    public override IDocument ParseData(String data)
	    {
		    IDocument doc;
		
		    doc = new Document(default(TEContentTypes));
            doc.DefaultFormat.Font = _def_font;
            doc.DefaultFormat.BgColor = _def_bg_color;
            doc.DefaultFormat.FgColor = _def_fg_color;

		    // the parsed text is no edit to undo (as in the other parsers)
		    doc.UndoStack.AcceptChanges = false;
		    doc.Insert(0, 0, data);
		    doc.UndoStack.AcceptChanges = true;
	
		    return doc;
	    }

	    /// <summary> Returns a String from a IDocument
	    /// </summary>
	    public override string GetData(IDocument doc)
	    {
		    return doc.GetText();
	    }
	
    }
}
