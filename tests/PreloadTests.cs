/*
 * Exercises the Preload packaging tool against the sample folder beside the test binaries in three
 * ways: through its two screens driven by timers, through a batch run with a settings file, and by
 * calling HandleResources and FinishPreload directly. A self-extracting .run package is unpacked
 * with sh into a fresh temporary folder. The relative, sorted file list is then compared. Each
 * test writes into new folders under the temp path, so runs do not see each other's output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Com.HP.App.HPAppTools;
using Com.HP.App.Preload;
using Xunit;
using File = System.IO.File;

namespace Tests
{
    public class PreloadTests
    {
        /// <summary>
        /// Absolute, so it stays valid after the current directory changes.
        /// </summary>
        private static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample");

        public PreloadTests()
        {
            // Preload finds Preload.xml, and FinishPreload its source files, from where it is started.
            Directory.SetCurrentDirectory(Sample);
        }

        private static string NewFolder()
        {
            // Only a name is made here. The caller or the code under test creates the folder.
            return Path.Combine(Path.GetTempPath(), "preload-" + Guid.NewGuid().ToString("N"));
        }

        private static string[] Files(string folder)
        {
            // Paths are made relative by cutting off the folder and its separator, then sorted
            // ordinally so the order does not depend on culture. For example, folder /tmp/x with
            // /tmp/x/os/xp.inf gives os/xp.inf.
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(folder.Length + 1)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        private static string Unpack(string package)
        {
            string folder = NewFolder();
            // The package is run as a shell script with the target folder as its argument, and a
            // nonzero exit code fails the test.
            Process process = Process.Start(new ProcessStartInfo("sh", "\"" + package + "\" \"" + folder + "\"") { UseShellExecute = false });
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return folder;
        }

        [Fact]
        public void OptionsScreenBuildsAPackageAndAFolderThroughFinishPreload()
        {
            string exe = Path.Combine(NewFolder(), "package.run");
            // The package file goes into its own new folder, which has to exist before packaging
            // writes there.
            Directory.CreateDirectory(Path.GetDirectoryName(exe));
            string folder = NewFolder();
            string[] languages = null;
            // Progress shared by both timers: 0 is the first options pass, 1 clicks Back on the
            // finish screen, 2 is the second options pass, 3 clicks Finish, and 4 means done.
            int step = 0;
            bool enabledAfterBack = false;

            // Mono does not tick a timer again while its own tick is running, and Next blocks in
            // the modal FinishPreload, so the options and the last step have a timer each.
            Ui.Run(() =>
            {
                using (Ui.Every(() =>
                {
                    PreloadApp options = Ui.Open<PreloadApp>();
                    // Skipped while FinishPreload is open, since the options form then waits
                    // behind that modal screen.
                    if (options == null || Ui.Open<FinishPreload>() != null)
                        return false;
                    if (step == 0)
                    {
                        languages = Ui.Find<ComboBox>(options, "cbLanguage").Items.Cast<string>().ToArray();
                        Choose(options, "French", "Windows 2000", "PostScript", exe, true);
                    }
                    else if (step == 2)
                    {
                        // After Back, the options form must be usable again.
                        enabledAfterBack = options.Enabled;
                        Choose(options, "English", "Windows XP", "PCL 6", folder, false);
                    }
                    else
                    {
                        // At steps 1 and 3 the finish screen takes the turn, and at step 4 this
                        // timer stops.
                        return step == 4;
                    }
                    step++;
                    // At step 1 this click opens the modal FinishPreload and blocks until it
                    // closes, which is why the finish screen needs a timer of its own.
                    Ui.Find<Button>(options, "btnNext").PerformClick();
                    return false;
                }))
                using (Ui.Every(() =>
                {
                    FinishPreload finish = Ui.Open<FinishPreload>();
                    if (finish == null || (step != 1 && step != 3))
                        return false;
                    step++;
                    // On the first visit step becomes 2 and the test goes back. On the second,
                    // step becomes 4 and the second set of choices is finished.
                    Ui.Find<Button>(finish, step == 2 ? "btnBack" : "btnFinish").PerformClick();
                    return step == 4;
                }))
                {
                    // Runs the whole program with no arguments, which shows the options screen.
                    // The call returns once the forms have closed.
                    PreloadApp.Main(new string[0]);
                }
            });

            Assert.Equal(new[] { "English", "French", "German" }, languages);
            Assert.True(enabledAfterBack);
            Assert.Equal(4, step);
            // The French self-extracting package holds lang/lisezmoi.txt and no os file. The
            // English Windows XP folder holds os/xp.inf instead.
            Assert.Equal(new[] { "drivers/common.gpd", "drivers/printer.drv", "lang/lisezmoi.txt", "readme.txt", "setup.ini" }, Files(Unpack(exe)));
            Assert.Equal(new[] { "drivers/common.gpd", "drivers/printer.drv", "os/xp.inf", "readme.txt", "setup.ini" }, Files(folder));
            // Choosing PCL 6 puts the PCL driver's content under the common name printer.drv.
            Assert.Equal("PCL driver", File.ReadAllText(Path.Combine(folder, "drivers/printer.drv")).Trim());
        }

        /// <summary>
        /// Sets the five choices on the options screen by control name. The strings must match
        /// items already in the combo boxes.
        /// </summary>
        private static void Choose(PreloadApp options, string language, string os, string driver, string destination, bool exe)
        {
            Ui.Find<ComboBox>(options, "cbLanguage").SelectedItem = language;
            Ui.Find<ComboBox>(options, "cbOS").SelectedItem = os;
            Ui.Find<ComboBox>(options, "cbDriver").SelectedItem = driver;
            Ui.Find<TextBox>(options, "txtDestination").Text = destination;
            Ui.Find<CheckBox>(options, "chkSelfExtractingEXE").Checked = exe;
        }

        [Fact]
        public void BatchRunBuildsEachPackageOfTheSettingsFileAndLogs()
        {
            string output = NewFolder();
            string settings = Path.Combine(output, "settings.xml");
            Directory.CreateDirectory(output);
            // Output paths in the copied settings file are pointed at this test's folder by
            // replacing their packages/ prefix.
            File.WriteAllText(settings, File.ReadAllText("settings.xml").Replace("packages/", output + "/"));
            StringWriter console = new StringWriter();
            TextWriter previous = Console.Out;
            // Console output is captured for the log lines checked below, and it is restored even
            // if Main throws.
            Console.SetOut(console);
            try
            {
                // Main given a settings file runs without screens and must return 0.
                Assert.Equal(0, PreloadApp.Main(new[] { settings }));
            }
            finally
            {
                Console.SetOut(previous);
            }

            // The settings file yields one plain folder and one .run package, and both carry the
            // ppd files.
            Assert.Equal(new[] { "drivers/common.gpd", "drivers/printer.drv", "os/xp.inf", "ppd/sample-a4.ppd", "ppd/sample-letter.ppd", "readme.txt", "setup.ini" },
                Files(Path.Combine(output, "english-xp-pcl")));
            Assert.Equal(new[] { "drivers/common.gpd", "drivers/printer.drv", "lang/lisezmoi.txt", "ppd/sample-a4.ppd", "ppd/sample-letter.ppd", "readme.txt", "setup.ini" },
                Files(Unpack(Path.Combine(output, "french-2k-ps.run"))));
            Assert.Contains("pcl.drv: " + output + "/english-xp-pcl/drivers/printer.drv", console.ToString());
            Assert.Contains("Packing: Packaging files into EXE", console.ToString());
            // The temporary HPPreload work folder must be gone after the batch run.
            Assert.False(Directory.Exists(Path.Combine(Path.GetTempPath(), "HPPreload")));
            Assert.Contains(">>>> Output file name: " + output + "/french-2k-ps.run", File.ReadAllText(DebugLog.LogFile));
        }

        [Theory]
        [InlineData("french", "WINXP", "ps", "drivers/common.gpd drivers/printer.drv lang/lisezmoi.txt os/xp.inf ppd/sample-a4.ppd ppd/sample-letter.ppd readme.txt setup.ini")]
        [InlineData("German", "Win2k", "PCL", "drivers/common.gpd drivers/printer.drv ppd/sample-a4.ppd ppd/sample-letter.ppd readme.txt setup.ini")]
        [InlineData("Spanish", "Linux", "None", "ppd/sample-a4.ppd ppd/sample-letter.ppd readme.txt setup.ini")]
        public void HandleResourcesCopiesFilesForAllForACommaListAndWithoutCase(string language, string os, string driver, string expected)
        {
            string folder = NewFolder();
            // With null, the configuration is read from the current directory, which is the sample
            // folder.
            HandleResources resources = new HandleResources(null);
            // false asks for a plain folder rather than a self-extracting package.
            resources.SetCopyDefaults(language, os, driver, folder, false, null);
            resources.Start();
            // The first two rows differ in case from the names used elsewhere and still get their
            // own files. Spanish, Linux and None match nothing, so only the files meant for every
            // choice remain.
            Assert.Equal(expected.Split(' '), Files(folder));
        }

        [Fact]
        public void FinishPreloadMatchesChoicesWithCase()
        {
            string folder = NewFolder();
            FinishPreload finish = new FinishPreload();
            // Lower-case french does not select lang/lisezmoi.txt here, unlike French in the other
            // tests.
            finish.Language = "french";
            finish.OS = "WinXP";
            finish.Driver = "PS";
            finish.PackageInstallPathName = folder;
            // Uses the data HandleResources read from the sample configuration. The form is never
            // shown, and Start copies directly.
            finish.PreloadData = new HandleResources(null).PreloadData;
            finish.Start();
            Assert.Equal(new[] { "drivers/common.gpd", "drivers/printer.drv", "os/xp.inf", "readme.txt", "setup.ini" }, Files(folder));
        }

        [Fact]
        public void MissingSourceFailsTheRunAndBuildsNoPackage()
        {
            string folder = NewFolder();
            Directory.CreateDirectory(folder);
            string config = Path.Combine(folder, "Preload.xml");
            // Adds, to a copy of the sample Preload.xml, a File entry whose CDPath folder does not
            // exist.
            File.WriteAllText(config, File.ReadAllText("Preload.xml").Replace("</CopyFiles>",
                "<File><Name>missing.txt</Name><CDPath>CD/missing</CDPath><InstallPath /></File></CopyFiles>"));
            string package = Path.Combine(folder, "package.run");

            HandleResources resources = new HandleResources(config);
            // true asks for a self-extracting package at the package path.
            resources.SetCopyDefaults("English", "WinXP", "PCL", package, true, null);
            resources.Start();
            resources.DeleteTempPackageInstallPath();

            // The missing source stops the run before any package is written, and the cause goes
            // to the debug log.
            Assert.False(File.Exists(package));
            Assert.Contains("Cannot copy pattern directory, ./CD/missing/, because it does not exist.", File.ReadAllText(DebugLog.LogFile));
        }

        [Fact]
        public void FailedPackagingIsReportedAndNotCompleted()
        {
            // The output file name is a folder, so no package can be written there.
            string folder = NewFolder();
            Directory.CreateDirectory(folder);
            List<string> events = new List<string>();
            HandleResources resources = new HandleResources(null);
            // Each FileCopied event is recorded as its File and Path joined by a colon, for
            // example Packing: Could not package files into the folder.
            resources.FileCopied += (sender, e) => events.Add(e.File + ": " + e.Path);
            resources.SetCopyDefaults("English", "WinXP", "PCL", folder, true, null);
            resources.Start();
            resources.DeleteTempPackageInstallPath();
            Assert.Contains("Packing: Could not package files into " + folder, events);
            // The packaging failure must not be followed by the completion event.
            Assert.DoesNotContain("Done: Package Complete", events);

            string message = null;
            Ui.Run(() =>
            {
                // FinishPreload reports the failure in a modal OOVMessageBox. This timer reads the
                // box's label and closes it so that Start can return.
                using (Ui.Every(() =>
                {
                    OOVMessageBox box = Ui.Open<OOVMessageBox>();
                    if (box == null)
                        return false;
                    message = Ui.Find<Label>(box, "lblMessage").Text;
                    Ui.Find<Button>(box, "btnOk").PerformClick();
                    return true;
                }))
                {
                    FinishPreload finish = new FinishPreload();
                    finish.Language = "English";
                    finish.OS = "WinXP";
                    finish.Driver = "PCL";
                    finish.SelfExtractingEXE = true;
                    finish.PackageInstallPathName = folder;
                    // Reuses the data already read by the run above.
                    finish.PreloadData = resources.PreloadData;
                    finish.Start();
                }
            });
            Assert.Equal("Could not build the package " + folder + ".", message);
        }
    }
}
