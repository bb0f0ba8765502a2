/*
 * xUnit tests that drive the board only through the stub host, by clicks, keys and page script at
 * page points, and then advance the clock before reading cells, overlays and counters. Helpers
 * turn a (row, column) place into a point inside that cell and compute neighbours and the region a
 * reveal should open. The assertions compare these predictions with the board's own state. A few
 * tests build a Minefield apart from the page to check its counts, layout and the Delayer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Silverlight;
using Xunit;
using Place = (int Row, int Column);

// The plug-in's clock, GameOver and the page script's objects are static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Minefield.Tests
{
    /// <summary>
    /// The game as the plug-in joins it: a new Page loaded by the host, played with clicks, keys
    /// and page script at points on the page, on the host's clock. Mines fall at random on the
    /// first reveal, so the tests read where they fell.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh host, whose
        /// constructor clears the static clock, and a fresh page.
        /// </summary>
        private BrowserHost mHost = new BrowserHost();
        private Page mPage = new Page();

        public GameTests()
        {
            mHost.Load(mPage);
        }

        [Fact]
        public void LoadingThePageLaysOutTenByTenCoveredCells()
        {
            string[] aLines = mHost.Draw().Split(Environment.NewLine);

            Assert.Equal("Flags 10       Time 0", aLines[0]);
            // A cell 30 px wide takes three characters at 10 px each, so each of the 10 rows
            // prints "##." ten times.
            Assert.Equal(Enumerable.Repeat(string.Concat(Enumerable.Repeat("##.", 10)), 10), aLines.Skip(1).Take(10));
            // Twelve lines: the header, 10 cell rows, and the empty string that Split leaves after
            // the final newline.
            Assert.Equal(12, aLines.Length);
        }

        [Fact]
        public void FirstRevealIsSafeOpensTheEmptyRegionAndStartsTheSeconds()
        {
            List<MineButton> aRevealed = new List<MineButton>();
            foreach (Place aPlace in Places)
            {
                Cell(aPlace).Revealed += (aSender, aArgs) => aRevealed.Add((MineButton)aSender);
            }
            Click((5, 5));
            // Sixty seconds on the clock after the first reveal show as "60" in the time field.
            mHost.Wait(60);

            Assert.Equal(10, Places.Count(IsMine));
            // Neither the clicked cell nor any of its eight neighbours holds a mine.
            Assert.DoesNotContain(Around((5, 5)).Append((5, 5)), IsMine);
            HashSet<Place> aRegion = OpenedBy((5, 5));
            // Sorting the tuples by row, then column, matches the row-major order of Places, so
            // the uncovered cells must be exactly the predicted region.
            Assert.Equal(aRegion.OrderBy(aPlace => aPlace), Places.Where(aPlace => !IsCovered(aPlace)));
            Assert.All(aRegion, aPlace => Assert.Equal(MinesAround(aPlace) == 0 ? "" : MinesAround(aPlace).ToString(), Cell(aPlace).mNumberField.Text));
            // Each opened cell is revealed once, though several empty neighbours pass the cascade on to it.
            Assert.Equal(aRegion.Count, aRevealed.Count);
            Assert.Equal("60", Board.mSecondsCountField.Text);
        }

        [Fact]
        public void CtrlClickFlagsACellAndAgainUnflagsIt()
        {
            // A click on the header row sets the focus before the Ctrl press, since SendKey
            // delivers keys only from the focused element up through its parents.
            mHost.Click(5, 5);
            mHost.PressKey(Key.Ctrl);
            Click((2, 3));
            Assert.True(Cell((2, 3)).IsFlagged);
            Assert.Equal("9", Board.mFlagsCountField.Text);

            Click((2, 3));
            mHost.ReleaseKey(Key.Ctrl);
            // Even after a second on the clock the cell stays covered, so the second Ctrl-click
            // only took the flag off.
            mHost.Wait(1);
            Assert.False(Cell((2, 3)).IsFlagged);
            Assert.Equal("10", Board.mFlagsCountField.Text);
            Assert.True(IsCovered((2, 3)));
        }

        [Fact]
        public void ScriptRightClickFlagsTheCellUnderThePointOnly()
        {
            RightClick((3, 2));
            // Point (5, 5) lies in the header row, on no cell, so this call flags nothing.
            mHost.CallScript("PageReference", "RightMouseButtonDown", 5, 5);

            Assert.Equal(new[] { (3, 2) }, Places.Where(aPlace => Cell(aPlace).IsFlagged));
            Assert.Equal("9", Board.mFlagsCountField.Text);
        }

        [Fact]
        public void RevealingAMineLosesTwoSecondsOnAndStopsTheGame()
        {
            Place aMine = StartAndRevealAMine();
            mHost.Wait(1.9);
            // The mine is uncovered at once, while the lost overlay stays hidden at 1.9 s and
            // shows at 2.1 s.
            Assert.False(IsCovered(aMine));
            Assert.Equal(Visibility.Collapsed, Board.mGameLost.Visibility);

            mHost.Wait(0.2);
            Assert.Equal(Visibility.Visible, Board.mGameLost.Visibility);
            string aSeconds = Board.mSecondsCountField.Text;
            // Rows 3 to 5 lie under the overlay.
            Place aCovered = Places.First(aPlace => IsCovered(aPlace) && (aPlace.Row < 3 || aPlace.Row > 5));
            Click(aCovered);
            mHost.Wait(5);
            Assert.True(IsCovered(aCovered));
            // The seconds field no longer advances and a click no longer reveals, so the game has
            // stopped.
            Assert.Equal(aSeconds, Board.mSecondsCountField.Text);
        }

        [Fact]
        public void FlaggingEveryMineWinsTwoSecondsOn()
        {
            Click((5, 5));
            mHost.Wait(60);
            // Flags on cells that are no mines hold the win back until they are taken off.
            foreach (Place aPlace in Places)
            {
                // Every cell is now flagged: 100 flags on 10 mines.
                RightClick(aPlace);
            }
            mHost.Wait(5);
            Assert.Equal(Visibility.Collapsed, Board.mGameWon.Visibility);
            foreach (Place aSafe in Places.Where(aPlace => !IsMine(aPlace)).ToList())
            {
                // A second right-click takes the flag off each of the 90 safe cells, leaving
                // exactly the mines flagged.
                RightClick(aSafe);
            }

            mHost.Wait(1.9);
            Assert.Equal(Visibility.Collapsed, Board.mGameWon.Visibility);
            mHost.Wait(0.2);
            Assert.Equal(Visibility.Visible, Board.mGameWon.Visibility);
            Assert.Equal(Visibility.Collapsed, Board.mGameLost.Visibility);
        }

        [Fact]
        public void ClickOnTheOverlayLaysANewBoardWhoseFirstRevealIsSafe()
        {
            StartAndRevealAMine();
            mHost.Wait(2.1);
            // (150, 110) falls within rows 3 to 5, under the lost overlay.
            mHost.Click(150, 110);

            Assert.Equal(Visibility.Collapsed, Board.mGameLost.Visibility);
            Assert.Equal(100, Board.mBoard.Children.Count);
            Assert.All(Places, aPlace => Assert.True(IsCovered(aPlace) && !IsMine(aPlace)));
            Click((0, 0));
            mHost.Wait(60);
            Assert.Equal(10, Places.Count(IsMine));
            Assert.DoesNotContain(Around((0, 0)).Append((0, 0)), IsMine);
            Assert.False(IsCovered((0, 0)));
        }

        [Fact]
        public void CountsIgnoreValuesOutOfRange()
        {
            Minefield aBoard = new Minefield();
            aBoard.RowsCount = 0;
            aBoard.ColumnsCount = -1;
            // Zero rows and minus one columns are refused, so the default 10 by 10 stays.
            Assert.Equal((10, 10), (aBoard.RowsCount, aBoard.ColumnsCount));

            aBoard.MinesCount = 99;
            aBoard.MinesCount = 100;
            // 99 is accepted on the 100 cells; 100 is refused, and 99 stays.
            Assert.Equal(99, aBoard.MinesCount);
            aBoard.MinesCount = 0;
            aBoard.MinesCount = -1;
            Assert.Equal(0, aBoard.MinesCount);
        }

        [Fact]
        public void BoardOfOtherRowsAndColumnsIsLaidOutWithItsOverlaysCentred()
        {
            Canvas aPage = new Canvas();
            Minefield aBoard = new Minefield();
            aBoard.RowsCount = 4;
            aBoard.ColumnsCount = 12;
            aBoard.MinesCount = 5;
            aPage.Children.Add(aBoard);
            mHost.Load(aPage);

            // 360 = 12 columns × 30 px; 100 = 4 rows × 20 px plus another 20 px.
            Assert.Equal((360.0, 100.0), (aBoard.mRoot.Width, aBoard.mRoot.Height));
            // Position reads the element's own Canvas.Left and Top, so (330, 60) is 11 × 30 and 3
            // × 20 from its parent's corner.
            Assert.Equal((330.0, 60.0), Position(aBoard[3, 11]));
            // Row 4 is one past the last, and the indexer answers null.
            Assert.Null(aBoard[4, 11]);
            Assert.Equal((40.0, 20.0), Position(aBoard.mGameLost));
            Assert.Equal((40.0, 20.0), Position(aBoard.mGameWon));
        }

        [Fact]
        public void CellThatCannotBeAMineRefusesAndNeighboursCountFollowTheMines()
        {
            Cell((0, 0)).CanBeBomb = false;
            Cell((0, 0)).IsBomb = true;
            Assert.False(Cell((0, 0)).IsBomb);

            Cell((1, 1)).IsBomb = true;
            // A neighbour's count and text follow a mine that is set or taken away at once, with
            // no reveal; zero shows as empty text.
            Assert.Equal("1", Cell((0, 0)).mNumberField.Text);
            Cell((1, 1)).IsBomb = false;
            Assert.Equal(0, Cell((0, 0)).AdjacentMines);
            Assert.Equal("", Cell((0, 0)).mNumberField.Text);
        }

        [Fact]
        public void DelayerCallsItsPublicMethodOnceAfterItsDelay()
        {
            Counter aCounter = new Counter();
            // Count("x") is to run 2 s later on the host clock: not at 1.9 s, once at 2.1 s, and
            // never again.
            Delayer.Delay(aCounter, "Count", "x").With(2);

            mHost.Wait(1.9);
            Assert.Empty(aCounter.mCalls);
            mHost.Wait(0.2);
            Assert.Equal(new[] { "x" }, aCounter.mCalls);
            mHost.Wait(5);
            Assert.Single(aCounter.mCalls);
        }

        public class Counter
        {
            public List<string> mCalls = new List<string>();

            public void Count(string aValue)
            {
                mCalls.Add(aValue);
            }
        }

        private Minefield Board
        {
            // Page adds one Minefield as its only child.
            get { return (Minefield)mPage.Children[0]; }
        }

        private static IEnumerable<Place> Places
        {
            // The 100 places of the default board in row-major order, built afresh on each read.
            get { return from aRow in Enumerable.Range(0, 10) from aColumn in Enumerable.Range(0, 10) select (aRow, aColumn); }
        }

        private static IEnumerable<Place> Around(Place aPlace)
        {
            // Up to eight neighbours, fewer at the edges: (0, 0) has three.
            return Places.Where(aOther => aOther != aPlace && Math.Abs(aOther.Row - aPlace.Row) <= 1 && Math.Abs(aOther.Column - aPlace.Column) <= 1);
        }

        private MineButton Cell(Place aPlace)
        {
            return Board[aPlace.Row, aPlace.Column];
        }

        private bool IsMine(Place aPlace)
        {
            return Cell(aPlace).IsBomb;
        }

        private bool IsCovered(Place aPlace)
        {
            return Cell(aPlace).mCover.Visibility == Visibility.Visible;
        }

        private int MinesAround(Place aPlace)
        {
            return Around(aPlace).Count(IsMine);
        }

        /// <summary>
        /// The cells that a reveal of the place opens: it, and the neighbours of each opened cell
        /// that touches no mine.
        /// </summary>
        private HashSet<Place> OpenedBy(Place aStart)
        {
            HashSet<Place> aRegion = new HashSet<Place> { aStart };
            Queue<Place> aQueue = new Queue<Place>(aRegion);
            while (aQueue.Count > 0)
            {
                Place aPlace = aQueue.Dequeue();
                // Only a cell with no mine around passes the reveal on; a numbered cell joins the
                // region but stops there, and the HashSet keeps each place once.
                foreach (Place aNext in MinesAround(aPlace) == 0 ? Around(aPlace) : Enumerable.Empty<Place>())
                {
                    if (aRegion.Add(aNext))
                    {
                        aQueue.Enqueue(aNext);
                    }
                }
            }
            return aRegion;
        }

        private Place StartAndRevealAMine()
        {
            Click((5, 5));
            mHost.Wait(60);
            // The first mine in row-major order, which exists only after the first reveal has laid
            // the mines.
            Place aMine = Places.First(IsMine);
            Click(aMine);
            return aMine;
        }

        private void Click(Place aPlace)
        {
            // Place (2, 3) gives point (105, 70); each step is 30 px across a column and 20 px
            // down a row.
            mHost.Click(30 * aPlace.Column + 15, 20 * aPlace.Row + 30);
        }

        private void RightClick(Place aPlace)
        {
            mHost.CallScript("PageReference", "RightMouseButtonDown", 30 * aPlace.Column + 15, 20 * aPlace.Row + 30);
        }

        private static (double, double) Position(UIElement aElement)
        {
            return ((double)aElement.GetValue(Canvas.LeftProperty), (double)aElement.GetValue(Canvas.TopProperty));
        }
    }
}
