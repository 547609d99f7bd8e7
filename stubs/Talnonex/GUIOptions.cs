// Stand-in for the host's Talnonex.Options library: a plug-in's options panel whose TextBoxes are
// its settings, one registry value each under HKCU\Software\Talnonex\<name>\<plugin type>.
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using Talnonex.ConversionUtility.DataTypes;

namespace Talnonex.Options
{
    public class GUIOptions : UserControl
    {
        private readonly string settingsName;

        public GUIOptions(PluginType pluginType, string name)
        {
            PluginTypeDll = pluginType;
            settingsName = name;
        }

        public PluginType PluginTypeDll { get; set; }

        private string KeyPath
        {
            get { return @"Software\Talnonex\" + settingsName + @"\" + PluginTypeDll; }
        }

        private static IEnumerable<TextBox> Fields(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                if (control is TextBox)
                    yield return (TextBox)control;
                foreach (TextBox field in Fields(control))
                    yield return field;
            }
        }

        /// <summary>Fills each field from its stored value; a field with none stays as it is.</summary>
        public void ReadValues()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                if (key == null)
                    return;
                foreach (TextBox field in Fields(this))
                    field.Text = (string)key.GetValue(field.Name, field.Text);
            }
        }

        public void SaveValues()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                foreach (TextBox field in Fields(this))
                    key.SetValue(field.Name, field.Text);
            }
        }

        public void RestoreDefaultValues()
        {
            foreach (TextBox field in Fields(this))
                field.Text = string.Empty;
        }
    }
}
