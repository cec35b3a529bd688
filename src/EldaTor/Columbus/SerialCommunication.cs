using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Timers;
using System.Threading;

namespace EldaTor.Columbus
{
    class SerialCommunication : IDisposable
    {
        #region member variables
        SerialPort _serialPort = null;
        System.Timers.Timer _timer = null;
        bool _bWaitingForSerialData = false;
        byte[] _byteSerialData = new byte[500];
        int _nSerialDataCount = 0; 
        int _nNumbersOfSerialDataWaitingFor = 0;
        byte _byteSerialError = 0;
        public byte SerialError
        {
            get { return _byteSerialError; }
        }
        bool _bWaitingForACK_NAK = false;
        public bool WaitingForACK_NAK
        {
            get { return _bWaitingForACK_NAK; }
        }
        ILog _log;
        #endregion
        #region constructor
        public SerialCommunication(String comPort, ILog log)
        {
            if (_serialPort == null)
                _serialPort = new SerialPort();
            _log = log;
            _serialPort.PortName = comPort;
            _serialPort.BaudRate = 115200;
            _serialPort.DataBits = 8;
            _serialPort.StopBits = System.IO.Ports.StopBits.One;
            _serialPort.Parity = System.IO.Ports.Parity.Even;
            _serialPort.DataReceived += new SerialDataReceivedEventHandler(_serialPort_DataReceived);
            if(_timer == null)
                _timer = new System.Timers.Timer(3000);    // 3 seconds
            _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
        }

        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                _timer.Stop();
                if (_bWaitingForACK_NAK)
                {
                    _byteSerialError = (byte)eErrorCode.NoAnswerFromSTM32F_AfterNAK;
                }
                else
                {
                    _byteSerialError = (byte)eErrorCode.NoAnswerFromSTM32F_AfterSendingCommand;
                }
            }catch(Exception ex)
            {
                _log.Write("Exception in \"SerialCommunication::_serialPort_DataReceived\": " + ex.Message);
                _byteSerialError = (byte)eErrorCode.Exception;
            }
            
        }
        void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                int nLength = _serialPort.BytesToRead;
                byte[] readByte = new byte[nLength];
                _serialPort.Read(readByte, 0, nLength);
                if (_bWaitingForACK_NAK && (!_bWaitingForSerialData))
                {
                    bool bBreak = false;
                    if (_nSerialDataCount == 0)
                    {
                        for (int nCounter = 0; nCounter < nLength; nCounter++)
                        {
                            switch (readByte[nCounter])
                            {
                                case (byte)eMagicNumbers.ACK:
                                    _timer.Stop();
                                    _bWaitingForACK_NAK = false;
                                    bBreak = true;
                                    break;
                                case (byte)eMagicNumbers.NAK:
                                    _timer.Stop();
                                    _bWaitingForACK_NAK = false;
                                    _byteSerialError = (byte)eErrorCode.NAK;
                                    bBreak = true;
                                    break;
                                default:
                                    break;
                            }
                            if (bBreak)
                            {
                                break;
                            }
                        }
                    }
                }
                if(_bWaitingForSerialData)
                {
                    foreach(byte nByte in readByte)
                    {
                        if(_nSerialDataCount < _byteSerialData.Length)
                            _byteSerialData[_nSerialDataCount++] = nByte;
                    }
                }
                if (_nSerialDataCount > _nNumbersOfSerialDataWaitingFor)
                {
                    _timer.Stop(); 
                    _nSerialDataCount = 0;
                    _bWaitingForSerialData = false;  
                }
             }
            catch(Exception ex)
            {
                _log.Write("Exception in \"SerialCommunication::_serialPort_DataReceived\": " + ex.Message);
                _byteSerialError = (byte)eErrorCode.Exception;
            }
        }
        #endregion
        #region methods
        public bool WriteData(byte[] msg, Boolean bWaitingForACK_NAK)
        {
            try
            {
                if (OpenPort() == false)
                {
                    _byteSerialError = (byte)eErrorCode.CannotOpenPort;
                    return false;
                }
                if (bWaitingForACK_NAK)
                {
#if DEBUG
                    String strHex = String.Empty;
                    foreach (Byte nByte in msg)
                        strHex += String.Format("0x{0:X2}", nByte) + " ";
                    _log.Write("Send byte step <"+strHex+">");
#endif
                    _bWaitingForACK_NAK = true;
                    _timer.Start();
                    _serialPort.Write(msg, 0, msg.Length);
                }
                else
                {
                    _serialPort.Write(msg, 0, msg.Length);
                }
                return true;
            }catch(Exception ex)
            {
                _log.Write("Exception in \"SerialCommunication::WriteData\": " + ex.Message);
                _byteSerialError = (byte)eErrorCode.Exception;
                return false;
            }
        }

        private bool OpenPort()
        {
            try
            {
                if (_serialPort.IsOpen == false)
                {
                    _serialPort.Open();
                    DataReceivedOnMono.Watch(_serialPort, _serialPort_DataReceived);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.Write("Exception in \"SerialCommunication::OpenPort\": " + ex.Message);
                _byteSerialError = (byte)eErrorCode.Exception;
                return false;
            }
        }
        public byte ConnectToSTM_ROM_Loader()
        {
            try
            {
                _byteSerialError = 0;
                _bWaitingForACK_NAK = false;
                byte[] bytes = new byte[1];
                bytes[0] = 127;
                WriteData(bytes, true);
                WaitingFor_ACK_NAK();
                return _byteSerialError; 
            }catch(Exception ex)
            {
                _log.Write("Exception in \"SerialCommunication::ConnectToSTM_ROM_Loader\": " + ex.Message);
                return (byte)eErrorCode.Exception;
            }
        }

        public byte EraseFlash(int nPages)
        {
            try
            {
                _byteSerialError = 0;
                _bWaitingForACK_NAK = false;
                byte[] bytes = new byte[2];
                bytes[0] = 67;
                bytes[1] = 188;
                WriteData(bytes, true);
                if (_byteSerialError != 0)
                    return _byteSerialError;
                WaitingFor_ACK_NAK();
                if (_byteSerialError != 0)
                    return _byteSerialError;
                bytes = new byte[3];
                bytes[0] = 0;
                bytes[1] = 0;
                bytes[2] = 0; 
                WriteData(bytes, true);
                if (_byteSerialError != 0)
                    return _byteSerialError;
                WaitingFor_ACK_NAK();
                if (_byteSerialError != 0)
                    return _byteSerialError;
                bytes = new byte[2];
                bytes[0] = 67;
                bytes[1] = 188; 
                WriteData(bytes, true);
                if (_byteSerialError != 0)
                    return _byteSerialError;
                WaitingFor_ACK_NAK();
                if (_byteSerialError != 0)
                    return _byteSerialError;
                bytes = new byte[12];
                bytes[0] = 9;
                bytes[1] = 0;
                bytes[2] = 1;
                bytes[3] = 2;
                bytes[4] = 3;
                bytes[5] = 4;
                bytes[6] = 5;
                bytes[7] = 6;
                bytes[8] = 7;
                bytes[9] = 8;
                bytes[10] = 9;
                bytes[11] = 8;
                WriteData(bytes, true);
                if (_byteSerialError != 0)
                    return _byteSerialError;
                WaitingFor_ACK_NAK();
                if (_byteSerialError != 0)
                    return _byteSerialError;
                bytes = new byte[2];
                bytes[0] = 67;
                bytes[1] = 188;
                WriteData(bytes, true);
                if (_byteSerialError != 0)
                    return _byteSerialError;
                WaitingFor_ACK_NAK();
                if (_byteSerialError != 0)
                    return _byteSerialError;
                bytes = new byte[12];
                bytes[0] = 9;
                bytes[1] = 10;
                bytes[2] = 11;
                bytes[3] = 12;
                bytes[4] = 13;
                bytes[5] = 14;
                bytes[6] = 15;
                bytes[7] = 16;
                bytes[8] = 17;
                bytes[9] = 18;
                bytes[10] = 19;
                bytes[11] = 8;
                WriteData(bytes, true);
                if (_byteSerialError != 0)
                    return _byteSerialError;
                WaitingFor_ACK_NAK();
                if (_byteSerialError != 0)
                    return _byteSerialError;
                bytes = new byte[2];
                bytes[0] = 67;
                bytes[1] = 188;
                WriteData(bytes, true);
                if (_byteSerialError != 0)
                    return _byteSerialError;
                WaitingFor_ACK_NAK();
                if (_byteSerialError != 0)
                    return _byteSerialError;
                bytes = new byte[12];
                bytes[0] = 9;
                bytes[1] = 20;
                bytes[2] = 21;
                bytes[3] = 22;
                bytes[4] = 23;
                bytes[5] = 24;
                bytes[6] = 25;
                bytes[7] = 26;
                bytes[8] = 27;
                bytes[9] = 28;
                bytes[10] = 29;
                bytes[11] = 8;
                WriteData(bytes, true);
                if (_byteSerialError != 0)
                    return _byteSerialError;
                WaitingFor_ACK_NAK();
                if (_byteSerialError != 0)
                    return _byteSerialError;
                bytes = new byte[2];
                bytes[0] = 67;
                bytes[1] = 188;
                WriteData(bytes, true);
                if (_byteSerialError != 0)
                    return _byteSerialError;
                WaitingFor_ACK_NAK();
                if (_byteSerialError != 0)
                    return _byteSerialError;
                bytes = new byte[12];
                bytes[0] = 9;
                bytes[1] = 30;
                bytes[2] = 31;
                bytes[3] = 32;
                bytes[4] = 33;
                bytes[5] = 34;
                bytes[6] = 35;
                bytes[7] = 36;
                bytes[8] = 37;
                bytes[9] = 38;
                bytes[10] = 39;
                bytes[11] = 8;
                WriteData(bytes, true);
                if (_byteSerialError != 0)
                    return _byteSerialError;
                WaitingFor_ACK_NAK();
                return _byteSerialError; 
        }
            catch (Exception ex)
            {
                _log.Write("Exception in \"SerialCommunication::EraseFlash\": " + ex.Message);
                return (byte)eErrorCode.Exception;
            }
        }
        public byte transferFlashData(UInt32 flashAdress, ref byte[] buf_image_from_hex, int buffer_filled_counter)
        {
            byte[] bytes = new byte[2];
            bytes[0] = 49;
            bytes[1] = 206;
            _byteSerialError = 0;
            _bWaitingForACK_NAK = false;
            WriteData(bytes, true);
            WaitingFor_ACK_NAK();
            if(_byteSerialError != 0)
            {
                return _byteSerialError;
            }
            byte[] Send_help = new byte[5]; //one Byte more for chekcsum

            Send_help[0] = (byte)((UInt32)(flashAdress >> 24) & 0x000000ff);
            Send_help[1] = (byte)((UInt32)(flashAdress >> 16) & 0x000000ff);
            Send_help[2] = (byte)((UInt32)(flashAdress >> 8) & 0x000000ff);
            Send_help[3] = (byte)((UInt32)(flashAdress) & 0x000000ff);
            Send_help[4] = CalculateChecksum(Send_help, 0, 3);
            WriteData(Send_help, true); 
            WaitingFor_ACK_NAK();
            if (_byteSerialError != 0)
            {
                return _byteSerialError;
            }

            buf_image_from_hex[0] = (byte)(buffer_filled_counter - 1);
            buf_image_from_hex[buffer_filled_counter + 1] = CalculateChecksum(buf_image_from_hex, 0, buffer_filled_counter);
            if (buf_image_from_hex.Length != (buffer_filled_counter + 2))
            {   // limit buffer to amount of transferred data
                byte[] dataForAVR = new byte[buffer_filled_counter + 2];
                for (int nCounter = 0; nCounter < (buffer_filled_counter + 2); nCounter++)
                {
                    dataForAVR[nCounter] = buf_image_from_hex[nCounter];
                }
                WriteData(dataForAVR, true);
            }
            else
            {
                WriteData(buf_image_from_hex, true); 
            }
            WaitingFor_ACK_NAK();
            if (_byteSerialError != 0)
            {
                return _byteSerialError;
            }
            return _byteSerialError; 
        }


        internal byte WriteFlashData(HexFile dicHexData, ProgressUpdate progressDelegate)
        {
            try
            {
                int nTransferedBytes = 0;
                byte[] dataForAVR = new byte[258];
                int nNumberOfBytesInBuffer = 0;
                UInt32 nAddress = 0;
                bool bPageTransferRequired = false; 

                IEnumerator<KeyValuePair<UInt16, FlashData>> enumerator = dicHexData.GetEnumerator();
                bool bMoreRecords = enumerator.MoveNext();
                while (bMoreRecords)
                {
                    FlashData flashData = enumerator.Current.Value;
                    if (flashData.IsDataSetValid == false)
                    {   // error in hex-file
                        _byteSerialError = (byte)eErrorCode.ErrorInHexFile;
                        return _byteSerialError;
                    }

                    if (nNumberOfBytesInBuffer == 0)
                    {   // start of Flaspage
                        nAddress = (UInt32)FlashData.UpperAddress << 16;
                        nAddress += flashData.LowerAddress;
                        if ((nAddress & 0xFFFF) == 0xFFFF)
                        {    // next Record uses new upper address
                            nAddress += 1;
                        }
                    }
                    else
                    {   // continuation of flashpage - do nothing, to increment lower address 
                    }
                    if ((nNumberOfBytesInBuffer + flashData.Payload.Length) > 256
                        || (nNumberOfBytesInBuffer > 0 && flashData.LowerAddress != (UInt16)(nAddress + nNumberOfBytesInBuffer)))
                    {   // page full or Record not contiguous: this Record is added to the next flashpage
                        bPageTransferRequired = true;
                    }
                    else   // everything ok, add received data to buffer to write it with next Record of hex-file
                    {
                        for (int nDataCounter = 0; nDataCounter < flashData.Payload.Length; nDataCounter++)
                        {
                            dataForAVR[nNumberOfBytesInBuffer + nDataCounter + 1] = flashData.Payload[nDataCounter];
                        }
                        nNumberOfBytesInBuffer += flashData.Payload.Length;
                        bMoreRecords = enumerator.MoveNext();
                        if(nNumberOfBytesInBuffer == 256)
                        {
                            bPageTransferRequired = true;
                        }
                    }
                    if (bPageTransferRequired)
                    {
                        bPageTransferRequired = false; 
                        byte nResult = transferFlashData(nAddress, ref dataForAVR, nNumberOfBytesInBuffer);
                        if (nResult != 0)
                        {   // error sending data to AVR
                            return _byteSerialError;
                        }
                        nTransferedBytes += nNumberOfBytesInBuffer;
                        nNumberOfBytesInBuffer = 0; 
                        int nProgress = (100 * nTransferedBytes / dicHexData.BytesCount); 

                        if(progressDelegate != null)
                            progressDelegate(nProgress, nTransferedBytes, dicHexData.BytesCount, UpgradeStage.WriteFlash); 
                    }
                }
                if (nNumberOfBytesInBuffer > 0)
                {
                    byte nResult = transferFlashData(nAddress, ref dataForAVR, nNumberOfBytesInBuffer);
                    if (nResult != 0)
                    {   // error sending data to AVR
                        return _byteSerialError;
                    }
                    nTransferedBytes += nNumberOfBytesInBuffer;
                    nNumberOfBytesInBuffer = 0;
                    int nProgress = (100 * nTransferedBytes / dicHexData.BytesCount);

                    if (progressDelegate != null)
                        progressDelegate(nProgress, nTransferedBytes, dicHexData.BytesCount, UpgradeStage.WriteFlash); 
                }
                return _byteSerialError;
            }
            catch (Exception ex)
            {
                _log.Write("Exception in \"SerialCommunication::WriteFlashData\": " + ex.Message);
                return (byte)eErrorCode.Exception;
            }
        }

        public byte fast_verifyFlashData(UInt32 flashAdress, ref byte[] buf_image_from_hex, int buffer_filled_counter)
        {
              _byteSerialError = 0;
         _bWaitingForACK_NAK = false;
         _nSerialDataCount = 0; 
         byte[] HelpData_ = new byte[2];
         HelpData_[0] = 0x11;
         HelpData_[1] = 0xEE;
         WriteData(HelpData_, true);
         if (_byteSerialError != 0)
         {
             return _byteSerialError;
         }
         WaitingFor_ACK_NAK();
         if (_byteSerialError != 0)
         {
             return _byteSerialError;
         }
         byte[] Send_help = new byte[5]; //one Byte more for chekcsum

         Send_help[0] = (byte)((UInt32)flashAdress >> 24);
         Send_help[1] = (byte)((UInt32)flashAdress >> 16);
         Send_help[2] = (byte)((UInt32)flashAdress >> 8);
         Send_help[3] = (byte)((UInt32)flashAdress);
         Send_help[4] = CalculateChecksum(Send_help, 0, 3);
         WriteData(Send_help, true);
         if (_byteSerialError != 0)
         {
             return _byteSerialError;
         }
         WaitingFor_ACK_NAK();
         if (_byteSerialError != 0)
         {
             return _byteSerialError;
         }
         Thread.Sleep(1); 
         byte nNumberOfBytes = (byte)(buffer_filled_counter - 1);
         byte[] ByteToSend = new byte[2];
         ByteToSend[0] = nNumberOfBytes;
         ByteToSend[1] = (byte)(nNumberOfBytes ^ 0xFF);
         _bWaitingForSerialData = true;
         _bWaitingForACK_NAK = false;
         _nNumbersOfSerialDataWaitingFor = buffer_filled_counter;
         _nSerialDataCount = 0; 
         WriteData(ByteToSend, true);
         if (_byteSerialError != 0)
         {
             return _byteSerialError;
         }
         WaitingForSerialData();
         _timer.Stop(); 
         if (_byteSerialError != 0)
         {
             return _byteSerialError;
         }

         for (int nCounter = 0; nCounter < buffer_filled_counter; nCounter++)
         {
             if (_byteSerialData[nCounter + 1] != buf_image_from_hex[nCounter + 1])
             {
                 _byteSerialError = (byte)eErrorCode.DifferentFlashData;
                 return _byteSerialError;
             }
         }
         return _byteSerialError; 
        }

        internal byte VerifyFlashData(HexFile dicHexData, ProgressUpdate progressDelegate)
        {
            try
            {
                byte[] dataForAVR = new byte[258];
                int nNumberOfBytesInBuffer = 0;
                UInt32 nAddress = 0;
                int nVerifiedBytes = 0;
                bool bPageTransferRequired = false; 

                IEnumerator<KeyValuePair<UInt16, FlashData>> enumerator = dicHexData.GetEnumerator();
                bool bMoreRecords = enumerator.MoveNext();
                while (bMoreRecords)
                {
                    FlashData flashData = enumerator.Current.Value;
                    if (flashData.IsDataSetValid == false)
                    {   // error in hex-file
                        _byteSerialError = (byte)eErrorCode.ErrorInHexFile; 
                        return _byteSerialError;
                    }

                    if (nNumberOfBytesInBuffer == 0)
                    {   // start of Flaspage
                        nAddress = (UInt32)FlashData.UpperAddress << 16;
                        nAddress += flashData.LowerAddress;
                        if ((nAddress & 0xFFFF) == 0xFFFF)
                        {    // next Record uses new upper address
                            nAddress += 1;
                        }
                    }
                    else
                    {   // continuation of flashpage - do nothing, to increment lower address 
                    }
                    if ((nNumberOfBytesInBuffer + flashData.Payload.Length) > 256
                        || (nNumberOfBytesInBuffer > 0 && flashData.LowerAddress != (UInt16)(nAddress + nNumberOfBytesInBuffer)))
                    {   // page full or Record not contiguous: this Record is added to the next flashpage
                        bPageTransferRequired = true;
                    }
                    else   // everything ok, add received data to buffer to write it with next Record of hex-file
                    {
                        for (int nDataCounter = 0; nDataCounter < flashData.Payload.Length; nDataCounter++)
                        {
                            dataForAVR[nNumberOfBytesInBuffer + nDataCounter + 1] = flashData.Payload[nDataCounter];
                        }
                        nNumberOfBytesInBuffer += flashData.Payload.Length;
                        bMoreRecords = enumerator.MoveNext();
                        if(nNumberOfBytesInBuffer == 256)
                        {
                            bPageTransferRequired = true; 
                        }
                    }
                    if (bPageTransferRequired)
                    {
                        bPageTransferRequired = false; 
                        byte nResult = fast_verifyFlashData(nAddress, ref dataForAVR, nNumberOfBytesInBuffer);
                        if (nResult != 0)
                        {   // error sending data to AVR
                            return _byteSerialError;
                        }
                        nVerifiedBytes += nNumberOfBytesInBuffer;
                        nNumberOfBytesInBuffer = 0;

                        int nProgress = (100 * nVerifiedBytes / dicHexData.BytesCount);

                        if (progressDelegate != null)
                            progressDelegate(nProgress, nVerifiedBytes, dicHexData.BytesCount, UpgradeStage.VerifyFlash); 
                    }
                }
                if (nNumberOfBytesInBuffer > 0)
                {
                    byte nResult = fast_verifyFlashData(nAddress, ref dataForAVR, nNumberOfBytesInBuffer);
                    if (nResult != 0)
                    {   // error sending data to AVR
                        return _byteSerialError;
                    }
                    nVerifiedBytes += nNumberOfBytesInBuffer;
                    nNumberOfBytesInBuffer = 0;

                    int nProgress = (100 * nVerifiedBytes / dicHexData.BytesCount);

                    if (progressDelegate != null)
                        progressDelegate(nProgress, nVerifiedBytes, dicHexData.BytesCount, UpgradeStage.VerifyFlash); 
                }
                _timer.Stop();
                _bWaitingForACK_NAK = false;
                _bWaitingForSerialData = false;
                _nSerialDataCount = 0;
                return _byteSerialError;
            }
            catch (Exception ex)
            {
                _log.Write("Exception in \"SerialCommunication::VerifyFlashData\": " + ex.Message);
                return (byte)eErrorCode.Exception;
            }
        }
        public byte WaitingFor_ACK_NAK()
        {
            try
            {
                while (_bWaitingForACK_NAK)
                {
                    if (_byteSerialError != 0)
                    {
                        return _byteSerialError;
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                _log.Write("Exception in \"SerialCommunication::WaitingForACK_NAK\": " + ex.Message);
                return (byte)eErrorCode.Exception;
            }
        }
        public byte WaitingForSerialData()
        {
            try
            {
                while (_bWaitingForSerialData && _byteSerialError == 0 && _nSerialDataCount <= _nNumbersOfSerialDataWaitingFor)
                {
                    System.Threading.Thread.Sleep(10);
                }
                return _byteSerialError; 
            }
            catch (Exception ex)
            {
                _log.Write("Exception in \"SerialCommunication::WaitingForSerialData\": " + ex.Message);
                return (byte)eErrorCode.Exception;
            }
        }
        public void ClosePort()
        {
            try
            {
                if(_serialPort.IsOpen)
                    _serialPort.Close();
            }
            catch (Exception ex)
            {
                _log.Write("Exception in \"SerialCommunication::ClosePort\": " + ex.Message);
                _byteSerialError = (byte)eErrorCode.Exception;
            }
        }

        private byte CalculateChecksum(byte[] msg, int nStart, int nEnd)
        {
            try
            {
                byte nCS = 0;
                for (int i = nStart; i <= nEnd; i++) nCS ^= msg[i];
                return nCS;
            }
            catch (Exception ex)
            {
                _log.Write("Exception in \"SerialCommunication::CalculateChecksum\": " + ex.Message);
                _byteSerialError = (byte)eErrorCode.Exception;
                return 0;
            }
        }
        #endregion
        #region IDisposable Members

        public void Dispose()
        {
            try
            {
                ClosePort();
            }
            catch
            {
            }
        }

        #endregion
    }
}
