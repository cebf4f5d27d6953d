/*
 * Turns a property value of an object into display text for grids and forms, choosing the
 * formatting path from the target type held in the property format context. GetPropertyFormatValue
 * reads the raw value and passes it through GetDisplayValue for attribute-based code-to-text
 * conversion, dropdown mapping and masking. It then applies date, number or yes/no formatting. The
 * per-instance attribute cache lets repeated lookups of the same attribute on the same property
 * skip the reflection call.
 */
using Allevik.Framework.Core.StandardLib.Report;
using Allevik.Framework.Core.StandardLib.WebUI;
using Allevik.Framework.DependencyManagements;
using Allevik.Framework.WebApp;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.Reflection;
using static Allevik.FrameWorkCore.Reflection.ReflectionTool;
using Allevik.FrameWorkCore.WebUI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using Allevik.FrameWorkCore;

namespace Allevik.Framework.Core.StandardLib.Reflection
{
    public class ReflectionTool2
    {
        /// <summary>
        /// Keyed by declaring type, property name and attribute type; null results are stored too,
        /// so a missing attribute is also looked up only once per instance.
        /// </summary>
        Dictionary<string, System.Attribute> _customAttributeDic = new Dictionary<string, System.Attribute>();

        /// <summary>
        /// Returns the display text, the raw property value and the column format string; a type
        /// not matched below (for example Guid) yields empty display text but still returns the raw
        /// value.
        /// </summary>
        internal (string str, object obj, string udfColFormat) GetPropertyFormatValue(ValueGetterPropertyPlus valueGetterPropertyPlus, object obj, bool maskForGrid = false)
        {
            var p = valueGetterPropertyPlus.PropertyInfo;
            var pc = valueGetterPropertyPlus.PropertyFormatContext;
            string propertyResult = "";
            object paramv = p.GetValue(obj, null);
            string udfFormat = pc.udfSysFormatSet.COL_FORMAT;
            // Null values become empty text, so every later branch and the Split in
            // GetDisplayValue work on a non-null string.
            string paramText = paramv?.ToString() ?? "";
            if (pc.newType == typeof(DateTime))
            {
                DateTime date;
                if (!string.IsNullOrWhiteSpace(paramText) &&
                    DateTime.TryParse(paramText, out date))
                {
                    // Year 1 is what default(DateTime) carries, so an unset date shows as empty
                    // text instead of 0001-01-01.
                    if ((date.Year != 1))
                    {
                        if (valueGetterPropertyPlus.LoginUser != null && !string.IsNullOrWhiteSpace(valueGetterPropertyPlus.LoginUser.SHOW_TIME_ZONE))
                        {
                            // The stored value is treated as server-local time and shifted to the
                            // user's zone only when SHOW_TIME_ZONE is filled; otherwise it is
                            // formatted as stored.
                            date = TimeZoneInfo.ConvertTime(date, TimeZoneInfo.Local, valueGetterPropertyPlus.ShowTimeZone);
                        }

                        propertyResult = date.ToString(udfFormat);
                    }
                }
            }
            else if (pc.newType == typeof(decimal))//decimal类型数值显示
            {
                if (!string.IsNullOrWhiteSpace(paramText))
                {
                    //DisplayValue 显示
                    propertyResult = GetDisplayValue(valueGetterPropertyPlus, paramText);
                    decimal result;
                    //尝试将字符串准成数值
                    if (decimal.TryParse(propertyResult, out result))
                    {
                        //此处过滤 LINE_ID ，否则自动格式化科学计数法导致显示错误
                        if (p.Name != "LINE_ID" && p.Name != "OM_LINE_ID")
                        {
                            propertyResult = ReflectionTool.FormatNumber(
                                udfFormat,
                                pc.udfSysFormatSet.IS_DISPLAY_BY_COMMA_STYLE,
                                result);
                        }
                    }
                }
                else
                {
                    propertyResult = "0";
                }
            }
            else if (pc.newType == typeof(string))
            {
                //确定是否进行了displayvalue转换
                bool isConvert;
                propertyResult = GetDisplayValue(valueGetterPropertyPlus,
                    paramText, out isConvert, maskForGrid);
                if (!string.IsNullOrWhiteSpace(paramText) &&
                    valueGetterPropertyPlus.ConvertLanguageValueAttribute != null)
                {
                    //封装的列有可能为null,如果不为null则进行数值转换,在使用自定义列的时候，自定义列值一定为null
                    var result = valueGetterPropertyPlus.ConvertLanguageValueAttribute.GetDisplayName((PropertyInfo)p, obj);
                    if (result != null)
                    {
                        propertyResult = result;
                    }
                }


                // For names in the quantity or weight/volume dictionaries, udfFormat goes through
                // int.Parse, so for those properties the column format must be an integer string
                // or the call throws.
                if (QuantityPropertyNameList.ContainsKey(p.Name) ||
                    WeightVolumePropertyNameList.ContainsKey(p.Name))
                {
                    propertyResult = ReflectionTool.FormatNumberString(propertyResult,
                        int.Parse(udfFormat),
                        pc.udfSysFormatSet.IS_DISPLAY_BY_COMMA_STYLE);
                }
            }
            else if (pc.newType == typeof(int) || pc.newType == typeof(long))
            {

                bool isConvert;
                propertyResult = GetDisplayValue(valueGetterPropertyPlus, paramText, out isConvert);
                // Comma formatting is skipped only when a ConvertValueAttribute mapped the number;
                // dropdown mapping alone leaves isConvert false, so its text still goes through
                // FormatNumberString.
                if (!isConvert)
                {
                    propertyResult = ReflectionTool.FormatNumberString(propertyResult, 0,
                                            pc.udfSysFormatSet.IS_DISPLAY_BY_COMMA_STYLE);
                }
            }
            else if (pc.newType == typeof(bool))
            {
                // ToUpper makes the comparison case-insensitive, so "True" and "TRUE" both pick
                // the first text; any other value, including empty, picks the second.
                propertyResult = GetDisplayValue(valueGetterPropertyPlus, paramText).ToUpper() == "TRUE"
                    ? C.R("是")
                    : C.R("否");
            }
            else if (pc.newType.IsEnum)
            {
                bool isConvert;
                propertyResult = GetDisplayValue(valueGetterPropertyPlus, paramText, out isConvert);
            }

            return (propertyResult, paramv, udfFormat);
        }

        /// <summary>
        /// 利用DisplayConvert特性进行数值转换
        /// </summary>
        /// <param name="pi"></param>
        /// <param name="piValue"></param>
        /// <returns></returns>
        private string GetDisplayValue(ValueGetterPropertyPlus pi, string piValue)
        {
            var result = GetDisplayValue(pi, piValue, out bool isConvert);

            return result;
        }

        /// <summary>
        /// Applies up to three steps in order: ConvertValueAttribute mapping, dropdown mapping,
        /// then masking; isConvert reports only the first step.
        /// </summary>
        private string GetDisplayValue(ValueGetterPropertyPlus pi, string piValue, out bool isConvert, bool maskForGrid = false)
        {
            string result = piValue;
            isConvert = false;
            if (pi.ConvertValueAttribute != null)
            {
                isConvert = true;
                result = pi.ConvertValueAttribute.GetName(piValue);
            }

            if (pi.UdfDisplayForEdit != null)
            {
                var displayValueDic = pi.UdfDisplayForEdit.GetDropdownlistSourceData();
                //多个值以逗号分隔,逐个转换为显示值
                var codeArr = piValue.Split(",");
                List<string> displayValues = new List<string>();
                foreach (var code1 in codeArr)
                {

                    if (displayValueDic != null && displayValueDic.TryGetValue(code1, out var tempDisplayValue))
                    {
                        displayValues.Add(tempDisplayValue);
                    }
                    else
                    {
                        displayValues.Add(code1);
                    }
                }
                result = string.Join(",", displayValues);
            }


            // Masking tests the raw value, so an empty raw value is never masked even if a mapping
            // produced text.
            if (pi.IsMaskValue && !string.IsNullOrEmpty(piValue))
            {
                // In grid mode the real text sits in a JavaScript string inside an HTML attribute,
                // hence JavaScript encoding first and HTML encoding around it; hovering shows the
                // text and leaving restores the asterisks.
                result = maskForGrid
                    ? "<span style='width: 100%;display: block;' onmouseover='javascript:$(this).text(\"" +
                      HtmlEncoder.Default.Encode(JavaScriptEncoder.Default.Encode(result ?? string.Empty)) +
                      "\")' onmouseout='javascript:$(this).text(\"******\")' >******<span>"
                    : "******";
            }

            return result;
        }



        public T GetCustomAttributeEx<T>(PropertyInfo pi) where T : Attribute
        {
            string dicKey = "ReflectionTool2_GetCustomAttributeEx:" + pi.DeclaringType?.FullName + ":" + pi.Name + ":" + typeof(T).FullName;

            if (_customAttributeDic.TryGetValue(dicKey, out var attr))
            {
                return (T)attr;
            }

            var reulst = ReflectionTool.GetCustomAttributeEx<T>(pi);
            _customAttributeDic[dicKey] = reulst;
            return reulst;
        }
    }
}
