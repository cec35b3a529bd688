/*
 * Wraps one open file handle on a device, identified by a file id from 1 to 7, and turns seeks,
 * reads, writes and closes into telegrams queued on the device's command list under that id.
 * Command blocks handed to FileIOFile_ReceivedCommandBlock are routed by requestedAction to the
 * handler for plain reads, directory listings, status lists or a firmware-update error message.
 * The last three rebuild entries from chunked data, carry partial entries over between telegrams
 * and report through callback fields. WriteAsync paces writes with diagnostic pings, and Close
 * defers disposal while a read event is still awaited.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using NLog;

using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Hermes.Diagnostics;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Devices.Hermes;

namespace GALVONIA.ZalmetroDRV.Hermes.FileIO
{
    /// <summary>
    /// Ordering and hashing use only the file id, while Equals also compares the path (ignoring
    /// case) and the open mode, so two equal files always share a hash code.
    /// </summary>
    internal class File : IFile, IComparable, IDisposable
    {
        /// <summary>
        /// Largest payload of one write telegram; the two header bytes make a telegram of up to 233
        /// bytes. It also marks the last chunk of a firmware error message and sets the progress
        /// ping spacing.
        /// </summary>
        static int writeFileLength = 231;
                                                                                       
        int _fileId = 0;
        string _filePath = string.Empty;
        FileIOService _fileIO = null;
        byte _openMode = (byte)OpenFileMode.Read;
        /// <summary>
        /// Set by Init without sending any command; cleared only by Dispose, and the finalizer
        /// warns while it is still true.
        /// </summary>
        bool _opened = false;
        /// <summary>
        /// Set by Abort and checked only when ProgressWrite starts, so chunks that are already
        /// queued still go out.
        /// </summary>
        bool _abort = false;

        /// <summary>
        /// Chooses which handler consumes read-success events; Seek, Write and WriteAsync accept
        /// only ReadFile.
        /// </summary>
        internal FileIOAction requestedAction = FileIOAction.ReadFile;

        int nrBytesToRead = 0;
        List<byte> bytesRead = null;
        /// <summary>
        /// Read refuses a new request while fewer events than commands have been counted, which
        /// keeps one read pending per file.
        /// </summary>
        int _nrReadCommandsSent = 0;
        int _nrReadEventsReceived = 0;
        ReadFileCallback readFileCallback = null;
        object readFileCallbackArg = null;

        List<DirectoryEntry> _directoryEntries = null;
        List<StatusEntry> _statusEntries = null;
        int _expectedNrOfEntries = 0;
        /// <summary>
        /// Static, so it is shared by every instance and recomputed from the list mode on the first
        /// telegram of each directory listing.
        /// </summary>
        static int _lengthOfFixPartOfAnEntry = 0;
        /// <summary>
        /// Bytes at the end of a telegram that do not yet form a whole entry; they are put in front
        /// of the next telegram's data.
        /// </summary>
        List<byte> _restData = null;

        bool _waitingForReadEvent = false;
        /// <summary>
        /// Set by Close while a read reply is expected, so disposal waits for that reply and the
        /// reply's payload is dropped.
        /// </summary>
        bool _disposeAfterReadEvent = false;

        internal File(IFileIO target, int fileId, string filePath, OpenFileMode openMode)
        {
            Init(target, fileId, filePath, openMode);
        }


        /// <summary>
        /// Only logs; no close telegram is sent from the finalizer. Dispose suppresses it once the
        /// file is closed.
        /// </summary>
        ~File()
        {
            if (_opened)
                _logger.Warn("~File - File with id {0:X4} and path \"{1}\" has not been closed", _fileId, _filePath);
        }

        /// <summary>
        /// The file id becomes the block id, which is the id FileIOFile_ReceivedCommandBlock checks
        /// incoming blocks against.
        /// </summary>
        private void AddCommand(IList<byte> data)
        {
            _fileIO.Device.Commands.AddCMDBlock(CommandBlock.DefaultBackground, _fileId,
                false, ProtocolFactory.CreateCommand(data));
        }

        /// <summary>
        /// Splits nrBytesToRead into IO_READ requests of at most 229 bytes each, with the size as a
        /// short. For example, 500 bytes gives requests of 229, 229 and 42, so _nrReadCommandsSent
        /// is 3. A length of zero or less queues nothing but still marks a reply as awaited.
        /// </summary>
        private void CreateReadCommand()
        {
            _nrReadCommandsSent = 0;
            int dataToRead = nrBytesToRead;
            while (dataToRead > 0)
            {
                int bytesToRead = dataToRead;
                if (bytesToRead > 229)
                    bytesToRead = 229;

                List<Byte> telegramData = new List<byte>();
                telegramData.Add((byte)CommandIDHermes.IO_READ);
                CommandBlock.AddShort((ushort)bytesToRead, telegramData);
                AddCommand(telegramData);

                _nrReadCommandsSent++;
                dataToRead -= bytesToRead;
            }
            _waitingForReadEvent = true;
        }

        /// <summary>
        /// Acts only while opened, so a second call does nothing more. It queues IO_CLOSE, removes
        /// the id from the service and clears _opened before suppressing the finalizer warning.
        /// </summary>
        private void Dispose()
        {
            if (_opened)
            {
                _logger.Debug("Dispose file " + _fileId.ToString());
                List<byte> telegramData = new List<byte>();
                telegramData.Add((byte)CommandIDHermes.IO_CLOSE);
                AddCommand(telegramData);
                _fileIO.RemoveFile(_fileId);
                _opened = false;
            }
            GC.SuppressFinalize(this);
        }


        private void Init(IFileIO fileIO, int fileId, string filePath, OpenFileMode openMode)
        {
            _logger.Debug("FILE-ID=" + fileId);
            // Ids outside 1..7 are rejected before any field is set.
            if ((fileId < 1) || (fileId > 7))
                throw new ArgumentOutOfRangeException("fileId", "Must be between 1 and " + 7);
            // A direct cast, so any IFileIO that is not a FileIOService throws
            // InvalidCastException here.
            _fileIO = (FileIOService)fileIO;
            _fileId = fileId;
            _filePath = filePath;
            _openMode = (byte)openMode;
            _opened = true;
        }

        /// <summary>
        /// Each event adds its payload to bytesRead. The callback fires once the requested length
        /// is reached or every sent request has been answered. For example, with three requests it
        /// fires after the third event even if fewer bytes came back.
        /// </summary>
        private void ReceivedReadSucceeded(byte[] data, int indStart, int length)
        {
            _nrReadEventsReceived++;

            for (int i = indStart; i < indStart + length; i++)
                bytesRead.Add(data[i]);

            if (bytesRead.Count >= nrBytesToRead || _nrReadEventsReceived >= _nrReadCommandsSent)
            {
                // bytesToRead reached = last chunk
                _logger.Debug("last chunk - callback");
                if (readFileCallback != null)
                    readFileCallback(this, bytesRead.ToArray(), readFileCallbackArg);
            }
        }

        /// <summary>
        /// After parsing, a complete list is handed to LsDirCallback and the file is closed.
        /// Otherwise another 229 bytes are requested, so the listing goes on until the count from
        /// the first telegram is reached.
        /// </summary>
        private void ReceivedDirectoryEntries(byte[] data, int indStart, int length)
        {
            ParseDirEntriesTelegram(data, indStart, length, (LsDirMode)_openMode,
                ref _directoryEntries, ref _restData, ref _expectedNrOfEntries);

            if (_directoryEntries.Count >= _expectedNrOfEntries)
            {
                // all dirEntries received
                if (LsDirCallback != null)
                    LsDirCallback(_directoryEntries.ToArray(), LsDirCallbackArg);
                Close();
            }
            else
            {
                // read next chunk of entries
                nrBytesToRead = 229;
                CreateReadCommand();
            }
        }

        /// <summary>
        /// The first telegram starts with the number of expected entries, and each entry is a
        /// parameter text followed by a value text. Unlike the directory handler, this method sends
        /// no further read when the list is incomplete; it simply waits for the next event.
        /// </summary>
        private void ReceivedStatusEntries(byte[] data, int indStart, int length)
        {
            List<byte> allData = new List<byte>();

            // A null list marks the first telegram of this status request.
            if (_statusEntries == null)
            {
                _statusEntries = new List<StatusEntry>();
                _restData = new List<byte>();
                _expectedNrOfEntries = data[indStart++];
                length--;
            }
            else
            {
                allData.AddRange(_restData);
                _restData.Clear();
            }

            for (int i = indStart; i < indStart + length; i++)
                allData.Add(data[i]);

            int parseInd = 0;
            int countOldEntries = _statusEntries.Count;
            // The byte at parseInd is treated as the length of the following text, and the whole
            // pair must fit. For example, with the bytes 3 a b c 2 x y, the checks are 0+3<7, 4<7
            // and 4+2<7, so the pair parses; with the final y missing, 6<6 fails and all six bytes
            // move to _restData.
            while (parseInd < allData.Count && parseInd + allData[parseInd] < allData.Count &&
                parseInd + allData[parseInd] + 1 < allData.Count && parseInd + allData[parseInd] + 1 + allData[parseInd + allData[parseInd] + 1] < allData.Count)
            {
                string parameter = CommandBlock.GetText(allData, parseInd, out parseInd);
                string value = CommandBlock.GetText(allData, parseInd, out parseInd);
                _statusEntries.Add(new StatusEntry(parameter, value));
            }

            // Whatever follows the last whole pair is kept for the next telegram.
            for (int i = parseInd; i < allData.Count; i++)
                _restData.Add(allData[i]);

            if (_statusEntries.Count >= _expectedNrOfEntries)
            {
                if (GetStatusCallback != null)
                    GetStatusCallback(_statusEntries.ToArray(), GetStatusCallbackArg);
                Close();
            }
        }

        /// <summary>
        /// Collects the message into bytesRead, which must already exist from an earlier Read. A
        /// chunk shorter than writeFileLength is taken as the last one, and the collected bytes are
        /// then decoded as UTF-8. A full-size chunk instead triggers another read of the current
        /// nrBytesToRead.
        /// </summary>
        private void ReceivedFWUpdateErrorMessage(byte[] data, int indStart, int length)
        {
            _logger.Debug("received " + length + " bytes of fw-update-failed error-message");
            for (int i = indStart; i < indStart + length; i++)
                bytesRead.Add(data[i]);

            if (length < writeFileLength)
            {
                // bytesToRead reached = last chunk
                _logger.Debug("last chunk - callback");
                if (GetFWUpdateErrorMessageCallback != null)
                {
                    UTF8Encoding utf8Encoder = new UTF8Encoding();
                    string errMessage = utf8Encoder.GetString(bytesRead.ToArray(), 0, bytesRead.Count);
                    GetFWUpdateErrorMessageCallback(errMessage, GetFWUpdateErrorMessageCallbackArg);
                }
            }
            else
            {
                _logger.Debug("read next chunk");
                CreateReadCommand();
            }
        }

        internal int FileId
        {
            get { return _fileId; }
        }

        /// <summary>
        /// The telegram is IO_SEEK, the offset as Int32, then the offset type byte. An offset of
        /// zero is accepted.
        /// </summary>
        public void Seek(SeekOffsetType offsetType, int offset)
        {
            ((IHermesTreadVerification)_fileIO.Device).VerifyThread();
            if (requestedAction != FileIOAction.ReadFile)
                throw new InvalidOperationException("Seek is allowed only when reading a file!");
            if (offset < 0)
                throw new ArgumentOutOfRangeException("Seek: offset must be a positive integer!");

            List<Byte> telegramData = new List<byte>();
            telegramData.Add((byte)CommandIDHermes.IO_SEEK);
            CommandBlock.AddInt32(offset, telegramData);
            telegramData.Add((byte)offsetType);
            AddCommand(telegramData);
        }

        public void Read(int length, ReadFileCallback callback, object callbackArg)
        {
            ((IHermesTreadVerification)_fileIO.Device).VerifyThread();
            // Rejects the read only for plain files whose open mode lacks the Read bit; listing,
            // status and error-message actions skip this check.
            if (requestedAction == FileIOAction.ReadFile
                && (_openMode & (byte)OpenFileMode.Read) == 0)
                throw new NotSupportedException("This file has only been opened for read access.");
            if (_nrReadEventsReceived < _nrReadCommandsSent)
                throw new InvalidOperationException("A read-command for file <" + _filePath + "> is already pending. " +
                    "You must not issue a new read-command for a file before the callback for the previous read-command!");

            readFileCallback = callback;
            readFileCallbackArg = callbackArg;
            nrBytesToRead = length;
            bytesRead = new List<byte>();
            // Resetting the event count here, while CreateReadCommand resets the sent count, makes
            // the pending check above hold for the next call.
            _nrReadEventsReceived = 0;

            CreateReadCommand();

        }

        /// <summary>
        /// Queues all chunks at once with no pacing or progress reporting. A byte[] is used as it
        /// is, and any other list is first copied into an array.
        /// </summary>
        public void Write(IList<byte> writeData)
        {
            int startTime = Environment.TickCount;

            _logger.Trace("HFile.Write start - dataCount=" + writeData.Count);
            try
            {
                ((IHermesTreadVerification)_fileIO.Device).VerifyThread();
            }
            catch (Exception ex)
            {
                throw new Exception ("Trying to verify thread.", ex);
            }
            if (requestedAction != FileIOAction.ReadFile)
                throw new InvalidOperationException("Seek is allowed only in a file!");
            // Only a mode exactly equal to Read is refused, so combined modes that include Read
            // may write.
            if (_openMode == (byte)OpenFileMode.Read)
                throw new NotSupportedException("This file has not been opened for write access.");

            int ind = 0;
            int dataLength = 0;
            byte[] data;

            if (writeData is byte[])
                data = (byte[])writeData;
            else
            {
                data = new byte[writeData.Count];
                writeData.CopyTo(data, 0);
            }

            // write in protocol telegram size chunks
            while (ind < writeData.Count)
            {
                // For example, 500 bytes become chunks of 231, 231 and 38. Each is sent as 0x12,
                // the length byte, then the data, and the length always fits in a byte.
                dataLength = data.Length - ind;
                if (dataLength > writeFileLength) dataLength = writeFileLength;
                byte[] dat = new byte[dataLength + 2];
                dat[0] = 0x12;
                dat[1] = (byte)dataLength;
                System.Buffer.BlockCopy(data, ind, dat, 2, dataLength);
                AddCommand(dat);

                ind += dataLength;
            }

            if (_logger.IsTraceEnabled)
            {
                int endTime = Environment.TickCount - startTime;
                _logger.Trace("HFile.Write end - duration=" + endTime + "ms");
            }
        }

        /// <summary>
        /// Throws when the file is already closed. While a read reply is expected, only the dispose
        /// flag is set, and FileIOFile_ReceivedCommandBlock disposes when that reply arrives.
        /// </summary>
        public void Close()
        {
            ((IHermesTreadVerification)_fileIO.Device).VerifyThread();
            _logger.Debug("CLOSE FILE " + FileId +
                " _opened=" + _opened );
            if (!_opened) throw new InvalidOperationException("Trying to close closed file");
            if (!_waitingForReadEvent)
            {
                _logger.Debug("no read event pending -> dispose file " + _fileId.ToString());
                Dispose();
            }
            else
            {
                _logger.Debug("read event pending -> wait for it before disposing the file " + _fileId.ToString());
                _disposeAfterReadEvent = true;
            }
        }

        /// <summary>
        /// Blocks for another id are only logged. Any matching block clears the awaited-reply flag
        /// before its payload is examined.
        /// </summary>
        internal void FileIOFile_ReceivedCommandBlock(ICommandBlock block)
        {
            if (block.ID == FileId)
            {
                _waitingForReadEvent = false;
                if (_disposeAfterReadEvent)
                {
                    _logger.Debug("ReadEvent arrived -> dispose File " + _fileId.ToString());
                    Dispose();
                }
                else
                {
                    byte[] data = (byte[])block.Commands.RawData;
                    switch ((CommandIDHermes)data[0])
                    {
                        case CommandIDHermes.IO_EVENT_READ_SUCCESS:
                            {
                                // Byte 2 gives the payload length and the payload starts at index
                                // 3. For example, a 10-byte telegram allows a length of up to 7;
                                // anything longer, or a telegram under 3 bytes, is logged and
                                // dropped.
                                if (data.Length < 3 || data[2] > data.Length - 3)
                                {
                                    _logger.Error("Malformed read event received for file " + _fileId.ToString());
                                    break;
                                }
                                int length = (int)data[2];
                                switch (requestedAction)
                                {
                                    case FileIOAction.ReadFile:
                                        ReceivedReadSucceeded(data, 3, length);
                                        break;
                                    case FileIOAction.ListDirectory:
                                        ReceivedDirectoryEntries(data, 3, length);
                                        break;
                                    case FileIOAction.GetStatus:
                                        ReceivedStatusEntries(data, 3, length);
                                        break;
                                    case FileIOAction.GetFWUpdateErrorMessage:
                                        ReceivedFWUpdateErrorMessage(data, 3, length);
                                        break;
                                }
                            }
                            break;
                        default:
                            {
                                _logger.Error("Unhandled command " + data[0].ToString("X") + " received in the FileIO Service");
                            }
                            break;
                    }//switch
                }//else
            }
            else
                _logger.Error("File " + _fileId.ToString() + " received telegram for id " + block.ID.ToString());
        }

        /// <summary>
        /// Static and driven entirely by its ref arguments, so the caller keeps the list, the
        /// carried bytes and the expected count between telegrams. A null list means a first
        /// telegram: that telegram's first byte is the entry count, and the fixed part of each
        /// entry is sized from the mode.
        /// </summary>
        internal static void ParseDirEntriesTelegram(byte[] data, int indStart, int length, LsDirMode lsDirMode,
            ref List<DirectoryEntry> dirEntries, ref List<byte> restData, ref int expectedNrOfEntries)
        {
            List<byte> allData = new List<byte>();

            if (dirEntries == null)
            {
                dirEntries = new List<DirectoryEntry>();
                restData = new List<byte>();
                // Besides the type byte, the size and checksum add 4 bytes each and the owner
                // rights add 1. For example, ListSize together with ListOwnerRights gives 1+4+1 =
                // 6.
                _lengthOfFixPartOfAnEntry = 1; // type
                if ((lsDirMode & LsDirMode.ListSize) != 0) _lengthOfFixPartOfAnEntry += 4;
                if ((lsDirMode & LsDirMode.ListCheckSum) != 0) _lengthOfFixPartOfAnEntry += 4;
                if ((lsDirMode & LsDirMode.ListOwnerRights) != 0) _lengthOfFixPartOfAnEntry++;
                expectedNrOfEntries = data[indStart++];
                length--;
            }
            else
            {
                allData.AddRange(restData);
                restData.Clear();
            }

            for (int i = indStart; i < indStart + length; i++)
                allData.Add(data[i]);

            int parseInd = 0;
            int countOldEntries = dirEntries.Count;
            // The length byte at parseInd, the name that follows it and the whole fixed part must
            // all lie inside allData. Otherwise parsing stops and the tail is kept as restData.
            while (parseInd < allData.Count && parseInd + allData[parseInd] < allData.Count && 
                parseInd + allData[parseInd] + _lengthOfFixPartOfAnEntry < allData.Count)
            {
                string name = CommandBlock.GetText(allData, parseInd, out parseInd);
                // The type byte always follows the name; the optional fields come after it in the
                // order size, checksum, owner rights, as the mode selects.
                DirEntryType type = (DirEntryType)allData[parseInd++];
                DirectoryEntry dirEntry = new DirectoryEntry(name, type);

                if ((lsDirMode & LsDirMode.ListSize) != 0)
                    dirEntry.Size = CommandBlock.GetInt32(allData, ref parseInd);
                if ((lsDirMode & LsDirMode.ListCheckSum) != 0)
                    dirEntry.CheckSum = (int)CommandBlock.GetUInt(allData, ref parseInd);
                if ((lsDirMode & LsDirMode.ListOwnerRights) != 0)
                    dirEntry.OwnerRights = (DirEntryAccessRights)allData[parseInd++];
                dirEntries.Add(dirEntry);
            }

            for (int i = parseInd; i < allData.Count; i++)
                restData.Add(allData[i]);
        }

        internal void Abort()
        {
            _abort = true;
        }

        IList<byte> progressWriteData = null;
        int progressWriteFreqPercent = 0;
        int progressWriteCntOnePercent = 0;
        int progressWriteInd = 0;
        ProgressCallback progressCallback = null;
        object progressCallbackArg = null;
        /// <summary>
        /// A non-null progressCallback marks a paced write in progress and blocks a second one.
        /// Without a callback no echo handler is attached and ProgressWrite queues everything at
        /// once.
        /// </summary>
        internal void WriteAsync(IList<byte> writeData, ProgressCallback progressCallback, object callbackArg)
        {
            ((IHermesTreadVerification)_fileIO.Device).VerifyThread();
            if (this.progressCallback != null)
                throw new InvalidOperationException("Only 1 asynchroneous write-operation is possible at the same time."
                    + " Please start the next one only after the previous one has finished!");
            if (requestedAction != FileIOAction.ReadFile)
                throw new InvalidOperationException("Seek is allowed only in a file!");
            if (_openMode == (byte)OpenFileMode.Read)
                throw new NotSupportedException("This file has not been opened for write access.");

            this.progressCallback = progressCallback;
            this.progressCallbackArg = callbackArg;
            progressWriteData = writeData;
            if (progressCallback != null)
            {
                ((HermesDevice)_fileIO.Device).Diagnostics.EchoReplyReceived += new EventHandler<EchoReplyReceivedEventArgs>(Diagnostics_EchoReplyReceived);
                // Starting the counter at one percent of the byte count, and at least 1, usually
                // makes it exceed the threshold after the first chunk, so an early ping goes out.
                progressWriteCntOnePercent = writeData.Count / 100;
                if (progressWriteCntOnePercent < 1) progressWriteCntOnePercent = 1;
                // The number of chunks divided by 100, truncated. For example, 100000 bytes makes
                // about 432 chunks, giving 4, so after the first ping a new ping follows every
                // fifth chunk; under 100 chunks gives 0, which means a ping after every chunk.
                progressWriteFreqPercent = (int)(((double)writeData.Count / (double)writeFileLength) / 100);
                _logger.Debug("writeData.Count=" + writeData.Count + "progressWriteCntOnePercent=" + progressWriteCntOnePercent + " progressWriteFreqPercent=" + progressWriteFreqPercent);
            }
            progressWriteInd = 0;

            ProgressWrite();

        }

        /// <summary>
        /// Queues chunks from progressWriteInd onward. When the counter passes the threshold, it
        /// sends a ping carrying the current percent, transmits and returns, and the echo of that
        /// ping resumes it. In the 100000-byte example, the first chunk pings 0 percent, and the
        /// sixth reaches byte 1386 and pings 1 percent.
        /// </summary>
        void ProgressWrite()
        {
            _logger.Debug("ProgressWrite progressWriteInd=" + progressWriteInd + " progressWriteData.Count=" + progressWriteData.Count + " _abort=" + _abort);
            if (_abort)
                return;
            int dataLength = 0;
            while (progressWriteInd < progressWriteData.Count)
            {
                dataLength = progressWriteData.Count - progressWriteInd;
                if (dataLength > writeFileLength) dataLength = writeFileLength;
                byte[] dat = new byte[dataLength + 2];
                dat[0] = 0x12; // IO_WRITE
                dat[1] = (byte)dataLength;
                List<byte> data = new List<byte>(progressWriteData);
                data.CopyTo(progressWriteInd, dat, 2, dataLength);
                AddCommand(dat);

                progressWriteInd += dataLength;
                if (progressCallback != null)
                {
                    progressWriteCntOnePercent++;
                    if (progressWriteCntOnePercent > progressWriteFreqPercent)
                    {
                        progressWriteCntOnePercent = 0;
                        byte percent = (byte)(100 * progressWriteInd / progressWriteData.Count);
                        _logger.Debug("progressWriteInd=" + progressWriteInd + " percent=" + percent);

                        // A ping of 100 is left to the end, so the echo handler continues only on
                        // lower values.
                        if (percent < 100)
                        {
                            ((HermesDevice)_fileIO.Device).Diagnostics.Ping(new Byte[] { percent });
                            try
                            {
                                ((HermesDevice)_fileIO.Device).Transmit();
                            }
                            catch { }
                            return;
                        }
                    }
                }
            }

            // Runs once every chunk is queued; the echo of this 100 ping ends the operation by
            // detaching the handler.
            if (progressCallback != null)
            {
                // 100 prozent id noch nicht ausgegeben worden -> ausgeben
                _logger.Debug("Send 100% ping");
                ((HermesDevice)_fileIO.Device).Diagnostics.Ping(new Byte[] { 100 }); 
            }
        }

        /// <summary>
        /// The first echoed byte is taken as the percent, passed to the callback and used to decide
        /// whether to send more chunks or unsubscribe. Every echo reply from the device arrives
        /// here while the handler is attached.
        /// </summary>
        void Diagnostics_EchoReplyReceived(object sender, EchoReplyReceivedEventArgs e)
        {
            StringBuilder hexDump = new StringBuilder();
            for (int i = 0; i < e.Data.Count; i++)
                hexDump.Append(" " + e.Data[i].ToString("x"));

            _logger.Debug("Received EchoReply: " + hexDump);

            progressCallback(progressCallbackArg, e.Data[0]);

            if (e.Data[0] < 100)
            {
                ProgressWrite();
            }
            else
            {
                ((HermesDevice)_fileIO.Device).Diagnostics.EchoReplyReceived -= new EventHandler<EchoReplyReceivedEventArgs>(Diagnostics_EchoReplyReceived);
            }
        }

        /// <summary>
        /// Called with the parsed entries once a directory listing is complete, before the file
        /// closes itself.
        /// </summary>
        internal LsDirCallback LsDirCallback = null;
        internal object LsDirCallbackArg = null;

        /// <summary>
        /// Called with the parsed status pairs once the expected count is reached.
        /// </summary>
        internal GetStatusCallback GetStatusCallback = null;
        internal object GetStatusCallbackArg = null;
        
        /// <summary>
        /// Called with the UTF-8 decoded firmware update error text when its last chunk arrives.
        /// </summary>
        internal MessageCallback GetFWUpdateErrorMessageCallback = null;
        internal object GetFWUpdateErrorMessageCallbackArg = null;
    

        #region inteface IComparable
        /// <summary>
        /// Compares this file to another one (sorting).
        /// </summary>
        /// <param name="obj">The other file to compare with.</param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            int otherId = 0;

            File otherFile = obj as File;
            if (otherFile != null)
                otherId = otherFile._fileId;
            else
            {
                // Besides another File, only a boxed Int16 is accepted; any other type, including
                // a boxed int, throws.
                if (!(obj is Int16))
                    throw new ArgumentException("Can compare FileIOFile only to FileIOFile or Int16!");
                otherId = (Int16)obj;
            }

            return (_fileId.CompareTo(otherId));
        }

        #endregion


        #region overriden methods for by-value comparison

        /// <summary>
        /// Determines whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        /// <param name="obj">The object with which to compare to the current object.</param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            File f = obj as File;
            // Open modes are compared as stored bytes, and paths with the current culture ignoring
            // case.
            if ((f != null) && (f._fileId == _fileId) &&
                (String.Compare(f._filePath, _filePath, StringComparison.CurrentCultureIgnoreCase) == 0) &&
                (f._openMode == _openMode))
                return true;

            return false;
        }


        /// <summary>
        /// Serves as a hash function for this type.
        /// </summary>
        /// <returns>A hash code for the current System.Object.</returns>
        public override int GetHashCode()
        {
            return _fileId.GetHashCode();
        }

        #endregion


        #region overloaded methods from Object
        public override string ToString()
        {
            return _fileId.ToString() + " " + _filePath;
        }
        #endregion




        #region IDisposable Members

        void IDisposable.Dispose()
        {
            Dispose();
        }

        #endregion


        private static Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.Hermes.FileIO");
    }


    /// <summary>
    /// Public copy of one parsed directory entry. The type and owner rights are cast from the
    /// directory entry's enums by their numeric values.
    /// </summary>
    internal struct HermesFileObject
    {
        #region public data
        public String Name; // The name of the file or directory
        public HermesFileObjectType Type; // Directory or file
        public int Size; // Size of the entry (file only)
        public int CheckSum; // CheckSum of the entry (file only)
        public HermesFileObjectOwnerRights OwnerRights; // OwnerRights (directory only)
        #endregion

        internal HermesFileObject(DirectoryEntry dirEntry)
        {
            Name = dirEntry.Name;
            Type = (HermesFileObjectType)dirEntry.Type;
            Size = dirEntry.Size;
            CheckSum = dirEntry.CheckSum;
            OwnerRights = (HermesFileObjectOwnerRights)dirEntry.OwnerRights;
        }
    }

    /// <summary>
    /// Holds the listed entries as a fixed array, together with the detail level that was requested
    /// for the listing.
    /// </summary>
    internal class ListOfFileObjects
    {
        private ListFileObjectInfo _listedFileObjectInfo = ListFileObjectInfo.Minimum;
        private HermesFileObject[] _fileObjects = null;

        internal ListOfFileObjects(ListFileObjectInfo listFileObjectInfo, List<DirectoryEntry> dirEntries)
        {
            _listedFileObjectInfo = listFileObjectInfo;
            _fileObjects = new HermesFileObject[dirEntries.Count];
            for (int i = 0; i < dirEntries.Count; i++)
                _fileObjects[i] = new HermesFileObject(dirEntries[i]);
        }

        public ListFileObjectInfo ListedFileObjectInfo { get { return _listedFileObjectInfo; } }
        public HermesFileObject[] FileObjects { get { return _fileObjects; } }
    }


}
