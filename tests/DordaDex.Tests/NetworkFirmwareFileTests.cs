using System;
using System.IO;
using System.Linq;
using AlroVo;
using Xunit;

namespace DordaDex.Tests
{
    public class NetworkFirmwareFileTests
    {
        [Fact]
        public void Omb2FirmwareBecomesStartTelegramBlocksAndReboot()
        {
            // header: start sector 1, two sectors, target sector 0x0123; the image follows at 128
            byte[] file = new byte[128 * 3];
            file[8] = 1; file[10] = 2; file[12] = 0x23; file[13] = 0x01;
            for (int i = 128; i < file.Length; i++) file[i] = (byte)i;
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, file);
            try
            {
                byte[][] telegrams = Omb2Update.getWriteFlashTelegrams(path, true).ToArray();

                Assert.Equal(4, telegrams.Length);
                Assert.Equal(new byte[] { 0x80, 0x55, 0xAA }, telegrams[0]);
                Assert.Equal(new byte[] { 0x80, 0x23, 0x01 }, telegrams[1].Take(3));
                Assert.Equal(file.Skip(128).Take(128), telegrams[1].Skip(3));
                Assert.Equal(new byte[] { 0x80, 0x24, 0x01 }, telegrams[2].Take(3));
                Assert.Equal(file.Skip(256).Take(128), telegrams[2].Skip(3));
                Assert.Equal(new byte[] { 0x00 }, telegrams[3]);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
