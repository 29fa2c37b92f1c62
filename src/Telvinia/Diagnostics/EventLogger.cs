using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.IO;

namespace Telvinia.Diagnostics
{
  public class EventLogger
  {
    static StreamWriter foutput;
    Dictionary<string, Delegate> m_oDelegatesDictionary = new Dictionary<string, Delegate>();
    static bool bStaticEventDumpIsActive = true;
    
    public bool EventDumpIsActive
    {
      set { bStaticEventDumpIsActive = value; }
      get { return bStaticEventDumpIsActive; }
    }

    /// object method returns all available EventNames as string array
    public string[] GetEventNames(object _oObject)
    {
      int iC = 0;

      EventInfo[] events = _oObject.GetType().GetEvents();
      string[] saE = new string[events.Length];

      foreach (EventInfo ei in events)
      {
        saE[iC] = ei.Name;
        iC++;
      }

      return saE;
    }

    /// returns the number of currently registered events
    public int RegisteredEventsCount
    {
      get { return m_oDelegatesDictionary.Count; }
    }

    /// This method registers Handler for all available events
    public void RegisterAllEvents(object _oObject)
    {
      if (foutput == null)
        foutput = Logger.StartLog("eventlog");
      string[] saEvents = GetEventNames(_oObject);
      AttachEventHandler(_oObject, saEvents);
    }

    /// This method deregisters handlers for all available events
    public void DeRegisterAllEvents(object _oObject)
    {
      string[] saEvents = GetEventNames(_oObject);
      RemoveEventHandler(_oObject, saEvents);
    }

    /// EventHandler prop
    public Delegate[] EventHandler
    {
      get
      {
        Delegate[] oD = new Delegate[m_oDelegatesDictionary.Values.Count];
        int c = 0;

        foreach (object o in m_oDelegatesDictionary.Values)
        {
          oD[c++] = (Delegate)o;
        }
        return oD;
      }
    }

    /// EventHandlerNames prop
    public string[] EventHandlerNames
    {
      get
      {
        string[] saK = new string[m_oDelegatesDictionary.Keys.Count];
        int c = 0;

        foreach (object o in m_oDelegatesDictionary.Keys)
        {
          saK[c++] = o.ToString();
        }
        return saK;
      }
    }

    public void AttachEventHandler(object _oSelectedObject, List<string> _aEvent)
    {
      for (int i = 0; i < _aEvent.Count; i++)
        AttachEventHandler(_oSelectedObject, _aEvent[i]);
    }
    public void AttachEventHandler(object _oSelectedObject, string[] _saEvent)
    {
      for (int i = 0; i < _saEvent.Length; i++)
        AttachEventHandler(_oSelectedObject, _saEvent[i]);
    }
    
    public void AttachEventHandler(object _oSelectedObject, string _sEvent)
    {
      EventInfo eventInfo = _oSelectedObject.GetType().GetEvent(_sEvent);
      Type typeD = eventInfo.EventHandlerType;
      MethodInfo miInvoke = typeD.GetMethods()[0];
      ParameterInfo[] parms = miInvoke.GetParameters();

      //ok, lets create our dynamic method
      DynamicMethod handler;
      handler = new DynamicMethod(_sEvent + "EventHandler", typeof(void), new Type[] { typeof(object), parms[1].ParameterType }, GetType());

      //get our il generator
      ILGenerator il = handler.GetILGenerator();

      //get the method info for our method dump method
      MethodInfo mi = GetType().GetMethod("EventDump");

      //push some arguments on the stack
      il.Emit(OpCodes.Ldstr, _sEvent);
      il.Emit(OpCodes.Ldarg_0);
      il.Emit(OpCodes.Ldarg_1);

      //call the dump method
      il.EmitCall(OpCodes.Call, mi, null);

      //return
      il.Emit(OpCodes.Ret);

      //now we add our event
      Delegate ev = handler.CreateDelegate(typeD);

      if (m_oDelegatesDictionary.ContainsKey(_sEvent))
      {
        Console.WriteLine("This Event already has been added!");
        return;
      }
      eventInfo.AddEventHandler(_oSelectedObject, ev);
      m_oDelegatesDictionary.Add(_sEvent, ev);
    }

    public void RemoveEventHandler(object _oSelectedObject, string _sEvent)
    {
      EventInfo eventInfo = _oSelectedObject.GetType().GetEvent(_sEvent);
      Delegate ev;
      if (!m_oDelegatesDictionary.TryGetValue(_sEvent, out ev))
        return;
      eventInfo.RemoveEventHandler(_oSelectedObject, ev);
      m_oDelegatesDictionary.Remove(_sEvent);
    }

    public void RemoveEventHandler(object _oSelectedObject, string[] _saEvent)
    {
      for (int i = 0; i < _saEvent.Length; i++)
        RemoveEventHandler(_oSelectedObject, _saEvent[i]);
    }

    public void RemoveEventHandler(object _oSelectedObject, List<string> _aEvent)
    {
      for (int i = 0; i < _aEvent.Count; i++)
        RemoveEventHandler(_oSelectedObject, _aEvent[i]);
    }

    /// This method dumps all properties passed for the EventArgs
    public static void EventDump(string _sEvent, object _objectSource, EventArgs _eventArgs)
    {
      if (!bStaticEventDumpIsActive)
        return;

      WriteOutput(_sEvent + "-Event");

      PropertyInfo[] pis = _eventArgs.GetType().GetProperties();

      foreach (PropertyInfo pi in pis)
        WriteOutput("   {0}={1}", pi.Name, pi.GetValue(_eventArgs, null));
      {
        if (_sEvent.EndsWith("Changed"))
        {
          string sPropName = _sEvent.Substring(0, _sEvent.Length - "Changed".Length);
          PropertyInfo propertyInfo = _objectSource.GetType().GetProperty(sPropName);
          if (propertyInfo != null)
          {
            WriteOutput("   {0}={1}", propertyInfo.Name, propertyInfo.GetValue(_objectSource, null));
          }
        }
        WriteOutput(String.Empty);
      }
    }

    /// Writes a line to the event log
    public static void WriteOutput(string _sText)
    {
      WriteOutput(_sText, true, true);
    }

    /// Formats the text with the passed objects and writes it to the event log
    public static void WriteOutput(string _sText, params object[] _aObject)
    {
      Write(String.Format(_sText, _aObject), true);
    }

    /// Writes the text to the event log as an info entry
    public static void Write(string _sText, bool _bUseOnlyConsoleOutput)
    {
      Logger.Log(foutput,Logger.ErrorTypes.InfoType, _sText);
    }

  }
}
