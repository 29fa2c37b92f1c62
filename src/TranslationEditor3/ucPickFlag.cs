/*
 * Provides a square flag tile, with an optional label, whose three-valued State lives in a
 * CustomFlagPaintDelegate that also paints the tile. A mouse click cycles the state, raises
 * StateChangedUser and refreshes the label text and painting. setValue loads the state from two
 * bit masks, and ResetState clears it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Telvinia.Globalization;
using TranslationEditor3.Properties;

namespace TranslationEditor3
{
    public partial class ucPickFlag : UserControl
    {
        /// <summary>
        /// Holds the UI index and State, so painting and click handling read the same value.
        /// </summary>
        private CustomFlagPaintDelegate paintDelegate;

        /// <summary>
        /// Tests the bit at DataIndex. For example, DataIndex 3 gives flagCode 8, and active 8
        /// makes State true (selected), invert 8 makes it false (inverted). If the bit is in both
        /// masks, invert wins, and a bit in neither leaves State null.
        /// </summary>
        public void setValue(long invert, long active)
        {
            long flagCode = 1;
            bool? oldState = this.State;
            this.State = null;
            flagCode <<= this.DataIndex;

            if ((flagCode & invert) > 0)
                this.State = false;
            else if ((flagCode & active) > 0)
                this.State = true;

            // Events run only when a mask set a value; a null result raises nothing but still
            // refreshes the display when a value was shown before.
            if (this.State.HasValue)
            {
                onStateChangedUser();
                HandleStateChanged();
            }
            else if (oldState.HasValue)
                HandleStateChanged();
        }

        public int UIIndex { get { return paintDelegate.UIIndex; } }
        /// <summary>
        /// The data bit position is derived from the UI slot through the paint parameters.
        /// </summary>
        public int DataIndex { get { return Parameters.getDataIndex(paintDelegate.UIIndex); } }

        public bool TriMode { get; protected set; }
        public bool? State { get { return paintDelegate.State; } protected set { paintDelegate.State = value; } }

        public CustomFlagPaintDelegate.FlagPaintParas Parameters { get; protected set; }

        public ucPickFlag(int uiIndex, bool triMode, CustomFlagPaintDelegate.FlagPaintParas paras, string Text = null)
        {
            Parameters = paras;
            TriMode = triMode;

            this.Location = new Point(Parameters.getXShift(uiIndex), Parameters.getYShift(uiIndex));
            paintDelegate = new CustomFlagPaintDelegate(uiIndex, Parameters, Text);
            // Painting is handed to the delegate, which reads the shared State.
            this.Paint += this.paintDelegate.HandlePaint;
            this.MouseClick += HandleMouseClick;

            this.SuspendLayout();
            this.ClientSize = new Size(Parameters.TrueSingleWidth, Parameters.TrueTileSize);
            if (Parameters.LabelWidth > 0)
            {
                Controls.Add(new Label()
                {
                    Text = Text,
                    Location = new Point(Parameters.TrueTileSize, 0),
                    Size = new Size(Parameters.LabelWidth, Parameters.TrueTileSize),
                    TextAlign = ContentAlignment.MiddleLeft
                });

            }
            // Clicks on the label cycle the state too, because the label covers the area to the
            // right of the tile.
            if (this.Controls.Count > 0) this.Controls[0].MouseClick += HandleMouseClick;
            updateText();
            this.ResumeLayout(true);
        }

        private void updateText()
        {
            string txt = null;
            LanguageTexts texts = LanguageTexts.DefaultTexts;

            // Positive data indices get texts formatted with the index; index 0 uses the import
            // texts, which take no argument.
            if (this.DataIndex > 0)
            {
                if (!this.State.HasValue) txt = texts.GetText("frmFilterFlags.unselected"); else txt = texts.GetText(this.State.Value ? "frmFilterFlags.selected" : "frmFilterFlags.inverted");
                txt = String.Format(txt, this.DataIndex);
            }
            else
            {
                if (!this.State.HasValue) txt = texts.GetText("frmFilterFlags.importunselected"); else txt = texts.GetText(this.State.Value ? "frmFilterFlags.importselected" : "frmFilterFlags.importinverted");
            }

            if (this.Controls.Count > 0) this.Controls[0].Text = txt;
        }

        private void HandleStateChanged()
        {
            updateText();
            this.Invalidate();
        }

        /// <summary>
        /// Only clicks change the state here, then the event fires before the display refreshes.
        /// </summary>
        private void HandleMouseClick(object sender, MouseEventArgs e)
        {
            if (TriMode) cycleStateTri(); else cycleStateBi();

            this.onStateChangedUser();
            this.HandleStateChanged();
        }

        /// <summary>
        /// Cycles null, then true, then false, then back to null.
        /// </summary>
        private void cycleStateTri()
        {
            if (this.State == null) this.State = true;
            else if (this.State == true) this.State = false;
            else if (this.State == false) this.State = null;
        }

        /// <summary>
        /// Two-state mode goes from null to true, and any set value goes back to null.
        /// </summary>
        private void cycleStateBi()
        {
            if (this.State == null) this.State = true;
            else if (this.State == true) this.State = null;
            else if (this.State == false) this.State = null;
        }

        /// <summary>
        /// Clears the state without raising StateChangedUser; the display refreshes when the old
        /// state was set.
        /// </summary>
        public void ResetState()
        {
            bool? oldState = this.State;
            State = null;
            if (this.State == null && oldState == null) return;
            if (this.State == null || oldState == null) { HandleStateChanged(); return; }
            if (this.State.Value ^ this.State.Value) HandleStateChanged();
        }

        public event EventHandler StateChangedUser;
        protected void onStateChangedUser() { if (this.StateChangedUser != null) this.StateChangedUser(this, EventArgs.Empty); }
    }
}
