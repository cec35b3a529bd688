using System.ComponentModel;

namespace Galvonia.DordaDex.GUI
{
    /// <summary>
    /// A category name looked up in ResourcesLocalized by its key.
    /// </summary>
    internal class CategoryLocalizedAttribute : CategoryAttribute
    {
        public CategoryLocalizedAttribute(string resourceKey)
            : base(resourceKey)
        {
        }

        protected override string GetLocalizedString(string value)
        {
            return ResourcesLocalized.ResourceManager.GetString(value, ResourcesLocalized.Culture) ?? value;
        }
    }
}
