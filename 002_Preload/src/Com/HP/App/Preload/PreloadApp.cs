/*
 * The Program Options screen, the first step of the wizard, and the program's start. With no
 * argument it loads Preload.xml through HandleResources and lets the user choose a language, OS,
 * driver and destination; Next hands the choices to FinishPreload, which copies on Load. With one
 * argument, the path of a CommandLineArgs settings file, it builds each package of that file
 * without a window and prints the FileCopied events.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Com.HP.App.HPAppTools;

namespace Com.HP.App.Preload
{
    /// <summary>
    /// An options form whose three combo boxes must keep the order of the resource lists they are
    /// filled from, because Next maps each selected index back into those lists.
    /// </summary>
    public class PreloadApp : Form
    {
        /// <summary>
        /// Kept for the life of the form; the constructor reads its lists and btnNext_Click reads
        /// them again, along with PreloadData.
        /// </summary>
        private HandleResources _resources;

        private Panel pnlTop;
        private Panel pnlTopRight;
        private Label lblTop;
        private PictureBox hpLogoPictureBox;
        private Panel pnlBottom;
        private Panel pnlBottomRight;
        private OOVButton btnNext;
        private Label lblLanguage;
        private ComboBox cbLanguage;
        private Label lblOS;
        private ComboBox cbOS;
        private Label lblDriver;
        private ComboBox cbDriver;
        private Label lblDestination;
        private TextBox txtDestination;
        private CheckBox chkSelfExtractingEXE;
        /// <summary>
        /// This form never moves the bar; btnNext_Click passes it to FinishPreload as
        /// PreloadProgress.
        /// </summary>
        private ProgressBar pbCopyingFiles;
        private Container components = null;

        public PreloadApp(HandleResources resources)
        {
            InitializeComponent();
            _resources = resources;

            foreach (Language language in _resources.LanguageList)
                cbLanguage.Items.Add(language.Value);
            foreach (OS os in _resources.OSList)
                cbOS.Items.Add(os.Value);
            foreach (Driver driver in _resources.DriverList)
                cbDriver.Items.Add(driver.Value);
            // Setting index 0 throws ArgumentOutOfRangeException on an empty combo box, so each of
            // the three lists must hold at least one entry.
            cbLanguage.SelectedIndex = 0;
            cbOS.SelectedIndex = 0;
            cbDriver.SelectedIndex = 0;
        }

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                // Application.Run blocks until the form closes, which btnNext_Click does once
                // FinishPreload returns OK.
                Application.Run(new PreloadApp(new HandleResources(null)));
                return 0;
            }

            CommandLineArgs settings;
            // A missing file or XML that does not match CommandLineArgs throws out of Main, so
            // this path returns 0 only after every entry has been built.
            using (Stream stream = System.IO.File.OpenRead(args[0]))
            {
                settings = (CommandLineArgs)new XmlSerializer(typeof(CommandLineArgs)).Deserialize(stream);
            }

            HandleResources resources = new HandleResources(null);
            // One HandleResources and one handler serve all entries, so the events of every
            // package print to the same console.
            resources.FileCopied += new FileCopiedEventHandler(OnFileCopied);
            foreach (CommandLine commandLine in settings.CommandLine)
            {
                // For each entry the order is set defaults, then Start, then
                // DeleteTempPackageInstallPath, so each package starts from its own settings on
                // the reused object.
                resources.SetCopyDefaults(commandLine.Language, commandLine.OS, commandLine.Driver,
                    commandLine.PathName, commandLine.SelfExtractingEXE, commandLine.ExtractPathName);
                resources.Start();
                resources.DeleteTempPackageInstallPath();
            }
            return 0;
        }

        private static void OnFileCopied(object sender, FileCopiedEventArgs e)
        {
            Console.WriteLine("{0}: {1}", e.File, e.Path);
        }

        protected override void Dispose(bool disposing)
        {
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
            this.btnNext = new OOVButton();
            this.lblLanguage = new Label();
            this.cbLanguage = new ComboBox();
            this.lblOS = new Label();
            this.cbOS = new ComboBox();
            this.lblDriver = new Label();
            this.cbDriver = new ComboBox();
            this.lblDestination = new Label();
            this.txtDestination = new TextBox();
            this.chkSelfExtractingEXE = new CheckBox();
            this.pbCopyingFiles = new ProgressBar();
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
            this.lblTop.Text = "Program Options";
            this.lblTop.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // hpLogoPictureBox
            // 
            this.hpLogoPictureBox.AccessibleRole = AccessibleRole.Graphic;
            this.hpLogoPictureBox.BackColor = Color.FromArgb(0, 51, 102);
            this.hpLogoPictureBox.Dock = DockStyle.Fill;
            this.hpLogoPictureBox.Image = ((Image)(resources.GetObject("hpLogoPictureBox.Image")));
            this.hpLogoPictureBox.Location = new Point(0, 0);
            this.hpLogoPictureBox.Name = "hpLogoPictureBox";
            this.hpLogoPictureBox.Size = new Size(448, 56);
            this.hpLogoPictureBox.TabIndex = 1;
            this.hpLogoPictureBox.TabStop = false;
            // 
            // lblLanguage
            // 
            this.lblLanguage.Location = new Point(24, 80);
            this.lblLanguage.Name = "lblLanguage";
            this.lblLanguage.Size = new Size(120, 16);
            this.lblLanguage.Text = "Language:";
            // 
            // cbLanguage
            // 
            this.cbLanguage.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbLanguage.Location = new Point(152, 76);
            this.cbLanguage.Name = "cbLanguage";
            this.cbLanguage.Size = new Size(272, 21);
            this.cbLanguage.TabIndex = 4;
            // 
            // lblOS
            // 
            this.lblOS.Location = new Point(24, 112);
            this.lblOS.Name = "lblOS";
            this.lblOS.Size = new Size(120, 16);
            this.lblOS.Text = "Operating system:";
            // 
            // cbOS
            // 
            this.cbOS.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbOS.Location = new Point(152, 108);
            this.cbOS.Name = "cbOS";
            this.cbOS.Size = new Size(272, 21);
            this.cbOS.TabIndex = 5;
            // 
            // lblDriver
            // 
            this.lblDriver.Location = new Point(24, 144);
            this.lblDriver.Name = "lblDriver";
            this.lblDriver.Size = new Size(120, 16);
            this.lblDriver.Text = "Driver:";
            // 
            // cbDriver
            // 
            this.cbDriver.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbDriver.Location = new Point(152, 140);
            this.cbDriver.Name = "cbDriver";
            this.cbDriver.Size = new Size(272, 21);
            this.cbDriver.TabIndex = 6;
            // 
            // lblDestination
            // 
            this.lblDestination.Location = new Point(24, 176);
            this.lblDestination.Name = "lblDestination";
            this.lblDestination.Size = new Size(120, 16);
            this.lblDestination.Text = "Destination:";
            // 
            // txtDestination
            // 
            this.txtDestination.Location = new Point(152, 172);
            this.txtDestination.Name = "txtDestination";
            this.txtDestination.Size = new Size(272, 20);
            this.txtDestination.TabIndex = 7;
            // 
            // chkSelfExtractingEXE
            // 
            this.chkSelfExtractingEXE.Location = new Point(152, 204);
            this.chkSelfExtractingEXE.Name = "chkSelfExtractingEXE";
            this.chkSelfExtractingEXE.Size = new Size(272, 20);
            this.chkSelfExtractingEXE.TabIndex = 8;
            this.chkSelfExtractingEXE.Text = "Create self-extracting EXE";
            // 
            // pbCopyingFiles
            // 
            this.pbCopyingFiles.Location = new Point(24, 256);
            this.pbCopyingFiles.Name = "pbCopyingFiles";
            this.pbCopyingFiles.Size = new Size(400, 23);
            this.pbCopyingFiles.TabIndex = 16;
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
            this.pnlBottomRight.Controls.Add(this.btnNext);
            this.pnlBottomRight.Dock = DockStyle.Right;
            this.pnlBottomRight.Location = new Point(256, 0);
            this.pnlBottomRight.Name = "pnlBottomRight";
            this.pnlBottomRight.Size = new Size(192, 48);
            this.pnlBottomRight.TabIndex = 15;
            // 
            // btnNext
            // 
            this.btnNext.BackColor = Color.White;
            this.btnNext.Cursor = Cursors.Hand;
            this.btnNext.FlatStyle = FlatStyle.Flat;
            this.btnNext.Font = new Font("Arial", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnNext.ForeColor = Color.White;
            this.btnNext.Location = new Point(96, 16);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new Size(86, 21);
            this.btnNext.TabIndex = 17;
            this.btnNext.Text = "&Next >>";
            this.btnNext.Click += new EventHandler(this.btnNext_Click);
            // 
            // PreloadApp
            // 
            this.AutoScaleBaseSize = new Size(5, 13);
            this.BackColor = Color.White;
            this.ClientSize = new Size(448, 382);
            this.Controls.Add(this.lblLanguage);
            this.Controls.Add(this.cbLanguage);
            this.Controls.Add(this.lblOS);
            this.Controls.Add(this.cbOS);
            this.Controls.Add(this.lblDriver);
            this.Controls.Add(this.cbDriver);
            this.Controls.Add(this.lblDestination);
            this.Controls.Add(this.txtDestination);
            this.Controls.Add(this.chkSelfExtractingEXE);
            this.Controls.Add(this.pbCopyingFiles);
            this.Controls.Add(this.pnlBottom);
            this.Controls.Add(this.pnlTop);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PreloadApp";
            this.Text = "HP Enterprise Install Package Utility";
            this.pnlTop.ResumeLayout(false);
            this.pnlTopRight.ResumeLayout(false);
            this.pnlBottom.ResumeLayout(false);
            this.pnlBottomRight.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            // Only an empty or all-blank destination is refused; the path is trimmed but not
            // otherwise checked here.
            if (txtDestination.Text.Trim().Length == 0)
            {
                OOVMessageBox.Show("Enterprise Install", "Please enter a destination.", OOVMessageBoxButtons.Ok, OOVMessageBoxImageType.Warning);
                return;
            }

            FinishPreload finishPreload = new FinishPreload();
            // Each selected index picks the entry of the list the box was filled from, turning the
            // shown Value into the id that FinishPreload takes.
            finishPreload.Language = _resources.LanguageList[cbLanguage.SelectedIndex].id;
            finishPreload.OS = _resources.OSList[cbOS.SelectedIndex].id;
            finishPreload.Driver = _resources.DriverList[cbDriver.SelectedIndex].id;
            finishPreload.PackageInstallPathName = txtDestination.Text.Trim();
            finishPreload.SelfExtractingEXE = chkSelfExtractingEXE.Checked;
            finishPreload.PreviousForm = this;
            finishPreload.PreloadData = _resources.PreloadData;
            finishPreload.PreloadProgress = pbCopyingFiles;

            // Finish closes the last step with OK and ends the program; Back hides it and the
            // options stay open for another choice. Mono leaves the owner of a modal form that
            // was only hidden disabled, so it is enabled again here.
            DialogResult result = finishPreload.ShowDialog(this);
            // Disposed as soon as the modal call returns, so every Next builds a fresh
            // FinishPreload.
            finishPreload.Dispose();
            this.Enabled = true;
            if (result == DialogResult.OK)
            {
                this.Close();
            }
        }
    }
}
