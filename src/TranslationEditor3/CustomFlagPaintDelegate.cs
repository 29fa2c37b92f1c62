/*
 * Paints custom flag icons onto Windows Forms controls and lays them out on a grid of labelled
 * tiles. The static images table is filled once from embedded resources and is indexed by flag,
 * selection state and size. Each instance holds one tile's grid index, the shared FlagPaintParas,
 * an optional Text and a DynamicOffset. HandlePaint matches the PaintEventHandler signature: it
 * maps the nullable State to a StateEnum, looks up the image for the tile's flag index, and asks
 * the parameters where to draw it within the clip rectangle.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;

namespace TranslationEditor3
{
    public class CustomFlagPaintDelegate
    {
        /// <summary>
        /// Nothing here checks paras, but HandlePaint reads Parameters, so a null value only fails
        /// when the tile is painted.
        /// </summary>
        public CustomFlagPaintDelegate(int uiIndex, FlagPaintParas paras, string Text = null)
        {
            this.Text = Text;
            this.Parameters = paras;
            this.UIIndex = uiIndex;
        }
        /// <summary>
        /// Added to both coordinates on top of the clip origin and grid shift, so the icon can be
        /// moved without changing the shared layout; defaults to (0,0).
        /// </summary>
        public Point DynamicOffset { get; set; }

        /// <summary>
        /// The last array index is the size: 0 for 12 px, 1 for 16 px and 2 for 24 px. Unseltec
        /// returns null before the array is touched, so index is not range-checked in that case.
        /// </summary>
        public static Image getImage12(int index, StateEnum state)
        {
            if (state == StateEnum.Unseltec) return null;
            return images[index, (int)state, 0];
        }
        public static Image getImage16(int index, StateEnum state)
        {
            if (state == StateEnum.Unseltec) return null;
            return images[index, (int)state, 1];
        }
        /// <summary>
        /// When unselected, the 24 px getter returns one shared full icon whatever the index is,
        /// which is why HandlePaint can pass -1.
        /// </summary>
        public static Image getImage24(int index, StateEnum state)
        {
            if (state == StateEnum.Unseltec) return Resources.Properties.Resources.CustomFlagIcon_full_24x24;
            return images[index, (int)state, 2];
        }
        /// <summary>
        /// Fills a [flag, state, size] table with two states: slot 1 holds the "_full" image and
        /// slot 0 holds the "_strk" image. ResourceManager.GetObject returns null for a name it
        /// cannot find, so a missing resource leaves a null slot and does not fail here.
        /// </summary>
        private static Image[,,] createImgArrayV3()
        {
            Image[,,] ret = new Image[FlagCount, 2, 3];
            string name;
            ResourceManager rm = Resources.Properties.Resources.ResourceManager;
            for (int i = 0; i < FlagCount; i++)
            {
                // Pads the flag number to three digits, so flag 5 gives "CustomFlagIcon_005".
                string basename = FlagBitmapFileName + "_" + string.Format("{0,3:D3}", i);
                // Each suffix already begins with an underscore, so the extra "_" makes flag 0
                // look up "CustomFlagIcon_000__full_12x12".
                name = basename + "_" + suffix.Full + suffix.size12;
                ret[i, 1, 0] = (Image)rm.GetObject(name);
                name = basename + "_" + suffix.Strk + suffix.size12;
                ret[i, 0, 0] = (Image)rm.GetObject(name);

                name = basename + "_" + suffix.Full + suffix.size16;
                ret[i, 1, 1] = (Image)rm.GetObject(name);
                name = basename + "_" + suffix.Strk + suffix.size16;
                ret[i, 0, 1] = (Image)rm.GetObject(name);

                name = basename + "_" + suffix.Full + suffix.size24;
                ret[i, 1, 2] = (Image)rm.GetObject(name);
                name = basename + "_" + suffix.Strk + suffix.size24;
                ret[i, 0, 2] = (Image)rm.GetObject(name);
            }
            return ret;
        }
        /// <summary>
        /// Creates the custom flag image.
        /// </summary>		
        private static Image[,,] createImgArray()
        {
            // Three state slots: 2 is the faint plain image, 1 the strong image and 0 the faint
            // delete image. At 12 px the strong image uses "_none", while 16 and 24 px use
            // "_chck".
            Image[,,] ret = new Image[FlagCount, 3, 3];
            string name;
            ResourceManager rm = Resources.Properties.Resources.ResourceManager;
            for (int i = 0; i < FlagCount; i++)
            {
                string basename = FlagBitmapFileName + "_" + string.Format("{0,3:D3}", i);
                name = basename + suffix.None + suffix.Faint + suffix.size12;
                ret[i, 2, 0] = (Image)rm.GetObject(name);
                name = basename + suffix.None + suffix.Strong + suffix.size12;
                ret[i, 1, 0] = (Image)rm.GetObject(name);
                name = basename + suffix.Delete + suffix.Faint + suffix.size12;
                ret[i, 0, 0] = (Image)rm.GetObject(name);

                name = basename + suffix.None + suffix.Faint + suffix.size16;
                ret[i, 2, 1] = (Image)rm.GetObject(name);
                name = basename + suffix.Check + suffix.Strong + suffix.size16;
                ret[i, 1, 1] = (Image)rm.GetObject(name);
                name = basename + suffix.Delete + suffix.Faint + suffix.size16;
                ret[i, 0, 1] = (Image)rm.GetObject(name);

                name = basename + suffix.None + suffix.Faint + suffix.size24;
                ret[i, 2, 2] = (Image)rm.GetObject(name);
                name = basename + suffix.Check + suffix.Strong + suffix.size24;
                ret[i, 1, 2] = (Image)rm.GetObject(name);
                name = basename + suffix.Delete + suffix.Faint + suffix.size24;
                ret[i, 0, 2] = (Image)rm.GetObject(name);
            }
            return ret;
        }
        public int UIIndex { get; protected set; }

        /// <summary>
        /// null means unselected, true selected and false inverted; it is read on every paint.
        /// </summary>
        public bool? State { get; set; }
        public FlagPaintParas Parameters { get; set; }
        public string Text { get; protected set; }

        public void HandlePaint(object sender, PaintEventArgs e)
        {
            StateEnum uistate;
            if (State == null) uistate = StateEnum.Unseltec;
            else
                uistate = State.Value ? StateEnum.Selected : StateEnum.Inverted;
            // Unselected tiles draw nothing at 12 and 16 px. Only the menu size draws the shared
            // full icon.
            if (uistate == StateEnum.Unseltec)
            {
                if (Parameters.TileSizeclass == SizeEnum.sMenu)
                {
                    e.Graphics.DrawImage(getImage24(-1, uistate), Parameters.getPositionWithOffset(UIIndex, e.ClipRectangle, DynamicOffset));
                }
                return;
            }
            // The casts of uistate and TileSizeclass are used directly as array indices, so their
            // values must fall within the two state slots and three size slots; a flag index of
            // FlagCount or more throws IndexOutOfRangeException.
            Image img = images[Parameters.getDataIndex(UIIndex), (int)uistate, (int)Parameters.TileSizeclass];
            e.Graphics.DrawImage(img, Parameters.getPositionWithOffset(UIIndex, e.ClipRectangle, DynamicOffset));
        }

        /// <summary>
        /// Static initializers run in textual order, so these two fields must stay above images;
        /// below it, createImgArrayV3 would see FlagCount 0 and build an empty table.
        /// </summary>
        static int FlagCount = 6;
        static string FlagBitmapFileName = "CustomFlagIcon";
        public static readonly Image[,,] images = createImgArrayV3();
        /// <summary>
        /// Each cell is TrueTileSize high and TrueTileSize plus LabelWidth wide, with TilesPerRow
        /// cells per row; FirstTile offsets grid positions into flag indices.
        /// </summary>
        public class FlagPaintParas
        {
            public FlagPaintParas()
            {
            }
            public bool Shift { get; set; }
            public int LabelWidth { get; set; }
            public int TilesPerRow { get; set; }
            public int TotalTiles { get; set; }
            public int FirstTile { get; set; }
            public SizeEnum TileSizeclass { get; set; }
            /// <summary>
            /// Its origin is (0,0), so the one-argument getPosition returns the raw grid shift.
            /// </summary>
            protected static Rectangle Maxrect = new Rectangle(0, 0, int.MaxValue, int.MaxValue);
            public int TrueTileSize
            {
                get
                {
                    switch (TileSizeclass)
                    {
                        case SizeEnum.sMini: return 12;
                        case SizeEnum.sSmall: return 16;
                        case SizeEnum.sMenu: return 24;
                        // Any other size class throws here, and so do TotalWidth, TotalHeight and
                        // both shift methods, which all depend on this value.
                        default: throw new Exception();
                    }
                }
            }
            public int TotalWidth { get { return TrueSingleWidth * TilesPerRow; } }
            public int TrueSingleWidth
            {
                get
                {
                    return TrueTileSize + LabelWidth;
                }
            }
            /// <summary>
            /// Ceiling division: 7 tiles at 3 per row gives 2 + 1 = 3 rows. A TilesPerRow of 0
            /// throws DivideByZeroException.
            /// </summary>
            public int RowCount { get { return TotalTiles / TilesPerRow + ((TotalTiles % TilesPerRow) > 0 ? 1 : 0); } }
            public int TotalHeight { get { return RowCount * TrueTileSize; } }
            /// <summary>
            /// Rejects indices below FirstTile; there is no upper bound check against TotalTiles.
            /// </summary>
            public int getUIIndex(int dataIndex)
            {
                int uiIndex = dataIndex - FirstTile;
                if (uiIndex < 0) throw new Exception();
                return uiIndex;
            }
            public int getDataIndex(int uiIndex)
            {
                return uiIndex + FirstTile;
            }
            /// <summary>
            /// For uiIndex 4, 3 per row, 16 px tiles and a 20 px label: (4 % 3) * 36 = 36.
            /// </summary>
            public int getXShift(int uiIndex)
            {
                return (uiIndex % TilesPerRow) * TrueSingleWidth;
            }
            /// <summary>
            /// The same example gives (4 / 3) * 16 = 16; rows get no extra height for labels.
            /// </summary>
            public int getYShift(int uiIndex)
            {
                return (uiIndex / TilesPerRow) * TrueTileSize;
            }
            public Point getPosition(int dataIndex)
            {
                return getPosition(dataIndex, Maxrect);
            }
            /// <summary>
            /// The grid shift is added only when Shift is true; otherwise every tile lands on the
            /// rectangle's top-left corner. With clip origin (10,5), tile 4 above goes to (46,21)
            /// with Shift and to (10,5) without it.
            /// </summary>
            public Point getPosition(int dataIndex, Rectangle ClipRectangle)
            {
                int i = getXShift(dataIndex);
                int x = ClipRectangle.X + (Shift ? i : 0);
                int j = getYShift(dataIndex);
                int y = ClipRectangle.Y + (Shift ? j : 0);

                return new Point(x, y);
            }

            /// <summary>
            /// HandlePaint passes e.ClipRectangle, so the icon is placed from the clip region's
            /// corner, plus offset on both axes.
            /// </summary>
            internal Point getPositionWithOffset(int uiIndex, Rectangle ClipRectangle,Point offset)
            {
                int i = getXShift(uiIndex);
                int x = offset.X+ClipRectangle.X + (Shift ? i : 0);
                int j = getYShift(uiIndex);
                int y = offset.Y + ClipRectangle.Y + (Shift ? j : 0);

                return new Point(x, y);
            }
        }

        /// <summary>
        /// Resource name fragments, each starting with an underscore, joined as base name + marker
        /// + style + size.
        /// </summary>
        internal static class suffix
        {
            internal static string size24 = "_24x24";
            internal static string size16 = "_16x16";
            internal static string size12 = "_12x12";
            internal static string size8 = "_8x8";
            internal static string Small = "_Small";
            internal static string Large = "_Large";
            internal static string INvrt = "_Invrt";
            internal static string Faint = "_faint";
            internal static string Strong = "_strng";
            internal static string Full = "_full";
            internal static string Strk = "_strk";
            internal static string None = "_none";
            internal static string Check = "_chck";

            internal static string Delete = "_dele";
        }
    }
}
