// Stand-in for the SerialPortStream library (RJCP.IO.Ports), which no package registry serves
// here. It holds only the members the program calls, hands the port work on to the framework's
// System.IO.Ports.SerialPort and raises DataReceived itself when bytes arrive, since Mono never
// raises SerialPort.DataReceived.
using System;
using System.Threading;

namespace RJCP.IO.Ports
{
    public enum Parity { None = 0, Odd = 1, Even = 2, Mark = 3, Space = 4 }

    public enum StopBits { One = 0, One5 = 1, Two = 2 }

    public class SerialDataReceivedEventArgs : EventArgs
    {
    }

    public class SerialPortStream : IDisposable
    {
        private readonly System.IO.Ports.SerialPort port;
        private Thread watcher;

        public event EventHandler<SerialDataReceivedEventArgs> DataReceived;

        public SerialPortStream(string port, int baud, int data, Parity parity, StopBits stopbits)
        {
            System.IO.Ports.StopBits stop = stopbits == StopBits.Two ? System.IO.Ports.StopBits.Two
                : stopbits == StopBits.One5 ? System.IO.Ports.StopBits.OnePointFive : System.IO.Ports.StopBits.One;
            this.port = new System.IO.Ports.SerialPort(port, baud, (System.IO.Ports.Parity)parity, data, stop);
        }

        public bool RtsEnable { get => port.RtsEnable; set => port.RtsEnable = value; }
        public bool DtrEnable { get => port.DtrEnable; set => port.DtrEnable = value; }
        public int ReadBufferSize { get => port.ReadBufferSize; set => port.ReadBufferSize = value; }
        public int WriteBufferSize { get => port.WriteBufferSize; set => port.WriteBufferSize = value; }
        public int ReadTimeout { get => port.ReadTimeout; set => port.ReadTimeout = value; }
        public int WriteTimeout { get => port.WriteTimeout; set => port.WriteTimeout = value; }
        public bool IsOpen => port.IsOpen;

        public void Open()
        {
            port.Open();
            watcher = new Thread(Watch) { IsBackground = true };
            watcher.Start();
        }

        // Raises DataReceived while bytes wait to be read; a handler that reads them ends the wait.
        private void Watch()
        {
            while (port.IsOpen)
            {
                try
                {
                    if (port.BytesToRead > 0)
                    {
                        DataReceived?.Invoke(this, new SerialDataReceivedEventArgs());
                    }
                }
                catch
                {
                }
                Thread.Sleep(20);
            }
        }

        public void Close() => port.Close();
        public void Dispose() => port.Dispose();
        public void Write(byte[] buffer, int offset, int count) => port.Write(buffer, offset, count);
        public void Write(string text) => port.Write(text);
        public void WriteByte(byte value) => port.Write(new[] { value }, 0, 1);
        public void WriteLine(string text) => port.WriteLine(text);
        public string ReadLine() => port.ReadLine();
        // Returns at once with what has arrived, empty when nothing has.
        public string ReadExisting() => port.BytesToRead > 0 ? port.ReadExisting() : "";
    }
}
