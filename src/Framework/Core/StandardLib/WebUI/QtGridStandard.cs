/*
 * Produces grid row values and applies the per-user UDF column layouts that JqGridParams also
 * uses. GetCellInfoValue walks a type's sorted properties into visible and hidden CellInfo lists
 * and applies per-user and template switches stored in PerRequestData. It then appends UDF record
 * values and calls ReBuildByUdf, which reorders, hides, masks or retypes cells from cached UDF
 * query and edit settings. GetCellValue turns the result into strings after optionally dropping
 * hidden columns. UDF settings and derived key lists are memoized through PerRequestData under
 * keys built from type and guid.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
namespace Allevik.Framework.Core.StandardLib.WebUI
{
	public partial class QtGridStandard
	{
		/// <summary>
		/// Row counterpart of GetCellInfoList. It uses the same filtering, but each cell carries
		/// obj's formatted value. Sorted properties and login state come from cellInfoContext,
		/// which is built from t when absent.
		/// </summary>
		[Obsolete("优先使用QtGridCellValueGetter类的GetCellInfoValue方法")]
		internal static global::System.Collections.Generic.List<CellInfo> GetCellInfoValue(global::System.Type t, object obj, bool includeHidden = true, Allevik.FrameWorkCore.CommonModels.TemplateSet templateSet = null, string udfDisplayForqueryGuid = "", WorkBookBuildContext cellInfoContext = null, bool maskForGrid = false)
		{
			if (cellInfoContext == null)
			{
				cellInfoContext = new WorkBookBuildContext(t);
			}
			global::System.Reflection.PropertyInfo[] sortedPropertyInfo = cellInfoContext.SortedPropertyInfo;
			global::System.Collections.Generic.List<CellInfo> list = new global::System.Collections.Generic.List<CellInfo>();
			global::System.Collections.Generic.List<CellInfo> list2 = new global::System.Collections.Generic.List<CellInfo>();
			string oraModelAssemblyByShort = Allevik.FrameWorkCore.WebUI.Base.GetOraModelAssemblyByShort(t);
			global::System.Reflection.PropertyInfo[] array = sortedPropertyInfo;
			foreach (global::System.Reflection.PropertyInfo pro in array)
			{
				CellInfo cellInfo = new CellInfo(pro, obj, maskForGrid);
				Allevik.FrameWorkCore.WebUI.AttributeTool.DTOQueryAttribute customAttributeEx = Allevik.FrameWorkCore.Reflection.ReflectionTool.GetCustomAttributeEx<Allevik.FrameWorkCore.WebUI.AttributeTool.DTOQueryAttribute>(pro);
				cellInfo.CModel = new ColModel
				{
					hidden = customAttributeEx != null && customAttributeEx.IsHidden
				};
				// A cell is visible when its type is not a non-Nullable generic, it is not
				// excluded as hidden, and it is displayable or named by a UDF entry.
				if ((!pro.PropertyType.IsGenericType || pro.PropertyType.GetGenericTypeDefinition() == typeof(global::System.Nullable<>)) && (includeHidden || customAttributeEx == null || (customAttributeEx != null && !customAttributeEx.IsHidden)) && (PropertyHasUdf(pro, oraModelAssemblyByShort, udfDisplayForqueryGuid) || customAttributeEx == null || customAttributeEx.IsDisplay))
				{
					list.Add(cellInfo);
				}
				// A cell can be in both lists. ReBuildByUdf reads the hidden list only for names
				// missing from the visible one.
				if (customAttributeEx != null && customAttributeEx.IsHidden)
				{
					list2.Add(cellInfo);
				}
				else if (!PropertyHasUdf(pro, oraModelAssemblyByShort, udfDisplayForqueryGuid) && customAttributeEx != null && !customAttributeEx.IsDisplay)
				{
					list2.Add(cellInfo);
				}
				// Per-user and template switches apply only for a logged-in context with
				// includeHidden false, the same rule as in GetCellInfoList.
				if (!cellInfoContext.IsLogin || includeHidden)
				{
					continue;
				}
				Allevik.FrameWorkCore.CommonModels.DTO_LOGIN_USER_INFO loginUser = cellInfoContext.LoginUser;
				object value = Allevik.FrameWorkCore.UserSession.PerRequestData.GetValue(loginUser.TTID + t.Name + pro.Name);
				if (value != null && value.ToString() == "N")
				{
					list.Remove(cellInfo);
				}
				else
				{
					if (templateSet == null || !(templateSet.IS_ACTIVE == "Y") || templateSet.TemplateSetDetailList.Count <= 0)
					{
						continue;
					}
					foreach (Allevik.FrameWorkCore.CommonModels.TemplateSetDetail templateSetDetail in templateSet.TemplateSetDetailList)
					{
						Allevik.FrameWorkCore.UserSession.PerRequestData.SetValue(loginUser.TTID + t.Name + templateSetDetail.FIELD_NAME, templateSetDetail.IS_DISPLAY);
						if (templateSetDetail.FIELD_NAME == pro.Name && templateSetDetail.IS_DISPLAY == "N")
						{
							list.Remove(cellInfo);
						}
					}
				}
			}
			// UDF record-set columns take their values from obj's ListUdfRecords. The as cast
			// yields null when that value is not a List<UdfRecord>. A line with no matching record
			// gets no display name and a null CValue, which the final loop turns into an empty
			// string.
			global::System.Collections.Generic.List<Allevik.FrameWorkCore.WebUI.UDF.UdfRecordSetLine> udfRecordSetLine = Allevik.FrameWorkCore.WebUI.Base.GetUdfRecordSetLine(t);
			global::System.Collections.Generic.List<Allevik.FrameWorkCore.WebUI.UDF.UdfRecordSetLine> list3 = udfRecordSetLine;
			if (list3 != null && list3.Any((Allevik.FrameWorkCore.WebUI.UDF.UdfRecordSetLine x) => x.IsShowInQuery == decimal.One))
			{
				global::System.Collections.Generic.List<Allevik.FrameWorkCore.WebUI.UDF.UdfRecord> list4 = Allevik.FrameWorkCore.Reflection.ReflectionTool.GetPropertyValue("ListUdfRecords", obj) as global::System.Collections.Generic.List<Allevik.FrameWorkCore.WebUI.UDF.UdfRecord>;
				global::System.Collections.Generic.List<Allevik.FrameWorkCore.WebUI.UDF.UdfRecordSetLine> list5 = udfRecordSetLine.FindAll((Allevik.FrameWorkCore.WebUI.UDF.UdfRecordSetLine x) => x.IsShowInQuery == decimal.One);
				foreach (Allevik.FrameWorkCore.WebUI.UDF.UdfRecordSetLine setLine in list5)
				{
					CellInfo cellInfo2 = new CellInfo
					{
						CModel = new ColModel(),
						Name = setLine.Name
					};
					if (list4 != null && list4.Any((Allevik.FrameWorkCore.WebUI.UDF.UdfRecord x) => x.SetLine.Name == setLine.Name))
					{
						Allevik.FrameWorkCore.WebUI.UDF.UdfRecord udfRecord = list4.First((Allevik.FrameWorkCore.WebUI.UDF.UdfRecord x) => x.SetLine.Name == setLine.Name);
						cellInfo2.DisplayName = udfRecord.SetLine.DisplayName;
						// DataType 1 is Number and right-aligned, 2 is DateTime, and anything else
						// is String.
						switch (udfRecord.SetLine.DataType)
						{
						case 1:
							cellInfo2.CType = CellType.Number;
							cellInfo2.CModel.align = "right";
							break;
						case 2:
							cellInfo2.CType = CellType.DateTime;
							break;
						default:
							cellInfo2.CType = CellType.String;
							break;
						}
						cellInfo2.CValue = udfRecord.RecordValue;
					}
					list.Add(cellInfo2);
				}
			}
			global::System.Collections.Generic.List<CellInfo> result = ReBuildByUdf(ReBuildType.GridContent, list, list2, t, includeHidden, udfDisplayForqueryGuid);
			foreach (CellInfo item in result)
			{
				// Line breaks become spaces so every value fits on one line. For example "a\r\nb"
				// becomes "a  b" with two spaces.
				item.CValue = ((item.CValue == null) ? "" : item.CValue.ToString().Replace("\r", " ").Replace("\n", " "));
			}
			return result;
		}

		/// <summary>
		/// Memoizes "True" or "False" in the call context under the property name plus type name.
		/// The key omits udfDisplayForqueryGuid, so the answer first computed in a call context is
		/// reused for any guid. Stored values are never empty, so each key is computed only once.
		/// </summary>
		private static bool PropertyHasUdf(global::System.Reflection.PropertyInfo p, string typeName, string udfDisplayForqueryGuid)
		{
			string name = "QtGrid_PropertyHasUdf_" + p.Name + typeName;
			string text = Allevik.FrameWorkCore.UserSession.PerRequestData.GetCallContextValue(name) as string;
			if (string.IsNullOrEmpty(text))
			{
				text = GetUdfQuerysByPerCache(typeName, udfDisplayForqueryGuid).Any((Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuery x) => x.PropName.Equals(p.Name)).ToString();
				Allevik.FrameWorkCore.UserSession.PerRequestData.SetCallContextValue(name, text.ToString());
			}
			return bool.Parse(text);
		}

		/// <summary>
		/// Returns strings in the order ReBuildByUdf produced. ToString is called on each CValue,
		/// so none may be null.
		/// </summary>
		public static string[] GetCellValue(QtGridCellValueGetter qtGridCellValueGetter, object obj, bool renderHidenCloumn)
		{
			return RenderHidenCloumn(qtGridCellValueGetter.GetCellInfoValue(obj), qtGridCellValueGetter.ModelType, renderHidenCloumn).Select((CellInfo a) => a.CValue.ToString()).ToArray();
		}

		/// <summary>
		/// Builds a getter with MaskForGrid on and the current work context's login user, then
		/// follows the same path as the other overload.
		/// </summary>
		[Obsolete("优先使用另一个重载的方法")]
		public static string[] GetCellValue(global::System.Type t, object obj, bool renderHidenCloumn, bool includeHidden = true, Allevik.FrameWorkCore.CommonModels.TemplateSet templateSet = null, string udfDisplayForqueryGuid = "")
		{
			QtGridCellValueGetter qtGridCellValueGetter = new QtGridCellValueGetter(new QtGridCellValueGetterOptions
			{
				ModelType = t,
				IncludeHidden = includeHidden,
				UdfDisplayForqueryGuid = udfDisplayForqueryGuid,
				TemplateSet = templateSet,
				MaskForGrid = true
			}, AllevikContexts.Context.GetCurrentWorkContxt<IWorkContext>().GetLoginUser());
			global::System.Collections.Generic.List<CellInfo> list = RenderHidenCloumn(qtGridCellValueGetter.GetCellInfoValue(obj), t, renderHidenCloumn);
			return list.Select((CellInfo a) => a.CValue.ToString()).ToArray();
		}

		/// <summary>
		/// Returns the list unchanged when hidden columns are rendered. Otherwise it removes, in
		/// place, hidden cells whose public property has an attribute with RenderWithHidden false.
		/// Hidden cells with no such property or attribute stay.
		/// </summary>
		private static global::System.Collections.Generic.List<CellInfo> RenderHidenCloumn(global::System.Collections.Generic.List<CellInfo> list, global::System.Type t, bool renderHidenCloumn)
		{
			global::System.Collections.Generic.List<string> needRemoveNames = new global::System.Collections.Generic.List<string>();
			if (renderHidenCloumn)
			{
				return list;
			}
			global::System.Reflection.PropertyInfo[] properties = t.GetProperties();
			foreach (global::System.Reflection.PropertyInfo propertyInfo in properties)
			{
				Allevik.FrameWorkCore.WebUI.AttributeTool.DTOQueryAttribute customAttributeEx = Allevik.FrameWorkCore.Reflection.ReflectionTool.GetCustomAttributeEx<Allevik.FrameWorkCore.WebUI.AttributeTool.DTOQueryAttribute>(propertyInfo);
				if (customAttributeEx != null && !customAttributeEx.RenderWithHidden)
				{
					needRemoveNames.Add(propertyInfo.Name);
				}
			}
			list.RemoveAll((CellInfo a) => a.CModel.hidden && needRemoveNames.Contains(a.Name));
			return list;
		}

		/// <summary>
		/// Applies only for a logged-in user. With at least one visible UDF entry, it builds a new
		/// list in UDF order (frozen first, then SortID) and adjusts each matched cell by rbType.
		/// Unmatched cells follow: all of them when includeHidden is true, otherwise only those no
		/// UDF entry names. With no visible entry it only retypes cells in place, and with no login
		/// it returns colModels untouched.
		/// </summary>
		public static global::System.Collections.Generic.List<CellInfo> ReBuildByUdf(ReBuildType rbType, global::System.Collections.Generic.List<CellInfo> colModels, global::System.Collections.Generic.List<CellInfo> hiddenColModels, global::System.Type t, bool includeHidden = true, string udfDisplayForqueryGuid = "")
		{
			string oraModelAssemblyByShort = Allevik.FrameWorkCore.WebUI.Base.GetOraModelAssemblyByShort(t);
			if (Allevik.FrameWorkCore.UserSession.UserContext.IsLogin())
			{
				global::System.Collections.Generic.List<Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuery> udfQuerysByPerCache = GetUdfQuerysByPerCache(oraModelAssemblyByShort, udfDisplayForqueryGuid);
				global::System.Collections.Generic.List<Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForEdit> udfDisplayTypeCol = (from a in Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForEditSet.GetUdfEditInCache(oraModelAssemblyByShort, "")
					where !string.IsNullOrEmpty(a.DisplayType)
					select a).ToList();
				// If every entry is hidden, the list counts as having no layout. Count > 0 adds
				// nothing once Any is true.
				if (udfQuerysByPerCache != null && udfQuerysByPerCache.Any((Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuery a) => a.IsHidden != decimal.One) && udfQuerysByPerCache.Count > 0)
				{
					System.Collections.Generic.List<string> showListKey = new System.Collections.Generic.List<string>();
					System.Collections.Generic.List<CellInfo> list = new System.Collections.Generic.List<CellInfo>();
					// ToDictionary throws on duplicate names, so cell names in colModels must be
					// unique.
					System.Collections.Generic.Dictionary<string, CellInfo> dictionary = colModels.ToDictionary((CellInfo cell) => cell.Name);
					foreach (Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuery item in udfQuerysByPerCache)
					{
						if (dictionary.ContainsKey(item.PropName))
						{
							CellInfo cellInfo = dictionary[item.PropName];
							switch (rbType)
							{
							case ReBuildType.GridHeaderName:
								cellInfo.CModel.hidden = item.IsHidden == decimal.One;
								break;
							case ReBuildType.GridHeaderConfig:
								if (cellInfo.CModel != null)
								{
									cellInfo.CModel.frozen = item.IsForzen == decimal.One;
									cellInfo.CModel.hidden = item.IsHidden == decimal.One;
									if (item.Width > decimal.Zero)
									{
										cellInfo.CModel.width = item.Width;
									}
									global::System.Reflection.PropertyInfo propertyInfoFromCache = Allevik.FrameWorkCore.Reflection.ReflectionTool.GetPropertyInfoFromCache(t, item.PropName);
									// Protected search limits searchable string columns to eq,
									// with a prompt resolved through C.R as the default value.
									if (item.IS_PROTECT_SEARCH == decimal.One && cellInfo.CModel.search && propertyInfoFromCache.PropertyType == typeof(string))
									{
										cellInfo.CModel.searchoptions = "{sopt:" + SearchOption.StringProtectSearchOption + ",defaultValue:'" + Allevik.FrameWorkCore.WebUI.C.R("请输入") + "' }";
									}
								}
								break;
							case ReBuildType.GridContent:
								cellInfo.CModel.hidden = item.IsHidden == decimal.One;
								if (cellInfo.CValue is string && item.IS_PROTECT_CONTENT == decimal.One)
								{
									string text = Allevik.FrameWorkCore.Utility.StringUtil.ReplaceWithStar(cellInfo.CValue.ToString());
									cellInfo.CValue = text;
								}
								break;
							default:
								throw new global::System.ArgumentOutOfRangeException("rbType", rbType, null);
							}
							// Only IsHidden exactly 0 counts as visible. With includeHidden false,
							// any other value drops the cell from the result.
							if (includeHidden || item.IsHidden == decimal.Zero)
							{
								list.Add(cellInfo);
								showListKey.Add(item.PropName);
							}
						}
						else if (hiddenColModels != null && hiddenColModels.Any((CellInfo a) => a.Name == item.PropName) && item.IsHidden == decimal.Zero)
						{
							list.Add(hiddenColModels.Find((CellInfo a) => a.Name == item.PropName));
							showListKey.Add(item.PropName);
						}
					}
					if (includeHidden)
					{
						System.Collections.Generic.IEnumerable<CellInfo> collection = from a in colModels
							where !showListKey.Contains(a.Name)
							select a;
						list.AddRange(collection);
					}
					else
					{
						AddNotUdfProp(colModels, udfQuerysByPerCache, t, list);
					}
					ResetCellControlTypeByUDF(list, udfDisplayTypeCol);
					return list;
				}
				ResetCellControlTypeByUDF(colModels, udfDisplayTypeCol);
			}
			return colModels;
		}

		/// <summary>
		/// Display types compare case-insensitively. Dropdown types change only the search settings
		/// and keep CType, and any unlisted type forces String.
		/// </summary>
		private static void ResetCellControlTypeByUDF(System.Collections.Generic.List<CellInfo> colModels, System.Collections.Generic.List<Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForEdit> udfDisplayTypeCol)
		{
			foreach (Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForEdit item in udfDisplayTypeCol)
			{
				CellInfo cellInfo = colModels.Find((CellInfo a) => a.Name == item.PropName);
				if (cellInfo != null)
				{
					switch (item.DisplayType.ToLower())
					{
					case "number":
						cellInfo.CType = CellType.Number;
						cellInfo.CModel.align = "right";
						break;
					case "date":
						cellInfo.CType = CellType.DateTime;
						break;
					case "singledropdownlist":
					case "dropdownlist":
						if (cellInfo.CModel != null)
						{
							cellInfo.CModel.stype = "select";
							cellInfo.CModel.searchoptions = ColModel.GetDropdownListSearchoptions();
						}
						break;
					default:
						cellInfo.CType = CellType.String;
						break;
					}
				}
			}
		}

		private static void AddNotUdfProp(global::System.Collections.Generic.List<CellInfo> colModels, global::System.Collections.Generic.List<Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuery> udfQuery, global::System.Type t, global::System.Collections.Generic.List<CellInfo> list)
		{
			global::System.Collections.Generic.List<string> notUdfKeysByPerCache = GetNotUdfKeysByPerCache(t, colModels, udfQuery);
			foreach (string notUdfKey in notUdfKeysByPerCache)
			{
				list.Add(colModels.Find((CellInfo a) => a.Name == notUdfKey));
			}
		}

		/// <summary>
		/// The cache key holds only the type name, so the list first computed for a type is
		/// returned for later calls with other cells or UDF entries that share the PerRequestData
		/// store.
		/// </summary>
		private static global::System.Collections.Generic.List<string> GetNotUdfKeysByPerCache(global::System.Type t, global::System.Collections.Generic.List<CellInfo> colModels, global::System.Collections.Generic.List<Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuery> udfQuery)
		{
			string text = "QtGrid_GetNotUdfKeysByPerCache" + t.Name;
			global::System.Collections.Generic.List<string> list = Allevik.FrameWorkCore.UserSession.PerRequestData.GetValue(text) as global::System.Collections.Generic.List<string>;
			if (list != null)
			{
				return list;
			}
			list = (from a in colModels
				where udfQuery.All((Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuery b) => b.PropName != a.Name)
				select a.Name).ToList();
			Allevik.FrameWorkCore.UserSession.PerRequestData.SetValue(text, list);
			return list;
		}

		/// <summary>
		/// Keeps entries whose TypeName equals typeName, ordered frozen first and then by SortID. A
		/// null source list is stored as null, which reads as a miss, so the next call fetches
		/// again.
		/// </summary>
		public static global::System.Collections.Generic.List<Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuery> GetUdfQuerysByPerCache(string typeName, string udfDisplayForqueryGuid = "")
		{
			string text = "QtGrid_GetUdfQuerysByPerCache" + typeName + udfDisplayForqueryGuid;
			global::System.Collections.Generic.List<Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuery> list = Allevik.FrameWorkCore.UserSession.PerRequestData.GetValue(text) as global::System.Collections.Generic.List<Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuery>;
			if (list != null)
			{
				return list;
			}
			global::System.Collections.Generic.List<Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuery> list2 = Allevik.FrameWorkCore.WebUI.UDF.UdfDisplayForQuerySet.GetUdfQueryInCache(typeName, udfDisplayForqueryGuid);
			if (list2 != null)
			{
				list2 = (from a in list2
					where a.TypeName == typeName
					orderby a.IsForzen descending, a.SortID
					select a).ToList();
			}
			Allevik.FrameWorkCore.UserSession.PerRequestData.SetValue(text, list2);
			return list2;
		}
	}
}
