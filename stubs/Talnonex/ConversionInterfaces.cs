// Stand-in for the host's Talnonex.ConversionInterfaces library: what an import plug-in derives from.
using System;
using System.Windows.Forms;
using Talnonex.ConversionUtility.DataTypes;

namespace Talnonex.ConversionInterfaces
{
    /// <summary>Marks a public class that the host creates as an import plug-in.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class IsImportPlugin : Attribute
    {
    }

    public abstract class ImportPluginWrapper
    {
        protected ImportPluginWrapper(string converterName, int index)
        {
        }

        public PluginType PluginTypeDll
        {
            get { return PluginType.Import; }
        }

        public abstract UserControl GetGUIOptions();

        public abstract string GetGUIName();
    }
}
