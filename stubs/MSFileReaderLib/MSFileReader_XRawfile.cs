// Stand-in for Thermo's MSFileReader COM library (Windows only, no COM here). It reads the text
// stand-in of a RAW file: "SCAN n" starts scan n, "FILTER text", "PRECURSOR mz" and "CHARGE z"
// describe it, every other line is a peak "mz intensity"; blank lines and "#" lines are skipped.
// Only the members that SpectrumMerger calls are here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MSFileReaderLib
{
    /// <summary>
    /// The RAW file reader's interface.
    /// </summary>
    public interface IXRawfile5
    {
        void Open(string szFileName);
        void Close();
        void SetCurrentController(int nControllerType, int nControllerNumber);
        void GetFirstSpectrumNumber(ref int pnFirstSpectrum);
        void GetLastSpectrumNumber(ref int pnLastSpectrum);
        void GetFilterForScanNum(int nScanNumber, ref string pbstrFilter);
        void GetPrecursorMassForScanNum(int nScanNumber, int nMSOrder, ref double pdPrecursorMass);
        void GetTrailerExtraValueForScanNum(int nScanNumber, string szLabel, ref object pvarValue);
        void GetMassListFromScanNum(ref int pnScanNumber, string bstrFilter, int nIntensityCutoffType,
            int nIntensityCutoffValue, int nMaxNumberOfPeaks, int bCentroidResult,
            ref double pdCentroidPeakWidth, ref object pvarMassList, ref object pvarPeakFlags,
            ref int pnArraySize);
    }

    /// <summary>
    /// Reads a text stand-in of a RAW file.
    /// </summary>
    public class MSFileReader_XRawfile : IXRawfile5
    {
        /// <summary>
        /// One scan of the open file.
        /// </summary>
        class Scan
        {
            public string filter = "";
            public double precursor;
            public int charge;
            public List<double[]> peaks = new List<double[]>();
        }

        /// <summary>
        /// The scans of the open file, scan n at index n - 1.
        /// </summary>
        List<Scan> scans = new List<Scan>();

        public void Open(string szFileName)
        {
            scans.Clear();
            foreach (string rawLine in File.ReadAllLines(szFileName))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                string[] parts = line.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts[0] == "SCAN" && int.Parse(parts[1]) == scans.Count + 1)
                    scans.Add(new Scan());
                else if (scans.Count == 0 || parts.Length != 2)
                    throw new IOException("not a RAW file");
                else if (parts[0] == "FILTER")
                    scans[scans.Count - 1].filter = parts[1];
                else if (parts[0] == "PRECURSOR")
                    scans[scans.Count - 1].precursor = parse(parts[1]);
                else if (parts[0] == "CHARGE")
                    scans[scans.Count - 1].charge = int.Parse(parts[1]);
                else
                    scans[scans.Count - 1].peaks.Add(new[] { parse(parts[0]), parse(parts[1]) });
            }
        }

        static double parse(string s)
        {
            return double.Parse(s, CultureInfo.InvariantCulture);
        }

        public void Close()
        {
            scans.Clear();
        }

        public void SetCurrentController(int nControllerType, int nControllerNumber)
        {
        }

        public void GetFirstSpectrumNumber(ref int pnFirstSpectrum)
        {
            pnFirstSpectrum = 1;
        }

        public void GetLastSpectrumNumber(ref int pnLastSpectrum)
        {
            pnLastSpectrum = scans.Count;
        }

        public void GetFilterForScanNum(int nScanNumber, ref string pbstrFilter)
        {
            pbstrFilter = scans[nScanNumber - 1].filter;
        }

        public void GetPrecursorMassForScanNum(int nScanNumber, int nMSOrder, ref double pdPrecursorMass)
        {
            pdPrecursorMass = scans[nScanNumber - 1].precursor;
        }

        public void GetTrailerExtraValueForScanNum(int nScanNumber, string szLabel, ref object pvarValue)
        {
            if (szLabel == "Charge State:")
                pvarValue = scans[nScanNumber - 1].charge;
        }

        public void GetMassListFromScanNum(ref int pnScanNumber, string bstrFilter, int nIntensityCutoffType,
            int nIntensityCutoffValue, int nMaxNumberOfPeaks, int bCentroidResult,
            ref double pdCentroidPeakWidth, ref object pvarMassList, ref object pvarPeakFlags,
            ref int pnArraySize)
        {
            List<double[]> peaks = scans[pnScanNumber - 1].peaks;
            double[,] massList = new double[2, peaks.Count];
            for (int i = 0; i < peaks.Count; i++)
            {
                massList[0, i] = peaks[i][0];
                massList[1, i] = peaks[i][1];
            }
            pvarMassList = massList;
            pnArraySize = peaks.Count;
        }
    }
}
