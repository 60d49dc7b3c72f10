using System;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using Ionic.Zlib;

/// <summary>
/// Converts a package between its compressed form and the single uncompressed file that delta
/// patches are made against. Both forms are zip archives with the same entries in the same order;
/// every entry gets the same fixed time and no extra time fields, so the same package always
/// gives the same bytes.
/// </summary>
public static class ZipHelper
{
    private static readonly DateTime EntryTime = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Local);

    /// <summary>
    /// Writes the package zip as one uncompressed (stored) zip file, reporting progress from
    /// progressStart to progressEnd.
    /// </summary>
    public static void ExtractZipEntries(string zip,
                                         string file,
                                         byte progressStart,
                                         byte progressEnd,
                                         Action<byte> callbackProgressUpdated)
    {
        RewriteArchive(zip, file, progressStart, progressEnd, callbackProgressUpdated, CompressionLevel.None);
    }

    /// <summary>
    /// Turns the uncompressed file written by ExtractZipEntries back into a package zip compressed
    /// at the given level.
    /// </summary>
    public static void CompressFiles(string file,
                                     string zip,
                                     byte progressStart,
                                     byte progressEnd,
                                     Action<byte> callbackProgressUpdated,
                                     CompressionLevel compressionLevel)
    {
        RewriteArchive(file, zip, progressStart, progressEnd, callbackProgressUpdated, compressionLevel);
    }

    private static void RewriteArchive(string sourcePath,
                                       string targetPath,
                                       byte progressStart,
                                       byte progressEnd,
                                       Action<byte> callbackProgressUpdated,
                                       CompressionLevel compressionLevel)
    {
        FileSystemHelper.DeleteFileSafe(targetPath);

        using (var source = ZipFile.Read(sourcePath))
        using (var target = new ZipFile())
        {
            target.CompressionLevel = compressionLevel;
            target.EmitTimesInWindowsFormatWhenSaving = false;
            target.EmitTimesInUnixFormatWhenSaving = false;
            target.AlternateEncoding = Encoding.UTF8;
            target.AlternateEncodingUsage = ZipOption.AsNecessary;

            // Entries keep the package's order; the data of each is read from the source while
            // the target is saved.
            foreach (var sourceEntry in source.Entries)
            {
                var entry = sourceEntry.IsDirectory
                                ? target.AddDirectoryByName(sourceEntry.FileName)
                                : target.AddEntry(sourceEntry.FileName,
                                                  name => sourceEntry.OpenReader(),
                                                  (name, stream) => stream.Dispose());
                entry.LastModified = EntryTime;
                entry.Attributes = sourceEntry.IsDirectory ? FileAttributes.Directory : FileAttributes.Normal;
            }

            ArchiveHelper.TrackSaveProgress(target,
                                            progressStart,
                                            progressEnd,
                                            source.Entries.Sum(entry => entry.UncompressedSize),
                                            callbackProgressUpdated);

            target.Save(targetPath);
        }
    }
}
