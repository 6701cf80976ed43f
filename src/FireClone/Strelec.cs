using System;
using System.IO;
using System.IO.Ports;

namespace FireClone
{
    /// <summary>
    /// The serial link to the module. Each command sends one request frame and reads one answer
    /// frame: command byte, payload length N, status (0 = done), N payload bytes and the 8-bit sum
    /// of all bytes before it. A command returns 0 when done and non-zero otherwise.
    /// </summary>
    class Strelec : IDisposable
    {
        private const int BaudRate = 19200;
        private const int DataBits = 8;
        private const int TimeoutMs = 1000;
        private const ushort ModuleTypeAddress = 0x0000;
        private const ushort AccessCodeAddress = 0x0010;
        private const byte ExpanderType = 0x03;
        private const int ImageStart = 0x6000;
        private const int ImageEnd = 0x7FFF;
        private const byte BlockSize = 64;

        private SerialPort m_Port;

        private CommandType m_Command;

        private byte[] m_Answer;

        public Strelec(string portName)
        {
            m_Port = new SerialPort(portName, BaudRate, Parity.None, DataBits, StopBits.One);
            m_Port.ReadTimeout = TimeoutMs;
            m_Port.WriteTimeout = TimeoutMs;
        }

        public int StartPcSession(uint accessCode)
        {
            return Transact(CommandType.START_PC_SESSION, BigEndian(accessCode), NoPayload);
        }

        /// <summary>
        /// Returns 0 when the module-type byte names an Expander.
        /// </summary>
        public int IsExpander()
        {
            if (Read(CommandType.READ_RAM, ModuleTypeAddress, 1) != 0)
                return 1;
            return m_Answer[3] == ExpanderType ? 0 : 1;
        }

        /// <summary>
        /// Returns 0 when every byte of the image area is erased (0xFF).
        /// </summary>
        public int IsClean()
        {
            for (int address = ImageStart; address < ImageEnd; address += BlockSize)
            {
                if (ReadRom((ushort)address, BlockSize) != 0)
                    return 1;
                for (int i = 0; i < BlockSize; i++)
                {
                    if (m_Answer[i + 3] != 0xFF)
                        return 1;
                }
            }
            return 0;
        }

        public int ReadRom(ushort address, byte count)
        {
            return Read(CommandType.READ_ROM, address, count);
        }

        /// <summary>
        /// The last answer frame, whole.
        /// </summary>
        public byte[] GetAnswer()
        {
            return m_Answer;
        }

        public int WriteRom(ushort address, byte count, byte[] data)
        {
            byte[] payload = new byte[count + 3];
            payload[0] = (byte)(address >> 8);
            payload[1] = (byte)address;
            payload[2] = count;
            Array.Copy(data, 0, payload, 3, count);
            return Transact(CommandType.WRITE_ROM, payload, NoPayload);
        }

        /// <summary>
        /// Writes old and new code to the access-code register; the module takes the new one only
        /// when the old one is its own.
        /// </summary>
        public int SetAccessCode(uint oldCode, uint newCode)
        {
            byte[] payload = new byte[11];
            payload[0] = AccessCodeAddress >> 8;
            payload[1] = AccessCodeAddress & 0xFF;
            payload[2] = 8;
            BigEndian(oldCode).CopyTo(payload, 3);
            BigEndian(newCode).CopyTo(payload, 7);
            return Transact(CommandType.WRITE_RAM, payload, NoPayload);
        }

        public int Reset()
        {
            return Transact(CommandType.RESET, new byte[0], NoPayload);
        }

        /// <summary>
        /// The last command sent.
        /// </summary>
        public CommandType GetCommand()
        {
            return m_Command;
        }

        public void Dispose()
        {
            m_Port.Close();
        }

        /// <summary>
        /// Sends one request and reads its answer: non-zero when the port fails, nothing answers in
        /// time, the answer is malformed or refused; otherwise what the check says of the answer.
        /// </summary>
        private int Transact(CommandType command, byte[] payload, SyntaxHandler check)
        {
            byte[] request = new byte[payload.Length + 4];
            byte[] answer;
            m_Command = command;
            request[0] = (byte)command;
            request[1] = (byte)payload.Length;
            payload.CopyTo(request, 3);
            request[request.Length - 1] = Checksum(request, request.Length - 1);
            try
            {
                if (!m_Port.IsOpen)
                    m_Port.Open();
                m_Port.DiscardInBuffer();
                m_Port.Write(request, 0, request.Length);
                answer = new byte[3];
                ReadFully(answer, 0, 3);
                Array.Resize(ref answer, answer[1] + 4);
                ReadFully(answer, 3, answer.Length - 3);
            }
            catch (Exception e) when (e is IOException || e is TimeoutException || e is UnauthorizedAccessException)
            {
                return -1;
            }
            m_Answer = answer;
            if (answer[0] != request[0] || answer[answer.Length - 1] != Checksum(answer, answer.Length - 1))
                return -2;
            if (answer[2] != 0)
                return answer[2];
            return check(answer);
        }

        /// <summary>
        /// A READ_RAM or READ_ROM request, whose answer must carry count bytes.
        /// </summary>
        private int Read(CommandType command, ushort address, byte count)
        {
            return Transact(command, new byte[] { (byte)(address >> 8), (byte)address, count },
                buff => buff[1] == count ? 0 : 1);
        }

        private void ReadFully(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int n = m_Port.Read(buffer, offset, count);
                offset += n;
                count -= n;
            }
        }

        private static int NoPayload(byte[] buff)
        {
            return buff[1] == 0 ? 0 : 1;
        }

        private static byte Checksum(byte[] buff, int length)
        {
            byte sum = 0;
            for (int i = 0; i < length; i++)
                sum += buff[i];
            return sum;
        }

        private static byte[] BigEndian(uint value)
        {
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }
}
