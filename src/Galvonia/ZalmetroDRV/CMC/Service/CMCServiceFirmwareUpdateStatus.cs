/*
 * Value type pairing one of five firmware-update states with a text description, both exposed as
 * public fields.
 */
using System;

namespace GALVONIA.ZalmetroDRV.CMC.Service
{
    internal struct CMCServiceFirmwareUpdateStatus
    {
        public enum Status
        {
            InProgress,
            Exception,
            WaitingForPowerOn,
            Success,
            Failure
        }

        public Status status;

        public String description;
    }
}
