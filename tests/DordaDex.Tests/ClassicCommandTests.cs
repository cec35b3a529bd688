using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Utils;
using Xunit;

namespace DordaDex.Tests
{
    public class ClassicCommandTests
    {
        [Fact]
        public void SaveSequenceBlockFramesItsBlocksBehindTheHeader()
        {
            ICommand save = new SaveSquenceBlock(new ISequenceBlock[] { new Block(0x1234, 7, 8), new Block(0x0056, 9) })
            {
                SyncNumber = 5,
                ExecuteAfterSave = true
            };

            Assert.Equal(new byte[] { 0x1B, 0xB8, 5, 0x82, 0x34, 0x12, 2, 7, 8, 0x56, 0x00, 1, 9 }, save.RawData);
            Assert.Equal(13, save.RawDataLength);
        }

        private class Block : ISequenceBlock
        {
            public Block(int address, params byte[] data)
            {
                Address = address;
                Data = new BaseCommand(data);
            }

            public int Address { get; private set; }

            public ICommand Data { get; private set; }
        }
    }
}
