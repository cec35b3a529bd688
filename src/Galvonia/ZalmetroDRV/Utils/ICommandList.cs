/*
 * Command that is itself an ordered list of commands; it offers typed indexing, adding one
 * command, a sequence or another list, removal, and an IsModified flag.
 */
using System.Collections;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Serialization;

namespace GALVONIA.ZalmetroDRV.Utils
{
    public interface ICommandList : IList, ICommand
    {
        /// <summary>
        /// Returns ICommand where the inherited IList indexer returns object.
        /// </summary>
        ICommand this[int index] { get; set; }
        bool IsModified { get; set; }

        int Add(ICommand value);
        void Add(IEnumerable<ICommand> commands);
        void Add(ICommandList commands);

        void Remove(ICommand value);
    }
}
