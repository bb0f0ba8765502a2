// Stand-in for the Silverlight 1.1 plug-in's System.Windows.Controls types: controls that load
// their own XAML, canvases and text blocks. It draws nothing; BrowserHost prints a text picture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    /// <summary>
    /// Builds only Canvas, TextBlock and Storyboard tags and throws NotSupportedException for any
    /// other, where Silverlight parses its whole XAML vocabulary; a Brush attribute is read only as
    /// a Colors property name, so a hex colour such as #FF0000, which Silverlight accepts, fails
    /// here.
    /// </summary>
    public class Control : FrameworkElement
    {
        private static XName mXamlName = XName.Get("Name", "http://schemas.microsoft.com/winfx/2006/xaml");

        public bool IsTabStop { get; set; }

        /// <summary>
        /// Builds the XAML, makes its root this control's one visual child and returns that root.
        /// Its x:Names go to a name scope of this load's own.
        /// </summary>
        protected FrameworkElement InitializeFromXaml(string aXaml)
        {
            FrameworkElement aRoot = (FrameworkElement)Build(XElement.Parse(aXaml), new Dictionary<string, object>());
            AddChild(aRoot);
            return aRoot;
        }

        /// <summary>
        /// Builds the element that the tag names, with its attributes, its resources and its
        /// children.
        /// </summary>
        private static object Build(XElement aXml, Dictionary<string, object> aScope)
        {
            object aObject;
            switch (aXml.Name.LocalName)
            {
                case "Canvas":
                    aObject = new Canvas();
                    break;
                case "TextBlock":
                    aObject = new TextBlock();
                    break;
                case "Storyboard":
                    aObject = new Storyboard();
                    break;
                default:
                    throw new NotSupportedException("XAML element " + aXml.Name.LocalName);
            }
            if (aObject is FrameworkElement aElement)
            {
                aElement.mNameScope = aScope;
            }
            foreach (XAttribute aAttribute in aXml.Attributes())
            {
                string aName = aAttribute.Name.LocalName;
                if (aAttribute.Name == mXamlName)
                {
                    aScope[aAttribute.Value] = aObject;
                }
                else if (aName == "Canvas.Left" || aName == "Canvas.Top")
                {
                    ((UIElement)aObject).SetValue(aName == "Canvas.Left" ? Canvas.LeftProperty : Canvas.TopProperty, ParseValue(aAttribute.Value, typeof(double)));
                }
                else if (!aAttribute.IsNamespaceDeclaration)
                {
                    PropertyInfo aProperty = aObject.GetType().GetProperty(aName);
                    aProperty.SetValue(aObject, ParseValue(aAttribute.Value, aProperty.PropertyType));
                }
            }
            foreach (XElement aChild in aXml.Elements())
            {
                // Resources are built only so their x:Names enter the scope; unlike Silverlight,
                // no Resources collection keeps them.
                if (aChild.Name.LocalName == "Canvas.Resources")
                {
                    foreach (XElement aResource in aChild.Elements())
                    {
                        Build(aResource, aScope);
                    }
                }
                else
                {
                    ((Canvas)aObject).Children.Add((UIElement)Build(aChild, aScope));
                }
            }
            return aObject;
        }

        private static object ParseValue(string aText, Type aType)
        {
            if (aType == typeof(double))
            {
                return double.Parse(aText, CultureInfo.InvariantCulture);
            }
            if (aType == typeof(TimeSpan))
            {
                return TimeSpan.Parse(aText, CultureInfo.InvariantCulture);
            }
            if (aType == typeof(Visibility))
            {
                return Enum.Parse<Visibility>(aText);
            }
            if (aType == typeof(Brush))
            {
                return new SolidColorBrush((Color)typeof(Colors).GetProperty(aText).GetValue(null));
            }
            return aText;
        }
    }

    public class UIElementCollection
    {
        private UIElement mOwner;

        internal UIElementCollection(UIElement aOwner)
        {
            mOwner = aOwner;
        }

        public int Count
        {
            get { return mOwner.mChildren.Count; }
        }

        public UIElement this[int aIndex]
        {
            get { return mOwner.mChildren[aIndex]; }
        }

        /// <summary>
        /// A child added to a loaded element is loaded at once.
        /// </summary>
        public void Add(UIElement aChild)
        {
            // Silverlight throws when the child already has a parent; this stub makes no such
            // check.
            mOwner.AddChild(aChild);
        }

        public void Clear()
        {
            mOwner.ClearChildren();
        }
    }

    public class Canvas : FrameworkElement
    {
        public static readonly DependencyProperty LeftProperty = new DependencyProperty(0.0);
        public static readonly DependencyProperty TopProperty = new DependencyProperty(0.0);

        public Canvas()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        public TextBlock()
        {
            Text = "";
        }

        public string Text { get; set; }
        public Brush Foreground { get; set; }
    }
}
