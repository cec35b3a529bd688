using System.Text;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.OMCmdSequences;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using Xunit;

namespace DordaDex.Tests
{
    public class ClassicCommandBuilderTests
    {
        [Fact]
        public void ScreenCommandsAreCollectedInOrderAndANewListStartsAfterSending()
        {
            IDonCommands commands = CommandSequenceBuilder.CreateDONCommandBuilder(GALVONIADeviceType.DON, null);

            commands.ClearScreen();
            commands.Locate(20, 2, Orientation.Graphic);
            commands.PrintText("Home");
            commands.TouchButton("Quit", 103, true);

            Assert.Equal(4, commands.CommandList.Count);
            Assert.Equal(new byte[] { 0x1B, 0x43, 0x1B, 0x50, 1, 20, 2, (byte)'H', (byte)'o', (byte)'m', (byte)'e',
                                      0x1B, 0x8E, 3, 103, 0x18, (byte)'Q', (byte)'u', (byte)'i', (byte)'t', 0 },
                         commands.CommandList.RawData);

            // the device drops the list once it has sent it; the states then read and fill a new one
            commands.CommandList = null;
            Assert.Empty(commands.CommandList);
            commands.SendSequence(new byte[] { 0x00 });
            Assert.Equal(new byte[] { 0x00 }, commands.CommandList.RawData);
        }

        [Fact]
        public void BeltPrinterCommandsExistOnlyWithBluetoothAndJoinTheDeviceList()
        {
            IMaxCommands withoutBluetooth = CommandSequenceBuilder.CreateMAXCommandBuilder(GALVONIADeviceType.MAX, null, new Options());
            IMaxCommands commands = CommandSequenceBuilder.CreateMAXCommandBuilder(GALVONIADeviceType.MAX, null, new Options { BluetoothAvailable = true });

            commands.GetKeybordBuffer();
            commands.BeltPrinter.PrintText("ab", Encoding.ASCII);

            Assert.Null(withoutBluetooth.BeltPrinter);
            Assert.Equal(new byte[] { 0x1B, 0x4B, 0x1B, 0xAF, 3, 2, (byte)'a', (byte)'b' }, commands.CommandList.RawData);
        }

        private class Options : IDeviceOptions
        {
            public bool BluetoothAvailable { get; set; }
            public bool OrderCardAvailable { get; set; }
            public bool MagneticCardReaderAvailable { get; set; }
            public bool ISOTransponderAvailable { get; set; }
            public bool LegicTransponderAvailable { get; set; }
            public bool BarcodeScannerAvailable { get; set; }
        }
    }
}
