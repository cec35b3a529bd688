/*
 * Creates a device's services, each constructed directly around the device it is given. Creating a
 * frontend also runs the frontend's Init step.
 */
using NLog;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Devices.Hermes;
using GALVONIA.ZalmetroDRV.Hermes.Bluetooth;
using GALVONIA.ZalmetroDRV.Hermes.Diagnostics;
using GALVONIA.ZalmetroDRV.Hermes.Maintenance;



namespace GALVONIA.ZalmetroDRV.Hermes
{
	/// <summary>
	/// This class encapsulates methods to create services.
	/// </summary>
	internal class ServiceFactory
	{

        public static IFrontend CreateFrontend( IHermesDevice device )
        {
            return CreateFrontend(device, null );
        }

		/// <summary>
		/// Init must follow construction. Passing null lets Init build a macro service from the
		/// device; Init also hooks decoding of received blocks.
		/// </summary>
		internal static IFrontend CreateFrontend( IHermesDevice device, IMacros macroService)
		{

			Frontend result = new Frontend( device );
			result.Init( macroService );
			return result;
		}


        /// <summary>
        /// Returns an Fileservice object, to access the files of the catalogue.
        /// </summary>
        /// <returns>The created FileIOService</returns>
        internal static GALVONIA.ZalmetroDRV.Hermes.FileIO.FileIOService CreateFileIO(IHermesDevice device)
        {
            return new GALVONIA.ZalmetroDRV.Hermes.FileIO.FileIOService(device);
        }

        internal static IBluetooth CreateBluetooth(ISol device)
        {
           return new BluetoothService(device);
        }

        internal static IMacros CreateMacros(IHermesDevice device)
        {
            return new Macros(device);
        }

        internal static IMaintenance CreateMaintenance(IHermesDevice device)
        {
            return new MaintenanceService(device);

        }

        internal static IDiagnostics CreateDiagnostics(HermesDevice device)
        {
            return  new DiagnosticsService(device);
        }

	}//class ServiceFactory
}
