/*
 * Abstract base for grid cell editors; subclasses provide read-only mode, input validation and
 * updating of a given DataGridViewCell.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Telvinia.TE.Components;

namespace Telvinia.TE.Forms
{
    public abstract class ExpandControl : UserControl
    {
        public abstract bool ReadOnly { get; set; }
        public abstract void ValidateInput();
        public abstract void UpdateCell(DataGridViewCell cell);
    }
}
