/*
 * Collects fax image data that the client sends in FAX_DATA packets and renders it as a Bitmap on
 * request. A FIRST packet resets the margins, bounds, compression mode and buffer. Later packets
 * append their payload, and a LAST packet marks the upload complete. GetFaxBitmap then picks the
 * decoder that matches the stored compression mode, and each decoder paints set bits inside the
 * inclusive rectangle from (_leftMargin, _topMargin) to (_mostRightCol, _mostBottomRow). Clear and
 * ParseCommand deal with the outgoing CLEAR command.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Hermes.Resources;
using BitMiracle.LibTiff.Classic;
using System.IO;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.ProtocolLayer;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    [WidgetType(WidgetType.FAX)]
    class Fax : Widget
    {
        internal const int DefaultWidth = 100;
        internal const int DefaultHeight = 100;

        /// <summary>
        /// Possible compression modes.
        /// </summary>
        internal enum CompressionMode
        {
            NoCompression = 0,
            RLECompression = 1,
            CCITTCompression = 2
        }
        /// <summary>
        /// Taken from byte 10 of the first packet. A value outside the three members makes
        /// GetFaxBitmap skip decoding and return only the background.
        /// </summary>
        CompressionMode _compressionMode;

        /// <summary>
        /// Packed fax buffer
        /// </summary>
        List<byte> _buffer = new List<byte>();

        /// <summary>
        /// Specifies the left margin of the fax data
        /// </summary>
        int _leftMargin = 0;

        /// <summary>
        /// Specifies the top margin of the fax data
        /// </summary>
        int _topMargin = 0;

        /// <summary>
        /// Specifies the most right column of the fax data
        /// </summary>
        int _mostRightCol = 0;

        /// <summary>
        /// Specifies the most bottom row of the fax data
        /// </summary>
        int _mostBottomRow = 0;

        /// <summary>
        /// Will be true if a complete fax was uploaded on the client.
        /// </summary>
        bool _faxUploaded = false;

        #region construction

        public Fax(IWidgetContainer parent)
            : base(parent)
        {
        }

        ///<inheritdoc />
        internal Fax(IWidgetContainer parent, int id, string name)
            : base(parent, id, name)
        {
        }

        /// <summary>
        /// This default size matters because GetFaxBitmap sizes its bitmap by the widget's Width
        /// and Height rather than by the fax bounds.
        /// </summary>
        internal override Size InitialSize
        {
            get { return new Size(DefaultWidth, DefaultHeight); }
        }

        #endregion

        #region public
        public void Clear()
        {
            // Queues a single CLEAR byte as a set command for the client.
            this.AddSetCommand(CreateClearCommand());
        }

        #endregion

        #region internal
        internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, IResources res)
        {
            // The base widget gets the first chance, and only commands it does not consume are
            // tried here.
            bool result = base.ParseCommand(data, startPos, out endPos, res);
            if (!result)
            {
                endPos = startPos;
                try //parse
                {
                    HermesFrontendCommand cmd = (HermesFrontendCommand)data[endPos++];
                    switch (cmd)
                    {
                        case HermesFrontendCommand.CLEAR:
                            result = true;
                            break;
                        default:
                            {
                                // Undoes the read of the command byte so that endPos is back at
                                // startPos and the caller sees the command as not consumed.
                                endPos--;
                                break;
                            }
                    }//end switch
                }//end parse try
                catch (Exception e)
                {
                    throw new ParseWidgetException(this, "The command cannot be parsed --> Fax", e);
                }
            }

            return result;
        }

        internal static IList<byte> CreateClearCommand()
        {
            return new List<byte>() { (byte)HermesFrontendCommand.CLEAR };
        }

        #endregion

        #region Image buffer access

        /// <summary>
        /// Returns the fax image line by line. Each line is coded row by row into a byte array.
        /// Returns null if no fax was uploaded, yet!
        /// </summary>
        /// <returns></returns>
        public Bitmap GetFaxBitmap()
        {
            return GetFaxBitmap(Color.White, Color.Black);
        }

        /// <summary>
        /// Returns the fax image line by line. Each line is coded row by row into a byte array.
        /// Returns null if no fax was uploaded, yet!
        /// </summary>
        /// <returns></returns>
        public Bitmap GetFaxBitmap(Color bg, Color fg)
        {
            Bitmap bitmap = null;

            // Returns null until a LAST packet has arrived with data in the buffer. A new FIRST
            // packet resets _faxUploaded, so a partly received fax is not rendered.
            if (_faxUploaded && _buffer.Count > 0)
            {
                int width = Width;
                int height = Height;

                // Fax pixels beyond the widget's size are dropped by SetFaxPixel instead of
                // raising an error.
                bitmap = new Bitmap(width, height);
                //make background white:
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.FillRectangle(new SolidBrush(bg), 0, 0, width, height);
                }

                int row = _topMargin;
                int col = _leftMargin;

                //decode according to the compression mode
                switch (_compressionMode)
                {
                    case CompressionMode.NoCompression:
                        DecompressNoop(fg, bitmap);
                        break;
                    case CompressionMode.RLECompression:
                        DecompressRLE(fg, bitmap);
                        break;
                    case CompressionMode.CCITTCompression:
                        DecompressCCITT(fg, bitmap);
                        break;
                }
            }

            return bitmap;
        }

        private void DecompressCCITT(Color fg, Bitmap bitmap)
        {
            // The bounds are inclusive, so a fax running from column 10 to column 109 gives w =
            // 100.
            int w = _mostRightCol - _leftMargin + 1;
            int h = _mostBottomRow - _topMargin + 1;
            if (w <= 0 || h <= 0)
                return;

            // The received bytes form one CCITT Group 4 strip. Wrapping them in an in-memory TIFF
            // with matching tags lets LibTiff decode them.
            MemoryStream ms = new MemoryStream();

            Tiff output = Tiff.ClientOpen("fax.tiff", "w", ms, new TiffStream());
            if (output == null)
            {
                throw new Exception("Unknown error: cannot open a TIFF image");
            }

            output.SetField(TiffTag.IMAGEWIDTH, w);
            output.SetField(TiffTag.IMAGELENGTH, h);
            output.SetField(TiffTag.BITSPERSAMPLE, 1);
            output.SetField(TiffTag.SAMPLESPERPIXEL, 1);
            // The whole image is a single strip, which matches the single WriteRawStrip call
            // below.
            output.SetField(TiffTag.ROWSPERSTRIP, h);
            output.SetField(TiffTag.COMPRESSION, Compression.CCITTFAX4);
            output.SetField(TiffTag.ORIENTATION, Orientation.TOPLEFT);
            output.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            // With MINISWHITE a 1 bit means dark, which is why set bits below are painted in fg.
            output.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISWHITE);
            
            output.WriteRawStrip(0, _buffer.ToArray(), _buffer.Count);
            output.FlushData();
            output.Close();

            // Reads the TIFF back from the same memory buffer to get decoded scanlines.
            using (MemoryStream ms2 = new MemoryStream(ms.GetBuffer()))
            {
                Tiff input = Tiff.ClientOpen("read", "r", ms2, new TiffStream());

                // One bit per pixel, rounded up to whole bytes: w = 100 needs 13 bytes.
                byte[] rowBuffer = new byte[(w + 7) / 8];
                for (int row = _topMargin; row <= _mostBottomRow; row++)
                {
                    if (!input.ReadScanline(rowBuffer, row - _topMargin))
                    {
                        throw new Exception("Unknown error: cannot read the TIFF image");
                    }

                    for (int col = _leftMargin; col <= _mostRightCol; col++)
                    {
                        // Bits are packed most significant first. Column offset 9 falls in byte 1
                        // at bit 6.
                        int bit = 7 - ((col - _leftMargin) % 8);
                        int idx = (col - _leftMargin) / 8;
                        if ((rowBuffer[idx] & (1 << bit)) != 0)
                            SetFaxPixel(bitmap, col, row, fg);
                    }

                }
            }
        }

        void DecompressRLE(Color fg, Bitmap bitmap)
        {
            int row = _topMargin;
            int col = _leftMargin;
            for (int i = 0; i < _buffer.Count; i++)
            {
                // A zero byte followed by a count byte n encodes (n+1)*8 white pixels, so n = 3
                // skips 32 pixels. A zero that is the last byte is read as eight literal pixels
                // instead.
                if (_buffer[i] == 0 && i < _buffer.Count - 1)
                {
                    //white filler
                    if (!AdvancePixels(ref row, ref col, (_buffer[++i] + 1) * 8))
                        return;
                }
                else
                {
                    // Any other byte holds eight literal pixels, most significant bit first.
                    for (int bit = 7; bit > -1; bit--)
                    {
                        int bittest = _buffer[i] & (1 << bit);
                        if (bittest != 0)
                            SetFaxPixel(bitmap, col, row, fg);

                        if (!AdvancePixels(ref row, ref col, 1))
                            break;
                    }
                }

                // Stops once the position has moved below the last fax row, even if bytes remain.
                if (row > _mostBottomRow)
                    return;
            }
        }

        void DecompressNoop(Color fg, Bitmap bitmap)
        {
            // In uncompressed mode the bits run on across rows with no padding at row ends.
            // Decoding stops early if the buffer runs out.
            int cur = 0;
            int bit = 7;
            for (int r = _topMargin; r <= _mostBottomRow; r++)
            {
                for (int c = _leftMargin; c <= _mostRightCol; c++)
                {
                    if (cur >= _buffer.Count)
                        return;

                    if ((_buffer[cur] & (1 << bit)) != 0)
                        SetFaxPixel(bitmap, c, r, fg);

                    bit--;
                    if (bit < 0)
                    {
                        cur++;
                        bit = 7;
                    }
                }
            }
        }

        /// <summary>
        /// Sets a pixel of the fax bitmap if the position lies within the bitmap.
        /// </summary>
        private static void SetFaxPixel(Bitmap bitmap, int col, int row, Color fg)
        {
            if (col >= 0 && row >= 0 && col < bitmap.Width && row < bitmap.Height)
                bitmap.SetPixel(col, row, fg);
        }

        /// <summary>
        /// Advances current reading position (returns true when there was something to advance, otherwise false).
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <param name="nrPixels"></param>
        /// <returns></returns>
        private bool AdvancePixels(ref int row, ref int col, int nrPixels)
        {
            bool paintTest = true;
            // Each time the column passes the right edge it wraps back by the fax width and moves
            // down one row. With columns 0 to 99, col 95 plus 32 becomes 27 on the next row.
            // Returns false once the row passes _mostBottomRow.
            col += nrPixels;
            while (col > _mostRightCol && paintTest)
            {
                col -= (_mostRightCol - _leftMargin + 1);
                row++;
                paintTest = row <= _mostBottomRow || (row == _mostBottomRow && !(col > _mostRightCol));
            }
            return paintTest;
        }

        #endregion

        #region decode command

        internal override bool DecodeReceivedCommandBlock(ICommandBlock data)
        {
            // Blocks addressed to other widgets are refused. Any block with this ID counts as
            // handled, even one with an unknown command.
            if (ID != data.ID)
                return false;

            DataPackageView view = data.CommandData;
            byte cmd = view[0];
            switch (cmd)
            {
                case (byte)HermesBackendCommand.FAX_DATA:
                    // First-packet layout after the command and flag bytes: left, top, width and
                    // height as unsigned shorts at offsets 2, 4, 6 and 8, compression at 10,
                    // payload length at 11 and payload from 12. Later packets carry the length at
                    // 2 and the payload from 3.
                    byte flags = view[1];
                    //first packet of fax data stream
                    if ((flags & (int)FaxtPackage.FIRST) != 0)
                    {
                        _faxUploaded = false;

                        _leftMargin = CommandBlock.GetUShort(view, 2);
                        _topMargin = CommandBlock.GetUShort(view, 4);
                        // Width and height become inclusive bounds: left 10 with width 100 gives
                        // _mostRightCol 109.
                        _mostRightCol = _leftMargin + CommandBlock.GetUShort(view, 6) - 1;
                        _mostBottomRow = _topMargin + CommandBlock.GetUShort(view, 8) - 1;
                        _compressionMode = (CompressionMode)view[10];
                        // Data from any earlier transfer is discarded.
                        _buffer.Clear();

                        if (view[11] > 0)
                            _buffer.AddRange(view.GetSubView(12, view[11]));
                    }
                    else
                        _buffer.AddRange(view.GetSubView(3, view[2]));

                    //last packet of fax data stream
                    if ((flags & (int)FaxtPackage.LAST) != 0)
                    {
                        _faxUploaded = true;
                    }
                    break;
                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Bit flags tested against byte 1 of each FAX_DATA packet.
        /// </summary>
        private enum FaxtPackage : byte
        {
            FIRST = 1,
            LAST = 2
        }

        #endregion

    }
}
