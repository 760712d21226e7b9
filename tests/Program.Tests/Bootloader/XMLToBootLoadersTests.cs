/*
 * Checks XMLToBootLoaders: loading the chip data file into a dictionary keyed by part number,
 * keeping the exception when a file is missing or a chip lacks its block size, and converting an
 * old-format chip file into one the loader reads back.
 */
using Bootloader;

namespace Program.Tests.Bootloader;

public class XMLToBootLoadersTests
{
    /// <summary>
    /// Read from beside the test assembly, so the file must be copied to the build output's
    /// Bootloader folder with its two chips, 12345 and 67890.
    /// </summary>
    static readonly string DataFile = Path.Combine(AppContext.BaseDirectory, "Bootloader", "bootloaders.xml");

    [Fact]
    public void Load_ReadsEachChipKeyedByPartNumber()
    {
        var loader = new XMLToBootLoaders(DataFile);

        Assert.Null(loader.ExceptionsCaughtOnLoad);
        Assert.Equal(new[] { 12345, 67890 }, loader.BootLoaders.Keys.OrderBy(k => k));
        var chip = loader.BootLoaders[12345];
        Assert.Equal(64, chip.Blocksize);
        Assert.Equal(0x1000, chip.MinFWAddress);
        Assert.Equal(0x1FFFF, chip.MaxFWAddress);
        // For this chip the size equals the address span: 0x1FFFF - 0x1000 + 1 = 0x1F000.
        Assert.Equal(0x1F000, chip.FirmwareSize);
        Assert.Equal(VersionFormat.ascii, chip.HexVersionFormat);
        Assert.True(chip.IsFrameworkSoftware);
        Assert.Equal(128, loader.BootLoaders[67890].Blocksize);
    }

    [Fact]
    public void Load_FileThatCannotBeReadOrParsed_KeepsTheException()
    {
        // A fresh GUID name gives a path that doesn't exist; BootLoaders is expected to stay null,
        // not empty.
        var missing = new XMLToBootLoaders(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"));
        Assert.NotNull(missing.ExceptionsCaughtOnLoad);
        Assert.Null(missing.BootLoaders);

        // A chip without its block size stops the load after the chips before it.
        var file = Path.GetTempFileName();
        try
        {
            var doc = System.Xml.Linq.XDocument.Load(DataFile);
            // Only the last chip loses its block size, so chip 12345, read first, is expected to
            // stay in the dictionary beside the recorded exception.
            doc.Root.Elements().Last().Element("blocksize").Remove();
            doc.Save(file);
            var partial = new XMLToBootLoaders(file);
            Assert.NotNull(partial.ExceptionsCaughtOnLoad);
            Assert.Equal(new[] { 12345 }, partial.BootLoaders.Keys);
        }
        finally { File.Delete(file); }
    }

    [Fact]
    public void OldFormatToNewFormat_WritesAFileTheLoaderReads()
    {
        var oldFile = Path.GetTempFileName();
        var newFile = Path.GetTempFileName();
        try
        {
            // Old-format values carry no prefix; the expected results read the addresses as
            // hexadecimal (800 as 0x800, 47FF as 0x47FF) and blck_size 32 as 32.
            File.WriteAllText(oldFile, """
                <chips>
                  <chip>
                    <part_number>4242</part_number>
                    <name>old chip</name>
                    <firmware_size>4000</firmware_size>
                    <min_firmware>800</min_firmware>
                    <max_firmware>47FF</max_firmware>
                    <eeprom_size>80</eeprom_size>
                    <min_ee>0</min_ee>
                    <max_ee>7F</max_ee>
                    <rf_block_num>3</rf_block_num>
                    <rf_block_index>5</rf_block_index>
                    <ee_block_num>1</ee_block_num>
                    <ee_block_index>2</ee_block_index>
                    <blck_size>32</blck_size>
                  </chip>
                </chips>
                """);
            new XMLToBootLoaders().OldFormatToNewFormat(oldFile, newFile);

            var loader = new XMLToBootLoaders(newFile);

            Assert.Null(loader.ExceptionsCaughtOnLoad);
            var chip = loader.BootLoaders[4242];
            Assert.Equal(32, chip.Blocksize);
            Assert.Equal(0x800, chip.MinFWAddress);
            Assert.Equal(0x47FF, chip.MaxFWAddress);
            Assert.Equal(3, chip.HexVersionBlock);
            // Expected as ascii although the old file names no format.
            Assert.Equal(VersionFormat.ascii, chip.EEPROMVersionFormat);
        }
        finally { File.Delete(oldFile); File.Delete(newFile); }
    }
}
