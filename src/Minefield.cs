/*
 * Runs one game on a grid of MineButton cells. On Loaded it binds the named parts, wires the end
 * banners to start over and calls Generate, which builds the cells and links each one to its
 * neighbours. Bombs are placed only on the first reveal, away from the clicked cell, and that
 * reveal also starts the seconds timer. Flag changes adjust FlagsCount and MinesCount, the latter
 * counting bombs not yet flagged. When both counters reach zero, or when a bomb is revealed,
 * EndGame runs after 2 s and shows the won or lost banner.
 */
using System;

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.IO;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows.Browser;

namespace Minefield
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple= false)]
    public class MouseThroughAttribute : System.Attribute 
    {
        public MouseThroughAttribute() { }
    }

    public class Minefield : AutoControl
    {
        #region Events

        /// <summary>
        /// Static, so every cell of every board subscribes to it. It is raised with a null sender.
        /// </summary>
        public static event EventHandler<EventArgs> GameOver;
        public static void OnGameOver()
        { 
            if(GameOver != null)
                GameOver(null,EventArgs.Empty);
        }

        #endregion 

        #region AutoFinds

        [AutoFind]
        internal Canvas mBoard;
        [AutoFind]
        internal Canvas mGlass;
        [AutoFind]
        internal TextBlock mFlagsCountField;
        [AutoFind]
        internal TextBlock mSecondsCountField;
        [AutoFind]
        internal Canvas mGameLost;
        [AutoFind]
        internal Storyboard mGameLostBoard;
        [AutoFind]
        internal Canvas mGameWon;
        [AutoFind]
        internal Storyboard mGameWonBoard;
        #endregion

        #region Fields

        /// <summary>
        /// Mine count that each Generate restores. It is taken from MinesCount when the root loads.
        /// </summary>
        private int mDifficulty;
        
        private bool mIsKeyPressed;
        /// <summary>
        /// During play this holds the bombs not yet flagged, and it drops by one when a bomb is
        /// flagged.
        /// </summary>
        protected int mMinesCount;
        /// <summary>
        /// Flags still available, shown in mFlagsCountField. Each game starts with it equal to the
        /// mine count.
        /// </summary>
        protected int mFlagsCount;
        protected int mMinesLeft;
        protected int mRows;
        protected int mColumns;
        

        protected List<MineButton> mButtonList;
        protected MineButton[,] mButtonMatrix;

        protected int mSecondsCount;
        protected int mZIndexCounter;
        
        
        /// <summary>
        /// True until the first reveal on the current board, which triggers bomb placement.
        /// </summary>
        protected bool mFirstClick;

        protected DispatcherTimer mTimer;

        #endregion

        public Minefield()
        {
            mDifficulty = 10;
            mMinesCount = 10;
            mFlagsCount = 10;
            mMinesLeft = 10;
            
            mRows = 10;
            mColumns = 10;

            mSecondsCount = 0;
            mZIndexCounter = 1;
  
            mFirstClick = true;

            Stream aStream = this.GetType().Assembly.GetManifestResourceStream("Minefield.Minefield.xaml");
            using (StreamReader aReader = new StreamReader(aStream))
            {
                mRoot = (Canvas)InitializeFromXaml(aReader.ReadToEnd());
            }

            mTimer = new DispatcherTimer();
            mTimer.Interval = TimeSpan.FromMilliseconds(1000);


            mRoot.Loaded += new RoutedEventHandler(mRoot_Loaded);
            mTimer.Tick += new EventHandler(mTimer_Tick);

            // Lets the control take focus, so that KeyDown and KeyUp reach it.
            IsTabStop = true;
            base.KeyDown += new System.Windows.Input.KeyEventHandler(Minefield_KeyDown);
            base.KeyUp += new System.Windows.Input.KeyEventHandler(Minefield_KeyUp);

            // Exposes this object to page script under the name PageReference, so the page can
            // call RightMouseButtonDown.
            System.Windows.Browser.HtmlPage.RegisterScriptableObject("PageReference", this);
          
        }

        [ScriptableMember]
        public void RightMouseButtonDown(int x,int y)
        {
            // Hit-tests each cell at (x, y) and toggles the flag on the first cell whose hit list
            // includes its mBack element. The method returns there, so at most one cell changes.
            for (int i = 0; i < mBoard.Children.Count; i++)
            {
                var button = mBoard.Children[i] as MineButton;

                var back = button.mRoot.FindName("mBack") as Canvas;

                var list = button.HitTest(new Point(x,y));
                if (list.Contains(back))
                {
                    System.Diagnostics.Debug.WriteLine("Vleznahme");
                    button.IsFlagged = !button.IsFlagged;
                    return;
                }
                
            }
        }

        void Minefield_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Ctrl or Shift sets the modifier, but any key release clears it.
            if (e.Key == System.Windows.Input.Key.Ctrl || e.Key == System.Windows.Input.Key.Shift )
            {
                IsKeyPressed = true;
            }
        }

        void Minefield_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            IsKeyPressed = false;
        }

     

     
        public void StartGame()
        {
            mSecondsCountField.Text = "0";
            mSecondsCount = 0;
            // Resets the flag counter to the mine count, for example 10 flags for 10 mines.
            FlagsCount = MinesCount;
            mTimer.Start();
            mMinesLeft = mMinesCount;
            
        }

        public void EndGame()
        {
            OnGameOver();
            // A revealed bomb loses its flag first, so MinesCount is at least 1 and the game is
            // lost. The won path is reached when flagging brings MinesCount to 0.
            if (MinesCount != 0)
            {
                mGameLost.Visibility = Visibility.Visible;
                mGameLostBoard.Begin();
            }
            else
            {
                mGameWon.Visibility = Visibility.Visible;
                mGameWonBoard.Begin();
            }
            mTimer.Stop();
        }



        public void Generate()
        {
            // Restores the mine count, which flagging lowered during the last game.
            MinesCount = this.mDifficulty;
            mGameWon.Visibility = Visibility.Collapsed;
            mGameLost.Visibility = Visibility.Collapsed;
            mFirstClick = true;
            mButtonList = new List<MineButton>(mRows * mColumns);
            mButtonMatrix = new MineButton[mRows, mColumns];
            mBoard.Children.Clear();
            // All cells are created first, because the neighbour pass below looks up cells in
            // every direction.
            for (int row = 0; row < mRows;row++ )
            {

                for (int col = 0; col < mColumns; col++)
                {
                   
                    MineButton aButton = new MineButton();
                    mBoard.Children.Add(aButton);
                    aButton.SetValue(Canvas.TopProperty, aButton.Height * row);
                    aButton.SetValue(Canvas.LeftProperty, aButton.Width * col);
                    aButton.Revealed += new EventHandler<EventArgs>(but_Revealed);
                    aButton.Revealing += new EventHandler<EventArgs>(but_Revealing);
                    aButton.IsFlaggedChanged += new EventHandler<EventArgs>(but_IsFlaggedChanged);
                    aButton.RootElement = this;
                    mButtonMatrix[row,col] = aButton;
                    mButtonList.Add(aButton);
                }
            }

            for (int row = 0; row < mRows; row++)
            {
                for (int col = 0; col < mColumns; col++)
                {
                    // Positions outside the grid come back null from the indexer and are skipped.
                    this[row, col].AddNeighbours(this[row - 1, col - 1], this[row - 1, col], this[row - 1, col + 1]);
                    this[row, col].AddNeighbours(this[row, col - 1], this[row, col + 1]);
                    this[row, col].AddNeighbours(this[row + 1, col - 1], this[row + 1, col], this[row + 1, col + 1]);
                }
            }
            UpdateLayout();

        }

        protected void UpdateLayout()
        {
 
            // Sizes come from cell [0,0], which exists because the row and column counts stay
            // positive. For example, 10 columns of 20-wide cells give a width of 200, and a
            // 100-wide banner is then placed at left 50.
            mRoot.Width = mColumns * this[0, 0].Width;
            mRoot.Height = mRows * this[0, 0].Height + (double)mBoard.GetValue(Canvas.TopProperty);

            mGameLost.SetValue(Canvas.LeftProperty, (mRoot.Width - mGameLost.Width)/2);
            mGameLost.SetValue(Canvas.TopProperty, (mRoot.Height - mGameLost.Height)/2);

            mGameWon.SetValue(Canvas.LeftProperty, (mRoot.Width - mGameWon.Width) / 2);
            mGameWon.SetValue(Canvas.TopProperty, (mRoot.Height - mGameWon.Height) / 2);
        }

        void but_IsFlaggedChanged(object sender, EventArgs e)
        {
            MineButton aButton = sender as MineButton;
            // A flag always uses up one flag, but it lowers MinesCount only on a real bomb. With
            // 10 mines, flagging a bomb gives 9 and 9, and then flagging a safe cell gives 8 and
            // 9. The win test below then fails until that wrong flag is removed.
            if (aButton.IsFlagged)
            {
                FlagsCount -= 1;
                if (aButton.IsBomb)
                {
                    MinesCount -= 1;
                }
            }
            else
            {
                FlagsCount += 1;
                if (aButton.IsBomb)
                {
                    MinesCount += 1;
                }
            }
            // Won once every mine is flagged and no other cell is.
            if (MinesCount == 0 && FlagsCount == 0)
            {
                Delayer.Delay(this, "EndGame").With(2);
            }
            
        }

        void but_Revealing(object sender, EventArgs e)
        {
            // Runs once per board. It executes inside Reveal before the IsBomb test, and the
            // clicked region is secured before bombs are placed, so the first cell opened is safe.
            // Every cell then drops this handler, so later reveals skip it.
            if (mFirstClick)
            {
                mFirstClick = false;
                MineButton aButton = sender as MineButton;
                aButton.SecureRegion();
                GenerateBombs();
                StartGame();
                foreach (MineButton aNBut in mButtonList)
                {
                    aNBut.Revealing -= new EventHandler<EventArgs>(but_Revealing);
                }
            }
        }

        /// <summary>
        /// Picks random cells until mMinesCount of them are bombs, retrying any pick that is
        /// already a bomb or was secured. Each new bomb raises IsBombChanged, which raises its
        /// neighbours' counts.
        /// </summary>
        protected void GenerateBombs()
        {
            Random aRandom = new Random();
            for (int i = 0; i < mMinesCount; i++)
            {
                int index = aRandom.Next(mButtonList.Count);
                if (mButtonList[index].IsBomb || !mButtonList[index].CanBeBomb)
                {
                    i--;
                    continue;
                }
                mButtonList[index].IsBomb = true;
            }
        }

        void mGameWon_MouseLeftButtonUp(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Generate();
        }

        void mGameLost_MouseLeftButtonUp(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Generate();
        }

    
        void mRoot_Loaded(object sender, EventArgs e)
        {
            // Captures MinesCount as it was set before loading, so each Generate restarts with
            // that value.
            mDifficulty = this.MinesCount;
            // Named parts are bound only here, so they are null until Loaded. FlagsCount checks
            // for that.
            AutoFind();
            mGameLost.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(mGameLost_MouseLeftButtonUp);
            mGameWon.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(mGameWon_MouseLeftButtonUp);
            Generate();
        }

        void mTimer_Tick(object sender, EventArgs e)
        {
            mSecondsCount++;
            mSecondsCountField.Text = mSecondsCount.ToString();
            
        }

        void but_Revealed(object sender, EventArgs e)
        {
            MineButton aButton = sender as MineButton;
            mZIndexCounter++;
            // Only a revealed bomb ends the game here. Cascades never reach a bomb, because a cell
            // counts as empty only when none of its neighbours is a bomb.
            if (aButton.IsBomb)
            {
                Delayer.Delay(this, "EndGame").With(2);
            }
        }

        public int ColumnsCount
        {
            get { return mColumns; }
            set 
            {
                
                // Non-positive values are ignored, and a change takes effect at the next Generate.
                if(value > 0)
                mColumns = value; 
            }
        }
        public int RowsCount
        {
            get { return mRows; }
            set 
            {
                if(value > 0)
                mRows = value; 
            }
        }

        public int MinesCount
        {
            get { return mMinesCount; }
            set 
            {
                
                // The value must be below the cell count, for example 0 to 99 on a 10×10 board,
                // and out-of-range values are ignored. Play also lowers it as bombs are flagged.
                if(value >= 0 && value < this.mColumns * this.mRows)
                    mMinesCount = value; 
            }
        }

        protected int FlagsCount
        {
            get { return mFlagsCount; }
            set
            {
            
                mFlagsCount = value;
                // Updates the text only once AutoFind has bound the field.
                if(mFlagsCountField != null)
                    mFlagsCountField.Text = mFlagsCount.ToString();
            }
        }

        public MineButton this[int aRow, int aCol]
        {
            get 
            {
                // Returns null outside the grid, which the neighbour wiring relies on at the
                // edges.
                if (aRow < 0 || aCol < 0 || aRow >= mRows || aCol >= mColumns)
                    return null;

                return mButtonMatrix[aRow,aCol];

            }
        }

        /// <summary>
        /// Read by each cell on mouse-up to choose between flagging and revealing.
        /// </summary>
        public bool IsKeyPressed
        {
            get { return mIsKeyPressed; }
            set { mIsKeyPressed = value; }
        }

    }
}
