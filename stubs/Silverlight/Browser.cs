// Stand-in for the Silverlight 1.1 plug-in's System.Windows.Browser types: the objects that page
// script may call, which BrowserHost.CallScript reaches.
using System;
using System.Collections.Generic;

namespace System.Windows.Browser
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ScriptableMemberAttribute : Attribute
    {
    }

    public static class HtmlPage
    {
        internal static Dictionary<string, object> mScriptableObjects = new Dictionary<string, object>();

        public static void RegisterScriptableObject(string aName, object aObject)
        {
            mScriptableObjects[aName] = aObject;
        }
    }
}
