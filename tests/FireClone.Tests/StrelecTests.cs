using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

namespace FireClone.Tests
{
    /// <summary>
    /// The Read and Write jobs and their error paths, through Strelec over a pseudo-terminal to the
    /// module stand-in.
    /// </summary>
    public class StrelecTests
    {
        /// <summary>
        /// Matches ModuleLink's default access code "11112222", so a session opens with it.
        /// </summary>
        private const uint Code = 0x11112222u;

        /// <summary>
        /// An image area (0x6000-0x7FFF) with no two neighbouring blocks alike.
        /// </summary>
        private static byte[] Pattern()
        {
            // Adding i / 64 shifts each block against its neighbour: byte 0 is 0, but byte 64 is
            // (byte)(448 + 1) = 193, so a row read from the wrong address would not match.
            return Enumerable.Range(0, 0x2000).Select(i => (byte)(i * 7 + i / 64)).ToArray();
        }

        [Fact]
        public void ReadSavesTheImageAreaAsAnFclFile()
        {
            byte[] memory = Pattern();
            using (var link = new ModuleLink(memory: memory))
            using (var st = new Strelec(link.Port))
            {
                Assert.Equal(0, st.StartPcSession(Code));
                Assert.Equal(0, st.IsExpander());
                var mi = new MemoryImage();
                // 0x7FC0 is the last 64-byte block start, so 0x6000 to 0x7FC0 in steps of 64 makes
                // 128 reads covering all 0x2000 bytes.
                for (int address = 0x6000; address <= 0x7FC0; address += 64)
                {
                    Assert.Equal(0, st.ReadRom((ushort)address, 64));
                    // AddRow is handed the whole answer frame, header and checksum included, not
                    // just the 64 data bytes.
                    mi.AddRow(address, st.GetAnswer());
                }
                string fcl = Path.Combine(link.Folder, "read.fcl");
                using (FileStream outFile = File.Create(fcl))
                    new BinaryFormatter().Serialize(outFile, mi);
                using (FileStream inFile = File.OpenRead(fcl))
                    mi = (MemoryImage)new BinaryFormatter { Binder = new MemoryImageBinder() }.Deserialize(inFile);

                Assert.Equal(128, mi.Size);
                for (int i = 0; i < mi.Size; i++)
                {
                    MemoryItem row = mi.GetRow(i);
                    Assert.Equal(0x6000 + 64 * i, row.Address);
                    Assert.Equal(memory.Skip(64 * i).Take(64), row.GetBuffer().Take(row.DataLength));
                }
            }
        }

        [Fact]
        public void AFileThatIsNotAnImageIsRefused()
        {
            // The settings file, picked as an image through "All files".
            var settings = new MemoryStream();
            // FireCloneConfig is neither MemoryImage nor MemoryItem, so BindToType throws on its
            // type name.
            new BinaryFormatter().Serialize(settings, new FireCloneConfig());
            settings.Position = 0;
            Assert.Throws<SerializationException>(() => new BinaryFormatter { Binder = new MemoryImageBinder() }.Deserialize(settings));
        }

        [Fact]
        public void WritePutsTheImageOntoACleanModule()
        {
            byte[] memory = Pattern();
            var mi = new MemoryImage();
            for (int i = 0; i < 128; i++)
            {
                // 68 bytes is a full answer frame for 64 data bytes: 3 header bytes, data from
                // index 3 and a last checksum byte; only the length at index 1 and the data are
                // set.
                byte[] answer = new byte[68];
                answer[1] = 64;
                Array.Copy(memory, 64 * i, answer, 3, 64);
                mi.AddRow(0x6000 + 64 * i, answer);
            }
            using (var link = new ModuleLink())
            using (var st = new Strelec(link.Port))
            {
                Assert.Equal(0, st.StartPcSession(Code));
                Assert.Equal(0, st.IsClean());
                Assert.Equal(0, st.StartPcSession(Code));
                for (int i = 0; i < mi.Size; i++)
                {
                    MemoryItem row = mi.GetRow(i);
                    Assert.Equal(0, st.WriteRom((ushort)row.Address, (byte)row.DataLength, row.GetBuffer()));
                }
                // Old and new code are the same, so success leaves the module's access code as it
                // was.
                Assert.Equal(0, st.SetAccessCode(Code, Code));
                Assert.Equal(0, st.Reset());
                Assert.Equal(memory, File.ReadAllBytes(link.Image));
            }
        }

        [Fact]
        public void AWrongAccessCodeIsRefused()
        {
            using (var link = new ModuleLink(accessCode: "33334444"))
            using (var st = new Strelec(link.Port))
            {
                Assert.NotEqual(0, st.StartPcSession(Code));
                Assert.Equal(0, st.StartPcSession(0x33334444u));
                // Code is not the module's own code, so the module does not take the change.
                Assert.NotEqual(0, st.SetAccessCode(Code, Code));
            }
        }

        [Fact]
        public void ACommandBeforeTheSessionIsRefused()
        {
            using (var link = new ModuleLink())
            using (var st = new Strelec(link.Port))
            {
                // No StartPcSession has been sent, so the read is refused.
                Assert.NotEqual(0, st.ReadRom(0x6000, 64));
            }
        }

        [Fact]
        public void NoModuleAnsweringFailsTheSession()
        {
            using (var link = new ModuleLink(answers: false))
            {
                // With nothing answering at the other end, ReadFully times out after TimeoutMs,
                // and Transact returns -1.
                using (var st = new Strelec(link.Port))
                    Assert.NotEqual(0, st.StartPcSession(Code));
                // A port name with no device behind it must also give a non-zero result rather
                // than throw.
                using (var st = new Strelec(Path.Combine(link.Folder, "missing")))
                    Assert.NotEqual(0, st.StartPcSession(Code));
            }
        }

        [Fact]
        public void IsCleanFailsOnAModuleThatHoldsData()
        {
            byte[] memory = Enumerable.Repeat((byte)0xFF, 0x2000).ToArray();
            // Index 0x1FFF is address 0x7FFF, the last byte of the block at 0x7FC0, so IsClean
            // only fails once it reads the final block.
            memory[0x1FFF] = 0;
            using (var link = new ModuleLink(memory: memory))
            using (var st = new Strelec(link.Port))
            {
                Assert.Equal(0, st.StartPcSession(Code));
                Assert.NotEqual(0, st.IsClean());
            }
        }
    }
}
