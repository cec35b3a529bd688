/*
 * Flashes new firmware into a Columbus device over a serial port and reports which model is
 * attached. UseRadPCInterface gives the model, and the model picks the COM port. An Intel-HEX
 * stream is parsed into a HexFile before the programming IO pins are set. SerialCommunication then
 * connects to the ROM loader and erases, writes and verifies the flash. If that serial phase
 * fails, the pins are reset before the error is rethrown. On success, a RestartChecker waits for
 * the device's restart message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UseRadPCInterfaceNamespace;

namespace EldaTor.Columbus
{
    internal sealed class ColumbusDriver : IColumbusDriver
    {
        /// <summary>
        /// Log sink for progress messages; it is never null after construction, because a null
        /// argument is replaced by a DummyLog.
        /// </summary>
        ILog _log;
        public ColumbusDriver( ILog log )
        {
            _log = (log == null) ? new DummyLog() : log;
        }

        /// <summary>
        /// Discards every message, so calls to _log need no null checks.
        /// </summary>
        private class DummyLog : ILog
        {
            public void Write(string message) { }
        }

        /// <summary>
        /// Only CT700 depends on isColumbusRoutingMode: true gives C700MASTER and false gives C700.
        /// An unlisted model throws InvalidOperationException, and so does an Unknown detection
        /// inside the private overload.
        /// </summary>
        public ColumbusType GetColumbusType( bool isColumbusRoutingMode )
        {
            UseRadPCInterfaceNamespace.ColumbusType columbusType = GetColumbusType();

            switch (columbusType)
            {
                case UseRadPCInterfaceNamespace.ColumbusType.CT300:
                    return global::EldaTor.Columbus.ColumbusType.C300;
                case UseRadPCInterfaceNamespace.ColumbusType.CT500:
                    return global::EldaTor.Columbus.ColumbusType.C500;
                case UseRadPCInterfaceNamespace.ColumbusType.CT700:
                    return isColumbusRoutingMode ? global::EldaTor.Columbus.ColumbusType.C700MASTER : global::EldaTor.Columbus.ColumbusType.C700;
                default:
                    throw new InvalidOperationException("Unknown Columbus type: " + columbusType);
            }
        }

        /// <summary>
        /// Turns an Unknown result into an InvalidOperationException that carries the interface's
        /// error text, so callers only ever receive a detected type.
        /// </summary>
        private UseRadPCInterfaceNamespace.ColumbusType GetColumbusType()
        {
            string error;
            UseRadPCInterfaceNamespace.ColumbusType columbusType = UseRadPCInterface.GetColumbusType(out error);

            if (UseRadPCInterfaceNamespace.ColumbusType.Unknown == columbusType)
                throw new InvalidOperationException("Could not determine Columbus type: " + error);

            return columbusType;
        }

        /// <summary>
        /// Each model has a fixed port: CT300 uses COM5, CT500 and CT700 share COM7, and any other
        /// value yields null.
        /// </summary>
        private string GetColumbusPort( UseRadPCInterfaceNamespace.ColumbusType columbusType )
        {
            switch (columbusType)
            {
                case UseRadPCInterfaceNamespace.ColumbusType.CT300:
                    return "COM5";
                case UseRadPCInterfaceNamespace.ColumbusType.CT500:
                    return "COM7";
                case UseRadPCInterfaceNamespace.ColumbusType.CT700:
                    return "COM7";
                default:
                    return null;
            }
        }

        /// <summary>
        /// A false result from HandleIOCPU becomes an exception that carries its error text.
        /// </summary>
        private void SetIOCPU()
        {
            string error;
            if( !HandleIOCPU.SetIOCPU( out error ) )
                throw new InvalidOperationException("Setting programming IO pins: " + error);
        }

        /// <summary>
        /// UpgradeColumbus uses this after a failed flash and also passes it to RestartChecker as a
        /// callback.
        /// </summary>
        private void ResetIOCPU()
        {
            string error;
            if( !HandleIOCPU.ResetIOCPU( out error ) )
                throw new InvalidOperationException("Reset router: " + error);
        }

        /// <summary>
        /// Turns an error code from FlashData or SerialCommunication into readable text. Any
        /// unlisted code maps to the default text, e.g. 254, which LoadIntelHexFile passes when it
        /// sees no EOF record.
        /// </summary>
        private static string GetErrorMessage( int nError )
        {
            switch( nError )
            {
                case 1:				// First character is not ":"
                return "First character is not startcode \":\"!";
                case 2:				// real length != length in DataSet
                return "Real length of dataset != length in dataset (first byte)!";
                case 3:				// CHECKSUM ERROR
                return "Checksumm error!";
                case 5:				// No EOF Record available
                return "No EOF Record available!";
                case 6:				// Can't find Intel-Hexfile
                return "Can't find Intel-Hexfile!";
                case 7:				// more Intel-Hexfile than 1 in this directory
                return "More than one matching Intel-Hexfile in this directory!";
                case 16:			// Error while opening COMx
                return "ERROR -> Couldn't open serial port: {0} to write data!";
                case 17:			// ACK or NAK timeout
                return "Timeout: No ACK or NAK received!";
                case 18:			// ROM loader sent a NAK
                return "NAK from ROM-Loader!";
                case 32:			// Invalid FlashData object
                return "Invalid FlashData object detected!";
                case 48:			// No serial data received till timeout
                return "Timeout: No serial data received!";
                case 49:			// Verify Flash Data
                return "Data in flash != data in Intel-HEX file!";
                case 65:			// Didn't get restart message from router
                return "No restart message from router received!";
                case 255:			// End after exception
                return "End application after exception!";
                default:			// undocumented error
                return "Undocumented error!";
            }
        }

        /// <summary>
        /// Each line is parsed as a FlashData record, and data records are kept in a HexFile keyed
        /// by their lower address. Record types 2 to 5 are skipped, and type 1 only marks that an
        /// EOF record was seen. The first invalid line aborts loading with its code's text. A
        /// stream with no EOF record throws after reading, so a partial file never reaches the
        /// flash step. Lines after the EOF record are still parsed.
        /// </summary>
        private static HexFile LoadIntelHexFile( StreamReader intelHexSource )
        {
            string currentLine = null;
            bool eofFound = false;
            HexFile hexFile = new HexFile();

            while( null != (currentLine = intelHexSource.ReadLine() ) )
            {
                FlashData flashData = new FlashData( currentLine );
                if( flashData.IsDataSetValid )
                {
                    switch( flashData.RecordType )
                    {
                        case 1:		// EOF record
                            eofFound = true;
                            break;

                        case 2:		// extended segment address record
                        case 3:		// start segment address record
                        case 4:		// extended address record
                        case 5:		// start address record
                            break;

                        default:
                            hexFile.Add( flashData.LowerAddress, flashData );
                            break;
                    }
                }
                else
                {
                    throw new InvalidOperationException("loading file:" + GetErrorMessage( flashData.ErrorValue ));
                }
            }

            if (!eofFound)
                throw new InvalidOperationException("loading file:" + GetErrorMessage(254));

            return hexFile;
        }

        /// <summary>
        /// Adapter for callers that want only percent and stage; the byte counts from the detailed
        /// callback are dropped.
        /// </summary>
        public void UpgradeColumbus(StreamReader intelHexSource, PercentProgressUpdate progressDelegate)
        {
            UpgradeColumbus( intelHexSource, ( percent, byteProcessed, totalBytes, stage ) => progressDelegate( percent, stage ) );
        }

        /// <summary>
        /// The hex file is parsed before SetIOCPU, so a malformed file fails without touching the
        /// programming pins.
        /// </summary>
        public void UpgradeColumbus(StreamReader intelHexSource, ProgressUpdate progressDelegate)
        {
            // Check if there is the COLUMBUS.
            UseRadPCInterfaceNamespace.ColumbusType columbusType = GetColumbusType();
            LogColumbusType( columbusType );
            string currentPort = GetColumbusPort( columbusType );

            _log.Write("Boot modus activated");

            Dictionary<ushort,FlashData> IntelHexDataDictionary = new Dictionary<ushort, FlashData>();
            int nError = 0;

            HexFile hexFile = LoadIntelHexFile(intelHexSource);

            // From here on the pins are set, so any failure below leads to ResetIOCPU through the
            // outer catch.
            SetIOCPU();

            try
            {
            // The port is disposed by using, and ClosePort is also called explicitly before each
            // throw inside.
            using (SerialCommunication serialComm = OpenPort(currentPort))
            {
                // Return codes above zero are treated as errors and looked up in GetErrorMessage.
                nError = serialComm.ConnectToSTM_ROM_Loader();
                if (nError > 0)
                {
                    serialComm.ClosePort();
                    throw new InvalidOperationException("Connect to STM_ROM_Loader: " + GetErrorMessage(nError));
                }

                try
                {
                    // EraseFlash reports failure by throwing rather than by a code, so it has its
                    // own catch to close the port first.
                    serialComm.EraseFlash(40);
                }
                catch (Exception)
                {
                    serialComm.ClosePort();
                    throw;
                }

                // Write and verify both receive the caller's progress callback and share the same
                // parsed HexFile.
                nError = serialComm.WriteFlashData(hexFile, progressDelegate);
                if (nError > 0)
                {
                    serialComm.ClosePort();
                    throw new InvalidOperationException("Write Flash Data: " + GetErrorMessage(nError));
                }

                nError = serialComm.VerifyFlashData(hexFile, progressDelegate);
                if (nError > 0)
                {
                    serialComm.ClosePort();
                    throw new InvalidOperationException("Verify Flash Data: " + GetErrorMessage(nError));
                }
            }
            }
            catch (Exception)
            {
                // Resetting the pins is best effort here: an exception from ResetIOCPU is
                // swallowed, so the original failure is rethrown unchanged.
                try
                {
                    ResetIOCPU();
                }
                catch (Exception)
                {
                    // The original failure is reported instead.
                }
                throw;
            }

            // Reached only after a successful write and verify. The checker gets the port and
            // ResetIOCPU as a callback. The upgrade counts as finished only if VaitForResetMessage
            // returns true; otherwise it throws.
            using (RestartChecker checker = new RestartChecker( _log ))
            {
                checker.GetRestartMessage(currentPort, ResetIOCPU);

                _log.Write("Waiting for reset-message");

                if (checker.VaitForResetMessage())
                {
                    _log.Write("Update successfully finished");
                }
                else
                {
                    throw new InvalidOperationException("Reset router: No restart message from router received!");
                }
            }
        }

        /// <summary>
        /// Any failure in the SerialCommunication constructor is wrapped in an exception that names
        /// the port and keeps the cause as the inner exception.
        /// </summary>
        private SerialCommunication OpenPort(string _com)
        {
            try
            {
                return new SerialCommunication(_com, _log);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error opening com-port "+_com, ex);
            }
        }

        /// <summary>
        /// Writes one line naming the model; other values log nothing.
        /// </summary>
        private void LogColumbusType(UseRadPCInterfaceNamespace.ColumbusType columbusType)
        {
            switch (columbusType)
            {
                case UseRadPCInterfaceNamespace.ColumbusType.CT300:
                    _log.Write("This is a Columbus-300");
                    break;
                case UseRadPCInterfaceNamespace.ColumbusType.CT500:
                    _log.Write("This is a Columbus-500");
                    break;
                case UseRadPCInterfaceNamespace.ColumbusType.CT700:
                    _log.Write("This is a Columbus-700");
                    break;
            }
        }
    }
}
