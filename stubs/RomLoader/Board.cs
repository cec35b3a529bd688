// Stand-in for the controller (STM32) of a Columbus board (a device, not rebuilt): it sits on the far end of the
// serial line that the program names for the board class (COM7 for a Columbus 500/700, COM5 for a 300; Mono opens such
// a name as a path in its working folder, so a socat link of that name there serves). The RadPC stand-in appends the
// pin levels the program sets to the file named by RADPC_PINS ("BOOT0 1", "NRST 0", ...). Each release of NRST
// restarts the board: with BOOT0 high into its ROM loader, which answers the boot-loader commands as the program sends
// them (0x7F connect, 0x43 erase of pages, 0x31 write memory, 0x11 read memory; ACK 0x79, NAK 0x1F, XOR checksums),
// else into its firmware, which sends the restart text INF_SYS_RESTART. The flash is 128 pages of 1 KB at 0x08000000:
// erasing sets 0xFF, writing only clears bits. It is kept in a file when one is given, written at each restart.
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace RomLoader
{
    public class Board
    {
        public const uint FlashBase = 0x08000000;
        const int PageSize = 1024, Pages = 128;
        const byte ACK = 0x79, NAK = 0x1F;

        readonly SerialPort _port;
        readonly string _pins, _flashFile;
        long _pinsRead;
        bool _boot0, _nrst = true, _loader, _connected;
        int _pending = -1;
        Thread _thread;
        volatile bool _running;
        public readonly byte[] Flash = Enumerable.Repeat((byte)0xFF, PageSize * Pages).ToArray();

        class Restarted : Exception { }

        public Board(string portName, string pinsFile, string flashFile)
        {
            _port = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One) { ReadTimeout = 20 };
            _pins = pinsFile;
            _flashFile = flashFile;
            if (flashFile != null && File.Exists(flashFile))
                File.ReadAllBytes(flashFile).Take(Flash.Length).ToArray().CopyTo(Flash, 0);
            if (File.Exists(pinsFile))
                _pinsRead = new FileInfo(pinsFile).Length;      // earlier settings are history
        }

        public void Start()
        {
            _port.Open();
            _running = true;
            _thread = new Thread(Run) { IsBackground = true, Name = "board" };
            _thread.Start();
        }

        public void Stop()
        {
            _running = false;
            _thread.Join();
            _port.Close();
        }

        void Run()
        {
            while (_running)
            {
                try { Command(); }
                catch (Restarted) { }
                catch (Exception) { return; }      // the line is gone
            }
        }

        /// <summary>
        /// Follows the pin settings logged since the last look; true when NRST was released meanwhile.
        /// </summary>
        bool Pins()
        {
            if (!File.Exists(_pins) || new FileInfo(_pins).Length <= _pinsRead) return false;
            string text;
            using (FileStream f = new FileStream(_pins, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                f.Seek(_pinsRead, SeekOrigin.Begin);
                text = new StreamReader(f, Encoding.ASCII).ReadToEnd();
            }
            int end = text.LastIndexOf('\n') + 1;
            _pinsRead += end;
            bool restart = false;
            foreach (string line in text.Substring(0, end).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] words = line.Split(' ');
                bool high = words[1] == "1";
                if (words[0] == "BOOT0")
                    _boot0 = high;
                else
                {
                    restart |= high && !_nrst;
                    _nrst = high;
                }
            }
            if (!restart) return false;
            _loader = _boot0;
            _connected = false;
            Console.WriteLine(_loader ? "restart: ROM loader" : "restart: firmware");
            if (!_loader)
            {
                if (_flashFile != null) File.WriteAllBytes(_flashFile, Flash);
                Send(Encoding.ASCII.GetBytes("INF_SYS_RESTART\r\n"));
            }
            return true;
        }

        /// <summary>
        /// The next byte on the line. A restart ends the command being read; a byte that came after it is kept
        /// for the restarted board.
        /// </summary>
        byte Next()
        {
            while (true)
            {
                int b = _pending;
                _pending = -1;
                bool restarted = Pins();
                if (b < 0)
                {
                    try { b = _port.ReadByte(); }
                    catch (TimeoutException) { }
                    restarted |= Pins();
                }
                if (restarted)
                {
                    _pending = b;
                    throw new Restarted();
                }
                if (!_running) throw new Restarted();
                if (b >= 0) return (byte)b;
            }
        }

        byte[] Bytes(int count)
        {
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++) bytes[i] = Next();
            return bytes;
        }

        void Send(params byte[] bytes)
        {
            _port.Write(bytes, 0, bytes.Length);
        }

        static byte Xor(byte first, byte[] bytes)
        {
            return bytes.Aggregate(first, (sum, b) => (byte)(sum ^ b));
        }

        void Command()
        {
            byte command = Next();
            if (!_loader || !_nrst) return;                 // the firmware and a board held in reset take no commands
            if (!_connected)
            {
                if (command == 0x7F) { _connected = true; Send(ACK); }
                return;
            }
            if ((command ^ Next()) != 0xFF) { Send(NAK); return; }
            switch (command)
            {
                case 0x43: Erase(); break;
                case 0x31: Write(); break;
                case 0x11: Read(); break;
                default: Send(NAK); break;
            }
        }

        void Erase()
        {
            Send(ACK);
            byte n = Next();
            byte[] pages = Bytes(n + 1);
            if (Next() != Xor(n, pages) || pages.Any(p => p >= Pages)) { Send(NAK); return; }
            foreach (byte page in pages)
                for (int i = 0; i < PageSize; i++) Flash[page * PageSize + i] = 0xFF;
            Send(ACK);
        }

        /// <summary>
        /// The four address bytes and their checksum: the offset into the flash, or -1.
        /// </summary>
        long Address()
        {
            byte[] a = Bytes(4);
            if (Next() != Xor(0, a)) return -1;
            long offset = ((uint)a[0] << 24 | (uint)a[1] << 16 | (uint)a[2] << 8 | a[3]) - (long)FlashBase;
            return offset < Flash.Length ? offset : -1;
        }

        void Write()
        {
            Send(ACK);
            long offset = Address();
            if (offset < 0) { Send(NAK); return; }
            Send(ACK);
            byte n = Next();
            byte[] data = Bytes(n + 1);
            if (Next() != Xor(n, data) || offset + data.Length > Flash.Length) { Send(NAK); return; }
            for (int i = 0; i < data.Length; i++) Flash[offset + i] &= data[i];
            Send(ACK);
        }

        void Read()
        {
            Send(ACK);
            long offset = Address();
            if (offset < 0) { Send(NAK); return; }
            Send(ACK);
            byte n = Next();
            if ((n ^ Next()) != 0xFF || offset + n + 1 > Flash.Length) { Send(NAK); return; }
            Send(new[] { ACK }.Concat(Flash.Skip((int)offset).Take(n + 1)).ToArray());
        }

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: RomLoader.exe <serial port> <pins file (RADPC_PINS)> [flash file]");
                return;
            }
            Board board = new Board(args[0], args[1], args.Length > 2 ? args[2] : null);
            board.Start();
            Console.WriteLine("board on " + args[0] + "; Enter ends");
            Console.ReadLine();
            board.Stop();
        }
    }
}
