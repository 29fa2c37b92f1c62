using System;
using System.Drawing;
using System.Windows.Forms;

using Telvinia.Globalization;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
    /// <summary>
    /// Picks a revision of the database project for the filter "changes since revision".
    /// </summary>
    public class frmRevisionSelection : Form
    {
        private Label lblRevision;
        private ListBox lstRevisions;
        private Button btnOK;
        private Button btnCancel;

        private class RevisionItem
        {
            public Revision Revision;
            public override string ToString()
            {
                return Revision.RevisionNumber + ": " + Revision.RevisionText + " (" + Revision.Username + ", " + Revision.Date.ToString("g") + ")";
            }
        }

        public frmRevisionSelection(SessionData session)
        {
            lblRevision = new Label() { Name = "lblRevision", Text = "Show the changes since revision:", Location = new Point(12, 9), Size = new Size(400, 20) };
            lstRevisions = new ListBox() { Name = "lstRevisions", Location = new Point(12, 32), Size = new Size(400, 200), IntegralHeight = false };
            btnOK = new Button() { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(256, 242), Size = new Size(75, 23), Enabled = false };
            btnCancel = new Button() { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(337, 242), Size = new Size(75, 23) };

            IDbDataSource db = session.DataSource as IDbDataSource;
            if (db != null && db.Revisions != null)
            {
                // from the current revision back to the root
                for (Revision rev = db.Revisions.CurrentRevision; rev != null; rev = rev.Parent)
                    lstRevisions.Items.Add(new RevisionItem() { Revision = rev });
            }
            lstRevisions.SelectedIndexChanged += delegate(object sender, EventArgs e) { btnOK.Enabled = lstRevisions.SelectedItem != null; };
            lstRevisions.DoubleClick += delegate(object sender, EventArgs e) { if (lstRevisions.SelectedItem != null) { DialogResult = DialogResult.OK; } };
            if (lstRevisions.Items.Count > 0)
                lstRevisions.SelectedIndex = 0;

            Controls.AddRange(new Control[] { lblRevision, lstRevisions, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(424, 277);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "frmRevisionSelection";
            Text = "Select revision";
            if (LanguageTexts.DefaultTexts != null)
                LanguageTexts.DefaultTexts.LocalizeControls(this, Name);
        }

        public Revision SelectedRevision
        {
            get { return lstRevisions.SelectedItem == null ? null : ((RevisionItem)lstRevisions.SelectedItem).Revision; }
        }
    }
}
