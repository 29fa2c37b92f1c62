/*
 * Paints a run of consecutive flag tiles, holding one CustomFlagPaintDelegate per tile and
 * forwarding every paint to each of them. StateCol is indexed by absolute tile number: with
 * FirstTile 3 and TotalTiles 2, delegates 0 and 1 paint tiles 3 and 4 from StateCol[3] and
 * StateCol[4]. StateCol must therefore be set, and long enough, before the first paint.
 */
using System.Windows.Forms;
using System.Drawing;

namespace TranslationEditor3
{
    public class CustomFlagMultiPaintDelegate
    {
        
        public CustomFlagMultiPaintDelegate (CustomFlagPaintDelegate.FlagPaintParas paras)
        {
            Parameters = paras;
            delegates = new CustomFlagPaintDelegate[paras.TotalTiles];

            for (int i = 0; i < Parameters.TotalTiles; i ++)
            {
                delegates[i] = new CustomFlagPaintDelegate(i, Parameters, null);
            }
        }

        public CustomFlagPaintDelegate.FlagPaintParas Parameters { get; protected set; }

        protected CustomFlagPaintDelegate[] delegates;
        public bool?[] StateCol { get; set; }
        public Point DynamicOffset { get; set; }

        /// <summary>
        /// Copies the current offset and tile state into each delegate on every paint, so a change
        /// to DynamicOffset or StateCol shows at the next repaint.
        /// </summary>
        public void HandlePaint (object sender, PaintEventArgs e)
        {
            for (int i = 0; i < Parameters.TotalTiles; i ++)
            {
                int tile = i + Parameters.FirstTile;
                delegates[i].DynamicOffset = DynamicOffset;
                delegates[i].State = StateCol[tile];
                delegates[i].HandlePaint(this, e);
            }
        }

    }
}
