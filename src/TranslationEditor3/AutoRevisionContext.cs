/*
 * Decides once, when constructed, whether an automatic revision should be created, based on the
 * user's AutoRevision setting and whether the session's data source is a database source. In the
 * default case it asks the user with a yes/no dialog. While working, callers record errors or
 * cancellation on the context. They then call CreateRevision, which creates a new revision only
 * when one is wanted and no recorded flag blocks it.
 */
using Telvinia.Globalization;
using Telvinia.TE.DataSource;
using System.Windows.Forms;

namespace TranslationEditor3
{
    internal class AutoRevisionContext
    {
        const string Key = "info.AutoRevDialogText";
        const string titleKey = "info.AutoRevDialogTitle";
        IDbDataSource dbds = null;
        bool _errorOccured = false;
        bool _cancelOccured = false;
        int autorevValue = 1;

        /// <summary>
        /// Constructor: Initialize Flags for Autorevision
        /// </summary>
        public AutoRevisionContext(SessionData session)
	    {
            dbds = session.DataSource as Telvinia.TE.DataSource.IDbDataSource;

            // TryParse sets the value to 0 on failure, so the reset is needed: without it, an
            // unparsable setting would fall into the default case and prompt instead of meaning
            // "never".
            if (!int.TryParse(session.UserSettings.AutoRevision, out autorevValue))
                autorevValue = 1;

            SetRevisionWanted();
	    }

        /// <summary>
        /// Check if any error occured during the execution of the operation
        /// </summary>
        public bool errorOccured { get { return _errorOccured; } }

        /// <summary>
        /// Check if the operation has been canceled
        /// </summary>
        public bool cancelOccured { get { return _cancelOccured; } }

        /// <summary>
        /// Set flag that an error occured.
        /// </summary>
        public void setErrorFlag() { _errorOccured = true; }

        public void setCancelFlag() { _cancelOccured = true; }

        public bool RevisionWanted
        {
            get;
            private set;
        }
        
        void SetRevisionWanted()
        {
            // For example, 3 turns revisions on without asking, while 2 or any other value besides
            // 1 and 3 asks. With no database source, RevisionWanted stays false, so CreateRevision
            // never uses a null dbds.
            switch (autorevValue)
            {
                case 1:
                    // nicht fragen
                    break;
                case 3:
                    // nur fragen, wenn verbunden
                    if (dbds != null)
                        RevisionWanted = true;
                    break;

                default:
                    // immer fragen.
                    if (dbds != null)
                        RevisionWanted = TEMessageBox.ShowYesNo(titleKey, Key) == DialogResult.Yes;

                    break;
            }

         }

        void NotifyRevisionNotPossible()
        { 
                    TEMessageBox.ShowWarning("autorevision.createDisallowed");
        }
 
        /// <summary>
        /// The ignore parameters let a caller create the revision despite a recorded cancel or
        /// error. revTextKey is looked up in the default language texts to form the revision text.
        /// </summary>
        public void CreateRevision(string revTextKey, bool ignoreCancel = false, bool ignoreError = false)
        {
            if (!ignoreCancel)
            {
                if (_cancelOccured)
                    return;
            }

            if (!ignoreError)
            {
                if (_errorOccured)
                    return;
            }

            if (RevisionWanted)
                dbds.CreateNewRevision(Telvinia.Globalization.LanguageTexts.DefaultTexts.GetText(revTextKey), true);
        }
    }
}
