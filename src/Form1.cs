/*
 * Collects the input RAW files and merge settings from the user, copies them into the static
 * setters of SpectrumMergerExecutable, and starts SpectrumMergerExecutable.merge on a new thread.
 * Files must be chosen first: chooseFiles stores the list and is the only code here that enables
 * the Merge button, and startMerge pushes every setting before the thread starts. The Merge button
 * disables itself on click and the files button follows it, so neither can be used until something
 * enables Merge again. The getters hand out the progress bar, both labels and the Merge button to
 * code that holds the form.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace SpectrumMerger
{
    /// <summary>
    /// The main window: the input files, the merge settings, the Merge button and the progress.
    /// </summary>
    public class Form1 : Form
    {
        private Label filesLabel = new Label { Text = "No files chosen", AutoSize = true };
        /// <summary>
        /// Items are the enum's names, so startMerge can turn the selected text back into a
        /// QuantitationMethod with Enum.Parse.
        /// </summary>
        private ComboBox methodBox = comboBox(Enum.GetNames(typeof(QuantitationMethod)));
        /// <summary>
        /// The m/z boxes default to 112 to 132 in whole numbers; the tolerance box defaults to 0.20
        /// with two decimals.
        /// </summary>
        private NumericUpDown fromLowerBox = numericBox(112, 0), fromUpperBox = numericBox(132, 0),
            toLowerBox = numericBox(112, 0), toUpperBox = numericBox(132, 0),
            toleranceBox = numericBox(0.20M, 2);
        /// <summary>
        /// The activations that the scan filter writes after '@'.
        /// </summary>
        private static readonly string[] activations = { "cid", "hcd", "etd", "pqd" };
        private ComboBox idBox = comboBox(activations), quanBox = comboBox(activations);
        private CheckBox quanFilesBox = new CheckBox { Text = "Output quan files", AutoSize = true };
        private Button mergeButton = new Button { Text = "Merge", Enabled = false };
        private ProgressBar progressBar = new ProgressBar();
        private Label currentStepLabel = new Label { AutoSize = true }, fileCounterLabel = new Label { AutoSize = true };

        public Form1()
        {
            Text = "SpectrumMerger";
            AutoSize = true;
            // Quan defaults to hcd (index 1) while id keeps cid (index 0), which comboBox
            // selected.
            quanBox.SelectedIndex = 1;
            Button filesButton = new Button { Text = "RAW files...", AutoSize = true };
            filesButton.Click += chooseFiles;
            mergeButton.Click += startMerge;
            // No other files are chosen while a merge runs: the files button follows the merge button.
            mergeButton.EnabledChanged += (s, e) => filesButton.Enabled = mergeButton.Enabled;
            // Two columns are filled row by row, so each label lands to the left of the control
            // that follows it in the AddRange list.
            TableLayoutPanel panel = new TableLayoutPanel { ColumnCount = 2, AutoSize = true };
            panel.Controls.AddRange(new Control[] { filesButton, filesLabel,
                new Label { Text = "Quan method" }, methodBox,
                new Label { Text = "From m/z" }, fromLowerBox, new Label { Text = "to" }, fromUpperBox,
                new Label { Text = "Into m/z" }, toLowerBox, new Label { Text = "to" }, toUpperBox,
                new Label { Text = "Search tolerance" }, toleranceBox,
                new Label { Text = "Id activation" }, idBox, new Label { Text = "Quan activation" }, quanBox,
                quanFilesBox, mergeButton, progressBar, currentStepLabel, fileCounterLabel });
            Controls.Add(panel);
        }

        static ComboBox comboBox(params string[] items)
        {
            ComboBox box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            box.Items.AddRange(items);
            box.SelectedIndex = 0;
            return box;
        }

        /// <summary>
        /// Maximum is set before Value in the initializer; with the default maximum of 100, a Value
        /// of 112 or 132 would throw.
        /// </summary>
        static NumericUpDown numericBox(decimal value, int decimalPlaces)
        {
            return new NumericUpDown { Maximum = 10000, DecimalPlaces = decimalPlaces,
                Increment = decimalPlaces == 0 ? 1 : 0.01M, Value = value };
        }

        void chooseFiles(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog { Multiselect = true, Filter = "RAW files|*.raw|All files|*.*" };
            // On cancel, the earlier file list and the button states stay as they were.
            if (dialog.ShowDialog() != DialogResult.OK)
                return;
            SpectrumMergerExecutable.setRAWFiles(dialog.FileNames);
            filesLabel.Text = dialog.FileNames.Length + " file(s) chosen";
            mergeButton.Enabled = true;
        }

        void startMerge(object sender, EventArgs e)
        {
            mergeButton.Enabled = false;
            SpectrumMergerExecutable.setQuanSettings((double)fromLowerBox.Value, (double)fromUpperBox.Value,
                (double)toLowerBox.Value, (double)toUpperBox.Value,
                (QuantitationMethod)Enum.Parse(typeof(QuantitationMethod), methodBox.Text));
            SpectrumMergerExecutable.setSearchTolerance((double)toleranceBox.Value);
            SpectrumMergerExecutable.setSpectrumSettings(new SpectrumSettings(idBox.Text), new SpectrumSettings(quanBox.Text));
            SpectrumMergerExecutable.setOuputQuanFiles(quanFilesBox.Checked);
            // The Merge button stays disabled here; the thread starts only after every setting has
            // been pushed.
            new Thread(SpectrumMergerExecutable.merge).Start();
        }

        public ProgressBar getProgressBar()
        {
            return progressBar;
        }

        public Label getCurrentStepLabel()
        {
            return currentStepLabel;
        }

        public Label getFileCounterLabel()
        {
            return fileCounterLabel;
        }

        public Button getMergeButton()
        {
            return mergeButton;
        }
    }
}
