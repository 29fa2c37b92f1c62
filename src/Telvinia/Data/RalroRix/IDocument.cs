/*
 * Contract for an editable document that combines a text buffer, embedded images and formatting,
 * with selection state, an undo stack and change events. Locations are given either as IPosition
 * values or as integer offsets or line and column numbers. Many offset-based methods come in pairs
 * suffixed WONLCR and W_NLCR, and callers must pick the variant that matches the offsets they
 * hold. The backing image store, text buffer and formatting manager are also exposed as
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;

using Telvinia.Data.RalroRix.Formatting;
using Telvinia.TE;
using Telvinia.TE.Components;
using Telvinia.Globalization;

namespace Telvinia.Data.RalroRix
{
	public interface IDocument
	{
		ImageContent _imagecontent { get; }

		TextBuffer _textbuffer { get; }

		FormattingManager _formatmanager { get; }

		IPosition CreatePos();

		/// <summary>
		/// This overload returns an IDocSegment for a start and stop, while the parameterless
		/// overload returns a single IPosition.
		/// </summary>
		IDocSegment CreatePos(int start, int stop);

		string GetText();

		string GetLine(int line);

		string GetText(int start, int length);

		string GetText(IPosition start, IPosition end);

		string GetText(GeneralSelection seg);

		string GetTextBufferText();

		string GetTextBufferText(int soff, int len);

		IPosition GetTextPosition(IPosition offset);

		int LineCount { get; }

		int GetLineLength(int line);

		/// <summary>
		/// Returns one line's range as a GeneralSelection; getAllLineIndices returns the ranges as
		/// an array.
		/// </summary>
		GeneralSelection getLineIndices(int line);

		IPosition SelectionStart { get; }

		IPosition SelectionEnd { get; }

		bool HasSelected { get; }

		int removeNLCRfromOffset(int offset);

		int includeNLCRtoOffset(int offset);

		int GetLineStart(int line);

		IPosition[] GetImagePositions(int line);

		IPosition[] GetImagePositions();

		ImageEntry[] GetImages();

		ImageEntry[] GetImages(int line);

		ImageEntry[] GetImages(IPosition p, int length);

		ImageEntry[] GetImages(int line, int column, int length);

		System.Collections.Generic.IDictionary<IPosition, ImageEntry> getImageDictionary(int line);

		bool HasImageAt(IPosition pos, int length);

		bool HasImageAt(int line, int column, int length);

		FormatInformation DefaultFormat { get; set; }

		FormatInformation[] Formats { get; }

		FormatInformation[] GetFormats(IPosition Start, IPosition Length);

		FormatInformation[] GetFormats(int line);

		bool SelectionHasImage { get; }

		bool ReadOnly { get; set; }

		int SelectionLength { get; }

		void Select(IPosition start, IPosition stop);

		void SelectWONLCR(int start, int stop);

		void SelectW_NLCR(int start, int stop);

		int Size { get; }

		/// <summary>
		/// DocumentChanged and FormatChanged carry typed arguments; TextChanged, Cleared and
		/// SelectionChanged use plain EventHandler.
		/// </summary>
		event DocumentEventHandler DocumentChanged;

        event FormatEventHandler FormatChanged;

		event EventHandler TextChanged;

		event EventHandler Cleared;

        event EventHandler SelectionChanged;
	 	
		int GetTextOffsetWONLCR(IPosition p);

		int GetTextOffsetW_NLCR(IPosition p);

		void ChangeCasing(IPosition start, IPosition stop, CharCasing casing, Cul cul);

		void InvertCasing(IPosition start, IPosition stop, Cul cul);

		void Clear();

		void ClearText();

		void InsertNewLine(int line, int col);

		IPosition InsertWONLCR(int position, string txt);

		IPosition InsertW_NLCR(int position, string txt);

		IPosition Insert(int i1, int i2, string txt);

		IPosition Insert(IPosition pos, string txt);

		IPosition Insert(IPosition pos, string txt, bool b);

		void RemoveWONLCR(int start, int stop);

		void RemoveW_NLCR(int start, int stop);

		void Remove(IPosition start, IPosition stop);

		void RemoveSelection();

		void ResetSelection();

		void Insert(int line, int col, IImage i);

		void Insert(IPosition p, IImage i);

		void InsertFormat(IPosition pos, int length, FormatInformation fi);

		void InsertFormat(GeneralSelection s, FormatInformation fi);

		void RemoveFormat(GeneralSelection s);

		void ClearFormat(IPosition start, int length);

		void SetFormats(GeneralSelection[] lss, FormatInformation[] fis);

		TEContentTypes ContentType { get; }

		void ChangeFormats(DocumentFormat docform, object data);

		void ConcatLines(int line1, int line2);

        /// <summary>
        /// Takes the same List&lt;GeneralSelection[]&gt; shape that IFormatCollection.SplitFormats
        /// returns.
        /// </summary>
        void MergeSegments(System.Collections.Generic.List<GeneralSelection[]> segments);

		/// <summary>
		/// Accepts an IDocument such as the one GetSelection returns, and returns an IPosition.
		/// </summary>
		IPosition Merge(IDocument doc, IPosition p, bool queued);

		UndoStack UndoStack { get; }

		DocumentDrawDelegate DrawDelegate { get; set; }

		IDocument GetSelection(IPosition start, IPosition stop);

		void TextBufferReplace(int soff, char c);

		/// <summary>
		/// Returns whether a match was found; pstart and pend are out parameters, so the
		/// implementation must assign them on every return.
		/// </summary>
		bool FindText(string text, bool i, Cul cul, int offset, out IPosition pstart, out IPosition pend);

		/// <summary>
		/// matchindex is passed by reference, so the implementation can change the caller's value.
		/// </summary>
		bool ReplaceText(string text, string replace, int offset, bool i, Cul cul, ref int matchindex);

		string GetTextMasked(int line);

		string GetTextMasked(int start, int stop);

		IPosition GetImagePosition(ImageEntry i);

		FormatInformation[] GetFormatAt(IPosition pos);

		int SelectionEndOffset { get; }

		IPosition GetRealPosition(int offset);

		void Replace(int line, int col, string s);

		int getTotalImageWidth(int start, int stop, Graphics g);

		GeneralSelection[] getAllLineIndices();
		
		/// <summary>
		/// Holds the IDocumentCallbacks object that supplies the document's masking and
		/// line-exceeded switches.
		/// </summary>
		IDocumentCallbacks SessionDocumentFormat { get; set; }

		FormatInformation[] GetRawFormats();

		/// <summary>
		/// Enumerates images keyed by int, whereas getImageDictionary keys them by IPosition.
		/// </summary>
		IEnumerable<System.Collections.Generic.KeyValuePair<int, ImageEntry>> getImageContent();

        IDocument GetCurrentSelection();
	}
}
