/*
 * Writes timestamped entries either to a writer the caller supplies or to a shared default file in
 * the startup folder, which is opened on first use. StartLog opens extra named files for callers,
 * and Log writes to whichever writer it gets. Any failure shows a message box and clears the
 * static enabled flag, which stops every later Log call. Multi-line text is split so that each
 * line becomes its own entry.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Telvinia.Diagnostics
{
  internal class Logger
  {
    public enum ErrorTypes
    {
      /// <summary>
      /// Continued tags the second and later lines of one multi-line entry.
      /// </summary>
      InfoType = 0, ErrorType = 1, MsgType = 2, Continued = 3
    }

    /// <summary>
    /// One flag for all writers: once a failure clears it, nothing is written anywhere until
    /// Enabled is set back to true.
    /// </summary>
    static bool enabled = true;
    static StreamWriter logfile;

    [DllImport("kernel32.dll")]
    private static extern int GetCurrentThreadId();

    internal static bool Enabled
    {
      set { enabled = value; }
      get { return enabled; }
    }
    internal static StreamWriter StartLog(string filename)
    {
      try
      {
        string logpath = Application.StartupPath;
        // The name joins the prefix, the short date, the short time and the machine name, with
        // '.', '/' and ':' turned into '_' so the result is a valid file name.
        string logname = Path.Combine(logpath, string.Format("{0}_{1}_{2}_{3}.TXT",
          filename, DateTime.Now.ToShortDateString().Replace('.', '_').Replace('/', '_'),
          DateTime.Now.ToShortTimeString().Replace(':', '_'), Environment.MachineName));
        // Append mode keeps earlier content, and FileShare.ReadWrite lets other handles read and
        // write the same file.
        return new StreamWriter(new FileStream(logname, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
      }
      catch (Exception exc)
      {
        MessageBox.Show("Logdatei konnte nicht erzeugt werden. Logging wird deaktiviert. Fehlerbeschreibung:\n" + exc.ToString(),
          "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        enabled = false;
        // A null result passed on to Log(writer, …) makes that call use the default file instead.
        return null;
      }
    }
    internal static void EndLog(StreamWriter writer)
    {
      writer.Close();
    }

    internal static void Log(string text)
    {
      Log(null, ErrorTypes.ErrorType, text);
    }
    internal static void Log(ErrorTypes type, string text)
    {
      Log(null, type, text);
    }
    internal static void Log(StreamWriter writer, ErrorTypes type, string text)
    {
      if (!enabled)
        return;
      StreamWriter local_writer= null;
      try
      {
        if(writer == null)
        {
          // The default file is opened only once and then reused for all later calls that pass no
          // writer.
          if (logfile == null)
          {
            string logpath = Application.StartupPath;
            string logname = Path.Combine(logpath, string.Format("{0}_{1}_{2}_{3}.TXT",
              "LOGFILE", DateTime.Now.ToShortDateString().Replace('.', '_').Replace('/', '_'),
              DateTime.Now.ToShortTimeString().Replace(':', '_'), Environment.MachineName));
            long filesize= 0;
            try   // Shrink file if getting too big
            {
              // Get File length
              using (FileStream tempstream = new FileStream(logname, FileMode.Append))
              {
                // Seeking to the end returns the file length; opening in Append mode creates a
                // missing file, which then measures 0.
                filesize = tempstream.Seek(0, SeekOrigin.End);
              }

              // Maintain logfile
              if (filesize > 10000000)
              {
                // A file above 10,000,000 bytes is renamed to .OLD, replacing any earlier .OLD,
                // and a fresh file is then opened under the same name. Failures here are ignored,
                // so logging goes on with the existing file.
                if (File.Exists(logname + ".OLD"))
                  File.Delete(logname + ".OLD");
                File.Move(logname, logname + ".OLD");
              }
            }
            catch (Exception) { }

            // Open "new" logfile
            logfile= new StreamWriter(new FileStream(logname,FileMode.Append,FileAccess.Write,FileShare.ReadWrite));
          }
          local_writer = logfile;
        }
        else
          local_writer = writer;
        // The stream may be shared with other writers, so it is moved to the end before writing.
        local_writer.BaseStream.Seek(0, SeekOrigin.End);
        // Empty lines are dropped: "a\r\n\r\nb" gives two entries, and empty text writes nothing.
        string[] lines = text.Split(new string[] { Environment.NewLine },StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < lines.Length; i++)
        {
          // For "x\r\ny" logged as InfoType, "x" is tagged InfoType and "y" is tagged Continued;
          // the number in parentheses is the current thread id.
          if(i == 0)
            local_writer.WriteLine("(PID {0}) {1} {2}.{3} {4}:{5}",GetCurrentThreadId(),DateTime.Now.ToShortDateString(),
              DateTime.Now.ToLongTimeString(),DateTime.Now.Millisecond.ToString(), type.ToString(),lines[i]);
          else
            local_writer.WriteLine("(PID {0}) {1} {2}.{3} {4}:{5}", GetCurrentThreadId(), DateTime.Now.ToShortDateString(),
              DateTime.Now.ToLongTimeString(), DateTime.Now.Millisecond.ToString(), ErrorTypes.Continued.ToString(),lines[i]);
        }
      }
      catch (Exception exc)
      {
        MessageBox.Show("Logdatei konnte nicht erzeugt werden. Logging wird deaktiviert. Fehlerbeschreibung:\n" + exc.ToString(),
          "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        enabled = false;
      }
      finally
      {
        // The flush in finally pushes out whatever was written even when an exception ended the
        // loop.
        if (local_writer != null)
          local_writer.Flush();
      }
    }


    internal static void Log(Exception e)
    {
      Log(null, ErrorTypes.ErrorType, e.ToString());
    }
  }
}
