using System;
using System.Collections.Generic;
using System.IO;
using DataProviderPluginContract;
using Selrezo.Documents;
using DiscUtils.Vmdk;

namespace Selrezo.Vmdk
{
    /// <summary>
    /// This class is a dynamic linked library build for extending the capability of Selrezo;
    /// this provider will serve the program when it requires access to the virtual fixed disk vmdk 
    /// format.
    /// </summary>
    public class VmdkProvider : IDataProviderPlugin
    {
        private DiscUtils.Vmdk.Disk _targetDisk;

        private string _imageName = "";

        private string _fullImagePath = "";

        /// <summary>
        /// Construct the new instance of VmdkProvider.
        /// </summary>
        public VmdkProvider()
        {
        }

        /// <summary>
        /// Implement the interface.
        /// </summary>
        public bool Load(string targetDisk)
        {
            try
            {
                FileInfo imgFile = new FileInfo(targetDisk);
                // A missing file returns false before any disk is opened, so the previous disk and
                // name stay as they were.
                if (imgFile.Exists == false)
                {
                    return false;
                }

                // The image is opened with read access only, so sector reads cannot alter the
                // evidence file. An image already open is closed first.
                if (_targetDisk != null)
                    _targetDisk.Dispose();
                _targetDisk = new DiscUtils.Vmdk.Disk(targetDisk, FileAccess.Read);
                _imageName = imgFile.Name;
                _fullImagePath = targetDisk;

                return true;
            }
            catch
            {
                // A failed open leaves no disk, so GetPhysicalDisks and ReadSector return null
                // until a later Load succeeds; the name and path fields keep their earlier values.
                _targetDisk = null;
                return false;
            }
        }

        /// <summary>
        /// Identifier of this provider.
        /// </summary>
        public Guid identifier
        {
            get
            {
                // This GUID identifies the provider to the host and must stay constant.
                return new Guid("C862A703-6380-4444-B864-63AE46F7498E");
            }
        }

        /// <summary>
        /// Name of plugin.
        /// </summary>
        public string Name
        {
            get
            {
                return "VMWare VMDK";
            }
        }

        /// <summary>
        /// The image file name of current mounted/loaded target.
        /// </summary>
        public string ImageName
        {
            get
            {
                return _imageName;
            }
        }

        /// <summary>
        /// This VMDK provider does not need Administrator privilege.
        /// </summary>
        public bool needsAdmin
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Return a list of strings representing the file extensions.
        /// </summary>
        public List<string> FileExtensions
        {
            get
            {
                // The first entry is the bare wildcard; the second and third together form a file
                // dialog filter string.
                List<string> exts = new List<string>();
                exts.Add("*.vmdk");
                exts.Add("VMDK Files (*.vmdk) | *.vmdk");
                exts.Add("| All Files (*.*) | *.*");

                return exts;
            }
        }

        /// <summary>
        /// In this version, this method does nothing. Can be extended to do 
        /// some useful works.
        /// </summary>
        public void Do()
        {
        }


        /// <summary>
        /// Return a list of physical and/or logic devices that will be processed by the forensic tool.
        /// </summary>
        public List<DiskInfo> GetPhysicalDisks()
        {

            // Null here means no image has been loaded successfully yet.
            if (_targetDisk == null)
            {
                return null;
            }

            List<DiskInfo> disks = new List<DiskInfo>();
            DiskInfo di = new DiskInfo();

            di.Name = this.ImageName;
            di.BytesPerSector = (uint)_targetDisk.Geometry.BytesPerSector;
            di.Size = _targetDisk.Capacity;
            disks.Add(di);

            return disks;
        }

        /// <summary>
        /// Read the sectors.
        /// </summary>
        public byte[] ReadSector(DiskInfo di, ulong startSector, uint sectorCount)
        {

            byte[] readBytes = null;

            // Only the one disk reported by GetPhysicalDisks is served, matched by image name; any
            // other name, or no loaded image, yields null.
            if (_targetDisk == null || di.Name != this.ImageName)
            {
                return null;
            }

            // Computed as a 64-bit value so large offsets do not overflow, e.g. sector 10,000,000
            // at 512 bytes per sector is byte 5,120,000,000, past the Int32 range.
            DiscUtils.SparseStream ss = _targetDisk.Content;
            Int64 startPosition = (Int64)startSector * _targetDisk.Geometry.BytesPerSector;

            ss.Seek(startPosition, SeekOrigin.Begin);
            readBytes = new byte[(Int64)sectorCount * _targetDisk.Geometry.BytesPerSector];
            // A single Read call may return fewer bytes than requested; any bytes it does not fill
            // stay zero in the returned buffer.
            ss.Read(readBytes, 0, (Int32)sectorCount * _targetDisk.Geometry.BytesPerSector);

            return readBytes;

        }

        /// <summary>
        /// Capacity is not reported by this provider; always returns 0.
        /// </summary>
        public Int64 GetDiskGeometry(DiskInfo di)
        {
            return 0;
        }


    }
}
