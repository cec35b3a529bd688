/*
 * Encodes maintenance, setup and messaging commands for a Hermes device as byte lists and decodes
 * the device's replies into events. Each outgoing command starts with an opcode byte followed by
 * its arguments, and SendCommand queues it with a subsystem id: 0 for service, 1 for IOC, 2 for
 * setup and 3 for messaging. Incoming blocks arrive through the ReceivedCommandBlock subscription
 * made in the constructor. The handler selects the subsystem by block ID and the reply kind by the
 * first data byte, then raises the matching event. Request methods only queue commands, and
 * results such as a UID or a brightness value come back later through these events.
 */
using System;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Hermes.Maintenance;
using GALVONIA.ZalmetroDRV.Hermes;
using GALVONIA.ZalmetroDRV.Hermes.Data;


namespace GALVONIA.ZalmetroDRV.Hermes.Maintenance
{
    /// <summary>
    /// Wrapper for the maintenance service which takes care of parameter value ranges
    /// </summary>
    class MaintenanceService : ServiceBase, IMaintenance, ISetup
    {
        public const int ServiceSubsystemID = 0;
        public const int IocSubsystemID = 1;
        public const int SetupSubsystemID = 2;
        public const int MessagingSubsystemID = 3;
        /// <summary>
        /// Upper bound, in bytes, for the UTF-8 encoded text of an outgoing message; the messaging
        /// wrapper checks message text against it before queuing.
        /// </summary>
        public const int MAX_MESSAGE_SEND_SIZE = 229;

        #region Construction
        internal MaintenanceService(IHermesDevice target)
            : base(target, HermesService.MAINTENANCE)
        {
            // Without this subscription no replies are decoded and none of the events below ever
            // fire.
            ReceivedCommandBlock += new EventHandler<ReceivedCommandBlockEventArgs>(MaintenanceService_ReceivedCommandBlock);
        }

        #endregion

        #region Event handling
        void MaintenanceService_ReceivedCommandBlock(object sender, ReceivedCommandBlockEventArgs e)
        {
            byte[] data;
           
            // Blocks with the service subsystem ID or an unknown ID fall through without action,
            // as do unknown opcodes within each subsystem.
            switch (e.Block.ID)
            {
                case MaintenanceService.IocSubsystemID:
                    data = e.Block.Commands.RawData;
                     switch (data[0])
                    {
                        case 238:
                            //Received UID
                            if (this.UidReceived != null && data.Length >= 2)
                            {
                                List<byte> uid = new List<byte>();
                                // The reply layout is opcode, length byte, then the UID bytes; for
                                // example [238, 3, 10, 20, 30] gives length 3 and the UID 10, 20,
                                // 30.
                                int length = data[1];
                                // A length larger than the bytes after the two header bytes drops
                                // the reply without raising UidReceived, so the loop below never
                                // reads past the array.
                                if (length > data.Length - 2) break;
                                for (int i = 2; i < length + 2; i++) uid.Add(data[i]);
                                UidReceived(this, new UidReceivedEventArgs(uid));
                            }
                            break;
                        case 235:
                            // Parsing happens only when someone subscribes, so an unobserved reply
                            // is not read at all.
                            if (MeasuredBrightness != null)
                            {
                                // The measured value is an unsigned 16-bit number starting right
                                // after the opcode byte.
                                ushort value = CommandBlock.GetUShort(data, 1);
                                MeasuredBrightness(this, new MeasuredBrightnessEventArgs(value));
                            }
                            break;
                        case 232:
                            if (ReceivedBrightness != null)
                            {
                                // The raw status is cast to GetBrightnessStatus without a range
                                // check, so values with no enum name are passed on as they are.
                                uint status = CommandBlock.GetUInt(data, 1);
                                // The double starts at offset 5 because the 32-bit status before
                                // it fills bytes 1 to 4.
                                double E0 = CommandBlock.GetDouble(data, 5);
                                ReceivedBrightness(this, new BrightnessEventArgs((GetBrightnessStatus)status, E0));
                            }
                            break;
                    }

                    break;
                case MaintenanceService.SetupSubsystemID:
                    data = e.Block.Commands.RawData;
                     switch (data[0])
                    {
                        case 1:
                            // Byte 1 is cast to SetupExitMode, and byte 2 equal to 1 means the
                            // client restarts; any other value counts as false.
                            if (SetupExited != null) SetupExited(this, new SetupExitedEventArgs((SetupExitMode)data[1], data[2] == 1));
                            break;
                        case 2:
                            break;
                    }
                    break;
                case MaintenanceService.MessagingSubsystemID:
                    data = e.Block.Commands.RawData;
                    switch (data[0])
                    {
                        case 208:
                            if (MessageReceived != null)
                            {
                                int len;
                                // Reads the message text that starts after the opcode; the length
                                // returned through len is not used.
                                string msg = CommandBlock.GetText(data, 1, out len);
                                MessageReceived(this, new ReceivedMessageEventArgs(msg));
                            }
                            break;
                        case 210:
                            if (MessageConfirmedByDevice != null)
                            {
                                // Subscribers match this id against the id passed to
                                // SendMessage(ushort, string, string), which uses the same opcode
                                // 210 on the way out.
                                ushort id = CommandBlock.GetUShort(data, 1);
                                MessageConfirmedByDevice(this, new MessageConfirmedByDeviceEventArgs(id));
                            }
                            break;
                    }
                    break;

            }
        }


        #endregion

        #region Sending helpers
        /// <summary>
        /// Queues the bytes as one command block on the device; targetId selects the subsystem
        /// using the same numbering as the ID constants above.
        /// </summary>
        private void SendCommand(List<byte> data, int targetId)
        {
            Device.Commands.AddCMDBlock(15, targetId, false, ProtocolFactory.CreateCommand(data));
        }
        #endregion

        #region IMaintenance Members

        public void StartUpdateDownload()
        {
            List<byte> data = new List<byte>();
            //Data length = 1
            data.Add(255);
            SendCommand(data, 0);
        }

        public void UpdateDownloadFinished(string path)
        {
            List<byte> data = new List<byte>();
            //Data length = 1 + strlen(path)
            data.Add(254);
            CommandBlock.AddPath(data, path);

            SendCommand(data, 0);
        }

        public void AbortUpdateDownload(byte reason)
        {
            List<byte> data = new List<byte>();
            //Data length = 2
            data.Add(253);
            data.Add(reason);

            SendCommand(data, 0);
        }

        public void UpdateDownloadProgress(byte percent)
        {
            List<byte> data = new List<byte>();
            //Data length = 2
            data.Add(252);
            data.Add(percent);

            SendCommand(data, 0);
        }

        public void RestartSol()
        {
            List<byte> data = new List<byte>();
            //Data length = 1
            data.Add(240);

            SendCommand(data, 0);
        }

        public void EraseUserData()
        {
            List<byte> data = new List<byte>();
            //Data length = 1
            data.Add(241);

            SendCommand(data, 0);
        }

        public void SetUid(IList<byte> uid)
        {
            // The length is fixed at 12, so the payload is always 14 bytes: the opcode, the count
            // byte 12, then the UID.
            if (uid.Count != 12) throw new Exception("SetUid: Uid must be 12 bytes long");
            List<byte> data = new List<byte>();
            //Data length = 2 + 12
            data.Add(239);
            data.Add((byte)uid.Count);
            data.AddRange(uid);

            SendCommand(data, 1);
        }

        public void GetUid()
        {
            List<byte> data = new List<byte>();
            //Data length = 1
            data.Add(238);

            SendCommand(data, 1);
        }

        public void SetDisplayParameters(double[] parameters)
        {
            // Each value is converted to offset-binary fixed point, scaled by 2^23 and shifted by
            // 2^31, so 0.0 becomes 2147483648 and 1.5 becomes 2160066560. Values outside about
            // -256 to +256 fall outside the uint range.
            uint[] up = new uint[parameters.Length];
            const double origin = 2147483648.0;
            const double part = 8388608.0;

            for (int i = 0; i < parameters.Length; i++)
            {
                up[i] = (uint)
                    (
                        origin + (parameters[i] * part)
                    );
            }

            List<byte> data = new List<byte>();
            //Datenlänge = (4 * pCnt) + 2
            data.Add(237);
            // The count is sent as one byte, so the payload is 2 + 4 × count bytes; for example,
            // three parameters give 14 bytes.
            data.Add((byte)parameters.Length);
            for (int i = 0; i < parameters.Length; i++)
            {
                CommandBlock.AddUInt32(up[i], data);
            }

            SendCommand(data, 1);
        }

        public event EventHandler<UidReceivedEventArgs> UidReceived;

        public void HandleEprom(EpromAction action)
        {
            List<byte> data = new List<byte>();
            //Datenlänge = 2
            data.Add(236);
            // The EpromAction value is sent as a single byte.
            data.Add((byte)action);

            SendCommand(data, 1);
        }

        public void MeasureBrightness()
        {
            List<byte> data = new List<byte>();
            //Datenlänge = 1
            data.Add(235);

            SendCommand(data, 1);
        }

        public event EventHandler<MeasuredBrightnessEventArgs> MeasuredBrightness;

        public void SetBrightnessCalibration(double E0, double slope)
        {
            List<byte> data = new List<byte>();
            //Datenlänge = 17
            data.Add(234);
            CommandBlock.AddDouble(E0, data);
            CommandBlock.AddDouble(slope, data);

            SendCommand(data, 1);
        }

        public void GetBrightness()
        {
            List<byte> data = new List<byte>();
            //Datenlänge = 1
            data.Add(233);

            SendCommand(data, 1);
        }

        public event EventHandler<BrightnessEventArgs> ReceivedBrightness;

        #endregion

        #region ISetup Members

        public void ShowSetup(SetupDialog dialog)
        {
            List<byte> data = new List<byte>();
            //Datenlänge = 3
            data.Add(1);
            // The dialog value is sent as 16 bits after the opcode, giving the 3-byte payload.
            ushort low = (ushort)dialog;
            CommandBlock.AddShort(low, data);

            SendCommand(data, 2);
        }

        public void HideSetup()
        {
            List<byte> data = new List<byte>();
            //Datenlänge = 1
            data.Add(2);

            SendCommand(data, 2);
        }
        public event EventHandler<SetupExitedEventArgs> SetupExited;

        #endregion

        #region IMessaging Members

        public void EnableMessaging()
        {
            List<byte> data = new List<byte>();
            //Datenlänge = 1
            data.Add(209);

            SendCommand(data, 3);
        }

        public void SendMessage(string sender, string message)
        {
            List<byte> data = new List<byte>();

            // The payload is the opcode, then the message text, then the sender text; the order of
            // the two texts matters to the receiver.
            data.Add(208);
            CommandBlock.AddText(data, message);
            CommandBlock.AddText(data, sender);

            SendCommand(data, 3);
        }

        public void SendMessage(ushort id, string sender, string message)
        {
            List<byte> data = new List<byte>();

            // This uses the same layout as the overload above, with opcode 210 and the 16-bit id
            // inserted before the texts; the device's opcode-210 reply carries that id back to
            // confirm the message.
            data.Add(210);
            CommandBlock.AddShort(id, data);
            CommandBlock.AddText(data, message);
            CommandBlock.AddText(data, sender);

            SendCommand(data, 3);
        }

        public event EventHandler<ReceivedMessageEventArgs> MessageReceived;

        public event EventHandler<MessageConfirmedByDeviceEventArgs> MessageConfirmedByDevice;

        #endregion
    }
}
