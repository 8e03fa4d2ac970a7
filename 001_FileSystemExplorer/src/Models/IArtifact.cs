using System;

namespace File_System_Explorer.Models
{
    /// <summary>
    /// Kind of record an artifact stands for in the tree.
    /// </summary>
    public enum ArtifactType
    {
        RootRecord,
        BootRecord,
        PartitionRecord
    }

    /// <summary>
    /// An item of the exploration tree: the root, a disk or a partition (and the records found in
    /// one). StartSector, SectorCount and Offset place the artifact's own bytes on its disk.
    /// </summary>
    public interface IArtifact
    {
        string Name { get; set; }

        IArtifact Parent { get; set; }

        ArtifactType Type { get; }

        bool Checked { get; set; }

        bool IsValidParent( IArtifact candidate );

        bool Enumerated { get; set; }

        bool Expanded { get; set; }

        ulong StartSector { get; set; }

        ulong SectorCount { get; set; }

        uint Offset { get; set; }

        Guid DatabaseReference { get; set; }
    }
}
