namespace TranslationEditor3
{
    using System.Data;
    using Telvinia.TE;

    /// <summary>
    /// Base class to allow onebyone operations on the flags.
    /// </summary>
    public abstract class BareFlagsBase : AbsBareOpDelegate
    {
        private string tgtcol;

        /// <summary>
        /// Initialize with given bit index 0..(MaxZ-1) and whether to clear or set
        /// </summary>
        public BareFlagsBase(int bitIndex, bool clear)
        {
            Mask = 1 << bitIndex;
            this._clear = clear;
        }

        /// <summary>
        /// Initialize with given mask and clear for safety.
        /// </summary>
        public BareFlagsBase(long mask)
        {
            Mask = mask;
            this._clear = true;
        }
          
        /// <summary>
        /// Gets the mask to operate on; useful for subclasses to query it.
        /// </summary>
        public long Mask { get; protected set; }

        private bool _clear;

        /// <summary>
        /// Adjust the bits representing the flags
        /// Won't work for more than 31 columns
        /// </summary>
        public override void rowDel( DataRow row, int i, IBulkDelegateCallbackSource paraCB )
        {
            tgtcol = "customflags|" + paraCB.Callback.Session.DataSource.EffTgtCul;

            long val = this._clear
                ? (long)row[tgtcol] &  ~Mask
                : (long)row[tgtcol] |  Mask;
            row[tgtcol] = val;
        }
    }

    public class BareFlagImport : BareFlagsBase
    {
        public BareFlagImport() : base( (int)'i' % 5, false )
        {}
    }

    public class BareFlagNotImport : BareFlagsBase
    {
        public BareFlagNotImport() : base( (int)'i' % 5, true )
        {}
    }

    public class BareSetFlag1 : BareFlagsBase
    {
        public BareSetFlag1() : base(1, false)
        {}
    }

    public class BareClearFlag1 : BareFlagsBase
    {
        public BareClearFlag1() : base(1, true)
        {}
    }

    public class BareSetFlag2 : BareFlagsBase
    {
        public BareSetFlag2() : base(2, false)
        {
        }
    }

    public class BareClearFlag2 : BareFlagsBase
    {
        public BareClearFlag2()
            : base(2, true)
        {
        }
    }

    public class BareSetFlag3 : BareFlagsBase
    {
        public BareSetFlag3() : base(3, false)
        {
        }
    }

    public class BareClearFlag3 : BareFlagsBase
    {
        public BareClearFlag3()
            : base(3, true)
        {
        }
    }
    public class BareSetFlag4 : BareFlagsBase
    {
        public BareSetFlag4() : base(4, false)
        {
        }
    }

    public class BareClearFlag4 : BareFlagsBase
    {
        public BareClearFlag4()
            : base(4, true)
        {
        }
    }
    public class BareSetFlag5 : BareFlagsBase
    {
        public BareSetFlag5() : base(5, false)
        {
        }
    }

    public class BareClearFlag5 : BareFlagsBase
    {
        public BareClearFlag5()
            : base(5, true)
        {
        }
    }

    public class BareClearFlagAll : BareFlagsBase
    {
        public BareClearFlagAll() : base( 0x003EL )
        {}
    }
}
