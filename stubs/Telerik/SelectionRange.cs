// Stand-in for Telerik UI for WPF, which no registry serves here: only the SelectionRange<T> that
// MainViewModel builds and a window reads back.
namespace Telerik.Windows.Controls
{
    public class SelectionRange<T>
    {
        public T Start { get; private set; }
        public T End { get; private set; }

        public SelectionRange(T start, T end)
        {
            Start = start;
            End = end;
        }
    }
}
