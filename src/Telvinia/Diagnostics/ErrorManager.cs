/*
 * Appends tab-separated entries to a text file and passes each logged message on to whoever is
 * attached to the public ErrorOccured delegate. Write(string, ErrorType) first checks the entry
 * type against the LogType flag mask. It then gathers the time, machine, user and assembly
 * version, writes the line through the private Write, and raises the delegate. The two exception
 * overloads flatten an exception and its inner chain into text and log it as Error. Folder, file
 * name and mask are static, so every caller shares them.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

namespace Telvinia.Diagnostics
{
  public delegate void ErrorLogHandler(DateTime time, string computer, string user, string version,  string message ); 
  
  [Flags]
  public enum ErrorType { None=0, Info=1, Error=2, Message=4, Warning=8, WARNING=Warning, AccessViolation=16}

  public static class ErrorManager
  {
    /// <summary>
    /// The default name carries the machine name, so each computer writes its own file in a shared
    /// folder.
    /// </summary>
    static string logfile= string.Format("LOGFILE_{0}.txt",SystemInformation.ComputerName);
    static string outputfolder=".";
    /// <summary>
    /// The default mask sets all five non-None flags, so every type is logged until LogType is
    /// changed.
    /// </summary>
    static ErrorType logtype= ErrorType.Info | ErrorType.Error | ErrorType.Message | ErrorType.Warning | ErrorType.AccessViolation;

    public static ErrorLogHandler ErrorOccured;

    public static string OutputFolder
    {
      get { return outputfolder; }
      set 
      {
        // The folder is created before it is stored, so Write can always combine a path inside an
        // existing directory.
        if(!Directory.Exists(value))
          Directory.CreateDirectory(value);
        outputfolder= value; 
      }
    }

    public static string Logfile
    {
      get { return logfile; }
      // Only the file-name part is kept: "logs/a.txt" becomes "a.txt", and the directory always
      // comes from OutputFolder.
      set { logfile = Path.GetFileName(value); }
    }

    public static ErrorType LogType
    {
      get { return logtype; }
      set { logtype = value; }
    }
    
    private static void Write(string content)
    {
      string name = Path.Combine(OutputFolder, Logfile);

      TextWriter writer;
      // The file is opened and closed on every call, so no handle stays open between entries.
      if (!File.Exists(name))
        writer = File.CreateText(name);
      else
        writer = File.AppendText(name);

      writer.WriteLine(content);
      writer.Close();
    }

    private static void OnErrorOccured(DateTime time, string computer, string user, string version, string message )
    {
      if (ErrorOccured != null)
        ErrorOccured(time,computer,user, version, message);
    }
    
    public static void Write(string content, ErrorType type)
    {
      // Entries whose type shares no bit with the mask are dropped: Warning (8) against a mask of
      // Info|Error (3) gives 0.
      if ((type & LogType) == ErrorType.None)
        return;
      DateTime time= DateTime.Now;
      string user = SystemInformation.UserName;
      string computer = SystemInformation.ComputerName;
      string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
      // Enum.GetName yields null for a combined value such as Error|Warning (10), so that column
      // is then empty.
      string message = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", time.ToString(), version,
        computer, user, Enum.GetName(typeof(ErrorType), type), content);
      Write(message);
      // Subscribers get the raw content, not the formatted line, and no type.
      OnErrorOccured(time, computer, user, version, content);
    }

    public static void Write(Exception exc)
    {
      StringBuilder builder= new StringBuilder();
      Exception inner_exc = exc.InnerException;
      builder = builder.AppendFormat("{0}{1}", exc.ToString(), Environment.NewLine);
      // Each inner exception is appended on its own line, down to the innermost one.
      while(inner_exc != null)
      {
        builder = builder.AppendFormat("{0}{1}", inner_exc.ToString(), Environment.NewLine);
        inner_exc = inner_exc.InnerException;
      }
      Write(builder.ToString(), ErrorType.Error);
    }
    public static void Write(string description, Exception exc)
    {
      StringBuilder builder = new StringBuilder();
      Exception inner_exc = exc.InnerException;
      builder = builder.AppendFormat("{0}: {1}{2}", description, exc.ToString(), Environment.NewLine);
      while (inner_exc != null)
      {
        builder = builder.AppendFormat("{0}{1}", inner_exc.ToString(), Environment.NewLine);
        inner_exc = inner_exc.InnerException;
      }
      Write(builder.ToString(), ErrorType.Error);
    }
  }
}
