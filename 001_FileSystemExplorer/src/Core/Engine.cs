using DataProviderPluginContract;
using File_System_Explorer.Data;
using File_System_Explorer.Dialogs;
using File_System_Explorer.Models;
using File_System_Explorer.Plugins;
using File_System_Explorer.ViewModels;
using Selrezo.Documents;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Linq;
using Microsoft.Win32;
using System.Security.Principal;

namespace File_System_Explorer.Core
{
    /// <summary>
    /// Central engine for the application.  The view models talk to this class.
    /// </summary>
    public class Engine
    {
        ////////////////////////////////////////////////////////////////
        /// view model locator (parent) that has all the other view models
        private ViewModelLocator _viewModelLocator;

        ////////////////////////////////////////////////////////////////
        /// data store is here
        private Exploration _exploration;

        ////////////////////////////////////////////////////////////////
        /// Is a data provider connected and ready?
        private bool _dataProviderOnline;

        ////////////////////////////////////////////////////////////////
        /// what is the name of the currently open exploration?
        private string _activeExplorationName = "";

        ////////////////////////////////////////////////////////////////
        /// dictionary of found data providers (plugins)
        //  the string is the name of the data provider.
        private Dictionary<string, IDataProviderPlugin> _plugins = new Dictionary<string, IDataProviderPlugin>();

        ////////////////////////////////////////////////////////////////
        /// the name of the currently selected data provider from the UI
        private string _activeDataProvider;

        ////////////////////////////////////////////////////////////////
        /// Do we have a set of data providers?
        private bool _haveDataProviders;

        ////////////////////////////////////////////////////////////////
        /// Since the different data providers are their own objects, we need
        /// to have an abstract reference to allow the application to talk.
        private IDataProviderPlugin _activeDataProviderPlugin;

        ////////////////////////////////////////////////////////////////
        /// Has the active exploration changed?
        private bool _activeExplorationHasChanged = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">Parent class containing view models</param>
        /// <param name="exploration">Data store</param>
        public Engine(ViewModelLocator parent, Exploration exploration)
        {
            // The locator must be stored first, because CheckUserDirectory and GetDataProviders
            // below write to the debug trace through it.
            _viewModelLocator = parent;
            _exploration = exploration;
            // Starting offline makes ProcessNewProvider return at once until the UI marks a
            // provider as online.
            DataProviderOnline = false;
            ActiveDataProvider = "";

            // Runs before plugin loading so the exploration folder is resolved, and saved to
            // settings if it was empty, before anything else uses it.
            CheckUserDirectory();

            // GetDataProviders returns true only when at least one plugin ended up in Plugins,
            // including the case where loading failed partway through.
            _haveDataProviders = GetDataProviders();

            AddToDebugTrace("Hello from the engine");

            // The message box only informs the user; construction carries on and the database
            // service is still started.
            if (!_haveDataProviders)
                MessageBox.Show("There are no data providers. Is the plugin folder empty?",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            // The database service is started last, after the folder check and the plugin scan.
            _exploration.StartDatabaseService();
        }

        /// <summary>
        /// Generate display data for the info, hex dump, and helper panels
        /// </summary>
        /// <param name="artifact">parent item used as a search key</param>
        public void Display(IArtifact artifact)
        {
            // Both view models are fetched by casting the locator's properties; they are used
            // below without a null check.
            var hex = _viewModelLocator.hexViewModel as HexViewModel;
            var iview = _viewModelLocator.infoViewModel as InfoViewModel;

            // Clearing the selection first means an artifact of an unmatched type leaves no stale
            // disk or sector range from a previous selection.
            _exploration.StartSector = null;
            _exploration.ActiveDisk = "";
            _exploration.SectorCount = null;

            // An artifact of a type none of the checks below match sends this empty array to the
            // hex view, while a root sends null instead.
            byte[] data = new byte[0];

            // GetType() equality matches only the exact class, so a subclass of these artifact
            // types falls through to the empty-array case.
            if (artifact.GetType() == typeof(RootArtifact))
            {
                data = null;
                _exploration.StartSector = null;
                _exploration.SectorCount = null;
                _exploration.ActiveDisk = null;
            }

            if (artifact.GetType() == typeof(DiskArtifact))
            {
                var da = artifact as DiskArtifact;
                DiskInfo di = da.DiskInformation;
                // A disk shows its first sector, which holds the partition table that
                // EnumerateDisk parses.
                data = _activeDataProviderPlugin.ReadSector(di, 0, 1);
                _exploration.StartSector = 0;
                _exploration.SectorCount = 1;
                _exploration.ActiveDisk = da.Name;
            }

            if (artifact.GetType() == typeof(PartitionArtifact))
            {
                var pa = artifact as PartitionArtifact;
                // The parent disk supplies the DiskInfo that ReadSector needs; when none is found
                // the panels are left as they were and nothing else is updated.
                DiskArtifact da = GetParentDisk(pa);
                if (da == null)
                    return;
                DiskInfo di = da.DiskInformation;
                // EnumerateDisk names each partition after its type, so this is the MBR entry for
                // a dynamic volume; it has no sectors of its own to show, and SectorCount is set
                // to 0 rather than null.
                if (pa.Name == "WindowsDynamicVolume")
                {
                    data = null;
                    _exploration.StartSector = null;
                    _exploration.SectorCount = 0;
                }
                else
                {
                    // These are the sectors that hold the record itself, not the partition
                    // contents: an MBR entry has StartSector 0 and count 1 from EnumerateDisk,
                    // while a GPT container gets header plus table sectors from ProcessGpt.
                    data = _activeDataProviderPlugin.ReadSector(di, pa.StartSector, (uint)pa.SectorCount);
                    _exploration.StartSector = pa.StartSector;
                    _exploration.SectorCount = (uint)pa.SectorCount;
                }
                _exploration.ActiveDisk = da.Name;
            }

            // The hex view is filled first, then the info panel, then the helper list for the same
            // artifact.
            hex.SetContent(data);

            iview.TellMeAbout(artifact);

            HelperFactory(artifact);
        }

        /// <summary>
        /// Given an artifact, walk up the tree of objects to find the parent disk
        /// </summary>
        /// <param name="artifact">artifact we know about</param>
        /// <returns>our Disk Artifact, null if not found</returns>
        private DiskArtifact GetParentDisk(IArtifact artifact)
        {
            // The search starts at the artifact's parent, so a DiskArtifact passed in is not
            // returned as itself; only disks higher up the Parent chain are found.
            IArtifact ia = artifact.Parent;
            while (ia.GetType() != typeof(DiskArtifact))
            {
                ia = ia.Parent;
                // Reaching the top of the chain without meeting a disk yields null, which Display
                // checks for before reading.
                if (ia == null)
                    return null;
            }

            return (DiskArtifact)ia;
        }

        ////////////////////////////////////////////////////////////////
        /// Accessors

        public string ActiveExplorationName
        {
            get { return _activeExplorationName; }
            set
            {
                // The setter also copies the name into the store, so the engine and the
                // Exploration carry the same exploration name.
                _activeExplorationName = value;
                _exploration.ExplorationName = value;
            }
        }

        public Dictionary<string, IDataProviderPlugin> Plugins
        {
            get { return _plugins; }
            // Replacing the dictionary replaces the set that GetDataProviderList and
            // ProcessNewProvider look up names in.
            set { _plugins = value; }
        }

        public bool DataProviderOnline
        {
            get { return _dataProviderOnline; }
            // ProcessNewProvider does nothing while this is false.
            set { _dataProviderOnline = value; }
        }

        public string ActiveDataProvider
        {
            get { return _activeDataProvider; }
            // This name is the key ProcessNewProvider uses to pick the plugin out of Plugins.
            set { _activeDataProvider = value; }
        }

        ////////////////////////////////////////////////////////////////
        /// private methods

        /// <summary>
        /// Determine if we are running with elevated privileges
        /// </summary>
        /// <returns>true is admin</returns>
        private bool IsAdministrator()
        {
            // The check uses the current process token, so the answer depends on how the process
            // was launched, not only on the account's group membership.
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            // A true result lets GetDataProviders keep plugins that set needsAdmin.
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Load data provider plugins
        /// </summary>
        /// <returns>true on success</returns>
        private bool GetDataProviders()
        {
            // Plugins are loaded from a folder named Plugins, a relative path resolved against the
            // process's current directory.
            try
            {
                //Add all plugins
                ICollection<IDataProviderPlugin> plugins =
                    GenericPluginLoader<IDataProviderPlugin>.LoadPlugins("Plugins");
                // Dictionary.Add throws on a name already present, so a second plugin with the
                // same Name ends the loop and lands in the catch block.
                foreach (IDataProviderPlugin p in plugins)
                {
                    // A plugin that does not need admin rights is always kept; one that does is
                    // kept only when IsAdministrator reports the Administrators role.
                    if (!p.needsAdmin || IsAdministrator())
                        this.Plugins.Add(p.Name, p);
                }
            }
            catch (Exception e)
            {
                // the providers found before the failure stay; the cause goes to the debug trace
                AddToDebugTrace("Error loading data providers: " + e.Message);
            }

            // The result reflects whatever is in Plugins at this point, so a partial load with one
            // or more providers still counts as success.
            if (this.Plugins.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Make sure the application had a place to store its database
        /// </summary>
        private void CheckUserDirectory()
        {
            // The setting is read by key and compared with an empty string, which stands for "no
            // location chosen yet".
            string dbDir = Properties.Settings.Default["databaseLocation"].ToString();

            // Only an unset location gets the default under the roaming application-data folder; a
            // configured path is never created here.
            if (dbDir == "")
            {
                // try a default location in the appdata
                var dbDirTemp = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                    "\\Live Forensics\\File System Explorer\\Explorations";
                // DirectoryInfo.Create builds every missing folder along the path, so the nested
                // default folders appear in one call.
                if (!Directory.Exists(dbDirTemp))
                {
                    var dirInfo = new DirectoryInfo(dbDirTemp);
                    dirInfo.Create();
                }
                // The location is stored only once the folder is confirmed to exist, and saving it
                // means later runs skip this branch.
                if (Directory.Exists(dbDirTemp))
                {
                    dbDir = dbDirTemp;
                    Properties.Settings.Default.databaseLocation = dbDirTemp;
                    Properties.Settings.Default.Save();
                }
            }

            // A configured folder that does not exist is only logged; the constructor carries on
            // and starts the database service regardless.
            if (dbDir == "" || !Directory.Exists(dbDir))
            {
                AddToDebugTrace("Error - Exploration Directory doesn't exist: " + dbDir);
                return;
            }

            AddToDebugTrace("Exploration Directory: " + dbDir);
        }

        /// <summary>
        /// Manage accessing the proper view model.
        /// </summary>
        /// <param name="message">What to add</param>
        public void AddToDebugTrace(string message)
        {
            // Every trace message goes through the debug-trace view model held by the locator, so
            // this works only once _viewModelLocator is assigned.
            var db = _viewModelLocator.dbViewModel as DebugTraceViewModel;
            db.Append(message);
        }

        ////////////////////////////////////////////////////////////////
        /// Public methods

        /// <summary>
        /// Get a list from the plugin dictionary. Mostly used for the UI.
        /// </summary>
        /// <returns>List of plugin names</returns>
        public List<string> GetDataProviderList()
        {
            // Names come out in the dictionary's enumeration order, which is the order the UI list
            // shows.
            var list = new List<string>();
            foreach (var item in this.Plugins)
            {
                list.Add(item.Key);
            }

            return list;
        }

        /// <summary>
        /// The active data provider has changed.  Go get the artifacts associated with it.
        /// Determine if we are replacing an existing exploration.
        /// </summary>
        public void ProcessNewProvider()
        {
            // safety check, in case we change our mind
            if (DataProviderOnline == false || _activeDataProvider == null)
                return;

            // The dictionary indexer throws when the active name is not a key, so
            // ActiveDataProvider must hold one of the names from GetDataProviderList.
            _activeDataProviderPlugin = Plugins[_activeDataProvider];
            // Do is called on the chosen plugin each time a provider is processed, before the
            // engine reads its name or asks it for disks.
            _activeDataProviderPlugin.Do();

            // The local machine needs no name prompt: it always uses the fixed exploration name
            // "Local Machine" and replaces any earlier data stored under it.
            if (_activeDataProviderPlugin.Name == "Local Machine")
            {
                bool found = false;

                // Setting the flag makes the check at the end of this method enumerate the
                // provider at once.
                _activeExplorationHasChanged = true;
                ActiveExplorationName = "Local Machine";

                // Flushing the stored exploration first means the new enumeration replaces the
                // earlier artifacts rather than adding to them.
                _exploration.FlushExploration(ActiveExplorationName);

                // see if "Local Machine" is in the database collection
                var col = _exploration.GetExplorations();
                // GetExplorations can return null, for example with no saved explorations, so an
                // empty collection is built to add to.
                if (col == null)
                {
                    col = new ExplorationCollection();
                    col.Explorations = new List<ExplorationRecord>();
                }

                // An existing record with this name is refreshed with a new date and Guid instead
                // of being added a second time.
                foreach (var item in col.Explorations)
                {
                    if (item.Name == ActiveExplorationName)
                    {
                        item.CreateDate = DateTime.Now;
                        item.Identifier = Guid.NewGuid();
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    var eTemp = new ExplorationRecord();
                    eTemp.Name = ActiveExplorationName;
                    eTemp.CreateDate = DateTime.Now;
                    eTemp.Identifier = Guid.NewGuid();
                    col.Explorations.Add(eTemp);
                }

                // The whole collection, changed or new, is written back to the store.
                _exploration.UpdateExplorations(col);
            }
            else
            {
                // we need to present a small form asking for the name.  One of the parameters will
                // be the list of names we currently have
                List<string> nameList = new List<string>();
                // The dialog is given the names already in use so it can show them; a null
                // collection leaves the list empty.
                ExplorationCollection col = _exploration.GetExplorations();
                if (col != null)
                {
                    foreach (ExplorationRecord er in col.Explorations)
                    {
                        nameList.Add(er.Name);
                    }
                }

                // the dialog's Closing handler enumerates; a flag left by an earlier exploration must not
                _activeExplorationHasChanged = false;

                // Show is non-modal, so this method goes on to the check at the end while the
                // dialog is still open.
                ExplorationNameDialog end = new ExplorationNameDialog(nameList);
                end.Show();

                // this got weird because of events and variable scope
                end.Closing += (sender, e) =>
                {
                    // at this point the Form is closed
                    // check for cancel

                    ExplorationNameDialog end2 = sender as ExplorationNameDialog;

                    // A canceled dialog leaves the exploration and the tree untouched.
                    if (end2.canceled == false)
                    {
                        bool found = false;

                        _activeExplorationHasChanged = true;
                        // Setting the name also updates _exploration through the
                        // ActiveExplorationName setter.
                        ActiveExplorationName = end2.explorationName;

                        // col was captured by the lambda, so a null collection seen before the
                        // dialog opened is replaced here.
                        if (col == null)
                        {
                            col = new ExplorationCollection();
                            col.Explorations = new List<ExplorationRecord>();
                        }

                        // Only when the user asks to overwrite are the stored data flushed and a
                        // matching record refreshed; otherwise found stays false and a new record
                        // with this name is appended.
                        if (end2.overwriteExisting)
                        {
                            _exploration.FlushExploration(ActiveExplorationName);

                            foreach (var item in col.Explorations)
                            {
                                if (item.Name == ActiveExplorationName)
                                {
                                    item.CreateDate = DateTime.Now;
                                    item.Identifier = Guid.NewGuid();
                                    found = true;
                                    break;
                                }
                            }
                        }

                        if (!found)
                        {
                            var eTemp = new ExplorationRecord();
                            eTemp.Name = ActiveExplorationName;
                            eTemp.CreateDate = DateTime.Now;
                            eTemp.Identifier = Guid.NewGuid();
                            col.Explorations.Add(eTemp);
                        }

                        // The collection is saved before enumeration, so the record exists in the
                        // store while the tree is being built.
                        _exploration.UpdateExplorations(col);

                        // For named explorations, enumeration happens here, after the user
                        // confirms the dialog, rather than in the check at the end of
                        // ProcessNewProvider.
                        EnumerateNewProvider();
                    }
                    else 
                    {
                        // Clearing the flag on cancel keeps a later call from treating this
                        // exploration as changed.
                        _activeExplorationHasChanged = false;
                        return;
                    }
                 };
            }

            // For the dialog path the flag is still false at this point because the dialog has not
            // closed, so only the Local Machine path enumerates here.
            if (_activeExplorationHasChanged)
                EnumerateNewProvider();
        }
 
        /// <summary>
        /// We are changing what we are looking at.  Reset the tree.
        /// </summary>
        private void EnumerateNewProvider()
        {
            // Disks are added through the engine view model, which takes both the new disk and its
            // root parent.
            var eVM = _viewModelLocator.engineViewModel as EngineViewModel;

            // For the local machine the root is stored marked enumerated and expanded, and each
            // physical disk becomes an unexpanded child that Enumerate breaks down later.
            if (_activeDataProviderPlugin.Name == "Local Machine")
            {
                RootArtifact ra = new RootArtifact();
                ra.Name = "Local Machine";
                ra.Enumerated = true;
                ra.Expanded = true;
                _exploration.NewArtifact(ra);

                List<DiskInfo> diskList = _activeDataProviderPlugin.GetPhysicalDisks();
                foreach (DiskInfo di in diskList)
                {
                    // Reported and discovered sizes are both logged; ProcessGpt later uses
                    // whichever of the two is larger.
                    AddToDebugTrace(di.Name + " reported size:    " + di.Size);
                    AddToDebugTrace(di.Name + " discovered size: " + di.ActualSize);

                    // strip the \\.\ device prefix from the name

                    string temp = di.Name;
                    // The serial number is trimmed on the plugin's DiskInfo object itself, not on
                    // a copy made here.
                    di.SerialNumber = di.SerialNumber.Trim();

                    // The C# literal is the four-character device prefix \\.\, so a name like
                    // \\.\PhysicalDrive0 becomes PhysicalDrive0 in the tree.
                    if (temp.StartsWith("\\\\.\\"))
                    {
                        temp = temp.Substring(4);
                    }

                    DiskArtifact da = new DiskArtifact { Enumerated = false, Name = temp };
                    da.DiskInformation = di;
                    da.Expanded = true;

                    // The tree node name is the shortened name, while DiskInformation keeps the
                    // full device name for later sector reads.
                    eVM.AddArtifact(da, ra);
                }
            }
            else
            {
                // This is the WPF file dialog, whose ShowDialog returns a nullable bool.
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

                // Set filter for file extension and default file extension
                List<string> theList = _activeDataProviderPlugin.FileExtensions;
                // Entry 0 of FileExtensions is the default extension and every later entry is
                // appended to the filter, so fewer than two entries means nothing to open and no
                // tree is built.
                if (theList.Count < 2)
                    return;

                // Example: ["img", "Disk image|*.img"] gives DefaultExt "img" and Filter "Disk
                // image|*.img"; entries are joined with no separator, so each extra one must begin
                // with its own "|".
                dlg.DefaultExt = theList[0];
                dlg.Filter = "";
                for (int i = 1; i < theList.Count; i++)
                    dlg.Filter += theList[i];

                // Display OpenFileDialog by calling ShowDialog method
                Nullable<bool> result = dlg.ShowDialog();

                // Load the selected file
                if (result == true)
                {
                    // Open document
                    string filename = dlg.FileName;
                    // an image the plug-in cannot read gives no disks to list
                    if (!_activeDataProviderPlugin.Load(filename))
                        return;

                    // The file-based root is stored enumerated but not expanded, and its disks are
                    // added unexpanded with serial numbers left untrimmed.
                    RootArtifact ra = new RootArtifact();
                    ra.Name = _activeDataProviderPlugin.Name;
                    ra.Enumerated = true;
                    _exploration.NewArtifact(ra);

                    List<DiskInfo> diskList = _activeDataProviderPlugin.GetPhysicalDisks();
                    foreach (DiskInfo di in diskList)
                    {
                        // strip the \\.\ device prefix from the name

                        string temp = di.Name;
                        // The same \\.\ prefix is removed here as in the local-machine branch.
                        if (temp.StartsWith("\\\\.\\"))
                        {
                            temp = temp.Substring(4);
                        }

                        DiskArtifact da = new DiskArtifact { Enumerated = false, Name = temp };
                        da.DiskInformation = di;
                        // Each disk is attached to the root stored just above.
                        eVM.AddArtifact(da, ra);
                    }
                }
            }
        }

        /// <summary>
        /// given an artifact in the explorer tree we route that to different routines to do the enumeration
        /// </summary>
        /// <param name="artifact">artifact from the tree window</param>
        public void Enumerate(IArtifact artifact)
        {
            // Every selection, whatever its type, starts by clearing the active disk, the sector
            // range and any hex selection range.
            _exploration.StartSector = null;
            _exploration.ActiveDisk = "";
            _exploration.SectorCount = null;
            _exploration.SelectionStartSector = null;
            _exploration.SelectionLength = null;

            var hex = _viewModelLocator.hexViewModel as HexViewModel;
            var iview = _viewModelLocator.infoViewModel as InfoViewModel;

            DiskArtifact da = artifact as DiskArtifact;
            // A disk is enumerated only when both panels' view models are present and the disk
            // carries DiskInfo; otherwise it goes straight to Display at the end.
            if ((da != null) && (hex != null) && (iview != null))
            {
                DiskInfo di = da.DiskInformation;
                if (di != null)
                {
                    // EnumerateDisk adds one partition artifact per recognised MBR entry; the disk
                    // is marked enumerated even if the boot sector could not be read.
                    EnumerateDisk(da);

                    da.Enumerated = true;

                    iview.TellMeAbout(da);

                    // Display at the end calls TellMeAbout and HelperFactory again for the same
                    // artifact, so the helper list is rebuilt a second time.
                    HelperFactory(da);
                }
            }

            PartitionArtifact pa = artifact as PartitionArtifact;
            if (pa != null)
            {
                // Partition types other than GPT protective and dynamic volume produce no
                // children, yet they are still marked enumerated.
                EnumeratePartition(pa);

                pa.Enumerated = true;
            }

            // Display runs for every artifact, including roots, after any enumeration has added
            // children.
            Display(artifact);
        }

        /// <summary>
        /// Given an artifact, we determine the tyoe and break it down into the next
        /// logical sub-artifact
        /// </summary>
        /// <param name="pa">artifact we want to enumerate</param>
        private void EnumeratePartition(PartitionArtifact pa)
        {
            // Only the two container types have nested structures to parse; every other partition
            // type is left as it is.
            switch (pa.PartitionType)
            {
                case PartitionType.GptProtective:
                    ProcessGpt(pa);
                    break;

                case PartitionType.WindowsDynamicVolume:
                    ProcessDynamicVolume(pa);
                    break;
            }
        }

        /// <summary>
        /// Given an implied Windows Dynamic Volume partition, this will gather all the
        /// necessary sub-partitions
        /// </summary>
        /// <param name="pa">partition artifact</param>
        private void ProcessDynamicVolume(PartitionArtifact pa)
        {
            // The dynamic-volume metadata is read from the same disk as the MBR entry being
            // expanded.
            DiskArtifact da = GetParentDisk(pa);
            DiskInfo di = da.DiskInformation;
            byte[] data;
            PartitionArtifact partition;

            // read the sector and parse the private header
            data = _activeDataProviderPlugin.ReadSector(di, 6, 1);
            // Any failed read stops the walk; the artifacts stored before that point stay in the
            // tree.
            if (data == null)
                return;
            // LogicalDiskManager parses the private header from the sector-6 read, and later steps
            // read its fields.
            LogicalDiskManager ldm = new LogicalDiskManager(data);

            // Each metadata block becomes a child of the container entry, named so HelperFactory
            // can pick its field layout.
            partition = new PartitionArtifact();
            partition.VBlockItem = ldm.PrivateHeader;
            partition.Parent = pa;
            partition.Name = "PRIVHEAD";
            partition.Enumerated = true;
            partition.Expanded = true;
            // The PRIVHEAD artifact covers just sector 6, so Display reads only that sector when
            // it is selected.
            partition.StartSector = 6;
            partition.SectorCount = 1;
            partition.Offset = 0;
            partition.PartitionType = PartitionType.WindowsDynamicVolume;
            _exploration.NewArtifact(partition);

            // read the table of contents
            ulong start = ldm.PrivateHeader.PrivateRegionStart + ldm.PrivateHeader.PrimaryTocLba;
            // The TOC sits at a private-region-relative LBA, e.g. PrivateRegionStart 100 and
            // PrimaryTocLba 2 give sector 102.
            data = _activeDataProviderPlugin.ReadSector(di, start, 1);
            if (data == null)
                return;

            // ProcessToc fills LdmTocBlock, whose ConfigStart gives the next read position.
            ldm.ProcessToc(data);

            partition = new PartitionArtifact();
            partition.VBlockItem = ldm.LdmTocBlock;
            partition.Parent = pa;
            partition.Enumerated = true;
            partition.Name = "TOCBLOCK";
            partition.StartSector = start;
            partition.SectorCount = 1;
            partition.Offset = 0;
            partition.PartitionType = PartitionType.WindowsDynamicVolume;
            _exploration.NewArtifact(partition);

            // assume that the config section is the next thing we want to interogate
            start = ldm.PrivateHeader.PrivateRegionStart + ldm.LdmTocBlock.ConfigStart;
            // The VMDB is read from the private region start plus the config start taken from the
            // TOC block.
            data = _activeDataProviderPlugin.ReadSector(di, start, 1);
            if (data == null)
                return;
            // ProcessVmdb fills LdmVmdb, whose first-block offset, last sequence number and block
            // size drive the read below.
            ldm.ProcessVmdb(data);

            partition = new PartitionArtifact();
            partition.VBlockItem = ldm.LdmVmdb;
            partition.Parent = pa;
            partition.Name = "VMDB";
            partition.Enumerated = true;
            partition.StartSector = start;
            partition.SectorCount = 1;
            partition.Offset = 0;
            partition.PartitionType = PartitionType.WindowsDynamicVolume;
            _exploration.NewArtifact(partition);

            // next we look at all the vblocks in the data area
            // NOTE: this assumes vblocks are written sequentially and that there is no break

            ulong vfirst = start + ldm.LdmVmdb.FirstVblkOffset / di.BytesPerSector;
            // Worked example: with FirstVblkOffset 512 and 512-byte sectors, vfirst is start + 1;
            // with SequenceNumberOfLastVblk 100 and 128-byte blocks (4 per sector), numvs is (100
            // − 4) / 4 = 24 sectors, all unsigned integer division.
            uint numvs = (ldm.LdmVmdb.SequenceNumberOfLastVblk - 4) / (di.BytesPerSector / ldm.LdmVmdb.SizeOfVblk);
            // All block sectors are read in one call and handed to ProcessVblocks as a single
            // buffer.
            data = _activeDataProviderPlugin.ReadSector(di, vfirst, numvs);
            if (data == null)
                return;

            ldm.ProcessVblocks(data);

            foreach (IVBlock ivb in ldm.BlockList)
            {
                // Each block's header offset is split into a sector and a byte within it, e.g.
                // offset 1300 with 512-byte sectors gives sector 2, byte 276.
                uint vbblock = ivb.Header.Offset;
                uint vbsector = vbblock / di.BytesPerSector;
                uint vboffset = vbblock % di.BytesPerSector;

                partition = new PartitionArtifact();
                partition.VBlockItem = ivb;

                // A partition record also gets a child artifact whose PartitionStartSector is the
                // public region start plus the record's DiskOffsetLba, e.g. 63 + 2048 = 2111.
                VblkPartition vbp = ivb as VblkPartition;
                if (vbp != null)
                {
                    ulong diskOffset = ldm.PrivateHeader.PublicRegionStart + vbp.DiskOffsetLba;
                    PartitionArtifact partitionSecondary = new PartitionArtifact();
                    // The child's parent is the record artifact created just above, which is
                    // stored later in this same pass.
                    partitionSecondary.Parent = partition;
                    partitionSecondary.Name = "found new partition";
                    partitionSecondary.PartitionStartSector = diskOffset;
                    _exploration.NewArtifact(partitionSecondary);
                }

                partition.Parent = pa;
                partition.Enumerated = true;
                // The record type's enum name is what HelperFactory switches on, such as
                // VblkVolume or VblkPartition.
                partition.Name = ivb.Header.RecordType.ToString();
                // The record's bytes are at vfirst + vbsector, starting vboffset bytes in and
                // SizeOfVblk bytes long.
                partition.StartSector = vfirst + vbsector;
                partition.SectorCount = 1;
                partition.Offset = vboffset;
                partition.ArtifactSize = ldm.LdmVmdb.SizeOfVblk;
                partition.PartitionType = PartitionType.WindowsDynamicVolume;
                _exploration.NewArtifact(partition);
            }
        }

        /// <summary>
        /// Handle a GPT partition type and extract all nested artifacts
        /// </summary>
        /// <param name="pa">partition we are looking at</param>
        private void ProcessGpt(PartitionArtifact pa)
        {
            // The GPT header sector is the first sector of the protective MBR entry's partition.
            DiskArtifact da = GetParentDisk(pa);
            DiskInfo di = da.DiskInformation;
            byte[] data = _activeDataProviderPlugin.ReadSector(
                di, pa.PartitionStartSector, 1);
            if (data == null)
                return;

            // process the GPT header
            GptPartitionTable gtable = new GptPartitionTable(data);

            // we know how big the GPT array is. go out past the header and pull in the array
            ulong arrayBytes = (ulong)gtable.EntrySize * gtable.NumberOfEntries;
            // The array size is checked against the larger of the two disk sizes before it is
            // turned into a sector count.
            ulong diskBytes = Math.Max(Convert.ToUInt64(di.Size), Convert.ToUInt64(di.ActualSize));
            if (arrayBytes > diskBytes)
                return;
            // Integer division truncates: 128 entries of 128 bytes are 16384 bytes, which is 32
            // sectors of 512 bytes.
            ulong arraySectors = arrayBytes / di.BytesPerSector;
            // ReadSector takes a uint sector count, so a larger array is not read.
            if (arraySectors > uint.MaxValue)
                return;
            uint numSectorsCount = (uint)arraySectors;
            // The entry array is read from the header's StartingLba, not from the sector after the
            // header.
            data = _activeDataProviderPlugin.ReadSector(di, gtable.StartingLba, numSectorsCount);
            if (data == null)
                return;
            // ProcessEntries fills PartitionRecordList from the array buffer.
            gtable.ProcessEntries(data);

            // record each of the individual partition records
            uint index = 0;
            // Each entry returned in PartitionRecordList becomes a child of the protective entry.
            foreach (var item in gtable.PartitionRecordList)
            {
                PartitionArtifact partition = new PartitionArtifact();
                partition.Parent = pa;
                partition.Name = item.Name;
                // The entry's byte offset is split into a sector and a byte within it: Offset 640
                // with 512-byte sectors gives PartitionStartSector + 1 and Offset 128.
                partition.StartSector = pa.PartitionStartSector + item.Offset / di.BytesPerSector;
                partition.Offset = item.Offset % di.BytesPerSector;
                partition.PartitionStartSector = item.FirstLba;
                // The count is LastLba minus FirstLba, e.g. 2048 and 4095 give 2047.
                partition.PartitionSectorCount = item.LastLba - item.FirstLba;
                partition.PartitionTypeGuid = item.PartitionTypeGuid;
                partition.UniqueGuid = item.UniqueGuid;
                partition.GptFlags = item.Flags;
                partition.Expanded = true;
                _exploration.NewArtifact(partition);

                // entries up to this one, unused slots before it included
                index = item.Offset / gtable.EntrySize + 1;
            }

            // figure out how many sectors the GPT table takes up
            ulong s = gtable.EntrySize * index / di.BytesPerSector;
            // The sector count is rounded up: EntrySize 128 with index 4 is exactly 512 bytes, one
            // sector, while index 5 is 640 bytes, two sectors.
            if (gtable.EntrySize * index % di.BytesPerSector != 0)
                s += 1;
            // The container's own range is moved to the header sector plus the used table sectors,
            // so Display then reads s + 1 sectors; five entries give 3.
            pa.StartSector = pa.PartitionStartSector;
            pa.SectorCount = s + 1;
        }

        /// <summary>
        /// Extract the four partition records from the boot sector of a disk.
        /// Each of these partitions are treated as sub-artifacts of the disk
        /// </summary>
        /// <param name="da">disk being looked at</param>
        private void EnumerateDisk(DiskArtifact da)
        {
            // The disk's partition table is read from sector 0 and parsed into up to four records.
            DiskInfo di = da.DiskInformation;
            byte[] data = _activeDataProviderPlugin.ReadSector(di, 0, 1);
            if (data == null)
            {
                return;
            }

            // PartitionTable parses the four MBR records from the boot-sector buffer.
            PartitionTable pt = new PartitionTable(data);

            foreach (PartitionRecord item in pt.PartitionRecordList)
            {
                // Entries whose type is Unknown are skipped, so empty slots do not become tree
                // nodes.
                if (item.FileSystem != PartitionType.Unknown)
                {
                    PartitionArtifact pa = new PartitionArtifact();
                    pa.Parent = da;
                    // The artifact's own range is the MBR entry at item.Offset in sector 0;
                    // PartitionStartSector and PartitionSectorCount describe the area the entry
                    // points to.
                    pa.StartSector = 0;
                    pa.SectorCount = 1;
                    pa.Offset = item.Offset;
                    // Naming the artifact after its type is why Display and HelperFactory see
                    // "WindowsDynamicVolume" as the name of a dynamic-volume container.
                    pa.Name = item.FileSystem.ToString();
                    pa.PartitionType = item.FileSystem;
                    // 0x80 is the MBR active-partition marker; any other value counts as not
                    // bootable.
                    pa.Bootable = item.BootIndicator == 0x80;
                    pa.PartitionStartSector = item.StartSector;
                    pa.PartitionSectorCount = item.SectorCount;
                    pa.Expanded = true;
                    _exploration.NewArtifact(pa);
                }
            }

            da.Expanded = true;
        }

        /// <summary>
        /// Factory for the different helper formats.
        /// </summary>
        /// <param name="artifact">source artifact</param>
        public void HelperFactory(IArtifact artifact)
        {
            // The helper list and title are cleared first, so each call fully replaces the
            // previous helpers.
            _exploration.FlushHelperItems();

            _exploration.HelperTitle = "";

            // The as-casts here match subclasses too, unlike the exact type checks in Display.
            RootArtifact ra = artifact as RootArtifact;
            if (ra != null)
            {
                _exploration.HelperTitle = "Root Record";
            }

            DiskArtifact da = artifact as DiskArtifact;
            if (da != null)
            {
                AddDisk(da);
                _exploration.HelperTitle = "Boot Record";
            }

            PartitionArtifact pa = artifact as PartitionArtifact;
            if (pa != null)
            {
                // The dynamic-volume container entry gets a title but no field breakdown.
                if (pa.Name == "WindowsDynamicVolume")
                {
                    _exploration.HelperTitle = "No Information";
                    return;
                }

                // Child records of a dynamic volume are told apart by name; a name not listed
                // below adds no helpers and leaves the title empty.
                if (pa.PartitionType == PartitionType.WindowsDynamicVolume)
                {
                    switch (pa.Name)
                    {
                        case "PRIVHEAD":
                            _exploration.HelperTitle = "Windows Dynamic Volume - Private Header";
                            AddPrivHead(pa);
                            break;

                        case "TOCBLOCK":
                            _exploration.HelperTitle = "Windows Dynamic Volume - Toc Block";
                            AddTocBlock(pa);
                            break;

                        case "VMDB":
                            _exploration.HelperTitle = "Windows Dynamic Volume - Vmdb";
                            AddVmdb(pa);
                            break;

                        case "VblkVolume":
                            _exploration.HelperTitle = "Windows Dynamic Volume - Volume";
                            AddVblkVolume(pa);
                            break;

                        case "VblkPartition":
                            _exploration.HelperTitle = "Windows Dynamic Volume - Partition";
                            AddVblkPartition(pa);
                            break;

                        case "VblkComponent":
                            _exploration.HelperTitle = "Windows Dynamic Volume - Component";
                            AddVblkComponent(pa);
                            break;
                          
                        case "VblkDisk1":
                            _exploration.HelperTitle = "Windows Dynamic Volume - Disk 1";
                            AddVblkDisk1(pa);
                            break;

                        case "VblkDiskGroup1":
                            _exploration.HelperTitle = "Windows Dynamic Volume - Disk Group 1";
                            AddVblkDiskGroup1(pa);
                            break;
                    }
                }
                else
                {
                    // Every other partition, whatever its type, is described with the GPT header
                    // and entry layout built by AddPartition.
                    AddPartition(pa);
                    _exploration.HelperTitle = "Partition Record";
                }
            }
        }

        private void AddVblkDiskGroup1(PartitionArtifact pa)
        {
            // The fixed header fields start at the record's byte offset in its sector and take
            // 4+4+4+2+2+2+1+1+4 = 24 bytes, laid out in order with s advanced after each.
            VblkDiskGroup1 vdg1 = pa.VBlockItem as VblkDiskGroup1;
            List<uint> l = vdg1.MarkerList;

            ulong s = pa.Offset;

            int index = 0;
            HelperItem root = AddItem(
                "DiskGroup1 (Note: Data is Big Endian)", null, s, s + 127, true);

            AddItem("Signature", root, s, s + 3);

            s += 4;
            AddItem("Sequence Number", root, s, s + 3);

            s += 4;
            AddItem("Group Number", root, s, s + 3);

            s += 4;
            AddItem("Record Number", root, s, s + 1);

            s += 2;
            AddItem("Number of Records", root, s, s + 1);

            s += 2;
            AddItem("Update Status", root, s, s + 1);

            s += 2;
            AddItem("Flags", root, s, s);

            s += 1;
            AddItem("Type", root, s, s);

            s += 1;
            AddItem("Length", root, s, s + 3);

            s += 4;
            // From here each field takes two MarkerList values, start then end, relative to byte
            // 24 of the record; C# evaluates arguments left to right, so markers 0 and 3 mark
            // bytes Offset+24 to Offset+27.
            AddItem("Object Id", root, s + l[index++], s + l[index++]);
            AddItem("Name", root, s + l[index++], s + l[index++]);
            AddItem("Guid", root, s + l[index++], s + l[index++]);
            AddItem("Commit Transaction Id", root, s + l[index++], s + l[index++]);
            // Optional fields exist only when their header flag bit is set, and index keeps
            // running, so these checks must stay in this order to line up with MarkerList.
            if ((vdg1.Header.Flags & 0x08) != 0)
            {
                AddItem("Number of Configs", root, s + l[index++], s + l[index++]);
                AddItem("Number of Logs", root, s + l[index++], s + l[index++]);
            }
            if ((vdg1.Header.Flags & 0x10) != 0)
            {
                AddItem("Minors", root, s + l[index++], s + l[index++]);
            }
        }

        private void AddVblkDisk1(PartitionArtifact pa)
        {
            // Same 24-byte header as the other record layouts, followed by six marker-located
            // fields that need twelve marker values.
            VblkDisk1 vd1 = pa.VBlockItem as VblkDisk1;
            List<uint> l = vd1.MarkerList;
            ulong s = pa.Offset;

            int index = 0;
            HelperItem root = AddItem(
                "Disk1 (Note: Data is Big Endian)", null, s, s + 127, true);

            AddItem("Signature", root, s, s + 3);

            s += 4;
            AddItem("Sequence Number", root, s, s + 3);

            s += 4;
            AddItem("Group Number", root, s, s + 3);

            s += 4;
            AddItem("Record Number", root, s, s + 1);

            s += 2;
            AddItem("Number of Records", root, s, s + 1);

            s += 2;
            AddItem("Update Status", root, s, s + 1);

            s += 2;
            AddItem("Flags", root, s, s);

            s += 1;
            AddItem("Type", root, s, s);

            s += 1;
            AddItem("Length", root, s, s + 3);

            s += 4;
            // Field offsets come from marker pairs in list order; MarkerList indexing throws if
            // the list holds fewer values than the fields read.
            AddItem("Object Id", root, s + l[index++], s + l[index++]);
            AddItem("Name", root, s + l[index++], s + l[index++]);
            AddItem("Guid", root, s + l[index++], s + l[index++]);
            AddItem("Last Device Name", root, s + l[index++], s + l[index++]);
            AddItem("Flags", root, s + l[index++], s + l[index++]);
            AddItem("Commit Transaction Id", root, s + l[index++], s + l[index++]);
        }

        private void AddVblkComponent(PartitionArtifact pa)
        {
            // Same header, then nine marker-located fields, with two more when flag bit 0x10 is
            // set.
            VblkComponent vc = pa.VBlockItem as VblkComponent;
            List<uint> l = vc.MarkerList;
            ulong s = pa.Offset;

            int index = 0;
            HelperItem root = AddItem(
                "Component (Note: Data is Big Endian)", null, s, s + 127, true);

            AddItem("Signature", root, s, s + 3);

            s += 4;
            AddItem("Sequence Number", root, s, s + 3);

            s += 4;
            AddItem("Group Number", root, s, s + 3);

            s += 4;
            AddItem("Record Number", root, s, s + 1);

            s += 2;
            AddItem("Number of Records", root, s, s + 1);

            s += 2;
            AddItem("Update Status", root, s, s + 1);

            s += 2;
            AddItem("Flags", root, s, s);

            s += 1;
            AddItem("Type", root, s, s);

            s += 1;
            AddItem("Length", root, s, s + 3);

            s += 4;
            AddItem("Object Id", root, s + l[index++], s + l[index++]);
            AddItem("Name", root, s + l[index++], s + l[index++]);
            AddItem("State", root, s + l[index++], s + l[index++]);
            AddItem("Layout", root, s + l[index++], s + l[index++]);
            AddItem("Flags", root, s + l[index++], s + l[index++]);
            AddItem("Number of Partitions", root, s + l[index++], s + l[index++]);
            AddItem("Commit Transaction Id", root, s + l[index++], s + l[index++]);
            AddItem("Volume Id", root, s + l[index++], s + l[index++]);
            AddItem("Logs Id", root, s + l[index++], s + l[index++]);
            // The stripe fields take the next two marker pairs only when the 0x10 flag is present.
            if ((vc.Header.Flags & 0x10) != 0)
            {
                AddItem("Stripe Size Lba", root, s + l[index++], s + l[index++]);
                AddItem("Number of Columns", root, s + l[index++], s + l[index++]);
            }
        }

        private void AddVblkPartition(PartitionArtifact pa)
        {
            // Same header, then nine marker-located fields; flag bits 0x08 and 0x02 each add one
            // more, read in that order.
            VblkPartition vp = pa.VBlockItem as VblkPartition;
            List<uint> l = vp.MarkerList;
            ulong s = pa.Offset;

            int index = 0;
            HelperItem root = AddItem(
                "Partition (Note: Data is Big Endian)", null, s, s + 127, true);

            AddItem("Signature", root, s, s + 3);

            s += 4;
            AddItem("Sequence Number", root, s, s + 3);

            s += 4;
            AddItem("Group Number", root, s, s + 3);

            s += 4;
            AddItem("Record Number", root, s, s + 1);

            s += 2;
            AddItem("Number of Records", root, s, s + 1);

            s += 2;
            AddItem("Update Status", root, s, s + 1);

            s += 2;
            AddItem("Flags", root, s, s);

            s += 1;
            AddItem("Type", root, s, s);

            s += 1;
            AddItem("Length", root, s, s + 3);

            s += 4;
            AddItem("Object Id", root, s + l[index++], s + l[index++]);
            AddItem("Name", root, s + l[index++], s + l[index++]);
            AddItem("Flags", root, s + l[index++], s + l[index++]);
            AddItem("Commit Transaction Id", root, s + l[index++], s + l[index++]);
            AddItem("Disk Offset Lba", root, s + l[index++], s + l[index++]);
            AddItem("Partition Offset In Column Lba", root, s + l[index++], s + l[index++]);
            AddItem("Size Lba", root, s + l[index++], s + l[index++]);
            AddItem("Component Id", root, s + l[index++], s + l[index++]);
            AddItem("Disk Id", root, s + l[index++], s + l[index++]);
            // The column index pair is read before the hidden-sectors pair, so a record with both
            // flags uses the markers in that order.
            if ((vp.Header.Flags & 0x08) != 0)
            {
                AddItem("Column Index", root, s + l[index++], s + l[index++]);
            }
            if ((vp.Header.Flags & 0x02) != 0)
            {
                AddItem("Hidden Sectors Count", root, s + l[index++], s + l[index++]);
            }
        }

        private void AddVblkVolume(PartitionArtifact pa)
        {
            // Same header, then fourteen marker-located fields; flag bits 0x08, 0x20, 0x80 and
            // 0x02 each add one field.
            VblkVolume vv = pa.VBlockItem as VblkVolume;
            List<uint> l = vv.MarkerList;
            ulong s = pa.Offset;

            int index = 0;
            HelperItem root = AddItem(
                "Volume (Note: Data is Big Endian)", null, s, s + 127, true);

            AddItem("Signature", root, s, s + 3);

            s += 4;
            AddItem("Sequence Number", root, s, s + 3);

            s += 4;
            AddItem("Group Number", root, s, s + 3);

            s += 4;
            AddItem("Record Number", root, s, s + 1);

            s += 2;
            AddItem("Number of Records", root, s, s + 1);

            s += 2;
            AddItem("Update Status", root, s, s + 1);

            s += 2;
            AddItem("Flags", root, s, s);

            s += 1;
            AddItem("Type", root, s, s);

            s += 1;
            AddItem("Length", root, s, s + 3);

            s += 4;
            AddItem("Object Id", root, s + l[index++], s + l[index++]);
            AddItem("Name", root, s + l[index++], s + l[index++]);
            AddItem("Type", root, s + l[index++], s + l[index++]);
            AddItem("Disable Drive Letter Assignment", root, s + l[index++], s + l[index++]);
            AddItem("State", root, s + l[index++], s + l[index++]);
            AddItem("Read Policy", root, s + l[index++], s + l[index++]);
            AddItem("Volume Number", root, s + l[index++], s + l[index++]);
            AddItem("Flags", root, s + l[index++], s + l[index++]);
            AddItem("Number of Components", root, s + l[index++], s + l[index++]);
            AddItem("Commit Transaction Id", root, s + l[index++], s + l[index++]);
            AddItem("Unknown Transaction Id", root, s + l[index++], s + l[index++]);
            AddItem("Size", root, s + l[index++], s + l[index++]);
            AddItem("Partition Type", root, s + l[index++], s + l[index++]);
            AddItem("Guid", root, s + l[index++], s + l[index++]);
            // The optional fields are read in flag order 0x08, 0x20, 0x80, 0x02, and the marker
            // list must follow the same order.
            if ((vv.Header.Flags & 0x08) != 0)
            {
                AddItem("Id 1", root, s + l[index++], s + l[index++]);
            }
            if ((vv.Header.Flags & 0x20) != 0)
            {
                AddItem("Id 2", root, s + l[index++], s + l[index++]);
            }
            if ((vv.Header.Flags & 0x80) != 0)
            {
                AddItem("Column Size Lba", root, s + l[index++], s + l[index++]);
            }
            if ((vv.Header.Flags & 0x02) != 0)
            {
                AddItem("Mount Hint", root, s + l[index++], s + l[index++]);
            }
        }

        private void AddVmdb(PartitionArtifact pa)
        {
            // VMDB ranges are fixed and start at 0, relative to the start of the displayed VMDB
            // sector; bytes 153–160 and 181–188 are given no label.
            HelperItem root = AddItem(
                "VMDB (Note: Data is Big Endian)", null, 0, 196, true);

            AddItem("Signature", root, 0, 3);
            AddItem("Sequence Number Of Last Vblk", root, 4, 7);
            AddItem("Size Of Vblk", root, 8, 11);
            AddItem("First Vblk Offset", root, 12, 15);
            AddItem("Update Status", root, 16, 17);
            AddItem("Major", root, 18, 19);
            AddItem("Minor", root, 20, 21);
            AddItem("Disk Group Name", root, 22, 52);
            AddItem("Disk Group Guid", root, 53, 116);
            AddItem("Committed Sequence", root, 117, 124);
            AddItem("Pending Sequence", root, 125, 132);
            AddItem("Number of Committed Volume Blocks", root, 133, 136);
            AddItem("Number of Committed Component Blocks", root, 137, 140);
            AddItem("Number of Committed Partition Blocks", root, 141, 144);
            AddItem("Number of Committed Disk Blocks", root, 145, 148);
            AddItem("Number of Committed Disk Access Records", root, 149, 152);
            AddItem("Number of Pending Volume Blocks", root, 161, 164);
            AddItem("Number of Pending Component Blocks", root, 165, 168);
            AddItem("Number of Pending Partition Blocks", root, 169, 172);
            AddItem("Number of Pending Disk Blocks", root, 173, 176);
            AddItem("Number of Pending Disk Access Records", root, 177, 180);
            AddItem("Last Access Time", root, 189, 196);
        }

        private void AddPrivHead(PartitionArtifact pa)
        {
            // Private header ranges are fixed byte positions from 0 to 391 inclusive within the
            // displayed sector 6.
            HelperItem root = AddItem(
                "PRIVHEAD (Note: Data is Big Endian)", null, 0, 391, true);

            AddItem("Signature", root, 0, 7);
            AddItem("Checksum", root, 8, 11);
            AddItem("Major", root, 12, 13);
            AddItem("Minor", root, 14, 15);
            AddItem("Timestamp", root, 16, 23);
            AddItem("Sequence Number", root, 24, 31);
            AddItem("Primary Private Header LBA", root, 32, 39);
            AddItem("Secondary Private Header LBA", root, 40, 47);
            AddItem("Disk ID", root, 48, 111);
            AddItem("Host ID", root, 112, 175);
            AddItem("Disk Group ID", root, 176, 239);
            AddItem("Disk Group Name", root, 240, 270);
            AddItem("Bytes per Block", root, 271, 274);
            AddItem("Private Header Flags", root, 275, 278);
            AddItem("Public Region Slice Number", root, 279, 280);
            AddItem("Private Region Slice Number", root, 281, 282);
            AddItem("Public Region Start", root, 283, 290);
            AddItem("Public Region Size", root, 291, 298);
            AddItem("Private Region Start", root, 299, 306);
            AddItem("Private Region Size", root, 307, 314);
            AddItem("Primary Toc Lba", root, 315, 322);
            AddItem("Secondary Toc Lba", root, 323, 330);
            AddItem("Number of Configs", root, 331, 334);
            AddItem("Number of Logs", root, 335, 338);
            AddItem("Config Size", root, 339, 346);
            AddItem("Log Size", root, 347, 354);
            AddItem("Disk Signature", root, 355, 358);
            AddItem("Disk Set Guid", root, 359, 374);
            AddItem("Disk Set Guid Duplicate", root, 375, 391);
        }

        private void AddTocBlock(PartitionArtifact pa)
        {
            // The TOC layout has two 34-byte region entries, config at 36–69 and log at 70–103;
            // bytes 20–35 and a few bytes inside each region are left unlabelled.
            HelperItem root = AddItem(
                "TOCBLOCK (Note: Data is Big Endian)", null, 0, 103, true);
            AddItem("Signature", root, 0, 7);
            AddItem("Checksum", root, 8, 11);
            AddItem("Update Sequence Number", root, 12, 19);

            HelperItem config = AddItem("Config Region", root, 36, 69);
            HelperItem log = AddItem("Log Region", root, 70, 103);

            AddItem("Name", config, 36, 43);
            AddItem("Flags", config, 44, 45);
            AddItem("Start", config, 46, 53);
            AddItem("Size", config, 54, 61);
            AddItem("Copy Number", config, 64, 65);

            AddItem("Name", log, 70, 77);
            AddItem("Flags", log, 78, 79);
            AddItem("Start", log, 80, 87);
            AddItem("Size", log, 88, 95);
            AddItem("Copy Number", log, 98, 99);
        }

        private void AddDisk(DiskArtifact da)
        {
            // The root covers the 64-byte MBR partition table at 0x1be, bytes 446 to 509, which
            // holds four 16-byte entries.
            HelperItem root = new HelperItem();
            root.Name = "PARTITION TABLE";
            root.Expanded = true;
            root.HighlightStart = 0x1be;
            root.HighlightEnd = 0x1be + 64 - 1;
            root.Parent = null;
            _exploration.NewHelper(root);

            // Sector 0 is read again here only to label each entry's type; if it cannot be read,
            // only the root helper is stored.
            byte[] data = _activeDataProviderPlugin.ReadSector(da.DiskInformation, 0, 1);
            if (data == null)
                return;

            for ( uint i=0; i<4; i++ )
            {
                HelperItem manager = new HelperItem();
                manager.Name = "Partition Record " + i;
                manager.Expanded = false;
                manager.Parent = root;
                // Entry i starts at 0x1be + 16 × i; entry 2 spans bytes 478 to 493.
                manager.HighlightStart = 0x1be + i * 16;
                manager.HighlightEnd = manager.HighlightStart + 16 - 1;
                _exploration.NewHelper(manager);

                HelperItem status = new HelperItem();
                status.Name = "Status";
                status.Parent = manager;
                status.HighlightStart = 0x1be + i * 16;
                status.HighlightEnd = status.HighlightStart;
                _exploration.NewHelper(status);

                status = new HelperItem();
                status.Name = "CHS Starting Head";
                status.Parent = manager;
                status.HighlightStart = 0x1be + i * 16 + 1;
                status.HighlightEnd = status.HighlightStart;
                _exploration.NewHelper(status);

                status = new HelperItem();
                status.Name = "CHS Starting Sector (bits 5-0)";
                status.Parent = manager;
                status.HighlightStart = 0x1be + i * 16 + 2;
                status.HighlightEnd = status.HighlightStart;
                _exploration.NewHelper(status);

                // The cylinder range covers two bytes, starting at the byte that also holds the
                // sector bits, because the top two cylinder bits share that byte.
                status = new HelperItem();
                status.Name = "CHS Starting Cylinder (bits 7-6 of left byte are high bits)";
                status.Parent = manager;
                status.HighlightStart = 0x1be + i * 16 + 2;
                status.HighlightEnd = status.HighlightStart + 1;
                _exploration.NewHelper(status);

                // The type byte at offset 4 of the entry is cast straight to PartitionType; a
                // value with no named member prints as its number.
                PartitionType pt = (PartitionType)data[0x1be + i * 16 + 4];
                status = new HelperItem();
                status.Name = "Partition Type (" + pt.ToString() + ")";
                status.Parent = manager;
                status.HighlightStart = 0x1be + i * 16 + 4;
                status.HighlightEnd = status.HighlightStart;
                _exploration.NewHelper(status);

                status = new HelperItem();
                status.Name = "CHS Ending Head";
                status.Parent = manager;
                status.HighlightStart = 0x1be + i * 16 + 5;
                status.HighlightEnd = status.HighlightStart;
                _exploration.NewHelper(status);

                status = new HelperItem();
                status.Name = "CHS Ending Sector (bits 5-0)";
                status.Parent = manager;
                status.HighlightStart = 0x1be + i * 16 + 6;
                status.HighlightEnd = status.HighlightStart;
                _exploration.NewHelper(status);

                status = new HelperItem();
                status.Name = "CHS Ending Cylinder (bits 7-6 of left byte are high bits)";
                status.Parent = manager;
                status.HighlightStart = 0x1be + i * 16 + 6;
                status.HighlightEnd = status.HighlightStart + 1;
                _exploration.NewHelper(status);

                // The entry's last eight bytes hold two 4-byte values, the starting LBA at +8 and
                // the sector count at +12.
                status = new HelperItem();
                status.Name = "LBA of first absolute sector in partition";
                status.Parent = manager;
                status.HighlightStart = 0x1be + i * 16 + 8;
                status.HighlightEnd = status.HighlightStart + 3;
                _exploration.NewHelper(status);

                status = new HelperItem();
                status.Name = "Total Sector Count";
                status.Parent = manager;
                status.HighlightStart = 0x1be + i * 16 + 12;
                status.HighlightEnd = status.HighlightStart + 3;
                _exploration.NewHelper(status);
            }
        }

        private void AddPartition(PartitionArtifact pa)
        {
            // Child artifacts are found by reference equality of Parent; the query is lazy and
            // runs when the loop below enumerates it.
            IEnumerable<IArtifact> myPartitions = _exploration.Artifacts.Where(item => item.Parent == pa);

            HelperItem root = AddItem("GUID PARTITION TABLE", null, 0, 2, true);
            // The GPT header fields cover bytes 0 to 91, the standard 92-byte header.
            HelperItem gptHead = AddItem("GPT Header", root, 0, 91);

            AddItem("Signature", gptHead, 0, 7);
            AddItem("Version", gptHead, 8, 11);
            AddItem("Header Size", gptHead, 12, 15);
            AddItem("CRC", gptHead, 16, 19);
            AddItem("Padding", gptHead, 20, 23);
            AddItem("Current LBA", gptHead, 24, 31);
            AddItem("Backup LBA", gptHead, 32, 39);
            AddItem("First Usable LBA for Partitions", gptHead, 40, 47);
            AddItem("Last Usable LBA for Partitions", gptHead, 48, 55);
            AddItem("Disk Guid", gptHead, 56, 71);
            AddItem("Starting LBA of Partition Entry Array", gptHead, 72, 79);
            AddItem("Number of Partition Entries", gptHead, 80, 83);
            AddItem("Size of Partition Entry", gptHead, 84, 87);
            AddItem("CRC of Partition Array", gptHead, 88, 91);

            // The parent disk supplies BytesPerSector for turning each child's sector and offset
            // into a byte position.
            DiskArtifact da = GetParentDisk(pa);
            DiskInfo di = da.DiskInformation;

            int i = 0;
            foreach (PartitionArtifact item in myPartitions)
            {
                // Each entry's highlight is an absolute byte position: StartSector 3 with 512-byte
                // sectors and Offset 128 gives 1664.
                ulong p = item.StartSector * di.BytesPerSector + item.Offset;

                // Each GPT entry spans 128 bytes, numbered from 1 in the order the store returns
                // the children.
                HelperItem node = AddItem("Partiton " + ++i, root, p, p + 128 - 1);
                AddItem("Partition Type Guid", node, p, p + 15);
                AddItem("Unique Partition Guid", node, p + 16, p + 31);
                AddItem("First LBA", node, p + 32, p + 39);
                AddItem("Last LBA", node, p + 40, p + 47);
                AddItem("Attributes", node, p + 48, p + 55);
                // The last 72 bytes of the entry hold the partition name as UTF-16, up to 36
                // characters.
                AddItem("Partition Name (unicode)", node, p + 56, p + 127);
            }
        }

        /// <summary>
        /// Start and end are inclusive byte positions, which is why callers pass start + length −
        /// 1; the stored node is returned so callers can hang child fields under it.
        /// </summary>
        private HelperItem AddItem(string title, HelperItem parent, ulong start, ulong end, bool expanded = false)
        {
            HelperItem node = new HelperItem();
            node.Name = title;
            node.Expanded = expanded;
            node.Parent = parent;
            node.HighlightStart = start;
            node.HighlightEnd = end;
            _exploration.NewHelper(node);
            return node;
        }
    }
}
