/*
 * Gives value classes a display label. Each subclass builds Text from the shared min and max, and
 * ToString returns Text so an instance shows as its label.
 */
namespace Telvinia.Data
{
    public abstract class  KomprKlasse 
    {
        public abstract string Text { get; }
        public virtual int min { get; protected internal set; }
        public virtual int max { get; protected internal set; }
        public virtual int textSum { get; protected internal set; }
        public virtual int wordSum { get; protected internal set; }



        public override string ToString()
        {
            return Text;
        }
    }
   
    public class KomprKlasseRange : KomprKlasse
    {
      
        public override string Text
        {
            // Equal bounds show one number: min 3 and max 3 gives "3", while 3 and 7 gives "3 -
            // 7".
            get {
                if (min != max)
                    return min + " - " + max;


                return min.ToString();
            }
        }
    }

    public class KomprKlasseEmpty:KomprKlasse
    {
        public override string Text
        {
            get { return "leer"; }
        }
    }

    public class KomprKlasseMax:KomprKlasse
    {
        public override string Text
        {
            get { return ">= " + min.ToString(); }
        }
    }

}
