using System;

namespace Zaltavex.GarviTra.Buffers
{
    /// <summary>
    /// Represent byte buffer which helps to "parse" and navigate through incomming bytes.
    /// </summary>
    public class ByteBuffer
    {
        #region Properties

        /// <summary>
        /// Original pure data.
        /// </summary>
        public byte[] OriginalData
        {
            // Returns the internal copy made by InsertBytes, not the caller's array, so writes to
            // it are seen by later reads.
            get
            {
                return m_inputArray;
            }
        }

        /// <summary>
        /// Number of available bytes.
        /// </summary>
        public int AvailableBytes
        {
            get
            {
                // Never negative, because the pointer only advances by counts that Peek has
                // already checked. Example: with 10 bytes inserted, after Pop(4) this is 6.
                return (m_length - m_pointer);
            }
        }

        /// <summary>
        /// Size of buffer.
        /// </summary>
        public int Size
        {
            get
            {
                // Stays 0 until InsertBytes has run, as with the default constructor.
                return m_inputArray?.Length ?? 0;
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// Pointer to cuurent read position
        /// </summary>
        private int m_pointer = 0;

        /// <summary>
        /// Length of the array
        /// </summary>
        private int m_length = 0;

        /// <summary>
        /// The array.
        /// </summary>
        private byte[] m_inputArray;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor which automaticaly inserts data into instance.
        /// </summary>
        /// <param name="inputArray">The array we want to insert into instance.</param>
        public ByteBuffer(byte[] inputArray)
        {
            // A null array throws here, before anything is stored.
            InsertBytes(inputArray, inputArray.Length);
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ByteBuffer() { }

        #endregion

        #region Methods

        /// <summary>
        /// Check whether array has given array
        /// </summary>
        /// <param name="size">Nuber of bytes to check the position of. So which position will have after those bytes.</param>
        /// <returns>True when there are still some bytes available in buffer</returns>
        public bool Has(int size)
        {
            // Has(0) is always true. With length 10 and pointer 8, Has(2) is true and Has(3) is
            // false.
            return (m_pointer + size) <= m_length;
        }

        /// <summary>
        /// Return next byte available in array without
        /// moving pointer of buffer.
        /// </summary>
        /// <returns>Without moving the pointer array returns the next byte availabel in buffer.</returns>
        public byte? Peek()
        {
            // Null, not 0, marks an exhausted buffer, so a real zero byte can still be told apart.
            byte? retVal = null;
            if (m_pointer < m_length)
            {
                retVal = m_inputArray[m_pointer];
            }
            return retVal;
        }

        /// <summary>
        /// Insert part of array data into specified number of bytes and reset pointer.
        /// </summary>
        /// <param name="inputArray">The array</param>
        /// <param name="validBytes">Number of valid bytes.</param>
        public void InsertBytes(byte[] inputArray, int validBytes)
        {
            // The bytes are copied, so the caller may reuse its array, such as a receive buffer.
            // If validBytes exceeds the array length, Array.Copy throws.
            m_inputArray = new byte[m_length = validBytes];
            Array.Copy(inputArray, m_inputArray, validBytes);
            Reset();
        }

        /// <summary>
        /// Try to remove one first byte in array and move the pointer.
        /// Return false when there is no enough space in array, this approach allows to check
        /// return value if we want explicit control when "Empty buffer" occured.
        /// </summary>
        /// <param name="popByte"> Variable where store popped byte</param>
        /// <returns>Return true if all goes ok, otherwise returns false.</returns>
        public bool PopByte(out byte popByte)
        {
            // Left at 0 whenever the method returns false.
            popByte = 0x00;
            bool result = false;
            byte[] data = Pop(1);
            if (data != null && data.Length > 0)
            {
                popByte = data[0];
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Try to remove one first byte in array and move the pointer.
        /// Throws exception when there is no enough space in array.
        /// </summary>
        /// <returns>The popped byte when there is at least one byte available, otherwise throw exception</returns>
        public byte PopByte()
        {
            byte result = 0x00;
            byte[] data = Pop(1);
            if (data != null && data.Length > 0)
            {
                result = data[0];
            }
            else
            {
                // A plain Exception is thrown, so callers cannot catch this case by a narrower
                // type.
                throw new Exception("Empty buffer");
            }

            return result;
        }

        /// <summary>
        /// Return size of bytes required from the array without moving the pointer.
        /// </summary>
        /// <param name="size">Number of bytes to peek in array without popping them.</param>
        /// <returns>Part of the array with requested bytes.</returns>
        public byte[] Peek(int size)
        {
            byte[] retVal = null;
            // A size of zero or less gives null, not an empty array, as does a request past the
            // end.
            if (size > 0 && (m_pointer + size) <= m_length)
            {
                retVal = new byte[size];
                Buffer.BlockCopy(m_inputArray, m_pointer, retVal, 0, size);
            }
            return retVal;
        }

        /// <summary>
        /// Return and move pointer to first available byte in the array.
        /// </summary>
        /// <param name="size">Number of bytes to pop in given array.</param>
        /// <returns>Part of array with requested number of bytes.</returns>
        public byte[] Pop(int size)
        {
            byte[] retVal = Peek(size);
            if (retVal != null)
            {
                // The pointer moves only when the whole request was available. A short buffer
                // leaves it unchanged, so the read can be retried.
                m_pointer += size;
            }

            return retVal;
        }

        /// <summary>
        /// Return first available byte in buffer until there is some bytes left.
        /// </summary>
        public byte[] PopToEnd()
        {
            int available = m_length - m_pointer;
            // When nothing is left, available is 0 and Peek returns null, so the caller gets null
            // rather than an empty array.
            byte[] retVal = Peek(available);
            if (retVal != null)
            {
                m_pointer += available;
            }

            return retVal;
        }

        /// <summary>
        /// Re-set pointer.
        /// </summary>
        public void Reset()
        {
            this.m_pointer = 0;
        }

        #endregion
    }
}
