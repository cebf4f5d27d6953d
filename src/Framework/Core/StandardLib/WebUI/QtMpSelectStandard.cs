/*
 * Builds the HTML and script text for a multi-page selection panel tied to a grid by filling $...$
 * placeholders in constant templates through plain string replacement. GetHtml fills only the
 * confirm handler of the selection form, and CreateScript fills only the grid ID in the dialog
 * script. Every other placeholder is left in the returned text for the caller to replace,
 * including $GridID$ in the HTML, the labels and the tip list. The tip dialog script targets
 * element ids from htmlTipSelect, so both must be filled with the same grid ID.
 */
namespace Allevik.Framework.Core.StandardLib.WebUI
{
    public static class QtMpSelectStandard
    {
        /// <summary>
        /// The ordered list holding $mpSelect1$ and $mpSelect2$ is hidden with display:none, and
        /// the hidden mpTipInit input starts at the value 0.
        /// </summary>
        public const string htmlSelect = @"<div id=""mpSelect$GridID$"" style=""width: 99%; height: auto; vertical-align: top;list-style: none;"">
            <div style=""margin-left: 10px; width: 100%"">
                <strong>$title$:</strong>
                <form id='mpSelectForm$GridID$'>
                <div style='margin-top:10px;'> $from$  $fromPage$ $to$ $endPage$ $page$ </div>
                </form>
                <div style='margin-top:10px;'>
                    <ol style='list-style-type:decimal;margin:0px 7px;padding:0px 7px;display:none'>
                        <li>$mpSelect1$</li>
                        <li>$mpSelect2$</li>
                    </ol>
                </div>
                <input id=""mpTipInit$GridID$"" value=""0""  type=""hidden""></input>
                <div style='float:right;'>
                    <button id='btnMpSelect$GridID$' name='btnMpSelect$GridID$' onclick= ""$JsSelect$"" type='button'  class='k-button' role='button'>$确认$</button>
                </div>
            </div>
        </div>";

        /// <summary>
        /// The outer container starts hidden, and its cancel button closes the dialog that
        /// JsTipDialog creates on the same element id.
        /// </summary>
        public const string htmlTipSelect = @"
        <div id=""QtMpTipSelect$GridID$""  style=""display: none"">
         <div id=""mpTipSelect$GridID$"" style=""width: 99%; height: auto; vertical-align: top;list-style: none;"">
            <div style=""margin-left: 10px; width: 100%"">
                <strong>$当前操作$ $TotalRecords$ $条记录$,</strong>
                <div>$预览前10条数据$</div>   
                <div style=""margin-top:10px;"">
                    <ol style=""list-style-type:none;margin:0px 7px;padding:0px 7px;"">
                        $mpTipTop10$                       
                        <li>...</li>
                    </ol>
                </div>
                <div style=""float:right;"">
                    <button id='btnMpTipSelectOk$GridID$' name='btnMpTipSelectOk$GridID$' onclick= ""$JsSelect$"" type='button'  class='k-button' role='button'>$确认$</button>
                    <button id='btnMpTipSelectCancel$GridID$' name='btnMpTipSelectCancel$GridID$' onclick= ""$( '#QtMpTipSelect$GridID$' ).dialog( 'close' )"" type='button'  class='k-button' role='button'>$取消$</button>
                </div>
            </div>
            </div>
        </div>
        ";
        /// <summary>
        /// Creates the dialog closed (autoOpen false) and modal, positioned on the element '#gbox_'
        /// plus the grid ID. The OK button's handler is empty, and the labels $btnOk$ and
        /// $btnquxiao$ are not replaced by CreateScript. The final statement turns every button on
        /// the page into a Kendo button.
        /// </summary>
        public const string JsTipDialog = @"$( '#QtMpTipSelect$GridID$' ).dialog({
										autoOpen: false,
										resizable: false,
										width: 400,
	                                    height: 260,
										modal: true,
										title:Allevik.JSi18n.get('提醒'),
										show: 'slide',
										position: { of: '#gbox_$GridID$' },
										buttons: {
											'$btnOk$': function() {
                                                
											},
											'$btnquxiao$': function() {
												$( this ).dialog( 'close' );
											}
										}
									});
                                   $('button').kendoButton();";


        public static string CreateScript(string gridId)
        {
            // Replace changes every occurrence, so for "g1" the dialog binds to '#QtMpTipSelectg1'
            // and is positioned on '#gbox_g1'.
            return JsTipDialog.Replace("$GridID$", gridId);
        }

        /// <summary>
        /// The grid ID is inserted between single quotes in a script call, so an ID containing a
        /// quote breaks the onclick handler. For "g1" the handler becomes
        /// Allevik.MultiPageSelect('g1').
        /// </summary>
        public static string GetHtml(MpSelectParams paras)
        {
            var js = string.Format("Allevik.MultiPageSelect('{0}')", paras.GridID);
            // Only htmlSelect is used here; the $JsSelect$ placeholder in htmlTipSelect is not
            // filled by this method.
            return htmlSelect.Replace("$JsSelect$", js);
        }
    }

    /// <summary>
    /// GetHtml reads only GridID; it does not use GetUrl.
    /// </summary>
    public class MpSelectParams
    {
        public string GetUrl { get; set; }

        public string GridID { get; set; }
    }
}
