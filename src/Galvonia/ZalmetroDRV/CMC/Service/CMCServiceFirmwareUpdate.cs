using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using GALVONIA.ZalmetroDRV.CMC.HTTPd;
using GALVONIA.ZalmetroDRV.CMC.MIME;
using GALVONIA.ZalmetroDRV.CMC.REST;
using GALVONIA.ZalmetroDRV.Devices.Hermes;
using GALVONIA.ZalmetroDRV.Hermes;
using GALVONIA.ZalmetroDRV.Hermes.Maintenance;

namespace GALVONIA.ZalmetroDRV.CMC.Service
{
    /// <summary>
    /// The "firmware-update" command of a Sol: the octet-stream part of the request is copied to the
    /// device (to the path in /command/@target, "update" by default), then the device is told that the
    /// download is finished and restarts. Its next power-on ends the update. The status of each serial
    /// number is kept for GetStatusForSNR.
    /// </summary>
    internal class CMCServiceFirmwareUpdate
    {
        private static readonly Dictionary<int, CMCServiceFirmwareUpdateStatus> _states = new Dictionary<int, CMCServiceFirmwareUpdateStatus>();

        private readonly int _snr;
        private readonly string _target;
        private readonly MimePart? _firmware;
        private string _localFile;
        private IMaintenance _maintenance;

        public CMCServiceFirmwareUpdate(HttpRequest req, int snr, XmlDocument command, MimeMultipart mimePayload)
        {
            _snr = snr;
            XmlNode target = command.SelectSingleNode("/command/@target");
            _target = target != null ? target.Value : "update";
            _firmware = mimePayload != null ? mimePayload.FindPartWithContentType("application/octet-stream") : null;
        }

        public static CMCServiceFirmwareUpdateStatus? GetStatusForSNR(int snr)
        {
            lock (_states)
            {
                CMCServiceFirmwareUpdateStatus status;
                return _states.TryGetValue(snr, out status) ? status : (CMCServiceFirmwareUpdateStatus?)null;
            }
        }

        private void SetStatus(CMCServiceFirmwareUpdateStatus.Status status, string description)
        {
            lock (_states)
                _states[_snr] = new CMCServiceFirmwareUpdateStatus { status = status, description = description };
        }

        public RESTResponse RunUpdate()
        {
            if (!_firmware.HasValue)
                throw new RESTException(HttpStatusCode.BadRequest, "No application/octet-stream part with the firmware");
            SolDevice device = ZalmetroDRVFacade.Instance.Devices[_snr] as SolDevice;
            if (device == null)
                throw new RESTException(HttpStatusCode.NotFound, "No Sol with SNR " + _snr + " found");

            ArraySegment<byte> data = _firmware.Value.GetDecoded();
            _localFile = Path.GetTempFileName();
            using (FileStream file = File.Create(_localFile))
                file.Write(data.Array, data.Offset, data.Count);

            SetStatus(CMCServiceFirmwareUpdateStatus.Status.InProgress, null);
            device.BeginInvoke(new Action<SolDevice>(Start), device);
            return new RESTResponse(HttpStatusCode.Accepted);
        }

        private void Start(SolDevice device)
        {
            try
            {
                _maintenance = ServiceFactory.CreateMaintenance(device);
                _maintenance.StartUpdateDownload();
                device.FileIO.CopyFileToDevice(_localFile, _target, Copied, device, null, null);
                device.Transmit();
            }
            catch (Exception ex)
            {
                SetStatus(CMCServiceFirmwareUpdateStatus.Status.Exception, ex.Message);
            }
        }

        private void Copied(object callbackArg)
        {
            SolDevice device = (SolDevice)callbackArg;
            File.Delete(_localFile);
            ZalmetroDRVFacade.Instance.Hermes.DevicePowerOn += DevicePowerOn;
            SetStatus(CMCServiceFirmwareUpdateStatus.Status.WaitingForPowerOn, null);
            _maintenance.UpdateDownloadFinished(_target);
            device.Transmit();
        }

        private void DevicePowerOn(object sender, HermesManager.PowerOnEventArgs e)
        {
            if (e.Device.SerialNumber != _snr)
                return;
            ZalmetroDRVFacade.Instance.Hermes.DevicePowerOn -= DevicePowerOn;
            if (((SolDevice)e.Device).FirmwareUpgradeFailed)
                SetStatus(CMCServiceFirmwareUpdateStatus.Status.Failure, "The device reports that the update failed");
            else
                SetStatus(CMCServiceFirmwareUpdateStatus.Status.Success, null);
        }
    }
}
