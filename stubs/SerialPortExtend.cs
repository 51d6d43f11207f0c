// Replacement of the maker's serial library Communication.SerialPortExtend, handing on to System.IO.Ports.SerialPort.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace Communication
{
    public class SerialPortExtend
    {
        private SerialPort _port;

        /// <summary>How long Received waits for a reply to begin, in ms.</summary>
        private const int ReplyTimeout = 500;

        /// <summary>How long the line must stay quiet before a reply counts as complete, in ms.</summary>
        private const int QuietTime = 30;

        public bool IsOpen => _port != null && _port.IsOpen;

        public void OpenPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            _port = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
            _port.Open();
        }

        public void Close()
        {
            if (IsOpen)
            {
                _port.Close();
            }
        }

        public void Send(byte[] data)
        {
            _port.DiscardInBuffer();
            _port.Write(data, 0, data.Length);
        }

        public void Send(string text)
        {
            Send(Encoding.ASCII.GetBytes(text));
        }

        public byte[] Received()
        {
            var received = new List<byte>();
            var watch = Stopwatch.StartNew();
            while (_port.BytesToRead == 0 && watch.ElapsedMilliseconds < ReplyTimeout)
            {
                Thread.Sleep(5);
            }
            while (_port.BytesToRead > 0)
            {
                var buffer = new byte[_port.BytesToRead];
                received.AddRange(buffer.Take(_port.Read(buffer, 0, buffer.Length)));
                Thread.Sleep(QuietTime);
            }
            return received.ToArray();
        }
    }
}
