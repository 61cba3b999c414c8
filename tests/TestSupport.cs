/*
 * Shared test support. The base constructor resets the static state of garvetor_information and
 * _VBYTE before each test, and Dispose clears the client and serial mode after it. The helpers
 * build device answers as framed bytes and feed them to the receive parser one byte at a time.
 */
using System;
using GARVETOR;
using Xunit;

// The core keeps its state in statics: run the tests one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GARVETOR.Tests
{
    /// <summary>
    /// Puts the shared state of garvetor_information back as the program starts it.
    /// </summary>
    public abstract class CoreTestBase : IDisposable
    {
        protected CoreTestBase()
        {
            // xUnit creates a new test class instance for each test, so these resets run before
            // every test.
            garvetor_information.create_infos();
            garvetor_information.commMode = garvetor_information.COMM_MODE_VU1;
            garvetor_information.cmdMode = garvetor_information.CMD_MODE_NORMAL;
            garvetor_information.broadcastList.Clear();
            garvetor_information.garvetorIndex = 0;
            garvetor_information.isCanOpened = false;
            garvetor_information.flgSocketDisconnected = false;
            garvetor_information.cmdString = null;
            garvetor_information.resString = null;
            garvetor_information.client = null;
            CanData._VBYTE = 128;
        }

        public virtual void Dispose()
        {
            // Drops any client a TCP test connected, so a later test starts in serial mode with no
            // socket.
            garvetor_information.client = null;
            garvetor_information.commMode = garvetor_information.COMM_MODE_VU1;
        }

        /// <summary>A device's answer as the gateway frames it: registers from reg on, big-endian.</summary>
        protected static byte[] Answer(ushort source, byte cw, byte reg, params uint[] values)
        {
            CanData cd = new CanData();
            cd.target_id = 0;
            cd.source_id = source;
            cd.cw = cw;
            // The frame goes through getCmd, so it is escaped with whatever _VBYTE is set at the
            // time: 128 by default, 240 in the TCP tests.
            cd.addr_cmd = reg;
            cd.data = new byte[values.Length * 4];
            for (int i = 0; i < values.Length; i++)
            {
                cd.data[i * 4] = (byte)(values[i] >> 24);
                cd.data[i * 4 + 1] = (byte)(values[i] >> 16);
                cd.data[i * 4 + 2] = (byte)(values[i] >> 8);
                cd.data[i * 4 + 3] = (byte)values[i];
            }
            return cd.getCmd();
        }

        protected static void Feed(byte[] frame)
        {
            foreach (byte b in frame)
            {
                garvetor_information.com_data_parse(b);
            }
        }

        protected static uint Bits(float f)
        {
            // GetBytes and ToUInt32 both use the machine's byte order, so the result is the
            // float's IEEE bit pattern: 3000f gives 0x453B8000.
            return BitConverter.ToUInt32(BitConverter.GetBytes(f), 0);
        }
    }
}
