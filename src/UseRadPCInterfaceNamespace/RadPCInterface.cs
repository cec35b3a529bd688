/*
 * Wraps a native DLL's get and set command entry points through P/Invoke. GetColumbusType queries
 * a static metric and maps the returned board class to a ColumbusType. SetSTM32Line sends a
 * dedicated IO pin state. Both pass pointers to stack locals together with their sizes, and pass 0
 * as the security cookie. A non-success status is reported through the out error string, built
 * from the native error text, rather than as an exception.
 */
using System;
using System.Runtime.InteropServices;

namespace UseRadPCInterfaceNamespace
{
    static class UseRadPCInterface
    {
        private const uint RPI_CMD_DEDICATED_IO = 0xA0000019;
        private const uint RPI_CMD_SYSTEM_GET_STATIC_METRIC = 0xA000000F;

        /// <summary>
        /// Both command functions take raw pointers, so the assembly must be compiled with unsafe
        /// code enabled.
        /// </summary>
        [DllImport("RadPC_Interface.dll")]
        static extern unsafe RPI_ERROR rp_CommandSet(
        UInt32 rcCommand, // command 
        void* pvInBuffer,           // input buffer
        UInt32 ulInBufferSize,    // size of input buffer
        void* pvOutBuffer,         // output buffer
        UInt32 ulOutBufferSize,    // size of output buffer
        out UInt32 pulBytesReturned, // number of bytes returned in output buffer
        UInt32 ulSecurityCookie    // Security key used for privileged commands
        );


        [DllImport("RadPC_Interface.dll")]
        static extern unsafe RPI_ERROR rp_CommandGet(
        UInt32 rcCommand, // command 
        void* pvInBuffer,           // input buffer
        UInt32 ulInBufferSize,    // size of input buffer
        void* pOutBuffer,         // output buffer
        UInt32 ulOutBufferSize,    // size of output buffer
        out UInt32 pulBytesReturned, // number of bytes returned in output buffer
        UInt32 ulSecurityCookie    // Security key used for privileged commands
        );

        /// <summary>
        /// The returned pointer is marshaled as a UTF-16 string.
        /// </summary>
        [DllImport("RadPC_Interface.dll")]
        [return: MarshalAs(UnmanagedType.LPWStr)]
        static extern string rp_GetRpiErrorString(RPI_ERROR rpiError         // Error code
        );

        /// <summary>
        /// On a success status with a board class outside the three cases, this returns Unknown
        /// with an empty error string. On a failed status it also returns Unknown, but with error
        /// set.
        /// </summary>
        public static ColumbusType GetColumbusType(out string error)
        {
            ColumbusType ctType = ColumbusType.Unknown;

            error = string.Empty;
           
            UInt32 paramDT = 70;
            UInt32 board_class = 60;

            UInt32 bytes_returned;

            unsafe
            {
                // Taking the address of a local needs no fixed statement, because the garbage
                // collector never moves stack locals. Each buffer is sizeof(UInt32), which is 4
                // bytes.
                void* pInBuffer = (&paramDT);
                void* pOutBuffer = (&board_class);
                RPI_ERROR stat = rp_CommandGet(RPI_CMD_SYSTEM_GET_STATIC_METRIC, pInBuffer, sizeof(UInt32), pOutBuffer, sizeof(UInt32), out bytes_returned, 0);
                if (stat == RPI_ERROR.RPI_ERROR_SUCCESS)
                {
                    switch ((BOARD_CLASS_TYPE)board_class)
                    {
                        case BOARD_CLASS_TYPE.BOARD_CLASS_COLUMBUS:
                            ctType = ColumbusType.CT700;
                            break;
                        case BOARD_CLASS_TYPE.BOARD_CLASS_COLUMBUS_300:
                            ctType = ColumbusType.CT300;
                            break;
                        case BOARD_CLASS_TYPE.BOARD_CLASS_COLUMBUS_500:
                            ctType = ColumbusType.CT500;
                            break;

                    }
                }
                else
                {
                    error = "Could not get Columbus-type: " + rp_GetRpiErrorString(stat);
                }
            }
            return ctType;
        }


        /// <summary>
        /// Returns true unless the native call reports a non-success status. The call has no output
        /// buffer, so it passes null and 0.
        /// </summary>
        public static bool SetSTM32Line(DEDICATED_IO_PIN dedicatedIoPin, PIN_STATE pinState, out string error)
        {
            bool res = true;
            error = string.Empty;

            PARAM_DEDICATED_IO paramDedicatedIo;
            paramDedicatedIo.eDedicatedIoPin = dedicatedIoPin;
            paramDedicatedIo.ePinState = pinState;

            UInt32 bytesReturned = 0;
            // The code exceeds int.MaxValue, so the cast needs unchecked. Casting back to uint
            // restores the same bits.
            int command = unchecked((int)RPI_CMD_DEDICATED_IO);

            unsafe
            {
                // The IntPtr round trip yields the same address as taking the address of
                // paramDedicatedIo directly.
                IntPtr paramDT = new IntPtr(&paramDedicatedIo);
                RPI_ERROR stat = rp_CommandSet((uint)command, paramDT.ToPointer(), (uint)(sizeof(PARAM_DEDICATED_IO)), null, 0, out bytesReturned, 0);

                if (stat != RPI_ERROR.RPI_ERROR_SUCCESS)
                {
                    res = false;
                    error = "Could not set dedicated IO pin " + dedicatedIoPin.ToString() + " to value " + pinState.ToString() + ": " + rp_GetRpiErrorString(stat);
                }
            }
            return res;
        }
    }
}
