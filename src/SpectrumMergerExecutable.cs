using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using MSFileReaderLib;


namespace SpectrumMerger
{
    /// <summary>
    /// This class manages the IO for the SpectrumMerger library.
    /// </summary>
    public class SpectrumMergerExecutable
    {

        /// <summary>
        /// Declared but never assigned in this class, so it stays null here.
        /// </summary>
        static FileInputInterface fileInputHandler = null;

        /// <summary>
        /// A pointer to the application form.
        /// </summary>
        private static Form1 form = null;

        // A pointer to the Thermo FileReader.
        private static IXRawfile5 msFileReader =
          new MSFileReader_XRawfile();

        // A pointer to the list of reporter ion masses.
        private static List<double> reporterIonMasses = null;

        /// <summary>
        /// The lower bound of the "from" range for quantitation.
        /// </summary>
        private static double fromRangeLowerBound = -1;

        /// <summary>
        /// The upper bound of the "from" range for quantitation.
        /// </summary>
        private static double fromRangeUpperBound = -1;

        /// <summary>
        /// The lower bound of the "to" range for quantitation.
        /// </summary>
        private static double toRangeLowerBound = -1;

        /// <summary>
        /// The upper bound of the "to" range for quantitation.
        /// </summary>
        private static double toRangeUpperBound = -1;

        /// <summary>
        /// An array containing the names of the input files.
        /// </summary>
        private static string[] RAWFiles = null;

        /// <summary>
        /// A pointer to the object containing the spectrum settings for identification information.
        /// </summary>
        private static SpectrumSettings idSpectrumSettings = null;

        /// <summary>
        /// A pointer to the object containing the spectrum settings for quantitation information.
        /// </summary>
        private static SpectrumSettings quanSpectrumSettings = null;

        /// <summary>
        /// The initial search tolerance, which can be overriden.
        /// </summary>
        static double tolerance = 0.20;

        /// <summary>
        /// A setter for the quantitation settings.
        /// </summary>
        /// <param name="fromLowerBound">The lower bound of the "from" range.</param>
        /// <param name="fromUpperBound">The upper bound of the "from" range.</param>
        /// <param name="toLowerBound">The lower bound of the "to" range.</param>
        /// <param name="toUpperBound">The upper bound of the "to" range.</param>
        /// <param name="method">The quantitation method.</param>
        public static void setQuanSettings(double fromLowerBound, 
          double fromUpperBound, double toLowerBound, double toUpperBound, QuantitationMethod method)
        {
            fromRangeLowerBound = fromLowerBound;
            fromRangeUpperBound = fromUpperBound;
            toRangeLowerBound = toLowerBound;
            toRangeUpperBound = toUpperBound;
            // quanMethod is also set here, and merge passes it to SpectrumMerger.initialize along
            // with the four bounds; until this is called, all bounds stay at -1 and the method
            // stays NONE.
            quanMethod = method;
        }

        /// <summary>
        /// A getter for the field <see cref="fromRangeLowerBound"/>.
        /// </summary>
        /// <returns><see cref="fromRangeLowerBound"/></returns>
        public static double getFromRangeLowerBound()
        {
            return fromRangeLowerBound;
        }

        /// <summary>
        /// A getter for the field <see cref="fromRangeUpperBound"/>.
        /// </summary>
        /// <returns><see cref="fromRangeUpperBound"/></returns>
        public static double getFromRangeUpperBound()
        {
            return fromRangeUpperBound;
        }

        /// <summary>
        /// A getter for the field <see cref="toRangeLowerBound"/>.
        /// </summary>
        /// <returns><see cref="toRangeLowerBound"/></returns>
        public static double getToRangeLowerBound()
        {
            return toRangeLowerBound;
        }

        /// <summary>
        /// A getter for the field <see cref="toRangeUpperBound"/>.
        /// </summary>
        /// <returns><see cref="toRangeUpperBound"/></returns>
        public static double getToRangeUpperBound()
        {
            return toRangeUpperBound;
        }

        /// <summary>
        /// A getter for the field <see cref="reporterIonMasses"/>.
        /// </summary>
        /// <returns><see cref="reporterIonMasses"/></returns>
        public static List<double> getReporterIonMasses()
        {
            // Returns the shared list itself, not a copy; it is null unless assigned elsewhere,
            // since this class never sets it.
            return reporterIonMasses;
        }

        /// <summary>
        /// A setter for the field <see cref="RAWFiles"/>.
        /// </summary>
        /// <param name="_RAWFiles">The value to set <see cref="RAWFiles"/> to.</param>
        public static void setRAWFiles(string[] _RAWFiles)
        {
            RAWFiles = _RAWFiles;
        }

        /// <summary>
        /// Unused: the search tolerance is held in <see cref="tolerance"/>, which merge passes to
        /// SpectrumMerger.initialize.
        /// </summary>
        static double searchTolerance = -1;

        /// <summary>
        /// A setter for the field <see cref="tolerance"/>.
        /// </summary>
        /// <param name="_searchTolerance">The value to set <see cref="tolerance"/> to.</param>
        public static void setSearchTolerance(double _searchTolerance)
        {
            tolerance = _searchTolerance;
        }

        /// <summary>
        /// A getter for the field <see cref="tolerance"/>.
        /// </summary>
        /// <returns><see cref="tolerance"/></returns>
        public static double getSearchTolerance()
        {
            return tolerance;
        }
        
        /// <summary>
        /// A setter for the field <see cref="idSpectrumSettings"/>, and for the field
        /// <see cref="quanSpectrumSettings"/>.
        /// </summary>
        /// <param name="_idSpectrumSettings">The value to set <see cref="idSpectrumSettings"/> to.</param>
        /// <param name="_quanSpectrumSettings">The value to set
        /// <see cref="quanSpectrumSettings"/> to.</param>
        public static void setSpectrumSettings(SpectrumSettings _idSpectrumSettings, 
            SpectrumSettings _quanSpectrumSettings)
        {
            // Both settings objects are stored by reference and handed to
            // SpectrumMerger.initialize at the start of each merge, so they must be set before
            // merge runs.
            idSpectrumSettings = _idSpectrumSettings;
            quanSpectrumSettings = _quanSpectrumSettings;
        }

        /// <summary>
        /// Whether quantitation files are to be output.
        /// </summary>
        static bool outputQuanFiles = false;

        /// <summary>
        /// A setter for the field <see cref="outputQuanFiles"/>.
        /// </summary>
        /// <param name="_outputQuanFiles">The value to set <see cref="outputQuanFiles"/> to.</param>
        public static void setOuputQuanFiles(bool _outputQuanFiles)
        {
            outputQuanFiles = _outputQuanFiles;
        }

        /// <summary>
        /// A getter for the field <see cref="outputQuanFiles"/>.
        /// </summary>
        /// <returns><see cref="outputQuanFiles"/></returns>
        public static bool isOutputQuanFiles()
        {
            return outputQuanFiles;
        }

        /// <summary>
        /// The task currently being performed by the merger.
        /// </summary>
        static CurrentTask currentTask = CurrentTask.NONE;

        
        /// <summary>
        /// The quantitation method to be used when merging.
        /// </summary>
        static QuantitationMethod quanMethod = QuantitationMethod.NONE;

        /// <summary>
        /// Call <see cref="SpectrumMerger.merge(string, InputFormat, OutputFormat)"/>
        /// on each input file. If a MergerException is thrown, its message
        /// is shown to the user and merging continues with the next file.
        /// </summary>
        public static void merge()
        {
            // Initialise the SpectrumMerger.
            SpectrumMerger.initialize(quanMethod, fromRangeLowerBound, fromRangeUpperBound,
                toRangeLowerBound, toRangeUpperBound, tolerance, outputQuanFiles, idSpectrumSettings, quanSpectrumSettings);

            // Set the callback function for updating the various GUI controls.
            SpectrumMerger.setProgressCallback(new ProgressCallback(UpdateControls));

            // RAWFiles must be set through setRAWFiles before merge is called, or this throws on null.
            // Iterate through the list of input files.
            for (int i = 0; i < RAWFiles.Length; i++)
            {
                // Update the label in the GUI for which file we are currently on.
                updateFileCounterLabel("File: " + (i + 1) + "/" + RAWFiles.Length);

                try
                {                    
                    SpectrumMerger.merge(RAWFiles[i], InputFormat.RAW, OutputFormat.MGF);
                }
                catch (MergerException e)
                {
                    // After a MergerException this call shows the message and clears the step
                    // label. Exceptions of any other type are not caught here and end the whole loop.
                    finishCurrentMergingJob(e.Message);
                }
            }

            // This runs once all files are merged, so the merge button is re-enabled and the
            // progress bar reset to zero only then.
            finishCurrentMergingJob(null);

            // Finished merging, so clear the file counter label.
            updateFileCounterLabel(null);
        }


        /// <summary>
        /// A setter for the field <see cref="form"/>.
        /// </summary>
        /// <param name="_form">The value to set <see cref="form"/> to.</param>
        public static void setForm(Form1 _form)
        {
            // Must be called before merging starts, because every GUI update method dereferences
            // form without a null check.
            form = _form;
        }

        /// <summary>
        /// This method is the callback function from the main library, which is called to update
        /// the GUI controls. It collects all the information it needs to relay to the GUI.
        /// </summary>
        /// <param name="task">The current task being performed.</param>
        /// <param name="percentage">The percentage completion of the current task.</param>
        public static void UpdateControls(CurrentTask task, int percentage)
        {
            // If there has been a change of task, then update the label.
            if (currentTask != task)
            {
                // Storing the task first means the label text changes only when the task changes,
                // while the progress bar below is updated on every callback.
                currentTask = task;
                // Tasks with no case here, such as NONE, leave the label text unchanged but are
                // still recorded as the current task.
                switch (task)
                {
                    case CurrentTask.MERGING:
                        updateCurrentStepLabel("Merging quan information into id spectra...");
                        break;
                    // The OUTPUTQUANFILES task shows a "finished merging" message rather than
                    // naming quan-file output.
                    case CurrentTask.OUTPUTQUANFILES:
                        updateCurrentStepLabel("Finished merging of input spectra!");
                        break;
                    case CurrentTask.OUTPUTFILES:
                        updateCurrentStepLabel("Writing merged spectra to output file...");
                        break;
                    case CurrentTask.FINISHED:
                        updateCurrentStepLabel("Finished!");
                        break;
                }
            }
            updateProgressBar(percentage);
        }
        
        delegate void UpdateProgressBarCallback(int percentage);
        /// <summary>
        /// updateProgressBar(int percentage)
        /// Sets the value of the progress bar on the GUI during the merging process.
        /// </summary>
        /// <param name="percentage"></param>
        public static void updateProgressBar(int percentage)
        {
            // When called from a worker thread, this re-enters itself on the UI thread through
            // Invoke, which blocks until the bar is set, so progress updates stay in order with
            // the merge. The percentage must lie within the bar's Minimum and Maximum or setting
            // Value throws.
            if (form.getProgressBar().InvokeRequired)
            {
                UpdateProgressBarCallback d = new UpdateProgressBarCallback(updateProgressBar);
                // The delegate points back to this same method, so on the UI thread InvokeRequired
                // is false and the else branch runs.
                form.getProgressBar().Invoke(d, new object[] { percentage });
            }
            else
            {
                form.getProgressBar().Value = percentage;
            }
        }


        delegate void UpdateLabelCallback(string s);
        /// <summary>
        /// updateCurrentStepLabel(string s)
        /// Takes a string as an argument and then sets this string
        /// as the content of the label text in the GUI. 
        /// </summary>
        /// <param name="s"></param>
        public static void updateCurrentStepLabel(string s)
        {
            if (form.getCurrentStepLabel().InvokeRequired)
            {
                UpdateLabelCallback d = new UpdateLabelCallback(updateCurrentStepLabel);

                form.getCurrentStepLabel().Invoke(d, new object[] { s });
            }
            else
            {
                // A null string hides the label and a non-null string shows it, so callers pass
                // null to clear the step display.
                if (s != null)
                {
                    form.getCurrentStepLabel().Text = s;
                    form.getCurrentStepLabel().Show();
                }
                else
                {
                    form.getCurrentStepLabel().Text = "";
                    form.getCurrentStepLabel().Hide();
                }
            }
        }


        public static void updateFileCounterLabel(string s)
        {
            // The check and the Invoke use the current-step label rather than the file counter
            // label; this works only while both labels belong to the same form and UI thread.
            if (form.getCurrentStepLabel().InvokeRequired)
            {
                UpdateLabelCallback d = new UpdateLabelCallback(updateFileCounterLabel);

                form.getCurrentStepLabel().Invoke(d, new object[] { s });
            }
            else
            {
                // Null hides the file counter, which merge does once all files are processed.
                if (s != null)
                {
                    form.getFileCounterLabel().Text = s;
                    form.getFileCounterLabel().Show();
                }
                else
                {
                    form.getFileCounterLabel().Text = "";
                    form.getFileCounterLabel().Hide();
                }
            }
        }

        delegate void ReEnableMergeButtonCallback();

        public static void reEnableMergeButton()
        {
            // This also marshals through the current-step label, so it relies on the merge button
            // sharing that label's UI thread.
            if (form.getCurrentStepLabel().InvokeRequired)
            {
                ReEnableMergeButtonCallback d = new ReEnableMergeButtonCallback(reEnableMergeButton);
                form.getCurrentStepLabel().Invoke(d);
            }
            else
            {
                // Enabled is set back to true only here; this class never disables the button, so
                // it must be disabled elsewhere when a merge starts.
                form.getMergeButton().Enabled = true;
            }
        }

      
        public static void finishCurrentMergingJob(string errorMessage)
        {
            if (errorMessage != null)
            {
                // MessageBox.Show is modal and is called on the merging thread, so merging of the
                // next file waits until the user dismisses the dialog.
                MessageBox.Show(errorMessage, "Error", MessageBoxButtons.OK);

            }
            // The button is re-enabled only when the whole merge is finished.
            if (errorMessage == null)
            {
                reEnableMergeButton();
            }
            updateProgressBar(0);
            // The step label is hidden only on error, and the task cleared so that the next task
            // shows it again; on success it keeps the last task text, such as "Finished!".
            if (errorMessage != null)
            {
                updateCurrentStepLabel(null);
                currentTask = CurrentTask.NONE;
            }
        }

    } // End of class SpectrumMergerExecutable

} // End of namespace
