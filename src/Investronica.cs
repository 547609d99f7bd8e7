using System.Resources;
using Talnonex.ConversionInterfaces;
using Talnonex.GUILibrary;
using Talnonex.Options;
using System.Windows.Forms;

namespace Investronica_Wrapper
{
    /// <summary>
    /// Marks this class for discovery as an import plugin; the base receives the converter name and
    /// 0.
    /// </summary>
    [IsImportPlugin]
    public class Investronica : ImportPluginWrapper
    {
        private const string Name = "Investronica";
        public Investronica()
            : base("Investronica_Convert", 0)
        {
        }
		
		/// <summary>
        /// Get the GUI Options component - so that it can be used for settings.
        /// For export, this method should return an export specfic GUI options component
        /// For import, this method should return an import specific GUI options component
        /// </summary>
        /// <returns></returns>
        public override UserControl GetGUIOptions()
        {
            // Each call builds a new options control, so settings are reloaded from the registry
            // every time the panel is requested.
            GUIConvertOptions options = new GUIConvertOptions(PluginTypeDll);
            return options.OptionsForm;
        }

        /// <summary>
        /// Get the name for this converter
        /// </summary>
        /// <returns></returns>
        public override string GetGUIName()
        {
            return Name;
        }
    }
}
