/*
 * Result of GetModelDescribeInner: the DTO type name, the query type name and the property rows,
 * sorted by SortID.
 */
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    public class UdfListModelDescribeDTO
    {
        public string DTOTypeFullName { get; set; }

        public string OraModelTypeFullName { get; set; }

        public List<UdfListModelPropertyDescribeDTO> ListProperties { get; set; }
    }
}
