/*
 * xUnit tests that run whole merges and check the files written beside the input. setUpExample
 * fills SpectrumMergerExecutable's static settings and ties it to a fresh Form1; the other tests
 * call SpectrumMerger.initialize and merge directly. Each input sits in its own temp folder, so
 * the outputs of different tests never meet.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SpectrumMerger
{
    public class MergeTests
    {
        static string tempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Copies stubs/example.raw to a new folder and sets the executable to merge it.
        /// </summary>
        static string setUpExample(Form1 form)
        {
            // Copying into a temp folder keeps the outputs, which are written next to the input,
            // out of the build directory.
            string raw = Path.Combine(tempFolder(), "example.raw");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example.raw"), raw);
            SpectrumMergerExecutable.setForm(form);
            SpectrumMergerExecutable.setRAWFiles(new[] { raw });
            SpectrumMergerExecutable.setQuanSettings(112, 132, 112, 132, QuantitationMethod.ITRAQ4PLEX);
            SpectrumMergerExecutable.setSpectrumSettings(new SpectrumSettings("cid"), new SpectrumSettings("hcd"));
            SpectrumMergerExecutable.setSearchTolerance(0.20);
            SpectrumMergerExecutable.setOuputQuanFiles(false);
            return raw;
        }

        /// <summary>
        /// The MGF block of one scan.
        /// </summary>
        static string block(string raw, int scan)
        {
            // Splits the MGF text at END IONS and keeps the one block whose title line ends at
            // this scan number, so scan 2 does not match scan 20; Single throws on none or
            // several.
            return File.ReadAllText(Path.ChangeExtension(raw, ".mgf")).Split(new[] { "END IONS" }, 0)
                .Single(b => b.Contains("TITLE=example.raw scan " + scan + "\n"));
        }

        [Fact]
        public void mergeWritesMergedSpectraAndResetsTheWindow()
        {
            Form1 form = new Form1();
            string raw = setUpExample(form);
            // Called on the test thread, not through a new Thread as the window does, so the
            // output exists when it returns.
            SpectrumMergerExecutable.merge();
            string scan2 = block(raw, 2);
            Assert.Contains("PEPMASS=445.12\nCHARGE=2+\n114.1112 2100\n115.1083 1800\n116.1116 1500\n117.115 1200\n245.13 870\n402.21 1200\n", scan2.Replace("\r", ""));
            Assert.Contains("114.1112 900", block(raw, 4));
            Assert.Equal(0, form.getProgressBar().Value);
            Assert.Equal("Finished!", form.getCurrentStepLabel().Text);
            Assert.True(form.getMergeButton().Enabled);

            // With the tighter tolerance, scan 4 gets a different partner: its block loses the
            // 114.1112 peak and gains 126.55 220.
            SpectrumMergerExecutable.setSearchTolerance(0.05);
            SpectrumMergerExecutable.merge();
            Assert.Contains("126.55 220", block(raw, 4));
            Assert.DoesNotContain("114.1112", block(raw, 4));
        }

        [Fact]
        public void mergeWritesQuanFileOnlyWhenAsked()
        {
            string raw = setUpExample(new Form1()), quanFile = Path.ChangeExtension(raw, null) + "_quan.txt";
            SpectrumMergerExecutable.merge();
            Assert.False(File.Exists(quanFile));

            SpectrumMergerExecutable.setOuputQuanFiles(true);
            SpectrumMergerExecutable.merge();
            // One tab-separated row per id scan, under a header of reporter m/z values with four
            // decimals.
            Assert.Equal(new[] { "Scan\t114.1112\t115.1083\t116.1116\t117.1150", "2\t2100\t1800\t1500\t1200",
                "4\t900\t1100\t700\t600" }, File.ReadAllLines(quanFile));
        }

        [Fact]
        public void mergePairsTheQuanSpectrumNearestInScanNumberWithinTolerance()
        {
            string raw = Path.Combine(tempFolder(), "example.raw");
            // Id scan 3 (cid, 500.00) has three hcd candidates. Scan 2 at 600.00 is outside 0.20.
            // Scans 1 (500.00, two scans away) and 4 (500.15, one away) are inside. The expected
            // 114.1 4 peak shows scan 4 wins despite its larger m/z difference.
            File.WriteAllText(raw, "SCAN 1\nFILTER 500.00@hcd\nPRECURSOR 500.00\n114.1 1\nSCAN 2\nFILTER 600.00@hcd\n"
                + "PRECURSOR 600.00\n114.1 2\nSCAN 3\nFILTER 500.00@cid\nPRECURSOR 500.00\nSCAN 4\nFILTER 500.15@hcd\n"
                + "PRECURSOR 500.15\n114.1 4\n");
            SpectrumMerger.setProgressCallback(null);
            SpectrumMerger.initialize(QuantitationMethod.NONE, 112, 132, 112, 132, 0.20, false,
                new SpectrumSettings("cid"), new SpectrumSettings("hcd"));
            SpectrumMerger.merge(raw, InputFormat.RAW, OutputFormat.MGF);
            Assert.Contains("\n114.1 4\n", block(raw, 3).Replace("\r", ""));
        }

        [Fact]
        public void mergeThrowsMergerExceptionForFilesItCannotReadOrWrite()
        {
            // Three failures: a missing file, a text file that is not RAW, and a valid copy whose
            // .mgf output path is taken by a directory.
            string folder = tempFolder(), text = Path.Combine(folder, "notes.raw"), raw = Path.Combine(folder, "example.raw");
            File.WriteAllText(text, "not a RAW file\n");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example.raw"), raw);
            Directory.CreateDirectory(Path.ChangeExtension(raw, ".mgf"));
            SpectrumMerger.initialize(QuantitationMethod.NONE, 112, 132, 112, 132, 0.20, false,
                new SpectrumSettings("cid"), new SpectrumSettings("hcd"));
            // Each message must name the file, checked as its path without extension.
            foreach (string file in new[] { Path.Combine(folder, "missing.raw"), text, raw })
                Assert.Contains(Path.ChangeExtension(file, null), Assert.Throws<MergerException>(
                    () => SpectrumMerger.merge(file, InputFormat.RAW, OutputFormat.MGF)).Message);
        }
    }
}
