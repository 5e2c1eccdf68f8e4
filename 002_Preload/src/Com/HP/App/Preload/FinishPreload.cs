/*
 * Runs the last wizard step as soon as the form loads. It settles the destination folder, copies
 * every configured file whose language, OS and driver filters fit the user's choices, and for
 * self-extracting packages hands that folder to a native packaging call. The caller must set the
 * write-only properties, above all PreloadData, before the form is shown, because Load starts the
 * work at once and reads them. Start runs SetupInstallDirectory first, since both the copy and the
 * packaging read the _packageInstallPath it computes. Everything runs synchronously on the UI
 * thread, so the form stays busy until copying and packaging return.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Com.HP.App.HPAppTools;

namespace Com.HP.App.Preload
{
    public class FinishPreload : Form
    {
        private string _language;                       // User input
        private string _os;                             // User input
        private string _driver;                         // User input
        private string _packageInstallPathName;         // User input
        /// <summary>
        /// Derived by SetupInstallDirectory: either the temp subfolder or the user-entered path
        /// unchanged. Every destination path and the native packaging call are built from it.
        /// </summary>
        private string _packageInstallPath;             // This is the actual path
        private bool _selfExtractingEXE;
        private PreloadApp _previousForm;               
        private PreloadConfig _preloadConfig;
        /// <summary>
        /// Bar supplied by the caller through PreloadProgress; HandleCommonFiles reports progress
        /// here rather than on pbCopyingFiles, and skips reporting when it is null.
        /// </summary>
        private ProgressBar _preloadProgress;

        private Panel pnlTop;
        private Panel pnlTopRight;
        private Label lblTop;
        private PictureBox hpLogoPictureBox;
        private Panel pnlBottom;
        private Panel pnlBottomRight;
        private OOVButton btnFinish;
        private ProgressBar pbCopyingFiles;
        private Label lblStatus;
        private OOVButton btnBack;
        private Container components = null;

        public FinishPreload()
        {
            InitializeComponent();             
        }

        /// <summary>
        /// Native export from hpbsicfg; the arguments are passed by position, so their order must
        /// match the export's signature. The returned int is the only result it gives back.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("hpbsicfg",EntryPoint="PackageResources")]
        public extern static int
                PackageResources(string moduleName,
                string path,
                string driver,
                string printer,
                string port,
                string setup,
                string setupGUIDKey);

        private void FinishPreload_Load(object sender, EventArgs e)
        {
            // Load fires when the form is first shown, which is why the properties must already be
            // set at that point.
            Start();
        }

        public void Start()
        {
            // Disable buttons
            btnBack.Enabled = false;
            btnFinish.Enabled = false;
            try
            {
                // Must come first: HandleCommonFiles and PackageFiles both read the folder this step
                // sets.
                SetupInstallDirectory();
                HandleCommonFiles();
                PackageFiles();
            }
            finally
            {
                // Re-enable buttons
                btnBack.Enabled = true;
                btnFinish.Enabled = true;
            }

        }

        private void SetupInstallDirectory()
        {
            // If self extracting install folder is %TEMP%\HPPreload
            if (_selfExtractingEXE)
            {
                // Save path
                _packageInstallPath = System.IO.Path.GetTempPath();

                // See if we need to do any manipulation of the path
                if (!_packageInstallPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                {
                    _packageInstallPath += System.IO.Path.DirectorySeparatorChar;                
                }

                _packageInstallPath += "HPPreload" + System.IO.Path.DirectorySeparatorChar;

                // Create Directory
                if (!System.IO.Directory.Exists(_packageInstallPath))
                {
                    // CreateDirectory also creates any missing parent folders, and is skipped when
                    // the folder already exists.
                    System.IO.Directory.CreateDirectory(_packageInstallPath);
                }
            }
            // Else CD installer or network install
            else
            {
                // Save path
                _packageInstallPath = _packageInstallPathName;
                
                // Create Directory
                if (!System.IO.Directory.Exists(_packageInstallPath))
                {
                    System.IO.Directory.CreateDirectory(_packageInstallPath);
                }
            }
        }

        // CommonFiles are files that need to be copied over regardless of the
        // language, OS, and Driver choices on the Program Options screen
        private void HandleCommonFiles()
        {
            // Setup progress bar
            if (_preloadProgress != null)
            {
                // One step per entry in CopyFiles, including entries that are filtered out or
                // whose source is missing. With 5 files the bar starts at 1 and PerformStep caps
                // it at 5.
                _preloadProgress.Minimum = 1;
                _preloadProgress.Maximum = _preloadConfig.CopyFiles.Length;
                _preloadProgress.Value = 1;
                _preloadProgress.Step = 1;
            }
           
            // Loop through all common files
            foreach (Com.HP.App.Preload.File file in _preloadConfig.CopyFiles)
            {
                // Build the path with filename
                StringBuilder sourceName = new StringBuilder();
                // All three filters are applied, so a file is copied only when its language, OS
                // and driver each match or are unset or "all".
                if (InstallFile(file, true, true, true))  // Check lang, os, driver
                {
                    if (file.CDPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    {
                        sourceName.Append(file.CDPath).Append(file.Name);
                    }
                    else
                    {
                        // Joins CDPath and Name with exactly one separator; a relative CDPath
                        // resolves against the current working directory.
                        sourceName.Append(file.CDPath).Append(System.IO.Path.DirectorySeparatorChar).Append(file.Name);
                    }

                    // Make sure the source exists
                    if (System.IO.File.Exists(sourceName.ToString()))
                    {
                        // Build destination path
                        StringBuilder destName = new StringBuilder();
                        destName.Append(_packageInstallPath);
                        
                        // does the installpath need a "\", 1.  install inside a folder 2. install at root.
                        if (!file.InstallPath.StartsWith(System.IO.Path.DirectorySeparatorChar.ToString())) 
                        {
                            destName.Append(System.IO.Path.DirectorySeparatorChar);
                        }

                        destName.Append(file.InstallPath);

                        // Create the dir structure (if needed).
                        if (!System.IO.Directory.Exists(destName.ToString()))
                        {
                            System.IO.Directory.CreateDirectory(destName.ToString());
                        }

                        // Does installpath end with "\" like so: c:\temp\  (do not want to see     c:\temp\\fileName.xml) 
                        if (!destName.ToString().EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                        {
                            destName.Append(System.IO.Path.DirectorySeparatorChar);
                        }

                        // If we need to rename the file to an alternate installed name
                        if ((file.InstalledName != null) && (!file.InstalledName.Equals(String.Empty)))
                        {
                            destName.Append(file.InstalledName);
                        }
                        else
                        {
                            destName.Append(file.Name);
                        }

                        // Copy common file to the destination
                        System.IO.File.Copy(sourceName.ToString(), destName.ToString(), true);
                        System.IO.FileAttributes attributes =System.IO.File.GetAttributes(destName.ToString());

                        if ((attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                        {
                            // A default FileAttributes is zero, so the AND passes a value with no
                            // flags set, which removes ReadOnly from the copied file.
                            System.IO.FileAttributes normalAttribute = new System.IO.FileAttributes();
                            System.IO.File.SetAttributes(destName.ToString(), attributes & normalAttribute); 
                        }
                    }
                }

                // Increment Status Bar
                if (_preloadProgress != null)
                {
                    _preloadProgress.PerformStep();
                }
            }          
        }
                
        /// <summary>
        /// Each flag selects which filters apply; a filter passes when the file's value is null,
        /// exactly "all", or lists the user's choice. The seven branches cover every combination
        /// except all flags false, which leaves the result false.
        /// </summary>
        private bool InstallFile(File file, bool checkLang, bool checkOS, bool checkDriver)
        {
            bool installFile = false;

            // Lang, OS, Driver
            if (checkLang && checkOS && checkDriver)
            {
                // The null check comes first, so the matcher below is only called with a non-null
                // list and its Split cannot fail on null.
                if ((file.language == null) || (file.language.Equals("all")) || DoesFileMatchUserSelectedLanguage(file))
                {
                    if ((file.os == null) || (file.os.Equals("all")) || DoesFileMatchUserSelectedOS(file))
                    {
                        if ((file.driver == null) || (file.driver.Equals("all")) || DoesFileMatchUserSelectedDriver(file))
                        {
                            installFile = true;
                        }
                    }
                }
            }

            // Lang, OS
            if (checkLang && checkOS && !checkDriver)
            {
                if ((file.language == null) || (file.language.Equals("all")) || DoesFileMatchUserSelectedLanguage(file))
                {
                    if ((file.os == null) || (file.os.Equals("all")) || DoesFileMatchUserSelectedOS(file))
                    {
                        installFile = true;
                    }
                }
            }

            // Lang, Driver
            if (checkLang && !checkOS && checkDriver)
            {
                if ((file.language == null) || (file.language.Equals("all")) || DoesFileMatchUserSelectedLanguage(file))
                {
                    if ((file.driver == null) || (file.driver.Equals("all")) || DoesFileMatchUserSelectedDriver(file))
                    {
                        installFile = true;
                    }
                }
            }

            // OS, Driver
            if (!checkLang && checkOS && checkDriver)
            {
                if ((file.os == null) || (file.os.Equals("all")) || DoesFileMatchUserSelectedOS(file))
                {
                    if ((file.driver == null) || (file.driver.Equals("all")) || DoesFileMatchUserSelectedDriver(file))
                    {
                        installFile = true;
                    }
                }
            }

            // Lang
            if (checkLang && !checkOS && !checkDriver)
            {
                if ((file.language == null) || (file.language.Equals("all")) || DoesFileMatchUserSelectedLanguage(file))
                {
                    installFile = true;
                }                
            }

            // OS
            if (!checkLang && checkOS && !checkDriver)
            {
                if ((file.os == null) || (file.os.Equals("all")) || DoesFileMatchUserSelectedOS(file))
                {
                    installFile = true;
                }                
            }

            // Driver
            if (!checkLang && !checkOS && checkDriver)
            {
                if ((file.driver == null) || (file.driver.Equals("all")) || DoesFileMatchUserSelectedDriver(file))
                {
                    installFile = true;
                }
            }

            return installFile;
        }

        private bool DoesFileMatchUserSelectedLanguage(File file)
        {
            // Example: file.language "en, fr" with _language "fr" splits into "en" and " fr";
            // trimming makes " fr" equal "fr", so the method returns true. The comparison is
            // case-sensitive and ordinal.
            string[] langs = file.language.Split(',');
            if (langs != null)
            {
                if (langs.Length > 0)
                {
                    foreach (string lang in langs)
                    {
                        if (lang.Trim().Equals(_language))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private bool DoesFileMatchUserSelectedOS(File file)
        {
            // Same comma-list rule as the language match, compared against _os.
            string[] OSs = file.os.Split(',');
            if (OSs != null)
            {
                if (OSs.Length > 0)
                {
                    foreach (string singleOS in OSs)
                    {
                        if (singleOS.Trim().Equals(_os))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private bool DoesFileMatchUserSelectedDriver(File file)
        {
            // Get comma delimited driver string
            string[] drivers = file.driver.Split(',');
            if (drivers != null)
            {
                if (drivers.Length > 0)
                {
                    foreach (string driver in drivers)
                    {
                        if (driver.Trim().Equals(_driver))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        
        private void PackageFiles()
        {
            // Package resources if necessary
            if (_selfExtractingEXE)
            {
                // Only self-extracting builds reach this call; it passes the temp folder as the
                // path and the user-entered PackageInstallPathName as the setup argument,
                // alongside values taken from the config. A non-zero result means no package.
                if (PackageResources("hpbsicfg.dll",_packageInstallPath,_preloadConfig.BaseExtractPath,_driver,String.Empty,_packageInstallPathName,_preloadConfig.SetupGUIDKey) != 0)
                {
                    OOVMessageBox.Show("Enterprise Install", "Could not build the package " + _packageInstallPathName + ".",
                                       OOVMessageBoxButtons.Ok, OOVMessageBoxImageType.Error);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components is only created by designer-added components, so it may stay null and is
            // checked first.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FinishPreload));
            this.pnlTop = new Panel();
            this.pnlTopRight = new Panel();
            this.lblTop = new Label();
            this.hpLogoPictureBox = new PictureBox();
            this.pnlBottom = new Panel();
            this.pnlBottomRight = new Panel();
            this.btnBack = new OOVButton();
            this.btnFinish = new OOVButton();
            this.pbCopyingFiles = new ProgressBar();
            this.lblStatus = new Label();
            this.pnlTop.SuspendLayout();
            this.pnlTopRight.SuspendLayout();
            this.pnlBottom.SuspendLayout();
            this.pnlBottomRight.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTop
            // 
            this.pnlTop.Controls.Add(this.pnlTopRight);
            this.pnlTop.Controls.Add(this.hpLogoPictureBox);
            this.pnlTop.Dock = DockStyle.Top;
            this.pnlTop.Location = new Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new Size(448, 56);
            this.pnlTop.TabIndex = 11;
            // 
            // pnlTopRight
            // 
            this.pnlTopRight.BackColor = Color.FromArgb(0, 51, 102);
            this.pnlTopRight.Controls.Add(this.lblTop);
            this.pnlTopRight.Dock = DockStyle.Right;
            this.pnlTopRight.Font = new Font("Arial", 24F);
            this.pnlTopRight.ForeColor = Color.White;
            this.pnlTopRight.Location = new Point(64, 0);
            this.pnlTopRight.Name = "pnlTopRight";
            this.pnlTopRight.Size = new Size(384, 56);
            this.pnlTopRight.TabIndex = 2;
            // 
            // lblTop
            // 
            this.lblTop.Dock = DockStyle.Fill;
            this.lblTop.Location = new Point(0, 0);
            this.lblTop.Name = "lblTop";
            this.lblTop.Size = new Size(384, 56);
            this.lblTop.TabIndex = 3;
            this.lblTop.Text = "Enterprise Install";
            this.lblTop.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // hpLogoPictureBox
            // 
            this.hpLogoPictureBox.AccessibleRole = AccessibleRole.Graphic;
            this.hpLogoPictureBox.BackColor = Color.FromArgb(0, 51, 102);
            this.hpLogoPictureBox.Cursor = Cursors.Hand;
            this.hpLogoPictureBox.Dock = DockStyle.Fill;
            this.hpLogoPictureBox.Image = ((Image)(resources.GetObject("hpLogoPictureBox.Image")));
            this.hpLogoPictureBox.ImeMode = ImeMode.NoControl;
            this.hpLogoPictureBox.Location = new Point(0, 0);
            this.hpLogoPictureBox.Name = "hpLogoPictureBox";
            this.hpLogoPictureBox.Size = new Size(448, 56);
            this.hpLogoPictureBox.TabIndex = 1;
            this.hpLogoPictureBox.TabStop = false;
            // 
            // pnlBottom
            // 
            this.pnlBottom.Controls.Add(this.pnlBottomRight);
            this.pnlBottom.Dock = DockStyle.Bottom;
            this.pnlBottom.Location = new Point(0, 334);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new Size(448, 48);
            this.pnlBottom.TabIndex = 15;
            // 
            // pnlBottomRight
            // 
            this.pnlBottomRight.Controls.Add(this.btnBack);
            this.pnlBottomRight.Controls.Add(this.btnFinish);
            this.pnlBottomRight.Dock = DockStyle.Right;
            this.pnlBottomRight.Location = new Point(256, 0);
            this.pnlBottomRight.Name = "pnlBottomRight";
            this.pnlBottomRight.Size = new Size(192, 48);
            this.pnlBottomRight.TabIndex = 15;
            // 
            // btnBack
            // 
            this.btnBack.BackColor = Color.White;
            this.btnBack.Cursor = Cursors.Hand;
            this.btnBack.FlatStyle = FlatStyle.Flat;
            this.btnBack.Font = new Font("Arial", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnBack.ForeColor = Color.White;
            this.btnBack.Location = new Point(0, 16);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new Size(86, 21);
            this.btnBack.TabIndex = 18;
            this.btnBack.Text = "<< &Back";
            this.btnBack.Click += new EventHandler(this.btnBack_Click);
            // 
            // btnFinish
            // 
            this.btnFinish.BackColor = Color.White;
            this.btnFinish.Cursor = Cursors.Hand;
            this.btnFinish.DialogResult = DialogResult.OK;
            this.btnFinish.FlatStyle = FlatStyle.Flat;
            this.btnFinish.Font = new Font("Arial", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnFinish.ForeColor = Color.White;
            this.btnFinish.Location = new Point(96, 16);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new Size(86, 21);
            this.btnFinish.TabIndex = 17;
            this.btnFinish.Text = "&Finish";
            this.btnFinish.Click += new EventHandler(this.btnFinish_Click);
            // 
            // pbCopyingFiles
            // 
            this.pbCopyingFiles.Location = new Point(24, 104);
            this.pbCopyingFiles.Name = "pbCopyingFiles";
            this.pbCopyingFiles.Size = new Size(400, 23);
            this.pbCopyingFiles.TabIndex = 16;
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new Point(24, 88);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(100, 16);
            this.lblStatus.TabIndex = 17;
            this.lblStatus.Text = "Copying files...";
            // 
            // FinishPreload
            // 
            this.AutoScaleBaseSize = new Size(5, 13);
            this.BackColor = Color.White;
            this.ClientSize = new Size(448, 382);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.pbCopyingFiles);
            this.Controls.Add(this.pnlBottom);
            this.Controls.Add(this.pnlTop);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FinishPreload";
            this.Text = "HP Enterprise Install Package Utility";
            this.Closing += new CancelEventHandler(this.FinishPreload_Closing);
            this.Load += new EventHandler(this.FinishPreload_Load);
            this.pnlTop.ResumeLayout(false);
            this.pnlTopRight.ResumeLayout(false);
            this.pnlBottom.ResumeLayout(false);
            this.pnlBottomRight.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The setters below are write-only; nothing is validated, and each value must be set
        /// before the form loads to affect Start.
        /// </summary>
        public string Language
        {
            set { _language = value; }
        }

        public string OS
        {
            set { _os = value; }
        }

        public string Driver
        {
            set { _driver = value; }
        }

        public string PackageInstallPathName
        {
            set { _packageInstallPathName = value; }
        }

        public bool SelfExtractingEXE
        {
            set { _selfExtractingEXE = value; }
        }

        public PreloadApp PreviousForm
        {
            set { _previousForm = value; }
        }

        public PreloadConfig PreloadData
        {
            // Required: HandleCommonFiles reads CopyFiles from it and PackageFiles reads
            // BaseExtractPath and SetupGUIDKey.
            set { _preloadConfig = value; }
        }

        public ProgressBar PreloadProgress
        {
            set { _preloadProgress = value; }
        }

        private void FinishPreload_Closing(object sender, CancelEventArgs e)
        {
        }

        private void btnFinish_Click(object sender, EventArgs e)
        {
            // btnFinish also has DialogResult OK, so a modal caller sees OK when the form closes.
            this.Close();
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            // Hides instead of closing, so this instance and its fields remain available to
            // whoever shows it again.
            this.Hide();
        }
    }
}
