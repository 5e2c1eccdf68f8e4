/*
 * Copies a selected subset of files from a source tree, described by a Preload XML configuration,
 * into a target folder, and can pack them into one self-extracting EXE through a native export.
 * The constructor loads the configuration and works out the source root. SetCopyDefaults records
 * the language, OS, driver and output choices and builds the filtered file list. Start then
 * creates the destination, copies the files and packages them, in that order. CopyFiles and
 * PackageFiles share the destination path and a failure flag, and progress is reported through
 * FileCopied events whose expected count NumFiles gives.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Com.HP.App.Preload
{
	/// <summary>
	/// Holds one copy run's state between calls: the selections from SetCopyDefaults, the filtered
	/// file list and the copy-failure flag all persist until the next SetCopyDefaults or
	/// DeleteTempPackageInstallPath call.
	/// </summary>
	public class HandleResources
	{
		//-------------------------------------------------------------------
        // Class fields
        //

		private FileCopiedEventHandler				FileCopiedHandlers = null;
        private string                              _preloadFileName;
        /// <summary>
        /// Set in LoadPreloadConfigXmlDocument and read through DynPreloadXmlType, which throws
        /// instead of returning null.
        /// </summary>
        private Type                                _dynPreloadXmlType = null;
        private PreloadConfig                       _preloadConfig;
        private string                              _language;
        private string                              _os;
        private string                              _driver;
        /// <summary>
        /// The user's output target: the EXE file name in EXE mode, or the destination folder
        /// otherwise.
        /// </summary>
        private string                              _packageInstallPathName;
        /// <summary>
        /// Folder the files are actually copied into: a recreated temp folder in EXE mode, or
        /// _packageInstallPathName itself otherwise.
        /// </summary>
        private string                              _packageInstallPath;
        private bool                                _selfExtractingEXE;
        private string		                        _extractPath;
        private System.Collections.ArrayList        _filesToCopy;
        /// <summary>
        /// Source root that each file's CDPath is appended to, with no trailing separator when
        /// derived from the running executable's path.
        /// </summary>
        private string                              _baseCopyFilePath;
        /// <summary>
        /// Set by CopyFiles when an entry finds nothing to copy, and checked by PackageFiles, which
        /// then builds no package.
        /// </summary>
        private bool                                _copyFileFailed;

        /// <summary>
        /// Native entry point used by PackageFiles; a return value of zero is treated as success
        /// and anything else as failure.
        /// </summary>
        [DllImport("hpbsicfg", EntryPoint = "PackageResources", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling = false, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int PackageResources(
            [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string moduleName,
            [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string path,
            [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string driver,
            [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string printer,
            [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string port,
            [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string setup,
            [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string setupGUIDKey);

        public event FileCopiedEventHandler FileCopied
        {
            // Synchronized locks on this instance, so concurrent subscribe and unsubscribe calls
            // cannot lose an update to the combined delegate.
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add {
                FileCopiedHandlers += value;
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove {
                FileCopiedHandlers -= value;
            }
        }

        //-------------------------------------------------------------------
        // Class methods
        //

        public HandleResources(string appDefinitionFile)
        {
            // Must run first, because every later step reads _preloadConfig, including the debug
            // switch on the next line.
            this.LoadPreloadConfigXmlDocument(appDefinitionFile);
            DebugLog.TurnOnDebug = _preloadConfig.DebugLog;

            // Needs AppRunLocation from the loaded configuration to derive _baseCopyFilePath.
            this.SetupAppRunLocation();
            DebugLog.LogToFile(">>>> Copy Run {0} <<<<", DateTime.Now.ToString());
            // Starts the run with no recorded copy failure.
            _copyFileFailed = false;
        }

        /// <summary>
        /// Returns false when reading or deserializing fails; in that case the exception message
        /// goes to the console and _preloadConfig keeps its previous value.
        /// </summary>
        public bool LoadPreloadConfigXmlDocument(string appDefinitionFile)
        {
            // With no file given, the file is searched for in the current directory and then
            // beside the executable; null results when neither has one.
            if (appDefinitionFile == null)
                _preloadFileName = this.GetPreloadXmlFileName();
            else
                _preloadFileName = appDefinitionFile;
            // Resolves the configuration type by its full name for the XmlSerializer; if the name
            // does not resolve, the setter stores null and the getter throws.
            this.DynPreloadXmlType = Type.GetType("Com.HP.App.Preload.PreloadConfig");
            try
            {
                // Opens, deserializes and closes the file in a single property read, so any
                // failure, including a missing file, lands in this catch.
                _preloadConfig = (PreloadConfig)this.DynamicPreloadObj;
            }
            catch (Exception exception)
            {
                Console.WriteLine("Could not parse {0}: {1}", _preloadFileName, exception.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Finds the source root by locating AppRunLocation inside the executable's full path,
        /// compared case-insensitively.
        /// </summary>
        private void SetupAppRunLocation()
        {
            // Determine where files are installed
            String appRunLocation = _preloadConfig.AppRunLocation;

            ProcessModule pModule = Process.GetCurrentProcess().MainModule;
            String fileName = pModule.FileName;
            // Takes the first match. For example, an executable at C:\Tools\Preload\bin\run.exe
            // with AppRunLocation "Preload" matches at index 9, giving the prefix C:\Tools\, which
            // is trimmed to C:\Tools.
            int index = fileName.ToLower().IndexOf(appRunLocation.ToLower());
            if (index != -1)
            {
                _baseCopyFilePath = fileName.Substring(0, index);
                // The trailing separator is removed because CopyFiles adds its own separator
                // before CDPath.
                if (_baseCopyFilePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    _baseCopyFilePath = _baseCopyFilePath.Remove(_baseCopyFilePath.Length - 1, 1);
            }
            else
            {
                // We'll look in the where user specified in the xml.
                _baseCopyFilePath = appRunLocation;
            }
        }

        /// <summary>
        /// The current directory takes precedence over the executable's folder; a null result means
        /// no Preload.xml exists in either place.
        /// </summary>
        private String GetPreloadXmlFileName()
        {
            String myDir = Directory.GetCurrentDirectory();
            if (!myDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                myDir += System.IO.Path.DirectorySeparatorChar;
            String fileN = myDir + "Preload.xml";
            if (System.IO.File.Exists(fileN))
                return fileN;
            else
            {
                ProcessModule pModule = Process.GetCurrentProcess().MainModule;
                String fileName = pModule.FileName;
                // Cuts the executable's path at its last separator to get the folder that holds
                // it.
                int index = fileName.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                fileN = fileName.Substring(0, index);
                if (!fileN.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    fileN += System.IO.Path.DirectorySeparatorChar;
                fileN = fileN + "Preload.xml";
                if (System.IO.File.Exists(fileN))
                    return fileN;
            }
            return null;
        }

        protected System.Type DynPreloadXmlType
        {
            get
            {
                if (_dynPreloadXmlType == null)
                {
                    // Fails loudly here so that a missing type cannot reach the XmlSerializer
                    // constructor as null.
                    throw new System.NullReferenceException("---> Device.DynXmlType: Dynamic XML Type is null.");
                }
                else
                    return _dynPreloadXmlType;
            }
            set { _dynPreloadXmlType = value; }
        }

        /// <summary>
        /// Each read opens the file again and deserializes a new object; the finally block closes
        /// the stream whether deserialization succeeds or throws.
        /// </summary>
        protected object DynamicPreloadObj
        {
            get
            {
                // Opened outside the try, so an error while opening propagates without the console
                // message, and there is no stream for the finally block to close.
                System.IO.Stream strm = this.XmlPreloadStream;
                try
                {
                    XmlSerializer serializer = new XmlSerializer(this.DynPreloadXmlType);
                    return serializer.Deserialize(strm);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: {0}", e.Message);
                    // Rethrows after logging, so LoadPreloadConfigXmlDocument still sees the
                    // failure and returns false.
                    throw e;
                }
                finally
                {
                    strm.Close();
                }
            }
        }

        protected System.IO.Stream XmlPreloadStream
        {
            get
            {
                // Read-only with shared read access, so other readers of the configuration are not
                // blocked while it is parsed.
                System.IO.FileStream fs = new System.IO.FileStream(this._preloadFileName, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read);
                return fs;
            }
        }

        public PreloadConfig PreloadData
        {
            get { return this._preloadConfig; }
        }

        public Language[] LanguageList
        {
            get { return this._preloadConfig.LanguageList; }
        }

        public OS[] OSList
        {
            get { return this._preloadConfig.OSList; }
        }

        public Driver[] DriverList
        {
            get { return this._preloadConfig.DriverList; }
        }

        public string BaseExtractPath
        {
            get { return this._preloadConfig.BaseExtractPath; }
        }

        /// <summary>
        /// Must be called before Start and NumFiles; it stores the selections, then rebuilds
        /// _filesToCopy, whose null value those members use to detect a missing call.
        /// </summary>
        public void SetCopyDefaults(string lang, string os, string driver, string installPathName, bool exe, string extractPath)
        {
            _language = lang;
            _os = os;
            _driver = driver;
            _packageInstallPathName = installPathName;
            _selfExtractingEXE = exe;
            // A null or empty extract path falls back to the configuration's BaseExtractPath; this
            // value is later passed to the native packer.
            if ((extractPath != null) && (!extractPath.Equals(String.Empty)))
                _extractPath = extractPath;
            else
                _extractPath = this._preloadConfig.BaseExtractPath;

            DebugLog.LogToFile(">>>> Copy defaults:");
            DebugLog.LogToFile("\tLanguage = {0}", lang);
            DebugLog.LogToFile("\tOS = {0}", os);
            DebugLog.LogToFile("\tDriver = {0}", driver);
            DebugLog.LogToFile("\tInstall path = {0}", installPathName);
            DebugLog.LogToFile("\tCreate self-extracting EXE = {0}", exe.ToString());
            DebugLog.LogToFile("\tExtract path = {0}", _extractPath);
            DebugLog.LogToFile(String.Empty);

            // Filtering happens now, so changing the selections later requires calling
            // SetCopyDefaults again.
            this.DetermineFilesToCopy();
        }

        /// <summary>
        /// Builds a new list on each call, so entries from an earlier selection do not carry over.
        /// </summary>
        public void DetermineFilesToCopy()
        {
            _filesToCopy = new ArrayList();

            // Determine which files the user is interested in
            File[] copyFiles = this._preloadConfig.CopyFiles;
            DebugLog.LogToFile(">>>> Determining which files to copy...");
            foreach (File file in copyFiles)
            {
                // All three criteria are checked: a file is kept only when its language, OS and
                // driver each either match the selection or are unrestricted.
                if (this.InstallFile(file, true, true, true))
                {
                    DebugLog.LogToFile("Flag file for install: {0}", file.Name);
                    _filesToCopy.Add(file);
                }
                else
                {
                    DebugLog.LogToFile("Ignoring file for install: {0}", file.Name);
                }
            }
        }

        /// <summary>
        /// The steps depend on each other in order: the destination must exist before copying, and
        /// packaging reads the copied folder and the failure flag set during copying.
        /// </summary>
        public void Start()
        {
            if (_filesToCopy == null)
            {
                throw new System.Exception("HandleResources.Start(): You must call SetCopyDefaults() before calling this method.");
            }

            this.SetupInstallDirectory();
            this.CopyFiles();
            this.PackageFiles();
        }

        /// <summary>
        /// For an EXE build, only the output file's parent folder is created here. A name without a
        /// separator resolves to the current directory.
        /// </summary>
        private void SetupInstallDirectory()
        {
            // In EXE mode the user's path names the output file, so only its parent folder is
            // prepared; the files themselves go to a temp folder.
            if (_selfExtractingEXE)
            {
                // Make sure all directories already exist that we need to create
                // the output .EXE.
                int lastIndexOfBackslash = _packageInstallPathName.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                string path;
                // For example, C:\Out\pkg.exe gives C:\Out, while pkg.exe alone gives ".".
                if (lastIndexOfBackslash != -1)
                    path = _packageInstallPathName.Substring(0, lastIndexOfBackslash);
                else
                    path = ".";

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                // We'll copy the user selected files into a temp directory,
                // create the .EXE, and then the temp directory is deleted. We
                // need the temp directory so we don't mess with the user's
                // currently existing files if they have already used this
                // application and have the contents of the .EXE in their 
                // selected directory.
                _packageInstallPath = System.IO.Path.GetTempPath();
                if (!_packageInstallPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    _packageInstallPath += System.IO.Path.DirectorySeparatorChar;
                _packageInstallPath += "HPPreload" + System.IO.Path.DirectorySeparatorChar;

                // Deleting the folder recursively first ensures that files left by an earlier run
                // are not packed into the new EXE.
                if (Directory.Exists(_packageInstallPath))
                {
                    // If the directory exists, we'll recursively delete
                    // it.
                    Directory.Delete(_packageInstallPath, true);
                }

                // Create the directory needed for us to put the user selected
                // files into.
                Directory.CreateDirectory(_packageInstallPath);
            }
            else
            {
                // We'll create the passed in directory to copy the files to.
                _packageInstallPath = _packageInstallPathName;
                // Outside EXE mode the files are copied straight into the user's folder, and
                // existing files of the same name are overwritten during copying.
                if (!Directory.Exists(_packageInstallPath))
                {
                    Directory.CreateDirectory(_packageInstallPath);
                }
            }
        }

        /// <summary>
        /// Also clears the failure flag so that a later Start on the same instance can package
        /// again. Only EXE mode has a temp folder to remove, and removing it needs the path set by
        /// Start.
        /// </summary>
        public void DeleteTempPackageInstallPath()
        {
            _copyFileFailed = false;
            if (_selfExtractingEXE)
            {
                DebugLog.LogToFile("Deleting: " + _packageInstallPath);
                Directory.Delete(_packageInstallPath, true);
            }
        }

        public int NumFiles
        {
            get
            {
                if (_filesToCopy == null)
                {
                    throw new System.Exception("HandleResources.NumFiles: You must call SetCopyDefaults() before calling this property.");
                }

                // Adds 10 in EXE mode to match the events PackageFiles raises on success, one
                // "Packing" plus nine "Done". For example, 5 files give 15, which equals 5 copy
                // events plus 10, as long as each entry copies exactly one file.
                if (_selfExtractingEXE)
                    return _filesToCopy.Count + 10;
                else
                    return _filesToCopy.Count;
            }
        }

        /// <summary>
        /// Each entry raises at least one FileCopied event; the event's second argument is the
        /// destination path on success and an error message on failure.
        /// </summary>
        private void CopyFiles()
        {
            DebugLog.LogToFile(String.Empty);
            DebugLog.LogToFile(">>>> Copying files...");
            foreach (File file in _filesToCopy)
            {
                // Copy the files to the user selected path.
                StringBuilder fileNameBuilder = new StringBuilder().Append(_baseCopyFilePath);
                string dirName = string.Empty;
                // Adds a separator only when CDPath does not already begin with one.
                if (!file.CDPath.StartsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    fileNameBuilder.Append(System.IO.Path.DirectorySeparatorChar);
                if (file.CDPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                {
                    fileNameBuilder.Append(file.CDPath);

                    // The folder part is kept apart so that the pattern fallback below can search
                    // it.
                    dirName = fileNameBuilder.ToString();
                    fileNameBuilder.Append(file.Name);
                }
                else
                {
                    fileNameBuilder.Append(file.CDPath).Append(System.IO.Path.DirectorySeparatorChar);

                    dirName = fileNameBuilder.ToString();
                    fileNameBuilder.Append(file.Name);
                }

                // An exact file name is tried first; when no such file exists, Name is treated as
                // a wildcard pattern within the folder.
                if (System.IO.File.Exists(fileNameBuilder.ToString()))
                {
                    // The file is copied into the temp install path.  The final
                    // install path of the file could be different than its
                    // current path relative to the temp install.
                    StringBuilder installedName = this.GetInstalledName(file, file.Name);

                    DebugLog.LogToFile("Copying file: {0} to {1}", fileNameBuilder.ToString(), installedName.ToString());
                    // The third argument allows overwriting, which matters when the destination is
                    // the user's existing folder.
                    System.IO.File.Copy(fileNameBuilder.ToString(),
                                installedName.ToString(),
                                true);

                    if (FileCopiedHandlers != null)
                        FileCopiedHandlers(this, new FileCopiedEventArgs(file.Name, installedName.ToString()));

                    // Resets the copy's attributes, clearing read-only, so that later overwrites
                    // and the recursive temp-folder delete are not blocked by it.
                    System.IO.File.SetAttributes(installedName.ToString(), System.IO.FileAttributes.Normal);
                }
                else if (Directory.Exists(dirName))
                {
                    // We'll allow file name patterns.
                    string[] files = Directory.GetFiles(dirName, file.Name);
                    // Directory.GetFiles accepts * and ? in Name; an empty result is treated as a
                    // failure, the same as a missing folder.
                    if ((files != null) && (files.Length > 0))
                    {
                        foreach (String f in files)
                        {
                            StringBuilder installedName = this.GetInstalledName(file, System.IO.Path.GetFileName(f));

                            DebugLog.LogToFile("Copying pattern file: {0} to {1}", f, installedName.ToString());
                            System.IO.File.Copy(f,
                                        installedName.ToString(),
                                        true);
                            if (FileCopiedHandlers != null)
                                FileCopiedHandlers(this, new FileCopiedEventArgs(System.IO.Path.GetFileName(f), installedName.ToString()));
                            System.IO.File.SetAttributes(installedName.ToString(), System.IO.FileAttributes.Normal);
                        }
                    }
                    else
                    {
                        DebugLog.LogToFile("Cannot copy pattern file, {0}, because it does not exist.", fileNameBuilder.ToString());
                        // The loop continues after a failure so that every missing entry is logged
                        // and reported, but the set flag stops packaging.
                        _copyFileFailed = true;
                        if (FileCopiedHandlers != null)
                            FileCopiedHandlers(this, new FileCopiedEventArgs(file.Name, "Could not find any files: " + fileNameBuilder.ToString()));
                    }
                }
                else
                {
                    DebugLog.LogToFile("Cannot copy pattern directory, {0}, because it does not exist.", dirName);
                    _copyFileFailed = true;
                    if (FileCopiedHandlers != null)
                        FileCopiedHandlers(this, new FileCopiedEventArgs(file.Name, "Could not find directory: " + dirName));
                }
            }
        }

        /// <summary>
        /// Builds the destination path for one file and creates its folder as a side effect:
        /// package path + InstallPath + separator + name.
        /// </summary>
        private StringBuilder GetInstalledName(File file, String fileName)
        {
            StringBuilder installedName = new StringBuilder();
            installedName.Append(_packageInstallPath);

            // For example, D:\Pkg with InstallPath Drivers becomes D:\Pkg\Drivers, which is
            // created if missing.
            if (!file.InstallPath.StartsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                installedName.Append(System.IO.Path.DirectorySeparatorChar);
            installedName.Append(file.InstallPath);

            if (!Directory.Exists(installedName.ToString()))
                Directory.CreateDirectory(installedName.ToString());

            // A separator is added only if it is missing, so an InstallPath ending in a separator
            // does not produce a doubled one.
            if (!installedName.ToString().EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                installedName.Append(System.IO.Path.DirectorySeparatorChar);

            // A non-empty InstalledName replaces the source name for every file copied for that
            // entry, including every pattern match.
            if ((file.InstalledName != null) && (!file.InstalledName.Equals(string.Empty)))
                installedName.Append(file.InstalledName);
            else
                installedName.Append(fileName);

            return installedName;
        }

        /// <summary>
        /// Each filter treats a null value or "all" as matching anything, so a file with no
        /// restrictions is always kept. The blocks below handle every combination of the check
        /// flags, and when all three flags are false the result is false.
        /// </summary>
        private bool InstallFile(File file, bool checkLang, bool checkOS, bool checkDriver)
        {
            bool doInstallFile = false;

            // With all three flags set, as in DetermineFilesToCopy, only this first block can set
            // the result; the other blocks need at least one flag to be false.
            if (checkLang)
            {
                if (checkOS)
                {
                    if (checkDriver)
                    {
                        if ((file.language == null) || (file.language.Equals("all")) || this.DoesFileMatchUserSelectedLanguage(file))
                        {
                            if ((file.os == null) || (file.os.Equals("all")) || this.DoesFileMatchUserSelectedOS(file))
                            {
                                if ((file.driver == null) || (file.driver.Equals("all")) || this.DoesFileMatchUserSelectedDriver(file))
                                {
                                    doInstallFile = true;
                                }
                            }
                        }
                    }
                }
            }

            if (checkLang)
            {
                if (checkOS && !checkDriver)
                {
                    if ((file.language == null) || (file.language.Equals("all")) || this.DoesFileMatchUserSelectedLanguage(file))
                    {
                        if ((file.os == null) || (file.os.Equals("all")) || this.DoesFileMatchUserSelectedOS(file))
                        {
                            doInstallFile = true;
                        }
                    }
                }
            }

            if (checkLang && !checkOS)
            {
                if (checkDriver)
                {
                    if ((file.language == null) || (file.language.Equals("all")) || this.DoesFileMatchUserSelectedLanguage(file))
                    {
                        if ((file.driver == null) || (file.driver.Equals("all")) || this.DoesFileMatchUserSelectedDriver(file))
                        {
                            doInstallFile = true;
                        }
                    }
                }
            }

            if (!checkLang)
            {
                if (checkOS)
                {
                    if (checkDriver)
                    {
                        if ((file.os == null) || (file.os.Equals("all")) || this.DoesFileMatchUserSelectedOS(file))
                        {
                            if ((file.driver == null) || (file.driver.Equals("all")) || this.DoesFileMatchUserSelectedDriver(file))
                            {
                                doInstallFile = true;
                            }
                        }
                    }
                }
            }

            if (checkLang && !checkOS && !checkDriver)
            {
                if ((file.language == null) || (file.language.Equals("all")) || this.DoesFileMatchUserSelectedLanguage(file))
                {
                    doInstallFile = true;
                }
            }

            if (!checkLang && !checkOS)
            {
                if (checkDriver)
                {
                    if ((file.driver == null) || (file.driver.Equals("all")) || this.DoesFileMatchUserSelectedDriver(file))
                    {
                        doInstallFile = true;
                    }
                }
            }

            if (!checkLang)
            {
                if (checkOS && !checkDriver)
                {
                    if ((file.os == null) || (file.os.Equals("all")) || this.DoesFileMatchUserSelectedOS(file))
                    {
                        doInstallFile = true;
                    }
                }
            }

            return doInstallFile;
        }

        /// <summary>
        /// The match is case-insensitive and whitespace-trimmed. For example, "English, Russian"
        /// splits into "English" and " Russian", and the second matches a selection of "russian".
        /// </summary>
        private bool DoesFileMatchUserSelectedLanguage(File file)
        {
            // A file can have a csv language string (English, Russian; English, Russian)
            string[] langs = file.language.Split(',');
            if ((langs != null) && (langs.Length > 0))
            {
                foreach (string lang in langs)
                {
                    // Returns on the first match; a list whose entries all differ leads to false
                    // below.
                    if (lang.Trim().ToLower().Equals(_language.ToLower()))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool DoesFileMatchUserSelectedOS(File file)
        {
            // A file can have a csv os string (Win2k, WinXP; Win2k; WinXP)
            string[] oses = file.os.Split(',');
            if ((oses != null) && (oses.Length > 0))
            {
                foreach (string os in oses)
                {
                    // Compared the same way as languages: trimmed and case-insensitive, against
                    // the OS chosen in SetCopyDefaults.
                    if (os.Trim().ToLower().Equals(_os.ToLower()))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool DoesFileMatchUserSelectedDriver(File file)
        {
            // A file can have a csv driver string (Windows, PCL, PS; Windows; PCL; PS)
            string[] drivers = file.driver.Split(',');
            if ((drivers != null) && (drivers.Length > 0))
            {
                foreach (string driver in drivers)
                {
                    // Compared the same way as languages: trimmed and case-insensitive, against
                    // the driver chosen in SetCopyDefaults.
                    if (driver.Trim().ToLower().Equals(_driver.ToLower()))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds no package when any copy failed. The message box is shown only when someone
        /// subscribes to FileCopied, so a run with no subscribers fails with only the log entry.
        /// </summary>
        private void PackageFiles()
        {
            if (_copyFileFailed)
            {
                if (FileCopiedHandlers != null)
                {
                    HPAppTools.OOVMessageBox.Show("Enterprise Install", "Could not copy one or more files.  See log for details: " + DebugLog.LogFile,
                                                    HPAppTools.OOVMessageBoxButtons.Ok, HPAppTools.OOVMessageBoxImageType.Error);
                }
            }
            else
            {
                // Create the packaged EXE.
                if (_selfExtractingEXE)
                {
                    // This event and the nine "Done" events below give the 10 extra steps that
                    // NumFiles adds in EXE mode.
                    if (FileCopiedHandlers != null)
                        FileCopiedHandlers(this, new FileCopiedEventArgs("Packing", "Packaging files into EXE"));

                    DebugLog.LogToFile(String.Empty);
                    DebugLog.LogToFile(">>>> Packaging files into EXE...");
                    // The port argument is always passed as an empty string. The packed folder is
                    // the temp folder, and the output is written to the user's chosen file name.
                    // A non-zero result means no package was written.
                    if (PackageResources("hpbsicfg.dll", this._packageInstallPath, this._extractPath, _driver, string.Empty, this._packageInstallPathName, this._preloadConfig.SetupGUIDKey) != 0)
                    {
                        DebugLog.LogToFile("Could not package files into {0}", _packageInstallPathName);
                        // Returns early, so no "Done" events are raised and a progress count based
                        // on NumFiles stays short of its total.
                        if (FileCopiedHandlers != null)
                            FileCopiedHandlers(this, new FileCopiedEventArgs("Packing", "Could not package files into " + _packageInstallPathName));
                        return;
                    }

                    if (FileCopiedHandlers != null)
                    {
                        // Raised nine times so that, together with the "Packing" event, observers
                        // counting events reach the NumFiles total.
                        for (int i = 0; i < 9; i++)
                            FileCopiedHandlers(this, new FileCopiedEventArgs("Done", "Package Complete"));
                    }

                    DebugLog.LogToFile(@">>>> Output file name: {0}", _packageInstallPathName);
                }
                else
                {
                    // Outside EXE mode a single "Done" event follows the copies; it is not counted
                    // in NumFiles.
                    if (FileCopiedHandlers != null)
                        FileCopiedHandlers(this, new FileCopiedEventArgs("Done", "Copy Complete"));
                }
            }
        }
    }
}
