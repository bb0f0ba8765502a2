// Stand-in for the browser's side of the Silverlight 1.1 plug-in, shared by the example host in
// stubs/Browser and the tests: it loads a page, delivers the mouse, keys and page script, advances
// the plug-in's clock and prints a text picture in place of drawing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Silverlight
{
    public class BrowserHost
    {
        private UIElement mPage;
        private UIElement mFocus;
        private List<UIElement> mHovered = new List<UIElement>();

        /// <summary>
        /// A new browser starts the plug-in's clock afresh, with nothing pending on it.
        /// </summary>
        public BrowserHost()
        {
            Clock.Reset();
        }

        public void Load(UIElement aPage)
        {
            mPage = aPage;
            aPage.Load();
        }

        /// <summary>
        /// Moves the mouse to the point, then presses and releases the left button there. Each
        /// event goes to the topmost element hit and then to its ancestors; the press gives the
        /// focus to the nearest control in that chain that is a tab stop.
        /// </summary>
        public void Click(double aX, double aY)
        {
            List<UIElement> aChain = ChainAt(aX, aY);
            foreach (UIElement aElement in mHovered.Except(aChain))
            {
                aElement.RaiseMouseMove(false);
            }
            foreach (UIElement aElement in aChain.Except(mHovered))
            {
                aElement.RaiseMouseMove(true);
            }
            mHovered = aChain;
            mFocus = aChain.OfType<Control>().FirstOrDefault(aControl => aControl.IsTabStop);
            foreach (UIElement aElement in aChain)
            {
                aElement.RaiseMouseButton(true);
            }
            foreach (UIElement aElement in aChain)
            {
                aElement.RaiseMouseButton(false);
            }
        }

        public void PressKey(Key aKey)
        {
            SendKey(aKey, true);
        }

        public void ReleaseKey(Key aKey)
        {
            SendKey(aKey, false);
        }

        /// <summary>
        /// Page script: calls a method of an object registered with HtmlPage, only if the method
        /// is a ScriptableMember. The arguments are converted to the method's parameter types.
        /// </summary>
        public object CallScript(string aObjectName, string aMethodName, params object[] aArguments)
        {
            object aTarget = HtmlPage.mScriptableObjects[aObjectName];
            MethodInfo aMethod = aTarget.GetType().GetMethod(aMethodName);
            if (aMethod == null || !aMethod.IsDefined(typeof(ScriptableMemberAttribute), true))
            {
                throw new MissingMethodException(aObjectName, aMethodName);
            }
            ParameterInfo[] aParameters = aMethod.GetParameters();
            object[] aValues = new object[aParameters.Length];
            for (int i = 0; i < aValues.Length; i++)
            {
                aValues[i] = Convert.ChangeType(aArguments[i], aParameters[i].ParameterType, CultureInfo.InvariantCulture);
            }
            return aMethod.Invoke(aTarget, aValues);
        }

        /// <summary>
        /// Advances the clock: timers and storyboards that fall due meanwhile run in time order.
        /// </summary>
        public void Wait(double aSeconds)
        {
            Clock.Advance(TimeSpan.FromSeconds(aSeconds));
        }

        /// <summary>
        /// One character for each 10 px across and 20 px down, painted in tree order: a Canvas
        /// with a Background fills its box with '#' where dark and '.' where light, and a
        /// TextBlock writes its Text at its place.
        /// </summary>
        public string Draw()
        {
            Dictionary<(int Row, int Column), char> aCells = new Dictionary<(int Row, int Column), char>();
            foreach (UIElement aElement in mPage.Shown())
            {
                Point aOrigin = aElement.Origin;
                int aRow = (int)(aOrigin.Y / 20);
                int aColumn = (int)(aOrigin.X / 10);
                if (aElement is TextBlock aText)
                {
                    for (int i = 0; i < aText.Text.Length; i++)
                    {
                        aCells[(aRow, aColumn + i)] = aText.Text[i];
                    }
                }
                else if (aElement is Canvas aCanvas && aCanvas.Background is SolidColorBrush aBrush)
                {
                    char aFill = aBrush.Color.R + aBrush.Color.G + aBrush.Color.B <= 3 * 128 ? '#' : '.';
                    for (int aY = aRow; aY < Math.Ceiling((aOrigin.Y + aCanvas.Height) / 20); aY++)
                    {
                        for (int aX = aColumn; aX < Math.Ceiling((aOrigin.X + aCanvas.Width) / 10); aX++)
                        {
                            aCells[(aY, aX)] = aFill;
                        }
                    }
                }
            }
            StringBuilder aPicture = new StringBuilder();
            int aWidth = aCells.Keys.Select(aCell => aCell.Column + 1).DefaultIfEmpty().Max();
            int aHeight = aCells.Keys.Select(aCell => aCell.Row + 1).DefaultIfEmpty().Max();
            for (int aY = 0; aY < aHeight; aY++)
            {
                char[] aLine = new char[aWidth];
                for (int aX = 0; aX < aWidth; aX++)
                {
                    aLine[aX] = aCells.TryGetValue((aY, aX), out char aCharacter) ? aCharacter : ' ';
                }
                aPicture.AppendLine(new string(aLine).TrimEnd());
            }
            return aPicture.ToString();
        }

        /// <summary>
        /// The topmost element that the page's HitTest returns at the point, then its ancestors.
        /// </summary>
        private List<UIElement> ChainAt(double aX, double aY)
        {
            List<UIElement> aChain = new List<UIElement>();
            for (UIElement aElement = mPage.HitTest(new Point(aX, aY)).FirstOrDefault(); aElement != null; aElement = aElement.Parent)
            {
                aChain.Add(aElement);
            }
            return aChain;
        }

        /// <summary>
        /// A key goes to the focused element and then to its ancestors.
        /// </summary>
        private void SendKey(Key aKey, bool aIsDown)
        {
            for (UIElement aElement = mFocus; aElement != null; aElement = aElement.Parent)
            {
                aElement.RaiseKey(aKey, aIsDown);
            }
        }
    }
}
