/*
 * Collects timestamped log lines in a read-only, multiline text box that fills a docked window.
 * AddMessage appends each line; when called off the UI thread it marshals the append through
 * Invoke. Clear empties the box, and Update notifications and language changes are ignored.
 */
using System;
using System.Windows.Forms;
using Telvinia.Event;

namespace TranslationEditor3.Windows
{
    public class WindowMessages : Window
    {
        private TextBox m_messages = new TextBox();

        public WindowMessages(SessionData session)
      : base(session, "WindowMessages")
        {
            Icon = Resources.Properties.Resources.IconWindowExpanded;
            // Window caption and tab label share one localized title.
            Text = TabText = Telvinia.Globalization.LanguageTexts.DefaultTexts.GetText("WindowMessages.Title");

            Controls.Add(m_messages);
            m_messages.Dock = DockStyle.Fill;
            m_messages.Multiline = true;
            m_messages.ReadOnly = true;
            m_messages.WordWrap = false;
            m_messages.ScrollBars = ScrollBars.Both;
        }

        public override bool CanActivate
        {
            get { return false; }
        }

        public override ContextTypes ContextTypes
        {
            get { return ContextTypes.None; }
        }

        public void Clear()
        {
            m_messages.Clear();
        }

        protected override void UpdateLanguage()
        {
        }

        public void AddMessage(string text)
        {
            // Controls may only be changed on the thread that created them, so calls from other
            // threads go through Invoke, which waits until the delegate has run.
            if (InvokeRequired)
            {
                // The whole text is rebuilt on each call: the old text, the current time in
                // brackets using the "G" pattern of the LanguageTexts culture, then the message
                // and a newline, so "Saved" becomes a line "[<time>]Saved".
                Invoke(new AddMessageCallback(
                    delegate(WindowMessages window, string s)
                    {
                        // Append message
                        window.m_messages.Text = String.Format("{0}[{1}]{2}",
                          window.m_messages.Text,
                          Telvinia.Globalization.ExtDateTime.ToString(DateTime.Now, "G", Telvinia.Globalization.LanguageTexts.DefaultTexts.CurrentCulture),
                          s) + Environment.NewLine;
                    }
                    ), new object[] { this, text });
            }
            else
            {
                // Append message
                m_messages.Text = String.Format("{0}[{1}]{2}",
                  m_messages.Text,
                  Telvinia.Globalization.ExtDateTime.ToString(DateTime.Now, "G", Telvinia.Globalization.LanguageTexts.DefaultTexts.CurrentCulture),
                  text) + Environment.NewLine;
            }
        }

        //------------------------------------------------------------
        // Inherited members

        public override void Update(string name, WindowInfo info, params object[] data)
        {
        }

        /// <summary>
        /// Matches the anonymous method handed to Invoke, which receives the window and the text in
        /// that order.
        /// </summary>
        private delegate void AddMessageCallback(WindowMessages window, string text);
    }
}
