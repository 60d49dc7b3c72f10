/*
 * Rebuilds a package from an older package and a downloaded patch. The patch archive is extracted
 * and the original package is unzipped to a single file. The patch's first file is then applied as
 * a delta to produce a merged file, which is recompressed and moved to the output path. Progress
 * is reported in bands: 0–15 for the patch, 15–40 for the original, 50 after the merge, and 50–100
 * for compression. Temporary paths are cleared before the work starts and again in finally.
 * Failures are logged and shown to the user, and the method returns false instead of throwing.
 */
using System;
using System.IO;
using App.Views;
using Ionic.Zip;
using Ionic.Zlib;

public static class ArchiveUpdater
{
	public static bool UpdateFromArchive(string originalPackagePath,
									string newPackagePath,
									string patchPath,
									Action<byte> progressCallback)
	{
		// Missing inputs throw before anything is deleted or created. Only errors inside the later
		// try block are turned into a false result.
		if (!File.Exists(patchPath))
		{
			throw new Exception("Package builder not found: " + patchPath);
		}

		if (!File.Exists(originalPackagePath))
		{
			throw new Exception("Package builder not found: " + originalPackagePath);
		}

		FileSystemHelper.DeleteFileSafe(newPackagePath);

		var originalPackageTempDir = PathHelpers.GetTempDirectory(originalPackagePath + "_");
		var packageTempDir = PathHelpers.GetTempDirectory(newPackagePath + "_");
		var patchTempDir = PathHelpers.GetTempDirectory(patchPath + "_");
		// The trailing separator is trimmed so that the suffix extends the directory name into a
		// sibling path, not a file inside that directory.
		var extractedPackagePath = originalPackageTempDir.TrimEnd(Path.DirectorySeparatorChar) + "_new";
		var compressedPackagePath = packageTempDir.TrimEnd(Path.DirectorySeparatorChar) + "_new_";
		var mergedPackagePath = packageTempDir.TrimEnd(Path.DirectorySeparatorChar) + "_new";

		// Leftovers from an earlier run are removed so that each step writes to paths that start
		// out empty.
		FileSystemHelper.DeleteFileSafe(newPackagePath);
		FileSystemHelper.DeleteDirectoryTree(originalPackageTempDir);
		FileSystemHelper.DeleteDirectoryTree(packageTempDir);
		FileSystemHelper.DeleteDirectoryTree(patchTempDir);
		FileSystemHelper.DeleteFileSafe(extractedPackagePath);
		FileSystemHelper.DeleteFileSafe(compressedPackagePath);
		FileSystemHelper.DeleteFileSafe(mergedPackagePath);

		try
		{
			// extract the patch
			ArchiveHelper.ExtractArchive(patchPath,
										 patchTempDir,
										 zip => ArchiveHelper.TrackExtractProgress(zip, 0, 15, progressCallback));
						
			// extracting original package
			ZipHelper.ExtractZipEntries(originalPackagePath,
										extractedPackagePath,
										15,
										40,
										progressCallback);

			FileSystemHelper.DeleteDirectoryTree(originalPackageTempDir);
			
			// apply the patch's delta to the package
			var deltaFilePath = Directory.GetFiles(patchTempDir)[0];
			ApplyDelta(packagePath: extractedPackagePath,
					   outputPath: mergedPackagePath,
					   deltaFilePath: deltaFilePath);
			
			progressCallback(50);
			FileSystemHelper.DeleteFileSafe(compressedPackagePath);

			ZipHelper.CompressFiles(mergedPackagePath,
									compressedPackagePath,
									50,
									100,
									progressCallback,
									CompressionLevel.Level5);

			// After compression the uncompressed merged file is no longer needed, and only the
			// compressed copy is moved to the output path.
			FileSystemHelper.DeleteFileSafe(mergedPackagePath);

			// relocate the package to an output path
			FileSystemHelper.MoveFileSafe(compressedPackagePath, newPackagePath, true);
		}
		catch (Exception ex)
		{
			FileSystemHelper.DeleteFileSafe(newPackagePath);
			FileSystemHelper.DeleteFileSafe(mergedPackagePath);
			FileSystemHelper.DeleteFileSafe(compressedPackagePath);
			// The downloaded patch is deleted on failure, so it has to be downloaded again before
			// a retry.
			FileSystemHelper.DeleteFileSafe(patchPath);
			
			AppServices.GetLogger().LogException(ex, "Error building package");
			// Reports the failure to the user on the UI thread instead of throwing, and the
			// caller gets false.
			AppServices.GetDispatcher().InvokeOnUiThread(
				() => AppServices.GetDialogs().ShowMessage(
					LocalizedStrings.LocalizedText90(),
					LocalizedStrings.LocalizedText89() + ex.Message,
					null,
					ResourceStrings.Get(-2135200687),
					false));
			return false;
		}
		finally
		{
			// Runs on both success and failure, so temporary directories and the extracted package
			// never outlive the call. Output-side files are removed only in the catch block.
			FileSystemHelper.DeleteDirectoryTree(originalPackageTempDir);
			FileSystemHelper.DeleteDirectoryTree(packageTempDir);
			FileSystemHelper.DeleteDirectoryTree(patchTempDir);
			FileSystemHelper.DeleteFileSafe(extractedPackagePath);
		}

		return true;
	}
	
	private static void ApplyDelta(string packagePath,
								   string outputPath,
								   string deltaFilePath)
	{
		using (var package = FileSystemHelper.OpenReadSafe(packagePath))
		using (var delta = FileSystemHelper.OpenReadSafe(deltaFilePath))
		using (var output = FileSystemHelper.OpenFileSafe(outputPath, FileMode.Create))
		{
			// The requested space is the sum of both input lengths. For example, a 300 MB package
			// with a 20 MB delta asks for 320 MB at the output location.
			FileSystemHelper.EnsureFreeSpace(outputPath, package.Length + delta.Length);
			StreamMerger.Apply(package, delta, output);
		}
	}
}
