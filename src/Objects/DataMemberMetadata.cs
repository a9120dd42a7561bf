/*
 * Holds one member with its id, name part and ordinal, and collects the flat-data rows belonging
 * to it, exposing the rows that filters have not excluded.
 */
using System.Collections.Generic;
using System.Linq;
using Infragistics.Olap.Core.Data;

namespace Infragistics.Olap.Core
{
    internal class DataMemberMetadata
    {        
        public DataMemberMetadata(Member member, string memberUniqueNamePart, int memberId, int ordinal)
        {
            Member = member;
            MemberUniqueNamePart = memberUniqueNamePart;
            MemberId = memberId;
            Ordinal = ordinal;
            RowsMetadata = new List<RowMetadata>();
        }

        public int MemberId { get; private set; }

        public Member Member { get; private set; }

        public string MemberUniqueNamePart { get; private set; }

        public int Ordinal { get; private set; }

        public IList<RowMetadata> RowsMetadata { get; private set; }

        public IList<RowMetadata> RelevantMetadataItems
        {
            get
            {
                // Builds a new list on every read, so it reflects current IsExcluded flags and
                // edits to it leave RowsMetadata unchanged.
                return this.RowsMetadata.Where(mi => !mi.IsExcluded).ToList();
            }
        }

        public void AddDataRow(RowMetadata rowMetadata)
        {
            this.RowsMetadata.Add(rowMetadata);
        }

        public bool RemoveDataRow(RowMetadata dataRowMetadata)
        {
            // Returns false when the row is absent; only the first matching entry is removed.
            if (RowsMetadata.Remove(dataRowMetadata))
            {              
                return true;
            }            
            return false;
        }
    }
}
