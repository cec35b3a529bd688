/*
 * Listens on a serial port for the text INF_SYS_RESTART after a reset is triggered through a
 * caller-supplied callback. GetRestartMessage opens the port at 115200 baud, 8 data bits, no
 * parity and one stop bit, starts a 15-second timer and then calls the callback.
 * VaitForResetMessage must follow it, and blocks until either the receive handler or the timer
 * sets one of two volatile flags. On the first timeout the buffered text is cleared and the
 * callback runs again; on the second the check gives up, so the wait lasts about 30 seconds at
 * most. The receive and timer handlers run on other threads and share the text buffer.
 */
using System;
using System.Text;
using System.IO.Ports;
using System.Timers;
using System.Threading;

namespace EldaTor.Columbus
{
    class RestartChecker : IDisposable
    {
        #region member variables
        private SerialPort _serialPort = null;
        private System.Timers.Timer _timer = null;
        /// <summary>
        /// Counts timer expiries; it reaches 2 on the second one, which ends the check.
        /// </summary>
        int _nRestartCounter = 0;
        private StringBuilder _serialData = null;

        /// <summary>
        /// Volatile because the handlers set these flags on other threads while VaitForResetMessage
        /// polls them.
        /// </summary>
        private volatile bool _bResetMsgReceived = false;
        private volatile bool _bNoResetMessageReceived = false;
        private Action _resetCommand = null;

        private ILog _log; 
        # endregion
        #region constructor/destructor
        public RestartChecker(ILog log)
        {
            _log = log; 
        }
        #endregion
        #region methods
        public delegate void Action();
        public void GetRestartMessage(String observeComName, Action resetCommand)
        {
            _resetCommand = resetCommand;
            try 
            { 
                if(_serialPort == null)
                    _serialPort = new SerialPort();
                _serialPort.PortName = observeComName;
                _serialPort.BaudRate = 115200;
                _serialPort.DataBits = 8;
                _serialPort.StopBits = System.IO.Ports.StopBits.One;
                _serialPort.Parity = System.IO.Ports.Parity.None;
                _serialPort.DataReceived += new SerialDataReceivedEventHandler(_serialPort_DataReceived);
                if (_timer == null)
                    _timer = new System.Timers.Timer(15000);    // 15 seconds
                _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
                if (_serialPort.IsOpen == false)
                {
                    _serialPort.Open();
                    DataReceivedOnMono.Watch(_serialPort, _serialPort_DataReceived);
                }
                // The timer starts before the reset callback, so the 15-second window includes the
                // time the callback takes.
                _timer.Start();
            }catch(Exception ex)
            {
                throw new InvalidOperationException("ERROR -> getting restart-message: " + ex.Message, ex);
            } 
            // Called outside the try, so an exception from the callback propagates unwrapped.
            _resetCommand();
        }

        
        void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort serialPort = (SerialPort)sender; 
                int nLength = _serialPort.BytesToRead;
                char[] readByte = new char[nLength];
                _serialPort.Read(readByte, 0, nLength);
                if (_serialData == null)
                    _serialData = new StringBuilder();
                // Text accumulates across events, so the marker is found even when it is split
                // over several reads.
                _serialData.Append(readByte);
                if (_serialData.ToString().Contains("INF_SYS_RESTART"))
                {
                    _timer.Stop();
                    _bResetMsgReceived = true; 
                }
            }catch(Exception ex)
            {
                _log.Write("Error -> receiving data: " + ex.Message); 
            }
        }

        public bool VaitForResetMessage()
        {
            int nIteration = 0; 
            do
            {
                // With 10 ms sleeps, a dot is logged about every 60 polls, roughly every 0.6
                // seconds.
                if(++nIteration >= 60)
                {
                    _log.Write(".");
                    nIteration = 0; 
                }

                Thread.Sleep(10); 
            } while (_bResetMsgReceived == false && _bNoResetMessageReceived == false);
            _log.Write(""); 
            return _bResetMsgReceived; 
        }

        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (++_nRestartCounter >= 2)
                {
                    _timer.Stop(); 
                    _bNoResetMessageReceived = true;
                }
                else
                {
                    if (_serialData != null)
                        _serialData.Length = 0; 
                     _resetCommand(); 
                }
            }catch(Exception ex)
            {
                _log.Write("ERROR -> timer-handling: " + ex.Message); 
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (_serialPort != null && _serialPort.IsOpen)
                _serialPort.Close();
        }

        #endregion
        #endregion

    }
}
