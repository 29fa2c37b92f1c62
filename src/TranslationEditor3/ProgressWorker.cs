/*
 * Runs a BackgroundWorker while a modal frmProgress dialog blocks the calling code until the work
 * finishes. ProgressWorkerEx is configured through properties that freeze once RunAsync starts.
 * RunAsync rebuilds the dialog for the chosen bar count, wires cancel, progress and completion to
 * the worker, then starts it and shows the dialog. ProgressWorker builds its own worker or takes a
 * supplied one, forwards its DoWork and WorkCompleted fields, hands the worker to an optional
 * IWorker and records a user cancel. In both classes the completion handler closes the dialog,
 * which ends ShowDialog and returns control to the caller.
 */
#region using

using System;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;

using Telvinia.TE.Components;

#endregion

namespace TranslationEditor3
{
    public class ProgressWorkerEx
    {
        /// <summary>
        /// RunAsync disposes this instance and replaces it with a dialog built for the chosen bar
        /// count.
        /// </summary>
        private frmProgress Dialog = new frmProgress();
        protected string _message;
        protected bool _disableCancellation;
        protected bool _disProg;
        protected BackgroundWorker _bwg;
        /// <summary>
        /// RunAsync sets this, and from then on every property setter below silently ignores new
        /// values, so all configuration must happen before the run.
        /// </summary>
        protected bool disableChanges;
        protected int _barsCount;

        public string Message
        {
            get { return _message; }
            set
            {
                if (disableChanges) { return; }
                _message = value;
            }
        }

        public bool DisableCancellation
        {
            get { return _disableCancellation; }
            set
            {
                if (disableChanges) { return; }
                _disableCancellation = value;
            }
        }

        public bool DisableShowProgress
        {
            get { return _disProg; }
            set
            {
                if (disableChanges) { return; }
                _disProg = value;
            }
        }

        public BackgroundWorker Worker
        {
            get { return _bwg; }
            set
            {
                if (disableChanges) { return; }
                _bwg = value;
            }
        }

        public int barsShowing
        {
            get { return _barsCount; }
            set
            {
                if (disableChanges) { return; }
                // Clamped to the range 1 to 2, so 0 becomes 1 and 5 becomes 2.
                _barsCount = Math.Max(1, Math.Min(2, value));
            }
        }

        public ProgressWorkerEx()
        {
            Dialog.StartPosition = FormStartPosition.CenterScreen;
            _message = "<noMessageSet>";
            barsShowing = 1;
        }

        public void RunAsync()
        {
            // Configuration is frozen even when no worker is set and the method returns early.
            disableChanges = true;
            if (Worker == null) { return; }
            Dialog.Dispose();
            Dialog = new frmProgress(barsShowing);
            Dialog.StartPosition = FormStartPosition.CenterScreen;
            Dialog.btnCancel.Click += delegate(object o, EventArgs e) { Worker.CancelAsync(); };
            // The cancel button is enabled only when the worker supports cancellation and the
            // caller has not set DisableCancellation.
            if (Worker.WorkerSupportsCancellation && !_disableCancellation) { Dialog.btnCancel.Enabled = true; }
            Worker.ProgressChanged += delegate(object o, ProgressChangedEventArgs e) { if (e.ProgressPercentage != Dialog.barProgress.Value) { Dialog.barProgress.Value = e.ProgressPercentage; } };
            Worker.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs e) { Dialog.Close(); };
            Dialog.lblText.Text = _message;

            // A continuous bar is used only when the worker reports progress and showing it is not
            // disabled; otherwise a marquee shows activity without a percentage.
            if (Worker.WorkerReportsProgress && !DisableShowProgress)
            { Dialog.barProgress.Style = ProgressBarStyle.Continuous; }
            else { Dialog.barProgress.Style = ProgressBarStyle.Marquee; }

            Worker.RunWorkerAsync();
            // ShowDialog blocks here until the RunWorkerCompleted handler closes the dialog.
            if (Worker.IsBusy) { Dialog.ShowDialog(); Dialog.Dispose(); }
        }
    }

    public class ProgressWorker
    {
        private String m_text;
        private IWorker m_slave;

        /// <summary>
        /// Only the cancel button handler sets this, and nothing resets it, so it stays true for
        /// later calls on the same instance.
        /// </summary>
        private Boolean m_cancelled;
        public ProgressWorker(String text, IWorker slave)
        {
            m_text = text;
            m_slave = slave;
        }

        public Boolean Cancelled
        {
            get { return m_cancelled; }
        }

        /// <summary>
        /// Invoked on the worker thread with the worker's own sender and event arguments.
        /// </summary>
        public DoWorkEventHandler DoWork;

        public RunWorkerCompletedEventHandler WorkCompleted;

        public void DoWorkerAndWait(Boolean cancancel)
        {
            DoWorkerAndWait(cancancel, false);
        }

        public void DoWorkerAndWait(Boolean cancancel, Boolean shownospecificprogress, BackgroundWorker backgroundworker = null)
        {
            using (frmProgress progress = new frmProgress())
            {
                if (shownospecificprogress)
                {
                    progress.barProgress.Style = ProgressBarStyle.Marquee;
                }
                else
                {
                    progress.barProgress.Value = 0;
                }
                progress.Text = "";
                progress.lblText.Text = m_text;
                progress.StartPosition = FormStartPosition.CenterScreen;
                // A supplied worker is reused, but its progress and cancellation flags are
                // overwritten below.
                BackgroundWorker bw = backgroundworker ?? new BackgroundWorker();

                bw.WorkerReportsProgress = true;
                bw.WorkerSupportsCancellation = cancancel;
                progress.btnCancel.Enabled = cancancel;

                bw.ProgressChanged += delegate (Object _sender, ProgressChangedEventArgs _e)
                {
                    Boolean refresh = false;

                    // The bar is refreshed only when the percentage changes, while the label is
                    // updated on any report that carries a non-null UserState.
                    if (progress.barProgress.Value != _e.ProgressPercentage)
                    {
                        refresh = true;
                    }

                    if (_e.UserState != null)
                    {
                        progress.lblText.Text = _e.UserState.ToString();
                    }

                    if (refresh)
                    {
                        progress.Refresh();
                        progress.barProgress.Value = _e.ProgressPercentage;
                    }
                };

                bw.DoWork += delegate (Object _sender, DoWorkEventArgs _e)
                {
                    DoWork(_sender, _e);
                };

                bw.RunWorkerCompleted += delegate (Object _sender, RunWorkerCompletedEventArgs _e)
                {
                    if (WorkCompleted != null)
                    {
                        WorkCompleted(_sender, _e);
                    }
                    // WorkCompleted runs before the close, so it still sees the dialog open;
                    // closing it ends ShowDialog below.
                    progress.Close();
                };

                // The IWorker receives the worker before it starts.
                if (m_slave != null)
                { m_slave.Worker = bw; }

                if (cancancel)
                {
                    progress.btnCancel.Click += delegate (Object _sender, EventArgs _e)
                    {
                        bw.CancelAsync();
                        // Disabling the button stops repeated clicks, and the flag records the
                        // request even if the work still finishes normally.
                        progress.btnCancel.Enabled = false;
                        m_cancelled = true;
                    };
                }

                bw.RunWorkerAsync();
                if (bw.IsBusy)
                { progress.ShowDialog(); }
            }
        }
    }
}
