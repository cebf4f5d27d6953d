/*
 * Builds the HTML for a panel that holds a drop-down list and a confirm button tied to a grid,
 * filling one placeholder of a private template by string replacement.
 */
using System;
using System.Collections.Generic;

namespace Allevik.Framework.Core.StandardLib.WebUI
{
    public static class QtUdfDisplayForqueryStandard
    {
        /// <summary>
        /// The template is private, so GetHtml is the only way to obtain it. The confirm button
        /// floats right with a negative right margin, which pushes it past the edge of the 60%-wide
        /// inner div.
        /// </summary>
        private const string htmlUdfDisplayForquery = @"<div id=""UdfDisplayForquery$GridID$"" style=""width: 99%; height: auto; vertical-align: top;list-style: none;"">
            <div style=""margin-left: 10px; width: 60%"">
                <div style='margin-top:10px;'> $dropDownList$ </div>
                <div style='float:right;margin: 50px -60px 0px 0px;'>
                    <button id='UdfDisplayForqueryConfirm$GridID$' name='UdfDisplayForqueryConfirm$GridID$' onclick= ""$JsUdfDisplayForqueryConfirm$"" type='button'  class='k-button' role='button'>$确认$</button>
                </div>
            </div>
        </div>";

        /// <summary>
        /// Public constant string that GetHtml does not reference.
        /// </summary>
        public const string udfDisplayForqueryGuidParam = "udfDisplayForqueryGuid";

        /// <summary>
        /// Only the confirm handler is filled in; $GridID$, $dropDownList$ and $确认$ remain for the
        /// caller to replace. For grid "g1" the handler becomes
        /// Allevik.UdfDisplayForqueryConfirm('g1').
        /// </summary>
        public static string GetHtml(UdfDisplayForqueryParams paras)
        {
            var js = string.Format("Allevik.UdfDisplayForqueryConfirm('{0}')", paras.GridID);
            return htmlUdfDisplayForquery.Replace("$JsUdfDisplayForqueryConfirm$", js);
        }
    }

    /// <summary>
    /// GetHtml reads only GridID; GetUrl and UdfDisplayForqueryData are not used by it.
    /// </summary>
    public class UdfDisplayForqueryParams
    {
        public string GetUrl { get; set; }

        public string GridID { get; set; }

        public Dictionary<string, string> UdfDisplayForqueryData { get; set; }
    }
}
