using System;
using System.Collections.Generic;
using MSFileReaderLib;

namespace SpectrumMerger
{
    /// <summary>
    /// One spectrum read from an input file.
    /// </summary>
    public class Spectrum
    {
        public int scanNumber;
        public string filter = "";
        public double precursorMz;
        public int charge;

        /// <summary>
        /// The peaks, each {m/z, intensity}.
        /// </summary>
        public List<double[]> peaks = new List<double[]>();
    }

    /// <summary>
    /// Reads the spectra of an input file.
    /// </summary>
    public interface FileInputInterface
    {
        List<Spectrum> readSpectra(string fileName);
    }

    /// <summary>
    /// Reads Thermo RAW files through the MSFileReader library.
    /// </summary>
    public class RAWFileInput : FileInputInterface
    {
        private IXRawfile5 msFileReader = new MSFileReader_XRawfile();

        /// <summary>
        /// Reads every scan of a RAW file; a file that cannot be read throws a MergerException.
        /// </summary>
        public List<Spectrum> readSpectra(string fileName)
        {
            List<Spectrum> spectra = new List<Spectrum>();
            try
            {
                msFileReader.Open(fileName);
                msFileReader.SetCurrentController(0, 1);
                int first = 0, last = 0;
                msFileReader.GetFirstSpectrumNumber(ref first);
                msFileReader.GetLastSpectrumNumber(ref last);
                for (int scan = first; scan <= last; scan++)
                {
                    Spectrum spectrum = new Spectrum { scanNumber = scan };
                    msFileReader.GetFilterForScanNum(scan, ref spectrum.filter);
                    msFileReader.GetPrecursorMassForScanNum(scan, 2, ref spectrum.precursorMz);
                    object charge = 0, massList = null, peakFlags = null;
                    msFileReader.GetTrailerExtraValueForScanNum(scan, "Charge State:", ref charge);
                    spectrum.charge = Convert.ToInt32(charge);
                    int arraySize = 0;
                    double peakWidth = 0;
                    msFileReader.GetMassListFromScanNum(ref scan, "", 0, 0, 0, 0, ref peakWidth,
                        ref massList, ref peakFlags, ref arraySize);
                    double[,] masses = (double[,])massList;
                    for (int i = 0; i < arraySize; i++)
                        spectrum.peaks.Add(new[] { masses[0, i], masses[1, i] });
                    spectra.Add(spectrum);
                }
            }
            catch (Exception e)
            {
                throw new MergerException("Cannot read " + fileName + ": " + e.Message);
            }
            finally
            {
                msFileReader.Close();
            }
            return spectra;
        }
    }
}
