/*
 * Keeps one digital I/O module configuration: a fixed table of preset DIOJsonClass records, the
 * selected record in cljDIO, and the plain and AES-encrypted files it is loaded from and saved to.
 * Construction sets the file paths, builds the preset array, and then loads cljDIO from the
 * Encrypt file if it exists, else from DIOConfig.json, else writes and uses the first preset.
 * InterfaceChange must run after every change to cljDIO so that iArraySubAddress matches the
 * chosen interface and module. Save writes plain JSON to both config paths, while Encrypt_Run and
 * Decrypt_Run convert between the plain JSON file and the Encrypt file.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;
using Newtonsoft.Json;


namespace DIOControl
{
    /// <summary>
    /// One module configuration, serialized field by field with Newtonsoft.Json; under default
    /// settings the three enum fields are written as their integer values and PinNumber as text
    /// such as "16bits".
    /// </summary>
    public class DIOJsonClass
    {
        public string Manufacturer;
        public string ProductName;
        public eModule Module;
        public eDevice Device;
        public eInterface Interface;
        /// <summary>
        /// Auto and SubAuto hold 1 or 0 as true or false, per the notes in ConfigClass; in the
        /// presets, LPC and EC modules use Address 46 and SMbus modules use 61504.
        /// </summary>
        public int Auto;
        public int Address;
        public int SubAuto;
        public int SubAddress;
        public string PinNumber;
    }
    /// <summary>
    /// Every instance builds its own preset objects, name array and path strings, so instances
    /// created for different directories share no state.
    /// </summary>
    public class ConfigClass
    {
        [DllImport("kernel32.dll", EntryPoint = "OutputDebugString", CharSet = CharSet.Auto)]
        static extern void OutputDebugString(string message);

        /*eModule = 
         * F75113x32
         * F81866Dx16
         * F75111x16_GP2
         * F75111x16_GP1
         * TCA6408Ax8
         * F75111x8_GP2
         * F75111x8_GP1
         * F75111x8_GP1_Isolation
         * IT8528Ex8
         * F81866Dx8_GP8
         * F81866Dx8_GP5
         * 
        */
        #region eModule
        public DIOJsonClass cljF75113x32 = new DIOJsonClass()
        {
            Manufacturer = "OBTATIX",
            ProductName = "ARES-1965",
            Module = eModule.F75113x32,
            Device = eDevice.F75113,
            Interface = eInterface.SMbus,
            Auto = 1,
            Address = 61504,
            SubAuto = 1,
            SubAddress = 110, //{"110", "156"};
            PinNumber = "32bits" //{"16bits", "32bits"};
        };

        /// <summary>
        /// Like the F75113 preset above it, this LPC preset sets SubAuto and SubAddress to 0; only
        /// the SMbus presets and the EC preset carry a real sub-address.
        /// </summary>
        public DIOJsonClass cljF81866Dx16 = new DIOJsonClass()
        {
            Manufacturer = "OBTATIX",
            ProductName = "FPC-780X",
            Module = eModule.F81866Dx16,
            Device = eDevice.F81866D,
            Interface = eInterface.LPC,
            Auto = 1,
            Address = 46,
            SubAuto = 0,
            SubAddress = 0,
            PinNumber = "16bits" //{"8bits", "16bits"};
        };

        public DIOJsonClass cljF75111x16_GP2 = new DIOJsonClass()
        {
            Manufacturer = "OBTATIX",
            ProductName = "FMB_i77M1",
            Module = eModule.F75111x16_GP2,
            Device = eDevice.F75111,
            Interface = eInterface.SMbus,
            Auto = 1,
            Address = 61504,
            SubAuto = 1,
            SubAddress = 110, //{"110", "156", "196"};
            PinNumber = "16bits" //{"8bits", "16bits"};
        };

        public DIOJsonClass cljF75111x16_GP1 = new DIOJsonClass()
        {
            Manufacturer = "OBTATIX",
            ProductName = "ARES-6220-NDS",
            Module = eModule.F75111x16_GP1,
            Device = eDevice.F75111,
            Interface = eInterface.SMbus,
            Auto = 1,
            Address = 61504,
            SubAuto = 1,
            SubAddress = 110, //{"110", "156", "196"};
            PinNumber = "16bits"
        };

        /// <summary>
        /// This is the one preset whose SubAddress comes from iSubAddressTCA6408A rather than
        /// iSubAddressF75113, and InterfaceChange tests for this module to choose that list.
        /// </summary>
        public DIOJsonClass cljTCA6408Ax8 = new DIOJsonClass()
        {
            Manufacturer = "OBTATIX",
            ProductName = "EMETXE-a10M0",
            Module = eModule.TCA6408Ax8,
            Device = eDevice.TCA6408A,
            Interface = eInterface.SMbus,
            Auto = 1,
            Address = 61504, //address={"61504", "61505", "61506", "61507"};
            SubAuto = 1,
            SubAddress = 64, //{"64", "66"};
            PinNumber = "8bits"
        };

        public DIOJsonClass cljF75111x8_GP2 = new DIOJsonClass()
        {
            Manufacturer = "OBTATIX",
            ProductName = "PBN-9019",
            Module = eModule.F75111x8_GP2,
            Device = eDevice.F75111,
            Interface = eInterface.SMbus,
            Auto = 1,
            Address = 61504, //address={"61504", "61505", "61506", "61507"};
            SubAuto = 1,
            SubAddress = 110, //{"110", "156", "196"};
            PinNumber = "8bits"
        };

        public DIOJsonClass cljF75111x8_GP1 = new DIOJsonClass()
        {
            Manufacturer = "OBTATIX",
            ProductName = "Em104-i2323",
            Module = eModule.F75111x8_GP1,
            Device = eDevice.F75111,
            Interface = eInterface.SMbus,
            Auto = 1,
            Address = 61504, //address={"61504", "61505", "61506", "61507"};
            SubAuto = 1,
            SubAddress = 110, //{"110", "156", "196"};
            PinNumber = "8bits"
        };

        public DIOJsonClass cljF75111x8_GP1_Isolation = new DIOJsonClass()
        {
            Manufacturer = "OBTATIX",
            ProductName = "FPC-9000-V1",
            Module = eModule.F75111x8_GP1_Isolation,
            Device = eDevice.F75111,
            Interface = eInterface.SMbus,
            Auto = 1,
            Address = 61504,
            SubAuto = 1,
            SubAddress = 110, //{"110", "156", "196"};
            PinNumber = "8bits"
        };

        /// <summary>
        /// The EC preset keeps SubAddress 98, but because its interface is not SMbus,
        /// InterfaceChange gives it iSubAddressLPC as the selectable list.
        /// </summary>
        public DIOJsonClass cljIT8528Ex8 = new DIOJsonClass()
        {
            Manufacturer = "OBTATIX",
            ProductName = "EmETXe-i91U0",
            Module = eModule.IT8528Ex8,
            Device = eDevice.IT8528E,
            Interface = eInterface.EC,
            Auto = 1,
            Address = 46,
            SubAuto = 1,
            SubAddress = 98,
            PinNumber = "8bits"
        };

        public DIOJsonClass cljF81866Dx8_GP8 = new DIOJsonClass()
        {
            Manufacturer = "OBTATIX",
            ProductName = "ARES-1973C",
            Module = eModule.F81866Dx8_GP8,
            Device = eDevice.F81866D,
            Interface = eInterface.LPC,
            Auto = 1,
            Address = 46,
            SubAuto = 0,
            SubAddress = 0,
            PinNumber = "8bits"
        };

        public DIOJsonClass cljF81866Dx8_GP5 = new DIOJsonClass()
        {
            Manufacturer = "OBTATIX",
            ProductName = "EmCORE-i90U2",
            Module = eModule.F81866Dx8_GP5,
            Device = eDevice.F81866D,
            Interface = eInterface.LPC,
            Auto = 1,
            Address = 46,
            SubAuto = 0,
            SubAddress = 0,
            PinNumber = "8bits"
        };

        public DIOJsonClass cljF81966x8 = new DIOJsonClass()
        {
            Manufacturer = "OBTATIX",
            ProductName = "ELIT-1270",
            Module = eModule.F81966x8,
            Device = eDevice.F81966D,
            Interface = eInterface.LPC,
            Auto = 1,
            Address = 46,
            SubAuto = 0,
            SubAddress = 0,
            PinNumber = "8bits"
        };

        public DIOJsonClass cljF71869EDx8 = new DIOJsonClass()
        {
            Manufacturer = "OBTATIX",
            ProductName = "ARES-530WT",
            Module = eModule.F71869EDx8,
            Device = eDevice.F71869ED,
            Interface = eInterface.LPC,
            Auto = 1,
            Address = 46,
            SubAuto = 0,
            SubAddress = 0,
            PinNumber = "8bits"
        };

        public DIOJsonClass cljF81866Dx16_GP5GP8 = new DIOJsonClass()
        {
            Manufacturer = "OBTATIX",
            ProductName = "FMB-i76M1",
            Module = eModule.F81866Dx16_GP5GP8,
            Device = eDevice.F81866D,
            Interface = eInterface.LPC,
            Auto = 1,
            Address = 46,
            SubAuto = 0,
            SubAddress = 0,
            PinNumber = "16bits"
        };

        public DIOJsonClass cljF81866Dx16_GP8GP7_Isolation = new DIOJsonClass()
        {
            Manufacturer = "OBTATIX",
            ProductName = "FMB-i92U0",
            Module = eModule.F81866Dx16_GP8GP7_Isolation,
            Device = eDevice.F81866D,
            Interface = eInterface.LPC,
            Auto = 1,
            Address = 46,
            SubAuto = 0,
            SubAddress = 0,
            PinNumber = "16bits"
        };

        public DIOJsonClass cljF81966x8_GP8 = new DIOJsonClass()
        {
            Manufacturer = "OBTATIX",
            ProductName = "iTC-11xx series (Panel PC) ",
            Module = eModule.F81966x8_GP8,
            Device = eDevice.F81966D,
            Interface = eInterface.LPC,
            Auto = 1,
            Address = 46,
            SubAuto = 0,
            SubAddress = 0,
            PinNumber = "8bits"
        };

        public DIOJsonClass cljF81966Dx16_GP8GP7_Isolation = new DIOJsonClass()
        {
            Manufacturer = "OBTATIX",
            ProductName = "FMB-i92U0",
            Module = eModule.F81966Dx16_GP8GP7_Isolation,
            Device = eDevice.F81966D,
            Interface = eInterface.LPC,
            Auto = 1,
            Address = 46,
            SubAuto = 0,
            SubAddress = 0,
            PinNumber = "16bits"
        };

        public DIOJsonClass cljF81966Dx32_GP8GP7_GP6GP5GP0_Isolation = new DIOJsonClass()
        {
            Manufacturer = "OBTATIX",
            ProductName = "ARES-1983H",
            Module = eModule.F81966Dx32_GP8GP7_GP6GP5GP0_Isolation,
            Device = eDevice.F81966D,
            Interface = eInterface.LPC,
            Auto = 1,
            Address = 46,
            SubAuto = 0,
            SubAddress = 0,
            PinNumber = "32bits"
        };

        public DIOJsonClass cljF75111x16_GP1GP2GP3 = new DIOJsonClass()
        {
            Manufacturer = "OBTATIX",
            ProductName = "PBC-900J",
            Module = eModule.F75111x16_GP1GP2GP3,
            Device = eDevice.F75111,
            Interface = eInterface.SMbus,
            Auto = 1,
            Address = 61504,
            SubAuto = 1,
            SubAddress = 110, //{"110", "156", "196"};
            PinNumber = "16bits"
        };

        public DIOJsonClass cljF81966Dx16_GP5GP6GP0 = new DIOJsonClass()
        {
            Manufacturer = "OBTATIX",
            ProductName = "FPC-8210",
            Module = eModule.F81966Dx16_GP5GP6GP0,
            Device = eDevice.F81966D,
            Interface = eInterface.LPC,
            Auto = 1,
            Address = 46,
            SubAuto = 0,
            SubAddress = 0,
            PinNumber = "16bits"
        };

        /// <summary>
        /// Order must match cljDIOModule in ConfigInit and ModuleShowName, so one index names the
        /// same module in all three; ModuleNumber searches this array and returns an index that
        /// Select accepts.
        /// </summary>
        public eModule[] iModuleNumber =
        {
            eModule.F75113x32,
            eModule.F81866Dx16,
            eModule.F75111x16_GP2,
            eModule.F75111x16_GP1,
            eModule.TCA6408Ax8,
            eModule.F75111x8_GP2,
            eModule.F75111x8_GP1,
            eModule.F75111x8_GP1_Isolation,
            eModule.IT8528Ex8,
            eModule.F81866Dx8_GP8,
            eModule.F81866Dx8_GP5,
            eModule.F81966x8,
            eModule.F71869EDx8,
            eModule.F81866Dx16_GP5GP8,
            eModule.F81866Dx16_GP8GP7_Isolation,
            eModule.F81966x8_GP8,
            eModule.F81966Dx16_GP8GP7_Isolation,
            eModule.F81966Dx32_GP8GP7_GP6GP5GP0_Isolation,
            eModule.F75111x16_GP1GP2GP3,
            eModule.F81966Dx16_GP5GP6GP0
        };

        /// <summary>
        /// Same order as iModuleNumber; UpdateModuleName rewrites every entry once, during
        /// construction, to add an index prefix.
        /// </summary>
        public string[] ModuleShowName = { "F75113", "F81866D-GPIO5X-GPIO0X", "F75111-GPIO2X-GPIO1X", "F75111-GPIO1X-GPIO2X", "TCA6408A", "F75111-GPIO2X", "F75111-GPIO1X", "F75111-GPIO1X-Isolation", "IT8528Ex8 (EC)", "F81866D-GPIO8X", "F81866D-GPIO5X", "F81966-GPIO5X", "F71869ED-GPIO3X", "F81866D-GPIO5X-GPIO8X", "F81866D-GPIO8X-GPIO7X-Isolation", "F81966-GPIO8X", "F81966D-GPIO8X-GPIO7X-Isolation", "F81966Dx32-GP8GP7-GP6GP5GP0-Isolation", "F75111x16-GP1GP2GP3", "F81966Dx16_GP5GP6GP0" };

        #endregion
        /*eDevice = 
         * F75111
         * F75113
         * TCA6408A
         * IT8528E
         * F81866D
         * F81966D
         * F71869ED
         * */
        /*eInterface = 
         * LPC
         * EC
         * SMbus
         */

        /*Auto = 
         * 1(true)
         * 0(false)
         */

        //SMBus device=F75113
        public int[] iSubAddressF75113 = { 110, 156, 0 };
        //SMBus device=TCA6408A
        public int[] iSubAddressTCA6408A = { 64, 66, 0 };

        //=LPC,EC = 0
        public int[] iSubAddressLPC = new int[1];

        /// <summary>
        /// Points at one of the three lists above and is reassigned only by InterfaceChange, so it
        /// is shared with that list rather than copied.
        /// </summary>
        public int[] iArraySubAddress;//0=110, 1=156

        //SMBus = 61504,61505,61506,61507;
        public int[] iArrayAddress = { 46, 78, 0 };//0=46, 1=78

        /// <summary>
        /// Filled by ConfigInit and indexed by Select; its entries are the preset objects
        /// themselves.
        /// </summary>
        public DIOJsonClass[] cljDIOModule;

        /// <summary>
        /// After Select or Default this references a preset object, so changing its fields also
        /// changes that entry of cljDIOModule until the next load.
        /// </summary>
        public DIOJsonClass cljDIO;

        /// <summary>
        /// These relative defaults resolve against the process working directory; the path
        /// constructor replaces them only when it is given an existing directory.
        /// </summary>
        private string sPath = ".\\DIOConfig.json";
        private string sDOSPath = ".\\CONFIG.TXT";
        private string sEncryptPath = ".\\Encrypt";

        /// <summary>
        /// Last JSON text read, decrypted or written; ConfigInit deserializes it right after the
        /// file switch, so every branch of that switch must set it.
        /// </summary>
        private string sJSON;

        /// <summary>
        /// ConfigInit must run before UpdateModuleName, and both run in every constructor, so the
        /// files are read or written before the object is returned.
        /// </summary>
        public ConfigClass()
        {
            ConfigInit();
            UpdateModuleName();
        }

        /// <summary>
        /// A directory that does not exist, or an empty string, for which Directory.Exists is
        /// false, keeps the default relative paths without raising an error.
        /// </summary>
        public ConfigClass(string strPath)
        {
            if (Directory.Exists(strPath))
            {
                // Adds a separator only when needed: "cfg\\" and "cfg" both produce
                // "cfg\\DIOConfig.json". GetLastCode never sees an empty string here, because
                // Directory.Exists has already failed for one.
                if (GetLastCode(strPath) == "\\")
                {
                    sPath = strPath + "DIOConfig.json";
                    sDOSPath = strPath + "CONFIG.TXT";
                    sEncryptPath = strPath + "Encrypt";
                }
                else
                {
                    sPath = strPath + "\\DIOConfig.json";
                    sDOSPath = strPath + "\\CONFIG.TXT";
                    sEncryptPath = strPath + "\\Encrypt";
                }
            }
            ConfigInit();
            UpdateModuleName();
        }

        /// <summary>
        /// Returns the last character as a one-character string; an empty input would throw,
        /// because the start index would be -1.
        /// </summary>
        private string GetLastCode(string _str)
        {
            _str = _str.Substring(_str.Length - 1, 1);
            return _str;
        }

        /// <summary>
        /// Rebuilds the preset array, chooses a source file, and parses it into cljDIO; an
        /// exception from reading a file or from decryption is not caught here and leaves the
        /// constructor.
        /// </summary>
        private void ConfigInit()
        {
            cljDIOModule = new DIOJsonClass[]{
                cljF75113x32,
                cljF81866Dx16,
                cljF75111x16_GP2,
                cljF75111x16_GP1,
                cljTCA6408Ax8,
                cljF75111x8_GP2,
                cljF75111x8_GP1,
                cljF75111x8_GP1_Isolation,
                cljIT8528Ex8,
                cljF81866Dx8_GP8,
                cljF81866Dx8_GP5,
                cljF81966x8,
                cljF71869EDx8,
                cljF81866Dx16_GP5GP8,
                cljF81866Dx16_GP8GP7_Isolation,
                cljF81966x8_GP8,
                cljF81966Dx16_GP8GP7_Isolation,
                cljF81966Dx32_GP8GP7_GP6GP5GP0_Isolation,
                cljF75111x16_GP1GP2GP3,
                cljF81966Dx16_GP5GP6GP0
            };

            // The file source is picked by FindConfigFile; case 0 and the default branch both
            // write the first preset to DIOConfig.json, which creates the file on first run.
            switch (FindConfigFile())
            {
                case 0://none
                    Default();
                    break;
                case 1://Encrypt
                    byte[] DIOBytes = File.ReadAllBytes(sEncryptPath);
                    // Decryption must use the key from get_key that Encrypt_Run used; otherwise
                    // decryption throws a CryptographicException, which is not a JsonException and
                    // is not caught below.
                    sJSON = Decrypt(DIOBytes, get_key());
                    break;
                case 2://DIOConfig.json
                    sJSON = File.ReadAllText(sPath);
                    break;
                default:
                    Default();
                    break;
            }

            try
            {
                // The stored enum values are integers, so a file saved by Save round-trips to the
                // same Module, Device and Interface.
                cljDIO = JsonConvert.DeserializeObject<DIOJsonClass>(sJSON);
            }
            catch (JsonException ex)
            {
                // A file that is not valid JSON is not a config: the default is written over it.
                ex.ToString();
                Default();
            }
            // Runs on every path, including after Default, so iArraySubAddress is never left unset
            // after construction.
            InterfaceChange();
        }

        private int FindConfigFile()
        {
            // The encrypted file is checked first, so while it exists the plain DIOConfig.json is
            // ignored on load.
            if (File.Exists(sEncryptPath))
                return 1;

            if (File.Exists(sPath))
                return 2;

            return 0;
        }

        /// <summary>
        /// Overwrites DIOConfig.json with the first preset, replacing any content there; it does
        /// not touch CONFIG.TXT or the Encrypt file.
        /// </summary>
        public void Default()
        {
            cljDIO = cljF75113x32;
            sJSON = JsonConvert.SerializeObject(cljDIO);
            File.WriteAllText(sPath, sJSON);
            
        }

        /// <summary>
        /// No bounds check: an index outside 0 to 19 throws IndexOutOfRangeException before cljDIO
        /// changes. The selection lives only in memory until Save is called.
        /// </summary>
        public void Select(int iModule)
        {
            cljDIO = cljDIOModule[iModule];
            InterfaceChange();
        }

        private void InterfaceChange()
        {
            // Example: selecting index 4 (TCA6408Ax8, SMbus) gives { 64, 66, 0 }, index 2 (F75111,
            // SMbus) gives { 110, 156, 0 }, and any LPC or EC module gets the one-element { 0 }.
            if (cljDIO.Interface == eInterface.SMbus)
            {
                if (cljDIO.Module == eModule.TCA6408Ax8)
                    iArraySubAddress = iSubAddressTCA6408A;
                else
                    iArraySubAddress = iSubAddressF75113;
            }
            else
                iArraySubAddress = iSubAddressLPC;
        }

        /// <summary>
        /// Linear search by Module only; a cljDIO whose Module is not in the list also yields 0,
        /// the same result as the first module.
        /// </summary>
        public int ModuleNumber()
        {
            int iCounter = 0;
            foreach (eModule em in iModuleNumber)
            {
                if (em == cljDIO.Module)
                    return iCounter;
                iCounter++;
            }
            
            return 0;
        }

        /// <summary>
        /// Indexes the local array by the enum's integer value, so a value of 3 or more, or a
        /// negative one, throws IndexOutOfRangeException.
        /// </summary>
        public string InterfaceToString(eInterface iInterface)
        {
            string[] sInterface = { "LPC", "EC", "SMbus" }; 
            return sInterface[(int)iInterface];
        }

        /// <summary>
        /// Same indexing as InterfaceToString, over seven names; the result is correct only while
        /// these strings follow eDevice's numeric values.
        /// </summary>
        public string DeviceToString(eDevice iDevice)
        {
            string[] sDevice = { "F75111", "F75113", "TCA6408A", "IT8528E", "F81866D", "F81966D" , "F71869ED"};
            return sDevice[(int)iDevice];
        }

        /// <summary>
        /// Writes identical JSON to both DIOConfig.json and CONFIG.TXT; an existing Encrypt file is
        /// left as it is and still takes priority at the next load.
        /// </summary>
        public void Save()
        {
            sJSON = JsonConvert.SerializeObject(cljDIO);
            File.WriteAllText(sPath, sJSON);
            File.WriteAllText(sDOSPath, sJSON);
        }

        /// <summary>
        /// Fits the text to exactly 16 characters, padding with '0' or truncating; with single-byte
        /// UTF-8 characters this gives the 16-byte key Aes expects. A 7-character string, for
        /// example, gains nine '0' characters.
        /// </summary>
        private string get_key()
        {
            string keyStr = "OBTATIX";

            if(keyStr.Length < 16)
                keyStr = keyStr.PadRight(16,'0');
            else if (keyStr.Length > 16)
                keyStr = keyStr.Substring(0, 16);

            return keyStr;
        }

        /// <summary>
        /// Encrypts the plain file rather than the in-memory cljDIO, so unsaved changes from Select
        /// are not included; it returns false only when neither plain file exists.
        /// </summary>
        public bool Encrypt_Run()
        {
            string sFilePath;
            // DIOConfig.json wins over CONFIG.TXT when both exist; after Save they hold the same
            // text.
            if(File.Exists(sPath))
                sFilePath = sPath;
            else if (File.Exists(sDOSPath))
                sFilePath = sDOSPath;
            else
                return false;

            string fg_json = File.ReadAllText(sFilePath);
            byte[] encrypted = Encrypt(fg_json, get_key());
            File.WriteAllBytes(sEncryptPath, encrypted);
            return true;
        }

        /// <summary>
        /// Restores only DIOConfig.json from the Encrypt file; CONFIG.TXT is not rewritten, and the
        /// Encrypt file stays in place, so it still takes priority at load.
        /// </summary>
        public bool Decrypt_Run()
        {
            if(!File.Exists(sEncryptPath))
                return false;

            byte[] DecryptData = File.ReadAllBytes(sEncryptPath);

            string fg_json = Decrypt(DecryptData, get_key());
            File.WriteAllText(sPath, fg_json);
            return true;
        }

        /// <summary>
        /// Multiplies together (byte + 1) for the 16 GUID bytes in an Int64, which wraps on
        /// overflow in the default unchecked context, then subtracts the current tick count and
        /// formats the result as lowercase hex without leading zeros.
        /// </summary>
        public static string GuidTo16String()
        {
            Int64 iKey = 1;
            byte[] byteGuid = Guid.NewGuid().ToByteArray();

            foreach (byte b in byteGuid)
                iKey *= b + 1;

            // A negative difference prints as its 64-bit two's-complement form, so the text has at
            // most 16 hex digits.
            return string.Format("{0:x}", (iKey - DateTime.Now.Ticks));
        }

        /// <summary>
        /// Aes.Create defaults to CBC with PKCS7 padding, so the output is the UTF-8 plaintext
        /// rounded up to the next multiple of 16 bytes: 100 bytes of JSON become 112 bytes.
        /// </summary>
        private byte []Encrypt(string plainText, string key)
        {

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(key);
                aesAlg.IV = new byte[16];

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    // Disposing the writer and the CryptoStream at the end of this block flushes
                    // the final padded block into msEncrypt; ToArray must come after the block, or
                    // the last block would be missing.
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                    {
                        swEncrypt.Write(plainText);
                    }
                    // Valid even though disposing the CryptoStream closed msEncrypt, because
                    // MemoryStream.ToArray still works on a closed stream.
                    return msEncrypt.ToArray();
                }
            }
        }

        /// <summary>
        /// Mirror of Encrypt with the same key bytes and IV; padding is checked and removed as the
        /// stream is read to the end, and the StreamReader decodes the result as UTF-8 by default.
        /// </summary>
        private string Decrypt(byte[] cipherBytes, string key)
        {
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(key);
                aesAlg.IV = new byte[16];

                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream ms = new MemoryStream(cipherBytes))
                using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                using (StreamReader sr = new StreamReader(cs))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Turns each entry into "Module{index}:{name}", for example "TCA6408A" at index 4 into
        /// "Module4:TCA6408A"; it runs once per instance, and a second call would add a second
        /// prefix.
        /// </summary>
        void UpdateModuleName()
        {
            for (int iCounter = 0; iCounter < ModuleShowName.Length; iCounter++)
                ModuleShowName[iCounter] = string.Format("Module{0}:{1}", iCounter, ModuleShowName[iCounter]);
        }
    }
}
