/*
 * Runs the chip bootload end to end against a StandIn device reached over loopback TCP. Each test
 * links a Comms to the StandIn's port, resets the chip and reads its part number, then looks that
 * number up in the bootloader definitions file. The first test turns a known 100-byte image into a
 * hex file, parses it with IntelHex16 into whole blocks, writes them in one batch and reads them
 * back in another, checking both the replies and the chip's own store. The second test gives the
 * chip a part number the definitions lack and checks that the lookup falls back to key 0 with
 * nothing written. Every message goes through Exchange, and the same message objects carry back
 * their statuses and reply data.
 */
using System.IO.Ports;
using System.Text;
using Bootloader;
using CommsLibNetX;
using DeviceStandIn;
using IntelHex;
using static CommsLibNetX.Comms;

namespace Program.Tests.Bootload
{
    /// <summary>
    /// The chip bootload over the bus as DeviceVM.TabsSubtypeAndChipBootload runs it (reset into the bootloader, chip ID
    /// read, the definitions 008 ships looked up by it, the .hex read into blocks, one batch of
    /// block writes, one batch of block reads compared), with 004's messages on a Comms pointed at
    /// the stand-in over TCP on loopback.
    /// </summary>
    public class ChipBootloadTests
    {
        /// <summary>
        /// Resolved from the test assembly's folder rather than the working directory, so the file
        /// beside the built tests is found wherever the runner starts.
        /// </summary>
        static readonly string Definitions = Path.Combine(AppContext.BaseDirectory, "Bootload", "Bootloader_Definitions.xml");

        static CommsLibNetX.Comms LinkTo(StandIn standIn)
        {
            var comms = new CommsLibNetX.Comms();
            // Points the link at the port the StandIn was started on, on loopback; each test
            // starts its own StandIn and so has its own port.
            comms.ConfigureCommsWEth(TimeoutPolicy.None, 20, "COM2", ConnectionType.TCP, 1, 19200,
                new List<int> { 1000 }, Parity.None, CancellationToken.None, "127.0.0.1", standIn.Port);
            return comms;
        }

        static List<ISynchronousComms> Exchange(CommsLibNetX.Comms comms, params ISynchronousComms[] messages)
        {
            // The list is returned because SynchronousTXRX fills the status and reply fields of
            // these same message objects, and the callers read them afterwards.
            var list = messages.ToList();
            comms.SynchronousTXRX(list);
            return list;
        }

        /// <summary>
        /// GregBus_ResetDevice, then BannerBus_ReadSignatureWithRestart's ID read: the part number.
        /// </summary>
        static int ResetAndReadSignature(CommsLibNetX.Comms comms)
        {
            var reset = new GregBusProto(comms)
            {
                CommandCode = (byte)GregBusProto.Commands.WriteConfig,
                DataCode = GregBusProto.GregBusResetDataCode,
                Data1 = 0x01,
                Data0 = 0x00,
            };
            // The reset must be answered before the ID read, which is addressed to BootAddress;
            // the first test checks afterwards that the chip is in its bootloader.
            Assert.Equal(Errors.Success, Exchange(comms, reset)[0].RXStatus);

            var idRead = new ExtendedBannerBus
            {
                TXAddress = ExtendedBannerBus.BootAddress,
                TXCommandEnum = (byte)ExtendedBannerBus.Commands.ReadChipID,
            };
            Exchange(comms, idRead);
            Assert.Equal(Errors.Success, idRead.TXStatus);
            Assert.Equal(Errors.Success, idRead.RXStatus);
            // The first four reply bytes are the part number, read by BitConverter in the
            // machine's byte order (little-endian on the usual platforms); the second test sets
            // 424242 and gets it back here.
            return BitConverter.ToInt32(idRead.RXData.GetRange(0, 4).ToArray(), 0);
        }

        /// <summary>
        /// An Intel HEX file of data records of 16 bytes from address 0.
        /// </summary>
        static string HexFile(byte[] image)
        {
            var text = new StringBuilder();
            // Steps through the image 16 bytes at a time; 100 bytes give six full records and a
            // last one of 4, since the count byte is the smaller of 16 and what is left.
            for (int at = 0; at < image.Length; at += 16)
            {
                // Data record header: byte count, the 16-bit load address high byte first, and
                // type 0x00. No extended address record is written, so the addresses only cover
                // images below 64 KiB.
                var record = new List<byte> { (byte)Math.Min(16, image.Length - at), (byte)(at >> 8), (byte)at, 0x00 };
                record.AddRange(image.Skip(at).Take(16));
                // The checksum is the two's complement of the byte sum, so all bytes of the record
                // add to 0 mod 256, which is what IntelHex16 checks. For the end record below, a
                // sum of 0x01 gives 0xFF.
                record.Add((byte)-record.Sum(b => b));
                text.AppendLine(":" + Convert.ToHexString(record.ToArray()));
            }
            // End-of-file record; the parser stops reading at it.
            text.AppendLine(":00000001FF");
            // A fresh GUID name keeps tests running at the same time from sharing a file; the file
            // is deleted once it has been parsed.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".hex");
            File.WriteAllText(path, text.ToString());
            return path;
        }

        [Fact]
        public void AHexImageWrittenToTheChipReadsBackEqual()
        {
            using var standIn = new StandIn().Start();
            var comms = LinkTo(standIn);

            int signature = ResetAndReadSignature(comms);
            Assert.True(standIn.Chip.InBootloader);
            // The signature read from the chip is the key into BootLoaders.
            var definition = new XMLToBootLoaders(Definitions).BootLoaders[signature];
            Assert.Equal(187084, definition.PartNumber);

            // A known pattern in which byte i is i × 7 wrapped to a byte (index 40 gives 280 − 256
            // = 24), so any misplaced byte shows up in the compare.
            var image = Enumerable.Range(0, 100).Select(i => (byte)(i * 7)).ToArray();
            string path = HexFile(image);
            var manager = new IntelHex16();
            // Parsed with the definition's block size and firmware address window: bytes outside
            // the window are dropped, gaps become 0xFF and the length is padded to whole blocks.
            // The last compare needs all 100 bytes at their own index, which holds when the window
            // starts at address 0.
            Assert.True(manager.ParseIntelHexStream(ref path, definition.Blocksize, (uint)definition.MinFWAddress, (uint)definition.MaxFWAddress));
            File.Delete(path);
            var buffer = new List<byte>(manager.ByteArray);

            // WriteHexFile / BannerBus_WriteHex: the bytes to write, cut into blocks numbered from
            // MinFWAddress, the block number low byte first before each block.
            int fileSize = (buffer.Count + definition.Blocksize) > definition.FirmwareSize ? definition.FirmwareSize : buffer.Count;
            // fileSize is capped at FirmwareSize when the buffer plus one block would pass it.
            // Only whole blocks are cut, because the division drops a partial tail; the padding
            // from the parse makes the 100 bytes two full blocks, as asserted next.
            var blocks = Enumerable.Range(0, fileSize / definition.Blocksize)
                .Select(i => buffer.Skip(i * definition.Blocksize).Take(definition.Blocksize).ToList()).ToList();
            Assert.Equal(2, blocks.Count);
            int replies = 0;
            // ProgressReporter is static. This reporter counts one call per reply on the reporting
            // thread, so the count is complete when Exchange returns.
            ExtendedBannerBus.ProgressReporter = new SynchronousProgress(() => replies++);
            // All blocks go out in one batch. Block i is numbered MinFWAddress + i, and that
            // number is sent low byte first, followed by the block's data.
            var writes = Exchange(comms, blocks.Select((block, i) => (ISynchronousComms)new ExtendedBannerBus
            {
                TXAddress = ExtendedBannerBus.BootAddress,
                TXCommandEnum = (byte)ExtendedBannerBus.Commands.WriteAppMem,
                TXData = new List<byte> { (byte)(definition.MinFWAddress + i), (byte)((definition.MinFWAddress + i) >> 8) }.Concat(block).ToList(),
            }).ToArray());
            // Cleared because the reporter is static and would otherwise go on counting during any
            // later exchange in the process.
            ExtendedBannerBus.ProgressReporter = null;
            // Every write must be sent, answered, and answered with exactly one byte of data.
            Assert.All(writes, w => Assert.Equal((Errors.Success, Errors.Success, (ushort)1), (w.TXStatus, w.RXStatus, ((ExtendedBannerBus)w).RXDataLength)));
            // One progress report for each block written.
            Assert.Equal(blocks.Count, replies);

            // BannerBus_UniversalRead from MinFWAddress up to the end block (S13: counted in blocks).
            int end = definition.MinFWAddress + fileSize / definition.Blocksize;
            // One read for each block number from MinFWAddress up to end, excluding end, each
            // number sent low byte first as in the writes.
            var reads = Exchange(comms, Enumerable.Range(definition.MinFWAddress, end - definition.MinFWAddress).Select(n => (ISynchronousComms)new ExtendedBannerBus
            {
                TXAddress = ExtendedBannerBus.BootAddress,
                TXCommandEnum = (byte)ExtendedBannerBus.Commands.ReadAppMem,
                TXData = new List<byte> { (byte)n, (byte)(n >> 8) },
            }).ToArray());
            // Each reply is two bytes longer than a block; the next line skips those two bytes and
            // keeps the block.
            Assert.All(reads, r => Assert.Equal(definition.Blocksize + 2, ((ExtendedBannerBus)r).RXDataLength));
            var readBack = reads.Select(r => ((ExtendedBannerBus)r).RXData.GetRange(2, definition.Blocksize)).ToList();

            // Compared block by block first, then as one run trimmed to the 100 source bytes so
            // that the 0xFF padding is left out.
            Assert.Equal(blocks, readBack);
            Assert.Equal(image, readBack.SelectMany(b => b).Take(image.Length));
            // Also checks the chip's own stored blocks, not only what came back over the link.
            Assert.Equal(blocks[1], standIn.Chip.Blocks[1]);
        }

        [Fact]
        public void AChipWhosePartNumberTheDefinitionsLackFallsBackToTheEntryThatIsNeverWritten()
        {
            using var standIn = new StandIn().Start();
            // Set before linking, so the chip answers the ID read with a part number that the
            // definitions do not contain.
            standIn.Chip.PartNumber = 424242;

            int signature = ResetAndReadSignature(LinkTo(standIn));

            Assert.Equal(424242, signature);
            var definitions = new XMLToBootLoaders(Definitions);
            // The file loaded without errors, so the missing key is not a load failure.
            Assert.Null(definitions.ExceptionsCaughtOnLoad);
            Assert.False(definitions.BootLoaders.ContainsKey(signature));
            // ReadSignature falls back to key 0; BannerBus_WriteHex writes nothing for part number 0.
            Assert.Equal(0, definitions.BootLoaders[0].PartNumber);
            // Only the reset and the ID read were exchanged, so the chip's block store stays
            // empty.
            Assert.Empty(standIn.Chip.Blocks);
        }

        /// <summary>
        /// Counts reports on the reporting thread (Progress&lt;T&gt; would post them later).
        /// </summary>
        class SynchronousProgress : IProgress<int>
        {
            readonly Action _report;
            public SynchronousProgress(Action report) { _report = report; }
            /// <summary>
            /// The reported value is ignored; each call counts once.
            /// </summary>
            public void Report(int value) => _report();
        }
    }
}
