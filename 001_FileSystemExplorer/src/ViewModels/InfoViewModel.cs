using System.Reflection;
using System.Text;
using File_System_Explorer.Models;
using Selrezo.Documents;

namespace File_System_Explorer.ViewModels
{
    /// <summary>
    /// The info panel: a description of the artifact in view.
    /// </summary>
    public class InfoViewModel : ViewModelBase
    {
        private readonly InfoPanel _infoPanel;

        public InfoViewModel(InfoPanel infoPanel)
        {
            _infoPanel = infoPanel;
        }

        public string Information
        {
            get { return _infoPanel.Information; }
        }

        /// <summary>
        /// Describes a disk by its disk information, a partition by its partition record, a GPT
        /// entry by its type name, Guid, LBAs and flags, and an LDM item by its record.
        /// </summary>
        public void TellMeAbout(IArtifact artifact)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine(artifact.Name);

            DiskArtifact da = artifact as DiskArtifact;
            if (da != null && da.DiskInformation != null)
                AppendRecord(text, da.DiskInformation);

            PartitionArtifact pa = artifact as PartitionArtifact;
            if (pa != null && pa.VBlockItem != null)
            {
                AppendRecord(text, pa.VBlockItem);
            }
            else if (pa != null && pa.PartitionTypeGuid != System.Guid.Empty)
            {
                text.AppendLine("Partition Type: " + new GuidPartitionType().FromGuid(pa.PartitionTypeGuid) +
                    " {" + pa.PartitionTypeGuid + "}");
                text.AppendLine("Unique Guid: {" + pa.UniqueGuid + "}");
                text.AppendLine("First LBA: " + pa.PartitionStartSector);
                text.AppendLine("Last LBA: " + (pa.PartitionStartSector + pa.PartitionSectorCount));
                text.AppendLine("Flags: 0x" + pa.GptFlags.ToString("X16"));
            }
            else if (pa != null)
            {
                text.AppendLine("Partition Type: " + pa.PartitionType);
                text.AppendLine("Bootable: " + pa.Bootable);
                text.AppendLine("Start Sector: " + pa.PartitionStartSector);
                text.AppendLine("Sector Count: " + pa.PartitionSectorCount);
            }

            _infoPanel.Information = text.ToString();
            OnPropertyChanged("Information");
        }

        /// <summary>
        /// One line for each public field and property of a record.
        /// </summary>
        private static void AppendRecord(StringBuilder text, object record)
        {
            foreach (FieldInfo field in record.GetType().GetFields())
                text.AppendLine(field.Name + ": " + field.GetValue(record));
            foreach (PropertyInfo property in record.GetType().GetProperties())
                text.AppendLine(property.Name + ": " + property.GetValue(record, null));
        }
    }
}
