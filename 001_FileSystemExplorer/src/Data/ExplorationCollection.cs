/*
 * Plain data holders: a record names one exploration with its identifier and creation time, and a
 * collection lists them.
 */
using System;
using System.Collections.Generic;
using Selrezo.Documents;

namespace File_System_Explorer.Data
{
    public class ExplorationRecord
    {
        public String Name;
        public Guid Identifier;
        public DateTime CreateDate;
    }

    public class ExplorationCollection
    {
        public List<ExplorationRecord> Explorations = null;
    }
}
