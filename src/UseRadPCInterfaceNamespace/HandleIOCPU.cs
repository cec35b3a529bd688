/*
 * Drives two STM32 control lines through UseRadPCInterface.SetSTM32Line to restart the chip in two
 * modes. SetIOCPU sets BOOT0 high and then takes the NRST_NOT line low and back high. ResetIOCPU
 * takes NRST_NOT low, sets BOOT0 low, then releases NRST_NOT. Both return false on the first
 * failing call, leaving that call's message in error, or on an exception, whose message is
 * prefixed with the method name.
 */
using System;

namespace UseRadPCInterfaceNamespace
{
    class HandleIOCPU
    {
        public static bool SetIOCPU(out String error)
        {
            bool bResult = true;
            error = String.Empty;
            try
            {
                // The || chain short-circuits, so later lines are left untouched after a failure;
                // the order puts BOOT0 in place before NRST_NOT goes back high.
                if ((UseRadPCInterface.SetSTM32Line(DEDICATED_IO_PIN.DEDICATED_IO_COLUMBUS_ST_BOOT0, PIN_STATE.PIN_STATE_HIGH, out error) == false)
                    || (UseRadPCInterface.SetSTM32Line(DEDICATED_IO_PIN.DEDICATED_IO_COLUMBUS_ST_NRST_NOT, PIN_STATE.PIN_STATE_LOW, out error) == false)
                    || (UseRadPCInterface.SetSTM32Line(DEDICATED_IO_PIN.DEDICATED_IO_COLUMBUS_ST_NRST_NOT, PIN_STATE.PIN_STATE_HIGH, out error) == false))
                {
                    bResult = false;
                }
            }
            catch (Exception ex)
            {
                error = "Exception in <SetIOCPU>: " + ex.Message;
                bResult = false; 
            }
            return bResult; 
        }
        public static bool ResetIOCPU(out String error)
        {
            bool bResult = true;

            error = String.Empty;
            try
            {
                if ((UseRadPCInterface.SetSTM32Line(DEDICATED_IO_PIN.DEDICATED_IO_COLUMBUS_ST_NRST_NOT, PIN_STATE.PIN_STATE_LOW, out error) == false)
                    || (UseRadPCInterface.SetSTM32Line(DEDICATED_IO_PIN.DEDICATED_IO_COLUMBUS_ST_BOOT0, PIN_STATE.PIN_STATE_LOW, out error) == false)
                    || (UseRadPCInterface.SetSTM32Line(DEDICATED_IO_PIN.DEDICATED_IO_COLUMBUS_ST_NRST_NOT, PIN_STATE.PIN_STATE_HIGH, out error) == false))
                {
                    bResult = false;
                }
            }
            catch (Exception ex)
            {
                error = "Exception in <ResetIOCPU>: " + ex.Message;
                bResult = false; 
            }
            return bResult; 
        }
    }
}
