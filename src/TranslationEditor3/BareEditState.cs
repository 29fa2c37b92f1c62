/*
 * Sets a row's edit state column to one fixed state. Each small subclass passes its state to the
 * base constructor, which gives a parameterless operation for each state.
 */
using System.Data;
using TEMaster;

namespace TranslationEditor3
{
    /// <summary>
    /// Sets the edit state of the target culture of a row (column <see cref="BulkDelegateCallBacks.EditStateColname"/>).
    /// </summary>
    public abstract class BareEditState : AbsBareOpDelegate
    {
        /// <summary>
        /// The state to write, fixed at construction.
        /// </summary>
        private EditState state;

        protected BareEditState(EditState state)
        {
            this.state = state;
        }

        public override void rowDel(DataRow row, int i, IBulkDelegateCallbackSource paraCB)
        {
            row = paraCB.Callback.Cache.Rows[i];
            // The enum member's name is written as the value, for example "Approved" for
            // EditState.Approved.
            row[paraCB.Callback.EditStateColname] = state.ToString();
            Changed = true;
        }
    }

    public class BareEditStateNotEdited : BareEditState { public BareEditStateNotEdited() : base(EditState.NotEdited) { } }
    public class BareEditStateEdited : BareEditState { public BareEditStateEdited() : base(EditState.Edited) { } }
    public class BareEditStateQuestion : BareEditState { public BareEditStateQuestion() : base(EditState.Question) { } }
    public class BareEditStateNeedCorr : BareEditState { public BareEditStateNeedCorr() : base(EditState.NeedsCorrection) { } }
    public class BareEditStateTranslated : BareEditState { public BareEditStateTranslated() : base(EditState.Translated) { } }
    public class BareEditStateApproved : BareEditState { public BareEditStateApproved() : base(EditState.Approved) { } }
}
