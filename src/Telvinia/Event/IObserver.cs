/*
 * Receives messages from a Subject: the subject's name, the WindowInfo kind and the payload.
 */
namespace Telvinia.Event
{
    public interface IObserver
    {
        void Update( string name, WindowInfo type, params object[] data );
    }//interface
}
