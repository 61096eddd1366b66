/*
 * Runs Form1's TCP listener on a background thread and drives it as a client would, so each
 * command reaches the DIO and watchdog drivers the form holds. The constructor gives the form an
 * F75111 DIO driver from Board.DIO and a watchdog configured from a temporary registry folder. It
 * then starts StartListening. Every request is three 32-bit integers (message, wParam, lParam),
 * and every reply is one 32-bit integer. Dispose must close the form through Form1_FormClosing
 * before joining the thread, or the listener would keep the port.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using DIOQueue;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Form1 joined as Form1_Load joins it once the DIO check has passed, serving on 127.0.0.1:11000.
    /// </summary>
    public class DIOQueueTests : IDisposable
    {
        const int MSG_SET_DIO = 0x8201, MSG_SET_WDT = 0x8202, MSG_CLOSE_APP = 0x8204;
        const int DIO_DATA1 = 0x503, DIO_STATUS1 = 0x507, DIO_PIN_OUTPUT = 0x50A, DIO_PIN_STATUS = 0x50B;
        const int WDT_FIND = 0x601, WDT_START = 0x602, WDT_STOP = 0x603, WDT_COUNT = 0x605;

        readonly string sConfigFolder = Board.NewFolder();
        readonly Form1 form = new Form1();
        readonly Thread listening;

        public DIOQueueTests()
        {
            form.pDIO = Board.DIO(3, "SMBusGPIO_Find", "F75111");

            // GetConfigPath reads the registry value, so it is pointed at this test's folder only
            // while clWDT loads. The finally block puts the old value back, or deletes the value
            // if there was none.
            object oldConfigPath = SetConfigPath(sConfigFolder);
            try
            {
                form.pWDT = new WDTControl.clWDT((string)Board.Call(form, "GetConfigPath"));
            }
            finally
            {
                SetConfigPath(oldConfigPath);
            }
            // The watchdog must be open and found before the listener starts, so WDT commands have
            // a chip to act on.
            Assert.True(form.pWDT.WDT_Open());
            form.pWDT.WDT_Find((int)form.pWDT.cljWDT.Device);

            // IsBackground keeps a listener that never stops from holding the test process open.
            listening = new Thread(form.StartListening) { IsBackground = true };
            listening.Start();
        }

        public void Dispose()
        {
            // Board.Call invokes the form's FormClosing handler as a user close would. The join is
            // capped at 5 seconds so a stuck listener cannot hang the run.
            Board.Call(form, "Form1_FormClosing", form, new FormClosingEventArgs(CloseReason.UserClosing, false));
            listening.Join(5000);
            form.Dispose();
        }

        /// <summary>Sets (or, with null, removes) HKCU\Software\LANRARIA ConfigPath; returns what it was.</summary>
        static object SetConfigPath(object path)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\LANRARIA"))
            {
                object oldPath = key.GetValue("ConfigPath");
                // DeleteValue with false does not throw when the value is already missing.
                if (path == null) key.DeleteValue("ConfigPath", false);
                else key.SetValue("ConfigPath", path);
                return oldPath;
            }
        }

        static byte[] Request(int iMsg, int iWParam, int iLParam)
        {
            // BitConverter uses machine byte order, so the result is 12 bytes: message, wParam,
            // lParam, 4 bytes each. For example, Request(0x8201, 0x50A, 0x300) starts with the
            // bytes 01 82 00 00.
            return BitConverter.GetBytes(iMsg).Concat(BitConverter.GetBytes(iWParam)).Concat(BitConverter.GetBytes(iLParam)).ToArray();
        }

        static int Send(int iMsg, int iWParam, int iLParam)
        {
            byte[] request = Request(iMsg, iWParam, iLParam);
            // The listener thread may not be bound yet, so refused connections are retried every
            // 100 ms. After 50 failed tries the exception filter is false and the SocketException
            // reaches the test.
            for (int iTry = 0; ; iTry++)
            {
                try
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", 11000) { ReceiveTimeout = 5000 })
                    {
                        NetworkStream stream = client.GetStream();
                        stream.Write(request, 0, request.Length);
                        byte[] reply = new byte[4];
                        // Read may return fewer bytes than asked for, so the loop reads until all
                        // 4 reply bytes are in.
                        for (int iRead = 0; iRead < 4; )
                            iRead += stream.Read(reply, iRead, 4 - iRead);
                        return BitConverter.ToInt32(reply, 0);
                    }
                }
                catch (SocketException) when (iTry < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        [Fact]
        public void DIOCommandsReachTheBoard()
        {
            // lParam carries the pin number from bit 8 up and the level in the low byte. (3 << 8)
            // | 0 is 768, which means pin 3 driven to 0.
            Assert.Equal(0, Send(MSG_SET_DIO, DIO_PIN_OUTPUT, (3 << 8) | 0));
            Assert.Equal(0, Send(MSG_SET_DIO, DIO_PIN_STATUS, 3));
            // Pin 2 was not written and reads 1, so only the addressed pin changed.
            Assert.Equal(1, Send(MSG_SET_DIO, DIO_PIN_STATUS, 2));

            Assert.Equal(0, Send(MSG_SET_DIO, DIO_PIN_OUTPUT, (12 << 8) | 0));
            Assert.Equal(0, Send(MSG_SET_DIO, DIO_PIN_STATUS, 12));
            Assert.Equal(1, Send(MSG_SET_DIO, DIO_PIN_STATUS, 13));

            Send(MSG_SET_DIO, DIO_DATA1, 0x5A);
            Assert.Equal(0x5A, Send(MSG_SET_DIO, DIO_STATUS1, 0));
        }

        [Fact]
        public void WDTCommandsReachTheWatchdogFoundFromTheRegistryFolder()
        {
            Assert.True(File.Exists(Path.Combine(sConfigFolder, "WDTConfig.json")));
            // WDT_FIND returns 1 for module 0, the module that the WDTConfig.json written into the
            // registry folder selects.
            Assert.Equal(1, Send(MSG_SET_WDT, WDT_FIND, 0));
            Assert.Equal(0, Send(MSG_SET_WDT, WDT_START, 30));
            Assert.Equal(30, Send(MSG_SET_WDT, WDT_COUNT, 0));
            Assert.Equal(0, Send(MSG_SET_WDT, WDT_STOP, 0));
        }

        [Fact]
        public void ListenerGoesOnAfterAClientThatClosesOrFails()
        {
            Assert.Equal(1, Send(MSG_SET_WDT, WDT_FIND, 0));
            // A client that connects and closes without sending must not stop the listener, so the
            // next Send still gets a reply.
            using (TcpClient client = new TcpClient("127.0.0.1", 11000))
            {
            }

            // Module 6 is past the six presets: that connection is closed without a reply.
            using (TcpClient client = new TcpClient("127.0.0.1", 11000) { ReceiveTimeout = 5000 })
            {
                byte[] request = Request(MSG_SET_WDT, WDT_FIND, 6);
                client.GetStream().Write(request, 0, request.Length);
                // A Read that returns 0 means the server closed the stream, and no reply bytes
                // came.
                Assert.Equal(0, client.GetStream().Read(new byte[4], 0, 4));
            }
            Assert.Equal(1, Send(MSG_SET_WDT, WDT_FIND, 0));
        }

        [Fact]
        public void MsgCloseAppClosesTheListener()
        {
            Assert.Equal(0, Send(MSG_SET_WDT, WDT_STOP, 0));

            // Shown as the program shows it, with Form1_Load's part done by the constructor above.
            form.Load -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), form, "Form1_Load");
            form.Show();
            // Show has created form.Handle, so the close message can be delivered to WndProc as
            // the window would receive it.
            Board.Call(form, "WndProc", Message.Create(form.Handle, MSG_CLOSE_APP, IntPtr.Zero, IntPtr.Zero));

            Assert.True(listening.Join(5000));
            // Once the listener has stopped, nothing accepts on port 11000, so connecting throws.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 11000));
        }
    }
}
