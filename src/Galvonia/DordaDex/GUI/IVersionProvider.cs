/*
 * Supplies a version number formatted as a string.
 */
namespace Galvonia.DordaDex.GUI
{
    internal interface IVersionProvider
    {
        string GetVersion();
    }
}
