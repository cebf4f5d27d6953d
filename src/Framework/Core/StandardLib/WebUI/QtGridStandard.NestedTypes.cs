/*
 * Describes grid columns and cells for a jqGrid-style client grid. CellInfo and CellColumnInfo
 * sort each property into DateTime, Number or String and format its value. JqGridParams turns a
 * model type (read by reflection, DTOQueryAttribute and ConvertValueAttribute) or a DataTable into
 * header lists, colModel text, and comma-separated lists of sum and special-search columns. The
 * type-based builders collect per-property cells, append UDF record-set columns, and pass the list
 * through ReBuildByUdf, which reorders and overrides columns from per-user display settings. When
 * RenderHiddenColumn is false, they then drop hidden columns whose attribute forbids rendering.
 * UdfQueryGuid is read from the current request at construction and keys every UDF lookup.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Allevik;
using Allevik.Framework.Core.StandardLib.InternalIOC;
using Allevik.Framework.Core.StandardLib.WebUI.AttributeTool;
using Allevik.FrameWorkCore;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Allevik.FrameWorkCore.JsonEx;
using Allevik.FrameWorkCore.Reflection;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.Utility;
using Allevik.FrameWorkCore.WebUI;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using Allevik.FrameWorkCore.WebUI.UDF;

namespace Allevik.Framework.Core.StandardLib.WebUI
{
	public partial class QtGridStandard
	{
		/// <summary>
		/// Column descriptor bound to one property. The parameterless constructor leaves
		/// PropertyInfo null and skips InitCellInfo, so GetValue needs an instance built from a
		/// PropertyInfo.
		/// </summary>
		public class CellColumnInfo
		{
			private readonly PropertyInfo PropertyInfo;

			public ColModel CModel
			{
				get;
				set;
			}

			public string Name
			{
				get;
				set;
			}

			public string DisplayName
			{
				get;
				set;
			}

			public CellType CType
			{
				get;
				set;
			}

			public CellColumnInfo()
			{
			}

			public CellColumnInfo(PropertyInfo propertyInfo)
			{
				PropertyInfo = propertyInfo;
				InitCellInfo();
			}

			private void InitCellInfo()
			{
				Name = PropertyInfo.Name;
				DisplayName = PropertyInfo.Name.R();
				// Nullable<T> is unwrapped first, so int? and DateTime? classify like int and
				// DateTime. Only decimal and int count as Number; long, double and other types
				// fall to String.
				Type unNullableType = TypeUtil.GetUnNullableType(PropertyInfo.PropertyType);
				if (unNullableType == typeof(DateTime))
				{
					CType = CellType.DateTime;
				}
				else if (unNullableType == typeof(decimal) || unNullableType == typeof(int))
				{
					CType = CellType.Number;
				}
				else
				{
					CType = CellType.String;
				}
			}

			/// <summary>
			/// Returns the formatted value as a string. A null Nullable&lt;T&gt; property yields an
			/// empty string. For String cells only script blocks are HTML-encoded and the rest of
			/// the text is returned as formatted.
			/// </summary>
			public object GetValue(object instance)
			{
				object obj = instance;
				string propertyFormatValue = ReflectionTool.GetPropertyFormatValue(PropertyInfo, obj);
				if (PropertyInfo.GetValue(obj, null) == null && PropertyInfo.PropertyType.IsGenericType && PropertyInfo.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
				{
					propertyFormatValue = "";
				}
				if (CType == CellType.String)
				{
					// The lazy [\s\S]*? crosses line breaks and stops at the nearest closing tag.
					// For example a<script>x</script>b becomes a&lt;script&gt;x&lt;/script&gt;b,
					// while other markup is left untouched.
					propertyFormatValue = Regex.Replace(propertyFormatValue ?? "", "(<script>[\\s\\S]*?</script>)", (Match match) => HttpUtility.HtmlEncode(match.Value), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
				}
				return propertyFormatValue;
			}
		}

		/// <summary>
		/// One grid cell. CModel holds its column-model settings and CValue its display value,
		/// which later steps may mask, retype or turn into a string.
		/// </summary>
		public class CellInfo
		{
			public ColModel CModel
			{
				get;
				set;
			}

			public string Name
			{
				get;
				set;
			}

			public string DisplayName
			{
				get;
				set;
			}

			public CellType CType
			{
				get;
				set;
			}

			public object CValue
			{
				get;
				set;
			}

			internal object OriginalValue
			{
				get;
				set;
			}

			internal string FormatString
			{
				get;
				set;
			}

			public CellInfo()
			{
			}

			/// <summary>
			/// Takes Name, DisplayName and CType from CellInfoCache, then formats the value with
			/// the maskForGrid flag. A String cell is fully HTML-encoded when grid encoding is on
			/// in the configuration and the property lacks DisableHtmlEncodeForQtGrid. Otherwise
			/// only script-like fragments are encoded.
			/// </summary>
			[Obsolete("不再使用这个")]
			public CellInfo(PropertyInfo p, object obj, bool maskForGrid)
			{
				CellInfoCache.FillCellInfoFromCache(this, p);
				CValue = ReflectionTool.GetPropertyFormatValue(p, obj, maskForGrid);
				if (p.GetValue(obj, null) == null && p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
				{
					CValue = "";
				}
				// Number and DateTime cells keep their formatted value with no encoding.
				if (CType != CellType.String)
				{
					return;
				}
				if (AllevikFrameWorkCoreConfig.IsEnableGridHtmlEncode() && ReflectionTool.GetCustomAttributeEx<DisableHtmlEncodeForQtGrid>(p) == null)
				{
					CValue = HttpUtility.HtmlEncode(CValue);
					return;
				}
				// This pattern is wider than the one in CellColumnInfo. It runs from any "<" to a
				// later "script" and then on to the next "script>", ignoring case, so <SCRIPT
				// src=a></SCRIPT> is caught as one match. Interpolation turns a null CValue into
				// an empty string first.
				CValue = Regex.Replace($"{CValue}", "(<[\\s\\S]*?script[\\s\\S]*?script>)", (Match match) => HttpUtility.HtmlEncode(match.Value), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
			}
		}

		/// <summary>
		/// Process-wide cache keyed by PropertyInfo. It stores only Name and CType; DisplayName is
		/// recomputed through R() on each fill.
		/// </summary>
		public static class CellInfoCache
		{
			private static ConcurrentDictionary<PropertyInfo, CellInfo> cache = new ConcurrentDictionary<PropertyInfo, CellInfo>();

			public static void FillCellInfoFromCache(CellInfo cellInfo, PropertyInfo propertyInfo)
			{
				// Under contention GetOrAdd may run the factory more than once, but only one
				// stored entry wins. The classification rule is the same as in
				// CellColumnInfo.InitCellInfo.
				CellInfo orAdd = cache.GetOrAdd(propertyInfo, (PropertyInfo a) => new CellInfo
				{
					Name = propertyInfo.Name,
					CType = ((TypeUtil.GetUnNullableType(propertyInfo.PropertyType) == typeof(DateTime)) ? CellType.DateTime : ((TypeUtil.GetUnNullableType(propertyInfo.PropertyType) == typeof(decimal) || TypeUtil.GetUnNullableType(propertyInfo.PropertyType) == typeof(int)) ? CellType.Number : CellType.String))
				});
				cellInfo.Name = orAdd.Name;
				cellInfo.DisplayName = propertyInfo.Name.R();
				cellInfo.CType = orAdd.CType;
			}
		}

		public enum CellType
		{
			DateTime,
			String,
			Number
		}

		/// <summary>
		/// Ties a DataTable column to a converter. Columns match when their name equals
		/// TABLE_COLUMN, compared case-insensitively. ConvertClass is resolved with Type.GetType,
		/// and ConvertParam is passed to the converter.
		/// </summary>
		public class ConvertParams
		{
			public string TableName
			{
				get;
				set;
			}

			public string ColumnName
			{
				get;
				set;
			}

			public string ConvertParam
			{
				get;
				set;
			}

			public string ConvertClass
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Operator lists are already JavaScript array literals and are spliced verbatim into sopt
		/// values, so they must not be JSON-quoted.
		/// </summary>
		public class SearchOption
		{
			public static readonly string StringSearchOption = "['cn', 'eq', 'ne', 'bw', 'ew', 'in', 'ni', 'nc', 'mcn','null','emp']";

			public static readonly string StringProtectSearchOption = "['eq']";

			public static readonly string DecimalSearchOption = "['eq','le','lt','gt','ge','ne','dnull']";

			public static readonly string DecimalNotNULLSearchOption = "['eq','le','lt','gt','ge','ne']";

			public static readonly string DateTimeSearchOption = "['bw']";
		}

		public class ContextMenu : BaseButtonParameter
		{
			public string MenuIcon
			{
				get;
				set;
			}

			public bool IsSecondMenu
			{
				get;
				set;
			}

			public string ParentMenuName
			{
				get;
				set;
			}

			public int NewSort
			{
				get;
				set;
			}

			public int OldSort
			{
				get;
				set;
			}

			public bool IsTop
			{
				get;
				set;
			}

			public List<SecondContextMenu> SecondContextMenu
			{
				get;
				set;
			}
		}

		public class SecondContextMenu
		{
			public string SecondMenuName
			{
				get;
				set;
			}

			public int NewSort
			{
				get;
				set;
			}

			public int OldSort
			{
				get;
				set;
			}

			public bool IsTop
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Property names mirror colModel keys so the serializer emits them directly.
		/// GetColModelString relies on this declaration order, because it removes quotes by
		/// matching the key that follows searchoptions, editoptions and editrules; reordering the
		/// properties breaks the output.
		/// </summary>
		public class ColModel
		{
			public string name
			{
				get;
				set;
			}

			public string index
			{
				get;
				set;
			}

			public decimal width
			{
				get;
				set;
			}

			public bool sortable
			{
				get;
				set;
			}

			public bool frozen
			{
				get;
				set;
			}

			public string searchoptions
			{
				get;
				set;
			}

			public string formatter
			{
				get;
				set;
			}

			public bool search
			{
				get;
				set;
			}

			public bool hidden
			{
				get;
				set;
			}

			public string stype
			{
				get;
				set;
			}

			public string align
			{
				get;
				set;
			}

			public string editoptions
			{
				get;
				set;
			}

			public string edittype
			{
				get;
				set;
			}

			public string editrules
			{
				get;
				set;
			}

			public bool editable
			{
				get;
				set;
			}

			/// <summary>
			/// The search value list is empty and dataInit names a client function. The literal
			/// only becomes usable after GetColModelString unquotes the searchoptions value.
			/// </summary>
			public static string GetDropdownListSearchoptions()
			{
				return "{sopt: ['eq', 'ne'],value: '',attr: { multiple: 'multiple', size: 3 },dataInit: Allevik.dataInitMultiselect}";
			}

			public static string GetDecimalSearchoptions()
			{
				return "{sopt: " + SearchOption.DecimalSearchOption + "}";
			}
		}

		/// <summary>
		/// Chooses what ReBuildByUdf changes. GridHeaderName sets only hidden. GridHeaderConfig
		/// also sets frozen, width and protected search. GridContent also masks protected string
		/// values.
		/// </summary>
		public enum ReBuildType
		{
			GridHeaderName,
			GridHeaderConfig,
			GridContent
		}

		public enum CustomButton
		{
			Open = 1,
			Close = 2,
			None = 3
		}

		public class JqGridParams
		{
			/// <summary>
			/// Name of a client-side formatter. GetColModel strips the JSON quotes around it so the
			/// client receives a function reference, not a string.
			/// </summary>
			private readonly string HtmlEncodeFormatter = "Allevik.GridCellHtmlEncode";

			public Dictionary<string, string> ExportFileTypes;

			public string GridID
			{
				get;
				set;
			}

			public string GetUrl
			{
				get;
				set;
			}

			public string DefaultSearchTemplate
			{
				get;
				set;
			}

			public string Sortname
			{
				get;
				set;
			}

			public string Caption
			{
				get;
				set;
			}

			public bool UseTemplateSearch
			{
				get;
				set;
			}

			public bool UseFilterToolbar
			{
				get;
				set;
			}

			public bool IsAutoHeightAndWeidth
			{
				get;
				set;
			}

			public string SubUrl
			{
				get;
				set;
			}

			public Type SubT
			{
				get;
				set;
			}

			public string SubSortname
			{
				get;
				set;
			}

			public Dictionary<string, string> ColFormatter
			{
				get;
				set;
			}

			public Dictionary<string, string> OtherOption
			{
				get;
				set;
			}

			public string UdfFilter
			{
				get;
				set;
			}

			/// <summary>
			/// When T is null, GetHackSearchColumns and GetSumModel read T_Table instead, so one of
			/// the two must be set.
			/// </summary>
			public Type T
			{
				get;
				set;
			}

			public DataTable T_Table
			{
				get;
				set;
			}

			public string EditUrl
			{
				get;
				set;
			}

			public List<ConvertParams> T_Table_Converts
			{
				get;
				set;
			}

			public List<ContextMenu> ListContextMenus
			{
				get;
				set;
			}

			public CustomButton UdfButton
			{
				get;
				set;
			}

			public bool IsNeedImport
			{
				get;
				set;
			}

			public string ImportButtonName
			{
				get;
				set;
			} = "btnImport";

			public string ExportButtonName
			{
				get;
				set;
			} = "btnExport";

			public bool IsMultiPageSelect
			{
				get;
				set;
			}

			public string ImportActionName
			{
				get;
				set;
			}

			public string ImportSuccessCallBackFunction
			{
				get;
				set;
			}

			public Type ImportType
			{
				get;
				set;
			}

			public Type[] OtherImportType
			{
				get;
				set;
			}

			public bool IsNeedExport
			{
				get;
				set;
			}

			public bool IsExportButtonNotCheckRole
			{
				get;
				set;
			}

			[Obsolete("后续不再推荐使用这个,请使用ExportActionUrl")]
			public string ExportActionName
			{
				get;
				set;
			}

			public string ExportActionUrl
			{
				get;
				set;
			}

			public string QuickExportUrl
			{
				get;
				set;
			}

			public bool NeedExportDetail
			{
				get;
				set;
			}

			public string SysID
			{
				get;
				set;
			}

			public bool IsUdfDisplayForquery
			{
				get;
				set;
			}

			public string ListViewUrl
			{
				get;
				set;
			}

			public string TabTitle
			{
				get;
				set;
			}

			public bool IsShowUdfButton
			{
				get;
				set;
			} = true;

			public bool IsFrozen
			{
				get;
				set;
			} = true;

			/// <summary>
			/// When false, GetCellInfoList and GetColModelByUdf remove hidden columns whose
			/// DTOQueryAttribute sets RenderWithHidden to false.
			/// </summary>
			public bool RenderHiddenColumn
			{
				get;
				set;
			} = true;

			public bool IsUseTotalSum
			{
				get;
				set;
			} = true;

			public Dictionary<string, string> TranslateMap
			{
				get;
				set;
			} = new Dictionary<string, string>();

			/// <summary>
			/// Set only by the constructor. It is passed to every UDF lookup, so each layout guid
			/// is cached and applied separately.
			/// </summary>
			public string UdfQueryGuid
			{
				get;
				internal set;
			}

			public JqGridParams()
			{
				UdfButton = CustomButton.None;
				IsUdfDisplayForquery = true;
				// The layout chosen on the page comes with the request (query or form).
				Allevik.Framework.Core.StandardLib.InternalIOC.IAllevikHttpContext http = Allevik.Framework.Core.StandardLib.InternalIOC.AllevikHttpContextFactory.Context;
				string param = QtUdfDisplayForqueryStandard.udfDisplayForqueryGuidParam;
				// A query-string value takes precedence over a form value. Outside a request, or
				// when neither is present, the guid is empty.
				UdfQueryGuid = http.HasHttpContext() ? http.GetQueryString(param) ?? http.GetFormString(param) ?? "" : "";
			}

			/// <summary>
			/// Headers are the column names mapped through GetResourceName, in table order,
			/// serialized as a JSON string array.
			/// </summary>
			public string GetColNames(DataTable table)
			{
				List<string> obj = (from column in table.Columns.Cast<DataColumn>()
					select column.ColumnName.GetResourceName()).ToList();
				return obj.ToArray().JsonSerializer();
			}

			/// <summary>
			/// Matches a converter by TABLE_COLUMN ignoring case; for example TableName ord with
			/// ColumnName status matches ORD_STATUS. It resolves ConvertClass and returns the
			/// dictionary from whichever converter interface the resolved object implements.
			/// Returns null when there is no entry, the type is not found, or neither interface
			/// applies. T_Table_Converts must not be null here.
			/// </summary>
			public Dictionary<string, string> GetConvertColumn(string columnName)
			{
				ConvertParams convertParams = T_Table_Converts.FirstOrDefault((ConvertParams a) => a.TableName.ToUpper() + "_" + a.ColumnName.ToUpper() == columnName.ToUpper());
				if (convertParams != null)
				{
					Type type = Type.GetType(convertParams.ConvertClass);
					if (type != null)
					{
						if (ConvertValueRegister.ResolveConvertValue(type) is IConvertValue convertValue)
						{
							return convertValue.GetConvertDictionary(convertParams.ConvertParam);
						}
						if (ConvertValueRegister.ResolveConvertValue(type) is IConvertWMSValue convertWMSValue)
						{
							return convertWMSValue.GetConvertDictionary(convertParams.ConvertParam);
						}
					}
				}
				return null;
			}

			public string GetColNames(Type type, bool includeHidden = true, TemplateSet templateSet = null)
			{
				return GetColNameList(type, includeHidden, templateSet).JsonSerializer();
			}

			public List<string> GetColNameList(Type type, bool includeHidden = true, TemplateSet templateSet = null)
			{
				return (from a in GetCellInfoList(type, includeHidden, templateSet)
					select a.DisplayName).ToList();
			}

			/// <summary>
			/// Builds header cells. Properties are sorted by SortID; visible ones go to list2,
			/// while hidden or undisplayable ones go to list3. UDF record-set columns are then
			/// appended, and ReBuildByUdf merges both lists with the user's query layout.
			/// </summary>
			public List<CellInfo> GetCellInfoList(Type type, bool includeHidden = true, TemplateSet templateSet = null)
			{
				PropertyInfo[] array = type.GetPropertyInfosFromCache();
				List<Allevik.FrameWorkCore.WebUI.UDF.UdfRecordSetLine> list = type.GetUdfRecordSetLineForQuery();
				List<CellInfo> list2 = new List<CellInfo>();
				List<CellInfo> list3 = new List<CellInfo>();
				array = SortProInfo(array);
				List<Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuery> udfQuerysByPerCache = GetUdfQuerysByPerCache(type.GetOraModelAssemblyByShort(), UdfQueryGuid);
				PropertyInfo[] array2 = array;
				foreach (PropertyInfo pro in array2)
				{
					// Generic properties other than Nullable<T>, such as collections, never become
					// columns.
					if (!pro.PropertyType.IsGenericType || pro.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
					{
						DTOQueryAttribute customAttributeEx = ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(pro);
						string value;
						// The display key comes from TranslateMap first, then the attribute Alias,
						// then the property name, and is then passed through R().
						if (!TranslateMap.TryGetValue(pro.Name, out value))
						{
							value = ((!string.IsNullOrWhiteSpace(customAttributeEx?.Alias)) ? customAttributeEx.Alias : pro.Name);
						}
						string displayName = value.R();
						// When includeHidden is false, IsHidden properties go to list3 instead of
						// being dropped. ReBuildByUdf can then restore them when a visible UDF
						// entry names them.
						if (includeHidden || customAttributeEx == null || (customAttributeEx != null && !customAttributeEx.IsHidden))
						{
							// IsDisplay false keeps a property out of the visible list unless some
							// UDF query entry names it.
							if (!udfQuerysByPerCache.Any((Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuery x) => x.PropName.Equals(pro.Name)) && customAttributeEx != null && !customAttributeEx.IsDisplay)
							{
								list3.Add(new CellInfo
								{
									CModel = new ColModel
									{
										hidden = true
									},
									Name = pro.Name,
									DisplayName = displayName
								});
							}
							else
							{
								list2.Add(new CellInfo
								{
									CModel = new ColModel
									{
										hidden = (customAttributeEx != null && customAttributeEx.IsHidden)
									},
									Name = pro.Name,
									DisplayName = displayName
								});
							}
						}
						else
						{
							list3.Add(new CellInfo
							{
								CModel = new ColModel
								{
									hidden = true
								},
								Name = pro.Name,
								DisplayName = displayName
							});
						}
					}
					// Per-user switches apply only when hidden columns are excluded and a user is
					// logged in. A stored "N" under TTID, type name and property name removes the
					// column.
					if (!includeHidden && UserContext.IsLogin())
					{
						DTO_LOGIN_USER_INFO loginUser = UserContext.GetLoginUser();
						object value2 = PerRequestData.GetValue(loginUser.TTID + type.Name + pro.Name);
						if (value2 != null && value2.ToString() == "N")
						{
							list2.Remove(list2.Find((CellInfo a) => a.Name == pro.Name));
						}
						else if (templateSet != null && templateSet.IS_ACTIVE == "Y" && templateSet.TemplateSetDetailList.Count > 0)
						{
							// Every template detail is written to PerRequestData on each property
							// pass. Later properties, and later calls in the same store, therefore
							// take the template's "N" through the check above.
							foreach (TemplateSetDetail templateSetDetail in templateSet.TemplateSetDetailList)
							{
								PerRequestData.SetValue(loginUser.TTID + type.Name + templateSetDetail.FIELD_NAME, templateSetDetail.IS_DISPLAY);
								if (templateSetDetail.FIELD_NAME == pro.Name && templateSetDetail.IS_DISPLAY == "N")
								{
									list2.Remove(list2.Find((CellInfo a) => a.Name == pro.Name));
								}
							}
						}
					}
				}
				foreach (Allevik.FrameWorkCore.WebUI.UDF.UdfRecordSetLine item in list)
				{
					if (item.IsShowInQuery == decimal.One)
					{
						list2.Add(new CellInfo
						{
							CModel = new ColModel
							{
								hidden = false
							},
							Name = item.Name,
							DisplayName = item.DisplayName.R()
						});
					}
				}
				List<CellInfo> result = ReBuildByUdf(ReBuildType.GridHeaderName, list2, list3, type, includeHidden, UdfQueryGuid);
				// A hidden cell is removed only if its property's attribute sets RenderWithHidden
				// false. Hidden cells with no such attribute, or from UDF record-set lines, stay.
				if (!RenderHiddenColumn)
				{
					List<string> needRemoveNames = new List<string>();
					PropertyInfo[] array3 = array;
					foreach (PropertyInfo propertyInfo in array3)
					{
						DTOQueryAttribute customAttributeEx2 = ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(propertyInfo);
						if (customAttributeEx2 != null && !customAttributeEx2.RenderWithHidden)
						{
							needRemoveNames.Add(propertyInfo.Name);
						}
					}
					result.RemoveAll((CellInfo a) => a.CModel.hidden && needRemoveNames.Contains(a.Name));
				}
				return result;
			}

			/// <summary>
			/// Sorts ascending by SortID. OrderBy is stable, so properties with equal SortID,
			/// including every unattributed one at 999, keep their reflection order.
			/// </summary>
			public static PropertyInfo[] SortProInfo(IEnumerable<PropertyInfo> proInfo)
			{
				return (from a in Enumerable.ToArray(from x in proInfo
						select new
						{
							id = GetSortID(x),
							p = x
						})
					orderby a.id
					select a).ToList().Select(p => p.p).ToArray();
			}

			public static double GetSortID(PropertyInfo propertyInfo)
			{
				DTOQueryAttribute customAttributeEx = ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(propertyInfo, "DTOQueryAttribute");
				if (customAttributeEx != null)
				{
					return customAttributeEx.SortID;
				}
				return 999.0;
			}

			/// <summary>
			/// Returns a comma-separated list of columns needing special search handling. For a
			/// model type these are UDF edit fields of dropdown or Date type, then DateTime
			/// properties and properties with ConvertValueAttribute. For a DataTable these are date
			/// columns and columns with a matching ConvertParams entry. A name can appear twice
			/// when it qualifies in both ways.
			/// </summary>
			public string GetHackSearchColumns()
			{
				StringBuilder stringBuilder = new StringBuilder();
				if (T != null)
				{
					PropertyInfo[] propertyInfosFromCache = ReflectionTool.GetPropertyInfosFromCache(T);
					List<Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForEdit> udfEditInCache = UdfDisplayForEditSet.GetUdfEditInCache(T.GetOraModelAssemblyByShort());
					if (udfEditInCache.Any((Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForEdit a) => UdfDisplayForEditSet.IsDrowndownType(a.DisplayType) || a.DisplayType == "Date"))
					{
						foreach (Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForEdit item in udfEditInCache.Where((Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForEdit a) => UdfDisplayForEditSet.IsDrowndownType(a.DisplayType) || a.DisplayType == "Date").ToList())
						{
							stringBuilder.Append(item.PropName + ",");
						}
					}
					PropertyInfo[] array = propertyInfosFromCache;
					foreach (PropertyInfo propertyInfo in array)
					{
						ConvertValueAttribute customAttributeEx = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(propertyInfo, "ConvertValueAttribute");
						if (propertyInfo.PropertyType == typeof(DateTime) || propertyInfo.PropertyType == typeof(DateTime?) || customAttributeEx != null)
						{
							stringBuilder.Append(propertyInfo.Name + ",");
						}
					}
				}
				else
				{
					foreach (DataColumn column in T_Table.Columns)
					{
						if (StandardToolFactory.ToolInstanst.IsDateTimeColumnType(column) || (T_Table_Converts != null && T_Table_Converts.Any((ConvertParams a) => a.TableName.ToUpper() + "_" + a.ColumnName.ToUpper() == column.ColumnName.ToUpper())))
						{
							stringBuilder.Append(column.ColumnName + ",");
						}
					}
				}
				// Drops the trailing comma; for example "A,B," becomes "A,B". An empty builder
				// stays empty.
				if (stringBuilder.Length > 0)
				{
					stringBuilder = stringBuilder.Remove(stringBuilder.Length - 1, 1);
				}
				return stringBuilder.ToString();
			}

			/// <summary>
			/// For each property the first source that applies decides whether it is summed. That
			/// is a UDF query entry with a non-empty IsSummary, then a UDF edit entry of Number
			/// type, then DTOQueryAttribute.IsSum.
			/// </summary>
			public string GetSumModel()
			{
				string text = string.Empty;
				if (T != null)
				{
					string oraModelAssemblyByShort = T.GetOraModelAssemblyByShort();
					List<Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuery> udfQueryInCache = UdfDisplayForQuerySet.GetUdfQueryInCache(oraModelAssemblyByShort, UdfQueryGuid);
					List<Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForEdit> udfEditInCache = UdfDisplayForEditSet.GetUdfEditInCache(oraModelAssemblyByShort);
					PropertyInfo[] propertyInfosFromCache = ReflectionTool.GetPropertyInfosFromCache(T);
					for (int i = 0; i < propertyInfosFromCache.Length; i++)
					{
						PropertyInfo propertyInfo = propertyInfosFromCache[i];
						// Any non-empty IsSummary overrides the attribute. For example IsSummary
						// "N" stops a property marked IsSum from being totalled, and "Y" is also
						// ignored for ConvertValueAttribute properties.
						if (udfQueryInCache != null && udfQueryInCache.Any((Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuery s) => s.PropName == propertyInfo.Name && !string.IsNullOrEmpty(s.IsSummary)))
						{
							if (ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(propertyInfo, "ConvertValueAttribute") == null && udfQueryInCache.Any((Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuery s) => s.PropName == propertyInfo.Name && s.IsSummary == "Y"))
							{
								text = text + propertyInfo.Name + ",";
							}
						}
						else if (udfEditInCache != null && udfEditInCache.Any((Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForEdit s) => s.PropName == propertyInfo.Name && s.DisplayType == "Number"))
						{
							text = text + propertyInfo.Name + ",";
						}
						else
						{
							DTOQueryAttribute customAttributeEx = ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(propertyInfo, "DTOQueryAttribute");
							if (customAttributeEx != null && customAttributeEx.IsSum)
							{
								text = text + propertyInfo.Name + ",";
							}
						}
					}
				}
				else
				{
					// The DataTable fallback sums int and decimal columns whose upper-cased name
					// lacks STATUS; long and double columns are not summed.
					text = Enumerable.Where(T_Table.Columns.Cast<DataColumn>(), (DataColumn column) => (column.DataType == typeof(int) || column.DataType == typeof(decimal)) && !column.ColumnName.ToUpper().Contains("STATUS")).Aggregate(text, (string current, DataColumn column) => current + column.ColumnName + ",");
				}
				if (!string.IsNullOrEmpty(text))
				{
					text = text.Substring(0, text.Length - 1);
				}
				return text;
			}

			/// <summary>
			/// Every column becomes visible, sortable and searchable. Numeric columns are
			/// right-aligned and use comparison operators. Converter columns get a multi-select
			/// dropdown. Date columns get a between search, written after the dropdown so it
			/// replaces the dropdown's searchoptions.
			/// </summary>
			public string GetColModel(DataTable table, List<ConvertParams> convertParams, bool useFilterToolbar = true)
			{
				List<ColModel> list = new List<ColModel>();
				foreach (DataColumn column in table.Columns)
				{
					string stype = "text";
					int widthByColumnInfo = GetWidthByColumnInfo(useFilterToolbar, column, null, null);
					string text = "{sopt:" + SearchOption.StringSearchOption + "}";
					string align = "left";
					if (column.DataType.IsNumericType())
					{
						text = "{sopt:" + SearchOption.DecimalNotNULLSearchOption + "}";
					}
					if (convertParams != null && convertParams.Any((ConvertParams a) => a.TableName.ToUpper() + "_" + a.ColumnName.ToUpper() == column.ColumnName.ToUpper()))
					{
						stype = "select";
						text = ColModel.GetDropdownListSearchoptions();
					}
					if (column.DataType == typeof(DateTime) || column.DataType == typeof(MySql.Data.Types.MySqlDateTime))
					{
						// Creation-date columns preset the search to start three months back. The
						// value is a two-digit year, then month and day without zero padding, then
						// the literal " 00:00~*".
						if (column.ColumnName == "CREATED_DATE" || column.ColumnName == "CreatedDate")
						{
							DateTime dateTime = DateTime.Now.AddMonths(-3);
							text = $"{{defaultValue:'{dateTime.Year.ToString().Substring(2)}/{dateTime.Month}/{dateTime.Day} 00:00~*',sopt:{SearchOption.DateTimeSearchOption} }}";
						}
						else
						{
							text = "{sopt:" + SearchOption.DateTimeSearchOption + " }";
						}
					}
					if (column.DataType.IsNumericType())
					{
						align = "right";
					}
					list.Add(new ColModel
					{
						align = align,
						name = column.ColumnName,
						index = column.ColumnName,
						width = widthByColumnInfo,
						sortable = true,
						frozen = false,
						searchoptions = text,
						formatter = "",
						search = true,
						stype = stype,
						hidden = false
					});
				}
				return GetColModelString(list);
			}

			/// <summary>
			/// Serializes each cell's CModel, then strips the quotes around every ColFormatter
			/// value and the HTML-encode formatter wherever they appear in the text.
			/// </summary>
			public string GetColModel(Type type, bool useFilterToolbar = true)
			{
				string coldModel = GetColModelString((from a in GetColModelByUdf(type, useFilterToolbar)
					select a.CModel).ToList());
				if (ColFormatter != null)
				{
					coldModel = ColFormatter.Aggregate(coldModel, (string current, KeyValuePair<string, string> item) => current.Replace("\"" + item.Value + "\"", item.Value));
				}
				return coldModel.Replace("\"" + HtmlEncodeFormatter + "\"", HtmlEncodeFormatter);
			}

			/// <summary>
			/// Builds full column models. Each property is filtered like in GetCellInfoList, then
			/// its type, attribute and UDF edit settings decide width, alignment, search operators,
			/// formatter and edit options. UDF record-set columns are appended, and ReBuildByUdf
			/// applies the user's frozen, hidden and width choices.
			/// </summary>
			public List<CellInfo> GetColModelByUdf(Type type, bool useFilterToolbar)
			{
				List<CellInfo> list = new List<CellInfo>();
				int? userSettedQueryDays = GetUserSettedQueryDays();
				PropertyInfo[] array = type.GetPropertyInfosFromCache();
				array = SortProInfo(array);
				string oraModelAssemblyByShort = type.GetOraModelAssemblyByShort();
				List<Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuery> udfQuerysByPerCache = GetUdfQuerysByPerCache(oraModelAssemblyByShort, UdfQueryGuid);
				List<Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForEdit> udfEditInCache = UdfDisplayForEditSet.GetUdfEditInCache(oraModelAssemblyByShort);
				PropertyInfo[] array2 = array;
				foreach (PropertyInfo pro in array2)
				{
					if (pro.PropertyType.IsGenericType && pro.PropertyType.GetGenericTypeDefinition() != typeof(Nullable<>))
					{
						continue;
					}
					Type proType = pro.PropertyType;
					// A UDF edit entry can retype a column: "Date" is treated as DateTime and
					// "Number" as decimal?. That changes alignment, operators and encoding below,
					// but not the edit rules.
					Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForEdit udfDisplayForEdit = udfEditInCache.FirstOrDefault((Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForEdit a) => a.PropName == pro.Name);
					if (udfDisplayForEdit != null)
					{
						switch (udfDisplayForEdit.DisplayType)
						{
						case "Date":
							proType = typeof(DateTime);
							break;
						case "Number":
							proType = typeof(decimal?);
							break;
						}
					}
					bool isFrozen = false;
					int num = 0;
					string text = "left";
					DTOQueryAttribute customAttributeEx = ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(pro);
					ConvertValueAttribute customAttributeEx2 = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(pro);
					bool flag = pro.AttributeIsDefined<DisableHtmlEncodeForQtGrid>();
					bool sortable = true;
					bool search = true;
					bool hidden = false;
					// Starts true and turns false for numeric and date columns. Only columns still
					// marked text may get the HTML-encode formatter.
					bool flag2 = true;
					bool rowEditable = customAttributeEx?.RowEditable ?? false;
					string stype = "text";
					string text2 = "{sopt:" + SearchOption.StringSearchOption + "}";
					// Unlike GetCellInfoList, an undisplayable property without a UDF entry is
					// skipped entirely, so ReBuildByUdf never sees it.
					if (!udfQuerysByPerCache.Any((Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuery x) => x.PropName.Equals(pro.Name)) && customAttributeEx != null && !customAttributeEx.IsDisplay)
					{
						continue;
					}
					if (customAttributeEx != null)
					{
						isFrozen = customAttributeEx.IsFrozen;
						sortable = !customAttributeEx.NotSort;
						num = customAttributeEx.Width;
						text = customAttributeEx.Align;
						hidden = customAttributeEx.IsHidden;
						search = customAttributeEx.IsSearch;
						string filterOption = customAttributeEx.FilterOption;
						if (filterOption.IsNotNullOrEmpty())
						{
							// A comma-separated FilterOption is trimmed and lower-cased, so "EQ,
							// Ne" gives {sopt:['eq','ne']}. A single value is used as written:
							// "EQ" gives {sopt:['EQ']}.
							text2 = (filterOption.Contains(",") ? ("{sopt:[" + string.Join(",", (from a in filterOption.Split(",")
								select "'" + a.Trim().ToLower() + "'").ToArray()) + "]}") : ("{sopt:['" + filterOption + "']}"));
						}
					}
					if (proType.IsNumericType())
					{
						text = "right";
						flag2 = false;
					}
					// A width of 0 means the attribute did not set one. It is computed from the
					// property, then replaced by the property's UDF width when that is positive
					// and at least one UDF entry is visible.
					if (num == 0)
					{
						num = GetWidthByColumnInfo(useFilterToolbar, null, pro, type);
						if (udfQuerysByPerCache != null && udfQuerysByPerCache.Any((Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuery a) => a.IsHidden != decimal.One))
						{
							Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuery udfDisplayForQuery = udfQuerysByPerCache.Find((Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuery s) => s.PropName == pro.Name);
							if (udfDisplayForQuery != null && udfDisplayForQuery.Width > decimal.Zero)
							{
								num = (int)udfDisplayForQuery.Width;
							}
						}
					}
					// Only int, long and decimal switch operator lists here. The plain forms use
					// the list without the null test, and the nullable forms use the list that
					// includes it.
					if (proType == typeof(int) || proType == typeof(long) || proType == typeof(decimal))
					{
						text2 = "{sopt:" + SearchOption.DecimalNotNULLSearchOption + "}";
						flag2 = false;
					}
					if (proType == typeof(int?) || proType == typeof(long?) || proType == typeof(decimal?))
					{
						text2 = "{sopt:" + SearchOption.DecimalSearchOption + "}";
						flag2 = false;
					}
					if (proType == typeof(DateTime) || proType == typeof(DateTime?))
					{
						flag2 = false;
						// DefaultSearchDay 1 means today (offset 0), and negative values are day
						// offsets. A non-zero user DEFAULT_QUERY_DAYS narrows the window:
						// DefaultSearchDay -30 with a setting of 7 gives Math.Max(-30, -7) = -7,
						// so the search starts seven days back.
						if (customAttributeEx != null && ((customAttributeEx.DefaultSearchDay < 0) || customAttributeEx.DefaultSearchDay == 1))
						{
							int defaultSearchDay = (customAttributeEx.DefaultSearchDay == 1) ? 0 : customAttributeEx.DefaultSearchDay;
							int num2 = ((userSettedQueryDays.HasValue && userSettedQueryDays.Value != 0) ? Math.Max(defaultSearchDay, -(int)userSettedQueryDays) : defaultSearchDay);
							DateTime dateTime = DateTime.Now.AddDays(num2);
							text2 = $"{{defaultValue:'{dateTime.Year.ToString().Substring(2)}/{dateTime.Month}/{dateTime.Day} 00:00~*',sopt:{SearchOption.DateTimeSearchOption},ctype:'datetime' }}";
						}
						else
						{
							text2 = "{sopt:" + SearchOption.DateTimeSearchOption + " ,ctype:'datetime'}";
						}
					}
					// ConvertValueAttribute replaces any operator list chosen above with the
					// dropdown search.
					if (customAttributeEx2 != null)
					{
						stype = "select";
						text2 = ColModel.GetDropdownListSearchoptions();
					}
					// Edit rules use the declared type name, not the UDF retype. Decimal requires
					// numbers, but decimal? has the name Nullable`1 and keeps {number:false}.
					// String gets a maxlength from the length attribute.
					string text3 = ReflectionTool.GetPropertyInfoFromCache(type, pro.Name).PropertyType.Name;
					int stringLengthFromAttribute = AttrTool.GetStringLengthFromAttribute(null, pro, type);
					string text4 = "{}";
					string editrules = "{number:false}";
					if (text3 == "Decimal")
					{
						editrules = "{number:true}";
					}
					else if (text3 == "String")
					{
						text4 = "{maxlength:" + stringLengthFromAttribute + "}";
					}
					string text5 = "text";
					// A non-blank ColFormatter entry wins. Otherwise unencoded text columns get
					// the HTML-encode formatter, and all others get an empty formatter, which
					// GetColModelString removes.
					if (ColFormatter == null || !ColFormatter.TryGetValue(pro.Name, out var value2) || string.IsNullOrWhiteSpace(value2))
					{
						value2 = ((flag2 && !flag) ? HtmlEncodeFormatter : string.Empty);
					}
					list.Add(new CellInfo
					{
						Name = pro.Name,
						CModel = new ColModel
						{
							name = pro.Name,
							index = pro.Name,
							width = num,
							sortable = sortable,
							frozen = isFrozen,
							align = text,
							search = search,
							searchoptions = text2,
							hidden = hidden,
							stype = stype,
							formatter = value2,
							editoptions = text4,
							editrules = editrules,
							edittype = text5,
							editable = rowEditable
						}
					});
				}
				// Every UDF record-set line becomes a column of fixed width 100 that is neither
				// sortable nor searchable. Only DataType 0 gets the HTML-encode formatter.
				foreach (Allevik.FrameWorkCore.WebUI.UDF.UdfRecordSetLine item in type.GetUdfRecordSetLineForQuery())
				{
					string formatter = ((item.DataType == decimal.Zero) ? HtmlEncodeFormatter : string.Empty);
					list.Add(new CellInfo
					{
						Name = item.Name,
						CModel = new ColModel
						{
							name = item.Name,
							index = item.Name,
							width = 100m,
							sortable = false,
							frozen = false,
							searchoptions = "{}",
							formatter = formatter,
							search = false
						}
					});
				}
				// includeHidden is true, so ReBuildByUdf keeps every cell and only reorders and
				// adjusts them.
				List<CellInfo> result = ReBuildByUdf(ReBuildType.GridHeaderConfig, list, null, type, includeHidden: true, UdfQueryGuid);
				if (!RenderHiddenColumn)
				{
					List<string> needRemoveNames = new List<string>();
					PropertyInfo[] array3 = array;
					foreach (PropertyInfo propertyInfo in array3)
					{
						DTOQueryAttribute customAttributeEx3 = ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(propertyInfo);
						if (customAttributeEx3 != null && !customAttributeEx3.RenderWithHidden)
						{
							needRemoveNames.Add(propertyInfo.Name);
						}
					}
					result.RemoveAll((CellInfo a) => a.CModel.hidden && needRemoveNames.Contains(a.Name));
				}
				return result;
			}

			private int? GetUserSettedQueryDays()
			{
				return UserContext.IsLogin() ? UserContext.GetLoginUser().GetUserSetting()?.DEFAULT_QUERY_DAYS : null;
			}

			/// <summary>
			/// Serializes the models and then unquotes the object-literal values. For example
			/// "searchoptions":"{}","formatter":"" becomes searchoptions:{}, and a non-empty
			/// formatter stays as "formatter":"name". Each replacement depends on which key follows
			/// in ColModel's declaration order.
			/// </summary>
			private static string GetColModelString(List<ColModel> udfModels)
			{
				return udfModels.ToArray().JsonSerializer().Replace("\",\"formatter", ",\"formatter")
					.Replace("\"searchoptions\":\"", "searchoptions:")
					.Replace("\"editoptions\":\"", "editoptions:")
					.Replace("\"editrules\":\"", "editrules:")
					.Replace("\",\"edittype\":\"", ",\"edittype\":\"")
					.Replace("\",\"editable", ",\"editable")
					.Replace(",\"formatter\":\"\"", "");
			}

			/// <summary>
			/// Starts from the property's string length (80 for DataTable columns); name and type
			/// rules then override it, and 10 is added. For example length 15 gives 150 + 10 = 160,
			/// length 500 is capped to 300 + 10 = 310, lengths 80 to 300 are kept, and DateTime
			/// gives 125. Column wins when both column and propertyInfo are given, and at least one
			/// must be non-null.
			/// </summary>
			public static int GetWidthByColumnInfo(bool useFilterToolbar, DataColumn column, PropertyInfo propertyInfo, Type modelType)
			{
				int num = 10;
				int num2 = 80;
				string text = ((column == null) ? propertyInfo.Name : column.ColumnName);
				Type type = ((column == null) ? propertyInfo.PropertyType : column.DataType);
				if (propertyInfo != null)
				{
					num2 = AttrTool.GetStringLengthFromAttribute(typeof(OraModelAttribute), propertyInfo, modelType);
				}
				if (text.Contains("line_id", StringComparison.OrdinalIgnoreCase))
				{
					num2 = 30;
				}
				else if (text.Contains("address", StringComparison.OrdinalIgnoreCase))
				{
					num2 = 150;
				}
				else if (text.ToUpper() == "CREATED_BY" || text.ToUpper() == "UPDATED_BY")
				{
					num2 = (useFilterToolbar ? 80 : 50);
				}
				else if (type == typeof(DateTime) || type == typeof(DateTime?))
				{
					num2 = 115;
				}
				else if (type == typeof(decimal) || type == typeof(decimal?))
				{
					num2 = 80;
				}
				else if (num2 <= 10)
				{
					num2 = 80;
				}
				else if (num2 > 10 && num2 <= 20)
				{
					num2 = 150;
				}
				else if (num2 > 20 && num2 < 80)
				{
					num2 = 80;
				}
				else if (num2 > 300)
				{
					num2 = 300;
				}
				return num2 + num;
			}
		}
	}
}
