/*
 * Builds two zip packages that differ in a few lines, makes an xdelta3 patch between their
 * single-file forms from ZipHelper.ExtractZipEntries, and checks that
 * ArchiveUpdater.UpdateFromArchive rebuilds the new package, entry for entry, from the old one and
 * an assets zip holding the patch. A damaged patch must make it return false, delete the output
 * and assets files, keep the old package and show one message. StreamMerger.Apply is also driven
 * directly with a tiny hand-built delta. Delta runs the external xdelta3 process, so that tool
 * must be on the path; each test works in its own folder, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using Xunit;

/// <summary>
/// Update by delta patch: ArchiveUpdater rebuilds a package from the old one and an xdelta3
/// (VCDIFF) patch made between the single-file forms of the two packages.
/// </summary>
public sealed class DeltaPatchTests : IDisposable
{
    /// <summary>
    /// This text is put only into the new package, so the patch carries it as added bytes that
    /// IndexOf can find.
    /// </summary>
    private const string Marker = "Qz7#mK2$vL9@wX4!";

    private readonly string dir = Path.Combine(TestEnvironment.Root, "delta-" + Guid.NewGuid().ToString("N"));

    public DeltaPatchTests()
    {
        TestEnvironment.Init();
        Directory.CreateDirectory(this.dir);
    }

    public void Dispose()
    {
        Directory.Delete(this.dir, true);
    }

    [Fact]
    public void UpdateFromArchive_BuildsPackage2FromPackage1AndXdeltaPatch()
    {
        var oldZip = this.Package("old.zip", OldText());
        var newZip = this.Package("new.zip", NewText());
        // The patch goes into the assets zip as its only entry, patch.vcd.
        var assets = this.Bundle(this.Delta(oldZip, newZip));
        var outZip = Path.Combine(this.dir, "out.zip");

        Assert.True(ArchiveUpdater.UpdateFromArchive(oldZip, outZip, assets, _ => { }));

        var expected = Entries(newZip);
        var actual = Entries(outZip);
        // The names are compared first, so a missing or extra entry fails before the byte
        // comparisons.
        Assert.Equal(expected.Keys, actual.Keys);
        Assert.All(expected, entry => Assert.Equal(entry.Value, actual[entry.Key]));
    }

    [Theory]
    [InlineData("truncated patch", false)]
    [InlineData("flipped target byte", true)]
    public void UpdateFromArchive_FailsOnBadPatch(string damage, bool caughtByChecksum)
    {
        var oldZip = this.Package("old.zip", OldText());
        var delta = this.Delta(oldZip, this.Package("new.zip", NewText()));
        if (damage == "truncated patch")
        {
            // Keeping the first half of the bytes, for example 1000 of 2000, cuts the patch off
            // mid-stream.
            delta = delta.Take(delta.Length / 2).ToArray();
        }
        else
        {
            // The marker is new text, so xdelta3 stores it as added data: the window checksum stays.
            var at = IndexOf(delta, Encoding.ASCII.GetBytes(Marker)) + 3;
            // Flipping the lowest bit of one byte inside the marker's added data changes the
            // rebuilt content. The expected message then shows whether the checksum check caught
            // it.
            delta[at] ^= 1;
        }

        var assets = this.Bundle(delta);
        var outZip = Path.Combine(this.dir, "out.zip");
        // A stale file at the output path must be gone after the failure, not merely left as it
        // was.
        File.WriteAllText(outZip, "stale");

        Assert.False(ArchiveUpdater.UpdateFromArchive(oldZip, outZip, assets, _ => { }), damage);

        Assert.False(File.Exists(outZip));
        Assert.False(File.Exists(assets));
        Assert.True(File.Exists(oldZip));
        var message = Assert.Single(TestEnvironment.Dialogs.Messages);
        // The message ends with this resource string only in the flipped-byte case; a truncated
        // patch fails through another path.
        Assert.Equal(caughtByChecksum, message.EndsWith(ResourceStrings.Get(-2135206832)));
    }

    [Fact]
    public void Apply_RejectsBadHeaderAndCopyAddressOutOfRange()
    {
        // The copy reads bytes it has just written, so one added x grows to five.
        Assert.Equal("xxxxx", Encoding.ASCII.GetString(Decode(TinyDelta(0xC4, 0))));
        // Changing only the third header byte must make decoding throw PatchException.
        Assert.Throws<PatchException>(() => Decode(TinyDelta(0xC5, 0)));
        // Address 1 is the byte the copy is about to write.
        Assert.Throws<PatchException>(() => Decode(TinyDelta(0xC4, 1)));
    }

    /// <summary>One window without source: ADD "x", then COPY 4 (mode 0) from the given address.</summary>
    private static byte[] TinyDelta(byte magic3, byte address)
    {
        return new byte[] { 0xD6, 0xC3, magic3, 0, 0, 0, 9, 5, 0, 1, 2, 1, (byte)'x', 2, 20, address };
    }

    private static byte[] Decode(byte[] delta)
    {
        var target = new MemoryStream();
        // With a null source, the delta has to rebuild everything from its own added bytes.
        StreamMerger.Apply(null, new MemoryStream(delta), target);
        return target.ToArray();
    }

    private static string OldText()
    {
        // The 400 numbered lines make old and new share almost all their text, so the patch stays
        // small.
        return string.Concat(Enumerable.Range(0, 400).Select(i => "line " + i + " of the game data file\n"));
    }

    private static string NewText()
    {
        return OldText().Replace("line 200 ", Marker + " line 200 ") + "appended tail\n";
    }

    private string Package(string name, string text)
    {
        var path = Path.Combine(this.dir, name);
        using (var zip = new ZipFile())
        {
            zip.AddDirectoryByName("data");
            zip.AddEntry("data/game.txt", text);
            zip.AddEntry("readme.txt", text.Substring(0, 300));
            zip.Save(path);
        }

        return path;
    }

    /// <summary>Makes the patch as the release does: xdelta3 between the single-file forms.</summary>
    private byte[] Delta(string oldZip, string newZip)
    {
        var oldBin = oldZip + ".bin";
        var newBin = newZip + ".bin";
        var vcd = Path.Combine(this.dir, "patch.vcd");
        // Both packages go through the same extraction with the same arguments, so the patch
        // matches the single-file form that ArchiveUpdater builds from the old zip.
        ZipHelper.ExtractZipEntries(oldZip, oldBin, 15, 40, _ => { });
        ZipHelper.ExtractZipEntries(newZip, newBin, 15, 40, _ => { });
        // The -e option encodes, -f overwrites patch.vcd, and -S none turns off secondary
        // compression so the marker stays readable in the patch. The -s option names the source
        // file.
        var info = new ProcessStartInfo("xdelta3", $"-e -f -S none -s \"{oldBin}\" \"{newBin}\" \"{vcd}\"")
        {
            UseShellExecute = false
        };
        using (var process = Process.Start(info))
        {
            // A hung xdelta3 is killed after 30 seconds, so the test fails instead of blocking.
            if (!process.WaitForExit(30000))
            {
                process.Kill();
                Assert.Fail("xdelta3 timed out");
            }

            Assert.Equal(0, process.ExitCode);
        }

        return File.ReadAllBytes(vcd);
    }

    private string Bundle(byte[] delta)
    {
        var path = Path.Combine(this.dir, "assets.zip");
        // Deleting first ensures ZipFile writes a new archive rather than leaving an older
        // assets.zip in place.
        File.Delete(path);
        using (var zip = new ZipFile())
        {
            zip.AddEntry("patch.vcd", delta);
            zip.Save(path);
        }

        return path;
    }

    private static Dictionary<string, byte[]> Entries(string zipPath)
    {
        using (var zip = ZipFile.Read(zipPath))
        {
            return zip.Entries.ToDictionary(e => e.FileName, e =>
            {
                var data = new MemoryStream();
                // A directory entry maps to an empty array, so it still counts in the comparison
                // of names.
                if (!e.IsDirectory)
                {
                    e.Extract(data);
                }

                return data.ToArray();
            });
        }
    }

    private static int IndexOf(byte[] data, byte[] part)
    {
        for (var i = 0; i + part.Length <= data.Length; i++)
        {
            // This is a linear scan; it throws if the marker is missing, for example when the
            // patch stored it in compressed form.
            if (data.Skip(i).Take(part.Length).SequenceEqual(part))
            {
                return i;
            }
        }

        throw new InvalidOperationException("marker not found in the patch");
    }
}
