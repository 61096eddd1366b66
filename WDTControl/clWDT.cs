/*
 * Drives a hardware watchdog on one of several chips through native port and SMBus calls imported
 * from AIO.dll, using the setup held by ConfigClass. Callers construct it, then call WDT_Open,
 * which opens the driver and creates a 250 ms timer. WDT_Find then selects a preset, probes the
 * chip and saves the found address, after which WDT_Start, WDT_Clear, WDT_Count and WDT_Stop can
 * be used. Each of these branches on cljWDT.Device: SMBus registers for F75111, ports 0x66 and
 * 0x62 for IT8528E, and a Super I/O index/data port pair for the rest. For IT8528E the remaining
 * count is a software countdown kept by the timer, not a value read from the chip.
 */
using System;
using System.Linq;
using System.Timers;
using System.Runtime.InteropServices;

namespace WDTControl
{
    public class clWDT
    {
        private const String _VERSION = "WDT-V1.3.0";

        /// <summary>
        /// SioVendorID requires this 16-bit vendor value; the chip-ID constants below are compared
        /// with the 16-bit value built from two 8-bit registers.
        /// </summary>
        private const int FINTEK = 0x1934;
        private const int F81866D = 0x1010;
        private const int F81966D = 0x1502;
        private const int F71869ED = 0x0814;
        private const int F75111 = 0x0300;
        private const int IT8528E = 0x8528;
        private const int F81768 = 0x1220;

        /// <summary>
        /// Poll limits for EC_IBF and EC_OBF, counted in port reads rather than time.
        /// </summary>
        private const int IBERRORCOUNT = 4000;
        private const int OBERRORCOUNT = 3500;

        /// <summary>
        /// WDT_Find replaces this with the result of rsmbba for F75111 setups.
        /// </summary>
        private int iBaseAddress = 0xf000;
        /// <summary>
        /// Every F75111 register access uses this slave. SMBus_Find leaves it at the last address
        /// tried, which is 0x9c when neither address answers.
        /// </summary>
        private int iSlaveAddress = 0x6e;

        /// <summary>
        /// Only SioGPIO_Find and EC_Find set this pair; all Super I/O methods use whichever pair
        /// was probed last.
        /// </summary>
        private int sioIndex;
        private int sioData;

        /// <summary>
        /// Reload value stored by the device start methods and reused by WDT_Clear.
        /// </summary>
        private int iWDTCount;
        /// <summary>
        /// Counts 250 ms timer ticks from 0 to 3.
        /// </summary>
        private int iWDTTimer;
        /// <summary>
        /// Software countdown that loses one about every second; WDT_Count returns it for IT8528E.
        /// </summary>
        private int iWDTTimerCount;
        private System.Timers.Timer tWDTTimer;

        public ConfigClass clConfig;
        /// <summary>
        /// After the constructor and after WDT_Find this is the same object as clConfig.cljWDT, so
        /// addresses written to it are what SaveConfig serializes.
        /// </summary>
        public WDTJsonClass cljWDT;

        #region AIO.dll Function
        [DllImport("AIO.dll", EntryPoint = "AIO_Version", CharSet = CharSet.Auto)]
        private extern static String AIO_Version();

        [DllImport("AIO.dll", EntryPoint = "AIO_Open", CharSet = CharSet.Auto)]
        private extern static Boolean AIO_Open();

        [DllImport("AIO.dll", EntryPoint = "GetPortVal", CharSet = CharSet.Auto)]
        private extern static int GetPortVal(int port);

        [DllImport("AIO.dll", EntryPoint = "SetPortVal", CharSet = CharSet.Auto)]
        private extern static Boolean SetPortVal(int port, int data);
        #endregion AIO.dll Function

        #region SMbus function
        #region AIO.dll Function
        /// <summary>
        /// WDT_Find passes the value returned here to SMB_BaseAddress before any SMBus register is
        /// read.
        /// </summary>
        [DllImport("AIO.dll", EntryPoint = "rsmbba", CharSet = CharSet.Auto)]
        private extern static int rsmbba();

        [DllImport("AIO.dll", EntryPoint = "SMB_BaseAddress", CharSet = CharSet.Auto)]
        private extern static void SMB_BaseAddress(int iAddress);

        [DllImport("AIO.dll", EntryPoint = "SMB_ReadB", CharSet = CharSet.Auto)]
        private extern static byte SMB_ReadB(int iSlaveAddress, int iIndex);

        [DllImport("AIO.dll", EntryPoint = "SMB_WriteB", CharSet = CharSet.Auto)]
        private extern static void SMB_WriteB(int iSlaveAddress, int iIndex, int iData);
        #endregion
        #endregion SMbus function

        #region Method

        #region Init
        /// <summary>
        /// Watchdog 初始化
        /// </summary>
        public clWDT()
        {
            // Loads the config file from the default relative path, or creates it with the F75111
            // preset.
            clConfig = new ConfigClass();
            cljWDT = clConfig.cljWDT;
        }
        /// <summary>
        /// Watchdog 初始化
        /// </summary>
        /// <param name="sPath"></param>
        public clWDT(String sPath)
        {
            clConfig = new ConfigClass(sPath);
            cljWDT = clConfig.cljWDT;
        }
        /// <summary>
        /// Watchdog 回收
        /// </summary>
        ~clWDT()
        {
            // The timer exists only after WDT_Open has succeeded.
            if (tWDTTimer != null)
            {
                tWDTTimer.Close();
            }
        }
        #endregion Init

        /// <summary>
        /// Get the DLL version
        /// </summary>
        /// <returns></returns>
        public String WDT_Version()
        {
            return _VERSION;
        }

        /// <summary>
        /// Driver Open
        /// </summary>
        /// <returns></returns>
        public Boolean WDT_Open()
        {
            // The timer is created here but not started; WDT_Start starts it. WDT_Start, WDT_Stop
            // and WDT_Clear need a successful WDT_Open first.
            if (AIO_Open())
            {
                tWDTTimer = new System.Timers.Timer();
                // Four ticks of 250 ms give one decrement of iWDTTimerCount in tWDTTimer_Elapsed,
                // about one per second.
                tWDTTimer.Interval = 250;
                tWDTTimer.Elapsed += new ElapsedEventHandler(tWDTTimer_Elapsed);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Find the Device by iModule.If find is success Config File be update.
        /// </summary>
        /// <param name="iModule"></param>
        /// <returns></returns>
        public Boolean WDT_Find(int iModule)
        {
            Boolean bFind = false;

            // Replaces any setup loaded from the file with the chosen preset, then takes the same
            // object back so that clWDT and the config share it.
            clConfig.Select(iModule);
            cljWDT = clConfig.cljWDT;

            if (cljWDT.Device == eDevice.F75111)
            {
                iBaseAddress = rsmbba();

                // The SMBus base address must be set before SMBus_Find reads the chip-ID
                // registers.
                SMB_BaseAddress(iBaseAddress);

                bFind = SMBus_Find(F75111);
                if (bFind)
                {
                    cljWDT.Address = iBaseAddress;
                    cljWDT.SubAddress = iSlaveAddress;
                }
                else
                {
                    // The base address is kept even on failure; SubAddress 0 marks that no slave
                    // answered.
                    cljWDT.Address = iBaseAddress;
                    cljWDT.SubAddress = 0;
                }

            }
            else if (cljWDT.Device == eDevice.F81866D ||
                 cljWDT.Device == eDevice.F81966D ||
                 cljWDT.Device == eDevice.F71869ED ||
                 cljWDT.Device == eDevice.F81768 ||
                 cljWDT.Device == eDevice.IT8528E)
            {
               if (cljWDT.Device == eDevice.F81866D)
                {
                    bFind = SioGPIO_Find(F81866D);
                }
                else if (cljWDT.Device == eDevice.F81966D)
                {
                    bFind = SioGPIO_Find(F81966D);
                }
                else if (cljWDT.Device == eDevice.F71869ED)
                {
                    bFind = SioGPIO_Find(F71869ED);
                }
                else if (cljWDT.Device == eDevice.F81768)
                {
                    bFind = SioGPIO_Find(F81768);
                }
                else if (cljWDT.Device == eDevice.IT8528E)
                {
                    bFind = EC_Find(IT8528E);
                }

                if (bFind)
                {
                    // Records which index port answered, 0x2E or 0x4E.
                    cljWDT.Address = sioIndex;
                    cljWDT.SubAddress = 0;
                }
                else
                {
                    cljWDT.Address = 0;
                    cljWDT.SubAddress = 0;
                }

            }

            // Only a successful probe writes the file; on failure the changed addresses stay in
            // memory only.
            if (bFind)
            {
                clConfig.SaveConfig(true);
            }
            return bFind;
        }

        /// <summary>
        /// WDT star watch
        /// </summary>
        /// <param name="iCount"></param>
        public void WDT_Start(int iCount)
        {
            // The software countdown is set and started before the chip is programmed, so the two
            // begin together.
            iWDTTimer = 0;
            iWDTTimerCount = iCount;

            tWDTTimer.Start();

            if (cljWDT.Device == eDevice.F75111)
            {
                F75111_WDTStart(iCount);
            }
            else if (cljWDT.Device == eDevice.IT8528E)
            {
                EC_WDTStart(iCount);
            }
            else
            {
                SioWDTStart(iCount);
            }
        }
        
        /// <summary>
        /// WDT stop 
        /// </summary>
        public void WDT_Stop()
        {
            tWDTTimer.Stop();

            if (cljWDT.Device == eDevice.F75111)
            {
                F75111_WDTStop();
            }
            else if (cljWDT.Device == eDevice.IT8528E)
            {
                EC_WDTStop();
            }
            else
            {
                SioWDTStop();
            }
        }
        
        /// <summary>
        /// WDT clear watch
        /// </summary>
        public void WDT_Clear()
        {
            // Reloads the software countdown with the value given to the last start, for every
            // device type, before clearing the chip.
            iWDTTimerCount = iWDTCount;

            if (cljWDT.Device == eDevice.F75111)
            {
                F75111_WDTClear();
            }
            else if (cljWDT.Device == eDevice.IT8528E)
            {
                EC_WDTClear();
            }
            else
            {
                SioWDTClear();
            }
        }
        
        /// <summary>
        /// WDT Get Count
        /// </summary>
        /// <returns></returns>
        public int WDT_Count()
        {
            int iCount = 0;

            if (cljWDT.Device == eDevice.F75111)
            {
                iCount = F75111_WDTCount();
            }
            else if (cljWDT.Device == eDevice.IT8528E)
            {
                // For WDT_Start(10), 2.5 s later there have been 10 ticks, with decrements at
                // ticks 4 and 8, so this returns 8.
                iCount = iWDTTimerCount;
            }
            else
            {
                iCount = SioWDTCount();
            }
            return iCount;
        }

        /// <summary>
        /// Interface name string
        /// </summary>
        /// <param name="iInterface"></param>
        /// <returns></returns>
        public String InterfaceToString(eInterface iInterface)
        {
            String[] sInterface = { "LPC", "EC", "SMbus" };
            // Indexes by the enum value, so a value outside 0 to 2 throws
            // IndexOutOfRangeException.
            return sInterface[(int)iInterface];
        }

        /// <summary>
        /// Device name string
        /// </summary>
        /// <param name="iDevice"></param>
        /// <returns></returns>
        public String DeviceToString(eDevice iDevice)
        {
            String[] sDevice = { "F75111", "IT8528E", "F81866D", "F81966D", "F71869ED", "F81768" };
            return sDevice[(int)iDevice];
        }

        #region Private Method

        #region Private Event
        /// <summary>
        /// EC紀錄時間用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tWDTTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on each 250 ms tick; every fourth tick resets the sub-counter and lowers the
            // countdown once.
            iWDTTimer++;
            if (iWDTTimer == 4)
            {
                iWDTTimer = 0;
                // Atomic, so a reload by WDT_Clear on another thread is not written over.
                System.Threading.Interlocked.Decrement(ref iWDTTimerCount);
            }
        }
        #endregion Private Event

        #region SMbus
        private Boolean SMBus_Find(int iChipID)
        {
            // Tries slave 0x6e first, then 0x9c; the first match stays in iSlaveAddress for all
            // later calls.
            iSlaveAddress = 0x6e;
            if (F7511X_Find(iChipID)) return true;

            iSlaveAddress = 0x9c;
            if (F7511X_Find(iChipID)) return true;

            return false;
        }

        private Boolean F7511X_Find(int iChipID)
        {
            int iHigh = SMB_ReadB(iSlaveAddress, 0x5a);
            int iLow = SMB_ReadB(iSlaveAddress, 0x5b);
            // Registers 0x5a and 0x5b are the high and low bytes: F75111 (0x0300) matches when
            // 0x5a reads 0x03 and 0x5b reads 0x00.
            if (((iHigh << 8) + iLow) == iChipID)
            {
                return true;
            }
            return false;
        }

        private void F75111_WDTStart(int iCount)
        {
            iWDTCount = iCount;
            // Sets bits 0 and 1 of register 0x03 by read-modify-write, so its other bits are kept.
            int iData = SMB_ReadB(iSlaveAddress, 0x03);
            iData = iData | 0x03;
            SMB_WriteB(iSlaveAddress, 0x03, iData);

            // The count goes into register 0x37 before 0x36 is written; F75111_WDTStop later
            // writes 0x52 to the same register 0x36.
            SMB_WriteB(iSlaveAddress, 0x37, iWDTCount);
            SMB_WriteB(iSlaveAddress, 0x36, 0x72);
        }

        private void F75111_WDTStop()
        {
            SMB_WriteB(iSlaveAddress, 0x36, 0x52);
        }

        private void F75111_WDTClear()
        {
            // Rewrites register 0x37 with the start value; F75111_WDTCount reads the same register
            // back.
            SMB_WriteB(iSlaveAddress, 0x37, iWDTCount);
        }

        private int F75111_WDTCount()
        {
            return SMB_ReadB(iSlaveAddress, 0x37);
        }
        #endregion SMbus

        #region Super I/O - GPIO function

        private Boolean SioGPIO_Find(int iChipID)
        {
            // Tries index/data ports 0x2E/0x2F, then 0x4E/0x4F; the matching pair is left in
            // sioIndex and sioData.
            sioIndex = 0x2E;
            sioData = 0x2F;
            if (SioVendorID(iChipID))
            {
                return true;
            }

            sioIndex = 0x4E;
            sioData = 0x4F;
            if (SioVendorID(iChipID))
            {
                return true;
            }
            return false;
        }

        private Boolean SioVendorID(int iChipID)
        {
            //Enter a MB PnP mode
            SetPortVal(sioIndex, 0x87);
            SetPortVal(sioIndex, 0x87);

            //  Step 1 : Read Vendor ID
            SetPortVal(sioIndex, 0x23);
            int iHigh = GetPortVal(sioData);
            // Each register is masked to a byte before combining: FINTEK (0x1934) needs 0x19 from
            // register 0x23 and 0x34 from 0x24.
            int iData = (iHigh & 0xFF) << 8;

            SetPortVal(sioIndex, 0x24);
            int iLow = GetPortVal(sioData);
            int iVendorID = iData + (iLow & 0xFF);

            //Exit MB PnP mode
            SetPortVal(sioIndex, 0xAA);

            // The short-circuit means the chip ID is read only when the vendor matches; SioChipID
            // enters and leaves configuration mode again on its own.
            if (iVendorID == FINTEK && iChipID == SioChipID())
            {
                 return true;
            }
            return false;
        }

        private int SioChipID()
        {
            int iResult;

            //Enter a MB PnP mode
            SetPortVal(sioIndex, 0x87);
            SetPortVal(sioIndex, 0x87);

            //  Step 1 : Read Chip ID Number
            SetPortVal(sioIndex, 0x20);
            int iHigh = GetPortVal(sioData);
            int iData = (iHigh & 0xFF) << 8;

            SetPortVal(sioIndex, 0x21);
            int iLow = GetPortVal(sioData);
            // Same combining as the vendor ID: register 0x20 gives the high byte, 0x21 the low
            // byte.
            iResult = iData + (iLow & 0xFF);

            //Exit MB PnP mode
            SetPortVal(sioIndex, 0xAA);

            return iResult;
        }

        private void SioWDTStart(int iCount)
        {
            int iData = 0x00;

            //Enter a MB PnP mode
            SetPortVal(sioIndex, 0x87);
            SetPortVal(sioIndex, 0x87);

            //	Select logical device
            SetPortVal(sioIndex, 0x07);
            SetPortVal(sioData, 0x07);

            //	Active device
            SetPortVal(sioIndex, 0x30);
            SetPortVal(sioData, 0x01);

            // The steps after selecting the logical device depend on the chip; all chips then
            // share the interval and start writes.
            if (cljWDT.Device == eDevice.F81866D)
            {
                //	Disable Watchdog Timer when it time-out
                SetPortVal(sioIndex, 0xFA);
                SetPortVal(sioData, 0x01);

            }
            else if (cljWDT.Device == eDevice.F81966D)
            {
                //	Disable Watchdog Timer when it time-out
                SetPortVal(sioIndex, 0xFA);
                SetPortVal(sioData, 0x01);

            }
            else if (cljWDT.Device == eDevice.F71869ED)
            {
                SetPortVal(sioIndex, 0x29);
                iData = GetPortVal(sioData);
                // Clears bit 4 of register 0x29 and keeps its other bits.
                iData = iData & 0xEF;
                SetPortVal(sioData, iData);

                //	Change Clock rate to 32.767K from 32768K
                SetPortVal(sioIndex, 0xF0);
                SetPortVal(sioData, 0x80);

            }
            else if (cljWDT.Device == eDevice.F81768)
            {
                //	Change Clock rate to 32.768K from 128K
                SetPortVal(sioIndex, 0xF0);
                SetPortVal(sioData, 0x80);
            }

            //	Time interval Value
            iWDTCount = iCount;
            SetPortVal(sioIndex, 0xF6);
            SetPortVal(sioData, iCount);

            //	Start WDT
            SetPortVal(sioIndex, 0xF5);
            SetPortVal(sioData, 0x32);

            //	Exit MB PnP mode
            SetPortVal(sioIndex, 0xAA);
        }

        private void SioWDTStop()
        {
            //Enter a MB PnP mode
            SetPortVal(sioIndex, 0x87);
            SetPortVal(sioIndex, 0x87);

            //	Select logical device
            SetPortVal(sioIndex, 0x07);
            SetPortVal(sioData, 0x07);

            //	Stop WDT_V2
            SetPortVal(sioIndex, 0xF5);
            // Only this register is written; the device-specific settings made by SioWDTStart are
            // left as they are.
            SetPortVal(sioData, 0x12);

            //	Exit MB PnP mode
            SetPortVal(sioIndex, 0xAA);
        }

        private void SioWDTClear()
        {
            //Enter a MB PnP mode
            SetPortVal(sioIndex, 0x87);
            SetPortVal(sioIndex, 0x87);

            //	Select logical device
            SetPortVal(sioIndex, 0x07);
            SetPortVal(sioData, 0x07);

            //	Time interval Value
            SetPortVal(sioIndex, 0xF6);
            // Writes back the interval last given to SioWDTStart; before any start this is 0.
            SetPortVal(sioData, iWDTCount);

            //	Exit MB PnP mode
            SetPortVal(sioIndex, 0xAA);
        }

        private int SioWDTCount()
        {
            int iData = 0x00;

            //Enter a MB PnP mode
            SetPortVal(sioIndex, 0x87);
            SetPortVal(sioIndex, 0x87);

            //	Select logical device
            SetPortVal(sioIndex, 0x07);
            SetPortVal(sioData, 0x07);

            SetPortVal(sioIndex, 0xF6);
            // Masked to one byte, so the result is always from 0 to 255.
            iData = GetPortVal(sioData) & 0xFF;

            //	Exit MB PnP mode
            SetPortVal(sioIndex, 0xAA);

            return iData;
        }
        #endregion Super I/O - GPIO function

        #region Super I/O - EC function

        /// <summary>
        /// 尋找IT8528E Watchdog
        /// </summary>
        /// <param name="iChipID"></param>
        /// <returns></returns>
        private Boolean EC_Find(int iChipID)
        {
            sioIndex = 0x2E;
            sioData = 0x2F;
            // Unlike SioGPIO_Find, there is no vendor check; a match on the chip ID alone at 0x2E
            // or 0x4E counts as found.
            if (iChipID == SioChipID())
            {
                return true;
            }

            sioIndex = 0x4E;
            sioData = 0x4F;
            if (iChipID == SioChipID())
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// 檢查Chip ID
        /// </summary>
        /// <returns></returns>
        private Int32 EC_ChipID()
        {
            //Enter a MB PnP mode
            SetPortVal(sioIndex, 0x87);
            SetPortVal(sioIndex, 0x87);

            //  Step 1 : Read Device ID
            SetPortVal(sioIndex, 0x20);
            int iHigh = GetPortVal(sioData);
            int iData = (iHigh & 0xFF) << 8;

            SetPortVal(sioIndex, 0x21);
            int iLow = GetPortVal(sioData);
            // Same register sequence and result as SioChipID.
            int iDeviceID = iData + (iLow & 0xFF);

            //Exit MB PnP mode
            SetPortVal(sioIndex, 0xAA);

            return iDeviceID;
        }

        /// <summary>
        /// 清除Watchdog
        /// </summary>
        private void EC_WDTClear()
        {
            // ---------------------------------
            // 設定Watchdog時間
            // ---------------------------------
            //開啟IT8528 Watchdog設定
            SetPortVal(0x66, 0xBA);
            // If the wait times out, the remaining writes are skipped and the counter is not
            // reloaded.
            if (!EC_IBF(0x66)) return;

            //設定為預設重置值
            //設定成啟動時的設定時間
            SetPortVal(0x62, iWDTCount);
            if (!EC_IBF(0x66)) return;
            // Writing 0 after the count repeats the last step of EC_WDTStart.
            SetPortVal(0x62, 0);
        }

        /// <summary>
        /// 停止Watchdog計數
        /// </summary>
        private void EC_WDTStop()
        {
            // ---------------------------------
            // 停止Watchdog計數
            // ---------------------------------
            SetPortVal(0x66, 0xBB);
        }

        /// <summary>
        /// 設定Watchdog重置時間
        /// </summary>
        /// <param name="iCount"></param>
        private void EC_WDTStart(int iCount)
        {
            // ---------------------------------
            // 設定Watchdog時間
            // ---------------------------------
            //開啟IT8528 Watchdog設定
            SetPortVal(0x66, 0xBA);
            // On timeout this returns before iWDTCount is set, so a later WDT_Clear reloads the
            // value from the previous start.
            if (!EC_IBF(0x66)) return;

            //設定為預設重置值
            //設定成啟動時的設定時間
            iWDTCount = iCount;
            SetPortVal(0x62, iCount);
            if (!EC_IBF(0x66)) return;

            //啟動Watchdog計數
            SetPortVal(0x62, 0);
        }

        /// <summary>
        /// IT8528等待Input Buffer訊號
        /// </summary>
        /// <param name="iPort"></param>
        /// <returns></returns>
        private Boolean EC_IBF(int iPort)
        {
            int iCount = 0;
            int iTemp;
            do
            {
                iTemp = GetPortVal(iPort);
                // Polls until bit 1 (value 2) is clear. iCount is tested before it is incremented,
                // so the result is true only when that bit clears within the first 4001 reads; the
                // 4002nd read returns false.
                if (iCount++ > IBERRORCOUNT)
                {
                    return false;
                }
            } while ((iTemp & 2) != 0);
            return true;
        }

        /// <summary>
        /// IT8528等待Output Buffer訊號
        /// </summary>
        /// <param name="iPort"></param>
        /// <returns></returns>
        private Boolean EC_OBF(int iPort)
        {
            int iCount = 0;
            int iTemp;

            do
            {
                iTemp = GetPortVal(iPort);
                // Polls until bit 0 is set; by the same counting, the result is true only when it
                // sets within the first 3501 reads.
                if (iCount++ > OBERRORCOUNT)
                {
                    return false;
                }

            } while ((iTemp & 1) <= 0);
            return true;
        }

        #endregion Super I/O - EC function
        #endregion Private Method
        #endregion Method
    }
}
