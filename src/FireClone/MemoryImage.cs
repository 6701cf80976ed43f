using System;
using System.Windows.Forms;

namespace FireClone
{
    /// <summary>
    /// This class provides methods that operated on the memory block array.
    /// </summary>
    /// 
    [Serializable]
    class MemoryImage
    {
        // A fixed array of 1024 Memory Objects; this is probably much more than we need.
        // We don't need a dynamic list here and this is fast.
        private MemoryItem[] m_Row;
        /// <summary>
        /// Number of rows added since the last clear; rows at or beyond it are not part of the
        /// image.
        /// </summary>
        private int m_iSize;
        public MemoryImage()
        {
            // We know we can only ever have a maximum of 1024 blocks
            m_Row = new MemoryItem[1024];  
            m_iSize = 0;
        }

        /// <summary>
        ///  Clear out the memory buffer. Since we aren't allocating anything new we don't have to re-initialize
        ///  the array.
        /// </summary>
        public void ClearImage()
        {
            //  All we have to do is set this to zero, since no new blocks will be written.
            m_iSize = 0;
        }

        /// <summary>
        ///  Add a new block into the row array, and populate the data as we build it.
        /// </summary>
        /// <param name="address"> Adress of Memory Block </param>
        /// <param name="data"> Data in Memory Block</param>
        public void AddRow(int address, byte[] data)
        {
            // The 1025th call since the last clear throws, because m_Row holds only 1024 slots.
            int index;
            MemoryItem newRow = null;

            // Note: No need to de-allocate declared memory items.
            // Allocate a new MemoryItem Object.
            newRow = new MemoryItem();

            newRow.Address = address;
            // The packet carries the payload length in byte 1 and the payload from byte 3 on, so a
            // length of 4 copies data[3] to data[6] into buffer slots 0 to 3.
            newRow.DataLength = data[1];

            // Copy Data to local storage buffer
            for (index = 0; index < data[1]; index++)
            {
                // A length byte above 64 overflows the item buffer, and a packet shorter than
                // length plus 3 bytes overflows data.
                newRow.SetDataElement(data[index + 3], index);
            }

            // Attach the new row to the array
            m_Row[m_iSize] = newRow;

            // Increment our index counter.
            m_iSize = m_iSize + 1;
        }

        /// <summary>
        /// Return a reference to a MemoryItem Row
        /// </summary>
        /// <param name="index">Specifies the Index into the Rows Array</param>
        /// <returns>MemoryItem Object</returns>
        public MemoryItem GetRow(int index)
        {
            MemoryItem rtnValue;

            // Only the array bound is checked, so an index at or past Size but below 1024 returns
            // null or a row kept from before the last clear.
            if (index > m_Row.GetUpperBound(0))
            {
                // We've specified an index that is too high. We couldn't have
                // added that many rows so return Null.
                rtnValue = null;
            }
            else
            {
                rtnValue = m_Row[index];
            }

            return rtnValue;
        }

        public int Size
        {
            get
            {
                return this.m_iSize;
            }
        }
    }
}
