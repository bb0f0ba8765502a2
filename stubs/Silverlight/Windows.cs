// Stand-in for the Silverlight 1.1 plug-in's System.Windows types: the element tree, its
// properties, loading, and hit testing by box. It draws nothing; BrowserHost prints a text picture.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public struct Point
    {
        public double X;
        public double Y;

        public Point(double aX, double aY)
        {
            X = aX;
            Y = aY;
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class DependencyProperty
    {
        internal object mDefaultValue;

        internal DependencyProperty(object aDefaultValue)
        {
            mDefaultValue = aDefaultValue;
        }
    }

    public class DependencyObject
    {
        private Dictionary<DependencyProperty, object> mValues = new Dictionary<DependencyProperty, object>();

        /// <summary>
        /// A property that was never set answers its default.
        /// </summary>
        public object GetValue(DependencyProperty aProperty)
        {
            object aValue;
            return mValues.TryGetValue(aProperty, out aValue) ? aValue : aProperty.mDefaultValue;
        }

        public void SetValue(DependencyProperty aProperty, object aValue)
        {
            mValues[aProperty] = aValue;
        }
    }

    public class UIElement : DependencyObject
    {
        internal List<UIElement> mChildren = new List<UIElement>();
        private bool mIsLoaded;

        public Visibility Visibility { get; set; }
        public UIElement Parent { get; private set; }

        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;

        /// <summary>
        /// Every element of this subtree, itself included, whose box holds the point, topmost
        /// first. Collapsed subtrees are left out.
        /// </summary>
        public List<UIElement> HitTest(Point aPoint)
        {
            List<UIElement> aHits = new List<UIElement>();
            foreach (UIElement aElement in Shown())
            {
                FrameworkElement aFramed = aElement as FrameworkElement;
                Point aOrigin = aElement.Origin;
                if (aFramed != null && aPoint.X >= aOrigin.X && aPoint.X < aOrigin.X + aFramed.Width
                    && aPoint.Y >= aOrigin.Y && aPoint.Y < aOrigin.Y + aFramed.Height)
                {
                    aHits.Insert(0, aElement);
                }
            }
            return aHits;
        }

        /// <summary>
        /// This element and its subtree in tree order, later elements lying over earlier ones.
        /// Collapsed subtrees are left out.
        /// </summary>
        internal IEnumerable<UIElement> Shown()
        {
            if (Visibility == Visibility.Collapsed)
            {
                yield break;
            }
            yield return this;
            foreach (UIElement aChild in mChildren)
            {
                foreach (UIElement aElement in aChild.Shown())
                {
                    yield return aElement;
                }
            }
        }

        /// <summary>
        /// The sum of Canvas.Left and Canvas.Top over this element and its ancestors.
        /// </summary>
        internal Point Origin
        {
            get
            {
                Point aOrigin = Parent == null ? new Point() : Parent.Origin;
                return new Point(aOrigin.X + (double)GetValue(Canvas.LeftProperty), aOrigin.Y + (double)GetValue(Canvas.TopProperty));
            }
        }

        internal void AddChild(UIElement aChild)
        {
            aChild.Parent = this;
            mChildren.Add(aChild);
            if (mIsLoaded)
            {
                aChild.Load();
            }
        }

        internal void ClearChildren()
        {
            foreach (UIElement aChild in mChildren)
            {
                aChild.Parent = null;
            }
            mChildren.Clear();
        }

        /// <summary>
        /// Raises Loaded once on each element of the subtree that has not had it, parents before
        /// children, so children added by a Loaded handler get theirs too.
        /// </summary>
        internal void Load()
        {
            if (mIsLoaded)
            {
                return;
            }
            mIsLoaded = true;
            FrameworkElement aFramed = this as FrameworkElement;
            if (aFramed != null)
            {
                aFramed.RaiseLoaded();
            }
            foreach (UIElement aChild in mChildren.ToArray())
            {
                aChild.Load();
            }
        }

        internal void RaiseMouseMove(bool aIsEnter)
        {
            (aIsEnter ? MouseEnter : MouseLeave)?.Invoke(this, new MouseEventArgs());
        }

        internal void RaiseMouseButton(bool aIsDown)
        {
            (aIsDown ? MouseLeftButtonDown : MouseLeftButtonUp)?.Invoke(this, new MouseButtonEventArgs());
        }

        internal void RaiseKey(Key aKey, bool aIsDown)
        {
            (aIsDown ? KeyDown : KeyUp)?.Invoke(this, new KeyEventArgs(aKey));
        }
    }

    public class FrameworkElement : UIElement
    {
        /// <summary>
        /// The names of the XAML that built this element; each XAML load has its own.
        /// </summary>
        internal Dictionary<string, object> mNameScope;

        public double Width { get; set; }
        public double Height { get; set; }

        public event RoutedEventHandler Loaded;

        public object FindName(string aName)
        {
            object aFound = null;
            if (mNameScope != null)
            {
                mNameScope.TryGetValue(aName, out aFound);
            }
            return aFound;
        }

        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }
    }
}
