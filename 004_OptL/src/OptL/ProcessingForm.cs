/*
 * Loads a set of zipped bulletin archives on a BackgroundWorker while showing progress and an
 * abort button. Start stores the currencies and file names and launches the worker. DoWork builds
 * one DBParser per file, and RunWorkerCompleted turns the outcome into the form's DialogResult,
 * filling Result only on success.
 */
namespace OptL
{
    using CMEDB;
    using ICSharpCode.SharpZipLib.Zip;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    public class ProcessingForm : Form
    {
        /// <summary>
        /// Stays null unless the run finishes without a cancel or an error.
        /// </summary>
        public List<DBParser> Result = null;
        private IContainer components = null;
        private IEnumerable<CurrencyInfo> cis;
        private Button AbortButton;
        private BackgroundWorker backgroundWorker1;
        private ProgressBar progressBar1;
        private Label StatusLabel;

        public ProcessingForm()
        {
            this.InitializeComponent();
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            var r = new List<DBParser>();
           
            // Progress after each file is count / fileNames.Length * 100, truncated: with 3 files
            // it reports 33, 66 and 100.
            float count = 0;
            foreach (string fileName in fileNames)
            {
                count++;
                r.Add(LoadDB(fileName, cis));

                // Cancellation is checked only between files, so the current file is finished
                // first and the partial list is then discarded.
                if (backgroundWorker1.CancellationPending)
                {
                    r = null;
                    e.Cancel = true;
                    break;
                }
                backgroundWorker1.ReportProgress((int)(count / fileNames.Length * 100));
            }
            e.Result = r;
        }

        private DBParser LoadDB(string fileName,  IEnumerable<CurrencyInfo> cis)
        {
            DBParser result = new DBParser();
            result.Path = Path.GetDirectoryName(fileName);
            result.FileName = Path.GetFileNameWithoutExtension(fileName);
            CMEDBParser p = new CMEDBParser();
            using (FileStream fstream = File.OpenRead(fileName))
            using (ZipInputStream zistream = new ZipInputStream(fstream))
            {
                ZipEntry entry = null;
                while ((entry = (ZipEntry)zistream.GetNextEntry()) != null)
                {
                    // Entries are matched on their file name without folders; folder entries give
                    // an empty name and are skipped.
                    var name = Path.GetFileName(entry.Name);
                    if (string.IsNullOrEmpty(name)) continue;
                    if (!name.StartsWith("Section")) continue;
                    // The two characters after "Section" are the section number, so "Section07..."
                    // gives 7; the archive year is read from characters 18 to 21 of the archive's
                    // file name.
                    int section = int.Parse(name.Substring("Section".Length, 2));
                    int dbYear = int.Parse(Path.GetFileName(fileName).Substring(18, 4));

                    // An entry is parsed when its section is the call or put section of any
                    // currency, or that currency's future section for archives from 2012 on; all
                    // parsed entries add to the same result.
                    bool analyzablePart = false;
                    foreach (var ci in cis)
                        if (ci.CallSection == section || ci.PutSection == section || 
                            (dbYear >= 2012 && ci.FutSection == section))
                            
                        {
                            analyzablePart = true;
                            break;
                        }
                    if (analyzablePart)
                        p.Parse(zistream, result);
                }
            }
            return result;
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.progressBar1.Value = e.ProgressPercentage;
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancellation is tested first because e.Result throws for a cancelled run; an
            // exception from DoWork arrives here as e.Error and is shown before the form closes
            // with Abort.
            if (e.Cancelled)
                this.DialogResult = DialogResult.Cancel;
            else if (e.Error != null)
            {
                MessageBox.Show(this, e.Error.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.DialogResult = DialogResult.Abort;
            }
            else
            {
                this.DialogResult = DialogResult.OK;
                this.Result = (List<DBParser>)e.Result;
            }
        }

        private string[] _fileNames;
        public string[] fileNames
        {
            get { return _fileNames; }
            set { _fileNames = value; }
        }

        internal void Start(string[] fileNames, IEnumerable<CurrencyInfo> cis)
        {
            this.cis = cis;
            this.fileNames = fileNames;
            this.backgroundWorker1.RunWorkerAsync();
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            // Only requests cancellation; DoWork notices it after the file in progress is done.
            this.backgroundWorker1.CancelAsync();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }



        private void InitializeComponent()
        {
            this.AbortButton = new System.Windows.Forms.Button();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // AbortButton
            // 
            this.AbortButton.Location = new System.Drawing.Point(131, 74);
            this.AbortButton.Name = "AbortButton";
            this.AbortButton.Size = new System.Drawing.Size(75, 23);
            this.AbortButton.TabIndex = 0;
            this.AbortButton.Text = "Прервать";
            this.AbortButton.UseVisualStyleBackColor = true;
            this.AbortButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.WorkerSupportsCancellation = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 30);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(313, 23);
            this.progressBar1.TabIndex = 1;
            // 
            // StatusLabel
            // 
            this.StatusLabel.Location = new System.Drawing.Point(12, 4);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(313, 23);
            this.StatusLabel.TabIndex = 2;
            this.StatusLabel.Text = "Идёт обработка бюллетеней";
            this.StatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ProcessingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(337, 109);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.StatusLabel);
            this.Controls.Add(this.AbortButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "ProcessingForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Расчёт классических опционных уровней";
            this.ResumeLayout(false);

        }
    }
}
