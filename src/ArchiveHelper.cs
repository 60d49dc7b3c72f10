/*
 * Wraps the DotNetZip library to measure directories, check, build and unpack zip archives, and
 * map save or extract byte counts onto part of a progress range. CreateZipArchive and
 * ExtractArchive each pass the open ZipFile to an optional callback just before Save or
 * ExtractAll. That callback is where TrackSaveProgress or TrackExtractProgress can attach their
 * event handlers. Free-space checks and removal of old files or directories go through
 * FileSystemHelper.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Ionic.Zip;
using Ionic.Zlib;

public sealed class ArchiveHelper
{
    /// <summary>
    ///     Calculates the total size of the directory with subsequent subdirectories.
    /// </summary>
    /// <param name="directory">Directory to inspect.</param>
    /// <returns>Returns the total sum of the files sizes.</returns>
    public static long GetDirectorySize(string directory)
    {
        // Recurses through every subdirectory and sums only file lengths, so a tree with no files
        // gives 0.
        string[]            files = Directory.GetFiles(directory, @"*", SearchOption.AllDirectories);
        return files.Sum(filename => new FileInfo(filename).Length);
    }

    public static bool IsValidZipArchive(string filenameArchive)
    {
        if (!File.Exists(filenameArchive))
        {
            return false;
        }

        try
        {
            // Opening with ZipFile.Read and disposing at once is the whole test; any exception it
            // throws, such as for a corrupt or non-zip file, makes the method return false.
            using (ZipFile.Read(filenameArchive))
            {
            }

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static void CreateZipArchive(string resource,
                                        string filenameArchive,
                                        CompressionLevel compressionLevel,
                                        bool directory,
                                        Action<ZipFile> preSaveActionHandler)
    {
        // delete old archive
        FileSystemHelper.DeleteFileSafe(filenameArchive);

        using (var zip = new ZipFile(filenameArchive))
        {
            zip.CompressionLevel = compressionLevel;
            if (directory)
            {
                // The empty archive path puts the directory's contents, or the single file, at the
                // archive root instead of under their original folder path.
                zip.AddDirectory(resource, string.Empty);
            }
            else
            {
                zip.AddFile(resource, string.Empty);
            }

            FileSystemHelper.EnsureFreeSpace(filenameArchive, resource);

            foreach (var zipEntry in zip)
            {
                // Replaces the stored attributes of every entry, so read-only or hidden flags on
                // the source files are not carried into the archive.
                zipEntry.Attributes = FileAttributes.Normal;
            }

            // Runs after the entries exist but before Save, so the callback can inspect entries or
            // subscribe to SaveProgress.
            preSaveActionHandler?.Invoke(zip);

            zip.Save(filenameArchive);
        }
    }

    public static void ExtractArchive(string filenameArchive, string directory, Action<ZipFile> extractExistingFileActionHandler)
    {
        using (var zip = ZipFile.Read(filenameArchive))
        {
            var totalSize = zip.Sum(zipEntry => zipEntry.UncompressedSize);
            // The free-space check uses the sum of uncompressed entry sizes and runs before the
            // destination directory is removed.
            FileSystemHelper.EnsureFreeSpace(directory, totalSize);
            FileSystemHelper.DeleteDirectoryTree(directory);

            extractExistingFileActionHandler?.Invoke(zip);

            zip.ExtractAll(directory, ExtractExistingFileAction.OverwriteSilently);
        }
    }

    public static void TrackSaveProgress(ZipFile archive,
                                         byte         progressStart,
                                         byte         progressEnd,
                                         long         totalSize,
                                         Action<byte> callbackProgressUpdated)
    {
        long saved = 0;

        if (progressEnd <= progressStart)
        {
            throw new Exception("Incorrect progress: End <= Start.");
        }

        var progress = progressEnd - progressStart;
        double total = totalSize;

        // The handler fires only during a later Save, and it keeps adding to the captured saved
        // count for as long as the archive object is used.
        archive.SaveProgress += (o, e) =>
        {
            if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry)
            {
                // saved holds the uncompressed bytes of entries already written, while
                // BytesTransferred below counts bytes within the current entry.
                saved += e.CurrentEntry.UncompressedSize;
            }
            else if (e.EventType == ZipProgressEventType.Saving_EntryBytesRead)
            {
                // Worked example: start 10, end 90, total 1000, saved 400 and 100 bytes into the
                // current entry give 10 + 80 * 0.5 = 50; the fraction is truncated when cast to
                // byte.
                var percentage = (byte)(progressStart + progress * ((saved + e.BytesTransferred) / total));
                callbackProgressUpdated(percentage);
            }
        };
    }

    public static void TrackExtractProgress(ZipFile archive,
                                            byte progressStart,
                                            byte progressEnd,
                                            Action<byte> callbackProgressUpdated)
    {
        long extracted = 0;

        if (progressEnd <= progressStart)
        {
            throw new Exception("Incorrect progress: End <= Start.");
        }

        var progress = progressEnd - progressStart;
        // Unlike the save variant, the total is taken from the archive's own entries, so no size
        // argument is needed.
        double totalSize = archive.Entries.Sum(zipEntry => zipEntry.UncompressedSize);

        archive.ExtractProgress += (o, e) =>
        {
            if (e.EventType == ZipProgressEventType.Extracting_AfterExtractEntry)
            {
                extracted += e.CurrentEntry.UncompressedSize;
            }
            else if (e.EventType == ZipProgressEventType.Extracting_EntryBytesWritten)
            {
                // Same mapping as for saving: extracted counts finished entries and
                // BytesTransferred the bytes written for the current one.
                var percentage = (byte)(progressStart + progress * ((extracted + e.BytesTransferred) / totalSize));
                callbackProgressUpdated(percentage);
            }
        };
    }
}
