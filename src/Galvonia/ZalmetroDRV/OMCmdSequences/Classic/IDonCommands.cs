using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Drawing;

namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic
{
    /// <summary>
    /// The command sequences of a DON. Each method adds one command to CommandList.
    /// </summary>
    internal interface IDonCommands : ICommands
    {
        IDrawingCommands20 Drawing { get; set; }

        ICommand ClearScreen();

        ICommand PrintText(string text);

        ICommand Locate(int x, int y, Orientation orientation);

        ICommand SelectFont(int font);

        ICommand FontProperty(int font, int rotation, int spacing, bool enlarged, int scale, int widthScale, int heightScale,
                              bool bold, bool italic, bool underline, bool inverse);

        ICommand SetWindow(int x, int y, int width, int height);

        ICommand GetKeybordBuffer();

        ICommand GetString();

        ICommand GetStringMode();

        ICommand TransparentKeyMode();

        ICommand TouchButton(string text, int id, bool enabled);

        ICommand TouchEnable();

        ICommand TouchReset();

        ICommand EnablePowerOff();
    }
}
