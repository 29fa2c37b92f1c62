/*
 * Sends each Notify to every registered observer in registration order, along with the name given
 * at construction.
 */
using System;
using System.Collections.Generic;

namespace Telvinia.Event
{
    public class Subject : ISubject
    {
        List<IObserver> m_list = new List<IObserver>();
        string m_name;
        public Subject( string name ) { m_name = name; }

        public void Add(IObserver ob) { m_list.Add(ob); }

        public void Remove(IObserver ob) { m_list.Remove(ob); }

        public void Notify(WindowInfo info, params object[] data)
        {
            // An observer added twice is updated twice, and calling Add or Remove from inside
            // Update makes this loop throw.
            foreach (IObserver ob in m_list)
            {
                ob.Update( m_name, info, data );
            }
        }

    }//class
}
