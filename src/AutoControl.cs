/*
 * Fills a control's marked fields from its loaded visual tree. A subclass first assigns mRoot,
 * usually from parsed XAML, and then calls AutoFind. AutoFind scans every instance and static
 * field of the runtime type, public or not. Each field carrying AutoFindAttribute is set to the
 * element in mRoot registered under the field's own name.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Windows.Media.Animation;

namespace Minefield
{
    [AttributeUsage(AttributeTargets.Field,AllowMultiple=false)]
    public class AutoFindAttribute : System.Attribute
    {
        protected string mName;

        public AutoFindAttribute() 
        {
        }
        public AutoFindAttribute(string aName)
        {
            mName = aName;
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }
    }

    public class AutoControl : Control
    {
        public Canvas mRoot;

        public AutoControl()
        {
         
        }

        public void AutoFind()
        {
          
            // Any exception, such as mRoot still being null, is only written to debug output. It
            // ends the loop, so fields after the failing one stay unassigned.
            try
            {
                FieldInfo[] aFields = this.GetType().GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (System.Reflection.FieldInfo aField in aFields)
                {
                    object[] aAttributes = aField.GetCustomAttributes(typeof(AutoFindAttribute), true);
                    if (aAttributes.Length > 0)
                    {
                        aField.SetValue(this, mRoot.FindName(aField.Name), BindingFlags.NonPublic, null, null);
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
            }
        }   

   
  
    }
}
