/*
 * Builds the byte payload for a command that stores up to 31 sequence blocks. The payload is a
 * four-byte header followed, for each block, by a two-byte little-endian address, a one-byte data
 * length and the block's data. The body and its length are computed lazily and cached, and
 * assigning Sequences clears both caches. The header is rewritten on every RawData read, so
 * changes to SyncNumber and ExecuteAfterSave take effect without a rebuild.
 */
using System;

namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic
{
    /// <summary>
    ///  Command to save sequence blocks
    /// </summary>
    internal class SaveSquenceBlock : GALVONIA.ZalmetroDRV.ProtocolLayer.CommandImpl, ISaveSequenceBlockCommand
    {

        /// <summary>
        /// Always reports false, and assignments are ignored.
        /// </summary>
        public override bool Sensitive
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        private ISequenceBlock[] _sequenceBlocks = null;

        private int _rawDataLength = -1;

        private byte[] _rawData = null;

        private byte _syncNumber = 0;

        private bool _executeAfterSave = false;

        /// <summary>
        /// Goes through the Sequences setter, so the 31-block limit applies here too.
        /// </summary>
        internal SaveSquenceBlock(ISequenceBlock[] seqBlocks)
        {
            this.Sequences = seqBlocks;
        }

        public byte[] RawData
        {
            get
            {
                if (_rawData == null)
                {
                    // Block bodies are written only on the first read after Sequences is set.
                    // Later changes to a block's data are not picked up until Sequences is
                    // assigned again.
                    this._rawData = new byte[this.RawDataLength];
                    int offset = 4;
                    for (int blockIndex = 0; blockIndex < this.Sequences.Length; blockIndex++)
                    {
                        ISequenceBlock seqBlock = this.Sequences[blockIndex];
                        this._rawData[offset++] = (byte)(seqBlock.Address & 0x00ff);
                        this._rawData[offset++] = (byte)((seqBlock.Address & 0xff00) >> 8);
                        this._rawData[offset++] = (byte)seqBlock.Data.RawDataLength;
                        Buffer.BlockCopy(seqBlock.Data.RawData, 0, this._rawData, offset,
                                         seqBlock.Data.RawDataLength);
                        offset += seqBlock.Data.RawDataLength;
                    }
                }
                _rawData[0] = 0x1b;
                _rawData[1] = 0xb8;
                _rawData[2] = this.SyncNumber;
                // The high bit flags execute-after-save and the low bits carry the block count,
                // which fits because the setter caps it at 31. For example, three blocks with
                // ExecuteAfterSave give 0x83.
                _rawData[3] = (byte)((this.ExecuteAfterSave ? 0x80 : 0) + this.Sequences.Length);
                return _rawData;
            }
            set { throw new NotSupportedException("Use Sequences property instead."); }
        }

        public int RawDataLength
        {
            get
            {
                if (_rawDataLength == -1)
                {
                    _rawDataLength = 0;
                    for (int blockIndex = 0; blockIndex < this._sequenceBlocks.Length; blockIndex++)
                    {
                        _rawDataLength += 3; //Address of sequence block + length as byte
                        _rawDataLength += this._sequenceBlocks[blockIndex].Data.RawDataLength;
                    }
                    // For two blocks with 5 and 10 data bytes the total is (3 + 5) + (3 + 10) + 4
                    // = 25.
                    _rawDataLength += 4; //header incl. sync number (4)
                }
                return _rawDataLength;
            }
        }

        public ISequenceBlock[] Sequences
        {
            get
            {
                return _sequenceBlocks;
            }
            set
            {
                if (value.Length > 31)
                    throw new ArgumentOutOfRangeException("Only up to 31 sequences can be stored in one single command");
                _sequenceBlocks = value;
                _rawDataLength = -1;
                _rawData = null;
            }
        }

        public byte SyncNumber
        {
            get
            {
                return _syncNumber;
            }
            set
            {
                _syncNumber = value;

            }
        }

        public bool ExecuteAfterSave
        {
            get
            {
                return _executeAfterSave;
            }
            set
            {
                _executeAfterSave = value;
            }
        }


    }

}
