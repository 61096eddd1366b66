using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Xunit;

// The AIO stand-in keeps one board per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The board the tests run on (the AIO stand-in), a config folder of each test's own, and the
    /// private steps of clDIO and clWDT that lie behind the manufacturer check.
    /// </summary>
    static class Board
    {
        [DllImport("AIO.dll")]
        public static extern byte SMB_ReadB(int iSlaveAddress, int iIndex);

        [DllImport("AIO.dll")]
        public static extern void SMB_WriteB(int iSlaveAddress, int iIndex, int iData);

        /// <summary>Chip ID of the Super I/O at 0x2E, hex.</summary>
        public static void SioChip(string sChipID)
        {
            Environment.SetEnvironmentVariable("AIO_SIO_CHIP", sChipID);
        }

        public static string NewFolder()
        {
            string sFolder = Path.Combine(Path.GetTempPath(), "dio-tests-" + Path.GetRandomFileName());
            Directory.CreateDirectory(sFolder);
            return sFolder;
        }

        public static object Call(object target, string sMethod, params object[] args)
        {
            return target.GetType().GetMethod(sMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        public static int ChipID(Type type, string sChip)
        {
            return (int)type.GetField(sChip, BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
        }

        /// <summary>
        /// clDIO on preset iModule, with the chip detection that DIO_Open runs once the
        /// manufacturer check has passed (sFind: SMBusGPIO_Find, SioGPIO_Find or EC_GPIO_Find).
        /// </summary>
        public static DIOControl.clDIO DIO(int iModule, string sFind, string sChip, out bool bFound)
        {
            DIOControl.ConfigClass config = new DIOControl.ConfigClass(NewFolder());
            config.Select(iModule);
            DIOControl.clDIO dio = new DIOControl.clDIO();
            dio.cljDIO = config.cljDIO;
            bFound = (bool)Call(dio, sFind, ChipID(typeof(DIOControl.clDIO), sChip));
            return dio;
        }

        public static DIOControl.clDIO DIO(int iModule, string sFind, string sChip)
        {
            bool bFound;
            DIOControl.clDIO dio = DIO(iModule, sFind, sChip, out bFound);
            Assert.True(bFound);
            return dio;
        }
    }
}
