/*
 * Command that describes a widget to create by name, type and ID, and exposes the resulting Widget
 * read-only.
 */
using GALVONIA.ZalmetroDRV.Hermes.Forms;

namespace GALVONIA.ZalmetroDRV.Hermes.Commands
{
    internal interface ICreateWidgetCommand : GALVONIA.ZalmetroDRV.Utils.ICommand
    {
        string Name { get; set; }
        WidgetType Type { get; set; }
        int ID { get; set; }

        Widget Widget { get; }
    }
}
