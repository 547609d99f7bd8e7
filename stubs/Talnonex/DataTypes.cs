// Stand-in for the host's Talnonex.ConversionUtility.DataTypes library.
namespace Talnonex.ConversionUtility.DataTypes
{
    public enum PluginType { Import, Export }
}
