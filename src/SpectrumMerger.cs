/*
 * Reads every spectrum of one input file, splits the scans into id and quan spectra by the
 * activation in their scan filters, and copies quantitation peaks from a matching quan spectrum
 * into each id spectrum. It then writes an optional tab-separated reporter-ion table and an MGF
 * file next to the input. All settings sit in static fields that initialize sets and merge reads,
 * so initialize must run before merge, and every merge shares them. Progress goes to the callback,
 * if one is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SpectrumMerger
{
    /// <summary>
    /// Reports the task being performed and its percentage completion.
    /// </summary>
    public delegate void ProgressCallback(CurrentTask task, int percentage);

    public enum CurrentTask { NONE, MERGING, OUTPUTQUANFILES, OUTPUTFILES, FINISHED }

    public enum QuantitationMethod { NONE, ITRAQ4PLEX, ITRAQ8PLEX, TMT6PLEX }

    public enum InputFormat { RAW }

    public enum OutputFormat { MGF }

    /// <summary>
    /// Thrown when an input file cannot be merged.
    /// </summary>
    public class MergerException : Exception
    {
        public MergerException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Which scans are id or quan scans: the activation that the scan filter writes after '@'.
    /// </summary>
    public class SpectrumSettings
    {
        private string activation;

        public SpectrumSettings(string _activation)
        {
            activation = _activation;
        }

        /// <summary>
        /// Whether a scan with this filter is one of these spectra.
        /// </summary>
        public bool matches(string filter)
        {
            // The match is a case-sensitive substring test, so activation "hcd" matches a filter
            // holding "@hcd35.00". A filter containing both activations puts the scan in both
            // lists.
            return filter.Contains("@" + activation);
        }
    }

    /// <summary>
    /// Merges the quantitation peaks of quan spectra into the id spectra of the same precursors.
    /// </summary>
    public static class SpectrumMerger
    {
        /// <summary>
        /// These fields are shared by every merge call until initialize changes them.
        /// </summary>
        static QuantitationMethod quanMethod = QuantitationMethod.NONE;
        static double fromRangeLowerBound, fromRangeUpperBound, toRangeLowerBound, toRangeUpperBound;
        static double tolerance;
        static bool outputQuanFiles;
        static SpectrumSettings idSpectrumSettings, quanSpectrumSettings;
        static ProgressCallback progressCallback;

        /// <summary>
        /// Sets the settings for the following merges.
        /// </summary>
        public static void initialize(QuantitationMethod method, double fromLowerBound,
            double fromUpperBound, double toLowerBound, double toUpperBound, double searchTolerance,
            bool _outputQuanFiles, SpectrumSettings idSettings, SpectrumSettings quanSettings)
        {
            quanMethod = method;
            fromRangeLowerBound = fromLowerBound;
            fromRangeUpperBound = fromUpperBound;
            toRangeLowerBound = toLowerBound;
            toRangeUpperBound = toUpperBound;
            tolerance = searchTolerance;
            outputQuanFiles = _outputQuanFiles;
            idSpectrumSettings = idSettings;
            quanSpectrumSettings = quanSettings;
        }

        /// <summary>
        /// A setter for the field <see cref="progressCallback"/>.
        /// </summary>
        public static void setProgressCallback(ProgressCallback callback)
        {
            progressCallback = callback;
        }

        /// <summary>
        /// The reporter-ion masses of a quantitation method.
        /// </summary>
        static double[] getReporterIonMasses(QuantitationMethod method)
        {
            switch (method)
            {
                case QuantitationMethod.ITRAQ4PLEX:
                    return new[] { 114.1112, 115.1083, 116.1116, 117.1150 };
                case QuantitationMethod.ITRAQ8PLEX:
                    return new[] { 113.1078, 114.1112, 115.1083, 116.1116, 117.1150, 118.1120, 119.1153, 121.1220 };
                case QuantitationMethod.TMT6PLEX:
                    return new[] { 126.1277, 127.1248, 128.1344, 129.1315, 130.1411, 131.1382 };
                default:
                    // NONE gives an empty array, so the quan table has only its Scan column.
                    return new double[0];
            }
        }

        static void report(CurrentTask task, int percentage)
        {
            if (progressCallback != null)
                progressCallback(task, percentage);
        }

        /// <summary>
        /// Opens an output file; a file that cannot be written throws a MergerException.
        /// </summary>
        static StreamWriter createWriter(string path)
        {
            try
            {
                return new StreamWriter(path);
            }
            catch (Exception e)
            {
                throw new MergerException("Cannot write " + path + ": " + e.Message);
            }
        }

        /// <summary>
        /// Merges the spectra of one input file and writes them beside it.
        /// </summary>
        public static void merge(string fileName, InputFormat inputFormat, OutputFormat outputFormat)
        {
            // RAW is the only input format.
            FileInputInterface input = new RAWFileInput();
            // An unreadable file throws a MergerException here, before any output file is created.
            List<Spectrum> spectra = input.readSpectra(fileName);
            List<Spectrum> idSpectra = spectra.FindAll(s => idSpectrumSettings.matches(s.filter));
            List<Spectrum> quanSpectra = spectra.FindAll(s => quanSpectrumSettings.matches(s.filter));
            List<Spectrum> merged = new List<Spectrum>();
            for (int i = 0; i < idSpectra.Count; i++)
            {
                // Integer division keeps the percentage in 0..99 during the loop; with 3 id
                // spectra it reports 0, 33 and 66. An empty list skips the loop, so this never
                // divides by zero.
                report(CurrentTask.MERGING, 100 * i / idSpectra.Count);
                Spectrum id = idSpectra[i];
                // The partner is the quan spectrum, within tolerance of the precursor m/z, that is
                // nearest in scan number. OrderBy is stable, so on a tie the earlier quan scan
                // wins: for id scan 10 with candidates 8 and 12, scan 8 is chosen. One quan
                // spectrum can serve several id spectra.
                Spectrum partner = quanSpectra
                    .Where(q => Math.Abs(q.precursorMz - id.precursorMz) <= tolerance)
                    .OrderBy(q => Math.Abs(q.scanNumber - id.scanNumber)).FirstOrDefault();
                // An id spectrum without a partner keeps its peaks and stays out of merged, but it
                // is still written to the MGF file.
                if (partner == null)
                    continue;
                // Id peaks inside the inclusive "to" range are dropped and partner peaks inside
                // the inclusive "from" range are added, then all are sorted by m/z. This replaces
                // the peak list on the same object held in idSpectra, so the MGF loop writes the
                // merged peaks.
                id.peaks = id.peaks.Where(p => p[0] < toRangeLowerBound || p[0] > toRangeUpperBound)
                    .Concat(partner.peaks.Where(p => p[0] >= fromRangeLowerBound && p[0] <= fromRangeUpperBound))
                    .OrderBy(p => p[0]).ToList();
                merged.Add(id);
            }

            if (outputQuanFiles)
            {
                double[] masses = getReporterIonMasses(quanMethod);
                // Removing the extension and appending a suffix turns "run.raw" into
                // "run_quan.txt" in the same directory.
                using (StreamWriter writer = createWriter(Path.ChangeExtension(fileName, null) + "_quan.txt"))
                {
                    writer.WriteLine("Scan" + string.Concat(masses.Select(m => "\t" + m.ToString("F4", CultureInfo.InvariantCulture))));
                    for (int i = 0; i < merged.Count; i++)
                    {
                        report(CurrentTask.OUTPUTQUANFILES, 100 * i / merged.Count);
                        // Each cell holds the highest intensity among peaks within tolerance of
                        // that reporter mass, or 0 if there are none. This is the same tolerance
                        // used for precursor matching.
                        writer.WriteLine(merged[i].scanNumber + string.Concat(masses.Select(m => "\t" + merged[i].peaks
                            .Where(p => Math.Abs(p[0] - m) <= tolerance).Select(p => p[1]).DefaultIfEmpty(0).Max()
                            .ToString(CultureInfo.InvariantCulture))));
                    }
                }
            }

            // MGF is the only output format.
            using (StreamWriter writer = createWriter(Path.ChangeExtension(fileName, ".mgf")))
            {
                // Every id spectrum is written here, merged or not.
                for (int i = 0; i < idSpectra.Count; i++)
                {
                    report(CurrentTask.OUTPUTFILES, 100 * i / idSpectra.Count);
                    Spectrum id = idSpectra[i];
                    writer.WriteLine("BEGIN IONS");
                    writer.WriteLine("TITLE=" + Path.GetFileName(fileName) + " scan " + id.scanNumber);
                    // Invariant formatting keeps a '.' decimal point whatever the machine's
                    // culture is.
                    writer.WriteLine(FormattableString.Invariant($"PEPMASS={id.precursorMz}"));
                    // A charge of 0 or less, such as a scan with no charge state, leaves out the
                    // CHARGE line.
                    if (id.charge > 0)
                        writer.WriteLine("CHARGE=" + id.charge + "+");
                    foreach (double[] peak in id.peaks)
                        writer.WriteLine(FormattableString.Invariant($"{peak[0]} {peak[1]}"));
                    writer.WriteLine("END IONS");
                }
            }
            // FINISHED is reported only when merge completes; any exception skips it.
            report(CurrentTask.FINISHED, 100);
        }
    }
}
