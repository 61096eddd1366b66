/*
 * Keeps the watchdog configuration: six built-in presets, each giving a chip, an interface and
 * addresses, plus the active setup cljWDT, which is loaded from and saved to a one-line JSON file.
 * Building a ConfigClass first fills the preset array and then reads the file's first line. A line
 * containing "ProductName" is deserialized into cljWDT; otherwise the F75111 preset is selected
 * and written to the file. Select switches cljWDT to a preset by index. InterfaceChange runs after
 * each change of cljWDT and points iArraySubAddress at the candidate list for its interface.
 * SaveConfig serializes cljWDT and writes only when the text differs from the last text cached in
 * sJSON.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using System.IO;

namespace WDTControl
{
    /// <summary>
    /// Value order matches eDevice, iModuleNumber and cljWDTModule, so a new chip must be added at
    /// the same position in each of them and in the name table of DeviceToString.
    /// </summary>
    public enum eModule : int
    {
        F75111 = 0,
        IT8528E = 1,
        F81866D = 2,
        F81966D = 3,
        F71869ED = 4,
        F81768 = 5,
    };

    public enum eDevice : int
    {
        F75111 = 0,
        IT8528E = 1,
        F81866D = 2,
        F81966D = 3,
        F71869ED = 4,
        F81768 = 5,
    };

    /// <summary>
    /// InterfaceToString indexes a three-name table by this value, so the numbering must stay 0 to
    /// 2 in this order.
    /// </summary>
    public enum eInterface : int
    {
        LPC = 0,
        EC = 1,
        SMbus = 2,
    };

    /// <summary>
    /// One watchdog setup, stored by Newtonsoft.Json as a single JSON object on one line of the
    /// config file; the enum fields are written as their integer values.
    /// </summary>
    public class WDTJsonClass
    {
        /// <summary>
        /// Product nama string
        /// </summary>
        public string ProductName;
        /// <summary>
        /// Watchdog module
        /// </summary>
        public eModule Module;
        /// <summary>
        /// Watchdog device
        /// </summary>
        public eDevice Device;
        /// <summary>
        /// Watchdog interface
        /// </summary>
        public eInterface Interface;
        /// <summary>
        /// Auto detect address
        /// 0.Manual select Address
        /// 1.Auto detect Address
        /// </summary>
        public int Auto;
        /// <summary>
        /// Watchdog address.
        /// </summary>
        public int Address;
        /// <summary>
        /// Auto detect sub-address
        /// 0.Manual select sub-address
        /// 1.Auto detect sub-address
        /// </summary>
        public int SubAuto;
        /// <summary>
        /// Watchdog sub-address
        /// </summary>
        public int SubAddress;

        public WDTJsonClass()
        { }
    };

    public class ConfigClass
    {
        /// <summary>
        /// ConfigInit fills this in eModule order, so Select(index) and the index returned by
        /// ModuleNumber name the same preset. It holds references, so changes made through cljWDT
        /// after Select also change the stored preset.
        /// </summary>
        public WDTJsonClass[] cljWDTModule = null;
        /// <summary>
        /// InterfaceChange sets this to one of the two candidate arrays below; it shares that array
        /// rather than copying it.
        /// </summary>
        public int[] iArraySubAddress = null;

        /// <summary>
        /// The active setup: either a preset from cljWDTModule or a separate object deserialized
        /// from the file.
        /// </summary>
        public WDTJsonClass cljWDT;
        /// <summary>
        /// UseDefaultConfig selects this preset when the file is missing or unusable; it is the
        /// only preset on SMbus.
        /// </summary>
        public WDTJsonClass cljF75111 = new WDTJsonClass() 
        {
            ProductName = "PBN-9019",
            Module = eModule.F75111,
            Device = eDevice.F75111,
            Interface = eInterface.SMbus,
            Auto = 1,
            Address = 0xf000,
            SubAuto = 1,
            SubAddress = 0x6e,
        };
        public WDTJsonClass cljIT8528E = new WDTJsonClass() 
        {
            ProductName = "EmETXe-i91U0",
            Module = eModule.IT8528E,
            Device = eDevice.IT8528E,
            Interface = eInterface.EC,
            Auto = 1,
            Address = 0x2e,
            SubAuto = 1,
            SubAddress = 0x62,
        };
        public WDTJsonClass cljF81866D = new WDTJsonClass()
        {
            ProductName = "FPC-791X",
            Module = eModule.F81866D,
            Device = eDevice.F81866D,
            Interface = eInterface.LPC,
            Auto = 1,
            Address = 0x2e,
            SubAuto = 0,
            SubAddress = 0,
        };
        public WDTJsonClass cljF81966D = new WDTJsonClass()
        {
            ProductName = "ELIT-1270",
            Module = eModule.F81966D,
            Device = eDevice.F81966D,
            Interface = eInterface.LPC,
            Auto = 1,
            Address = 0x2e,
            SubAuto = 0,
            SubAddress = 0,
        };
        public WDTJsonClass cljF71869ED = new WDTJsonClass()
        {
            ProductName = "ARES-530WT",
            Module = eModule.F71869ED,
            Device = eDevice.F71869ED,
            Interface = eInterface.LPC,
            Auto = 1,
            Address = 0x2e,
            SubAuto = 0,
            SubAddress = 0,
        };
        public WDTJsonClass cljF81768 = new WDTJsonClass()
        {
            ProductName = "MB-i89Q0",
            Module = eModule.F81768,
            Device = eDevice.F81768,
            Interface = eInterface.LPC,
            Auto = 1,
            Address = 0x2e,
            SubAuto = 0,
            SubAddress = 0,
        };

        /// <summary>
        /// Same order as cljWDTModule; ModuleNumber relies on this to turn cljWDT.Module into an
        /// index usable with Select.
        /// </summary>
        public eModule[] iModuleNumber = { 
            eModule.F75111, 
            eModule.IT8528E, 
            eModule.F81866D, 
            eModule.F81966D, 
            eModule.F71869ED, 
            eModule.F81768 
        };

        /// <summary>
        /// InterfaceChange uses this list for SMbus setups; its first two values are the slave
        /// addresses that SMBus_Find in clWDT probes.
        /// </summary>
        public int[] iSubAddressF75111 = { 0x6e, 0x9C, 0x00 };
        public int[] iSubAddressLPC = { 0x00 };
        /// <summary>
        /// Its first two values are the index ports that SioGPIO_Find and EC_Find probe, 0x2E
        /// before 0x4E.
        /// </summary>
        public int[] iArrayAddress = { 0x2e, 0x4E, 0x00 };

        /// <summary>
        /// The Count of the Module,include the user define Module.
        /// </summary>
        /// <returns></returns>
        public int iMoudleCount()
        {
           // Counts iModuleNumber, so the result is 6 with the entries shown.
           return iModuleNumber.Count();
        }

        /// <summary>
        /// Relative path, resolved against the process's current directory; the constructor that
        /// takes a directory replaces it.
        /// </summary>
        private string sPath = @".\WDTConfig.json";
        /// <summary>
        /// Holds the last JSON text read or saved; SaveConfig compares against it to skip rewriting
        /// unchanged text.
        /// </summary>
        private string sJSON = String.Empty;

        public ConfigClass()
        {
            ConfigInit();
        }

        public ConfigClass(string strPath)
        {
            if (!Directory.Exists(strPath))
            {
                Directory.CreateDirectory(strPath);
            }
            // Joins with exactly one backslash: "C:\cfg" and "C:\cfg\" both give
            // "C:\cfg\WDTConfig.json".
            if (GetLastCode(strPath) == "\\")
            {
                sPath = strPath + "WDTConfig.json";
            }
            else
            {
                sPath = strPath + "\\" +"WDTConfig.json";
            }
            // Called only after sPath is final, because ConfigInit reads that file.
            ConfigInit();
        }

        private string GetLastCode(string _str)
        {
            // Returns only the last character of the string.
            _str = _str.Substring(_str.Length - 1, 1);
            return _str;
        }

        private void ConfigInit()
        {
            // Rebuilt from the preset fields on every call.
            cljWDTModule = new WDTJsonClass[] 
            { 
                cljF75111, 
                cljIT8528E, 
                cljF81866D, 
                cljF81966D, 
                cljF71869ED, 
                cljF81768 
            };

            try
            {
                StreamReader sr = new StreamReader(sPath);
                // Only the first line is read; SaveConfig writes the whole object on one line.
                if ((sJSON = sr.ReadLine()) != null)
                {
                    // A first line without "ProductName", or one that is not valid JSON, is
                    // treated as not a config, and the default is written over it.
                    if (sJSON.Contains("ProductName"))
                    {
                        sr.Close();
                        cljWDT = JsonConvert.DeserializeObject<WDTJsonClass>(sJSON);
                        InterfaceChange();
                    }
                    else
                    {
                        sr.Close();
                        UseDefaultConfig();
                    }
                }
                else
                {
                    sr.Close();
                    UseDefaultConfig();
                }
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is JsonException)
            {
                ex.ToString();
                UseDefaultConfig();
            }
        }

        public void UseDefaultConfig()
        {
            // cljWDT must be set before SaveConfig, because SaveConfig serializes it.
            cljWDT = cljF75111;
            SaveConfig(true);
            InterfaceChange();
        }

        public void Select(int iModule)
        {
            // iModule indexes cljWDTModule, valid from 0 to 5; other values throw
            // IndexOutOfRangeException. The choice is not saved here; WDT_Find saves it after a
            // successful probe.
            cljWDT = cljWDTModule[iModule];
            InterfaceChange();
        }

        private void InterfaceChange()
        {
            // With no setup loaded, iArraySubAddress keeps its previous value.
            if (cljWDT != null)
            {
                if (cljWDT.Interface == eInterface.SMbus)
                {
                    iArraySubAddress = iSubAddressF75111;
                }
                else
                {
                    iArraySubAddress = iSubAddressLPC;
                }
            }
        }

        public int ModuleNumber()
        {
            // Returns the position of cljWDT.Module in iModuleNumber, e.g. IT8528E gives 1; a
            // module not in the list also gives 0, the same as F75111.
            int i = 0;

            foreach (eModule item in iModuleNumber)
            {
                if (item == cljWDT.Module)
                {
                    return i;
                }
                else
                {
                    i++;
                }
            }
            return 0;
        }

        public void SaveConfig(bool writeFile = false)
        {
            String sTemp = String.Empty;
            if (cljWDT != null)
            {
                sTemp = JsonConvert.SerializeObject(cljWDT);
            }
            // sJSON is updated even when writeFile is false, so a later SaveConfig(true) with
            // unchanged content writes nothing.
            if (sJSON == null || !sJSON.Contains(sTemp))
            {
                sJSON = sTemp;
                if (writeFile)
                {
                    // The second argument false truncates the file, replacing its content with the
                    // single JSON line.
                    StreamWriter sw = new StreamWriter(sPath,false);
                    sw.WriteLine(sJSON);
                    sw.Flush();
                    sw.Close();
                }
            }
        }
    }
}
