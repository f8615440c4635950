using Zaltavex.GarviTra.Buffers;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorCommunication.Core;
using Zaltavex.OutlookConnectorDefs.Exceptions;
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Buffering class - based on outgoing data from server
/// Returns outgoing data from server in the format set by the flag
/// </summary>
public class ResponseBuffer
{
    /// <summary>
    /// Will store our whole incoming request
    /// </summary>
    ByteBuffer m_buffer = new ByteBuffer();

    /// <summary>
    /// Operator over the binary data stream
    /// </summary>
    private StreamOperator m_dataStream;

    /// <summary>
    /// Responsible for logging
    /// </summary>
    private Logger.Helper m_log;

    /// <summary>
    /// Property returning the pushed bytes count
    /// </summary>
    public int Size
    {
        get
        {
            return m_buffer.Size;
        }
    }

    /// <summary>
    /// Default contructor
    /// </summary>
    /// <param name="logger">Logging</param>
    /// <param name="dataStream">Stream operator</param>
    public ResponseBuffer(Logger.Helper log, StreamOperator dataStream)
    {
        // The logger is kept unchecked and written to on every successful GetLine and GetData, so
        // it must not be null. A null dataStream throws ConnectorException at once.
        m_log = log;
        if (dataStream != null)
        {
            m_dataStream = dataStream;
            return;
        }
        throw new ConnectorException("DataStream is empty");
    }

    /// <summary>
    /// Used when we need to get the answer from server in line (ASCII) format
    /// </summary>
    /// <param name="line"></param>
    /// <returns></returns>
    public bool TryGetLine(out string line)
    {
        bool retVal = false;
        // Only an IOException gives false. If the stream ends before a line ends, the result is
        // still true, with the partial or empty line.
        line = string.Empty;

        try
        {
            line = GetLine();
            retVal = true;
        }
        catch (System.IO.IOException)
        {
            retVal = false;
        }
        return retVal;
    }

    /// <summary>
    /// Used when we need to get the answer from server in binary data - no conversion is done on our site
    /// </summary>
    /// <param name="dataExpected"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    public bool TryGetData(int dataExpected, out byte[] data)
    {
        bool retVal = false;
        // A negative dataExpected throws OverflowException here, outside the try. After a failure,
        // data stays this zeroed array. For zero, GetData returns null and the result is still
        // true.
        data = new byte[dataExpected];

        try
        {
            data = GetData(dataExpected);
            retVal = true;
        }
        catch (System.IO.IOException)
        {
            retVal = false;
        }
        return retVal;
    }

    /// <summary>
    /// Filling the line  char by char
    /// Char is put into the list of chars
    /// When the next end of the line character is recieved, then the list is converted into the string
    /// </summary>
    public string GetLine()
    {
        List<byte> lineBytes = new List<byte>();

        bool endFlag = false;
        byte nextByte = 0x0;
        bool isCarriageReturn = false;
        int readSize;

        do
        {
            //If we have the data, we need to push them. If not, the connection will be dead, so we have to attach
            if (m_buffer.PopByte(out nextByte))
            {
                // Only CR followed directly by LF ends the line, so a lone LF stays in it. Any
                // other byte after a CR clears the pending CR.
                if (nextByte == (byte)'\r')
                {
                    lineBytes.Add((byte)'\r');
                    isCarriageReturn = true;
                    continue;
                }

                if ((isCarriageReturn) && (nextByte == (byte)'\n'))
                {
                    lineBytes.Add((byte)'\n');
                    endFlag = true;
                    continue;
                }

                isCarriageReturn = false;
                lineBytes.Add(nextByte);
            }
            else
            {
                // Reads up to 4096 bytes. Bytes past the line end stay in m_buffer for the next
                // GetLine or GetData.
                byte[] readBytes = m_dataStream.ReadStream(4096, out readSize);
                // Zero bytes means the stream ended, and the partial line is returned without an
                // error.
                if (readSize == 0)
                {
                    break;
                }

                m_buffer.InsertBytes(readBytes, readSize);
            }
        }
        while (endFlag == false);

        // Decoding waits for the whole line, so multi-byte UTF-8 characters are never split across
        // reads.
        string line = Encoding.UTF8.GetString(lineBytes.ToArray()).TrimEnd(new char[] { '\r', '\n' });
        m_log.WriteLog(LogLevel.NORMAL, string.Format("<<< {0}", line));
        return line;
    }

    /// <summary>
    /// Using to fill the binary data already expected
    /// Data comes automatically to the buffer, method only push them out
    /// </summary>
    public byte[] GetData(int dataExpected)
    {
        // Zero or negative sizes return null without touching the stream.
        if (dataExpected > 0)
        {
            int readSize;
            int totalRead = 0;

            byte[] data = new byte[dataExpected];
            do
            {
                //If we have already all data, we can finit the inner cycle and read more
                if (m_buffer.AvailableBytes == 0)
                {
                    // The stream is read only when the buffer is empty, so bytes left by an
                    // earlier GetLine are used first.
                    byte[] readBytes = m_dataStream.ReadStream(4096, out readSize);

                    //0 - can be dangerous, but don't have better solution
                    if (readSize == 0)
                    {
                        break;
                    }

                    m_buffer.InsertBytes(readBytes, readSize);
                }

                //How many bytes do we have in the buffer
                readSize = m_buffer.AvailableBytes;
                
                //The buffer is smaller than requested bytes count
                if (readSize < dataExpected - totalRead)
                {
                    // For example, with 10000 expected and 3000 buffered, all 3000 go to offset 0,
                    // totalRead becomes 3000, and the next chunk is read before looping.
                    Array.Copy(m_buffer.PopToEnd(), 0, data, totalRead, readSize);
                    totalRead += readSize;

                    //We store what we have already read and then continue
                    //new data should be appened automatically
                    byte[] readBytes = m_dataStream.ReadStream(4096, out readSize);

                    //0 - can be dangerous, but don't have better solution
                    if (readSize == 0)
                    {
                        readSize = 0;
                        break;
                    }

                    m_buffer.InsertBytes(readBytes, readSize);
                }
                //Buffer is large enough, we only need to push whole data from the buffer and pass them to 
                else
                {
                    Array.Copy(m_buffer.Pop(dataExpected - totalRead), 0, data, totalRead, dataExpected - totalRead);
                    totalRead += readSize;
                }
            } while (totalRead < dataExpected);

            // If the stream ends early this throws, and bytes already taken from the buffer are
            // not put back.
            if (totalRead < dataExpected)
            {
                throw new System.IO.IOException("Stream closed before all expected data was received");
            }

            m_log.WriteLog(LogLevel.NORMAL, string.Format("INCOMING DATA SIZE ({0})", data.Length));
            return data;
        }
        return null;
    }
}
