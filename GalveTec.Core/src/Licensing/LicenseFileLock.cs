/*
 * Gives a cross-process lock by opening a sidecar file next to a record with no sharing allowed.
 * Whoever holds the open stream holds the lock until Dispose closes it. Try makes one attempt, and
 * WaitShort retries it briefly.
 */
using System;
using System.IO;
using System.Threading;

namespace GalveTec.Core.Licensing
{
    internal sealed class LicenseFileLock : IDisposable
    {
        private FileStream file;
        public LicenseFileLock(FileStream file) { this.file = file; }
        public static LicenseFileLock? Try(string record, string area)
        {
            try
            {
                // A record "a.dat" with area "kayit" locks "a.dat.kayit.lock" in the same folder.
                // Dispose only closes the stream, so the file stays on disk.
                var path = Path.GetFullPath(record) + "." + area + ".lock";
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                return new LicenseFileLock(new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None));
            }
            catch (IOException) { return null; }
            catch (UnauthorizedAccessException) { return null; }
        }
        public void Dispose() => file.Dispose();
        public static LicenseFileLock? WaitShort(string record)
        {
            // After 100 tries 10 ms apart, about one second, the method gives up and returns null.
            for (var i = 0; i < 100; i++)
            {
                var held = Try(record, "kayit");
                if (held != null) return held;
                Thread.Sleep(10);
            }
            return null;
        }
    }
}
