/*
 * Maps a GPT partition type GUID to a readable name using a fixed table built in the constructor,
 * and FromGuid returns an empty string for any GUID that is not in the table.
 */
using System;
using System.Collections.Generic;

namespace Selrezo.Documents
{
    public class GuidPartitionType
    {
        private Dictionary<Guid, String> GuidTypes;

        public GuidPartitionType()
        {
            GuidTypes = new Dictionary<Guid, string>();
            GuidTypes.Add(new Guid("00000000-0000-0000-0000-000000000000"), "Unused Entry");
            GuidTypes.Add(new Guid("7412F7D5-A156-4B13-81DC-867174929325"), "ONIE Boot");
            GuidTypes.Add(new Guid("C12A7328-F81F-11D2-BA4B-00A0C93EC93B"), "EFI System");
            GuidTypes.Add(new Guid("DE94BBA4-06D1-4D40-A16A-BFD50179D6AC"), "Windows RE");
            GuidTypes.Add(new Guid("E3C9E316-0B5C-4DB8-817D-F92DF00215AE"), "Microsoft Reserved");
            GuidTypes.Add(new Guid("EBD0A0A2-B9E5-4433-87C0-68B6B72699C7"), "Microsoft Basic Data");
        }

        public String FromGuid(Guid g)
        {
            // Checking ContainsKey before indexing avoids the KeyNotFoundException that the
            // dictionary indexer throws for an unknown GUID.
            if(GuidTypes.ContainsKey(g))
            {
                return GuidTypes[g];
            }

            return "";
        }
    }
}
