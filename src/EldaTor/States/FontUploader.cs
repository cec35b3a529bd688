using System;
using System.IO;

namespace EldaTor.States
{
	/// <summary>
	/// Reads a font stream in 128-byte chunks; chunk numbers count down from fullSize/128 to 0.
	/// </summary>
	public class FontUploader
	{
        private Stream _fstream;
		private string _devFilePath;
		private Device _dev;
		private long _fullSize;
		private int _blocks;
		private int _currentBlock;
        private int _chunkSize = 128;

        public FontUploader(Device dev, Stream stream, string targetFilename)
		{
			
			_dev = dev;
			_devFilePath = targetFilename;
            _fstream = stream;
			_fullSize = stream.Length;
			// Integer division, so a size under 128 gives zero blocks; the progress value below
			// then reports 100.
			_blocks = System.Convert.ToInt32(_fullSize/_chunkSize);
			_currentBlock = _blocks;
		}
		

        public void abort()
        {
            _fstream.Close();
        }
		/// <summary>
		/// Gibt den als nächsten hochzuladenden Chunk im Parameter buf zurück, liefert -1 wenn kein weiterer Block zum Hochladen anliegt.
		/// </summary>
		/// <returns></returns>
		public int nextChunk(out byte[] buf)
		{
			buf = new byte[_chunkSize];
            
            // Block number 0 is still returned, so up to blocks+1 reads are tried; a short read
            // returns the remaining bytes padded with zeros to a whole block, an empty read ends
            // the upload and closes the stream.
            if (_currentBlock >= 0)
            {
                if (_fstream.Read(buf, 0, _chunkSize) > 0)
                {
                    int ret = _currentBlock;
                    _currentBlock--;
                    _dev.Progress = _blocks > 0 ? Math.Min(100, 100 - System.Convert.ToInt32((_currentBlock * 100.0) / _blocks)) : 100;
						
                    return ret;
                }
                else
                {
                    _fstream.Close();
                    return -1;
                }
            }
            else
            {
                _fstream.Close();
                return -1;
            }
        }
    }
}
