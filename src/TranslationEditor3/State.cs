/*
 * Holds one value of type T in a class instance, so all code sharing that instance sees each
 * assignment made through Value.
 */
namespace TranslationEditor3
{
    /// <summary>
    /// Class to keep track of the state of a variable
    /// To use, label the variable as a State variable and assign the value
    /// as the .Value property of the class.
    /// </summary>
    public class State<T>
    {
        T _value;

        public State(T val)
        {
            _value = val;
        }

        /// <summary>
        /// Plain get and set with no notification or locking, so a replaced value is seen only when
        /// Value is next read.
        /// </summary>
        public T Value { get { return _value; } set { _value = value; } }
    }
}
