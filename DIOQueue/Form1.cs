/*
 * Runs as a hidden window that opens the digital I/O and watchdog devices on load, then serves a
 * local TCP command port on a background thread. Each connection sends one request of three 32-bit
 * integers: a message code, a command and an argument. CommonIO routes it to DIOCommand or
 * WDTCommand, and the 32-bit result is sent back before the connection closes. The DIO mode and
 * data bytes are cached in fields, so a single-pin command can change one bit and rewrite the
 * whole byte.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using WDTControl;
using DIOControl;
using Microsoft.Win32;


namespace DIOQueue
{
	public partial class Form1 : Form
	{
		const int PBT_APMRESUMEAUTOMATIC = 0x0012;
		const int DIO_BASE = 0x0500;
		const int WDT_BASE = 0x0600;
		const int MSG_SET_DIO = 0x8201;
		const int MSG_SET_WDT = 0x8202;
		const int MSG_CLOSE_APP = 0x8204;
		const int DIO_MODE1 = (DIO_BASE+1);
		const int DIO_MODE2 = (DIO_BASE+2);
		const int DIO_DATA1 = (DIO_BASE+3);
		const int DIO_DATA2 = (DIO_BASE+4);
		const int DIO_DATA_VALUE1 = (DIO_BASE+5);
		const int DIO_DATA_VALUE2 = (DIO_BASE+6);
		const int DIO_STATUS1 = (DIO_BASE+7);
		const int DIO_STATUS2 = (DIO_BASE+8);
		const int DIO_PIN_MODE = (DIO_BASE+9);
		const int DIO_PIN_OUTPUT = (DIO_BASE+10);
		const int DIO_PIN_STATUS = (DIO_BASE+11);
		const int WDT_FIND = (WDT_BASE+1);
		const int WDT_START = (WDT_BASE+2);
		const int WDT_STOP = (WDT_BASE+3);
		const int WDT_CLEAR = (WDT_BASE+4);
		const int WDT_COUNT = (WDT_BASE+5);
		const string REG_APP_NAME = "Software\\LANRARIA";
		public DIOControl.ConfigClass clConfig;
		public DIOControl.clDIO pDIO;
		public WDTControl.clWDT pWDT;
		Thread mTcpThread;
		int iWDTCount = 255;
		int iWDTModule = 255;
		/// <summary>
		/// Cached bytes start at 255, all bits set. A pin command sent before any full-byte write
		/// therefore writes every other bit of that byte as 1.
		/// </summary>
		int iDIOData1 = 255;
		int iDIOData2 = 255;
		int iDIOMode1 = 255;
		int iDIOMode2 = 255;
		Socket listener;

		public Form1()
		{
			InitializeComponent();
		}
		private void Form1_Load(object sender, EventArgs e)
		{
			String sPath = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
			pDIO = new DIOControl.clDIO();
			clConfig = new DIOControl.ConfigClass(sPath);
			pDIO.cljDIO = clConfig.cljDIO;
			if(pDIO.DIO_Open()==false)
			{
				MessageBox.Show("DIO Can't support this device","Error",MessageBoxButtons.OK);
				Application.Exit();
				return;
			}
			pWDT = new WDTControl.clWDT(GetConfigPath ());
			if(pWDT.WDT_Open()==false)
			{
				MessageBox.Show("WDT Can't support this device","Error",MessageBoxButtons.OK);
				Application.Exit();
				return;
			}
			// If no saved device is configured or it isn't found, modules are probed in index
			// order and the first one found is kept. If none is found, startup still continues.
			if(pWDT.cljWDT == null || pWDT.WDT_Find ((int)pWDT.cljWDT.Device) == false)
			{
				for(int i=0 ; i<pWDT.clConfig.iMoudleCount () ; i++)
				{
					if(pWDT.WDT_Find (i) == true)
					{
						break;
					}
				}
			}
			// The listener starts once the devices it serves are open and found.
			mTcpThread = new Thread(new ThreadStart(StartListening));
			mTcpThread.Start();
		}

		private void Form1_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Closing the socket makes the blocked Accept on the listener thread throw, which
			// lands in the outer catch and ends that thread.
			if(listener!=null)
			{
				listener.Close();
			}
		}

		private void Form1_Shown(object sender, EventArgs e)
		{
			// Hidden right after it is first shown, so the app runs with no visible window and is
			// ended through a MSG_CLOSE_APP message.
			this.Hide();
		}
		protected override void WndProc(ref Message m)
		{
			if(m.Msg==MSG_CLOSE_APP)
			{
				Application.Exit();
			}
			base.WndProc(ref m);
		}
		/// <summary>
		/// Returns an empty string when the key is absent, and null when the key exists but has no
		/// ConfigPath value.
		/// </summary>
		String GetConfigPath()
		{
			RegistryKey hRegKey;
			String strKeyName=String.Empty;
			hRegKey=Microsoft.Win32.Registry.CurrentUser.OpenSubKey(REG_APP_NAME,true);
			if(hRegKey!=null)
			{
				strKeyName=(String)hRegKey.GetValue ("ConfigPath");
				hRegKey.Close();
			}
			return strKeyName;
		}
		public void StartListening()
		{
			int iReturn=0;
			byte[] bytes = new Byte[1024];
			IPHostEntry ipHostInfo = Dns.GetHostEntry(Dns.GetHostName());
			IPAddress ipAddress = IPAddress.Parse("127.0.0.1");
			IPEndPoint localEndPoint = new IPEndPoint(ipAddress, 11000);
			// Bound to the loopback address, so only connections from this machine reach port
			// 11000.
			listener = new Socket(ipAddress.AddressFamily,SocketType.Stream, ProtocolType.Tcp );

			// Bind the socket to the local endpoint and listen for incoming connections. 
			try
			{
				listener.Bind(localEndPoint);
				listener.Listen(100);
				while (true) 
				{ 
					// Requests are handled one at a time on this thread, in arrival order.
					Socket handler = listener.Accept();
					int iRead;

					// A fault on one connection closes it and the listener goes on.
					try
					{
						// Incoming data from the client, until it sends a command or closes.
						do
						{ 
							// Each Receive overwrites the buffer from offset 0. Reading repeats
							// until the first two bytes hold MSG_SET_DIO or MSG_SET_WDT, or the
							// peer closes and 0 bytes are read.
							iRead=handler.Receive(bytes);
						}while(iRead>0 && BitConverter.ToUInt16(bytes,0)!= MSG_SET_DIO && BitConverter.ToUInt16(bytes,0)!= MSG_SET_WDT);
						if(iRead>0)
						{
							// Offsets 0, 4 and 8 give the message code, command and argument. For
							// example, DIO_PIN_OUTPUT with argument 0x0A01 sets output pin 10.
							iReturn=CommonIO(BitConverter.ToInt32(bytes,0),BitConverter.ToInt32(bytes,4),BitConverter.ToInt32(bytes,8));
							byte[] msg = BitConverter.GetBytes(iReturn);
							handler.Send(msg);
						}
						handler.Shutdown(SocketShutdown.Both);
					}
					catch (Exception e)
					{
						e.ToString();
					}
					handler.Close();
				} 
			} 
			catch (Exception e) 
			{ 
				e.ToString();
			} 
		}
		/// <summary>
		/// Any other message code returns 0.
		/// </summary>
		int CommonIO(int Msg,int WParam,int LParam)
		{
			int iReturn=0;
			switch (Msg) 
			{
			case MSG_SET_DIO:
				iReturn=DIOCommand(Msg,WParam,LParam);
				break;
			case MSG_SET_WDT:
				iReturn=WDTCommand(Msg,WParam,LParam);
				break;
			}
			return iReturn;
		}
		public int DIOCommand(int Msg,int WParam,int LParam)
		{
			int iReturn=0;
			int nBit,nValue;
			nBit=nValue=0;
			// Every write command returns 0; only the status commands return a reading.
			if(Msg!=MSG_SET_DIO)
			{
				return iReturn;
			}
			switch(WParam)		
			{			
				case DIO_MODE1:
					iDIOMode1 = LParam;
					pDIO.DIO_Mode1 (iDIOMode1);
					break;
				case DIO_MODE2:
					iDIOMode2 = LParam ;
					pDIO.DIO_Mode2 (iDIOMode2);
					break;
				case DIO_DATA1:
					iDIOData1 = LParam;
					pDIO.DIO_Data1 (iDIOData1 );
					break;
				case DIO_DATA2:
					iDIOData2 = LParam ;
					pDIO.DIO_Data2 (iDIOData2);
					break; 
				case DIO_STATUS1:
					iReturn = pDIO.DIO_Status1 ();
					break;
				case DIO_STATUS2:
					iReturn = pDIO.DIO_Status2 ();
					break;
				case DIO_PIN_MODE:
					// The high byte is the pin number and the low byte the value. For 0x0A01, pin
					// 10 maps to bit 2 of iDIOMode2 and that bit is set. Any value other than 1
					// clears the bit.
					nBit = LParam >> 8;
					nValue = LParam & 0xFF ; 
					if(nBit<8)
					{
						if(nValue==1)
						{
							iDIOMode1 |= (1<<nBit);
						}
						else
						{
							iDIOMode1 &= ~(1<<nBit);
						}
						pDIO.DIO_Mode1 (iDIOMode1);
					}
					else
					{
						nBit -= 8;
						if(nValue==1)
						{
							iDIOMode2 |= (1<<nBit);
						}
						else
						{
							iDIOMode2 &= ~(1<<nBit);
						}
						pDIO.DIO_Mode2 (iDIOMode2 );
					}
					break;
				case DIO_PIN_OUTPUT:
					// Same encoding as DIO_PIN_MODE, applied to the cached data bytes.
					nBit = LParam >> 8;
					nValue = LParam & 0xFF;
					if(nBit<8)
					{
						if(nValue ==1 )
						{
							iDIOData1 |= (1<<nBit);
						}
						else
						{
							iDIOData1 &= ~(1<<nBit);
						}
						pDIO.DIO_Data1 (iDIOData1 );
					}
					else
					{
						nBit -= 8;
						if(nValue==1)
						{
							iDIOData2 |= (1<<nBit);
						}
						else
						{
							iDIOData2 &= ~(1<<nBit);
						}
						pDIO.DIO_Data2 (iDIOData2 );
					}
					break;
				case DIO_PIN_STATUS:
					// Here the whole argument is the pin number. Pin 9 tests bit 1 of DIO_Status2
					// and returns 1 or 0.
					nBit = LParam;
					if(nBit<8)
					{
						if((pDIO.DIO_Status1 () & (1<<nBit)) != 0)
						{
							iReturn = 1;
						}
						else
						{
							iReturn = 0;
						}
					}
					else
					{
						int iResult = pDIO.DIO_Status2 ();
						nBit-=8;
						if((iResult & (1<<nBit)) !=0)
						{
							iReturn = 1;
						}
						else
						{
							iReturn = 0;
						}
					}
					break;
				default:
					break;
			}
			return iReturn;
		}


		public int WDTCommand(int Msg,int WParam,int LParam)
		{
			int iReturn=0;
			if(Msg!=MSG_SET_WDT)
			{
				return iReturn;
			}
			switch(WParam)		
			{			
				case WDT_FIND:
					iWDTModule = LParam;
					// Returns 1 if the module at that index is found, otherwise 0.
					iReturn = (pWDT.WDT_Find (iWDTModule)?1:0);
					break;
				case WDT_START:
					iWDTCount = LParam ;
					pWDT.WDT_Start (iWDTCount);
					break;
				case WDT_STOP:
					pWDT.WDT_Stop ();
					break;
				case WDT_CLEAR:
					pWDT.WDT_Clear ();
					break;
				case WDT_COUNT:
					iReturn = pWDT.WDT_Count ();
					break;
				default:
					break;
			}
			return iReturn;
		}
	}
}
