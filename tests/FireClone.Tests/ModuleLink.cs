using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace FireClone.Tests
{
    /// <summary>
    /// A socat pseudo-terminal pair in a temporary folder with the module stand-in from stubs/ at
    /// one end, keeping its image area in Image; Port is the other end. Memory, when given, is the
    /// image area at start; without answers, nothing plays the module.
    /// </summary>
    sealed class ModuleLink : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "fireclone-" + Guid.NewGuid().ToString("N"));
        public readonly string Port;
        public readonly string Image;
        private readonly Process socat;
        private readonly Process module;

        public ModuleLink(bool answers = true, byte[] memory = null, string accessCode = "11112222")
        {
            Directory.CreateDirectory(Folder);
            Port = Path.Combine(Folder, "port");
            Image = Path.Combine(Folder, "image.bin");
            string moduleEnd = Path.Combine(Folder, "module");
            if (memory != null)
                File.WriteAllBytes(Image, memory);
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + Port + " pty,raw,echo=0,link=" + moduleEnd);
            while (!File.Exists(Port) || !File.Exists(moduleEnd))
                Thread.Sleep(20);
            if (answers)
            {
                string stubs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs");
                module = Process.Start(Path.Combine(stubs, "module"), moduleEnd + " " + Image + " " + accessCode);
            }
        }

        public void Dispose()
        {
            foreach (Process p in new[] { module, socat })
            {
                if (p != null && !p.HasExited)
                {
                    p.Kill();
                    p.WaitForExit();
                }
            }
            Directory.Delete(Folder, true);
        }
    }
}
