/*
 * Turns a serial port into a stream of protocol blocks. The port's DataReceived handler appends
 * raw bytes to rxBuffer, and a background thread cuts STX…ETX frames out of that buffer,
 * decompresses them and raises blockReceived with a ShortBlock for 14-byte frames or a
 * CommunicationBlock for any other length. Both sides share rxBuffer and rxBufferPos under the
 * static syncRoot lock, which all API instances share. OpenPort must run before Send does
 * anything. ClosePort stops the reader loop and clears subscribers. Send compresses a block and
 * writes it under a separate lock on the port object.
 */
using System;
using System.IO.Ports;
using System.Threading;
using Callerio.ModuleSDK.Protocol;

namespace Callerio.ModuleSDK
{
    public class API : IDisposable
    {
        /// <summary>
        /// The receive handler always leaves one slot unused, so at most 1023 bytes can be pending.
        /// </summary>
        private const int rxBufferSize = 1024;
        private byte[] rxBuffer;
        /// <summary>
        /// Count of valid bytes at the start of rxBuffer; the next received byte is written here.
        /// </summary>
        private int rxBufferPos = 0;

        private SerialPort serialPort;
        private Thread rxThread;
        public event Action<AbstractBlock> blockReceived;

        private static object syncRoot = new object();

        public bool IsOpen
        {
            // False before OpenPort and after ClosePort, because ClosePort sets serialPort to
            // null.
            get { return this.serialPort != null && this.serialPort.IsOpen; }
        }

        public API()
        {
            this.rxBuffer = new byte[rxBufferSize];
            this.rxBufferPos = 0;
        }

        public void OpenPort(string port, uint baud)
        {
            if (this.serialPort != null && this.serialPort.IsOpen)
                throw new Exception("Port is already opened!");

            // Opens the port as 8 data bits, no parity, one stop bit, with no flow control, DTR
            // raised and RTS lowered.
            this.serialPort = new SerialPort(port, (int)baud, Parity.None, 8, StopBits.One);
            this.serialPort.RtsEnable = false;
            this.serialPort.DtrEnable = true;
            this.serialPort.Handshake = Handshake.None;
            this.serialPort.Open();
            // Discards bytes left over from an earlier session so the reader does not frame stale
            // data.
            this.rxBufferPos = 0;

            // The reader thread starts before the DataReceived handler is attached, so it may find
            // an empty buffer at first.
            this.rxThread = new Thread(this.rxThread_run);
            this.rxThread.Name = "Serial Port " + port + " RX Thread";
            this.rxThread.Start();

            this.serialPort.DataReceived += this.serialPort_DataReceived;
            if (!this.serialPort.IsOpen) throw new Exception("Error!");
        }

        private void rxThread_run()
        {
            bool sleepFlag = false;
            // ClosePort sets serialPort to null, which ends this loop.
            while (this.serialPort != null)
            {
                // Waits 10 ms before each pass, except right after a frame was handed to
                // subscribers, so a backlog of frames is drained without delay.
                if (sleepFlag) Thread.Sleep(10);
                sleepFlag = true;

                byte[] block;
                int blockStartIdx = 0;
                int blockEndIdx = -1;
                lock (API.syncRoot)
                {
                    // Suche STX-Zeichen (0x02)
                    if (this.rxBuffer[blockStartIdx] != AbstractBlock.BlockStartByte)
                    {
                        // Bytes before the first STX are removed when a frame is cut out, or at once
                        // when no STX is present.
                        blockStartIdx = -1;
                        for (int i = 0; i < this.rxBufferPos; i++)
                        {
                            if (this.rxBuffer[i] == AbstractBlock.BlockStartByte)
                            {
                                blockStartIdx = i;
                                break;
                            }
                        }
                    }

                    // With no STX none of the pending bytes can start a frame, so they are dropped.
                    if (blockStartIdx == -1) { this.rxBufferPos = 0; continue; }

                    // Suche ETX-Zeichen (0x03)
                    for (int i = blockStartIdx + 1; i < this.rxBufferPos; i++)
                    {
                        if (this.rxBuffer[i] == AbstractBlock.BlockEndByte) { blockEndIdx = i; break; }
                    }

                    // An incomplete frame stays in the buffer until more bytes arrive and complete
                    // it.
                    if (blockEndIdx == -1) continue;

                    // The frame keeps its STX and ETX bytes. For example, STX at 2 and ETX at 9
                    // copy 8 bytes, then bytes from index 10 move to index 0 and rxBufferPos drops
                    // by 10.
                    block = new byte[blockEndIdx - blockStartIdx + 1];
                    Array.Copy(this.rxBuffer, blockStartIdx, block, 0, blockEndIdx - blockStartIdx + 1);
                    // Shifts the remaining bytes down to index 0, so any bytes before the STX are
                    // dropped along with the frame.
                    Array.Copy(this.rxBuffer, blockEndIdx + 1, this.rxBuffer, 0, this.rxBufferPos - (blockEndIdx + 1));
                    this.rxBufferPos -= blockEndIdx + 1;
                }

                // With no subscriber, frames are still removed from the buffer and are lost.
                if (this.blockReceived != null)
                {
                    // Decompression and parsing run outside the lock, so the receive handler is
                    // not held up by them.
                    byte[] buffer = Helper.Decompress(block);
                    try
                    {
                        if (buffer.Length == 14) // Short-Block
                            this.blockReceived(ShortBlock.FromByteData(buffer));
                        else
                            this.blockReceived(CommunicationBlock.FromByteData(buffer));
                    }
                    catch (Exception)
                    {
                    }
                    // Parse failures and exceptions thrown by subscribers are swallowed, and the
                    // loop continues with the next frame.
                    sleepFlag = false;
                }
            }
        }

        /// <summary>
        /// Runs on the SerialPort's event thread, separate from rxThread.
        /// </summary>
        private void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (this.rxBuffer == null) throw new Exception("Error receiving data!");

            // Reads at most the free space minus one slot. For example, with rxBufferPos 1000 it
            // reads up to 23 bytes.
            int bytes = Math.Min(this.serialPort.BytesToRead, this.rxBuffer.Length - this.rxBufferPos - 1);
            // Throws when only the reserved slot is free, that is, with 1023 bytes pending.
            if ((this.rxBuffer.Length - this.rxBufferPos) == 1) throw new OverflowException("RX Buffer Overflow!");
            if (bytes > 0)
            {
                lock (syncRoot)
                {
                    int bytesRead = this.serialPort.Read(this.rxBuffer, this.rxBufferPos, bytes);
                    if (bytesRead > 0) this.rxBufferPos += bytesRead;
                }
            }
        }

        public void ClosePort()
        {
            // The order matters: the port is closed, then set to null so the loop condition fails,
            // then the thread is aborted.
            this.serialPort.Close();
            this.serialPort = null;
            this.rxThread.Abort();
            this.rxBufferPos = 0;
            // Subscribers are removed, so anyone using the API must subscribe again after
            // reopening.
            this.blockReceived = null;
        }

        public void Send(AbstractBlock block)
        {
            // With no port open, the block is dropped without an error.
            if (this.serialPort != null)
            {
                if (this.serialPort.IsOpen)
                {
                    // Locks on the port instance, not on syncRoot, so concurrent sends don't
                    // interleave bytes but don't block reception.
                    lock (this.serialPort)
                    {
                        byte[] buffer = block.GetByteArray();
                        buffer = Helper.Compress(buffer);
                        try
                        {
                            this.serialPort.Write(buffer, 0, buffer.Length);
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            // An access error during the write is rethrown with the original
                            // exception kept as the inner exception.
                            throw new Exception("Error writing on bus! May be a bus collision!", ex);
                        }
                    }
                }
                else
                    throw new Exception("Serial Port closed unexpacted!");
            }
        }

        public void Dispose()
        {
            // Makes Dispose a no-op on a closed or never-opened instance.
            if(IsOpen)
                this.ClosePort();
        }
    }
}
