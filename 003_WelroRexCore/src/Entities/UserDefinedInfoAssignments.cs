/*
 * Links one entity, identified by EntityType and EntityId, to a UserDefinedInfo record by its Id.
 */
using System;

namespace WelroRex.Core.Entities
{
    public class UserDefinedInfoAssignment
    {
        public int Id { get; set; }

        public int EntityType { get; set; }

        public int EntityId { get; set; }

        public int UserDefinedInfoId { get; set; }

        public DateTime CreatedDate { get; set; }
    }
}
