/*
 * Applies a fixed visual scheme to Windows Forms dialogs by walking a form's control tree and
 * setting the font, then the size or dock, margin, padding and optionally back colour of each
 * control. Per-type defaults live in static dictionaries keyed by control type. A Style instance
 * takes them over as properties and checks at construction that every type in Types has an entry.
 * treatFrm sets the font and starts the walk, disp switches each child between a size-based list
 * mode and a dock-based table mode by way of fixd, and every lookup goes through find.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TranslationEditor3
{
    public class Style
    {
        /// <summary>
        /// When true, setAny also paints each styled control with its bgs colour; S1 is built with
        /// false, so it leaves back colours alone.
        /// </summary>
        private bool taint = false;
        /// <summary>
        /// The properties receive references to the static dictionaries, not copies, so a change
        /// made through an instance is also seen through the statics; test then throws if any table
        /// lacks a type in Types.
        /// </summary>
        public Style(bool taint)
        {
            this.taint = taint;
            this.mags = mags1;
            this.pads = pads1;
            bgs = bgs1;
            this.sizes = sizes1;
            this.docks = docks1;
            this.font = font1;
            test();
        }
        public static Font font1 = new Font("Tahoma", 11f, FontStyle.Regular, GraphicsUnit.World);
        /// <summary>
        /// These are the only types test requires; myLst appears in mags1 and pads1 but not in the
        /// other tables, and the check does not complain about that.
        /// </summary>
        static List<System.Type> Types = new List<Type> { typeof(GroupBox), typeof(TextBox), typeof(Button), typeof(ComboBox), typeof(Label), typeof(RadioButton), typeof(NumericUpDown) };
        public static Dictionary<Type, Padding> mags1 = new Dictionary<Type, Padding> {
            { typeof(myLst),                    Sizes.pad0},
            { typeof(GroupBox),                 Sizes.pad3},
            { typeof(TextBox),                  Sizes.pad3},
            { typeof(Button),                   Sizes.pad0},
            { typeof(ComboBox),                 Sizes.pad1},
            { typeof(Label),                    Sizes.pad1},
            { typeof(RadioButton),              Sizes.pad0},
            { typeof(NumericUpDown),            Sizes.pad0},
        };
        public static Dictionary<Type, Padding> pads1 = new Dictionary<Type, Padding>
        {
            { typeof(myLst),                    Sizes.pad0},
            { typeof(GroupBox),                 Sizes.pad3},
            { typeof(TextBox),                  Sizes.pad0},
            { typeof(Button),                   Sizes.pad0},
            { typeof(ComboBox),                 Sizes.pad0},
            { typeof(Label),                    Sizes.pad0},
            { typeof(RadioButton),              Sizes.pad0},
            { typeof(NumericUpDown),            Sizes.pad0},
        };
        
        public static Dictionary<Type, Size> sizes1 = new Dictionary<Type, Size>
        {
            { typeof(GroupBox),                 Size.Empty},
            { typeof(TextBox),                  Sizes.T1wide},
            { typeof(Button),                   Sizes.btn},
            { typeof(ComboBox),                 Sizes.T1wide},
            { typeof(Label),                    Sizes.T1slim},
            { typeof(RadioButton),              Sizes.T1slim},
            { typeof(NumericUpDown),            Sizes.T1wide},
        };
        
        public static Dictionary<Type, Color> bgs1 = new Dictionary<Type, Color>
        {
            { typeof(GroupBox),                 Color.Aquamarine},
            { typeof(TextBox),                  Color.BlueViolet},
            { typeof(Button),                   Color.Red},
            { typeof(ComboBox),                 Color.Plum},
            { typeof(Label),                    Color.Teal},
            { typeof(RadioButton),              Color.Tomato},
            { typeof(NumericUpDown),            Color.Turquoise},
        };
        public static Dictionary<Type, DockStyle> docks1 = new Dictionary<Type, DockStyle>
        {
            { typeof(GroupBox),                 DockStyle.Fill},
            { typeof(TextBox),                  DockStyle.Fill},
            { typeof(Button),                   DockStyle.Fill},
            { typeof(ComboBox),                 DockStyle.Fill},
            { typeof(Label),                    DockStyle.Fill},
            { typeof(RadioButton),              DockStyle.Fill},
            { typeof(NumericUpDown),            DockStyle.Fill},
        };


        /// <summary>
        /// Runs during construction, so for S1 an exception here surfaces as a
        /// TypeInitializationException on the first use of Style.
        /// </summary>
        private void test()
        {
            test(bgs);
            test(sizes);
            test(pads);
            test(mags);
            test(docks);
        }

        /// <summary>
        /// Throws a bare Exception at the first type in Types that is not an exact key; extra keys
        /// are ignored.
        /// </summary>
        public void test<T>(Dictionary<Type, T> dic)
        {
            foreach (Type it in Types)
            {
                if (!dic.ContainsKey(it))
                {
                    throw new Exception();
                }
            }
        }

        /// <summary>
        /// Static initializers run in text order, so this must stay below Types and the tables it
        /// reads; moved above them it would see null.
        /// </summary>
        public static Style S1 = new Style(false);

        public Font font { get; protected set; }
        public Dictionary<Type, Padding> mags { get; protected set; }
        public Dictionary<Type, Padding> pads { get; protected set; }
        public Dictionary<Type, Color> bgs { get; protected set; }
        public Dictionary<Type, Size> sizes { get; protected set; }
        public Dictionary<Type, DockStyle> docks { get; protected set; }

        /// <summary>
        /// Returns the value of the first key, in dictionary enumeration order, that the control's
        /// type strictly derives from; IsSubclassOf is false for the type itself, so a key only
        /// matches subclasses. A control deriving from TextBox gets 200×20 from sizes. When nothing
        /// matches, a bare Exception is thrown.
        /// </summary>
        public static T find<T>(Control c, Dictionary<Type, T> dic)
        {
            Type co = c.GetType();
            foreach (Type it in dic.Keys)
            {
                if (co.IsSubclassOf(it))
                {
                    return dic[it];
                }
            }
            throw new Exception();
        }
        public Padding getPad(Control c)
        {
            return find(c, pads);
        }
        public Padding getmgn(Control c)
        {
            return find(c, mags);
        }
        public Size getSize(Control c)
        {
            return find(c, sizes);
        }
        public Color getBG(Control c)
        {
            return find(c, bgs);
        }

        public DockStyle getDock(Control c)
        {
            return find(c, docks);
        }


        public void setSize(Control c)
        {
            c.Size = getSize(c);
        }
        public void setPad(Control c)
        {
            c.Padding = getPad(c);
        }

        public void setMgn(Control c)
        {
            c.Margin = getmgn(c);
        }

        public void setDock(Control c)
        {
            c.Dock = getDock(c);
        }
        public void setBG(Control c)
        {
            c.BackColor = getBG(c);
        }
        /// <summary>
        /// Exact types that force a mode: true sends gbLstFltNumLin to list handling (Size set),
        /// false sends panelOKCancel to table handling (Dock set); subclasses are not matched.
        /// </summary>
        public static Dictionary<System.Type, bool> fixd = new Dictionary<Type, bool>
        {
            {typeof(gbLstFltNumLin),true},
            {typeof(panelOKCancel),false},
        };

        /// <summary>
        /// Picks ctrue or cfals when fixd lists the exact type with true or false, and cdef
        /// otherwise, so callers keep their current mode for unlisted children.
        /// </summary>
        private static void disp(Control c, Action<Control> cdef, Action<Control> ctrue, Action<Control> cfals)
        {
            Type it = c.GetType();

            if (fixd.ContainsKey(it))
            {
                if(fixd[it])
                {
                    ctrue(c);
                }
                else
                {
                    cfals(c);
                }
            }
            else
            { 
                cdef(c);
            }
        }

        /// <summary>
        /// List mode: doLayout controls get a fixed size plus margin, padding and colour;
        /// doChildren containers pass their children on, and unlisted children stay in list mode.
        /// </summary>
        private void treatCtlLst(Control cm)
        {
            if (cm is doLayout)
            { 
                setSize(cm);
                setAny(cm);
            }
            if (cm is doChildren)
            { 
                foreach (Control o in cm.Controls)
                {
                    disp(o, treatCtlLst, treatCtlLst, treatCtlTbl);
                }
            }
        }
        /// <summary>
        /// Table mode: as list mode but sets Dock from docks instead of Size, so every styled
        /// control fills its parent; unlisted children stay in table mode.
        /// </summary>
        private void treatCtlTbl(Control cm)
        {
            if(cm is doLayout)
            { 
                setDock(cm);
                setAny(cm);
            }
            if (cm is doChildren)
            {
                foreach (Control o in cm.Controls)
                { 
                    disp(o, treatCtlTbl, treatCtlLst, treatCtlTbl);
                }
            }
        }
        /// <summary>
        /// Entry mode styles neither the control nor unlisted descendants and only recurses, so
        /// styling begins at the first fixd type. Example: in a doChildren form, a panelOKCancel
        /// goes to table mode, and a doLayout child deriving from Button gets DockStyle.Fill,
        /// margin 0 and padding 0.
        /// </summary>
        public void treatCtl(Control cm)
        {
            if (cm is doChildren)
            { 
                foreach (Control o in cm.Controls)
                { 
                    disp(o, treatCtl, treatCtlLst, treatCtlTbl);
                }
            }
        }
        /// <summary>
        /// The font is set before the walk so children that inherit their font from the form pick
        /// it up.
        /// </summary>
        public void treatFrm(Form o)
        {
            o.Font = font;
            treatCtl(o);
        }
        /// <summary>
        /// Margin and padding are always set, the background only when taint is set.
        /// </summary>
        private void setAny(Control o)
        {
            setMgn(o);
            setPad(o);
            if (taint)
                setBG(o);
        }
    }
    /// <summary>
    /// Size and Padding are structs, so the tables hold copies of these values taken when Style's
    /// statics are built.
    /// </summary>
    public static class Sizes
    {
        public static Size T1slim = new Size(200, 17);
        public static Size T1wide = new Size(200, 20);
        public static Size btn = new Size(90, 23);

        public static Padding pad0 = new Padding(0);
        public static Padding pad1 = new Padding(1);
        public static Padding pad3 = new Padding(3);
        public static Padding pad10 = new Padding(10);
        /// <summary>
        /// Left and right 3, top and bottom 0.
        /// </summary>
        public static Padding pad3rl = new Padding(3, 0, 3, 0);

    }
}
