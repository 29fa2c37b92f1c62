/*
 * Builds bulk-operation delegates for editor commands from static lookup tables keyed by control
 * name. CreateIniObject treats TextMap as the gate: a key found there yields a BulkDelegateInit
 * built from its seven text entries, which then takes an icon, a bare delegate, an insertion index
 * and a license row from the other tables. CreateBulkOpDelegate wraps that object and its delegate
 * in a BulkOpGeneric, and CreateBulkOpDelegates does this for each key of a sequence, in order.
 * All tables are static and filled once, when the class is first used, so every call for the same
 * key gets the same delegate, image and license array objects from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Resources.Properties;

using Telvinia.TE.DataSource;

namespace TranslationEditor3 {
	using TextDic = Dictionary<string, string[]>;
	/// <summary>
	/// Every member is static, so callers use the factory without creating an instance. All tables
	/// use the default string comparer, which is ordinal and case-sensitive. A key must therefore
	/// match a table entry exactly, including case and any surrounding whitespace, or that table is
	/// treated as not holding it.
	/// </summary>
	public class BulkDelegateInitFact {
		/// <summary>
		/// Maps menu keys to bool arrays, each of which is empty. No method of this class reads
		/// this table. Changing its entries therefore has no effect on the objects that
		/// CreateIniObject builds.
		/// </summary>
		static Dictionary<string, bool[]> DSMap = new Dictionary<string, bool[]> {
			{ "mnuFormatTextUpperCasing", new bool[] {  } },
			{ "mnuFormatTextLowerCasing", new bool[] {  } },
			{ "mnuFormatTextChangeCasing", new bool[] {  } },
			{ "mnuFormatTextCapitalize", new bool[] {  } },
			{ "mnuFormatTextKanaFullwidth", new bool[] {  } },
			{ "mnuFormatTextKanaHalfwidth", new bool[] {  } },
			{ "mnuFormatTextAsianFullToASCII", new bool[] {  } },
			{ "mnuFormatDeleteRLE", new bool[] {  } },
			{ "mnuFormatInsertRLE", new bool[] {  } },

			{ "mnuEditTextAutoTranslate", new bool[] {  } },
			{ "mnuEditTextRemoveTrailingSpaces", new bool[] {  } },
			{ "mnuEditTextRemoveLeadingSpaces", new bool[] {  } },
			{ "mnuEditTextCopySource1Target", new bool[] {  } },
			{ "mnuEditTextClearTarget", new bool[] {  } },
			{ "mnuEditTextUncompressTexts", new bool[] {  } },
			{ "mnuEditStateNotEdited", new bool[] {  } },
			{ "mnuEditStateEdited", new bool[] {  } },
			{ "mnuEditStateQuestion", new bool[] {  } },
			{ "mnuEditStateNeedsCorrection", new bool[] {  } },
			{ "mnuEditStateTranslated", new bool[] {  } },
			{ "mnuEditStateApproved", new bool[] {  } },
			
			{ "mnuCustomFlagsImported", new bool[] {  } },
			{ "mnuCustomFlagsNotImported", new bool[] {  } },
			{ "mnuCustomFlagsSet1", new bool[] {  } },
			{ "mnuCustomFlagsClear1", new bool[] {  } },
			{ "mnuCustomFlagsSet2", new bool[] {  } },
			{ "mnuCustomFlagsClear2", new bool[] {  } },
			{ "mnuCustomFlagsSet3", new bool[] {  } },
			{ "mnuCustomFlagsClear3", new bool[] {  } },
			{ "mnuCustomFlagsSet4", new bool[] {  } },
			{ "mnuCustomFlagsClear4", new bool[] {  } },
			{ "mnuCustomFlagsClearAll", new bool[] {  } },

			{ "mnuViewFilterUppercase", new bool[] {  } },
			{ "mnuViewFilterSpelling", new bool[] {  } },
			{ "mnuViewFilterAmbiguousCompression", new bool[] {  } },
			{ "mnuViewFilterChangesToRevision", new bool[] {  } },
			{ "mnuViewFilterDigits", new bool[] {  } },
			{ "mnuViewFilterPunctuation", new bool[] {  } },
			{ "mnuViewFilterSimTranslation", new bool[] {  } },
			{ "mnuViewFilterEqualTranslation", new bool[] {  } },
			{ "mnuViewFilterLength", new bool[] {  } },
			{ "mnuViewFilterFormats", new bool[] {  } },
			{ "mnuViewFilterLineCount", new bool[] {  } },
			{ "mnuViewFilterLineTarget", new bool[] {  } },

			{ "mnuViewFilterUnUsedTerminology", new bool[] {  } },
			{ "mnuViewFilterUsedTerminology ", new bool[] {  } },
			{ "mnuViewFilterNoTerminologyEntry ", new bool[] {  } },

			{ "mnuViewFilterNoTMMatch", new bool[] {  } },
			{ "mnuViewFilterTMMatch", new bool[] {  } },
			{ "mnuViewFilterTMMultiMatches", new bool[] {  } },

			{ "mnuViewFilterCustomFlags", new bool[] {  } },
			{ "mnuViewFilterCodePage", new bool[] {  } },
		};
		/// <summary>
		/// License row for each key, always a five-element bool array, which CreateIniObject
		/// assigns to BulkDelegateInit.LicenseMap. Most rows are all true. A few enable only some
		/// positions: mnuFormatDeleteRLE, mnuFormatInsertRLE and mnuViewFilterLineTarget are true
		/// only at index 3, and mnuViewFilterAmbiguousCompression and
		/// mnuViewFilterChangesToRevision are true at indexes 2 to 4. CreateIniObject reads this
		/// table with the indexer and no ContainsKey check. Every key that passes the TextMap check
		/// must therefore have a row here, or KeyNotFoundException is thrown. Keep rows at five
		/// elements so they stay aligned with the others.
		/// </summary>
		static Dictionary<string, bool[]> LicenseMap = new Dictionary<string, bool[]> {
			{ "mnuEditTexts", new bool[] { true, true, true, true, true } },
			{ "mnuFormatTextUpperCasing", new bool[] { true, true, true, true, true } },
			{ "mnuFormatTextLowerCasing", new bool[] { true, true, true, true, true } },
			{ "mnuFormatTextChangeCasing", new bool[] { true, true, true, true, true } },
			{ "mnuFormatTextCapitalize", new bool[] { true, true, true, true, true } },
			{ "mnuFormatTextKanaFullwidth", new bool[] { true, true, true, true, true } },
			{ "mnuFormatTextKanaHalfwidth", new bool[] { true, true, true, true, true } },
			{ "mnuFormatTextAsianFullToASCII", new bool[] { true, true, true, true, true } },
			{ "mnuFormatDeleteRLE", new bool[] { false, false, false, true, false } },
			{ "mnuFormatInsertRLE", new bool[] { false, false, false, true, false } },

			{ "mnuEditTextAutoTranslate", new bool[] { true, true, true, true, true } },
			{ "mnuEditTextDummyTranslate", new bool[] { true, true, true, true, true } },
			{ "mnuEditTextRemoveTrailingSpaces", new bool[] { true, true, true, true, true } },
			{ "mnuEditTextRemoveLeadingSpaces", new bool[] { true, true, true, true, true } },
			{ "mnuEditTextCopySource1Target", new bool[] { true, true, true, true, true } },
			{ "mnuEditTextClearTarget", new bool[] { true, true, true, true, true } },
			{ "mnuEditTextUncompressTexts", new bool[] { true, true, true, true, true } },
			{ "mnuEditStateNotEdited", new bool[] { true, true, true, true, true } },
			{ "mnuEditStateEdited", new bool[] { true, true, true, true, true } },
			{ "mnuEditStateQuestion", new bool[] { true, true, true, true, true } },
			{ "mnuEditStateNeedsCorrection", new bool[] { true, true, true, true, true } },
			{ "mnuEditStateTranslated", new bool[] { true, true, true, true, true } },
			{ "mnuEditStateApproved", new bool[] { true, true, true, true, true } },
			
			{ "mnuCustomFlagsImported", new bool[] { true, true, true, true, true } },
			{ "mnuCustomFlagsNotImported", new bool[] { true, true, true, true, true } },
			{ "mnuCustomFlagsSet1", new bool[] { true, true, true, true, true } },
			{ "mnuCustomFlagsClear1", new bool[] { true, true, true, true, true } },
			{ "mnuCustomFlagsSet2", new bool[] { true, true, true, true, true } },
			{ "mnuCustomFlagsClear2", new bool[] { true, true, true, true, true } },
			{ "mnuCustomFlagsSet3", new bool[] { true, true, true, true, true } },
			{ "mnuCustomFlagsClear3", new bool[] { true, true, true, true, true } },
			{ "mnuCustomFlagsSet4", new bool[] { true, true, true, true, true } },
			{ "mnuCustomFlagsClear4", new bool[] { true, true, true, true, true } },
			{ "mnuCustomFlagsSet5", new bool[] { true, true, true, true, true } },
			{ "mnuCustomFlagsClear5", new bool[] { true, true, true, true, true } },
			{ "mnuCustomFlagsClearAll", new bool[] { true, true, true, true, true } },

			{ "mnuViewFilterUppercase", new bool[] { true, true, true, true, true } },
			{ "mnuViewFilterSpelling", new bool[] { true, true, true, true, true } },
			{ "mnuViewFilterAmbiguousCompression", new bool[] { false, false, true, true, true } },
			{ "mnuViewFilterChangesToRevision", new bool[] { false, false, true, true, true } },
			{ "mnuViewFilterDigits", new bool[] { true, true, true, true, true } },
			{ "mnuViewFilterPunctuation", new bool[] { true, true, true, true, true } },
			{ "mnuViewFilterSimTranslation", new bool[] { true, true, true, true, true } },
			{ "mnuViewFilterEqualTranslation", new bool[] { true, true, true, true, true } },
			{ "mnuViewFilterLength", new bool[] { true, true, true, true, true } },
			{ "mnuViewFilterFormats", new bool[] { true, true, true, true, true } },
			{ "mnuViewFilterLineCount", new bool[] { true, true, true, true, true } },
			{ "mnuViewFilterLineTarget", new bool[] { false, false, false, true, false } },

			{ "mnuViewFilterUnusedTerminology", new bool[] { true, true, true, true, true } },
			{ "mnuViewFilterUsedTerminology", new bool[] { true, true, true, true, true } },
			{ "mnuViewFilterNoTerminologyEntry", new bool[] { true, true, true, true, true } },

			{ "mnuViewFilterNoTMMatch", new bool[] { true, true, true, true, true } },
			{ "mnuViewFilterTMMatch", new bool[] { true, true, true, true, true } },
			{ "mnuViewFilterTMMultiMatches", new bool[] { true, true, true, true, true } },

			{ "mnuViewFilterCustomFlags", new bool[] { true, true, true, true, true } },
			{ "mnuViewFilterCodePage", new bool[] { true, true, true, true, true } },
		};

		/// <summary>
		/// Bare delegate for each key, created once when the class is initialised and reused by
		/// every BulkDelegateInit built for that key. Any state held by these objects is shared
		/// between all operations created from the same key. Three keys map explicitly to null:
		/// mnuEditTextAutoTranslate, mnuViewFilterCustomFlags and mnuViewFilterCodePage. For them
		/// CreateIniObject still assigns the Delegate property, setting it to null. Keys with no
		/// entry here, such as the mnuViewFilter text filters, skip that assignment, so the
		/// property keeps whatever value BulkDelegateInit gives it.
		/// </summary>
		static Dictionary<string, IBareDelegate> BaresMap = new Dictionary<string, IBareDelegate> {
			{ "mnuFormatTextUpperCasing", new BareToUpper() },
			{ "mnuFormatTextLowerCasing", new BareToLower() },
			{ "mnuFormatTextChangeCasing", new BareInvertCasing() },
			{ "mnuFormatTextCapitalize", new BareCapitalize() },
			{ "mnuFormatTextKanaFullwidth", new BareKanaToFullWidth() },
			{ "mnuFormatTextKanaHalfwidth", new BareKanaToHalfWidth() },
			{ "mnuFormatTextAsianFullToASCII", new BareKanaToASCII() },
			{ "mnuFormatDeleteRLE", new BareDeleteRLE() },
			{ "mnuFormatInsertRLE", new BareInsertRLE() },
			
			{ "mnuEditTextAutoTranslate", null },
			{ "mnuEditTextDummyTranslate", new BareDummyTranslate() },
			{ "mnuEditTextRemoveTrailingSpaces", new BareRemoveTrailWS() },
			{ "mnuEditTextRemoveLeadingSpaces", new BareRemoveLeadWS() },
			{ "mnuEditTextCopySource1Target", new BareCopySource() },
			{ "mnuEditTextClearTarget", new BareClearTarget() },
			{ "mnuEditTextUncompressTexts", new BareUnCompress() },
			{ "mnuEditStateNotEdited", new BareEditStateNotEdited() },
			{ "mnuEditStateEdited", new BareEditStateEdited() },
			{ "mnuEditStateQuestion", new BareEditStateQuestion() },
			{ "mnuEditStateNeedsCorrection", new BareEditStateNeedCorr() },
			{ "mnuEditStateTranslated", new BareEditStateTranslated() },
			{ "mnuEditStateApproved", new BareEditStateApproved() },
			
			{ "mnuCustomFlagsImported", new BareFlagImport() },
			{ "mnuCustomFlagsNotImported", new BareFlagNotImport() },
			{ "mnuCustomFlagsSet1", new BareSetFlag1() },
			{ "mnuCustomFlagsClear1", new BareClearFlag1() },
			{ "mnuCustomFlagsSet2", new BareSetFlag2() },
			{ "mnuCustomFlagsClear2", new BareClearFlag2() },
			{ "mnuCustomFlagsSet3", new BareSetFlag3() },
			{ "mnuCustomFlagsClear3", new BareClearFlag3() },
			{ "mnuCustomFlagsSet4", new BareSetFlag4() },
			{ "mnuCustomFlagsClear4", new BareClearFlag4() },
			{ "mnuCustomFlagsSet5", new BareSetFlag5() },
			{ "mnuCustomFlagsClear5", new BareClearFlag5() },
			{ "mnuCustomFlagsClearAll", new BareClearFlagAll() },

			{ "mnuViewFilterCustomFlags", null },
			{ "mnuViewFilterCodePage", null },
		};
		/// <summary>
		/// Maps a string key to a filter type. It holds a single entry, and no method of this class
		/// reads it.
		/// </summary>
		static Dictionary<string, System.Type> FilterMap = new Dictionary<string, Type> { 
			{ "", typeof(FilterSpelling) },
		};
		/// <summary>
		/// Icon for each key, taken from the generated Resources class when the static initialiser
		/// runs, so every resource named here is fetched once at first use of the factory. A null
		/// value means the item gets a null Icon. A missing key means CreateIniObject leaves Icon
		/// unset. Several keys share one image; for example, mnuViewFilterDigits and tsbQSDigits
		/// both use qs_filter_digit. The tsb keys have icons here but, like every key, are only
		/// turned into objects if TextMap also holds them.
		/// </summary>
		static Dictionary<string, Image> ImageMap = new Dictionary<string, Image> {
			{ "mnuFormatTextUpperCasing", Resources.Properties.Resources.fmt_change_uppercase },
			{ "mnuFormatTextLowerCasing", Resources.Properties.Resources.fmt_change_lowercase },
			{ "mnuFormatTextChangeCasing", Resources.Properties.Resources.fmt_change_case },
			{ "mnuFormatTextCapitalize", Resources.Properties.Resources.fmt_change_wordupper },
			{ "mnuFormatTextKanaFullwidth", Resources.Properties.Resources.fmt_katakana_fullwidth },
			{ "mnuFormatTextKanaHalfwidth", Resources.Properties.Resources.fmt_katakana_halfwidth },
			{ "mnuFormatTextAsianFullToASCII", Resources.Properties.Resources.fmt_asian_ascii },
			{ "mnuFormatDeleteRLE", null },
			{ "mnuFormatInsertRLE", null },
			
			{ "mnuEditTextAutoTranslate", Resources.Properties.Resources.edit_text_autotranslation_24 },
			{ "mnuEditTextDummyTranslate", Resources.Properties.Resources.edit_text_autotranslation_24 },
			{ "mnuEditTextRemoveTrailingSpaces", Resources.Properties.Resources.edit_text_autotranslation_24 },
			{ "mnuEditTextRemoveLeadingSpaces", Resources.Properties.Resources.edit_text_autotranslation_24 },
			{ "mnuEditTextCopySource1Target", Resources.Properties.Resources.edit_text_copysourcetotarget_24 },
			{ "mnuEditTextClearTarget", Resources.Properties.Resources.edit_text_deletetarget_24 },
			{ "mnuEditTextUncompressTexts", null },
			{ "mnuEditStateNotEdited", Resources.Properties.Resources.EditState_NotEdited },
			{ "mnuEditStateEdited", Resources.Properties.Resources.EditState_Edited },
			{ "mnuEditStateQuestion", Resources.Properties.Resources.EditState_Question },
			{ "mnuEditStateNeedsCorrection", Resources.Properties.Resources.EditState_NeedsCorrection },
			{ "mnuEditStateTranslated", Resources.Properties.Resources.EditState_Translated },
			{ "mnuEditStateApproved", Resources.Properties.Resources.EditState_Approved },
			
			{ "mnuCustomFlagsImported", Resources.Properties.Resources.CustomFlagIcon_000__full_24x24 },
			{ "mnuCustomFlagsNotImported", Resources.Properties.Resources.CustomFlagIcon_000__strk_24x24 },
			{ "mnuCustomFlagsSet1", Resources.Properties.Resources.CustomFlagIcon_001__full_24x24 },
			{ "mnuCustomFlagsClear1", Resources.Properties.Resources.CustomFlagIcon_001__strk_24x24 },
			{ "mnuCustomFlagsSet2", Resources.Properties.Resources.CustomFlagIcon_002__full_24x24 },
			{ "mnuCustomFlagsClear2", Resources.Properties.Resources.CustomFlagIcon_002__strk_24x24 },
			{ "mnuCustomFlagsSet3", Resources.Properties.Resources.CustomFlagIcon_003__full_24x24 },
			{ "mnuCustomFlagsClear3", Resources.Properties.Resources.CustomFlagIcon_003__strk_24x24 },
			{ "mnuCustomFlagsSet4", Resources.Properties.Resources.CustomFlagIcon_004__full_24x24 },
			{ "mnuCustomFlagsClear4", Resources.Properties.Resources.CustomFlagIcon_004__strk_24x24 },
			{ "mnuCustomFlagsSet5", Resources.Properties.Resources.CustomFlagIcon_005__full_24x24 },
			{ "mnuCustomFlagsClear5", Resources.Properties.Resources.CustomFlagIcon_005__strk_24x24 },
			{ "mnuCustomFlagsClearAll", null },

			{ "mnuViewFilterUppercase", Resources.Properties.Resources.filter_uppercase },
			{ "mnuViewFilterSpelling", null },
			{ "mnuViewFilterAmbiguousCompression", null },
			{ "mnuViewFilterChangesToRevision", null },
			{ "mnuViewFilterDigits", Resources.Properties.Resources.qs_filter_digit },
			{ "mnuViewFilterPunctuation", Resources.Properties.Resources.qs_filter_sign },
			{ "mnuViewFilterSimTranslation", Resources.Properties.Resources.qs_filter_similarity },
			{ "mnuViewFilterEqualTranslation", Resources.Properties.Resources.qs_filter_identität},
			{ "mnuViewFilterLength", Resources.Properties.Resources.qs_filter_textlänge },
			{ "mnuViewFilterFormats", Resources.Properties.Resources.qs_filter_xml_format},
			{ "mnuViewFilterLineCount", Resources.Properties.Resources.qs_filter_different_line_number},
			{ "mnuViewFilterLineTarget", null },

			{ "mnuViewFilterUnusedTerminology", Resources.Properties.Resources.qs_filter_term_nicht_benutzt },
			{ "mnuViewFilterUsedTerminology", Resources.Properties.Resources.qs_filter_term_benutzt },
			{ "mnuViewFilterNoTerminologyEntry", Resources.Properties.Resources.qs_filter_term_ohne },
			
			{ "mnuViewFilterNoTMMatch", Resources.Properties.Resources.qs_filter_tm_nicht_benutzt },
			{ "mnuViewFilterTMMatch", Resources.Properties.Resources.qs_filter_tm_benutzt },
			{ "mnuViewFilterTMMultiMatches", Resources.Properties.Resources.qs_filter_tm_multiple_übersetzungen },

			
			{ "tsbQSDigits", Resources.Properties.Resources.qs_filter_digit },
			{ "tsbQSSign", Resources.Properties.Resources.qs_filter_sign },
			{ "tsbQSSSimilar", Resources.Properties.Resources.qs_filter_similarity },
			{ "tsbQSIdentity", Resources.Properties.Resources.qs_filter_identität},
			{ "tsbQSLength", Resources.Properties.Resources.qs_filter_textlänge },
			{ "tsbQSFormats", Resources.Properties.Resources.qs_filter_xml_format},
			{ "tsbQSLineCount", Resources.Properties.Resources.qs_filter_different_line_number},

			{ "tsbQSTermNotUsed", Resources.Properties.Resources.qs_filter_term_ohne  },
			{ "tsbQSTermUsed", Resources.Properties.Resources.qs_filter_term_benutzt  },
			{ "tsbQSTermWithout", Resources.Properties.Resources.qs_filter_term_nicht_benutzt  },

			{ "tsbQSTMNotUsed", Resources.Properties.Resources.qs_filter_tm_nicht_benutzt },
			{ "tsbQSTMUsed", Resources.Properties.Resources.qs_filter_tm_benutzt },

			{ "mnuViewFilterCustomFlags", null },
			{ "mnuViewFilterCodePage", null },
		};
		/// <summary>
		/// Seven strings per key, passed whole to the BulkDelegateInit constructor. The entries
		/// follow a fixed slot order. Slot 0 is usually "frmMain." plus the key. Slot 1 is the key
		/// itself. Slot 2 is a progress or window text key. Slots 3 and 4 are a prompt and its
		/// title, or null. Slots 5 and 6 are a before/after pair, or null. The filter entries fill
		/// only slots 0 to 2. The tsb entries fill only slot 2, with empty strings in slots 0 and
		/// 1. Keep each array at seven elements in this order, since the consumer reads slots by
		/// position. This table also decides whether CreateIniObject returns an object at all.
		/// </summary>
		static TextDic TextMap = new TextDic {
			{ "mnuFormatTextUpperCasing", new string[] { 
				"frmMain.mnuFormatTextUpperCasing", 
				"mnuFormatTextUpperCasing", 
				"progress.Convert",
				"info.AskFormatAll",
				"info.AskFormatAllTitle",
				"info.AutoRevConverttoUpperBefore",
				"info.AutoRevConverttoUpperAfter"
			} },
			{ "mnuFormatTextLowerCasing", new string[] {
				"frmMain.mnuFormatTextLowerCasing", 
				"mnuFormatTextLowerCasing", 
				"progress.Convert",
				"info.AskFormatAll",
				"info.AskFormatAllTitle",
				"info.AutoRevConverttoLowerBefore",
				"info.AutoRevConverttoLowerAfter"
			} },
			{ "mnuFormatTextChangeCasing", new string[] {
				"frmMain.mnuFormatTextChangeCasing", 
				"mnuFormatTextChangeCasing",
				"progress.Convert",
				"info.AskFormatAll",
				"info.AskFormatAllTitle",
				"info.AutoRevInvertCaseBefore", 
				"info.AutoRevInvertCaseAfter"
			} },
			{ "mnuFormatTextCapitalize", new string[] {
				"frmMain.mnuFormatTextCapitalize",
				"mnuFormatTextCapitalize",
				"progress.CapitalizeTarget",
				"info.AskFormatAll",
				"info.AskFormatAllTitle",
				"info.AutoRevCapitalizationBefore", 
				"info.AutoRevCapitalizationAfter"
			} },
			{ "mnuFormatTextKanaFullwidth", new string[] {
				"frmMain.mnuFormatTextKanaFullwidth",
				"mnuFormatTextKanaFullwidth",
				"progress.Convert",
				"info.AskKanaFullwidthAll",
				"info.AskKanaFullwidthAllTitle",
				"info.AutoRevConvHalfToFullBefore", 
				"info.AutoRevConvHalfToFullAfter"
			} },
			{ "mnuFormatTextKanaHalfwidth", new string[] {
				"frmMain.mnuFormatTextKanaHalfwidth",
				"mnuFormatTextKanaHalfwidth",
				"progress.Convert",
				"info.AskKanaHalfwidthAll",
				"info.AskKanaHalfwidthAllTitle",
				"info.AutoRevConvFullToHalfBefore", 
				"info.AutoRevConvFullToHalfAfter"
			} },
			{ "mnuFormatTextAsianFullToASCII", new string[] {
				"frmMain.mnuFormatTextAsianFullToASCII",
				"mnuFormatTextAsianFullToASCII",
				"progress.Convert",
				"info.AskFormatAll",
				"info.AskFormatAllTitle",
				"info.AutoRevFullToASCIIBefore", 
				"info.AutoRevFullToASCIIAfter"
			} },
			{ "mnuFormatDeleteRLE", new string[] {
				"frmMain.mnuFormatDeleteRLE",
				"mnuFormatDeleteRLE",
				"progress.Convert",
				"info.AskFormatAll",
				"info.AskFormatAllTitle",
				"info.AutoRevDeleteRLEBefore", 
				"info.AutoRevDeleteRLEBefore"
			} },
			{ "mnuFormatInsertRLE", new string[] {
				"frmMain.mnuFormatInsertRLE",
				"mnuFormatInsertRLE",
				"progress.Convert",
				"info.AskFormatAll",
				"info.AskFormatAllTitle",
				"info.AutoRevInsertRLEBefore", 
				"info.AutoRevInsertRLEAfter"
			} },
			
			{ "mnuEditTextAutoTranslate", new string[] {
				"frmMain.mnuEditTextAutoTranslate",
				"mnuEditTextAutoTranslate",
				"info.AutoTranslateShort",
				null,
				null,
				"info.AutoRevAutoTranslatedDescBefore",
				"AutoRevAutoTranslatedDescAfter" }},
			{ "mnuEditTextDummyTranslate", new string[] {
				"frmMain.mnuEditTextDummyTranslate",
				"mnuEditTextDummyTranslate",
				"info.AutoTranslateShort",
				null,
				null,
				"info.AutoRevAutoTranslatedDescBefore",
				"AutoRevAutoTranslatedDescAfter" }},
			{ "mnuEditTextRemoveTrailingSpaces", new string[] {
				"frmMain.HandleClickEditRemoveTrailingSpaces",
				"mnuEditTextRemoveTrailingSpaces",
				"progress.removeTrailingSpaces",
				null, // dlg msg, no question
				null,
				"info.AutoRevRemTrailSpaceDescBefore", 
				"info.AutoRevRemTrailSpaceDescAfter"
			} },
			{ "mnuEditTextRemoveLeadingSpaces", new string[] {
				"frmMain.mnuEditTextRemoveLeadingSpaces",
				"mnuEditTextRemoveLeadingSpaces",
				"progress.removeLeadingSpaces",
				null,
				null,
				"info.AutoRevRemLeadSpaceDescBefore",
				"info.AutoRevRemLeadSpaceDescAfter"
			} },
			{ "mnuEditTextCopySource1Target", new string[] {
				"frmMain.mnuEditTextCopySource1Target",
				"mnuEditTextCopySource1Target",
				"progress.CopyTarget",
				"info.AskReplaceAll",
				"info.AskReplaceAllTitle",
				"info.AutoRevCopySourceDescBefore",
				"info.AutoRevCopySourceDescAfter"
			} },
			{ "mnuEditTextClearTarget", new string[] {
				"frmMain.mnuEditTextClearTarget",
				"mnuEditTextClearTarget",
				"progress.ClearTarget",
				"info.AskDeleteAll",
				"info.Delete",
				"info.AutoRevClearTargetBefore",
				"info.AutoRevClearTargetAfter"
			} },
			{ "mnuEditTextUncompressTexts", new string[] {
				"frmMain.mnuEditTextUncompressTexts",
				"mnuEditTextUncompressTexts",
				"WindowTranslation.UncompressTextsShort",
				"WindowTranslation.UncompressTexts",
				"WindowTranslation.UncompressTextsShort",
				"info.AutoRevUncompressBefore",
				"info.AutoRevUncompressAfter"
			} },

			{ "mnuEditStateNotEdited", new string[] {
				"frmMain.NotEdited",
				"mnuEditStateNotEdited",
				"progress.Editstate",
				"info.AskEditstateAll",
				"info.AskEditstateAllTitle", null, null }},
			{ "mnuEditStateEdited", new string[] {
				"frmMain.Edited",
				"mnuEditStateEdited",
				"progress.Editstate",
				"info.AskEditstateAll",
				"info.AskEditstateAllTitle", null, null }},
			{ "mnuEditStateQuestion", new string[] {
				"frmMain.Question",
				"mnuEditStateQuestion",
				"progress.Editstate",
				"info.AskEditstateAll",
				"info.AskEditstateAllTitle", null, null }},
			{ "mnuEditStateNeedsCorrection", new string[] {
				"frmMain.NeedsCorrection",
				"mnuEditStateNeedsCorrection",
				"progress.Editstate",
				"info.AskEditstateAll",
				"info.AskEditstateAllTitle", null, null }},
			{ "mnuEditStateTranslated", new string[] {
				"frmMain.Translated",
				"mnuEditStateTranslated",
				"progress.Editstate",
				"info.AskEditstateAll",
				"info.AskEditstateAllTitle", null, null }},
			{ "mnuEditStateApproved", new string[] {
				"frmMain.Approved",
				"mnuEditStateApproved",
				"progress.Editstate",
				"info.AskEditstateAll",
				"info.AskEditstateAllTitle", null, null }},

			{ "mnuCustomFlagsImported", new string[] {
				"frmMain.Imported",
				"mnuCustomFlagsImported",
				"progress.Editstate",
				"info.AskEditstateAll",
				"info.AskEditstateAllTitle", null, null }},
			{ "mnuCustomFlagsNotImported", new string[] {
				"frmMain.Notimported",
				"mnuCustomFlagsNotImported",
				"progress.Flags",
				"info.AskEditstateAll",
				"info.AskEditstateAllTitle", null, null }},
			{ "mnuCustomFlagsSet1", new string[] {
				"frmMain.mnuCustomFlagsSet1",
				"mnuCustomFlagsSet1",
				"progress.Flags",
				"info.AskFlagClearAll",
				"info.AskFlagClearAllTitle", null, null }},
			{ "mnuCustomFlagsClear1", new string[] {
				"frmMain.mnuCustomFlagsClear1",
				"mnuCustomFlagsClear1",
				"progress.Flags",
				"info.AskFlagClearAll",
				"info.AskFlagClearAllTitle", null, null }},
			{ "mnuCustomFlagsSet2", new string[] {
				"frmMain.mnuCustomFlagsSet2",
				"mnuCustomFlagsSet2",
				"progress.Flags",
				"info.AskFlagClearAll",
				"info.AskFlagClearAllTitle", null, null }},
			{ "mnuCustomFlagsClear2", new string[] {
				"frmMain.mnuCustomFlagsClear2",
				"mnuCustomFlagsClear2",
				"progress.Flags",
				"info.AskFlagClearAll",
				"info.AskFlagClearAllTitle", null, null }},
			{ "mnuCustomFlagsSet3", new string[] {
				"frmMain.mnuCustomFlagsSet3",
				"mnuCustomFlagsSet3",
				"progress.Flags",
				"info.AskFlagClearAll",
				"info.AskFlagClearAllTitle", null, null }},
			{ "mnuCustomFlagsClear3", new string[] {
				"frmMain.mnuCustomFlagsClear3",
				"mnuCustomFlagsClear3",
				"progress.Flags",
				"info.AskFlagClearAll",
				"info.AskFlagClearAllTitle", null, null }},
			{ "mnuCustomFlagsSet4", new string[] {
				"frmMain.mnuCustomFlagsSet4",
				"mnuCustomFlagsSet4",
				"progress.Flags",
				"info.AskFlagClearAll",
				"info.AskFlagClearAllTitle", null, null }},
			{ "mnuCustomFlagsClear4", new string[] {
				"frmMain.mnuCustomFlagsClear4",
				"mnuCustomFlagsClear4",
				"progress.Flags",
				"info.AskFlagClearAll",
				"info.AskFlagClearAllTitle", null, null }},
			{ "mnuCustomFlagsSet5", new string[] {
				"frmMain.mnuCustomFlagsSet5",
				"mnuCustomFlagsSet5",
				"progress.Flags",
				"info.AskFlagClearAll",
				"info.AskFlagClearAllTitle", null, null }},
			{ "mnuCustomFlagsClear5", new string[] {
				"frmMain.mnuCustomFlagsClear5",
				"mnuCustomFlagsClear5",
				"progress.Flags",
				"info.AskFlagClearAll",
				"info.AskFlagClearAllTitle", null, null }},
			{ "mnuCustomFlagsClearAll", new string[] {
				"frmMain.mnuCustomFlagsClearAll",
				"mnuCustomFlagsClearAll",
				"progress.",
				"info.AskFlagClearAll",
				"info.AskFlagClearAllTitle", null, null }},

			{ "mnuViewFilterUppercase", new string[] {
				"frmMain.mnuViewFilterUppercase",
				"mnuViewFilterUppercase",
				"progress.Filter", null, null, null, null }},
			{ "mnuViewFilterSpelling", new string[] {
				"frmMain.mnuViewFilterSpelling",
				"mnuViewFilterSpelling",
				"progress.Filter", null, null, null, null }},
			{ "mnuViewFilterAmbiguousCompression", new string[] {
				"frmMain.mnuViewFilterAmbiguousCompression",
				"mnuViewFilterAmbiguousCompression",
				"progress.Filter", null, null, null, null }},
			{ "mnuViewFilterChangesToRevision", new string[] {
				"frmMain.mnuViewFilterChangesToRevision",
				"mnuViewFilterChangesToRevision",
				"progress.Filter", null, null, null, null }},
			{ "mnuViewFilterDigits", new string[] { 
				"frmMain.mnuViewFilterDigits",
				"mnuViewFilterDigits",
				"progress.Filter", null, null, null, null }},
			{ "mnuViewFilterPunctuation", new string[] { 
				"frmMain.mnuViewFilterPunctuation",
				"mnuViewFilterPunctuation",
				"progress.Filter", null, null, null, null }},
			{ "mnuViewFilterSimTranslation", new string[] { 
				"frmMain.mnuViewFilterSimTranslation",
				"mnuViewFilterSimTranslation",
				"progress.Filter", null, null, null, null }},
			{ "mnuViewFilterEqualTranslation", new string[] { 
				"frmMain.mnuViewFilterEqualTranslation",
				"mnuViewFilterEqualTranslation",
				"progress.Filter", null, null, null, null }},
			{ "mnuViewFilterLength", new string[] { 
				"frmMain.mnuViewFilterLength",
				"mnuViewFilterLength",
				"progress.Filter", null, null, null, null }},
			{ "mnuViewFilterFormats", new string[] { 
				"frmMain.mnuViewFilterFormats",
				"mnuViewFilterFormats",
				"progress.Filter", null, null, null, null }},
			{ "mnuViewFilterLineCount", new string[] { 
				"frmMain.mnuViewFilterLineCount",
				"mnuViewFilterLineCount",
				"progress.Filter", null, null, null, null }},
			{ "mnuViewFilterLineTarget", new string[] { 
				"frmMain.mnuViewFilterLineTarget",
				"mnuViewFilterLineTarget",
				"progress.Filter", null, null, null, null }},

			{ "mnuViewFilterUnusedTerminology", new string[] { 
				"frmMain.mnuViewFilterUnusedTerminology",
				"mnuViewFilterUnusedTerminology",
				"progress.Filter", null, null, null, null }},
			{ "mnuViewFilterUsedTerminology", new string[] { 
				"frmMain.mnuViewFilterUsedTerminology",
				"mnuViewFilterUsedTerminology",
				"progress.Filter", null, null, null, null }},
			{ "mnuViewFilterNoTerminologyEntry", new string[] { 
				"frmMain.mnuViewFilterNoTerminologyEntry",
				"mnuViewFilterNoTerminologyEntry",
				"progress.Filter", null, null, null, null }},
			
			{ "mnuViewFilterNoTMMatch", new string[] { 
				"frmMain.mnuViewFilterNoTMMatch",
				"mnuViewFilterNoTMMatch",
				"progress.Filter", null, null, null, null }},
			{ "mnuViewFilterTMMatch", new string[] { 
				"frmMain.mnuViewFilterTMMatch",
				"mnuViewFilterTMMatch",
				"progress.Filter", null, null, null, null }},
			{ "mnuViewFilterTMMultiMatches", new string[] { 
				"frmMain.mnuViewFilterTMMultiMatches",
				"mnuViewFilterTMMultiMatches",
				"progress.Filter", null, null, null, null }},

			
			{ "tsbQSDigits", new string[] { 
				"",
				"",
				"progress.Filter", null, null, null, null }},
			{ "tsbQSSign", new string[] { 
				"",
				"",
				"progress.Filter", null, null, null, null }},
			{ "tsbQSSSimilar", new string[] { 
				"",
				"",
				"progress.Filter", null, null, null, null }},
			{ "tsbQSIdentity", new string[] { 
				"",
				"",
				"progress.Filter", null, null, null, null }},
			{ "tsbQSLength", new string[] { 
				"",
				"",
				"progress.Filter", null, null, null, null }},
			{ "tsbQSFormats", new string[] { 
				"",
				"",
				"progress.Filter", null, null, null, null }},
			{ "tsbQSLineCount", new string[] { 
				"",
				"",
				"progress.Filter", null, null, null, null }},

			{ "tsbQSTermNotUsed", new string[] { 
				"",
				"",
				"progress.Filter", null, null, null, null }},
			{ "tsbQSTermUsed", new string[] { 
				"",
				"",
				"progress.Filter", null, null, null, null }},
			{ "tsbQSTermWithout", new string[] { 
				"",
				"",
				"progress.Filter", null, null, null, null }},

			{ "tsbQSTMNotUsed", new string[] { 
				"",
				"",
				"progress.Filter", null, null, null, null }},
			{ "tsbQSTMUsed", new string[] { 
				"",
				"",
				"progress.Filter", null, null, null, null }},
			
			{ "mnuViewFilterCustomFlags", new string[] {
				"frmMain.mnuViewFilterCustomFlags",
				"mnuViewFilterCustomFlags",
				"progress.Filter", null, null, null, null
			} },
			{ "mnuViewFilterCodePage", new string[] {
				"frmMain.mnuViewFilterCodePage",
				"mnuViewFilterCodePage",
				"progress.Filter", null, null, null, null
			} },
		};
		/// <summary>
		/// Insertion index per key. Nearly all entries are -1; only mnuViewFilterCustomFlags and
		/// mnuViewFilterCodePage use 1. Because CreateIniObject falls back to -1 for keys missing
		/// here, a -1 entry has the same effect as leaving the key out. Only entries with another
		/// value change the result.
		/// </summary>
		static Dictionary<string, int> IndexMap = new Dictionary<string, int> {
			{ "mnuEditTexts", -1 },
			{ "mnuFormatTextUpperCasing", -1 },
			{ "mnuFormatTextLowerCasing", -1 },
			{ "mnuFormatTextChangeCasing", -1 },
			{ "mnuFormatTextCapitalize", -1 },
			{ "mnuFormatTextKanaFullwidth", -1 },
			{ "mnuFormatTextKanaHalfwidth", -1 },
			{ "mnuFormatTextAsianFullToASCII", -1 },
			{ "mnuFormatDeleteRLE", -1},
			{ "mnuFormatInsertRLE", -1 },
			
			{ "mnuEditTextAutoTranslate", -1 },
			{ "mnuEditTextDummyTranslate", -1 },
			{ "mnuEditTextRemoveTrailingSpaces", -1 },
			{ "mnuEditTextRemoveLeadingSpaces", -1 },
			{ "mnuEditTextCopySource1Target", -1 },
			{ "mnuEditTextClearTarget", -1 },
			{ "mnuEditTextUncompressTexts", -1 },
			{ "mnuEditStateNotEdited", -1 },
			{ "mnuEditStateEdited", -1 },
			{ "mnuEditStateQuestion", -1 },
			{ "mnuEditStateNeedsCorrection", -1 },
			{ "mnuEditStateTranslated", -1 },
			{ "mnuEditStateApproved", -1 },
			
			{ "mnuCustomFlagsImported", -1 },
			{ "mnuCustomFlagsNotImported", -1 },
			{ "mnuCustomFlagsSet1", -1 },
			{ "mnuCustomFlagsClear1", -1 },
			{ "mnuCustomFlagsSet2", -1 },
			{ "mnuCustomFlagsClear2",  -1},
			{ "mnuCustomFlagsSet3", -1 },
			{ "mnuCustomFlagsClear3", -1 },
			{ "mnuCustomFlagsSet4", -1 },
			{ "mnuCustomFlagsClear4", -1 },
			{ "mnuCustomFlagsSet5", -1 },
			{ "mnuCustomFlagsClear5", -1 },
			{ "mnuCustomFlagsClearAll", -1 },

			{ "mnuViewFilterUppercase", -1 },
			{ "mnuViewFilterSpelling", -1 },
			{ "mnuViewFilterAmbiguousCompression", -1 },
			{ "mnuViewFilterChangesToRevision", -1 },
			{ "mnuViewFilterDigits", -1 },
			{ "mnuViewFilterPunctuation", -1 },
			{ "mnuViewFilterSimTranslation", -1 },
			{ "mnuViewFilterEqualTranslation", -1 },
			{ "mnuViewFilterLength", -1 },
			{ "mnuViewFilterFormats", -1 },
			{ "mnuViewFilterLineCount", -1 },
			{ "mnuViewFilterLineTarget", -1 },

			{ "mnuViewFilterUnusedTerminology", -1 },
			{ "mnuViewFilterUsedTerminology", -1 },
			{ "mnuViewFilterNoTerminologyEntry", -1 },
			
			{ "mnuViewFilterNoTMMatch", -1 },
			{ "mnuViewFilterTMMatch", -1 },
			{ "mnuViewFilterTMMultiMatches", -1 },

			{ "mnuViewFilterCustomFlags", 1 },
			{ "mnuViewFilterCodePage", 1 },
		};
		/// <summary>
		/// Builds the init object for one key by consulting each table in turn. For example,
		/// "mnuFormatDeleteRLE" gives the seven texts, a null Icon, a BareDeleteRLE delegate, index
		/// -1 and license row {false, false, false, true, false}. "mnuViewFilterCodePage" gives its
		/// texts, a null Icon, a null Delegate, index 1 and an all-true license row. A new
		/// BulkDelegateInit is created on every call, but its delegate, icon and license array come
		/// from the shared static tables.
		/// </summary>
		public static BulkDelegateInit CreateIniObject(string key) {
			// TextMap membership is the only existence check. An unknown key returns null before
			// any other table is read, so callers must handle a null result.
			if (!TextMap.ContainsKey(key)) { return null; }
			
			// The text array is the only constructor argument, so every object starts from its
			// TextMap entry before the optional tables add to it.
			BulkDelegateInit ini = new BulkDelegateInit(TextMap[key]);
			// ContainsKey is true for entries holding null, so keys mapped to null in ImageMap
			// still assign a null Icon. Keys absent from the table leave Icon untouched.
			if (ImageMap.ContainsKey(key)) { ini.Icon = ImageMap[key]; }
			// The delegate instance is shared with every other object built for this key. An
			// explicit null entry assigns a null Delegate, while an absent key skips the
			// assignment entirely.
			if (BaresMap.ContainsKey(key)) { ini.Delegate = BaresMap[key]; }
			// Uses the table value when present; otherwise sets -1 explicitly, so InsertionIndex
			// is always assigned here whatever its default in BulkDelegateInit.
			if (IndexMap.ContainsKey(key)) { ini.InsertionIndex = IndexMap[key]; }
			else { ini.InsertionIndex = -1; }
			// Uses the indexer directly, so a key present in TextMap but absent from LicenseMap
			// throws KeyNotFoundException at this point rather than returning null.
			ini.LicenseMap = LicenseMap[key];
			return ini;
		}
		/// <summary>
		/// Builds the init object for the key and wraps it in a BulkOpGeneric together with its
		/// delegate. The key must be present in TextMap: CreateIniObject returns null otherwise,
		/// and reading Delegate from null throws NullReferenceException. Keys whose delegate is
		/// null or unset still produce a BulkOpGeneric, holding whatever Delegate value the init
		/// object has.
		/// </summary>
		public static IBulkOpDelegate CreateBulkOpDelegate(string key) {
			// Each call creates a fresh BulkDelegateInit, so two operations for the same key do
			// not share their init object, only what it took from the static tables.
			BulkDelegateInit ini = CreateIniObject(key);
			// The delegate is passed both on its own and inside the init object it came from, so
			// both arguments refer to the same delegate value.
			return new BulkOpGeneric(ini.Delegate, ini);
		}
		/// <summary>
		/// Creates one operation per key, in the order the sequence yields them. Duplicate keys
		/// produce separate BulkOpGeneric objects that share the same bare delegate. An empty
		/// sequence gives an empty list. A null sequence makes Count throw ArgumentNullException
		/// before the list exists, and any key that fails CreateBulkOpDelegate aborts the whole
		/// call.
		/// </summary>
		public static IList<IBulkOpDelegate> CreateBulkOpDelegates(IEnumerable<string> keys) {
			// Count enumerates the sequence once just to size the list, and the loop below
			// enumerates it again. A lazily evaluated sequence therefore runs twice and must yield
			// the same keys both times.
			IList<IBulkOpDelegate> result = new List<IBulkOpDelegate>(keys.Count());
			// Keys are processed one at a time with no error handling, so an exception for any key
			// discards the operations already created.
			foreach (string key in keys) {
				// The added operation is always non-null when the call returns, since
				// CreateBulkOpDelegate either returns a new BulkOpGeneric or throws.
				result.Add(CreateBulkOpDelegate(key));
			}
			// Returned as IList so callers can index into it. Its positions match the input order:
			// for keys {"mnuEditStateEdited", "mnuFormatTextCapitalize"}, index 0 wraps
			// BareEditStateEdited and index 1 wraps BareCapitalize.
			return result;
		}
	}
}
