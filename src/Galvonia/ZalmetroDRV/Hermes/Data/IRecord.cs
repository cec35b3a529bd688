/*
 * Record built from a named template, with a list of cells and a free tag.
 */
using System.Collections.Generic;

namespace GALVONIA.ZalmetroDRV.Hermes.Data
{
    internal interface IRecord
    {
        object Tag { get; set; }
        string TemplateName { get; set; }

        IList<RecordCell> Cells { get; }
    }
}
