/*
 * Binds a set of keys to an action that runs on a TETextBox and returns a bool.
 */
using System.Windows.Forms;

namespace Telvinia.TE.Forms
{
    public interface IKeyAction
    {
        Keys[] Keys { get; set; }
        bool Run(TETextBox textbox);
    }
}
