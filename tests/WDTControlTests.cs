/*
 * Tests WDTControl's ConfigClass file handling and clWDT on the chips that Board sets up. A first
 * load writes a default WDTConfig.json with six modules. A selected module survives SaveConfig and
 * a reload, and a file lacking the expected content is rewritten with the default. Each watchdog
 * test opens clWDT on its own folder and finds a module. It then checks where WDT_Find saved the
 * chip's addresses, and what WDT_Start, WDT_Clear, WDT_Stop and WDT_Count do to registers and the
 * count.
 */
using System.IO;
using System.Threading;
using WDTControl;
using Xunit;

namespace Tests
{
    public class WDTConfigTests
    {
        [Fact]
        public void FirstLoadWritesF75111AndASavedSelectionLoadsBack()
        {
            string sFolder = Board.NewFolder();
            ConfigClass config = new ConfigClass(sFolder);
            Assert.Contains("PBN-9019", File.ReadAllText(Path.Combine(sFolder, "WDTConfig.json")));
            Assert.Equal(0, config.ModuleNumber());
            Assert.Equal(6, config.iMoudleCount());

            config.Select(4);
            config.SaveConfig(true);
            Assert.Equal(4, new ConfigClass(sFolder).ModuleNumber());
        }

        [Fact]
        public void FileThatIsNotAConfigIsReplacedByTheDefault()
        {
            string sFolder = Board.NewFolder();
            // The file parses as JSON but holds only Module = 3, so the load discards it and goes
            // back to module 0.
            File.WriteAllText(Path.Combine(sFolder, "WDTConfig.json"), "{\"Module\":3}\n");

            Assert.Equal(0, new ConfigClass(sFolder).ModuleNumber());
            Assert.Contains("PBN-9019", File.ReadAllText(Path.Combine(sFolder, "WDTConfig.json")));
        }
    }

    public class WDTTests
    {
        static clWDT Opened(string sFolder)
        {
            // WDT_Open must succeed before WDT_Find or any counter call, so every test opens
            // through this helper.
            clWDT wdt = new clWDT(sFolder);
            Assert.True(wdt.WDT_Open());
            return wdt;
        }

        [Fact]
        public void WDT_FindSavesTheAddressOfTheChipItFinds()
        {
            Board.SioChip("1010");
            string sFolder = Board.NewFolder();
            clWDT wdt = Opened(sFolder);

            // WDT_Find writes the found addresses to the file, which a new ConfigClass on the same
            // folder reads back.
            Assert.True(wdt.WDT_Find(0));
            Assert.Equal(0xF040, new ConfigClass(sFolder).cljWDT.Address);
            Assert.Equal(0x6E, new ConfigClass(sFolder).cljWDT.SubAddress);
            Assert.Equal("SMbus", wdt.InterfaceToString(wdt.cljWDT.Interface));

            Assert.True(wdt.WDT_Find(2));
            Assert.Equal("F81866D", wdt.DeviceToString(new ConfigClass(sFolder).cljWDT.Device));
            Assert.Equal(0x2E, wdt.cljWDT.Address);

            // An absent chip clears the address and leaves the saved file alone.
            Assert.False(wdt.WDT_Find(3));
            Assert.Equal(0, wdt.cljWDT.Address);
            Assert.Equal(2, new ConfigClass(sFolder).ModuleNumber());
        }

        [Fact]
        public void WDT_FindsTheIT8528EByItsChipID()
        {
            Board.SioChip("8528");
            clWDT wdt = Opened(Board.NewFolder());

            Assert.True(wdt.WDT_Find(1));
            Assert.Equal(0x2E, wdt.cljWDT.Address);
        }

        [Fact]
        public void F75111WatchdogRegistersAreWrittenAndClearReloadsTheCount()
        {
            clWDT wdt = Opened(Board.NewFolder());
            Assert.True(wdt.WDT_Find(0));

            // Starting with 30 writes 0x72 to register 0x36 and sets both low bits of register
            // 0x03.
            wdt.WDT_Start(30);
            Assert.Equal(30, wdt.WDT_Count());
            Assert.Equal(0x72, Board.SMB_ReadB(0x6E, 0x36));
            Assert.Equal(0x03, Board.SMB_ReadB(0x6E, 0x03) & 0x03);

            // Register 0x37 is changed to 5 without going through the driver; WDT_Clear then
            // brings WDT_Count back to 30.
            Board.SMB_WriteB(0x6E, 0x37, 5);
            wdt.WDT_Clear();
            Assert.Equal(30, wdt.WDT_Count());

            wdt.WDT_Stop();
            // Stopping leaves 0x52 in register 0x36, which differs from the running value 0x72
            // only in bit 5 (0x20).
            Assert.Equal(0x52, Board.SMB_ReadB(0x6E, 0x36));
        }

        [Fact]
        public void SuperIOWatchdogKeepsItsCount()
        {
            Board.SioChip("0814");
            clWDT wdt = Opened(Board.NewFolder());
            Assert.True(wdt.WDT_Find(4));

            wdt.WDT_Start(20);
            Assert.Equal(20, wdt.WDT_Count());
            wdt.WDT_Stop();
        }

        [Fact]
        public void ECCountFallsOncePerSecondUntilStopped()
        {
            Board.SioChip("8528");
            clWDT wdt = Opened(Board.NewFolder());
            Assert.True(wdt.WDT_Find(1));

            wdt.WDT_Start(3);
            // 1.6 s falls between the first and second tick, so exactly one decrement is expected:
            // 3 becomes 2.
            Thread.Sleep(1600);
            Assert.Equal(2, wdt.WDT_Count());

            wdt.WDT_Clear();
            Assert.Equal(3, wdt.WDT_Count());
            wdt.WDT_Stop();
            // If the count were still running, 1.2 s would have allowed one tick, so an unchanged
            // 3 shows WDT_Stop took effect.
            Thread.Sleep(1200);
            Assert.Equal(3, wdt.WDT_Count());
        }
    }
}
