/*
 * Handles Entity Framework Core command errors. When DatabaseTool returns a connection message, it
 * logs that message, marked if a timeout appears in the exception chain, and then the command
 * text.
 */
using Microsoft.EntityFrameworkCore.Diagnostics;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.Log;
using System;

namespace Allevik.FrameWorkCore.Diagnostics.Process.DbCategory
{
    class CommandErrorProcess : DbLoggerCategoryBase<CommandErrorEventData>
    {
        public override string Key => RelationalEventId.CommandError.Name;
        protected override void DiagnosticData(CommandErrorEventData data)
        {
            var connectErrorMsg = DatabaseTool.GetErrorConnectionMessage(data.Connection);
            if (connectErrorMsg != null)
            {
                LogEx.LogError(connectErrorMsg + CheckIsTimeOut(data.Exception));
                LogEx.LogError(data.Command.CommandText ?? "");
            }
        }

        private string CheckIsTimeOut(Exception ex) 
        {
            if (ex == null) return "";
            // Walks inner exceptions recursively; e.g. "Command failed" wrapping "Timeout expired"
            // returns ", 链接超时", and a chain with no match ends at null and returns an empty
            // string.
            if (ex.Message?.IndexOf("timeout", StringComparison.OrdinalIgnoreCase) >= 0) return ", 链接超时";
            return CheckIsTimeOut(ex.InnerException);
        }
    }
}
