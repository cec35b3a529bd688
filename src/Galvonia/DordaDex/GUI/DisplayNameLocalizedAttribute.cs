using System.ComponentModel;

namespace Galvonia.DordaDex.GUI
{
    /// <summary>
    /// A display name looked up in ResourcesLocalized by its key.
    /// </summary>
    internal class DisplayNameLocalizedAttribute : DisplayNameAttribute
    {
        public DisplayNameLocalizedAttribute(string resourceKey)
            : base(resourceKey)
        {
        }

        public override string DisplayName
        {
            get { return ResourcesLocalized.ResourceManager.GetString(DisplayNameValue, ResourcesLocalized.Culture) ?? DisplayNameValue; }
        }
    }
}
