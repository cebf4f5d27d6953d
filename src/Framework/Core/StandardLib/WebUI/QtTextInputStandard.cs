/*
 * Data shapes for an autocomplete text input. AutoComplateParams extends AutoComplateBaseParams,
 * adding the input id, default text, required flag, local data, callback and multi-select settings
 * to the base's source URL, match flag and advanced-search options. AutoComplateItem holds one
 * suggestion's name, value, key and attached data.
 */
using System;
using System.Collections.Generic;

namespace Allevik.Framework.Core.StandardLib.WebUI
{
    public class QtTextInputStandard
    {
        public class AutoComplateParams : AutoComplateBaseParams
        {
            public string Id { get; set; }

            public string DefaultText { get; set; }

            public bool IsRequired { get; set; }

            public string SndID { get; set; }

            public List<string> LocalData { get; set; }

            public string AutoComplateContrller { get; set; }

            /// <summary>
            /// 回调函数，选择时调用，带两个参数，id，text
            /// </summary>
            public string AutoComplateCallBack { get; set; }

            /// <summary>
            /// 开启多选支持
            /// </summary>
            public bool MultiSelect { get; set; }

            /// <summary>
            /// Has no initializer, so it is 0 unless a caller sets it.
            /// </summary>
            public int MaxSelectCount { get; set; }
        }

        public class AutoComplateBaseParams
        {
            public string SourceUrl { get; set; }

            public bool IsMatch { get; set; }

            public bool IsAdvancedSearch { get; set; }
            public Type AdvancedSearchType { get; set; }
            public string AdvancedSearchAction { get; set; }
            /// <summary>
            /// Null unless a caller assigns a dictionary, since no initializer creates one.
            /// </summary>
            public Dictionary<string, object> OtherOption { get; set; }
        }

        public class AutoComplateItem
        {
            public string Name { get; set; }
            public string Value { get; set; }
            public string Key { get; set; }
            public object Data { get; set; }
        }


    }
}
