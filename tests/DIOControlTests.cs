/*
 * Tests DIOControl's ConfigClass and clDIO, each in its own folder from Board.NewFolder. The
 * ConfigClass tests check which file a new instance loads and what Save, Encrypt_Run and
 * Decrypt_Run write. The Encrypt file takes priority over DIOConfig.json, and CONFIG.TXT is the
 * source Encrypt_Run falls back to. The clDIO tests get a driver from Board.DIO for a module
 * number, a find method and a chip name. They write through DIO_Data and DIO_Mode, then check the
 * result both through DIO_Status and by reading registers back with Board.SMB_ReadB. Where a test
 * calls Board.SioChip, it does so before the driver is made.
 */
using System.IO;
using DIOControl;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    public class DIOConfigTests
    {
        /// <summary>
        /// Reads sFile in sFolder as JSON, so a test can check what was written to disk rather than
        /// what the instance holds in memory.
        /// </summary>
        static DIOJsonClass Saved(string sFolder, string sFile)
        {
            return JsonConvert.DeserializeObject<DIOJsonClass>(File.ReadAllText(Path.Combine(sFolder, sFile)));
        }

        [Fact]
        public void FirstLoadWritesTheDefaultAndASavedSelectionLoadsBack()
        {
            string sFolder = Board.NewFolder();
            // A first load in an empty folder writes DIOConfig.json with the default module,
            // numbered 0.
            ConfigClass config = new ConfigClass(sFolder);
            Assert.Equal(eModule.F75113x32, Saved(sFolder, "DIOConfig.json").Module);
            Assert.Equal(0, config.ModuleNumber());

            config.Select(19);
            // Selecting module 19 makes iArraySubAddress the same array object as iSubAddressLPC,
            // not a copy of it.
            Assert.Same(config.iSubAddressLPC, config.iArraySubAddress);
            config.Select(8);
            // The assertion below reads CONFIG.TXT, not DIOConfig.json, so Save's output is
            // checked in that file.
            config.Save();
            Assert.Equal(eModule.IT8528Ex8, Saved(sFolder, "CONFIG.TXT").Module);

            // A fresh instance on the same folder reads back module 8, together with its EC
            // interface and IT8528E device names.
            ConfigClass reloaded = new ConfigClass(sFolder);
            Assert.Equal(8, reloaded.ModuleNumber());
            Assert.Equal("EC", reloaded.InterfaceToString(reloaded.cljDIO.Interface));
            Assert.Equal("IT8528E", reloaded.DeviceToString(reloaded.cljDIO.Device));
        }

        [Fact]
        public void EncryptIsLoadedBeforeDIOConfigAndDecryptsBack()
        {
            string sFolder = Board.NewFolder();
            ConfigClass config = new ConfigClass(sFolder);
            config.Select(4);
            config.Save();
            // The Encrypt file must not hold the chip name as plain text.
            Assert.True(config.Encrypt_Run());
            Assert.DoesNotContain("TCA6408A", File.ReadAllText(Path.Combine(sFolder, "Encrypt")));
            // This selection is saved after encryption, but the reload below still gives module 4,
            // so the Encrypt file is read ahead of the plain config.
            config.Select(2);
            config.Save();

            Assert.Equal(4, new ConfigClass(sFolder).ModuleNumber());

            // With DIOConfig.json deleted, only Decrypt_Run can bring it back, and it restores
            // module 4's TCA6408Ax8.
            File.Delete(Path.Combine(sFolder, "DIOConfig.json"));
            Assert.True(config.Decrypt_Run());
            Assert.Equal(eModule.TCA6408Ax8, Saved(sFolder, "DIOConfig.json").Module);
        }

        [Fact]
        public void EncryptFallsBackToConfigTxtAndEachFailsWithoutItsSource()
        {
            string sFolder = Board.NewFolder();
            ConfigClass config = new ConfigClass(sFolder);
            // A new folder has no Encrypt file, so there is nothing to decrypt.
            Assert.False(config.Decrypt_Run());

            config.Select(5);
            config.Save();
            // With DIOConfig.json gone, Encrypt_Run still succeeds by reading CONFIG.TXT, and
            // module 5 loads back from the result.
            File.Delete(Path.Combine(sFolder, "DIOConfig.json"));
            Assert.True(config.Encrypt_Run());
            Assert.Equal(5, new ConfigClass(sFolder).ModuleNumber());

            File.Delete(Path.Combine(sFolder, "CONFIG.TXT"));
            // With neither source file left, Encrypt_Run reports failure.
            Assert.False(config.Encrypt_Run());
        }
    }

    public class DIOTests
    {
        [Fact]
        public void DIO_OpenRefusesAMachineThatIsNotTheMakers()
        {
            clDIO dio = new clDIO();
            // The driver takes the cljDIO object of a default ConfigClass, so the checks below see
            // the preset's values.
            dio.cljDIO = new ConfigClass(Board.NewFolder()).cljDIO;

            Assert.False(dio.DIO_Open());
            // Nothing behind the check ran: the preset's addresses are as they were.
            Assert.Equal(61504, dio.cljDIO.Address);
            Assert.Equal(110, dio.cljDIO.SubAddress);
        }

        [Fact]
        public void SMBusChipIsFoundAtItsSlaveAddressAndDrivenThere()
        {
            Board.DIO(2, "SMBusGPIO_Find", "F75111");

            // The F75113 answers at the second slave address, 0x9C, which later writes use.
            clDIO dio = Board.DIO(0, "SMBusGPIO_Find", "F75113");
            // 0x5A must land in register 0x41 at slave 0x9C, the address the find settled on,
            // rather than at the F75111's address.
            dio.DIO_Data1(0x5A);
            Assert.Equal(0x5A, Board.SMB_ReadB(0x9C, 0x41));
        }

        [Fact]
        public void F75111x16_GP1GP2GP3MergesNibblesAcrossThreeGroups()
        {
            clDIO dio = Board.DIO(18, "SMBusGPIO_Find", "F75111");

            // 0xA5's low nibble 0x5 goes into the upper nibble of register 0x11, so shifting that
            // register right by 4 gives 5. DIO_Status1 merges the groups back to 0xA5.
            dio.DIO_Data1(0xA5);
            Assert.Equal(0x5, Board.SMB_ReadB(0x6E, 0x11) >> 4);
            Assert.Equal(0xA5, dio.DIO_Status1());

            // GPIO2X is shared: DIO_Data2 writes its upper nibble and keeps DIO_Data1's lower one.
            dio.DIO_Data2(0x3C);
            Assert.Equal(0x3C, dio.DIO_Status2());
            Assert.Equal(0xA5, dio.DIO_Status1());

            // Mode1's 0xFF and Mode2's 0x00 meet in register 0x20, where only the low nibble ends
            // up set, giving 0x0F.
            dio.DIO_Mode1(0xFF);
            dio.DIO_Mode2(0x00);
            Assert.Equal(0x0F, Board.SMB_ReadB(0x6E, 0x20));
        }

        [Fact]
        public void F81966Dx16_GP5GP6GP0SwapsBits5And7OfGPIO0X()
        {
            Board.SioChip("1502");
            clDIO dio = Board.DIO(19, "SioGPIO_Find", "F81966D");

            // 0x3F has bit 5 set and bit 7 clear. After the swap, GPIO0X has bit 7 set and bit 5
            // clear, so masking with 0xA0 gives 0x80.
            dio.DIO_Data2(0x3F);
            Assert.Equal(0x3F, dio.DIO_Status2());
            // Board.Call reaches SioGPIO0X_GetSettingData directly so the raw group value can be
            // checked.
            Assert.Equal(0x80, (int)Board.Call(dio, "SioGPIO0X_GetSettingData") & 0xA0);
        }

        [Fact]
        public void SuperIOChipIsFoundAt2EAndDrivesBothGroups()
        {
            Board.SioChip("1010");
            clDIO dio = Board.DIO(1, "SioGPIO_Find", "F81866D");

            // All pins of group 1 are set to one mode before both data bytes are written, and each
            // group reads back its own byte.
            dio.DIO_Mode1(0xFF);
            dio.DIO_Data1(0xC3);
            dio.DIO_Data2(0x81);
            Assert.Equal(0xC3, dio.DIO_Status1());
            Assert.Equal(0x81, dio.DIO_Status2());
        }

        [Fact]
        public void IT8528EDrivesItsPinsThroughTheEC()
        {
            Board.SioChip("8528");
            clDIO dio = Board.DIO(8, "EC_GPIO_Find", "IT8528E");

            dio.DIO_Mode1(0xFF);
            dio.DIO_Data1(0x96);
            Assert.Equal(0x96, dio.DIO_Status1());
        }

        [Fact]
        public void ChipThatIsAbsentOrAtAnotherAddressIsNotFound()
        {
            bool bFound;
            Board.SioChip("1010");
            // The bFound overload reports a failed find instead of returning a driver.
            Board.DIO(11, "SioGPIO_Find", "F81966D", out bFound);
            Assert.False(bFound);
            Board.DIO(8, "EC_GPIO_Find", "IT8528E", out bFound);
            Assert.False(bFound);

            // Without Auto only the configured port pair is tried.
            ConfigClass config = new ConfigClass(Board.NewFolder());
            config.Select(1);
            // Auto = 0 with Address 0x4E means the search only tries 0x4E, and the F81866D answers
            // at 0x2E, so the find fails.
            config.cljDIO.Auto = 0;
            config.cljDIO.Address = 0x4E;
            clDIO dio = new clDIO();
            dio.cljDIO = config.cljDIO;
            // Board.ChipID supplies the chip ID that clDIO uses for the name, passed as
            // SioGPIO_Find's argument.
            Assert.False((bool)Board.Call(dio, "SioGPIO_Find", Board.ChipID(typeof(clDIO), "F81866D")));
        }
    }
}
