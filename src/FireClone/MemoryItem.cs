/*
 * Holds one memory block for MemoryImage: a start address, a count of valid bytes, and a fixed
 * 64-byte buffer that AddRow fills one byte at a time through SetDataElement.
 */
using System;
using System.Windows.Forms;

namespace FireClone
{
    [Serializable]
    class MemoryItem
    {
        private int m_iAddress;

        private int m_iDataLength;

        private byte[] m_ucData;

        public MemoryItem()
        {
            Address = 0;
            DataLength = 0;
            m_ucData = new byte[64]; // Max Data Size is 64
        }
        public int Address
        {
            get
            {
                return this.m_iAddress;
            }
            set
            {
                this.m_iAddress = value;
            }
        }

        public int DataLength
        {
            get
            {
                return this.m_iDataLength;
            }
            set
            {
                this.m_iDataLength = value;
            }
        }

        /// <summary>
        /// The index must be from 0 to 63; any other value makes the array access throw
        /// IndexOutOfRangeException.
        /// </summary>
        public void SetDataElement(byte value, int index)
        {
            m_ucData[index] = value;
        }

        /// <summary>
        /// Returns the live 64-byte array itself, so only the first DataLength bytes hold block
        /// data.
        /// </summary>
        public byte[] GetBuffer()
        {
            return m_ucData;
        }
    }
}
