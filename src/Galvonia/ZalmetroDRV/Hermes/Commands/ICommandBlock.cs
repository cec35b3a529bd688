using GALVONIA.ZalmetroDRV.Serialization;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Hermes.Commands
{
    /// <summary>
    /// Interface that represents a commandblock. The commandblock contains all informations needed by the
    /// SOL-Entry to dispatch commands to the appropriate hermesservice.
    /// </summary>
    internal interface ICommandBlock : ICommand, ISerialization
    {
        /// <summary>
        /// Service type the current commandblock should be dispatched to.
        /// </summary>
        HermesService Service { get; set; }
        /// <summary>
        /// Service by value
        /// </summary>
        int ServiceByVal { get; set; }
        /// <summary>
        /// Target identifier. This is mainly used to identify an instance of a hermes-service
        /// or the service itself. (e.g. if sending file-io requests, to identify the iFileIO Service on SOL
        /// as a whole then ID is 0).
        /// </summary>
        int ID { get; set; }
        /// <summary>
        /// List of all commands that belong to this command block.
        /// </summary>
        ICommandList Commands { get; }
        /// <summary>
        /// Complete data for this commandlist. This is especially used for decoding the data on the most
        /// accurate way.
        /// </summary>
        DataPackageView CommandData { get; }
    }
}
