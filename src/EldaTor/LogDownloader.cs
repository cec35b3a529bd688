/*
 * Downloads chosen log directories and top-level log files from a device into an output folder and
 * packs them into one zip, in two passes driven by event callbacks. The first pass (_calcOnly
 * true) lists the root, keeps the requested directories found there, and walks them and the ".."
 * listing only to sum file sizes. CalcDone then restores the directory stack and repeats the walk,
 * this time downloading each file. Each callback starts the next step through nextDir, nextFile or
 * finitoDirs, so the walk's state lives in _lsState, the directory stack, _info and _doneStack.
 * After the top files a status file is fetched, everything is zipped and Done reports Okay; a
 * timeout, failed download or abort reports Done earlier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using AlroVo;
using GALVONIA.ZalmetroDRV.Hermes.FileIO;
using System.IO.Ports;
using EldaTor;
using GALVONIA.ZalmetroDRV.Devices.Hermes;
using File = System.IO.File;


namespace EldaTor
{
   internal class LogDownloader :IZalmetroTimerUser, ILogDownloader
    {
        /// <summary>
        /// Phase of the walk: lsRootDir while the root is listed, lsDir while log directories are
        /// walked, and lsTopDir while files from the ".." listing are downloaded; downloader_Done
        /// uses it to name and finish files.
        /// </summary>
        private enum LS_STATE { lsRootDir, lsDir, lsTopDir }
        /// <summary>
        /// queued holds the file entries of the current directory still to process; calculatedSize
        /// is the byte total from the size pass and the denominator of every percentage;
        /// processedSize counts bytes downloaded in the second pass.
        /// </summary>
        struct Info
        {
            public Stack<DirectoryEntry> queued;
            public long calculatedSize;
            public long processedSize;
        };

        private DeviceHermes _device;
        private string _currentDir;
        private string _zipFileName = "logfile.zip";

        /// <summary>
        /// Directories still to walk: the constructor fills it, ls_Done replaces it with the
        /// requested names found on the root and pushes subdirectories as they turn up.
        /// </summary>
        private Stack<string> _dirStack = new Stack<string>();
        /// <summary>
        /// Snapshot taken in Start and restored by LogDownloader_CalcDone, so the download pass
        /// walks the list again.
        /// </summary>
        private Stack<string> _dirStackCopy;
        /// <summary>
        /// Entries of the form "path on disk|name in zip" for every file written; compressDir reads
        /// them.
        /// </summary>
        private Stack<string> _doneStack = new Stack<string>();

        private StringCollection _logfilesTop;
        private List<byte> _fileData = new List<byte>();

        private string _outDir;

        private LS_STATE _lsState;
        private Info _info;

        private int _dirCnt;
        /// <summary>
        /// True during the size pass; LogDownloader_CalcDone sets it false.
        /// </summary>
        private bool _calcOnly = true;
        private FileDownloader downloader = null;
        private StatusDownloader statusDownloader = null;

        private bool _abort = false;
        /// <summary>
        /// Last percentage sent to the device, so downloadProgress updates it only when it changes.
        /// </summary>
        private int prevPerc = -1;

        private EldaTor _lib;

        public LogDownloader(Device dev, string[] logdirs, string[] logfilesTop, string outDir, EldaTor lib)
        {
            _lib = lib;
            _device = (DeviceHermes) dev;
            _outDir = outDir;
            _info.queued = new Stack<DirectoryEntry>();

            _dirCnt = logdirs.Length;
            _logfilesTop = new StringCollection();

            foreach (string s in logfilesTop)
                _logfilesTop.Add(s);

            foreach (string d in logdirs)
                _dirStack.Push(d);
        }

        public string LogId
        {
            get { return "LogDownloader " + _device.Serialnumber.ToString(); }
        }

        public event EldaTorActionEventHandler Done;
        public event EldaTorActionEventHandler CalcDone;

        /// <summary>
        /// _abort is checked by nextDir and nextFile before their next step. A running
        /// FileDownloader gets its own abort flag; with none, Abort is reported here directly. The
        /// output folder is deleted in both cases.
        /// </summary>
        public void AbortDownload()
        {
            ZalmetroLog.WriteLine(_device.Serialnumber + " Abort");
            _abort = true;
            ZalmetroTimer.StopWatching(this);

            if (downloader != null)
                downloader.abort = true;
            else
                download_aborted();
            
            if (Directory.Exists(_outDir))
                Directory.Delete(_outDir, true);
        }

        public void Start()
        {
            LibManager.EldaTorInstance.SendActionStartedByDeviceEvent(_device, true, false, EldaTor.ShutDownAction.Prevent);
            try
            {
                // If the device refuses the logfile_downloading state, Start returns without
                // starting anything.
                _device.Status = Device.Stati.logfile_downloading;
            }
            catch (Exception ex)
            {
                ZalmetroLog.log(ZalmetroLog.LogType.Statechange, "Could not change state: " + ex.ToString());
                return;
            }
            
            _abort = false;
            // CheckAlive stays off for the whole run and is switched back on by the timeout,
            // download-error and status-finished paths.
            _device.CheckAlive = false;
            _info.calculatedSize = 0;

            // This watchdog covers the root listing; ls_Done stops it and nextDir re-arms it for
            // each directory.
            ZalmetroTimer.Watch(this, LibManager.EldaTorInstance.DefaultTimeout, 0);
            _lsState = LS_STATE.lsRootDir;
            // new Stack(stack) pushes the elements in enumeration order, top first, so the copy
            // pops in the reverse order of _dirStack.
            _dirStackCopy = new Stack<string>(_dirStack);
            CalcDone += new EldaTorActionEventHandler(LogDownloader_CalcDone);

            if (_dirStack.Count > 0)
            {
                if (!nextDir())
                    Done(this, new EldaTorActionEventArgs(EldaTorActionResult.Abort));
            }
        }

        /// <summary>
        /// Bytes so far are processedSize plus the readBytes value reported by the downloader.
        /// Example: calculatedSize 2000, processedSize 500 and readBytes 250 give 37.5, which is
        /// rounded away from zero to 38.
        /// </summary>
        private void downloadProgress(int readBytes, object callbackArg)
        {
            double a = (double)_info.processedSize + (double)readBytes;
            double ret = _info.calculatedSize;

            int percent = (int)Math.Round((100.0 * a / ret), 0, MidpointRounding.AwayFromZero);
            if (percent != prevPerc)
            {
                ZalmetroLog.WriteLine(_device + " ************* PERCENT: " + percent + " (bytes=" + readBytes + ")");
                prevPerc = percent;
                _device.Progress = percent;
            }
        }

        /// <summary>
        /// A result other than Okay ends the run with that same result. Otherwise the file is
        /// written, counted and the next step is started.
        /// </summary>
        private void downloader_Done(object sender, EldaTorActionEventArgs e)
        {
            if (e.Result != EldaTorActionResult.Okay)
            {
                ZalmetroLog.WriteLine(_device + " Download result " + e.Result + " - Stop download");
                _device.CheckAlive = true;
                Done(this, e);
            }
            else
            {
                string tmpP = ((FileDownloader)sender).Filepath;
                string tmpDir = _outDir;

                // Top-level files are listed under "..", so their path carries "../"; removing it
                // keeps them inside _outDir and at the root of the zip.
                if (_lsState == LS_STATE.lsTopDir)
                    tmpP = Regex.Replace(tmpP, @"\.\./" , "");
                // Example: with _outDir "out" and a path "logs/a.log", the file lands at
                // out/logs/a.log. A rooted path replaces _outDir in Path.Combine, and
                // isInsideOutDir then decides whether it is kept.
                string outpath = Path.Combine(tmpDir, tmpP);

                ZalmetroLog.WriteLine(_device + " download_FILE completed..............:" + outpath);

                List<byte> data = ((FileDownloader)sender).FileData;
                // processedSize grows by the whole file, so this percentage is the share of
                // completed files; 1500 of 2000 bytes gives 75.
                _info.processedSize += data.Count;

                double a = (double)_info.processedSize;
                double ret = _info.calculatedSize;
                
                int percent = (int)Math.Round((100.0 * a / ret), 0, MidpointRounding.AwayFromZero);
                _device.Progress = percent;

                // A file whose resolved path leaves _outDir is neither written nor zipped, but it
                // still counts toward progress.
                if (isInsideOutDir(outpath))
                {
                    file_put_contents(outpath, data);
                    // The zip entry name is the device-relative path, not the local one.
                    _doneStack.Push(outpath + "|" + tmpP);
                }
                else
                {
                    ZalmetroLog.WriteLine(_device + " skipping file outside output directory: " + tmpP);
                }

                // When nothing is left, the top-file phase moves on to the status file, and the
                // directory phase goes on to the ".." listing.
                if (!processNext())
                {
                    if (_lsState == LS_STATE.lsTopDir)
                        finito();
                    else
                        finitoDirs();
                }
            }
        }

        /// <summary>
        /// Starts the download pass. _lsState is still lsDir from the size pass, so nextDir skips
        /// the root listing and pops straight from the restored snapshot, which holds the
        /// constructor's directories rather than the root-filtered set.
        /// </summary>
        private void LogDownloader_CalcDone(object sender, EldaTorActionEventArgs e)
        {
            ZalmetroTimer.StopWatching(this);
            ZalmetroLog.WriteLine(_device + " ************* CALCULATED_SIZE:" + _info.calculatedSize);
            _info.processedSize = 0;
            _dirStack = _dirStackCopy;
            _calcOnly = false;

            if (_dirStack.Count > 0)
            {
                if (!nextDir())
                    Done(this, new EldaTorActionEventArgs(EldaTorActionResult.Abort));
            }
        }

        private void ls_Done(object sender, EldaTorActionEventArgs e)
        {
            ZalmetroTimer.StopWatching(this);
            ZalmetroLog.WriteLine(_device.Serialnumber + " ls_done");

            if (_lsState == LS_STATE.lsRootDir)
            {
                // Wir sind im ROOT-Verzeichnis
                ZalmetroLog.WriteLine(_device + " found following directories on root:");
                ZalmetroLog.WriteLine(_device + " ==============================");

                // Only requested names that exist as directories on the root are kept, matched by
                // exact name; any other requested name is dropped without notice.
                Stack<string> keepDirs = new Stack<string>();

                foreach (DirectoryEntry di in ((LS)sender).DirEntries)
                {
                    if (di.Type == DirEntryType.Directory)
                    {
                        ZalmetroLog.WriteLine(_device + " " + di.Name);

                        if (_dirStack.Contains(di.Name))
                            keepDirs.Push(di.Name);
                    }
                }

                _dirStack = keepDirs;
                _lsState = LS_STATE.lsDir;

                if (_dirStack.Count > 0)
                {
                    if (!nextDir())
                        Done(this, new EldaTorActionEventArgs(EldaTorActionResult.Abort));
                }
                else
                    finitoDirs();
            }
            else
            {
                // A fresh queue for this directory; the file pushed last is processed first.
                _info.queued = new Stack<DirectoryEntry>();

                foreach (DirectoryEntry di in ((LS)sender).DirEntries)
                {
                    if (di.Type == DirEntryType.File)
                    {
                        ZalmetroLog.WriteLine(_device + " download_COUNT:" + ((LS)sender).DirEntries.Count + "/" + di.Size);
                        
                        // The .tag marker that nextDir writes into each walked directory is
                        // neither counted nor downloaded.
                        if (".tag".Equals(di.Name))
                        {
                            continue;
                        }

                        _info.queued.Push(di);

                        // Sizes are summed only in the size pass; the download pass queues the
                        // same files without counting them again.
                        if (_calcOnly)
                            _info.calculatedSize += di.Size;
                    }
                    else
                    {
                        // Subdirectories are pushed with their full relative path, so a dot-named
                        // one contains "/." and nextDir later skips it.
                        _dirStack.Push(_currentDir + "/" + di.Name);
                    }
                }

                // processNext returns false when no files or directories remain, or when an abort
                // stopped nextFile or nextDir.
                if (!processNext())
                {
                    ZalmetroLog.WriteLine(_device.Serialnumber + " processNext returned false _abort=" + _abort);
                    if (!_abort)
                        finitoDirs();
                    else
                        Done(this, new EldaTorActionEventArgs(EldaTorActionResult.Abort));
                }
            }
        }

        /// <summary>
        /// Handles the ".." listing, where only files named in logfilesTop count. The size pass
        /// adds their sizes and raises CalcDone. The download pass queues them and switches to
        /// lsTopDir. If nothing was queued, processTopFiles returns false and Done reports Abort.
        /// </summary>
        private void ls_Done2(object sender, EldaTorActionEventArgs e)
        {
            ZalmetroLog.WriteLine(_device.Serialnumber + " ls_done2");

            foreach (DirectoryEntry di in ((LS)sender).DirEntries)
            {
                if (di.Type == DirEntryType.File)
                {
                    if (_calcOnly)
                    {
                        if (_logfilesTop.Contains(di.Name))
                            _info.calculatedSize += di.Size;
                    }
                    else
                    {
                        if (_logfilesTop.Contains(di.Name))
                            _info.queued.Push(di);
                    }
                }
            }

            if (!_calcOnly)
            {
                _lsState = LS_STATE.lsTopDir;
                if (!processTopFiles())
                    Done(this, new EldaTorActionEventArgs(EldaTorActionResult.Abort));
            }
            else
            {
                CalcDone(this, new EldaTorActionEventArgs(EldaTorActionResult.Okay));
            }
        }

        private void statusDownloader_StatusDownloadFinished(object sender, EldaTorActionEventArgs e)
        {
            // An abort meanwhile has reported Done and deleted the output folder.
            if (_abort)
                return;
            // Writes the device status as key=value lines, adds the file to _doneStack, zips
            // everything and reports Okay.
            string path = Path.Combine(_outDir, "status.txt");
            StreamWriter sw = new StreamWriter(path);

            foreach (KeyValuePair<string, string> line in statusDownloader.Status)
                sw.WriteLine(line.Key + "=" + line.Value);

            sw.Close();

            downloader = null;
            statusDownloader = null;

            _doneStack.Push(path + "|" + Path.GetFileName(path));
            compressDir();
            _device.CheckAlive = true;
            Done(this, new EldaTorActionEventArgs(EldaTorActionResult.Okay));
        }

        /// <summary>
        /// Watchdog expiry: stops watching and ends the run with Timeout through watchdog_Elapsed.
        /// </summary>
        public void ZalmetroTimerElapsed(int callbackArg) {
            ZalmetroTimer.StopWatching(this);
            watchdog_Elapsed(this, EventArgs.Empty);
        }

        private void watchdog_Elapsed(object sender, EventArgs e)
        {
            _device.CheckAlive = true;
            Done(this, new EldaTorActionEventArgs(EldaTorActionResult.Timeout));
        }

        private void download_aborted()
        {
            ZalmetroLog.WriteLine(_device.Serialnumber + " download aborted");
            if (Done!= null)
            {
                Done(this, new EldaTorActionEventArgs(EldaTorActionResult.Abort));
            }
        }

        /// <summary>
        /// Streams every file in _doneStack into logfile.zip at level 9 in 4096-byte chunks and
        /// deletes each source after copying it. _doneStack enumerates newest first, so status.txt
        /// is the first entry.
        /// </summary>
        private void compressDir()
        {
            string zipPath = Path.Combine(_outDir, _zipFileName);

            using (ZipOutputStream ostream = new ZipOutputStream(File.Create(zipPath)))
            {
                ostream.SetLevel(9);

                byte[] buffer = new byte[4096];
                foreach (string d in _doneStack)
                {
                    string[] path = d.Split('|');
                    string originalFile = path[0];
                    string zipPathntry = path[1];

                    if (File.Exists(originalFile))
                    {
                        ZipEntry entry = new ZipEntry(zipPathntry);
                        entry.DateTime = DateTime.Now;

                        ostream.PutNextEntry(entry);

                        using (FileStream fileStream = File.OpenRead(originalFile))
                        {
                            int sourceBytes;
                            do
                            {
                                sourceBytes = fileStream.Read(buffer, 0, buffer.Length);
                                ostream.Write(buffer, 0, sourceBytes);
                            } while (sourceBytes > 0);
                        }

                        File.Delete(originalFile);

                        // A folder left with no files directly in it is removed together with its
                        // subfolders. _outDir itself still holds the zip being written, so it is
                        // not removed here.
                        if (Directory.GetFiles(Path.GetDirectoryName(originalFile)).Length == 0)
                        {
                            Directory.Delete(Path.GetDirectoryName(originalFile), true);
                        }
                    }
                }
                ostream.Finish();
                ostream.Close();
            }
        }

        /// <summary>
        /// Returns false only when aborted; when only hidden dirs remain it goes on with the
        /// top-level files.
        /// </summary>
        private bool nextDir()
        {
            ZalmetroLog.WriteLine(_device.Serialnumber + " nextDir _abort=" + _abort);
            if (_abort)
                return false;

            if (_lsState == LS_STATE.lsRootDir)
            {
                // The root is listed with an empty path; the watchdog armed in Start covers it.
                _currentDir = "";
                LS tmpLS = new LS(_device, _currentDir);
                tmpLS.Done += new EldaTorActionEventHandler(ls_Done);
                tmpLS.Start();
            }
            else
            {
                // remove system/magic directories
                while(_dirStack.Count > 0 && (_dirStack.Peek().StartsWith(".") || _dirStack.Peek().IndexOf("/.") > 0))
                    _currentDir = _dirStack.Pop();
                // NEXT DIR
                if (_dirStack.Count > 0)
                {
                    // Example: with ".hidden", "logs/.cache" and "logs" on the stack, the loop
                    // above pops the first two, because one starts with a dot and the other has
                    // "/." past index 0; "logs" is taken here.
                    _currentDir = _dirStack.Pop();
                    // An empty .tag file is created in the directory before it is listed; ls_Done
                    // filters that name out.
                    SimpleFileUploader u = new SimpleFileUploader(_device, _currentDir + "/.tag");
                    u.start();
                    LS tmpLS = new LS(_device, _currentDir);
                    tmpLS.Done += new EldaTorActionEventHandler(ls_Done);
                    // Re-armed for each directory; ls_Done stops it when the listing returns.
                    ZalmetroTimer.Watch(this, LibManager.EldaTorInstance.DefaultTimeout);
                    tmpLS.Start();
                }
                else
                    finitoDirs();
            }

            return true;
        }

        /// <summary>
        /// Returns true whenever not aborted, even when the queue is empty and nothing is started.
        /// In the size pass nothing is transferred: it moves straight on, recursing through
        /// processNext once per queued file.
        /// </summary>
        private bool nextFile()
        {
            ZalmetroLog.WriteLine(_device.Serialnumber + " nextFile _abort=" + _abort);
            if (_abort)
                return false;

            if (_info.queued.Count > 0)
            {
                DirectoryEntry d = _info.queued.Pop();
                string filename = d.Name;
                string actualPath = _currentDir + "/" + filename;

                if (_calcOnly)
                {
                    if (!processNext())
                        finitoDirs();
                }
                else
                {
                    ZalmetroLog.WriteLine(_device + " NEXT file: " + actualPath);
                    // The path is relative to the device, such as "logs/a.log", or "../x.txt" for
                    // top-level files.
                    downloader = new FileDownloader((Device) _device, actualPath, downloadProgress);

                    downloader.FileDownloadFinished += new EldaTorActionEventHandler(downloader_Done);
                    downloader.start();
               }
            }

            return true;
        }

        /// <summary>
        /// Files of the current directory come before further directories, so a directory's files
        /// are finished before its subdirectories are listed.
        /// </summary>
        private bool processNext()
        {
            if (_info.queued.Count > 0)
            {
                return nextFile();
            }
            else if (_dirStack.Count > 0)
            {
                return nextDir();
            }

            return false;
        }

        /// <summary>
        /// Used only in lsTopDir, so remaining directories are not visited again.
        /// </summary>
        private bool processTopFiles()
        {
            if (_info.queued.Count > 0)
            {
                return nextFile();
            }

            return false;
        }

        private void finito()
        {
            // Clearing the last file downloader makes AbortDownload from here on report Abort
            // itself instead of flagging a finished downloader.
            downloader = null;

            statusDownloader = new StatusDownloader(_device);
            statusDownloader.StatusDownloadFinished += new EldaTorActionEventHandler(statusDownloader_StatusDownloadFinished);
            statusDownloader.start();
        }

        /// <summary>
        /// Both passes list ".." with ls_Done2, which checks _calcOnly itself.
        /// </summary>
        private void finitoDirs()
        {
            LS tmpLS;
            if (_calcOnly)
            {
                _currentDir = "..";
                tmpLS = new LS(_device, _currentDir);
                tmpLS.Done += new EldaTorActionEventHandler(ls_Done2);
                tmpLS.Start();
            }
            else
            {
                _currentDir = "..";
                tmpLS = new LS(_device, _currentDir);
                tmpLS.Done += new EldaTorActionEventHandler(ls_Done2);
                tmpLS.Start();
            }
        }

        /// <summary>
        /// Compares resolved absolute paths without regard to case. The trailing separator keeps a
        /// sibling such as /data/out2 from matching a base of /data/out. An empty _outDir means the
        /// current directory, and a path that cannot be resolved counts as outside.
        /// </summary>
        private bool isInsideOutDir(string path)
        {
            try
            {
                string baseDir = Path.GetFullPath(string.IsNullOrEmpty(_outDir) ? "." : _outDir);
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    baseDir += Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates any missing parent folders and overwrites an existing file.
        /// </summary>
        private void file_put_contents(string filename, List<byte> data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            BinaryWriter bw = new BinaryWriter(File.Open(filename, FileMode.Create));
            Byte[] d = data.ToArray();
            bw.Write(d);
            bw.Close();
        }
    }
}
