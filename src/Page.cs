using System.Windows.Controls;

namespace Minefield
{
    /// <summary>
    /// The page that the plug-in creates: it holds one board of 10 mines.
    /// </summary>
    public class Page : Canvas
    {
        public Page()
        {
            Children.Add(new Minefield());
        }
    }
}
