/*
 * Builds an RTF document as a tree of elements that write themselves to a StreamWriter by
 * reflecting over their own non-public properties. Attributes on those properties drive the
 * output: DefaultValue seeds a value when an element is constructed, a Tag subclass turns the
 * value into a control word, and TermTag holds that word back until after the element's children.
 * Output flows top-down through emit and doEmit, which write the format and tags, recurse into
 * children and then write the terminator, optionally wrapped in braces. The font table reads its
 * entries from a shared ManageSet, and body elements walk their children to create and link that
 * header data. Equality between elements is also reflection-based, comparing property values
 * unless a subclass overrides CompareTo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
namespace Telvinia.Rtf
{
    /// <summary>
    /// Base for property attributes that write a property's value as RTF; emitTags and terminate
    /// look up attributes assignable to this type, so subclasses such as DefaultTagAttribute and
    /// EnumTagAttribute are found through it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal abstract class Tag : Attribute
    {
        /// <summary>
        /// The control word to write; DefaultTagAttribute leaves it null when constructed without a
        /// value and then falls back to the property name.
        /// </summary>
        protected internal string text;
        /// <summary>
        /// Writes the value of property pi read from element o; implementations may write nothing,
        /// for example when the value is null or false.
        /// </summary>
        protected internal abstract void writeTo(StreamWriter sw, PropertyInfo pi, object o);
    }
    /// <summary>
    /// Root of the element tree: subclasses decide the children, whether a childless element is
    /// dropped, how it terminates and whether it is braced, and the reflection here does the rest.
    /// </summary>
    public abstract class BaseElement : IComparable
    {
        /// <summary>
        /// Backing store for the default children property; subclasses that declare their own
        /// _children hide it, and CompareChildren reads this base field directly rather than the
        /// children property.
        /// </summary>
        protected IEnumerable<BaseElement> _children;
        /// <summary>
        /// When true, doEmit writes nothing at all, not even braces, for an element whose children
        /// are null or empty.
        /// </summary>
        protected internal abstract bool mustHaveChildren { get; }
        /// <summary>
        /// Writes whatever closes the element after its children, such as ; for header entries or
        /// nothing for formats.
        /// </summary>
        protected internal abstract void terminate(StreamWriter w);
        /// <summary>
        /// Runs before any derived constructor body, so values assigned there override the defaults
        /// set here; TblDef relies on this for irow and irowBand.
        /// </summary>
        protected internal BaseElement()
        {
            setDefaultValues();
        }
        /// <summary>
        /// basic attributes we use(property-based)
        /// </summary>
        private void setDefaultValues() 
        {
            // Public and non-public instance properties are both scanned, so public ones like
            // InlineFormat.EntryID receive their DefaultValue too.
            var props = GetType().GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            DefaultValueAttribute answer;
            foreach (var p in props)
            {
                // Inherited attributes are included, so a DefaultValue on the base declaration of
                // an overridden property still applies.
                answer = (DefaultValueAttribute)p.GetCustomAttributes(typeof(DefaultValueAttribute), true).FirstOrDefault();
                if (answer != null)
                {
                    // With DefaultValue(null) on an int? property this sets it to null, and with
                    // DefaultValue(1) on AutoFit it sets 1.
                    p.SetValue(this, answer.Value, BindingFlags.SetProperty, null, null, null);
                }
            }
        }
        /// <summary>
        /// Default val is this._children;
        /// </summary>
        protected internal virtual IEnumerable<BaseElement> children
        {
            get { return _children; }
            protected set {_children=value; }
        }
        /// <summary>
        /// if the content of the object is enbraced by curly brackets
        /// </summary>
        protected internal virtual bool isEnbraced { get { return false;} }
        /// <summary>
        /// Writes an opening brace, runs each writer callback in argument order against the same
        /// stream, then closes the brace; with no callbacks it writes {}.
        /// </summary>
        internal static void enBrace(StreamWriter sw, params Action<StreamWriter>[] calls)
        {
            sw.Write("{");
            foreach (var c in calls)
            {
                c.Invoke(sw);
            }
            sw.Write("}");
        }
        /// <summary>
        /// emits children
        /// </summary>
        /// <param name="w"></param>
        protected internal virtual void emitChildren(StreamWriter w)
        {
            // Delegates to each child's emit, so the child's own bracing and overrides decide its
            // output; callers must not pass a null children sequence here.
            foreach (var p in children)
            {
                p.emit(w);
            }
        }
        /// <summary>
        /// performs the actual emitting
        /// </summary>
        /// <param name="w">output StreamWriter</param>
        /// <param name="doEnBracePara">enforces enbracing(either true or false)(parameter required b/c of child-operation-called-within-parent)</param>
        protected internal virtual void doEmit(StreamWriter w,bool? doEnBracePara)
        {
            // Read once, since subclasses may compute children on every access, as FontTable does
            // from the shared list.
            var ch = children;
            if (mustHaveChildren)
            {
                // An element that must have children disappears completely when it has none; the
                // check comes before bracing, so no empty {} is written.
                if (ch == null || ch.Count() == 0)
                {
                    //we are already happy
                    return;
                }
            }
            //perform standard action
            if (!(doEnBracePara ?? isEnbraced))
            {
                // Unbraced order: tags, then children, then the terminator, which writes
                // TermTag-marked properties or fixed text such as ;.
                emitTags(w);
                    // Null children are skipped here, whereas BodyElement.doEmit substitutes an
                    // empty array.
                    if (ch != null)
                    {
                        emitChildren(w);
                    }
                terminate(w);
            }
            else
            {
                // Bracing wraps one recursive call with bracing forced off, so a braced element
                // yields {tags children terminator} and the recursion goes exactly one level deep.
                w.Write('{');
                doEmit(w, false);
                w.Write('}');
            }
        }
        /// <summary>
        /// Writes every Tag-annotated non-public instance property that is not marked TermTag, in
        /// the order reflection returns the properties; TermTag properties are left for terminate.
        /// </summary>
        protected virtual void emitTags(StreamWriter w)
        {
            Tag answerd;
            TermTag term;
            // Only non-public properties are considered, so public members such as EntryID or
            // Count are never written as tags.
            var props = GetType().GetProperties(BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (var p in props)
            {
                //inefficient structure, 2x runtime
                term = (TermTag)p.GetCustomAttributes(typeof(TermTag), true).FirstOrDefault();
                // Unlike the TermTag lookup, this Tag lookup excludes inherited attributes,
                // whereas BodyElement.terminate includes them.
                answerd= (Tag)p.GetCustomAttributes(typeof(Tag), false).FirstOrDefault();
                if (answerd != null && term == null)
                {
                   answerd.writeTo(w, p, this);
                }
            }
        }
        /// <summary>class based on reflection</summary>
        /// <param name="w"></param>
        protected internal virtual void emit(StreamWriter w)
        {
            // Entry point used by parents, applying the element's own bracing choice; Pict
            // overrides it and bypasses doEmit.
            doEmit(w,isEnbraced);
        }
            /// <summary>
            /// basic implementation based on children and counting properties plus property-type-verification
            /// </summary>
            /// <param name="otherAny"></param>
            /// <returns></returns>
        protected virtual int CompareChildren(BaseElement otherAny)
        {
            // Returns 1 when exactly one side has a null child collection, otherwise sums
            // CompareTo over children paired by position; collections of different length or
            // different generic type arguments are not compared and leave the result at 0.
            int result = 0;
            if (otherAny._children == null ^ this._children == null)
            {
                result++;
            }
            else
                if (otherAny._children != null && this._children.Count() == otherAny._children.Count() &&
                    this._children.GetType().GetGenericArguments().SequenceEqual(otherAny._children.GetType().GetGenericArguments()))
                {
                    // Both sides are materialized so children can be paired by index; two
                    // three-child lists whose second children differ give 0 + 1 + 0 = 1.
                    var mychils = _children.ToArray();
                    var ochils = otherAny._children.ToArray();
                    for (int i = 0; i < _children.Count(); i++)
                    {
                        result += mychils[i].CompareTo(ochils[i]);
                        //as desired
                    }
                }

            return result;
        }
       
        /// <summary>
        /// Returns 1 for null or an object of a different runtime type. Otherwise it walks the
        /// non-public instance properties and stops at the first one where exactly one side is null
        /// or the values differ by Equals, so the result is only ever 0 or 1 and says nothing about
        /// ordering.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            if (obj == null)
                return 1;
            if (obj.GetType() != this.GetType())
                return 1;
            int result=0;
            var props = this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.NonPublic);
            Type mytype,undertype;
            foreach (var prop in props)
            {
                mytype = prop.PropertyType;
                undertype = Nullable.GetUnderlyingType(mytype);
                // Getters are called again for every test, and values are compared with the Equals
                // of this element's value, so reference types without their own Equals compare by
                // reference.
                if (prop.GetValue(this, null) == null ^ prop.GetValue(obj, null) == null)
                {
                    result++;
                    break;//no change needed for different
                }
                else
                    if (prop.GetValue(this, null) != null)
                    {
                        if (!prop.GetValue(this, null).Equals(prop.GetValue(obj, null)))
                        {
                            result++;
                            break;
                        }
                    }
            }
           
            return result;
        }
        /// <summary>
        /// Equality means CompareTo returning 0; because CompareTo is virtual, the overrides in
        /// FontTableEntry and ColorTableEntry decide equality for those types.
        /// </summary>
        public override bool Equals(Object obj)
        {
            return CompareTo(obj) == 0;
        }
       
    }
    /// <summary>
    /// supposed to be emittableElement embraced in one body, we do not need(wont work either!) rowgroup-bands here
    /// </summary>
    abstract class BodyElement : BaseElement
    {
        /// <summary>
        /// Body elements are emitted even without children unless a subclass such as Row says
        /// otherwise.
        /// </summary>
        protected internal override bool mustHaveChildren { get { return false;} }
        /// <summary>
        /// The base version only recurses into children that are body elements, passing the same
        /// ManageSet down; null children are allowed and do nothing.
        /// </summary>
        protected internal virtual void createHeaderData(ManageSet mgs)
        { //push them to the masterobject
            if (children != null)
            {
                foreach (var c in children)
                {
                    if (c is BodyElement)
                    {
                        (c as BodyElement).createHeaderData(mgs);

                    }
                }
            }
        }
        /// <summary>
        /// contravariant method(using index-matching), recursive operation
        /// </summary>
        /// <param name="mgs"></param>
        protected internal virtual void linkHeaderData(ManageSet mgs)
        {
            // Like createHeaderData, the base version only walks body-element children with the
            // same ManageSet and skips all others.
            if (children != null)
            {
                foreach (var c in children)
                {
                    if (c is BodyElement)
                    {
                        (c as BodyElement).linkHeaderData(mgs);
                    }
                }
            }
        }
        /// <summary>
        /// Body content is not braced by default; Row and Cell inherit this.
        /// </summary>
        protected internal override bool isEnbraced { get { return false;} }
        /// <summary>
        /// the inline-style of the element, each element may only have one format
        /// </summary>
        protected internal virtual InlineFormat Format
        {
            get;
            protected set;
        }
        /// <summary>
        /// Writes the element's format ahead of its tags, nothing when Format is null; the format
        /// goes through its own emit, so its TermTag properties are not written here.
        /// </summary>
        protected virtual void emitFormat(StreamWriter w)
        {
            if (Format != null)
            {
                Format.emit(w);
            }
        }
        /// <summary>
        /// Counterpart of emitTags: writes only Tag-annotated properties that are also marked
        /// TermTag, such as Row's \row or Cell's \cell, after the children.
        /// </summary>
        protected internal override void terminate(StreamWriter w)
        {
            TermTag term;
            Tag answerd;
            var props = GetType().GetProperties(BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (var p in props)
            {
                term = (TermTag)p.GetCustomAttributes(typeof(TermTag), true).FirstOrDefault();
                // Inherited Tag attributes count here, unlike in emitTags.
                answerd = (Tag)p.GetCustomAttributes(typeof(Tag), true).FirstOrDefault();
                if (answerd != null && term != null)
                {
                    answerd.writeTo(w, p, this);
                }
            }
            //terminate it with a tag
            
        }
        /// <summary>
        /// Sealed so every body element keeps the order format, tags, children, terminator. Null
        /// children become an empty array, so emitChildren never sees null, and with
        /// mustHaveChildren an empty element writes nothing.
        /// </summary>
        protected internal sealed override void doEmit(StreamWriter w, bool? useEnbrace)
        {
            var c = (children ?? new BaseElement[0]).ToArray();
            if (mustHaveChildren)
            {
                if (c == null || c.Count() == 0)
                {
                    //we are already happy
                    return;
                }
            }
            //perform standard action
            if (!(useEnbrace ?? this.isEnbraced))
            {
                emitFormat(w);
                emitTags(w);
                emitChildren(w);
                terminate(w);
            }
            else
            {
                // Forced-off recursion, as in BaseElement.doEmit, gives {format tags children
                // terminator}.
                w.Write('{');
                doEmit(w,false);
                w.Write('}');
            }
        }
    }
    /// <summary>
    /// Common type for what sections and cells hold; Cell's style setters further cast its children
    /// to TextPara.
    /// </summary>
    abstract class ParaGraph : BodyElement
    {
    }
    /// <summary>
    /// uses different properties for emitting w/o the need of encapsulating them(recommend them to avoid redundancy when processing the data later on)
    /// </summary>
    class Section : BodyElement
    {
        /// <summary>
        /// Hides the base field so sections hold paragraphs; null reads as an empty sequence
        /// through children.
        /// </summary>
        private new IEnumerable<ParaGraph> _children;
        /// <summary>
        /// Created in the constructor and exposed through Format; isFirst reads and writes it
        /// directly.
        /// </summary>
        protected internal SectionFormat _format;

        protected internal override bool mustHaveChildren { get { return false; } }
        protected internal override IEnumerable<BaseElement> children
        {
            get { return (_children ?? new ParaGraph[0]).Cast<BaseElement>(); }
            // Enumerable.Cast is deferred, so a value containing a non-paragraph fails only when
            // the sequence is enumerated.
            protected set { _children = value.Cast<ParaGraph>(); }
        }

        protected internal override InlineFormat Format
        {
            get { return _format; }
            // A value that is not a SectionFormat is stored as null through the as-cast.
            protected set { _format = (value as SectionFormat); }
        }
        /// <summary>
        /// isFirst is the negation of the format's sect flag; SectionFormat defaults sect to true,
        /// so a new section counts as not first until isFirst is set.
        /// </summary>
        protected internal bool isFirst{get{return !_format.sect;} set{_format.sect=!value;}}
        protected internal Section() : base()
        {
            _format = new SectionFormat();
        }
    }
    class Row : ParaGraph
    {
        /// <summary>
        /// Hides the base field; the row's cells, indexed by column in setCell and the style
        /// setters.
        /// </summary>
        private new Cell[] _children;
      
        /// <summary>
        /// Index passed as dgvIndex at construction, -1 by default; it has no Tag attribute, so it
        /// is never written.
        /// </summary>
        protected internal int dgvIndex { get; protected set; }
      /// <summary>
      /// Row definition written as this row's format, carrying the cell formats that follow \trowd.
      /// </summary>
      internal  TblDef _tbldef; 
        /// <summary>
        /// Creates a row with an empty cell array, on which setCell has no valid column.
        /// </summary>
        internal Row(int dgvI = -1, int i = -1)
            : this(dgvI, i, new List<Cell>(0))
        {
            //empty list for initialization
        }
        /// <summary>
        /// The cells are copied into an array, so later changes to the passed sequence do not reach
        /// the row; newIndex is not stored.
        /// </summary>
        internal Row(int dgvIndex, int newIndex, IEnumerable<Cell> cells)
        {
            this.dgvIndex = dgvIndex;
            this._children = cells.ToArray();
        }
        /// <summary>
        /// col must lie between 0 and the cell count minus one; the array is never resized.
        /// </summary>
        protected internal void setCell(Cell c, int col)
        {
            this._children[col] = c;
        }

        /// <summary>
        /// A non-negative columnIndex restyles only that cell, while null or any negative value
        /// restyles every cell; columnIndex 2 touches only the third cell, -1 touches all.
        /// </summary>
        protected internal void setChildParaStyle(InlTextParaFormat itpf, int? columnIndex = null)
        {
            if ((columnIndex ?? -1) >= 0)
            {
                _children[columnIndex ?? -1].setChildParaStyle(itpf);
                return;
            }
            foreach (var cell in _children)
            {
                cell.setChildParaStyle(itpf);
            }
        }
        /// <summary>
        /// Same column rule as setChildParaStyle, applied to the character format.
        /// </summary>
        protected internal void setChildCharStyle(InlCharFormat itpf, int? columnIndex = null)
        {
            if ((columnIndex ?? -1) >= 0)
            {
                _children[columnIndex ?? -1].setChildCharStyle(itpf);
                return;
            }
            foreach (var cell in _children)
            {
                cell.setChildCharStyle(itpf);
            }
        }

        /// <summary>
        /// Row output is therefore the TblDef tags and its cell formats, then each cell, then \row
        /// from the terminator property.
        /// </summary>
        protected override void emitFormat(StreamWriter w)
        {
          base.emitFormat(w);
        }

        protected internal override InlineFormat Format
        {
            // Format and _tbldef share storage; a value that is not a TblDef is stored as null.
            get { return _tbldef; }
            protected set { _tbldef = (value as TblDef); }
        }

        /// <summary>
        /// A row without cells is omitted entirely, including its table definition and \row.
        /// </summary>
        protected internal override bool mustHaveChildren { get { return true; } }
        protected internal override IEnumerable<BaseElement> children
        {
            get { return _children.Cast<BaseElement>(); }
            // Copies into an array, so the cast to Cell happens at once and fails immediately on a
            // non-cell.
            protected set { _children = value.Cast<Cell>().ToArray(); }
        }

        /// <summary>
        /// emits the \row end
        /// </summary>
        [TermTag, DefaultTag("row")]
        protected internal bool terminator { get { return true; } }
    }
    /// <summary>
    /// Unit constants and converters in twips, the RTF measuring unit: 20 per point and 1440 per
    /// inch.
    /// </summary>
    class PaperConsts
    {
        public const int TWIP = 1;
        public const int POINT = 20;
        public const int INCH = 1440;
        /// <summary>
        /// Twips per centimetre: 1440 / 2.54 ≈ 566.93, rounded by Convert.ToInt32 to 567.
        /// </summary>
        public static readonly int CM = Convert.ToInt32(INCH_TO_CM(INCH));
        /// <summary>
        /// 11905 twips is about 21.0 cm at 567 per centimetre.
        /// </summary>
        public const int A4_WDITH = 11905;
        public const int MONITOR_DPI = 96;
        /// <summary>
        /// 12240 by 15840 twips is 8.5 by 11 inches at 1440 per inch.
        /// </summary>
        public const int DEF_PAGE_WIDTH = 12240;
        public const int DEF_PAGE_HEIGHT = 15840;
        /// <summary>
        /// Side margins of 1800 twips are 1.25 inches; top and bottom margins of 1440 are 1 inch.
        /// </summary>
        public const int DEF_PAGE_MARGIN_LR = 1800;
        public const int DEF_PAGE_MARGIN_TB = 1440;
        public static double CM_TO_INCH(double cm)
        {
            return cm * 2.54;
        }
        /// <summary>
        /// Divides by 2.54; CM uses it on INCH to turn twips per inch into twips per centimetre.
        /// </summary>
        public static double INCH_TO_CM(double inch)
        {
            return inch / 2.54;
        }

        /// <summary>
        /// 12 points become 240 twips.
        /// </summary>
        public static int POINTS_TO_TWIPS(int i)
        {
            return i * POINT;
        }
        /// <summary>
        /// Rounds to the nearest twip; 0.5 inch gives 720.
        /// </summary>
        public static int INCH_TO_TWIPS(double i)
        {
            return Convert.ToInt32(i * INCH);
        }
        /// <summary>
        /// Uses the rounded 567, so 1134 twips give exactly 2.0.
        /// </summary>
        public static double TWIPS_TO_CM(int i)
        {
            return i / (double)CM;
        }
        public static int CM_TO_TWIPS(double i)
        {
            return 0;
        }
        /// <summary>
        /// Assumes 96 pixels per inch regardless of the actual display, so 48 pixels are 0.5 inch.
        /// </summary>
        public static double MONITOR_Pixel_TO_INCH(int i)
        {
            return i / (double)MONITOR_DPI;
        }
        /// <summary>
        /// At 96 DPI one pixel is 15 twips; 100 pixels give 1.0417 inches and 1500 twips.
        /// </summary>
        public static int PIXEL_TO_TWIPS(int pixels)
        {
            return Convert.ToInt32(INCH_TO_TWIPS(MONITOR_Pixel_TO_INCH(pixels)));
        }
        /// <summary>
        /// Rounds the pixel count first with Convert.ToInt32, which rounds halves to even, so 2.5
        /// pixels become 2 and then 30 twips.
        /// </summary>
        public static int PIXEL_TO_TWIPS(double pixels)
        {
            return PIXEL_TO_TWIPS(Convert.ToInt32(pixels));
        }

    }
    /// <summary>
    /// Header parts write no terminator and are kept even with no children unless a subclass
    /// overrides these.
    /// </summary>
    abstract class HeaderElement : BaseElement
    {
        protected internal override void terminate(StreamWriter w)
        {
           //copletely OVERRIDEN OLD TERMINATE
        }
        protected internal override bool mustHaveChildren { get { return false; } }
    }
    /// <summary>
    /// Entries of header tables such as fonts and colours; each is closed by a semicolon.
    /// </summary>
    abstract class HeaderTableEntry : HeaderElement, IManageableEntry
    {
        /// <summary>
        /// Backing fields for the public Count and EntryID, which emitTags never writes and
        /// CompareTo never compares.
        /// </summary>
        private int count;
        private int id;
        public int Count
        {
            get
            {
                return count;
            }
            set
            {
                count = value;
            }
        }
        public int EntryID
        {
            get { return id; }
            set
            {
                id = value;
            }
        }



        bool uE;
        public bool useEntry
        {
            get { return uE; }
            set { uE = value; }
        }
        /// <summary>
        /// Always reports true and ignores assignments, whereas InlineFormat reports false.
        /// </summary>
        public bool forceIdUse { get { return true; } set { } }
        /// <summary>
        /// Overrides the empty HeaderElement terminator, so every entry ends with ;.
        /// </summary>
        protected internal override void terminate(StreamWriter w)
        {
            w.Write(';');
        }
    }
    /// <summary>
    /// includes font and size attribute w/wo type-of-font(serif,sans serif)
    /// </summary>
    class FontTableEntry : HeaderTableEntry, IComparable
    {

        /// <summary>
        /// Source of name and character set; CompareTo matches entries by its name only.
        /// </summary>
        protected Font _font;
        /// <summary>
        /// Members with a TextTag are written as that tag, the rest by member name; SansSerif maps
        /// to fmodern, and fswiss is its own member.
        /// </summary>
        protected internal enum fontfamily : int //table
        {
            [TextTag("fnil")]
            unbekannt = 0,
            [TextTag("froman")]
            Roman = 1,
            [TextTag("fswiss")]
            fswiss = 2,
            [TextTag("fmodern")]
            SansSerif = 3,
            fscript,
            fdecor,
            ftech,
            fbidi
        }
        /// <summary>
        /// if the content of the object is enbraced by curly brackets
        /// </summary>
        protected internal override bool isEnbraced { get { return true; } }
        /// <summary>
        /// EntryID starts at -1, so until a number is assigned the entry writes \f-1.
        /// </summary>
        internal FontTableEntry(Font f)
        {
            _font = f;
            EntryID = -1;
        }
        /// <summary>
        /// For entry 0 with a font named Arial the braced output holds \f0, \fswiss, \fcharset plus
        /// the GDI character set number and " Arial" in reflection order, followed by ;.
        /// </summary>
        [DefaultTag("f")]
        protected internal int internalNumber { get { return EntryID; } }
        /// <summary>
        /// Computed from the font name on every read.
        /// </summary>
        [EnumTag]
        protected internal fontfamily? fontFam { get { return parseFontFamily(); } }
        /// <summary>
        /// GdiCharSet is a byte, so this always has a value and \fcharset is always written.
        /// </summary>
        [DefaultTag("fcharset")]
        protected internal int? charset { get { return (int)(_font.GdiCharSet); } }
        /// <summary>
        /// Without tag text the string branch of DefaultTagAttribute writes a space and the name,
        /// with no control word.
        /// </summary>
        [DefaultTag]
        protected internal string fontName { get { return _font.Name; } }
        /// <summary>
        /// Checks lower-cased substrings in a fixed order and returns at the first hit, so a name
        /// containing both roman and serif is Roman; any other name containing serif, including
        /// sans serif names, yields SansSerif and \fmodern, and unmatched names give unbekannt and
        /// \fnil.
        /// </summary>
        protected internal fontfamily parseFontFamily()
        {
            if (_font.Name.ToLower().Contains("roman"))
                return fontfamily.Roman;
            if (_font.Name.ToLower().Contains("palatino"))
                return fontfamily.Roman;
            if (_font.Name.ToLower().Contains("serif"))
                return fontfamily.SansSerif;
            if (_font.Name.ToLower().Contains("courier"))
                return fontfamily.SansSerif;
            if (_font.Name.ToLower().Contains("pica"))
                return fontfamily.SansSerif;
            if (_font.Name.ToLower().Contains("arial"))
                return fontfamily.fswiss;
            return fontfamily.unbekannt;
        }
        /// <summary>
        /// Returns 0 only when the other object is a FontTableEntry whose font has exactly the same
        /// name, compared case-sensitively with size and style ignored; every other case returns
        /// int.MinValue, so through Equals two entries are equal whenever their font names match.
        /// </summary>
        public override int CompareTo(object obj)
        {
            FontTableEntry te = obj as FontTableEntry;
            if (te == null)
                return int.MinValue;
            if ((obj as FontTableEntry)._font == null)
                return int.MinValue;
            if (!this._font.Name.Equals((te)._font.Name))
                return int.MinValue;
            return 0;
        }
    }
    /// <summary>
    /// Font entry for the font reported by SystemFonts.DefaultFont.
    /// </summary>
    class AutoFontEntry : FontTableEntry
    {
        internal AutoFontEntry()
            : base(SystemFonts.DefaultFont)
        { }
    }

    /// <summary>
    /// Formats are written ahead of a body element's tags and have no terminator, so a TermTag
    /// property on a format is neither written by emitTags nor by its own terminate.
    /// </summary>
    abstract class InlineFormat : BaseElement, IManageableEntry
    {
        protected internal override void terminate(StreamWriter w)
        {
            //none terminator
        }
        protected internal override bool mustHaveChildren { get { return false; } }
        public int Count
        {
            get;
            set;
        }

        /// <summary>
        /// Set to -1 by the default-value pass in BaseElement's constructor, which includes public
        /// properties.
        /// </summary>
        [DefaultValue(-1)]
        public int EntryID
        {
            get;
            set;
        }

        public bool useEntry
        {
            get;
            set;
        }

        /// <summary>
        /// Always false and ignores assignments.
        /// </summary>
        public bool forceIdUse { get { return false; } set { } }
    }
    /// <summary>
    /// Writes \sectd while sectd is true; sect is marked TermTag, so emitTags skips it and
    /// InlineFormat.terminate does not write it.
    /// </summary>
    class SectionFormat : InlineFormat
    {
        #region SECTION_FORMATTING_INFORMATION
        enum sectionBreak : int
        {
            sbknone,
            sbkcol,
            sbkpage,
            sbkeven,
            sbkodd
        }


        /// <summary>
        /// Defaults to true, which Section.isFirst reads as not first.
        /// </summary>
        [DefaultValue(true), DefaultTag("sect"), TermTag]
        protected internal bool sect { get; set; }
        [DefaultValue(true), DefaultTag("sectd")]
        protected internal bool sectd { get; set; }


        #endregion
    }
    /// <summary>
    /// Per-cell format holding a background colour index and the right boundary, written as
    /// \clcbpatN and \cellxN when set.
    /// </summary>
    class InlCellFormat : InlineFormat, ICloneable
    {
        /// <summary>
        /// The base constructor first sets CellBackCol and cellx to null, then cellx receives the
        /// given value.
        /// </summary>
        internal InlCellFormat(int cellx)
        {
            this.cellx = cellx;
        }
        /// <summary>
        /// Null omits \clcbpat entirely, since DefaultTagAttribute writes nothing for an int?
        /// without a value.
        /// </summary>
        [DefaultTag("clcbpat")]
        [DefaultValue(null)]
        protected internal int? CellBackCol
        {
            set;
            get;
        }
        /// <summary>
        /// Right edge of the cell; for example 4320 is written as \cellx4320.
        /// </summary>
        [DefaultValue(null)]
        [DefaultTag("cellx")]
        protected internal int? cellx { get; set; }
        /// <summary>
        /// Copies cellx and CellBackCol into a new format, turning a null cellx into -1 so the
        /// clone writes \cellx-1; Count and useEntry are not copied and EntryID returns to -1.
        /// </summary>
        public virtual object Clone()
        {
            return new InlCellFormat(cellx ?? -1) { CellBackCol = this.CellBackCol };
        }
    }
    /// <summary>
    /// This class reflects the associated arrays in teh RTFHeader-class(using it by reference!!)
    /// </summary>
    abstract class HeaderTable : HeaderElement
    {
        /// <summary>
        /// An empty table is dropped entirely, braces included.
        /// </summary>
        protected internal override bool mustHaveChildren { get { return true; } }
        
        ///// <summary>
        ///// if the content of the object is enbraced by curly brackets
        ///// </summary>
        protected internal override bool isEnbraced { get { return true; } }
     
    }

    /// <summary>
    /// Font table read live from the shared ManageSet; output is {\fonttbl followed by each entry's
    /// braced text and a closing brace, with no terminator.
    /// </summary>
    class FontTable : HeaderTable
    {
        /// <summary>
        /// Shared with other users of the ManageSet; the table neither owns nor copies it.
        /// </summary>
        protected ManageSet _mgs;//watch it...reference type...not good? hack:ugly but efficient
        /// <summary>
        /// Reads font_m.list on each access, so entries added later appear in the next emit.
        /// </summary>
        protected new IEnumerable<FontTableEntry> _children { get { return _mgs.font_m.list; } }
        protected internal override IEnumerable<BaseElement> children
        {
            get { return _children.Cast<BaseElement>(); }
            // Assignment always throws, since entries come only from the ManageSet.
            protected set { throw new Exception("Translation Editor: rtf.Colortable.children may not be set"); }
        }
        internal FontTable(ManageSet mgs)
        {
            _mgs = mgs;
        }

        /// <summary>
        /// DefaultValue makes it true, and as the table's only tag \fonttbl precedes the entries.
        /// </summary>
        [DefaultValue(true), DefaultTag("fonttbl")]
        protected internal bool fonttbl { get; protected set; }
    }
    /// <summary>
    /// Paragraph format writing \pard, plus \intbl when the paragraph sits inside a table cell.
    /// </summary>
    class InlTextParaFormat : InlineFormat
    {
        internal InlTextParaFormat()
        {
        }
        [DefaultTag("pard"), DefaultValue(true)]
        protected internal bool pard { get; set; }
        internal enum ParaHAlign
        {
            ql, qr, qc, qd
        }
        /// <summary>
        /// Cell(string) sets this to true on its paragraph so the text is written as in-table.
        /// </summary>
        [DefaultValue(false), DefaultTag("intbl")]
        protected internal bool intbl { get; set; }//in cell
      
    }
    /// <summary>
    /// Writes an enum-valued property as a backslash and the member's TextTag string, or the member
    /// name when it has none; null or non-enum values write nothing.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    class EnumTagAttribute : Tag
    {
        protected internal override void writeTo(StreamWriter sw, PropertyInfo pi, object o)
        {
            var al = pi.PropertyType;
            // Nullable types are detected by type name and unwrapped to their enum argument, so
            // RowJust? is handled as RowJust.
            if (al.ToString().Contains("ullable"))
            {
                al = al.GetGenericArguments().FirstOrDefault();
            }
            if (!al.IsEnum)
                return;
            object alo = pi.GetValue(o, null);
            if (alo == null)
                return;
            // Looks up the field named by the value: RowJust.trqc writes \trqc, while
            // fontfamily.Roman writes the text of its TextTag.
            var m = al.GetMember(alo.ToString()).FirstOrDefault();
            TextTagAttribute ta = m.GetCustomAttributes(typeof(TextTagAttribute), true).FirstOrDefault() as TextTagAttribute;
            sw.Write("\\" + (ta != null ? ta.getString() : alo.ToString()));
        }
    }

    /// <summary>
    /// Simple Table Columns
    /// </summary>
    class Cell : BodyElement
    {
        #region text_and_cell_specs
        /// <summary>
        /// Paragraphs of the cell; null after the parameterless constructor until children is set.
        /// </summary>
        protected ParaGraph[] _children;
        /// <summary>
        /// One shared instance holding an empty paragraph, so any change made through it is seen
        /// everywhere it is used.
        /// </summary>
        internal static readonly Cell Empty = new Cell("");
        #endregion
        protected internal override bool mustHaveChildren { get { return false; } }
        protected internal override IEnumerable<BaseElement> children
        {
            get { return _children.Cast<BaseElement>(); }
            // Copies into an array and casts immediately.
            protected set { _children =value.Cast<ParaGraph>().ToArray(); }
        }

        internal Cell()
        {
        }
        /// <summary>
        /// initializes one text para with some text
        /// </summary>
        /// <param name="text"></param>
        internal Cell(string text)
        {
            // The paragraph's Format is cast to InlTextParaFormat to mark it as in-table.
            this._children = new TextPara[] { new TextPara(text) { par=false } };
            ((_children[0] as TextPara).Format as InlTextParaFormat).intbl=true;
        }
        /// <summary>
        /// termination char(default 'cell') - we prevented the use of the cellx property for this, because it is a false-use
        /// </summary>
        [TermTag, DefaultValue(true), DefaultTag("cell")]
        protected internal bool term { get; set; }
        /// <summary>
        /// Formats of the paragraphs in order; entries are null for paragraphs without a format.
        /// </summary>
        internal InlineFormat[] ChildParaStyle {
            get {
                return _children.Select(p => p.Format).ToArray();
            }
        }
        /// <summary>
        /// Every child must be a TextPara; any other paragraph type makes the cast throw.
        /// </summary>
        internal void setChildParaStyle(InlTextParaFormat itpf)
        {
            TextPara tp;
            foreach (ParaGraph pg in _children)
            {
                tp = (TextPara)pg;
                tp.setParaFormat(itpf);
            }
        }
        /// <summary>
        /// Same rule as setChildParaStyle, applied to the character format.
        /// </summary>
        internal void setChildCharStyle(InlCharFormat itpf)
        {
            TextPara tp;
            foreach (ParaGraph pg in _children)
            {
                tp = (TextPara)pg;
                tp.setCharFormat(itpf);
            }
        }
    }
       /// <summary>
       /// Writes a property as \text plus value: an int with a value gives \textN, true gives \text
       /// and a non-empty string gives a space and the string; false, null, empty strings and other
       /// types write nothing.
       /// </summary>
       [AttributeUsage(AttributeTargets.Property)]
        class DefaultTagAttribute : Tag
        {
            protected internal DefaultTagAttribute()
                : this(null)
            {
            }
            /// <summary>
            /// Any object is accepted and converted with ToString, so enum members such as
            /// TableTags.trkeep become trkeep.
            /// </summary>
            protected internal DefaultTagAttribute(object v)
            {
                if (v != null)
                {
                    text = v.ToString();
                    return;
                }
                text = null;
            }
            protected internal override void writeTo(StreamWriter sw, PropertyInfo pi, object o)
            {
                // Without tag text the property name becomes the control word.
                var t = "\\" + (text ?? pi.Name);
                var val = pi.GetValue(o, null);
                // A boxed int? with a value is a plain boxed int and passes this test; a null
                // value fails it and falls through.
                if (pi.GetValue(o, null) is int?)
                {
                    if ((val as int?).HasValue)
                    {
                        sw.Write(t + pi.GetValue(o, null));
                        return;
                    }
                }
                // Only properties declared as bool are written this way, and only when true.
                if (pi.PropertyType.Equals(typeof(bool)) && (bool)val)
                {
                    sw.Write(t);
                    return;
                }
                // Strings ignore the control word and are written as plain text after a space.
                if (pi.PropertyType.Equals(typeof(string)) && !string.IsNullOrEmpty((string)val))
                {
                    sw.Write(" " + (string)val);
                }
            }
        }
    /// <summary>
    /// Marker that moves a tagged property from emitTags to terminate, so it is written after the
    /// element's children.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    class TermTag : Attribute
    {
    }

    /// <summary>
    /// Unbraced colour entry writing \redR\greenG\blueB; with alpha ignored; Color.Orange writes
    /// \red255\green165\blue0;.
    /// </summary>
    class ColorTableEntry : HeaderTableEntry
    {
        protected internal Color col;
        internal ColorTableEntry(Color c)
        {
            col = c;
        }
        protected internal override bool isEnbraced { get { return false; } }
        [DefaultTag("red")]
        protected internal int? rot { get { return (int)(col.R); } }
        [DefaultTag("green")]
        protected internal int? green { get { return (int)(col.G); } }
        [DefaultTag("blue")]
        protected internal int? blue { get { return (int)(col.B); } }
        /// <summary>
        /// Matches only when Color.Equals is true, which also separates a named colour from the
        /// same ARGB built with FromArgb; otherwise returns int.MinValue.
        /// </summary>
        public override int CompareTo(object obj)
        {
            ColorTableEntry cte = obj as ColorTableEntry;
            if (cte == null)
                return int.MinValue;
            if (!this.col.Equals(cte.col))
                return int.MinValue;
            return 0;
        }
        
    }

    /// <summary>
    /// Top of the document body, holding only sections and writing no tags or terminator of its
    /// own.
    /// </summary>
    class Body : BaseElement
    {
        private new IEnumerable<Section> _children;

        protected internal override bool mustHaveChildren { get { return false; } }
        protected internal override IEnumerable<BaseElement> children
        {
            get { return _children.Cast<BaseElement>(); }
            protected set
            {
                // Rejects the whole assignment with ArgumentException if any item is not a
                // Section, before storing anything.
                if (value.Where(p => !(p is Section)).Count() > 0)
                    throw new ArgumentException();
                // Stored as a deferred cast over the given sequence, so that sequence is read
                // again on each enumeration.
                _children = value.Cast<Section>();
            }
        }
        protected internal override void terminate(StreamWriter w)
        {
            //nothing
        }
        /// <summary>
        /// Needs children to have been set; each section forwards the pass to its own children.
        /// </summary>
        protected internal virtual void linkHeaderData(ManageSet mgs)
        {
            foreach (var c in _children)
            {
                c.linkHeaderData(mgs);
            }
        }
        protected internal virtual void createHeaderData(ManageSet mgs)
        {
            foreach (var c in _children)
            {
                c.createHeaderData(mgs);
            }

        }
    }
    /// <summary>
    /// Row definition written as a row's format: \trowd and the set row properties, then each cell
    /// format from cellStyles as its children.
    /// </summary>
    class TblDef : InlineFormat//Not more extends InlineStyle
    {
        protected internal IEnumerable<InlCellFormat> cellStyles;
        /// <summary>
        /// irowBand is set one above irow, so index 2 writes \irow2 and \irowband3; the dgv
        /// argument is not stored.
        /// </summary>
        internal TblDef(IEnumerable<InlCellFormat> cs, int index, DataGridView dgv = null)
        {
            this.cellStyles = cs;
            this.irow = index;
            this.irowBand = index+1;
        }
        protected internal override IEnumerable<BaseElement> children
        {
            // The cell formats are emitted after this format's tags, giving the \clcbpat and
            // \cellx of each cell in sequence.
            get { return cellStyles.Cast<BaseElement>(); }
            protected set { throw new InvalidOperationException(" setting cellstyles in tbldf disallowed"); }
        }
        /// <summary>
        /// Defaults to true, so \trowd is written for every row definition.
        /// </summary>
        [DefaultValue(true), DefaultTag("trowd")]
        protected internal bool trowd { get; set; }
        protected internal enum RowJust : int
        {
            trql, trqr, trqc
        }
        protected internal enum Rowwrite : int
        {
            ltrrow, rtlrow
        }
        protected internal enum TableTags : int
        {
            irow,
            irowband,
            trowd,
            row,
            trkeep,
            trkeepf,
            rowrtl,
            trrh,
            trleft,
            trgraph,
            trhdr,
        }
        /// <summary>
        /// Null by default and then writes nothing; when set, EnumTag writes \trql, \trqr or \trqc.
        /// </summary>
        [EnumTag, DefaultValue(null)]
        protected internal RowJust? rowJust { get; set; }


        /// <summary>
        /// keep row together on one page if possible
        /// </summary>
        [DefaultValue(false), DefaultTag(TableTags.trkeep)]
        protected internal virtual bool trkeep { get; set; }
        [DefaultTag(TableTags.trkeepf), DefaultValue(false)]
        protected internal virtual bool trkeepf { get; set; }
        /// <summary>
        /// header row could be placed in the next row of record belonging table
        /// </summary>
        [DefaultTag(TableTags.trhdr), DefaultValue(false)]
        protected internal virtual bool isHeader { get; set; }//header



        /// <summary>
        /// Writes \ltrrow or \rtlrow when set.
        /// </summary>
        [DefaultValue(null), EnumTag]
         protected internal virtual Rowwrite? rowRTL { get;set; }

         /// <summary>
         /// Like the other int? tags here, writes \trgraphN only when given a value.
         /// </summary>
         [DefaultTag(TableTags.trgraph), DefaultValue(null)]
         protected internal virtual int? trGraph { get; set; }


         /// <summary>
         /// afaik read only
         /// </summary>
         [DefaultValue(null), DefaultTag(TableTags.trleft)]
        protected internal virtual  int? trLeft { get; set; }
        [DefaultTag(TableTags.trrh), DefaultValue(null)]
        protected internal virtual int? trrh { get; set; }
        /// <summary>
        /// row index
        /// </summary>
        [DefaultValue(null), DefaultTag(TableTags.irow)]
        protected internal virtual int? irow { get; set; }
        /// <summary>
        /// row index with band
        /// </summary>
        [DefaultTag(TableTags.irowband), DefaultValue(null)]
        protected internal virtual int? irowBand { get; set; }
        /// <summary>
        /// we might have changed this property by encapsulating the property.cellx into new TblDef-styles for every cell..but this is not actually what we need
        /// </summary>
        [DefaultTag("trautofit"), DefaultValue(1)]
        protected internal virtual int? AutoFit { get; set; }
        /// <summary>
        /// ts has no Tag attribute, so it is never written.
        /// </summary>
        [DefaultValue(null)]
        protected internal virtual int? ts { get; set; }
    }
    /// <summary>
    /// Picture element: the constructor renders the image into a bitmap and records its size as a
    /// child, while emitting writes only the output of getData.
    /// </summary>
    class Pict : BodyElement
    {
        private Image img;
        /// <summary>
        /// Writes the value of pics.VAR as the picture's whole output.
        /// </summary>
        protected void getData(StreamWriter w)
        {
            w.Write(pics.VAR);
        }
        /// <summary>
        /// Win32 GDI call that copies an enhanced metafile's bytes into the buffer and returns the
        /// byte count.
        /// </summary>
        [DllImport("gdi32")]
        public static extern int GetEnhMetaFileBits(int hemf, int cbBuffer, byte[] lpbBuffer);
        public enum PictType
        {
            /// <summary>emfblip</summary>
            emfblip,
            /// <summary>pngblip</summary>
            pngblip,
            /// <summary>jpegblip</summary>
            jpegblip,
            /// <summary>macpict = mac os only</summary>
            macpict,
            /// <summary>pmmetafile picture type</summary>
            pmmetafileN,
            /// <summary>wmetafileN = native wmetafile</summary>
            wmetafileN,
            dibitmap0, wbitmap0
        }
        /// <summary>
        /// Measures the image with a screen Graphics, draws it at the origin into a new bitmap of
        /// that size and stores a PictSize child for that size; type defaults to wmetafileN.
        /// </summary>
        internal Pict(Telvinia.Data.RalroRix.IImage iimg,PictType typ=PictType.wmetafileN)
            : base()
        {
            // Assigned after the base constructor's default pass has set it to null.
            type = typ;
            Graphics g = Graphics.FromHwnd(IntPtr.Zero);
            Size size=  iimg.GetSize(g);
            this.img = new Bitmap(size.Width,size.Height);
            iimg.DrawGDI(Graphics.FromImage(img), 0 , 0,new Rectangle(Point.Empty,size));
            _children = new List<BaseElement>() { new PictSize(size) };
        }
        /// <summary>
        /// Bypasses doEmit, so neither the pict tag, the type tag nor the PictSize child is written
        /// through this path.
        /// </summary>
        protected internal override void emit(StreamWriter w)
        {
            getData(w);
        }

        /// <summary>
        /// prints out the pict tag
        /// </summary>
        [DefaultTag("pict")]
        protected internal bool pict { get { return true; } }
        /// <summary>
        /// prints metafile type
        /// </summary>
        [DefaultValue(null),EnumTag]
        protected internal PictType? type { get; set; }
    }
}
