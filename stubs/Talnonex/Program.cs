// Stand-in for the conversion host program: it loads the import plug-ins in its own folder and
// shows each one's options panel in a window, saving the panel's values when the window closes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Talnonex.ConversionInterfaces;
using Talnonex.Options;
using Talnonex.RegistryKit;

namespace Talnonex
{
    public static class Program
    {
        public static IEnumerable<ImportPluginWrapper> LoadPlugins(string folder)
        {
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes())
                {
                    if (type.IsDefined(typeof(IsImportPlugin), false))
                        yield return (ImportPluginWrapper)Activator.CreateInstance(type);
                }
            }
        }

        public static Form CreateWindow(ImportPluginWrapper plugin)
        {
            UserControl panel = plugin.GetGUIOptions();
            Form window = new Form();
            window.Text = plugin.GetGUIName();
            window.ClientSize = panel.Size;
            window.Controls.Add(panel);
            window.FormClosed += delegate { ((GUIOptions)panel).SaveValues(); };
            return window;
        }

        [STAThread]
        public static void Main()
        {
            foreach (ImportPluginWrapper plugin in LoadPlugins(AMRegistryKit.GetFolderExe(null)))
                Application.Run(CreateWindow(plugin));
        }
    }
}
