/*
 * Declares the enums and delegate signatures shared across the data-source layer: source formats,
 * file types, rights, term and dictionary kinds, and callbacks for data changes and updates.
 * Several enums give two names to one value, so ToString on such a value may return either name.
 */
using System;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// Unknown = 0 is also default(ApplicationType), so an unassigned field reads as Unknown.
    /// </summary>
    public enum ApplicationType
    {
        Unknown = 0,
        LText_Xml = 1,
        TELVINIA_Xml = 2,
        ProTool = 3,
        InTouch = 4,
        IntouchXML = 5,
        WinCCTL = 6,
        WinCCVF = 7,
        Access = 8,
        Excel = 9,
        WinCCFlex2004 = 10,
        WinCCFlex2005 = 11,
        TIA = 12,
        PostGreSQL = 13,
        WinCC7 = 14,
        DORRAVEL_Xml = 15,
        SimpleXLS = 16,
        BSHXLS = 17,
        EPlan5 = 18,
        JavaProperties = 19,
        IxdalinXML = 20,
        // types the other parts name that no data source here produces
        Tms = 21,
        TelviniaTranslatorLix = 22,
        TelviniaTranslatorReviewer = 23,
        RLE_CSV = 24,
        ResX = 25,
        RW2007_DLG_DB = 26,
        EBCode_XLIFF_XML = 27,
        RW2007_XML = 28,
        ABROAD_AT = 29,
        ProToolDtx = 30,
        Frame = 31,
        IEImport = 32
    }

    public enum BackupFileFormat
    {
        /// <summary>
        /// Unknown is 2 here, not 0, so an unset BackupFileFormat reads as BakCsv.
        /// </summary>
        BakCsv = 0,
        CsvBak = 1,
        Unknown = 2
    }

    /// <summary>
    /// Values combine with |, and a right is tested with (rights &amp; DatabaseRights.Delete) != 0.
    /// </summary>
    [Flags]
    public enum DatabaseRights
    {
        Read = 1,
        Write = 2,
        Add = 4,
        Delete = 8,
        ImExport = 16,
        Compress = 32,
        /// <summary>
        /// int.MaxValue has all 31 low bits set, so Admin contains every other flag: Admin &amp;
        /// Compress gives 32.
        /// </summary>
        Admin = int.MaxValue
    }

    public enum DictionaryType
    {
        TBXTerm = 0,
        PGTerm = 1,
        TMXTM = 2,
        PGTM = 3
    }

    public enum EncodingType
    {
        /// <summary>
        /// No member is 0, so default(EncodingType) has no name.
        /// </summary>
        UTF8 = 1,
        UTF16 = 2
    }

    public enum FileType
    {
        Unknown = 0,
        CSV = 1,
        XML = 2,
        ACCESS = 3,
        DBA = 4,
        POSTGRESQL = 5,
        TXT = 6,
        XLS = 7,
        XLSX = 8,
        EPLAN5 = 9,
        PROPERTIES = 10
    }

    public enum ImportModes
    {
        LastChanged = 0,
        External = 1,
        Internal = 2,
        Manual = 3,
        /// <summary>
        /// Auto equals LastChanged (0), so comparisons cannot tell them apart.
        /// </summary>
        Auto = LastChanged
    }

    public enum LengthType
    {
        Pixel = 0,
        Relative = 1,
        Absolute = 2,
        /// <summary>
        /// These three alias the members above with the same numbers.
        /// </summary>
        LengthInfo = Pixel,
        RelativeLength = Relative,
        AbsoluteLength = Absolute
    }

    public enum PartOfSpeech
    {
        Unspecified = 0,
        Noun = 1,
        Verb = 2,
        Adjective = 3,
        Adverb = 4,
        Preposition = 5,
        Other = 6
    }

    public enum SimilarityType
    {
        Digits = 0,
        Characters = 1,
        Strings = 2,
        /// <summary>
        /// Punctuation shares 1 with Characters, so the two are one value.
        /// </summary>
        Punctuation = Characters
    }

    public enum SourceExistState
    {
        Unknown = 0,
        No = 1,
        Identical = 2,
        CRCMismatch = 3
    }

    public enum TMDataChangeActions
    {
        Removal = 0,
        Addition = 1,
        Modification = 2,
        Delete = Removal,
        Insert = Addition
    }

    public delegate void TMDataChangedEventHandler(object sender, TMDataChangedEventargs e);

    public enum TermType
    {
        Term = 0,
        NotTerm = 1,
        Description = 2,
        Abbreviation = 3,
        Synonym = 4,
        Usage = 5,
        ttWunschterminus = 6,
        /// <summary>
        /// Unwort and ttUnwort both equal NotTerm (1), Note equals Description (2) and Default
        /// equals Term (0).
        /// </summary>
        Unwort = NotTerm,
        ttUnwort = NotTerm,
        Note = Description,
        Default = Term
    }

    public delegate void UpdateDataHandler(int headerid, string columnname, object newvalue);

    public enum ValidateUserResult
    {
        OK = 0,
        WrongUsername = 1,
        WrongPassword = 2
    }

    public enum ValueValidationType
    {
        Invalid = 0,
        InvalidConstraint = 1,
        Valid = 2
    }

    public delegate bool lockGetter();

    public enum rel
    {
        /// <summary>
        /// NONE is 255, outside the 0 to 4 range of the comparison members.
        /// </summary>
        NONE = 255,
        eq = 0,
        lt = 1,
        gt = 2,
        le = 3,
        ge = 4
    }
}
