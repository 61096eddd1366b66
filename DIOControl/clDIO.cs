/*
 * Drives digital I/O pins on several GPIO chips through native port and SMBus calls from AIO.dll,
 * picking the chip and pin grouping from cljDIO. DIO_Open must succeed first: it matches the
 * machine manufacturer against cljDIO, opens the native library, probes for the chip, records the
 * address it found in cljDIO and in private fields, and sets some start-up pin modes. The public
 * Mode, Data and Status methods then branch on cljDIO.Module into chip helpers. SMBus helpers
 * address iSlaveAddress, SIO helpers go through the sioIndex/sioData port pair, and EC helpers use
 * fixed ports 0x62 and 0x66.
 */
using System;
using System.Management;

namespace DIOControl
{
    public class clDIO
    {
        #region Variable
        private const string _VERSION = "DIO-V1.4.4";

        /// <summary>
        /// Vendor ID that SioVendorID compares with the 16-bit value read from configuration
        /// registers 0x23 (high) and 0x24 (low).
        /// </summary>
        private const int FINTEK = 0x1934;
        private const int F81866D = 0x1010;     //SM380
        private const int F81966D = 0x1502;     //SM370
        private const int F71869ED = 0x0814;    //SM362E
        private const int F75113 = 0x1011;      //SM2030
        private const int F75111 = 0x0300;      //SM2024
        private const int IT8528E = 0x8528;     //SM2046 SIO
        public int ChipID;

        /// <summary>
        /// SMBus controller base address; DIO_Open overwrites it with the rsmbba() result for SMBus
        /// devices and reports it in cljDIO.Address.
        /// </summary>
        private int iBaseAddress = 0xF040;
        /// <summary>
        /// Index port of the SIO configuration pair; SioGPIO_Find and EC_GPIO_Find set it, and
        /// every SIO helper writes register numbers and key bytes here. It holds the last pair
        /// tried even when probing fails.
        /// </summary>
        private int sioIndex;
        /// <summary>
        /// Data port paired with sioIndex; each shown assignment sets it to sioIndex + 1.
        /// </summary>
        private int sioData;

        /// <summary>
        /// Slave address passed to every SMB_ReadB/SMB_WriteB. SMBusGPIO_Find leaves it at
        /// whichever address answered, or at 0x9C when neither did. The TCA6408A path uses it
        /// without changing it.
        /// </summary>
        private int iSlaveAddress = 0x6E;

        private string sProductName = string.Empty;
        private string sManufacturer = string.Empty;
        /// <summary>
        /// Configuration that must be assigned before DIO_Open. Device, Module, Manufacturer and
        /// Auto are read from it, Address is read in manual SIO mode, and Address and SubAddress
        /// are written back after probing.
        /// </summary>
        public DIOJsonClass cljDIO;
        #endregion

        #region AIO.dll Function
        /// <summary>
        /// Native entry points: raw port reads and writes through GetPortVal/SetPortVal, plus byte
        /// access over SMBus after SMB_BaseAddress has been set.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AIO.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern string AIO_Version();

        [System.Runtime.InteropServices.DllImport("AIO.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern bool AIO_Open();

        [System.Runtime.InteropServices.DllImport("AIO.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern int GetPortVal(int port);

        [System.Runtime.InteropServices.DllImport("AIO.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern bool SetPortVal(int port, int data);

        [System.Runtime.InteropServices.DllImport("AIO.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern int rsmbba();

        [System.Runtime.InteropServices.DllImport("AIO.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern void SMB_BaseAddress(int iAddress);

        [System.Runtime.InteropServices.DllImport("AIO.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern byte SMB_ReadB(int iSlaveAddress, int iIndex);

        [System.Runtime.InteropServices.DllImport("AIO.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern void SMB_WriteB(int iSlaveAddress, int iIndex, int iData);

        [System.Runtime.InteropServices.DllImport("kernel32", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern void OutputDebugString(string message);
        #endregion

        #region Basic
        public string DIO_Version()
        {
            return _VERSION;
        }

        /// <summary>
        /// Reads Manufacturer from every Win32_ComputerSystem instance through WMI, so the last
        /// instance wins. Returns true only on exact, case-sensitive equality with
        /// cljDIO.Manufacturer. A null Manufacturer property makes ToString throw.
        /// </summary>
        private bool Check_ProductName()
        {
            sProductName = string.Empty;
            sManufacturer = string.Empty;
            using (ManagementClass mgtClass = new ManagementClass("Win32_ComputerSystem"))
            {
                    foreach (ManagementObject mgtObj in mgtClass.GetInstances())
                    {
                        sManufacturer = mgtObj["Manufacturer"].ToString();
                    }
            }
            if (sManufacturer == cljDIO.Manufacturer)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns false without touching any chip when the manufacturer check or AIO_Open fails.
        /// Otherwise it branches on cljDIO.Device into the SMBus, SIO or EC family. Each family
        /// probes for its chip, records addresses in cljDIO, and on success applies initial modes.
        /// </summary>
        public bool DIO_Open()
        {
            if (!Check_ProductName()) return false;

            if (AIO_Open())
            {
                if (cljDIO.Device == eDevice.F75111 || cljDIO.Device == eDevice.F75113 || cljDIO.Device == eDevice.TCA6408A)
                {
                    // The base address has to reach the native SMBus layer before SMBusGPIO_Find
                    // issues its first SMB_ReadB.
                    iBaseAddress = rsmbba();
                    SMB_BaseAddress(iBaseAddress);
                    bool bResult = false;
                    if (cljDIO.Device == eDevice.F75111) bResult = SMBusGPIO_Find(F75111);
                    else if (cljDIO.Device == eDevice.F75113) bResult = SMBusGPIO_Find(F75113);
                    else if (cljDIO.Device == eDevice.TCA6408A) bResult = true;

                    if (bResult)
                    {
                        cljDIO.Address = iBaseAddress;
                        cljDIO.SubAddress = iSlaveAddress;
                        // Only these two modules get start-up setup: F75113x32 writes all four
                        // group registers, and F75111x8_GP1_Isolation writes 0xF0 to GPIO1's mode
                        // register 0x10.
                        if (cljDIO.Module == eModule.F75113x32) F75113_GPIO_Init();
                        else if (cljDIO.Module == eModule.F75111x8_GP1_Isolation) F75111_GPIO1X_Mode(0xF0);
                    }
                    else
                    {
                        // On a failed probe Address still reports the SMBus base address, while
                        // SubAddress 0 marks that no slave answered.
                        cljDIO.Address = iBaseAddress;
                        cljDIO.SubAddress = 0x00;
                    }
                    return bResult;
                }
                else if (cljDIO.Device == eDevice.F81866D || cljDIO.Device == eDevice.F81966D || cljDIO.Device == eDevice.F71869ED)
                {
                    bool bResult = false;
                    if (cljDIO.Device == eDevice.F81866D) bResult = SioGPIO_Find(F81866D);
                    else if (cljDIO.Device == eDevice.F81966D) bResult = SioGPIO_Find(F81966D);
                    else if (cljDIO.Device == eDevice.F71869ED) bResult = SioGPIO_Find(F71869ED);

                    if (bResult)
                    {
                        cljDIO.Address = sioIndex;
                        cljDIO.SubAddress = 0x00;
                        // Runs only after SioGPIO_Find has left sioIndex/sioData on the port pair
                        // that answered, because every mode write goes through that pair.
                        DIO_ModeInit();
                    }
                    else
                    {
                        cljDIO.Address = 0x00;
                        cljDIO.SubAddress = 0x00;
                    }
                    return bResult;
                }
                else if (cljDIO.Device == eDevice.IT8528E)
                {
                    // On success SubAddress records 0x62, the port from which
                    // Process_6266_Command_Read takes its data byte.
                    bool bResult = EC_GPIO_Find(IT8528E);
                    if (bResult)
                    {
                        cljDIO.Address = sioIndex;
                        cljDIO.SubAddress = 0x62;
                    }
                    else
                    {
                        cljDIO.Address = 0x00;
                        cljDIO.SubAddress = 0x00;
                    }
                    return bResult;
                }
            }
            // Reached when AIO_Open fails or when cljDIO.Device matches none of the branches.
            return false;
        }

        /// <summary>
        /// Sets pin modes only for F71869EDx8 and the three isolation SIO modules. Every other
        /// module keeps its current chip settings.
        /// </summary>
        public void DIO_ModeInit()
        {
            if (cljDIO.Module == eModule.F71869EDx8)
            {
                SioGPIO3X_Mode(0x55);
            }
            else if (cljDIO.Module == eModule.F81866Dx16_GP8GP7_Isolation ||
                     cljDIO.Module == eModule.F81966Dx16_GP8GP7_Isolation)
            {
                SioGPIO8X_Mode(0xFF); // D0 ~ D7
                SioGPIO7X_Mode(0x00); // D8 ~ D15
            }
            else if (cljDIO.Module == eModule.F81966Dx32_GP8GP7_GP6GP5GP0_Isolation)
            {
                SioGPIO8X_Mode(0xFF);
                SioGPIO7X_Mode(0xFF);
                // Read-modify-write keeps GPIO0 mode bits 0-4 and GPIO6 mode bits 5-7 and clears
                // the others. For example, if both registers read 0xFF, GPIO0 gets 0x1F and GPIO6
                // gets 0xE0.
                int iTemp = SioGPIO0X_GetMode() & 0x1F;
                int iTemp2 = SioGPIO6X_GetMode() & 0xE0;
                SioGPIO0X_Mode(iTemp);
                SioGPIO6X_Mode(iTemp2);
                SioGPIO5X_Mode(0x00); // D16 ~ D23
            }
        }

        /// <summary>
        /// Writes the mode byte of the first 8-pin group. Modules not listed, such as F75113x32,
        /// F71869EDx8 and the isolation modules, get no write.
        /// </summary>
        public void DIO_Mode1(int iMode)
        {
            if (cljDIO.Module == eModule.F81866Dx16) SioGPIO5X_Mode(iMode);
            else if (cljDIO.Module == eModule.F75111x16_GP2) F75111_GPIO2X_Mode(iMode);
            else if (cljDIO.Module == eModule.F75111x16_GP1) F75111_GPIO1X_Mode(iMode);
            else if (cljDIO.Module == eModule.TCA6408Ax8) TCA6408A_GPIO_Mode(iMode);
            else if (cljDIO.Module == eModule.F75111x8_GP2) F75111_GPIO2X_Mode(iMode);
            else if (cljDIO.Module == eModule.F75111x8_GP1) F75111_GPIO1X_Mode(iMode);
            else if (cljDIO.Module == eModule.IT8528Ex8) EC_GPIOMode(iMode);
            else if (cljDIO.Module == eModule.F81866Dx8_GP8) SioGPIO8X_Mode(iMode);
            else if (cljDIO.Module == eModule.F81866Dx8_GP5) SioGPIO5X_Mode(iMode);
            else if (cljDIO.Module == eModule.F81966x8) SioGPIO5X_Mode(iMode);
            else if (cljDIO.Module == eModule.F81866Dx16_GP5GP8) SioGPIO5X_Mode(iMode);
            else if (cljDIO.Module == eModule.F81966x8_GP8) SioGPIO8X_Mode(iMode);
            else if (cljDIO.Module == eModule.F81966Dx16_GP5GP6GP0) SioGPIO5X_Mode(iMode);
            else if (cljDIO.Module == eModule.F75111x16_GP1GP2GP3)
            {
                // The low nibble of iMode goes to the high nibble of GPIO1 mode, keeping its low
                // nibble. The high nibble of iMode goes to the low nibble of GPIO2 mode, keeping
                // its high nibble. For example, iMode 0xA5 with both registers reading 0x3C gives
                // GPIO1 0x5C and GPIO2 0x3A.
                int iModedata = (F75111_GPIO1X_Get_Mode() & 0x0F) | (iMode & 0x0F) << 4;
                F75111_GPIO1X_Mode(iModedata);
                iModedata = (F75111_GPIO2X_Get_Mode() & 0xF0) | (iMode & 0xF0) >> 4;
                F75111_GPIO2X_Mode(iModedata);
            }
        }

        /// <summary>
        /// Writes the mode byte of the second 8-pin group; only 16-bit modules are handled, and
        /// other modules get no write.
        /// </summary>
        public void DIO_Mode2(int iMode)
        {
            if (cljDIO.Module == eModule.F81866Dx16) SioGPIO0X_Mode(iMode);
            else if (cljDIO.Module == eModule.F75111x16_GP2) F75111_GPIO1X_Mode(iMode);
            else if (cljDIO.Module == eModule.F75111x16_GP1) F75111_GPIO2X_Mode(iMode);
            else if (cljDIO.Module == eModule.F81866Dx16_GP5GP8) SioGPIO8X_Mode(iMode);
            else if (cljDIO.Module == eModule.F81966Dx16_GP5GP6GP0)
            {
                // Bits 0-4 of iMode replace GPIO6 mode bits 0-4. Bits 5-7 replace GPIO0 mode bits
                // 5-7, then bits 5 and 7 are swapped while bit 6 and bits 0-4 pass through the
                // 0x5F mask. For example, iMode 0x80 sets GPIO0 bit 5.
                int iTempMode = SioGPIO6X_GetMode() & 0xE0 | iMode & 0x1F;
                int iTempMode2 = SioGPIO0X_GetMode() & 0x1F | iMode & 0xE0;
                iTempMode2 = ((iTempMode2 & 0x0080) >> 2) | ((iTempMode2 & 0x0020) << 2) | (iTempMode2 & 0x5F);
                SioGPIO6X_Mode(iTempMode);
                SioGPIO0X_Mode(iTempMode2);
            }
            else if (cljDIO.Module == eModule.F75111x16_GP1GP2GP3)
            {
                // Same nibble split as DIO_Mode1, shifted one group up: iMode's low nibble goes to
                // the high nibble of GPIO2 mode, and its high nibble goes to the low nibble of
                // GPIO3 mode.
                int iModedata = (F75111_GPIO2X_Get_Mode() & 0x0F) | ((iMode & 0x0F) << 4);
                F75111_GPIO2X_Mode(iModedata);
                iModedata = (F75111_GPIO3X_Get_Mode() & 0xF0) | ((iMode & 0xF0) >> 4);
                F75111_GPIO3X_Mode(iModedata);
            }
        }

        /// <summary>
        /// Writes the output byte of the first group; the target register for each module is picked
        /// independently of DIO_Status1. Modules not listed get no write.
        /// </summary>
        public void DIO_Data1(int iData)
        {
            if (cljDIO.Module == eModule.F75113x32) F75113_GPIO3X_Data(iData);
            else if (cljDIO.Module == eModule.F81866Dx16) SioGPIO5X_Data(iData);
            else if (cljDIO.Module == eModule.F75111x16_GP2) F75111_GPIO2X_Data(iData);
            else if (cljDIO.Module == eModule.F75111x16_GP1) F75111_GPIO1X_Data(iData);
            else if (cljDIO.Module == eModule.TCA6408Ax8) TCA6408A_GPIO_Data(iData);
            else if (cljDIO.Module == eModule.F75111x8_GP2) F75111_GPIO2X_Data(iData);
            else if (cljDIO.Module == eModule.F75111x8_GP1) F75111_GPIO1X_Data(iData);
            else if (cljDIO.Module == eModule.F75111x8_GP1_Isolation) F75111_GPIO1X_Data(iData);
            else if (cljDIO.Module == eModule.IT8528Ex8) EC_GPIOData(iData);
            else if (cljDIO.Module == eModule.F81866Dx8_GP8) SioGPIO8X_Data(iData);
            else if (cljDIO.Module == eModule.F81866Dx8_GP5) SioGPIO5X_Data(iData);
            else if (cljDIO.Module == eModule.F81966x8) SioGPIO5X_Data(iData);
            else if (cljDIO.Module == eModule.F71869EDx8) SioGPIO3X_Data(iData);
            else if (cljDIO.Module == eModule.F81866Dx16_GP5GP8) SioGPIO5X_Data(iData);
            else if (cljDIO.Module == eModule.F81866Dx16_GP8GP7_Isolation) SioGPIO8X_Data(iData);
            else if (cljDIO.Module == eModule.F81966x8_GP8) SioGPIO8X_Data(iData);
            else if (cljDIO.Module == eModule.F81966Dx16_GP8GP7_Isolation) SioGPIO8X_Data(iData);
            else if (cljDIO.Module == eModule.F81966Dx32_GP8GP7_GP6GP5GP0_Isolation) SioGPIO7X_Data(iData);
            else if (cljDIO.Module == eModule.F81966Dx16_GP5GP6GP0) SioGPIO5X_Data(iData);
            else if (cljDIO.Module == eModule.F75111x16_GP1GP2GP3)
            {
                // Reads the data registers rather than the pin status, so the nibbles that are
                // kept retain their latched output values; the bit placement matches DIO_Mode1.
                int iOutputdata = (F75111_GPIO1X_Get_Data() & 0x0F) | (iData & 0x0F) << 4;
                F75111_GPIO1X_Data(iOutputdata);
                iOutputdata = (F75111_GPIO2X_Get_Data() & 0xF0) | (iData & 0xF0) >> 4;
                F75111_GPIO2X_Data(iOutputdata);
            }
        }

        /// <summary>
        /// Writes the output byte of the second group; modules not listed get no write.
        /// </summary>
        public void DIO_Data2(int iData)
        {
            if (cljDIO.Module == eModule.F75113x32) F75113_GPIO0X_Data(iData);
            else if (cljDIO.Module == eModule.F81866Dx16) SioGPIO0X_Data(iData);
            else if (cljDIO.Module == eModule.F75111x16_GP2) F75111_GPIO1X_Data(iData);
            else if (cljDIO.Module == eModule.F75111x16_GP1) F75111_GPIO2X_Data(iData);
            else if (cljDIO.Module == eModule.F81866Dx16_GP5GP8) SioGPIO8X_Data(iData);
            else if (cljDIO.Module == eModule.F81966Dx32_GP8GP7_GP6GP5GP0_Isolation) SioGPIO8X_Data(iData);
            else if (cljDIO.Module == eModule.F81966Dx16_GP5GP6GP0)
            {
                // Takes the kept bits from the data (setting) registers 0x91 and 0xF1, not from
                // pin status. It then applies the same bit 5/7 swap to the GPIO0 byte as
                // DIO_Mode2.
                int iOutputdata = SioGPIO6X_GetSettingData() & 0xE0 | iData & 0x1F;
                int iOutputdata2 = SioGPIO0X_GetSettingData() & 0x1F | iData & 0xE0;
                iOutputdata2 = ((iOutputdata2 & 0x0080) >> 2) | ((iOutputdata2 & 0x0020) << 2) | (iOutputdata2 & 0x5F);
                SioGPIO6X_Data(iOutputdata);
                SioGPIO0X_Data(iOutputdata2);
            }
            else if (cljDIO.Module == eModule.F75111x16_GP1GP2GP3)
            {
                int iOutputdata = (F75111_GPIO2X_Get_Data() & 0x0F) | (iData & 0x0F) << 4;
                F75111_GPIO2X_Data(iOutputdata);
                iOutputdata = (F75111_GPIO3X_Get_Data() & 0xF0) | (iData & 0xF0) >> 4;
                F75111_GPIO3X_Data(iOutputdata);
            }
        }

        /// <summary>
        /// Reads the input byte of the first group; modules not listed return 0.
        /// </summary>
        public int DIO_Status1()
        {
            int iResult = 0;
            if (cljDIO.Module == eModule.F75113x32) iResult = F75113_GPIO2X_Status();
            else if (cljDIO.Module == eModule.F81866Dx16) iResult = SioGPIO5X_Status();
            else if (cljDIO.Module == eModule.F75111x16_GP2) iResult = F75111_GPIO2X_Status();
            else if (cljDIO.Module == eModule.F75111x16_GP1) iResult = F75111_GPIO1X_Status();
            else if (cljDIO.Module == eModule.TCA6408Ax8) iResult = TCA6408A_GPIO_Status();
            else if (cljDIO.Module == eModule.F75111x8_GP2) iResult = F75111_GPIO2X_Status();
            else if (cljDIO.Module == eModule.F75111x8_GP1) iResult = F75111_GPIO1X_Status();
            else if (cljDIO.Module == eModule.F75111x8_GP1_Isolation) iResult = F75111_GPIO1X_Status();
            else if (cljDIO.Module == eModule.IT8528Ex8) iResult = EC_GPIOStatus();
            else if (cljDIO.Module == eModule.F81866Dx8_GP8) iResult = SioGPIO8X_Status();
            else if (cljDIO.Module == eModule.F81866Dx8_GP5) iResult = SioGPIO5X_Status();
            else if (cljDIO.Module == eModule.F81966x8) iResult = SioGPIO5X_Status();
            else if (cljDIO.Module == eModule.F71869EDx8) iResult = SioGPIO3X_Status();
            else if (cljDIO.Module == eModule.F81866Dx16_GP5GP8) iResult = SioGPIO5X_Status();
            else if (cljDIO.Module == eModule.F81866Dx16_GP8GP7_Isolation) iResult = SioGPIO8X_Status();
            else if (cljDIO.Module == eModule.F81966x8_GP8) iResult = SioGPIO8X_Status();
            else if (cljDIO.Module == eModule.F81966Dx16_GP8GP7_Isolation) iResult = SioGPIO7X_Status();
            else if (cljDIO.Module == eModule.F81966Dx32_GP8GP7_GP6GP5GP0_Isolation) iResult = SioGPIO5X_Status();
            else if (cljDIO.Module == eModule.F81966Dx16_GP5GP6GP0) iResult = SioGPIO5X_Status();
            else if (cljDIO.Module == eModule.F75111x16_GP1GP2GP3)
            {
                // Inverse of the DIO_Data1 split. The high nibble of GPIO1 status becomes bits
                // 0-3, and the low nibble of GPIO2 status becomes bits 4-7. For example, GPIO1
                // 0xB0 and GPIO2 0x07 give 0x7B.
                iResult = F75111_GPIO1X_Status() >> 4;
                iResult |= ((F75111_GPIO2X_Status() & 0x0F) << 4);
            }
            return iResult;
        }

        /// <summary>
        /// Reads the input byte of the second group; modules not listed return 0.
        /// </summary>
        public int DIO_Status2()
        {
            int iResult = 0;
            if (cljDIO.Module == eModule.F75113x32) iResult = F75113_GPIO1X_Status();
            else if (cljDIO.Module == eModule.F81866Dx16) iResult = SioGPIO0X_Status();
            else if (cljDIO.Module == eModule.F75111x16_GP2) iResult = F75111_GPIO1X_Status();
            else if (cljDIO.Module == eModule.F75111x16_GP1) iResult = F75111_GPIO2X_Status();
            else if (cljDIO.Module == eModule.F81866Dx16_GP5GP8) iResult = SioGPIO8X_Status();
            else if (cljDIO.Module == eModule.F81866Dx16_GP8GP7_Isolation) iResult = SioGPIO7X_Status();
            else if (cljDIO.Module == eModule.F81966Dx16_GP5GP6GP0)
            {
                // Bits 0-4 come from GPIO6 status. Bits 5-7 come from GPIO0 with bits 5 and 7
                // swapped back, undoing the mapping in DIO_Mode2/DIO_Data2. For example, GPIO0
                // status 0x20 contributes 0x80.
                int iTempData = SioGPIO6X_Status() & 0x1F;
                int iTempData2 = SioGPIO0X_Status() & 0xE0;
                iResult = iTempData | ((iTempData2 & 0x0080) >> 2) | ((iTempData2 & 0x0020) << 2) | (iTempData2 & 0x0040);
            }
            else if (cljDIO.Module == eModule.F81966Dx32_GP8GP7_GP6GP5GP0_Isolation)
            {
                // This module takes GPIO0 bits 5-7 unswapped, unlike F81966Dx16_GP5GP6GP0.
                iResult = SioGPIO6X_Status() & 0x1F;
                iResult |= SioGPIO0X_Status() & 0xE0;
            }
            else if (cljDIO.Module == eModule.F75111x16_GP1GP2GP3)
            {
                // Rebuilds the byte from GPIO2's high nibble (bits 0-3) and GPIO3's low nibble
                // (bits 4-7), the inverse of DIO_Data2's split.
                iResult = (F75111_GPIO2X_Status() & 0xF0) >> 4;
                iResult |= ((F75111_GPIO3X_Status() & 0x0F) << 4);
            }
            return iResult;
        }
        #endregion

        #region SMbus GPIO - F75113/F7511X
        /// <summary>
        /// SMBus GPIO Find Chip ID
        /// </summary>
        /// <param name="iChipID"></param>
        /// <returns></returns>
        private bool SMBusGPIO_Find(int iChipID)
        {
            // Tries 0x6E and then 0x9C. The order matters because iSlaveAddress keeps the first
            // address whose ID matches and is used by all later SMBus helpers.
            iSlaveAddress = 0x6E;
            if (F7511X_Find(iChipID)) return true;

            iSlaveAddress = 0x9C;
            if (F7511X_Find(iChipID)) return true;

            return false;
        }

        private bool F7511X_Find(int iChipID)
        {
            // Register 0x5A holds the high byte and 0x5B the low byte. For example, 0x03 and 0x00
            // combine to 0x0300, which equals F75111.
            int iHigh = SMB_ReadB(iSlaveAddress, 0x5A);
            int iLow = SMB_ReadB(iSlaveAddress, 0x5B);
            if (((iHigh << 8) + iLow) == iChipID) return true;
            return false;
        }

        /// <summary>
        /// F75113 all pin's output
        /// </summary>
        private void F75113_GPIO_Init()
        {
            // Writes the register numbers that the F75111 helpers use as GPIO1, GPIO2 and GPIO3
            // mode registers, plus 0x30.
            SMB_WriteB(iSlaveAddress, 0x10, 0xFF);
            SMB_WriteB(iSlaveAddress, 0x20, 0x00);
            SMB_WriteB(iSlaveAddress, 0x30, 0x00);
            SMB_WriteB(iSlaveAddress, 0x40, 0xFF); // All Pull High
        }

        private void F75113_GPIO3X_Data(int iData)
        {
            SMB_WriteB(iSlaveAddress, 0x41, iData);
        }

        private void F75113_GPIO0X_Data(int iData)
        {
            SMB_WriteB(iSlaveAddress, 0x11, iData);
        }

        private int F75113_GPIO2X_Status()
        {
            return SMB_ReadB(iSlaveAddress, 0x32);
        }

        private int F75113_GPIO1X_Status()
        {
            return SMB_ReadB(iSlaveAddress, 0x22);
        }

        /// <summary>
        /// F75111 groups are based at 0x10, 0x20 and 0x40 (GPIO3 is not at 0x30). Each group has
        /// its mode register at base, output data at base+1 and pin status at base+2.
        /// </summary>
        private void F75111_GPIO1X_Mode(int iMode)
        {
            SMB_WriteB(iSlaveAddress, 0x10, iMode);
        }

        private int F75111_GPIO1X_Get_Mode()
        {
            return SMB_ReadB(iSlaveAddress, 0x10);
        }

        private void F75111_GPIO2X_Mode(int iMode)
        {
            SMB_WriteB(iSlaveAddress, 0x20, iMode);
        }

        private int F75111_GPIO2X_Get_Mode()
        {
            return SMB_ReadB(iSlaveAddress, 0x20);
        }

        private void F75111_GPIO3X_Mode(int iMode)
        {
            SMB_WriteB(iSlaveAddress, 0x40, iMode);
        }

        private int F75111_GPIO3X_Get_Mode()
        {
            return SMB_ReadB(iSlaveAddress, 0x40);
        }

        private void F75111_GPIO1X_Data(int iData)
        {
            SMB_WriteB(iSlaveAddress, 0x11, iData);
        }

        private int F75111_GPIO1X_Get_Data()
        {
            return SMB_ReadB(iSlaveAddress, 0x11);
        }

        private void F75111_GPIO2X_Data(int iData)
        {
            SMB_WriteB(iSlaveAddress, 0x21, iData);
        }

        private int F75111_GPIO2X_Get_Data()
        {
            return SMB_ReadB(iSlaveAddress, 0x21);
        }

        private void F75111_GPIO3X_Data(int iData)
        {
            SMB_WriteB(iSlaveAddress, 0x41, iData);
        }

        private int F75111_GPIO3X_Get_Data()
        {
            return SMB_ReadB(iSlaveAddress, 0x41);
        }

        private int F75111_GPIO1X_Status()
        {
            return SMB_ReadB(iSlaveAddress, 0x12);
        }

        private int F75111_GPIO2X_Status()
        {
            return SMB_ReadB(iSlaveAddress, 0x22);
        }

        private int F75111_GPIO3X_Status()
        {
            return SMB_ReadB(iSlaveAddress, 0x42);
        }
        #endregion

        #region SMbus GPIO - TCA6408A
        /// <summary>
        /// TCA6408A registers, all at iSlaveAddress: 0x03 takes the mode byte, 0x01 the output
        /// byte, and 0x00 is read for input status.
        /// </summary>
        private void TCA6408A_GPIO_Mode(int iMode)
        {
            SMB_WriteB(iSlaveAddress, 0x03, iMode);
        }

        private void TCA6408A_GPIO_Data(int iData)
        {
            SMB_WriteB(iSlaveAddress, 0x01, iData);
        }

        private int TCA6408A_GPIO_Status()
        {
            return SMB_ReadB(iSlaveAddress, 0x00);
        }
        #endregion

        #region SIO GPIO -  F81862/F81966/F71869
        /// <summary>
        /// F818XX/F71869 SIO GPIO Find Chip ID
        /// </summary>
        /// <param name="iChipID"></param>
        /// <returns></returns>
        private bool SioGPIO_Find(int iChipID)
        {
            // Auto 0x01 tries the 0x2E/0x2F pair and then 0x4E/0x4F. Any other Auto value uses
            // cljDIO.Address as the index port and the next port as data.
            if (cljDIO.Auto == 0x01)
            {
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
            }
            else
            {
                sioIndex = cljDIO.Address;
                sioData = cljDIO.Address + 0x01;
                if (SioVendorID(iChipID))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fintek SIO vendor and chip ID detect
        /// </summary>
        /// <param name="iChipID"></param>
        /// <returns></returns>
        private bool SioVendorID(int iChipID)
        {
            // Open extended SIO configuration mode
            SetPortVal(sioIndex, 0x87);
            SetPortVal(sioIndex, 0x87);

            // Select Logic Device Number Configuration register value
            SetPortVal(sioIndex, 0x23);

            // 1. Read SIO chip vendor ID high byte
            int iHigh = GetPortVal(sioData);
            // GetPortVal returns an int, so only its low 8 bits are kept before shifting. For
            // example, high 0x19 and low 0x34 combine to 0x1934.
            int iData = (iHigh & 0xFF) << 8;

            // 2. Read SIO chip vendor ID low byte
            SetPortVal(sioIndex, 0x24);
            int iLow = GetPortVal(sioData);
            int iVendorID = iData + (iLow & 0xFF);

            // Exit extended function mode
            SetPortVal(sioIndex, 0xAA);

            // Compare SIO vendor ID and SIO chip ID
            if (iVendorID == FINTEK)
            {
                // The chip ID is read only after the vendor matches. SioChipID re-enters
                // configuration mode because it was exited just above.
                if (iChipID == SioChipID())
                {
                    return true;
                }
            }

            return false;
        }

        private int SioChipID()
        {
            int iChipID;

            // Open extended SIO configuration mode
            SetPortVal(sioIndex, 0x87);
            SetPortVal(sioIndex, 0x87);

            // Select Logic Device Number Configuration register value
            SetPortVal(sioIndex, 0x20);

            // 1. Read high byte value of SIO chip ID
            int iHigh = GetPortVal(sioData);
            int iData = (iHigh & 0xFF) << 8;

            // 2. Read low byte value of SIO chip ID
            SetPortVal(sioIndex, 0x21);
            int iLow = GetPortVal(sioData);
            // The chip ID comes from registers 0x20 (high) and 0x21 (low) and is compared with the
            // F81866D, F81966D or F71869ED constant.
            iChipID = iData + (iLow & 0xFF);

            // Exit extended function mode
            SetPortVal(sioIndex, 0xAA);

            return iChipID;
        }

        private void SioGPIO0X_Mode(int iMode)
        {
            // Each SIO group has its mode register at a base (0xF0, 0xC0, 0xA0, 0x90, 0x80, 0x88),
            // data at base+1 and status at base+2. The GetMode helpers read the mode register
            // through SioGPIO_Status.
            SioGPIO_Mode(0xF0, iMode);
        }

        private int SioGPIO0X_GetMode()
        {
            return SioGPIO_Status(0xF0);
        }

        private void SioGPIO3X_Mode(int iMode)
        {
            SioGPIO_Mode(0xC0, iMode);
        }

        private int SioGPIO3X_GetMode()
        {
            return SioGPIO_Status(0xC0);
        }

        private void SioGPIO5X_Mode(int iMode)
        {
            SioGPIO_Mode(0xA0, iMode);
        }

        private int SioGPIO5X_GetMode()
        {
            return SioGPIO_Status(0xA0);
        }

        private void SioGPIO6X_Mode(int iMode)
        {
            SioGPIO_Mode(0x90, iMode);
        }

        private int SioGPIO6X_GetMode()
        {
            return SioGPIO_Status(0x90);
        }

        private void SioGPIO7X_Mode(int iMode)
        {
            SioGPIO_Mode(0x80, iMode);
        }

        private int SioGPIO7X_GetMode()
        {
            return SioGPIO_Status(0x80);
        }

        private void SioGPIO8X_Mode(int iMode)
        {
            SioGPIO_Mode(0x88, iMode);
        }

        private int SioGPIO8X_GetMode()
        {
            return SioGPIO_Status(0x88);
        }

        /// <summary>
        /// Enters configuration mode, selects logical device 0x06 and sets its activate register
        /// 0x30 to 1, then writes one register and exits. SioGPIO_Data and SioGPIO_Status select
        /// the same device but skip the activate write.
        /// </summary>
        private void SioGPIO_Mode(int iIndex, int iMode)
        {
            // Open extended SIO configuration mode
            SetPortVal(sioIndex, 0x87);
            SetPortVal(sioIndex, 0x87);

            // Select GPIO as logical device number
            SetPortVal(sioIndex, 0x07);
            SetPortVal(sioData, 0x06);

            // Enable Logical Device Activate register
            SetPortVal(sioIndex, 0x30);
            SetPortVal(sioData, 0x01);

            // Write SIO GPIO mode and data registter.
            SetPortVal(sioIndex, iIndex);
            SetPortVal(sioData, iMode);

            // Exit extended function mode
            SetPortVal(sioIndex, 0xAA);
        }

        private void SioGPIO0X_Data(int iData)
        {
            SioGPIO_Data(0xF1, iData);
        }

        /// <summary>
        /// Reads back the latched output in the data register (base+1), which differs from the
        /// status register (base+2) used by the Status helpers.
        /// </summary>
        private int SioGPIO0X_GetSettingData()
        {
            return SioGPIO_Status(0xF1);
        }

        private void SioGPIO3X_Data(int iData)
        {
            SioGPIO_Data(0xC1, iData);
        }

        private int SioGPIO3X_GetSettingData()
        {
            return SioGPIO_Status(0xC1);
        }

        private void SioGPIO5X_Data(int iData)
        {
            SioGPIO_Data(0xA1, iData);
        }

        private int SioGPIO5X_GetSettingData()
        {
            return SioGPIO_Status(0xA1);
        }

        private void SioGPIO6X_Data(int iData)
        {
            SioGPIO_Data(0x91, iData);
        }

        private int SioGPIO6X_GetSettingData()
        {
            return SioGPIO_Status(0x91);
        }

        private void SioGPIO7X_Data(int iData)
        {
            SioGPIO_Data(0x81, iData);
        }

        private int SioGPIO7X_GetSettingData()
        {
            return SioGPIO_Status(0x81);
        }

        private void SioGPIO8X_Data(int iData)
        {
            SioGPIO_Data(0x89, iData);
        }

        private int SioGPIO8X_GetSettingData()
        {
            return SioGPIO_Status(0x89);
        }

        /// <summary>
        /// Writes one data register of logical device 0x06, bracketed by the enter and exit
        /// sequence, so no call leaves the chip in configuration mode.
        /// </summary>
        private void SioGPIO_Data(int iIndex, int iData)
        {
            // Open extended SIO configuration mode
            SetPortVal(sioIndex, 0x87);
            SetPortVal(sioIndex, 0x87);

            // Select GPIO as logical device number
            SetPortVal(sioIndex, 0x07);
            SetPortVal(sioData, 0x06);

            // Write SIO GPIO mode and data registter.
            SetPortVal(sioIndex, iIndex);
            SetPortVal(sioData, iData);

            // Exit extended function mode
            SetPortVal(sioIndex, 0xAA);
        }

        private int SioGPIO0X_Status()
        {
            return SioGPIO_Status(0xF2);
        }

        private int SioGPIO3X_Status()
        {
            return SioGPIO_Status(0xC2);
        }

        private int SioGPIO5X_Status()
        {
            return SioGPIO_Status(0xA2);
        }

        private int SioGPIO6X_Status()
        {
            return SioGPIO_Status(0x92);
        }

        private int SioGPIO7X_Status()
        {
            return SioGPIO_Status(0x82);
        }

        private int SioGPIO8X_Status()
        {
            return SioGPIO_Status(0x8A);
        }

        /// <summary>
        /// Shared reader for mode, data and status registers of logical device 0x06.
        /// </summary>
        private int SioGPIO_Status(int iIndex)
        {
            int iStatus;

            // Open extended SIO configuration mode
            SetPortVal(sioIndex, 0x87);
            SetPortVal(sioIndex, 0x87);

            // Select GPIO as logical device number
            SetPortVal(sioIndex, 0x07);
            SetPortVal(sioData, 0x06);

            // Read SIO GPIO register.
            SetPortVal(sioIndex, iIndex);
            // Returned without masking to 8 bits.
            iStatus = GetPortVal(sioData);

            // Exit extended function mode
            SetPortVal(sioIndex, 0xAA);

            return iStatus;
        }
        #endregion

        #region EC GPIO -  IT8528E
        /// <summary>
        /// Probes 0x2E and then 0x4E with SioChipID, which checks only the chip ID, not the vendor.
        /// The pair that matched stays in sioIndex/sioData.
        /// </summary>
        private bool EC_GPIO_Find(int iChipID)
        {
            sioIndex = 0x2E;
            sioData = 0x2F;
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
        /// Reads chip ID registers 0x20/0x21 at the current sioIndex, in the same sequence as
        /// SioChipID.
        /// </summary>
        private int EC_ChipID()
        {
            int iChipID;

            // Open extended SIO configuration mode
            SetPortVal(sioIndex, 0x87);
            SetPortVal(sioIndex, 0x87);

            // Select Logic Device Number Configuration register value
            SetPortVal(sioIndex, 0x20);

            // 1. Read high byte value of SIO chip ID
            int iHigh = GetPortVal(sioData);
            int iData = (iHigh & 0xFF) << 8;

            // 2. Read low byte value of SIO chip ID
            SetPortVal(sioIndex, 0x21);
            int iLow = GetPortVal(sioData);
            iChipID = iData + (iLow & 0xFF);

            // Exit extended function mode
            SetPortVal(sioIndex, 0xAA);

            return iChipID;
        }

        /// <summary>
        /// Each EC GPIO operation is one command byte (0xEB mode, 0xEA data, 0xEC status) sent
        /// through the 0x66/0x62 handshake.
        /// </summary>
        private void EC_GPIOMode(int iMode)
        {
            Process_6266_Command_Write(0xEB, iMode);
        }

        private void EC_GPIOData(int iData)
        {
            Process_6266_Command_Write(0xEA, iData);
        }

        private int EC_GPIOStatus()
        {
            // A timeout makes Process_6266_Command_Read return 0xFFFFFFFF, which casts to -1.
            // DIO_Status1 passes that value on for IT8528Ex8.
            return (int)Process_6266_Command_Read(0xEC);
        }

        private UInt32 Process_6266_Command_Read(int iCommand)
        {
            // Discards a pending status read first, as the write path does.
            GetPortVal(0x66);

            SetPortVal(0x66, iCommand);

            // The data byte on 0x62 is read only after bit 0 of the 0x66 status shows output is
            // ready.
            if (EC_OBF(0x66) == false)
            {
                return 0xFFFFFFFF;
            }

            return (UInt32)(GetPortVal(0x62) & 0xFF);
        }

        private UInt32 Process_6266_Command_Write(int iCommand, int iData)
        {
            // 1. Read EC port to clear OBF status
            GetPortVal(0x66);

            // 2. Write Command
            SetPortVal(0x66, iCommand);

            // Command and data are written only after bit 1 of the status clears. The method
            // returns 0 on success or 0xFFFFFFFF on either timeout, after one more status read.
            // EC_GPIOMode and EC_GPIOData do not use the result.
            if (EC_IBF(0x66) == true)
            {
                // 3. Write value
                SetPortVal(0x62, iData);

                if (EC_IBF(0x66) == true)
                {
                    return 0x00000000;
                }
            }

            GetPortVal(0x66);
            return 0xFFFFFFFF;
        }

        private bool EC_IBF(int iPort)
        {
            // Polls until bit 1 of the status byte clears. Because iCount is compared before it
            // increments, the method returns false on the 4002nd read without examining that
            // read's value.
            int iCount = 0;
            int iValue = 0;
            do
            {
                iValue = GetPortVal(iPort); //In 6266 mode, Port66 = Module Status Register //In 6266 mode, Port62 = Module Data Output
                if (iCount++ > 4000)
                {
                    return false;
                }
            } while ((iValue & 0x02) != 0);
            return true;
        }

        private bool EC_OBF(int iPort)
        {
            int iCount = 0;
            int iValue = 0;
            
            // Polls until bit 0 is set. The same post-increment check gives up on the 3502nd read.
            do
            {
                iValue = GetPortVal(iPort);
                if (iCount++ > 3500)
                {
                    return false;
                }
            } while ((iValue & 0x01) <= 0);
            return true;
        }
        #endregion
    }
}
