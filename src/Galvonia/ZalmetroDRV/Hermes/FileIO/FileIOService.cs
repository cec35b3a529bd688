/*
 * Provides the host side of a device's file service: it opens numbered file handles on the device,
 * copies files in both directions, downloads logs and screenshots, lists directories, requests
 * checksums and deletes or uncompresses remote files. Outgoing requests are byte lists that
 * AddCommand queues. Replies arrive through FileIO_ReceivedCommandBlock. Replies with block ID 0
 * are handled here, and any other ID goes to the open File stored in that slot of _files. Each
 * kind of transfer keeps its own group of fields, and most of them accept only one operation at a
 * time, checked through a non-null field. Callbacks fire from the reply path once a transfer ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Ionic.Zip;
using NLog;
using GALVONIA.ZalmetroDRV.Devices.Hermes;
using GALVONIA.ZalmetroDRV.Hermes.Commands;

namespace GALVONIA.ZalmetroDRV.Hermes.FileIO
{
	internal class FileIOService : ServiceBase, IFileIO
	{
		private static Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.Hermes.FileIO.FileIO");

		private const string defaultScreenshotTargetSubDirectory = "Galvonia\\Screenshots";
		private const string tempScreenshotsZipFile = "ss.zip";
		/// <summary>
		/// Usable handle IDs run from 1 to this value, so _files has one more slot than this, and
		/// slot 0 is never handed out.
		/// </summary>
		internal const int MAX_OPEN_FILES = 7;
		internal const string RES_CHKSUM_PATH = "res";
		internal const string DATA_CHKSUM_PATH = "data";
		/// <summary>
		/// Pseudo-path that GetStatus opens to read the device status instead of a real file.
		/// </summary>
		internal const string SPECIAL_PATH_FOR_STATUS = "/config/status";
		
		/// <summary>
		/// Upper bounds that CheckBeltprinterImage enforces on the width and height of belt printer
		/// images.
		/// </summary>
		const int MaxWidthBeltprinterImage = 384;
		const int MaxHeightBeltprinterImage = 255;

		#region	Events

		/// <summary>
		/// Raised for checksum replies that answer a path queued by GetCheckSum, but not for
		/// checksums requested through SendAndUncompressFile.
		/// </summary>
		public event EventHandler<CheckSumReceivedEventArgs> CheckSumReceived;

		#endregion
		
		private File[] _files = new File[MAX_OPEN_FILES + 1];		// Alle Handles. Entry 0 wird nicht benutzt

		// Stuff to handle copying of files to the host

		private IFile copyFile = null;			// used while copying files to host
		/// <summary>
		/// State of the single download run by CopyFileFromDevice, DownloadLogs or GetScreenshots;
		/// copyFile being non-null marks a download in progress.
		/// </summary>
		private CopyFileCallback copyFileCallback = null;
		private object copyFileCallbackArg = null;
		private ProgressCallback progressCallback = null;
		private object progressCallbackArg = null;
		private List<byte> copiedFileData = null;
		private string copyLocalFile = string.Empty;

		// Stuff to handle getting status

		private File getStatusFile = null;
		
		// Stuff to handle log file download to host

		private bool firstTelegramOfALogFilesDownload = false;
		/// <summary>
		/// Divisor of the percent calculation in ReadCallback; it starts at 1 and is reset to 1, so
		/// no division by zero happens before the size header arrives.
		/// </summary>
		private uint maxProgress = 1;							// Used for log-file download only!
		private uint receivedProgress = 0;						// Used for log-file download only!
		/// <summary>
		/// Starts at -1 so that the first computed percentage always differs and is reported.
		/// </summary>
		private int oldProgress = -1;							// Used for log-file download only!
		/// <summary>
		/// Created lazily on the first received chunk and closed on the last one, on abort or in
		/// CheckOpenFileOnHost.
		/// </summary>
		private FileStream localFileStream = null;				// Used for log-file download only!

		// Stuff to handle get FW update error message

		private File getFWUpdateErrorMessageFile = null;		// Used for FW update error messages only!

		// Stuff to handle copying of files to the device

		private IFile asyncCopyFile = null;						// used while copying files to device
		/// <summary>
		/// State of the single upload run by CopyFileToDeviceAsync; asyncCopyFile being non-null
		/// blocks a second upload.
		/// </summary>
		private CopyFileCallback asyncCopyCallback = null;
		private object asyncCopyCallbackArg = null;
		private ProgressCallback asyncProgressCallback = null;
		private object asyncProgressCallbackArg = null;
		/// <summary>
		/// Set by AbortAsyncCopy so that the next progress notification is treated as the end of
		/// the upload.
		/// </summary>
		private bool asyncCopyAbort = false;

		// Stuff to handle screenshots download from the device

		private string screenshotsTargetDir = string.Empty;
		/// <summary>
		/// Full path of the temporary zip file that the screenshots are downloaded into before
		/// extraction.
		/// </summary>
		private string screenshotsTargetZipFile = string.Empty;
		private string screenshotTargetFileBase = string.Empty;		// Could be String.Empty if should use original File base
		private bool screenshotsDownload = false;

		// Stuff to handle listFileObject

		private ListFileObjectInfo _listFileObjectInfo = ListFileObjectInfo.Minimum;
		/// <summary>
		/// Entries gathered across several DirEntries telegrams for ListFileObject; null means a
		/// fresh listing.
		/// </summary>
		private List<DirectoryEntry> _directoryEntries = null;
		/// <summary>
		/// Passed by ref to File.ParseDirEntriesTelegram together with the expected count, so that
		/// parsing can continue across telegrams.
		/// </summary>
		private List<byte> _restData = null;
		private int _expectedNrOfEntries = 0;
		/// <summary>
		/// A non-null value means a listing is pending; it is cleared before being invoked.
		/// </summary>
		private ListFileObjectCallback _listFileObjectCallback = null;
		private object _listFileObjectCallbackArg = null;

		/// <summary>
		/// Pending checksum callbacks of SendAndUncompressFile; while either is set, a second
		/// uncompress request is rejected.
		/// </summary>
		private UncompressFileCheckSumCallback _uncompressFileResCheckSumCallback = null;
		private UncompressFileCheckSumCallback _uncompressFileDataCheckSumCallback = null;

		/// <summary>
		/// FIFO of pending checksum replies in request order: a string entry is a GetCheckSum path,
		/// and a delegate entry is an uncompress callback. Each GetCheckSum reply consumes the head
		/// entry.
		/// </summary>
		List<object> _expectingChecksumActions = new List<object>();

		// must transport info (~relative path of the checked folder or null) in order to separate the checksums for "res" & "data"

		#region	Constructor & destructor

		public FileIOService(IHermesDevice target)
			: base(target, HermesService.FILE_IO)
		{
			// Every telegram for the FILE_IO service is routed through this handler.
			ReceivedCommandBlock += new EventHandler<ReceivedCommandBlockEventArgs>(FileIO_ReceivedCommandBlock);
		}

		/// <summary>
		/// Runs CheckOpenFileOnHost when the object is finalized, so a half-written local download
		/// file is closed and deleted.
		/// </summary>
		~FileIOService()
		{
			this.CheckOpenFileOnHost("destruction");
		}

		#endregion

		#region	Public methods

		#region	Open and remove files on the device

		/// <summary>
		/// Reserves the lowest free handle ID, queues an open command with that ID and returns the
		/// File bound to that slot; replies carrying that ID are routed to it.
		/// </summary>
		public IFile OpenFile(string filePath, OpenFileMode openFileMode)
		{
			((IHermesTreadVerification)Device).VerifyThread();

			int freeId = -1;

			// Starts at 1 because ID 0 is reserved for service-level telegrams. Example: if slots
			// 1 and 2 are taken, freeId becomes 3.
			for (int id = 1; id < _files.Length; id++)
			{
				if (_files[id] == null)
				{
					freeId = id;
					break;
				}
			}

			if (freeId == -1)
				throw new System.Exception("You can only open a maximum of " + _files.Length + " files at a time.");

			// The device expects forward slashes, so a path such as "a\b.txt" is sent as
			// "a/b.txt".
			filePath = filePath.Replace('\\', '/');

			List<byte> openFileCmdBlkData = new List<byte>();
			// Command layout: opcode byte, handle ID as a short, path, then the open mode byte.
			openFileCmdBlkData.Add((byte)HermesFileIOCommand.OpenFile);
			CommandBlock.AddShort((ushort)freeId, openFileCmdBlkData);
			CommandBlock.AddPath(openFileCmdBlkData, filePath);
			openFileCmdBlkData.Add((byte)openFileMode);

			this.AddCommand(openFileCmdBlkData);
			_logger.Debug("File " + freeId + " is "  + filePath);
			this._files[freeId] = new File(this, freeId, filePath, openFileMode);
			return this._files[freeId];
		}

		/// <summary>
		/// Frees a handle slot so that OpenFile can reuse the ID; freeing a slot that is not
		/// occupied throws.
		/// </summary>
		internal void RemoveFile(int fileId)
		{
			_logger.Debug("Remove file " + fileId);
			if (this._files[fileId] == null)
				throw new ArgumentException("Trying to remove file with id " + fileId + " which is not open!");

			this._files[fileId] = null;
		}

		#endregion

		#region	Copying of files to and from the device

		/// <summary>
		/// Synchronous upload: reads the whole local file into memory, then opens the remote file
		/// with WriteErase, writes it and closes it. A read failure surfaces as an
		/// ArgumentException carrying the original message.
		/// </summary>
		public void CopyFileToDevice(string localFile, string remoteFile)
		{
			((IHermesTreadVerification)Device).VerifyThread();

			byte[] data = null;
			try
			{
				FileStream src = new FileStream(localFile, FileMode.Open, System.IO.FileAccess.Read, FileShare.Read);
				data = new byte[src.Length];
				src.Read(data, 0, (int)src.Length);
				src.Close();
			}
			catch (Exception exp)
			{
				throw new ArgumentException("Could not read local file: " + exp.Message);
			}
			finally
			{
				// Runs in finally, but the remote file is opened and erased only if the local read
				// succeeded. Otherwise data is null and the exception above propagates.
				if (data != null)
				{
					IFile trg = OpenFile(remoteFile, OpenFileMode.WriteErase);
					trg.Write(data);
					trg.Close();
				}
			}
		}

		/// <summary>
		/// Despite sharing the name, this overload starts the asynchronous upload and returns
		/// before the transfer completes.
		/// </summary>
		public void CopyFileToDevice(string localFile, string remoteFile, CopyFileCallback callback, object callbackArg, ProgressCallback progressCallback, object progressCallbackArg)
		{
			CopyFileToDeviceAsync(localFile, remoteFile, callback, callbackArg, progressCallback, progressCallbackArg);
		}

		/// <summary>
		/// Validates the local image and uploads it to one of two fixed device paths; imageNo 1
		/// maps to index 0 (PrinterImageA), and imageNo 2 maps to index 1 (PrinterImageB).
		/// </summary>
		public void CopyFileToDeviceAsBeltprinterImage(string localFile, int imageNo, CopyFileCallback callback, object callbackArg, ProgressCallback progressCallback, object progressCallbackArg)
		{
			if (imageNo < 1 || imageNo > 2)
				throw new ArgumentException("Image-numbers may be only 1 or 2!", "imageNo");

			CheckBeltprinterImage(Image.FromFile(localFile));

			string remoteFile = GetRemoteFileForBeltprinterImageIndex(imageNo - 1);

			CopyFileToDevice(localFile, remoteFile, callback, callbackArg, progressCallback, progressCallbackArg);
		}

		internal static string GetRemoteFileForBeltprinterImageIndex(int imageIndex)
		{
			switch (imageIndex)
			{
			case 0:
				return "system/beltprinter/PrinterImageA";
			case 1:
				return "system/beltprinter/PrinterImageB";
			default:
				throw new ArgumentOutOfRangeException("imageIndex", "invalid index for the beltprinter image");
			}
		}

		/// <summary>
		/// Accepts only 1-bit indexed images no larger than 384 by 255 pixels; a 400-pixel-wide
		/// image, for example, fails with a FormatException.
		/// </summary>
		private static void CheckBeltprinterImage(Image img)
		{
			if (img.PixelFormat != System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
				throw new System.FormatException("Pixel-format is not 1 bit per pixel.");

			if (img.Width > MaxWidthBeltprinterImage)
				throw new System.FormatException(string.Format("Width is greater than {0}.", MaxWidthBeltprinterImage));
			
			if (img.Height > MaxHeightBeltprinterImage)
				throw new System.FormatException(string.Format("Height is greater than {0}.", MaxHeightBeltprinterImage));
		}

		/// <summary>
		/// Starts a chunked download: it opens the remote file for reading and requests 229 bytes,
		/// and ReadCallback keeps requesting further chunks until the file ends.
		/// </summary>
		public void CopyFileFromDevice(string remoteFile, string localFile, CopyFileCallback callback, object callbackArg)
		{
			((IHermesTreadVerification)Device).VerifyThread();

			if (this.copyFile != null)
				throw new InvalidOperationException("Can copy only 1 file at a time. Please wait for the callback before copying the next file!");

			this.copyFileCallback = callback;
			this.copyFileCallbackArg = callbackArg;

			copyFile = OpenFile(remoteFile, OpenFileMode.Read);
			copiedFileData = new List<byte>();
			copyLocalFile = localFile;
			// The download ends when a reply is shorter than the 229 bytes requested here.
			copyFile.Read(229, new ReadFileCallback(this.ReadCallback), null);
		}

		/// <summary>
		/// Handles each received chunk: it strips the optional size header, reports progress and
		/// appends the chunk to the local file. On a short chunk it tears down the download state
		/// and invokes the completion callback; otherwise it requests the next chunk.
		/// </summary>
		private void ReadCallback(IFile file, byte[] data, object callbackArg)
		{
			// Captured before the size header is stripped, so the end check compares the length
			// that was actually received.
			int number_of_bytes = data.Length;

			// For log and screenshot downloads, the first telegram starts with a 4-byte total size
			// that is used as the progress maximum rather than written to the file.
			if (firstTelegramOfALogFilesDownload && data.Length >= 4)
			{
				string localLogDir = Path.GetDirectoryName(this.copyLocalFile);

				if (!Directory.Exists(localLogDir))
					Directory.CreateDirectory(localLogDir);

				maxProgress = CommandBlock.GetUInt(data, 0);	// maxProgress
				receivedProgress = 0;

				// remove first 4 bytes of telegram (file size)
				byte[] tmp = new byte[data.Length - 4];
				for (int i = 4; i < data.Length; i++)
					tmp[i-4] = data[i];

				data = tmp;

				firstTelegramOfALogFilesDownload = false;
			}

			if (this.progressCallback != null)
			{
				receivedProgress += (uint)data.Length;
				// Example: with maxProgress 1000 and 225 bytes received so far, 225*100/1000 gives
				// 22; the callback fires only when the integer percentage changes.
				int newProgressValue = (int)((receivedProgress * 100) / maxProgress);
				if (newProgressValue != oldProgress)
					this.progressCallback(this.progressCallbackArg, newProgressValue);
				oldProgress = newProgressValue;
			}

			if (localFileStream == null)
				localFileStream = new FileStream(copyLocalFile, FileMode.Create, System.IO.FileAccess.Write);

			localFileStream.Write(data, 0, data.Length);
			localFileStream.Flush();
			
			if (number_of_bytes < 229)
			{
				localFileStream.Close();
				localFileStream = null;

				copyFile.Close();
				copyFile = null;
				this.copiedFileData = null;
				this.progressCallback = null;
				this.receivedProgress = 0;
				this.maxProgress = 1;
				this.copyLocalFile = null;

				if (this.copyFileCallback != null)
				{
					// Extraction happens only on this completion path, so screenshots are unpacked
					// only when a copy callback was supplied.
					if (screenshotsDownload)
						FinishScreenshotsDownload();
					screenshotsDownload = false;

					// The callback is moved into a local variable and cleared before the call, so
					// a new copy started from inside the callback keeps the callback it sets.
					CopyFileCallback tmp = this.copyFileCallback;
					this.copyFileCallback = null;

					tmp(this.copyFileCallbackArg);
				}
			}
			else
			{
				copyFile.Read(229, new ReadFileCallback(this.ReadCallback), null);
			}
		}

		#endregion
		
		#region	Log file download from the device

		/// <summary>
		/// Downloads the device log through the "&lt;&lt;getlog&gt;&gt;" pseudo-file; this is only
		/// allowed over an IP connection and while no other download is active. The flag set here
		/// makes ReadCallback treat the first 4 bytes as the total size.
		/// </summary>
		public void DownloadLogs(string localFile, CopyFileCallback callback, object callbackArg, ProgressCallback progressCallback, object progressCallbackArg)
		{
			((IHermesTreadVerification)Device).VerifyThread();

			if (this.copyFile != null)
				throw new InvalidOperationException("Can copy only 1 file at a time. Please wait for the callback before copying the next file!");

			if ((Device as SolDevice).ConnectionType != HermesManager.ConnectionType.IP)
				throw new InvalidOperationException("Can download logs only when in cradle (over IP)!");

			this.firstTelegramOfALogFilesDownload = true;
			this.progressCallback = progressCallback;
			this.progressCallbackArg = progressCallbackArg;
			CopyFileFromDevice("<<getlog>>", localFile, callback, callbackArg);
		}

		public void AbortDownloadLogs()
		{
			this.AbortCopyFileFromDevice();
		}

		#endregion

		#region	Get FW update error message from the device

		/// <summary>
		/// Opens the update-log pseudo-file and tags the File with an action, so the File's own
		/// reply handling delivers the message to messageCallback; no read callback is needed here.
		/// </summary>
		internal void GetFWUpdateErrorMessage(MessageCallback messageCallback, object callbackArg)
		{
			((HermesDevice)Device).VerifyThread();

			this.getFWUpdateErrorMessageFile = (File)OpenFile("<<getupdatelog>>", OpenFileMode.Read);
			this.getFWUpdateErrorMessageFile.GetFWUpdateErrorMessageCallback = messageCallback;
			this.getFWUpdateErrorMessageFile.GetFWUpdateErrorMessageCallbackArg = callbackArg;
			this.getFWUpdateErrorMessageFile.requestedAction = FileIOAction.GetFWUpdateErrorMessage;
			this.getFWUpdateErrorMessageFile.Read(229, null, null);
		}

		#endregion

		#region	Download of Screenshots from the device

		internal void GetScreenshots(CopyFileCallback callback, object callbackArg, ProgressCallback progressCallback, object progressCallbackArg)
		{
			// The default target is a subdirectory of the user's personal folder.
			GetScreenshots(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), defaultScreenshotTargetSubDirectory), callback, callbackArg, progressCallback, progressCallbackArg);
		}

		internal void GetScreenshots(string targetDir, CopyFileCallback callback, object callbackArg, ProgressCallback progressCallback, object progressCallbackArg)
		{
			GetScreenshots(targetDir, string.Empty, callback, callbackArg, progressCallback, progressCallbackArg);
		}

		/// <summary>
		/// Downloads all screenshots as one zip into targetDir, which FinishScreenshotsDownload
		/// extracts after the last chunk. Like log downloads, this needs an IP connection, and the
		/// first telegram carries a size header.
		/// </summary>
		internal void GetScreenshots(string targetDir, string targetFileBase, CopyFileCallback callback, object callbackArg, ProgressCallback progressCallback, object progressCallbackArg)
		{
			((IHermesTreadVerification)Device).VerifyThread();

			if (this.copyFile != null)
				throw new InvalidOperationException("Can copy only 1 file at a time. Please wait for the callback before copying the next file!");

			if ((Device as SolDevice).ConnectionType != HermesManager.ConnectionType.IP)
				throw new InvalidOperationException("Can download logs only when in cradle (over IP)!");

			this.screenshotsDownload = true;
			this.firstTelegramOfALogFilesDownload = true;
			this.screenshotsTargetDir = targetDir;
			this.screenshotTargetFileBase = targetFileBase;
			this.progressCallback = progressCallback;
			this.progressCallbackArg = progressCallbackArg;
			this.screenshotsTargetZipFile = Path.Combine(targetDir, tempScreenshotsZipFile);
			this.CopyFileFromDevice("<<screenshots>>", screenshotsTargetZipFile, callback, callbackArg);
		}

		/// <summary>
		/// Extracts the downloaded zip into the target directory, skipping entries that would land
		/// outside it, and optionally renames the files; any error is logged and stops the
		/// remaining steps, including deletion of the zip.
		/// </summary>
		private void FinishScreenshotsDownload()
		{
			try {
				List<string> extractedFilenames = new List<string>();

				using (ZipFile zip = ZipFile.Read(this.screenshotsTargetZipFile)) {
					foreach (ZipEntry entry in zip) {
						if (!IsInsideDirectory(this.screenshotsTargetDir, entry.FileName)) {
							_logger.Error("Skipping screenshot entry <" + entry.FileName + "> outside of " + this.screenshotsTargetDir);
							continue;
						}
						extractedFilenames.Add(entry.FileName);
						entry.Extract(this.screenshotsTargetDir, ExtractExistingFileAction.OverwriteSilently);
					}
				}

				if (!string.IsNullOrEmpty(screenshotTargetFileBase)) {
					foreach (string extracted_filename in extractedFilenames) {
						string base_filename = Path.GetFileNameWithoutExtension(extracted_filename);
						string ext_filename = Path.GetExtension(extracted_filename);
						int lastUnderscorePos = base_filename.LastIndexOf('_');

						// The renamed file keeps the text from the last underscore on. Example:
						// "shot_0003.png" with base "Cam" becomes "Cam_0003.png".
						System.IO.File.Move(
							Path.Combine(this.screenshotsTargetDir, extracted_filename),
							Path.Combine(this.screenshotsTargetDir, screenshotTargetFileBase + base_filename.Substring(lastUnderscorePos) + ext_filename)
						);
					}
				} 

				System.IO.File.Delete(this.screenshotsTargetZipFile);

			} catch (Exception ex) { _logger.Error(ex.ToString()); }
		}

		/// <summary>
		/// Resolves the entry against the base directory and checks the prefix. Example: base
		/// "C:\shots" and entry "..\x.png" resolve to "C:\x.png", which does not start with
		/// "C:\shots\", so the result is false.
		/// </summary>
		private static bool IsInsideDirectory(string baseDir, string entryName)
		{
			try {
				string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
				// The trailing separator keeps a sibling such as "C:\shots2" from passing the
				// prefix test for "C:\shots".
				if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
					fullBase += Path.DirectorySeparatorChar;
				string fullPath = Path.GetFullPath(Path.Combine(fullBase, entryName));
				return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
			} catch (Exception) {
				return false;
			}
		}

		#endregion

		#region	Get Status

		/// <summary>
		/// Reads the status pseudo-file; the File object, tagged with FileIOAction.GetStatus,
		/// parses the reply and calls the callback.
		/// </summary>
		internal void GetStatus(GetStatusCallback callback, object callbackArg)
		{
			getStatusFile = (File) OpenFile(SPECIAL_PATH_FOR_STATUS, OpenFileMode.Read);
			getStatusFile.GetStatusCallback = callback;
			getStatusFile.GetStatusCallbackArg = callbackArg;
			getStatusFile.requestedAction = FileIOAction.GetStatus;
			getStatusFile.Read(229, null, null);
		}

		#endregion
		#region	listFileObject

		/// <summary>
		/// Sends a single list command without a handle (the reply comes back on block ID 0) and
		/// allows only one listing at a time. Entries are collected in FileIO_ReceivedCommandBlock
		/// until the expected count is reached.
		/// </summary>
		public void ListFileObject(string path, ListFileObjectInfo requestedInfo, ListFileObjectCallback callback, object callbackArg)
		{
			((IHermesTreadVerification)Device).VerifyThread();

			if (_listFileObjectCallback != null)
				throw new InvalidOperationException("Can list only 1 file object at a time. Please wait for the callback before listing the next file object!");

			path = path.Replace('\\', '/');

			_listFileObjectInfo = requestedInfo;

			// Reset so that the parser starts a new list instead of appending to an earlier one.
			_directoryEntries = null;
			_listFileObjectCallback = callback;
			_listFileObjectCallbackArg = callbackArg;
			List<byte> data = new List<byte>();
			data.Add((byte)HermesFileIOCommand.listFileObject);
			CommandBlock.AddPath(data, path);
			data.Add((byte)requestedInfo);
			this.AddCommand(data);
		}

		/// <summary>
		/// Lists a directory by opening it with the listing options cast to an open mode; the File
		/// object, tagged with FileIOAction.ListDirectory, handles the reply.
		/// </summary>
		internal void LsDir(string path, LsDirMode options, LsDirCallback callback, object callbackArg)
		{
			File file = (File)OpenFile(path, (OpenFileMode) options);
			file.LsDirCallback = callback;
			file.LsDirCallbackArg = callbackArg;
			file.requestedAction = FileIOAction.ListDirectory;
			file.Read(229, null, null);
		}

		#endregion

		#region	copy file to device

		internal void CopyFileToDeviceAsync(string localFile, string remoteFile, ProgressCallback progressCallback, object progressCallbackArg)
		{
			CopyFileToDeviceAsync(localFile, remoteFile, null, null, progressCallback, progressCallbackArg);
		}

		/// <summary>
		/// Reads the local file completely, then opens the remote file and starts a chunked write;
		/// InternalCopyProgressCallback receives every progress step and finishes the upload at 100
		/// percent or after an abort.
		/// </summary>
		internal void CopyFileToDeviceAsync(string localFile, string remoteFile, CopyFileCallback callback, object callbackArg, ProgressCallback progressCallback, object progressCallbackArg)
		{
			((IHermesTreadVerification)Device).VerifyThread();

			if (asyncCopyFile != null)
			{
				throw new InvalidOperationException("Only 1 asynchroneous file-copy to device is poassible at the same time. Please start the next only after the previous has finished!");
			}

			// Reset so that an abort of an earlier upload does not end this one immediately.
			asyncCopyAbort = false;
			byte[] data = null;
			try
			{
				FileStream src = new FileStream(localFile, FileMode.Open, System.IO.FileAccess.Read, FileShare.Read);
				data = new byte[src.Length];
				src.Read(data, 0, (int)src.Length);
				src.Close();
			}
			catch (Exception exp)
			{
				throw new Exception("Could not read local file: " + exp.Message);
			}
			finally
			{
				if (data != null)
				{
					asyncCopyCallback = callback;
					asyncCopyCallbackArg = callbackArg;
					asyncProgressCallback = progressCallback;
					asyncProgressCallbackArg = progressCallbackArg;
					this.asyncCopyFile = OpenFile(remoteFile, OpenFileMode.WriteErase);
					((File)asyncCopyFile).WriteAsync(data, new ProgressCallback(InternalCopyProgressCallback), null);
				}
			}
		}

		/// <summary>
		/// Relays upload progress and, at 100 percent or after an abort, closes the remote file and
		/// clears the upload state. The fields are first copied into locals, so the callbacks still
		/// run after the state is cleared and may start a new upload.
		/// </summary>
		private void InternalCopyProgressCallback(object arg, int percent)
		{
			if (this.asyncCopyFile != null)
			{ 
				CopyFileCallback endCallback = asyncCopyCallback;
				object endArg = asyncCopyCallbackArg;
				ProgressCallback progressCallback = asyncProgressCallback;
				object progressArg = asyncProgressCallbackArg;
				bool endOfTelegram = (percent == 100 || asyncCopyAbort);

				if (endOfTelegram)
				{
					_logger.Debug("Close file ");
					this.asyncCopyFile.Close();
					
					this.asyncCopyFile = null;
					this.asyncCopyCallback = null;
					this.asyncCopyCallbackArg = null;
					this.asyncProgressCallback = null;
					this.asyncProgressCallbackArg = null;
			
				}

				// After an abort no further progress is reported, but the completion callback
				// still runs.
				if (!this.asyncCopyAbort && progressCallback != null)
					progressCallback(progressArg, percent);

				if (endOfTelegram && endCallback != null)
					endCallback(endArg);
			}
		}

		/// <summary>
		/// Resets the progress state in all cases; the handle, callbacks and local stream are torn
		/// down only if a download is active, and the completion callback is not invoked.
		/// </summary>
		internal void AbortCopyFileFromDevice()
		{
			this.oldProgress = -1;
			this.firstTelegramOfALogFilesDownload = false;
			this.screenshotsDownload = false;
			this.progressCallback = null;
			this.progressCallbackArg = null;
			this.receivedProgress = 0;
			this.maxProgress = 1;
			if (this.copyFile != null)
			{
				((File)this.copyFile).Abort();
				this.copyFile.Close();
				this.copyFile = null;
				this.copyFileCallback = null;
				this.copyFileCallbackArg = null;
				this.copiedFileData = null;
				this.copyLocalFile = string.Empty;

				if(this.localFileStream != null)
				{
					this.localFileStream.Close();
					this.localFileStream = null;
				}
			}			
		}

		internal void AbortGetStatus()
		{
			this.getStatusFile.Abort();
			this.getStatusFile.Close();
			this.getStatusFile = null;
		}

		/// <summary>
		/// The flag makes the next progress notification close the upload in
		/// InternalCopyProgressCallback.
		/// </summary>
		internal void AbortAsyncCopy()
		{
			this.asyncCopyAbort = true;
			((File)asyncCopyFile).Abort();
		}

		#endregion

		#region	Get CheckSum

		/// <summary>
		/// Queues the path before sending, so that the reply, matched in FIFO order, is raised
		/// through CheckSumReceived.
		/// </summary>
		internal void GetCheckSum(string path)
		{
			path = path.Replace('\\', '/');
			_expectingChecksumActions.Add(path);

			List<byte> data = new List<byte>();

			data.Add((byte)HermesFileIOCommand.GetCheckSum);

			CommandBlock.AddPath(data, path);

			this.AddCommand(data);
		}

		#endregion

		#region	Send and Uncompress

		/// <summary>
		/// Uploads the local file under its bare file name, then asks the device to uncompress it.
		/// Option bit 0 requests overwriting and bit 1 requests checksums; for example, overwrite
		/// with any callback gives 3. Each non-null callback gets a slot in the checksum queue, res
		/// before data.
		/// </summary>
		public void SendAndUncompressFile(string localPath, bool remoteOverwrite, UncompressFileCheckSumCallback resCallback, UncompressFileCheckSumCallback dataCallback)
		{
			((IHermesTreadVerification)Device).VerifyThread();
			if (_uncompressFileResCheckSumCallback != null || _uncompressFileDataCheckSumCallback != null)
				throw new System.InvalidOperationException("A uncompress file action is already active and expects a checksums from the device." + Environment.NewLine +
				                                           "Please wait until the checksum has arrived before uncompressing another file!");

			// The upload is synchronous, so the uncompress command is queued after the whole file
			// has been sent.
			CopyFileToDevice(localPath, Path.GetFileName(localPath));
			List<byte> data = new List<byte>();

			data.Add((byte)HermesFileIOCommand.UncompressFile);

			CommandBlock.AddPath(data, Path.GetFileName(localPath));
			byte options = 0;

			if (remoteOverwrite)
				options = 1;

			if (resCallback != null || dataCallback != null)
				options |= 2;

			data.Add(options);

			this.AddCommand(data);
			_uncompressFileResCheckSumCallback = resCallback;
			_uncompressFileDataCheckSumCallback = dataCallback;
			if (resCallback != null)
				_expectingChecksumActions.Add(_uncompressFileResCheckSumCallback);

			if (dataCallback != null)
				_expectingChecksumActions.Add(_uncompressFileDataCheckSumCallback);
		}

		#endregion

		#region	Delete FIle Object

		/// <summary>
		/// Sends a delete command for the normalized path; no reply is handled for it in this
		/// class.
		/// </summary>
		public void DeleteFileObject(string path)
		{
			((IHermesTreadVerification)Device).VerifyThread();

			path = path.Replace('\\', '/');

			List<byte> data = new List<byte>();

			data.Add((byte)HermesFileIOCommand.DeleteFileObject);

			CommandBlock.AddPath(data, path);

			this.AddCommand(data);
		}

		#endregion

		#endregion

		#region	Private methods

		/// <summary>
		/// Does anything only while a local download file is open: it closes and deletes that
		/// partial file, frees every handle slot and clears the download, status and upload
		/// references.
		/// </summary>
		internal void CheckOpenFileOnHost(string closeReason)
		{
			_logger.Debug("=== CheckOpenFileOnHost(" + closeReason + ") localFileStream=" + (localFileStream == null ? "null" : "alive"));
			if (localFileStream != null)
			{
				_logger.Error("Local file <" + this.copyLocalFile + "> is open at " + closeReason + ". Close and destroy it");
				this.localFileStream.Close();
				this.localFileStream = null;
				try
				{
					if (System.IO.File.Exists(this.copyLocalFile))
						System.IO.File.Delete(copyLocalFile);
				}
				catch (Exception ex)
				{
					_logger.Debug("Could not delete file " + this.copyLocalFile + ": " + ex.ToString());
				}
				for (int i = 0; i < _files.Length; i++)
					if (this._files[i] != null)
						RemoveFile(i);

				this.copyFile = null;
				this.copyFileCallback = null;
				this.progressCallback = null;
				this.getStatusFile = null;
				this.asyncCopyFile = null;
				this.asyncCopyCallback = null;
			}
		}

		void FileIO_ReceivedCommandBlock(object sender, ReceivedCommandBlockEventArgs e)
		{
			if (e.Block.ID == 0)
			{
				byte[] data = e.Block.Commands.RawData;
				// The first byte of a service-level reply selects its kind.
				switch (data[0])
				{
				case (byte)DeviceFileIOCommands.GetCheckSum:
					// Replies that arrive with an empty queue are ignored.
					if (this._expectingChecksumActions.Count > 0)
					{
						int pos;
						string filename = CommandBlock.GetText(data, 1, out pos);
						int cksum = (int)CommandBlock.GetUInt(data, ref pos);
						// The head entry decides the consumer: a path raises the event, and a
						// delegate is matched against the res callback first, otherwise it is
						// treated as the data callback. The matched callback field is cleared
						// before the call.
						if (_expectingChecksumActions[0] is string)
						{
							if(CheckSumReceived != null)
							{
								if (CheckSumReceived != null)
									CheckSumReceived(this, new CheckSumReceivedEventArgs(filename, cksum));
							}
						}
						else
						{
							UncompressFileCheckSumCallback uncompressFileCheckSumCallback = null;
							if ((UncompressFileCheckSumCallback)_expectingChecksumActions[0] == this._uncompressFileResCheckSumCallback)
							{
								uncompressFileCheckSumCallback = _uncompressFileResCheckSumCallback;
								_uncompressFileResCheckSumCallback = null;

							}
							else 
							{
								uncompressFileCheckSumCallback = _uncompressFileDataCheckSumCallback;
								this._uncompressFileDataCheckSumCallback = null;
							}
							uncompressFileCheckSumCallback(cksum);
						}

						this._expectingChecksumActions.RemoveAt(0);
					}
					break;

				case (byte)DeviceFileIOCommands.DirEntries:
					// Parsing starts at offset 2 with byte 1 passed as a parameter; entries
					// accumulate across telegrams through the ref arguments, and the stored info
					// value doubles as the listing mode.
					File.ParseDirEntriesTelegram(data, 2, data[1], (LsDirMode)_listFileObjectInfo, ref _directoryEntries, ref _restData, ref _expectedNrOfEntries);
					// The list is delivered only once the expected number of entries has been
					// collected; the callback and list are cleared first, so a new listing can
					// start from inside the callback.
					if (_directoryEntries.Count >= _expectedNrOfEntries)
					{
						if (_listFileObjectCallback != null)
						{
							ListFileObjectCallback tmpCallback = this._listFileObjectCallback;
							this._listFileObjectCallback = null;
							ListOfFileObjects listOfFileObjects = new ListOfFileObjects(_listFileObjectInfo, _directoryEntries);
							_directoryEntries = null;
							tmpCallback(_listFileObjectCallbackArg, listOfFileObjects);
						}
					}
					break;
					
				default:
					_logger.Error("Unhandled command " + data[0].ToString("X") + " received in the FileIO Service");
					break;
				}
			}
			else
			{
				// IDs outside the handle table, or slots with no open file, are logged and
				// dropped.
				if (e.Block.ID < 0 || e.Block.ID >= _files.Length || _files[e.Block.ID] == null)
					_logger.Error("A telegram for the nonexistent FileIO subsystem with ID " + e.Block.ID + " have been received.");
				else
					this._files[e.Block.ID].FileIOFile_ReceivedCommandBlock(e.Block);
			}
		}

		#endregion
	}

	/// <summary>
	/// One directory listing entry; the constructor sets size and checksum to 0 and the owner
	/// rights to None, and parsing fills them in later.
	/// </summary>
	internal struct DirectoryEntry
	{
		public string Name;
		public DirEntryType Type;
		public int Size;
		public int CheckSum;
		public DirEntryAccessRights OwnerRights;

		internal DirectoryEntry(string name, DirEntryType type)
		{
			Name = name;
			Type = type;
			Size = 0;
			CheckSum = 0;
			OwnerRights = DirEntryAccessRights.None;
		}
	}

	/// <summary>
	/// A key and value pair from the device status.
	/// </summary>
	internal struct StatusEntry
	{
		public string Key;
		public string Value;

		internal StatusEntry(string key, string value)
		{
			Key = key;
			Value = value;
		}
	}
}
