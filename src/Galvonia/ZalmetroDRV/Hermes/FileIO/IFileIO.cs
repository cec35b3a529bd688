using System;
using System.Collections.Generic;

namespace GALVONIA.ZalmetroDRV.Hermes.FileIO
{
    /// <summary>
    /// The file service of a Hermes device: files, directories, checksums and logs on the device.
    /// </summary>
    internal interface IFileIO : IHermesService
    {
        IFile OpenFile(string filePath, OpenFileMode openFileMode);
        void CopyFileToDevice(string localFile, string remoteFile);
        void CopyFileToDevice(string localFile, string remoteFile, CopyFileCallback callback, object callbackArg,
            ProgressCallback progressCallback, object progressCallbackArg);
        void CopyFileFromDevice(string remoteFile, string localFile, CopyFileCallback callback, object callbackArg);
        void DownloadLogs(string localFile, CopyFileCallback callback, object callbackArg,
            ProgressCallback progressCallback, object progressCallbackArg);
        void AbortDownloadLogs();
        void ListFileObject(string path, ListFileObjectInfo requestedInfo, ListFileObjectCallback callback, object callbackArg);
        void SendAndUncompressFile(string localPath, bool remoteOverwrite, UncompressFileCheckSumCallback resCallback,
            UncompressFileCheckSumCallback dataCallback);
        void DeleteFileObject(string path);
        event EventHandler<CheckSumReceivedEventArgs> CheckSumReceived;
    }

    /// <summary>
    /// A file opened on the device.
    /// </summary>
    internal interface IFile : IDisposable
    {
        void Seek(SeekOffsetType offsetType, int offset);
        void Read(int length, ReadFileCallback callback, object callbackArg);
        void Write(IList<byte> writeData);
        void Close();
    }

    /// <summary>
    /// How a file is opened (flags). A directory is opened with LsDirMode flags instead.
    /// </summary>
    [Flags]
    internal enum OpenFileMode : byte
    {
        Read = 0x01,
        WriteErase = 0x02
    }

    internal enum SeekOffsetType : byte
    {
        EndOfFile = 0x02
    }

    /// <summary>
    /// What a directory listing holds per entry besides name and type (flags).
    /// </summary>
    [Flags]
    internal enum LsDirMode : byte
    {
        ListSize = 0x01,
        ListCheckSum = 0x02,
        ListOwnerRights = 0x04
    }

    internal enum ListFileObjectInfo : byte
    {
        Minimum = 0x00
    }

    /// <summary>
    /// Commands to an open file (address = file id) and the device's replies.
    /// </summary>
    internal enum CommandIDHermes : byte
    {
        IO_READ = 0x11,
        IO_SEEK = 0x13,
        IO_CLOSE = 0x14,
        IO_EVENT_READ_SUCCESS = 0x21
    }

    /// <summary>
    /// Commands to the file service itself (address 0).
    /// </summary>
    internal enum HermesFileIOCommand : byte
    {
        OpenFile = 0x01,
        listFileObject = 0x02,
        GetCheckSum = 0x03,
        UncompressFile = 0x04,
        DeleteFileObject = 0x05
    }

    /// <summary>
    /// Replies of the file service (address 0).
    /// </summary>
    internal enum DeviceFileIOCommands : byte
    {
        DirEntries = 0x02,
        GetCheckSum = 0x03
    }

    internal delegate void LsDirCallback(DirectoryEntry[] entries, object callbackArg);
    internal delegate void ListFileObjectCallback(object callbackArg, ListOfFileObjects fileObjects);
    internal delegate void ProgressCallback(object callbackArg, int percent);
    internal delegate void ReadFileCallback(IFile file, byte[] data, object callbackArg);
    internal delegate void MessageCallback(string message, object callbackArg);
    internal delegate void UncompressFileCheckSumCallback(int checksum);
}
