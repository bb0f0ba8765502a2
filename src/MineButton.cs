/*
 * Implements one cell of the minefield: it loads its visuals from embedded XAML, binds the named
 * parts with AutoFind and turns mouse input into flag toggles or reveals. Cells learn about each
 * other only through events. Each cell listens to its neighbours' IsBombChanged to keep its mine
 * count, and to their Revealed to open itself when an empty neighbour opens, which spreads reveals
 * across empty regions. Reveal raises Revealing before it tests IsBomb, so a handler can still
 * place bombs, and raises Revealed last. The static Minefield.GameOver event turns off mouse input
 * on every constructed cell.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.IO;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Minefield
{
    public class MineButton : AutoControl
    {
        [AutoFind]
        internal Storyboard mOverBoard;
        [AutoFind]
        internal Storyboard mOutBoard;
        [AutoFind]
        internal Storyboard mPressBoard;
        [AutoFind]
        internal Storyboard mReleaseBoard;

        [AutoFind]
        internal Storyboard mOpenBoard;

        [AutoFind]
        internal Storyboard mExplodeBoard;

        [AutoFind]
        internal TextBlock mNumberField;
        [AutoFind]
        internal Canvas mBomb;
        [AutoFind]
        internal Canvas mCover;
        [AutoFind]
        internal Canvas mFlag;

        Minefield _rootElement;

        protected bool mIsBomb;
        protected bool mIsFlagged;
        /// <summary>
        /// Number of neighbouring bombs, kept current by the neighbours' IsBombChanged events. It
        /// indexes mColors, so it stays within 0 to 8.
        /// </summary>
        protected int mAdjacentMines;
        protected Color[] mColors;
        /// <summary>
        /// Neighbours whose events this cell listens to. The list is emptied once the cell is
        /// revealed.
        /// </summary>
        protected List<MineButton> mNeightbours;
        /// <summary>
        /// Cleared by SecureRegion, so bomb placement skips this cell.
        /// </summary>
        protected bool mCanBeBomb;
        /// <summary>
        /// Set at the start of Reveal, so repeated or cascaded calls return at once.
        /// </summary>
        protected bool mIsRevealed;
        /// <summary>
        /// One generator for every cell, so delays drawn in one burst differ.
        /// </summary>
        protected static Random mRandom = new Random();
        


        public MineButton()
        {
            mIsBomb = false;
            mIsFlagged = false;
            mAdjacentMines = 0;
            mCanBeBomb = true;
            // The resource name must match the embedded XAML exactly. A null stream would make the
            // StreamReader constructor throw.
            Stream aStream = this.GetType().Assembly.GetManifestResourceStream("Minefield.MineButton.xaml");
            using (StreamReader aReader = new StreamReader(aStream))
            {
                mRoot = (Canvas)InitializeFromXaml(aReader.ReadToEnd());
            }

            // Must follow the XAML load, because AutoFind looks names up in mRoot. Every
            // storyboard and part used below comes from it.
            AutoFind();

            // Indexed by AdjacentMines, so 1 is blue and 3 is red. The colour for 0 never shows
            // because its text is blank.
            mColors = new Color[] 
            { 
                Colors.Black,
                Colors.Blue,
                Colors.Green,
                Colors.Red,
                Colors.Black,
                Colors.Brown,
                Colors.Cyan,
                Colors.Magenta,
                Colors.Orange
            };
         

            mRoot.Loaded += new RoutedEventHandler(mRoot_Loaded);
            mRoot.MouseEnter += new MouseEventHandler(mRoot_MouseEnter);
            mRoot.MouseLeave += new MouseEventHandler(mRoot_MouseLeave);
            mRoot.MouseLeftButtonDown += new MouseButtonEventHandler(mRoot_MouseLeftButtonDown);
            mRoot.MouseLeftButtonUp += new MouseButtonEventHandler(mRoot_MouseLeftButtonUp);

            mNeightbours = new List<MineButton>();

            mOpenBoard.Completed += new EventHandler(mOpenBoard_Completed);

            mExplodeBoard.Completed += new EventHandler(mExplodeBoard_Completed);

            // GameOver is static, so this cell stops reacting to the mouse when any game ends.
            Minefield.GameOver += new EventHandler<EventArgs>(Minefield_GameOver);

        }

        void Minefield_GameOver(object sender, EventArgs e)
        {
            UnsusbscribeMouseEvents();
        }

        void mExplodeBoard_Completed(object sender, EventArgs e)
        {
            mCover.Visibility = Visibility.Collapsed;
        }

        void mOpenBoard_Completed(object sender, EventArgs e)
        {
            mCover.Visibility = Visibility.Collapsed;
        }

        void mRoot_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            // Resumes the press storyboard from 0.5 s with AutoReverse on, reversing what
            // mouse-down started.
            mPressBoard.AutoReverse = true;
            mPressBoard.Seek(TimeSpan.FromSeconds(0.5));
            mPressBoard.Resume();
    
            // RootElement is assigned by Minefield.Generate. Holding Ctrl or Shift on the board
            // makes the click toggle the flag instead of revealing the cell.
            if (RootElement.IsKeyPressed)
            {
                IsFlagged = !IsFlagged;
            }
            else
                Reveal();
        }

        public Minefield RootElement
        {
            get
            {
                return _rootElement;
            }
            set
            {
                _rootElement = value;
            }
        }

        void mRoot_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            mPressBoard.AutoReverse = false;
            mPressBoard.Begin();
        }

        void mRoot_MouseLeave(object sender, EventArgs e)
        {
            mOverBoard.AutoReverse = true;
            mOverBoard.Seek(TimeSpan.FromSeconds(0.5));
            mOverBoard.Resume();
            // Leaving the cell also stops any unfinished press animation.
            mPressBoard.Stop();
        }

        void mRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            mOverBoard.AutoReverse = false;
            mOverBoard.Begin();
        }

        void mRoot_Loaded(object sender, EventArgs e)
        {
            // Pushes the current field values through the setters, so the bomb part and the number
            // text match any state set before the visuals loaded. Because the value is unchanged,
            // no IsBombChanged is raised.
            IsBomb = mIsBomb;
            AdjacentMines = mAdjacentMines;
            
        }

        void aNeighbour_Revealed(object sender, EventArgs e)
        {
            MineButton aButton = sender as MineButton;
            // Only an empty neighbour spreads the reveal. The random 0.2 to 0.6 s delay staggers
            // the cascade. Reveal's guard makes it harmless when several empty neighbours schedule
            // the same cell.
            if (aButton.IsEmpty)
            {
                double aTime = mRandom.NextDouble() * 0.4;
                Delayer.Delay(this, "Reveal").With(0.2 + aTime);
            }
        }

        void aNeighbour_IsBombChanged(object sender, EventArgs e)
        {
            MineButton aButton = sender as MineButton;
            // A neighbour that becomes a bomb adds one and one that stops being a bomb subtracts
            // one. For example, 2 becomes 3 and the text turns red.
            AdjacentMines += aButton.IsBomb ? 1 : -1;
        }

        public event EventHandler<EventArgs> Revealing;
        public event EventHandler<EventArgs> Revealed;
        public event EventHandler<EventArgs> IsBombChanged;
        public event EventHandler<EventArgs> IsFlaggedChanged;

        public void Reveal()
        { 
            if (mIsRevealed)
                return;
            mIsRevealed = true;
            // Clearing the flag first hands it back to Minefield's flag counter, and for a bomb
            // also adds the bomb back to the mine counter.
            IsFlagged = false;
            // Raised before the IsBomb test. Minefield handles the first reveal here by securing
            // this region and placing bombs, so the first cell opened is never a bomb.
            if(Revealing != null)
                Revealing(this, EventArgs.Empty);
            if (IsBomb)
            {
                mExplodeBoard.Begin();
            }
            else
            {
                mOpenBoard.Begin();
            }
            // After the neighbour subscriptions are dropped, later bomb changes or reveals next
            // door no longer reach this cell.
            RemoveNeignbours();
            UnsusbscribeMouseEvents();
            // Raised last. Neighbours use it to cascade, and Minefield uses it to end the game on
            // a bomb.
            if (Revealed != null)
                Revealed(this, EventArgs.Empty);
            
        }

        protected void UnsusbscribeMouseEvents()
        {
            // Removing a freshly created delegate works because delegates compare equal by target
            // and method.
            mRoot.MouseLeftButtonDown -= new MouseButtonEventHandler(mRoot_MouseLeftButtonDown);
            mRoot.MouseLeftButtonUp -= new MouseButtonEventHandler(mRoot_MouseLeftButtonUp);
            mRoot.MouseEnter -= new MouseEventHandler(mRoot_MouseEnter);
            mRoot.MouseLeave -= new MouseEventHandler(mRoot_MouseLeave);
        }
        
  
        public void AddNeighbour(MineButton aNeighbour)
        {
            // Null, which is passed for positions beyond the grid edge, is skipped. A corner cell
            // therefore gets 3 neighbours, an edge cell 5 and an interior cell 8.
            if (aNeighbour != null)
            {
                mNeightbours.Add(aNeighbour);
                aNeighbour.Revealed += new EventHandler<EventArgs>(aNeighbour_Revealed);
                aNeighbour.IsBombChanged += new EventHandler<EventArgs>(aNeighbour_IsBombChanged);
            }         
        }
        public void AddNeighbours(params MineButton[] aNeighbours)
        {
            foreach (MineButton aButton in aNeighbours)
            {
                AddNeighbour(aButton);
            }
             
        }
        protected void RemoveNeignbours()
        {
            foreach (MineButton aButton in mNeightbours)
            {
                aButton.Revealed -= new EventHandler<EventArgs>(aNeighbour_Revealed);
                aButton.IsBombChanged -= new EventHandler<EventArgs>(aNeighbour_IsBombChanged);
            }
            mNeightbours.Clear();
        }

        /// <summary>
        /// Marks this cell and its up to eight neighbours as unable to hold a bomb. When this runs
        /// before GenerateBombs, as Minefield does it, the whole block stays clear and this cell
        /// opens as empty.
        /// </summary>
        public void SecureRegion()
        {
            CanBeBomb = false;
            foreach (MineButton aButton in mNeightbours)
            {
                aButton.CanBeBomb = false;
            }
            
        }

        public int AdjacentMines
        {
            get { return mAdjacentMines; }
            set
            {
                // Values of 9 or more are ignored, and 0 shows blank text.
                if (value < 9)
                {
                    mAdjacentMines = value;
                    mNumberField.Text = value == 0 ? "" : value.ToString();
                    mNumberField.Foreground = new SolidColorBrush(mColors[value]);
                }
            }
        }

        public bool IsBomb
        {
            get { return mIsBomb; }
            set 
            {
                // A cell barred by SecureRegion silently refuses to become a bomb. Visibility is
                // always refreshed, but the event fires only on a real change, so neighbour counts
                // move by exactly one per change.
                if(value && !mCanBeBomb) return;
                mBomb.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                if (mIsBomb != value)
                {
                    mIsBomb = value;
                    if (IsBombChanged != null)
                        IsBombChanged(this, EventArgs.Empty);
                }
            }
        }

        public bool IsFlagged
        {
            get { return mIsFlagged; }
            set 
            {
                // The event fires only on a real change, which keeps Minefield's flag and mine
                // counters in step.
                mFlag.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                if (mIsFlagged != value)
                {
                    mIsFlagged = value;
                    if (IsFlaggedChanged != null)
                        IsFlaggedChanged(this, EventArgs.Empty);
                }
            }
        }

        public bool CanBeBomb
        {
            get { return mCanBeBomb; }
            set{mCanBeBomb = value;}
        }


        /// <summary>
        /// Size of the loaded XAML root. Minefield multiplies it by the row and column index to
        /// place each cell.
        /// </summary>
        public virtual double Height
        {
            get { return mRoot.Height; }
        }

        public virtual double Width
        {
            get { return mRoot.Width; }
        }

        public bool IsEmpty
        {
            // A cell with no bomb in it and none next to it. Revealing one opens all its
            // neighbours.
            get { return !this.IsBomb && this.AdjacentMines == 0; }
        }
    }
}
