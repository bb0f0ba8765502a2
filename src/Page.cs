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
            // Minefield presets no mine count, and the board reads its difficulty from
            // MinesCount when it loads, so the count is set before the board is added.
            Minefield aMinefield = new Minefield();
            aMinefield.MinesCount = 10;
            Children.Add(aMinefield);
        }
    }
}
