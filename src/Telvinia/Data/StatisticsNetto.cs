/*
 * Derives compression and translation ratios for one file's net text from a shared count object,
 * intNums. Its brutto totals and netto shown counts feed every ratio property. Each fraction
 * property guards its denominator and returns 0 when it is below 1, and each percent property
 * passes that fraction to floatToPercentDelta. The untranslated word count is stored separately,
 * and the translated count is computed as net words minus it, so both shares use the same netto
 * denominator. Ignored-word details are held alongside as a grouped collection.
 */
namespace Telvinia.Data
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Data.SqlTypes;

  using Telvinia;
  using Telvinia.Data;
  using Telvinia.Globalization;

  /// <summary> Class StatisticsNetto stores statistics for one file
  /// on the total netto text.
  /// <para>Text is the net text from all Nätto text types in a file.</para> 
  /// <para>Includes Description, LongDescription, ShortDescription, 
  /// RightsInformation, Source and titles;</para>
  /// <para>The netto words and counts are divided into two parts:</para>
  /// <para>1) the translated, and the untranslated words and natures</para>
  /// <para>2) half-words, abbreviations, and words with numbers, everything else.</para>
  /// <para>The netto letters and occurences</para>
  /// <para>are all the alphabetical letters in the text, case insensitive.</para>
  /// </summary>
  public class StatisticsNetto : StatisticsBase
  {
    #region CONSTRUCT

    /// <summary>
    /// Leaves intNums, KompStatss and FileStats unset, so intNums must be assigned before any count
    /// or ratio property is read, because each of those properties dereferences it.
    /// </summary>
    public StatisticsNetto(string name, Cul ci)
      : base(name, ci)
    {
    }

    public StatisticsNetto(string name, Cul ci,
      KomprKlasseKollGrouped comps, allCount wts, int untranslated)
      : base(name, ci)
    {
      // The untranslated count is kept apart from wts, which carries no translated/untranslated
      // split, and WordNettoTransl is derived from it.
      this.WordNettoUnTransl = untranslated;
      this.intNums = wts;
      this.KompStatss = comps;
      // Only this constructor creates the FileStats list, and the list starts empty.
      this.FileStats = new List<StatisticsFile>();
    }

    // used when opening an existing database
    public StatisticsNetto(string name, Cul ci,
      KomprKlasseKollGrouped compDetails,
    int textbrutto, int textnetto, int wordsbrutto, int wordsnetto,
    int unTranslated)
      : base(name, ci)
    {
      throw new Exception();
    }

    public List<StatisticsFile> FileStats { get; protected internal set; }

    #endregion

    #region INTEGER VALUES


    /// <summary> the words are divided into netto and rest.
    /// Then the netto words are divided again by this overload.
    /// </summary>
    public allCount intNums { get; set; }


    #endregion

    #region Text

    /// <summary> total number of characters in the XML translation file,
    /// i.e. the length of the file
    /// </summary>
    public virtual int TextBrutto { get { return intNums.bruto.text.Total; } }

    /// <summary> total number of words in the XML translation file.
    /// Blank delimited sequences of characters.
    /// </summary>
    public virtual int WordBrutto { get { return intNums.bruto.word.Total; } }

    /// <summary>
    /// Unlike the brutto properties, which read Total, the netto counts read the shown value.
    /// </summary>
    public virtual int WordNetto { get { return intNums.netto.word.shown; } }

    /// <summary> 0,75 means 25% less, and thus 75% of the water left
    /// </summary>
    public virtual float fWordKompr
    {
      get
      {
        // Guards against division by zero, so with no brutto words the ratio is 0. For 400 brutto
        // and 100 netto words the result is 1 - 100/400 = 0.75, the share of words removed.
        if (WordBrutto >= 1)
          return (float)1 - (float)WordNetto / (float)WordBrutto;
        else
          return (float)0;
      }
    }

    /// <summary> (0,75 * 100) - 100 = 75 - 100 = -25
    /// </summary>
    public virtual int pWordKompr { get { return floatToPercentDelta(fWordKompr); } }

    public virtual int TextNetto { get { return intNums.netto.text.shown; } }

    public virtual float fTextKompr
    {
      get
      {
        // Follows the same rule for characters: 2000 brutto and 1500 netto characters give 1 -
        // 0.75 = 0.25.
        if (TextBrutto >= 1)
          return (float)1 - (float)TextNetto / (float)TextBrutto;
        else
          return (float)0;
      }
    }

    /// <summary> e.g. (0,75 * 100) - 100 = 75 - 100 = -25 </summary>
    public virtual int pTextKompr { get { return this.floatToPercentDelta(fTextKompr); } }

    #endregion

    #region WORDS Untranslated / Translated

    /// <summary> of the netto word set, the number of Untranslated
    /// </summary>
    public virtual int WordNettoUnTransl { get; protected internal set; }

    /// <summary> 75% untranslated words, divided by all netto 
    /// words = 75 / 100 = 0,75
    /// </summary>
    public virtual float fWordUnTransl
    {
      get
      {
        // Zero netto words yield 0 rather than a NaN from 0/0. With 30 untranslated of 120 netto
        // words the result is 0.25.
        if (WordNetto >= 1)
          return (float)WordNettoUnTransl / (float)WordNetto;
        else
          return (float)0;
      }
    }

    public virtual int pWordUnTransl { get { return floatToPercentDelta(fWordUnTransl); } }

    /// <summary> of the netto word set, 
    /// the number of netto Translated words: the netto word set MINUS netto Untranslated
    /// </summary>
    public virtual int WordNettoTransl { get { return WordNetto - WordNettoUnTransl; } }

    /// <summary> e.g. 0,25 translated word
    /// </summary>
    public virtual float fWordTransl
    {
      get
      {
        // Complements fWordUnTransl: when WordNetto is at least 1 the two fractions sum to 1, so
        // 90 translated of 120 gives 0.75 against 0.25.
        if (WordNetto >= 1)
          return (float)WordNettoTransl / (float)WordNetto;
        else
          return (float)0;
      }
    }

    /// <summary> e.gs. 25
    /// </summary>
    public virtual int pWordTransl { get { return floatToPercentDelta(fWordTransl); } }


    #endregion

    #region NATURES IGNORED

    /// <summary> The Nature of a word describes its semantic properties.
    /// This is the rest quantity. Nature values in database are:
    /// 
    /// <para><b> 3) ignored</b></para>
    /// <para>a ) numbers</para>
    /// <para>b ) abbreviations</para>
    /// <para>? ) half words</para>
    /// <para>non-alpha numeric chars that dont count as characters in satistics</para>
    /// <para>strings consisting of no vowels, dont count as words</para>
    /// </summary>
    public KomprKlasseKollGrouped KompStatss { get; set; }

    #endregion
  }
}
