/*
 * Chooses a text parser from a content type, given either as a string or as a parsed
 * TEContentType. WinCCFlex and TIAV11 each get their own parser, and every other value gets the
 * plain TextParser. CreateDocument parses the type string, picks a parser and returns that
 * parser's IDocument for the content.
 */
using System;

namespace Telvinia.Data.RalroRix {
	public static class TextParserFactory {
		#region Methoden

		public static TextParserBase GetParser(string contenttype) {
			Telvinia.TE.Components.TEContentType type = Telvinia.TE.Components.TEContentType.ParseContentType(contenttype);

			switch (type.Value) {
				case Telvinia.TE.Components.TEContentTypes.WinCCFlex:
					return new TextParserWinCCFlex();
				case Telvinia.TE.Components.TEContentTypes.TIAV11:
					return new TextParserTIAV11();
				default:
					return new TextParser();
			}
		}

		public static TextParserBase GetParser(Telvinia.TE.Components.TEContentType contenttype) {
			// A null content type is handled like an unknown one and gets the plain TextParser.
			if(contenttype == null)
				return new TextParser();

			switch (contenttype.Value) {
				case Telvinia.TE.Components.TEContentTypes.WinCCFlex:
					return new TextParserWinCCFlex();
				case Telvinia.TE.Components.TEContentTypes.TIAV11:
					return new TextParserTIAV11();
				default:
					return new TextParser();
			}
		}

		public static IDocument CreateDocument(String contenttypestr, String content) {
			Telvinia.TE.Components.TEContentType contenttype = Telvinia.TE.Components.TEContentType.ParseContentType(contenttypestr);

			TextParserBase parser = GetParser(contenttype);

			return parser.ParseData(content);
		}

		#endregion
	}
}
