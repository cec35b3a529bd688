/*
 * Kinds of record cell content, numbered 0 to 4.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Data
{
    internal enum CellType
    {
        Rawtext = 0,
        Image = 1,
        Word = 2,
        TextOrId = 3,
        RecordSetView = 4,
    }
}
