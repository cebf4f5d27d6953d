/*
 * Carries one handler outcome: whether the method returned void, its return value and its
 * ParamRefView array.
 */
using Allevik.FrameWorkCore.WCFEx.ToApi.Common.Models;

namespace Allevik.FrameWorkCore.WCFEx.ToApi.Server.Handler
{
    internal class ProcessResult
    {
        public bool IsVoid { get; set; }
        public object Result { get; set; }
        public ParamRefView[] Refs { get; set; }
    }


}
