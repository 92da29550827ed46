/*
 * Stand-in for OpenNETCF.IO.Serial, the serial port library of the .NET Compact Framework.
 * A port named "COMn:" opens the device path given by the environment variable COMn (for example
 * COM4=/tmp/gps4, a pseudo-terminal made by stubs/gps_receiver.py, or any file). A background thread
 * polls the path and reads what arrives; each read is queued for Input and raises DataReceived.
 * A port that can't be opened throws an exception whose message starts with "CreateFile Failed".
 */
using System;
using System.Threading;
using Mono.Unix.Native;

namespace OpenNETCF.IO.Serial
{
    public enum BaudRates
    {
        CBR_2400 = 2400,
        CBR_4800 = 4800,
        CBR_9600 = 9600,
        CBR_14400 = 14400,
        CBR_19200 = 19200,
        CBR_38400 = 38400,
        CBR_56000 = 56000,
        CBR_57600 = 57600
    }

    public enum Parity
    {
        none = 0
    }

    public enum StopBits
    {
        one = 0
    }

    public class BasicPortSettings
    {
        public BaudRates BaudRate = BaudRates.CBR_4800;
        public Parity Parity = Parity.none;
        public StopBits StopBits = StopBits.one;
    }

    public class Port : IDisposable
    {
        public delegate void CommEvent();
        public event CommEvent DataReceived;

        private string m_cPortName;
        private BasicPortSettings m_Settings;
        private int m_nHandle;
        private Thread m_Reader;
        private volatile bool m_bOpen;
        private byte[] m_aBuffer;
        private object m_oLock;

        public Port(string cPortName)
        {
            m_cPortName = cPortName;
            m_Settings = new BasicPortSettings();
            m_nHandle = -1;
            m_aBuffer = new byte[0];
            m_oLock = new object();
        }

        public string PortName
        {
            get { return m_cPortName; }
            set { m_cPortName = value; }
        }

        public BasicPortSettings Settings
        {
            get { return m_Settings; }
        }

        public bool IsOpen
        {
            get { return m_bOpen; }
        }

        public int InBufferCount
        {
            get { lock (m_oLock) { return m_aBuffer.Length; } }
        }

        // The bytes received since the last read; they are removed once read.
        public byte[] Input
        {
            get
            {
                lock (m_oLock)
                {
                    byte[] aData = m_aBuffer;
                    m_aBuffer = new byte[0];
                    return aData;
                }
            }
        }

        public bool Open()
        {
            if (m_bOpen)
                return true;

            string cDevice = Environment.GetEnvironmentVariable(m_cPortName.TrimEnd(':'));
            int nHandle = -1;
            if (cDevice != null && cDevice != "")
                nHandle = Syscall.open(cDevice, OpenFlags.O_RDONLY | OpenFlags.O_NOCTTY | OpenFlags.O_NONBLOCK);
            if (nHandle < 0)
                throw new Exception("CreateFile Failed: " + m_cPortName);

            m_nHandle = nHandle;
            lock (m_oLock) { m_aBuffer = new byte[0]; }
            m_bOpen = true;
            m_Reader = new Thread(new ThreadStart(ReadLoop));
            m_Reader.IsBackground = true;
            m_Reader.Start();
            return true;
        }

        public bool Close()
        {
            if (!m_bOpen)
                return false;

            m_bOpen = false;
            if (m_Reader != null && m_Reader != Thread.CurrentThread)
                m_Reader.Join(1000);
            Syscall.close(m_nHandle);
            m_nHandle = -1;
            return true;
        }

        public void Dispose()
        {
            Close();
        }

        private void ReadLoop()
        {
            int nHandle = m_nHandle;
            byte[] aRead = new byte[2048];
            Pollfd[] aPoll = new Pollfd[1];

            while (m_bOpen)
            {
                aPoll[0].fd = nHandle;
                aPoll[0].events = PollEvents.POLLIN;
                aPoll[0].revents = 0;
                if (Syscall.poll(aPoll, 200) <= 0 || (aPoll[0].revents & PollEvents.POLLIN) == 0)
                {
                    // A FIFO without a writer reports a hang-up at once: wait instead of spinning.
                    if (aPoll[0].revents != 0)
                        Thread.Sleep(100);
                    continue;
                }

                long nRead;
                unsafe
                {
                    fixed (byte* pRead = aRead)
                    {
                        nRead = Syscall.read(nHandle, pRead, (ulong)aRead.Length);
                    }
                }

                if (nRead <= 0)
                {
                    // End of a plain file: wait for more to be appended.
                    Thread.Sleep(100);
                    continue;
                }

                lock (m_oLock)
                {
                    byte[] aJoined = new byte[m_aBuffer.Length + nRead];
                    Buffer.BlockCopy(m_aBuffer, 0, aJoined, 0, m_aBuffer.Length);
                    Buffer.BlockCopy(aRead, 0, aJoined, m_aBuffer.Length, (int)nRead);
                    m_aBuffer = aJoined;
                }

                if (m_bOpen && DataReceived != null)
                    DataReceived();
            }
        }
    }
}
