// Stand-in for Assisticant's Observable<T> (Assisticant.Fields), which NuGet here does not serve.
// It only holds the value: it tracks no dependencies and tells no view of changes.

namespace Assisticant.Fields
{
    /// <summary>
    /// A field that holds one value of type T.
    /// </summary>
    public class Observable<T>
    {
        private T _value;

        public T Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public static implicit operator T(Observable<T> observable)
        {
            return observable.Value;
        }
    }
}
