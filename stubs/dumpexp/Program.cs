// Stand-in for the host's archive unpacker dumpexp.exe: dumpexp "<archive>" ["<destination folder>"].
// The archive is a zip file; its entries under MARCADAS/ are markers and those under PIEZAS/ pieces.
// Each is written into the destination folder (else the archive's own) and reported as a line
// "<MARCADAS> <name>" or "<PIEZAS> <name>". On failure it prints the reason and exits 1.
using System;
using System.IO;
using System.IO.Compression;

static class Program
{
    static int Main(string[] args)
    {
        try
        {
            string folder = args.Length > 1 ? args[1] : Path.GetDirectoryName(Path.GetFullPath(args[0]));
            using (ZipArchive archive = ZipFile.OpenRead(args[0]))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string kind = entry.FullName.Substring(0, entry.FullName.Length - entry.Name.Length);
                    if (entry.Name.Length > 0 && (kind == "MARCADAS/" || kind == "PIEZAS/"))
                    {
                        entry.ExtractToFile(Path.Combine(folder, entry.Name), true);
                        Console.WriteLine("<" + kind.TrimEnd('/') + "> <" + entry.Name + ">");
                    }
                }
            }
            return 0;
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            return 1;
        }
    }
}
