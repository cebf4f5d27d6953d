/*
 * Holds four audit column names, for creation and update date and user, as shared string
 * constants.
 */
namespace Allevik.FrameWorkCore.EFEx
{
    public class EntityAuditPropertyNames
    {
        public const string CREATED_DATE = "CREATED_DATE";
        public const string CREATED_BY = "CREATED_BY";
        public const string UPDATED_DATE = "UPDATED_DATE";
        public const string UPDATED_BY = "UPDATED_BY";
    }
}
