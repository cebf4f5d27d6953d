/*
 * Defines TreeSource, a recursive tree node with id, text, child items, expanded and checked flags
 * and a sprite CSS class.
 */
using System.Collections.Generic;

namespace Allevik.Framework.Core.StandardLib.WebUI
{
    public class QtTreeStandard
    {
        public class TreeSource
        {
            public TreeSource()
            {
                // A new node gets an empty child list rather than null; items is a public field
                // and can still be reassigned.
                this.items = new List<TreeSource>();
            }

            public string id { get; set; }

            public string text { get; set; }

            public List<TreeSource> items;

            public bool expanded { get; set; }

            public string spriteCssClass { get; set; }

            /// <summary>
            /// The @ prefix lets the C# keyword checked serve as the property name.
            /// </summary>
            public bool @checked { get; set; }
        }
    }
}
