/*
 * Base for adapters that give the completion engine one view of an editing control. Subclasses
 * supply caret, text and line access, and this class owns the configuration, the status object,
 * the popup window and the text and icon providers. Events raised through the guarded on* methods
 * follow one rule: a CompletionException thrown by a handler is swallowed, and any other exception
 * calls HandleError. HandleError raises Error, hides the popup and sets a latch. After that, every
 * guarded on* method returns at once.
 */
using System;
using System.Windows.Forms;
using System.Drawing;



namespace Telvinia.AutoCompletion
{

    /**<summary>
     * Provides an abstract layer for unified access to non .net native controls, languages, and more
     * </summary>
     */
    public abstract class WrapperBase : IControlWrapper
    {
        /// <summary>
        /// Once true it stays true: HandleError is the only place that sets it, and nothing here
        /// resets it.
        /// </summary>
        protected bool _ErrorFlag = false;

        public abstract Control Control { get; set; }

        public abstract int getCaretPositionInt();
        public abstract Point getCaretPositionPt();
        public abstract Rectangle getCaretPosScreen();

        public abstract void setCaretPositionInt(int newPosition);

        public abstract void removeText(int start, int length);
        public abstract void insertText(int start, string text);

        public abstract string getLine(int i);
        public abstract string getText();

        /// <summary>
        /// Order matters here. Conf must exist before the icon size is read from it. Conf and State
        /// must both exist before PopupWindow is built, because its constructor reads the
        /// background colour and scroll bar width from Conf and subscribes to State's events. The
        /// wrapper's own Showing and Hiding relays are added before the popup's handlers.
        /// </summary>
        public WrapperBase(IIconProvider iconProvider, ITextProvider textprovider)
        {
            _iconP = iconProvider;
            _textP = textprovider;

            _conf = new CompletionWindowConfig();

            _iconP.Size = Conf.DefaultIconSize;

            State = new CompletionWindowStatus(this);
            State.initStatus();

            State.Showing += (o1, e1) => { onShowing(); };
            State.Hiding += (o1, e1) => { onHiding(); };

            _complWin = new PopupWindow(this);
        }



        public bool ErrorFlag { get { return _ErrorFlag; } }

        /// <summary>
        /// The early return makes repeated calls harmless. Error handlers run before the popup is
        /// hidden and before the latch is set, so they still see ErrorFlag as false.
        /// </summary>
        public void HandleError()
        {
            if (_ErrorFlag) return;

            onError();

            complWin.Hide();
            _ErrorFlag = true;
        }



        public event EventHandler CopyEv;
        /// <summary>
        /// With both arguments omitted, handlers receive this wrapper as sender and EventArgs.Empty
        /// as args.
        /// </summary>
        public void onCopyEv(object sender = null, EventArgs args = null)
        {
            if (_ErrorFlag) return;

            try
            {
                if (CopyEv != null) CopyEv(sender ?? this, args ?? EventArgs.Empty);//if both are null make empty object
            }
            catch (CompletionException) { }
            catch (Exception) { HandleError(); }
        }

        public event EventHandler CutEv;
        public void onCutEv(object sender = null, EventArgs args = null)
        {
            if (_ErrorFlag) return;

            try
            {
                if (CutEv != null) CutEv(sender ?? this, args ?? EventArgs.Empty);
            }
            catch (CompletionException) { }
            catch (Exception) { HandleError(); }
        }

        public event EventHandler PasteEv;
        public void onPasteEv(object sender = null, EventArgs args = null)
        {
            if (_ErrorFlag) return;

            try
            {
                if (PasteEv != null) PasteEv(sender ?? this, args ?? EventArgs.Empty);
            }
            catch (CompletionException) { }
            catch (Exception) { HandleError(); }
        }

        public event TextChangedEventHandler TextChanged;
        /// <summary>
        /// Unlike most relays, a null args is passed on unchanged, so handlers must cope with a
        /// null TextChangedEventArgs.
        /// </summary>
        public void onTextChanged(object sender = null, TextChangedEventArgs args = null)
        {
            if (_ErrorFlag) return;

            try
            {
                if (TextChanged != null) TextChanged(sender ?? this, args);
            }
            catch (CompletionException) { }
            catch (Exception) { HandleError(); }
        }

        public event EventHandler ContextChanged;
        public void onContextChanged(object sender = null, EventArgs args = null)
        {
            if (_ErrorFlag) return;

            try
            {
                if (ContextChanged != null) ContextChanged(sender ?? this, args ?? EventArgs.Empty);
            }
            catch (CompletionException) { }
            catch (Exception) { HandleError(); }
        }

        public event EventHandler CaretChanged;
        public void onCaretChanged(object sender = null, EventArgs args = null)
        {
            if (_ErrorFlag) return;

            try
            {
                if (CaretChanged != null) CaretChanged(sender ?? this, args ?? EventArgs.Empty);
            }
            catch (CompletionException) { }
            catch (Exception) { HandleError(); }
        }

        public event EventHandler ClipAreaChanged;
        public void onClipAreaChanged(object sender = null, EventArgs args = null)
        {
            if (_ErrorFlag) return;

            try
            {
                if (ClipAreaChanged != null) ClipAreaChanged(sender ?? this, args ?? EventArgs.Empty);
            }
            catch (CompletionException) { }
            catch (Exception) { HandleError(); }
        }

        public event EventHandler Showing;
        /// <summary>
        /// Called from State's Showing event with default arguments, so handlers get this wrapper
        /// and null args. It is protected, so only this class and subclasses raise it.
        /// </summary>
        protected void onShowing(object sender = null, EventArgs args = null)
        {
            if (_ErrorFlag) return;

            try
            {
                if (Showing != null) Showing(sender ?? this, args);
            }
            catch (CompletionException) { }
            catch (Exception) { HandleError(); }
        }

        public event EventHandler Hiding;
        protected void onHiding(object sender = null, EventArgs args = null)
        {
            if (_ErrorFlag) return;

            try
            {
                if (Hiding != null) Hiding(sender ?? this, args);
            }
            catch (CompletionException) { }
            catch (Exception) { HandleError(); }
        }




        /// <summary>
        /// Replacing Conf after construction does not reach the icon size or the popup's colour and
        /// scroll bar width, which were copied from the first configuration.
        /// </summary>
        private CompletionWindowConfig _conf;

        public CompletionWindowConfig Conf
        {
            get { return _conf; }
            set { _conf = value; }
        }

        private CompletionWindowStatus _status;

        public CompletionWindowStatus State
        {
            get { return _status; }
            set { _status = value; }
        }

        protected PopupWindow _complWin;

        public PopupWindow complWin
        {
            get { return _complWin; }
            set { _complWin = value; }
        }

        protected ITextProvider _textP;
        protected IIconProvider _iconP;

        public ITextProvider getTextProvider()
        {
            return _textP;
        }

        public IIconProvider getIconProvider()
        {
            return _iconP;
        }



        public event EventHandler TextProviderChanged;
        public void onTextProviderChanged(object sender = null, EventArgs args = null)
        {
            if (_ErrorFlag) return;

            try
            {
                if (TextProviderChanged != null) TextProviderChanged(sender ?? this, args ?? EventArgs.Empty);
            }
            catch (CompletionException) { }
            catch (Exception) { HandleError(); }
        }

        public event EventHandler IconProviderChanged;
        public void onIconProviderChanged(object sender = null, EventArgs args = null)
        {
            if (_ErrorFlag) return;

            try
            {
                if (IconProviderChanged != null) IconProviderChanged(sender ?? this, args ?? EventArgs.Empty);
            }
            catch (CompletionException) { }
            catch (Exception) { HandleError(); }
        }

        public event CompletionErrorEventHandler Error;
        /// <summary>
        /// With no args, handlers get a CompletionErrorEventArgs built from "unknown". HandleError
        /// calls it that way, so no exception detail reaches them.
        /// </summary>
        protected void onError(object sender = null, CompletionErrorEventArgs args = null)
        {
            //never check for lockdown, if we get this event, we WANT to know about the error
            if (Error != null) Error(sender ?? this, args ?? new CompletionErrorEventArgs("unknown"));
        }
    }
}
