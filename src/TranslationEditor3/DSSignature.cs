/*
 * Captures a session and data source as a set of capability flags, all computed once in the
 * constructor. Every flag that depends on the data source is guarded by Exists, so a null ds turns
 * it false. Terminology, translation memory and rights flags come from the session alone. The
 * parameterless constructor leaves every flag false and every reference null. HasSpellcheck is the
 * only property callers can set afterwards.
 */
using System;
using Telvinia.TE.DataSource;

namespace TranslationEditor3 {
    public class DSSignature {
        public bool licensed;
        public DSSignature(){}
        /// <summary>
        /// s and s.TaskRights must not be null, because TaskRights is read without a guard, but ds
        /// may be null.
        /// </summary>
        public DSSignature(SessionData s, DataSourceBase ds) {
            Isloggedin = (s.TEMaster != null);
            Exists = (ds != null);
            // The && short-circuits, so Helpers.IsDataSourceLicensed runs only for an existing
            // source with a logged-in TEMaster.
            licensed = Isloggedin && Exists && Helpers.IsDataSourceLicensed(ds);
			IsDB = (ds is IDbDataSource);
			CanTransRead = (ds != null);
			// A source counts as writable if it is a database source or it can save or save as.
			CanTransWrite = (Exists && (IsDB || ds.CanSave || ds.CanSaveAs));
			// Writing edit states needs a database source and the session's CanWriteTextState
			// right.
			CanEditStateWrite = (Exists && IsDB && s.TaskRights.CanWriteTextState);
			HasTerm = (s.Terminologies != null && s.Terminologies.Count > 0);
			HasTM = (s.TranslationMemory != null);
			CanTermRead = (s.TaskRights.CanReadTerminology);
			CanTMRead = (s.TaskRights.CanReadTranslationMemory);
			// Rle is true only for the RLE_CSV and ResX application types.
			Rle = (Exists && (ds.ApplicationType == ApplicationType.RLE_CSV || ds.ApplicationType == ApplicationType.ResX));
			_tsvis1 = (Exists && (ds.ApplicationType == ApplicationType.RW2007_DLG_DB || ds.ApplicationType == ApplicationType.EBCode_XLIFF_XML));
			IsPGSQL_or_IsDCCXML = (Exists && (ds.ApplicationType == ApplicationType.RW2007_XML || ds.ApplicationType == ApplicationType.TELVINIA_Xml));
			_escb = s.TaskRights.IsSupportedEditState;
			// CanWCCTag also needs the read and write flags above, so it is true only for a
			// readable, writable source that supports WinCC tags.
			CanWCCTag = (Exists && CanTransRead && CanTransWrite && ds.SupportsWinCCTags);
			TaskRights = s.TaskRights;
        }
        public bool Isloggedin { get; protected set; }
        public bool Exists { get; protected set; }
        public bool IsDB { get; protected set; }
        public bool CanTransRead { get; protected set; }
        public bool CanTransWrite { get; protected set; }
        public bool CanEditStateWrite { get; protected set; }
        public bool CanTermRead { get; protected set; }
        public bool CanTMRead { get; protected set; }
        public bool HasTM { get; protected set; }
        public bool HasTerm { get; protected set; }
        public bool Rle { get; protected set; }
        public bool CanWCCTag { get; protected set; }
        public bool _tsvis1 { get; protected set; }
        public bool IsPGSQL_or_IsDCCXML { get; protected set; }
        public object Window { get; protected set; }
        public bool HasSpellcheck { get; set; }
        public Func<TEMaster.EditState, bool> _escb { get; protected set; }
		public TEMaster.TaskRights TaskRights { get; protected set; }
    }
}
