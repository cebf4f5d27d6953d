/*
 * Checks two dynamic filter builders over an in-memory order list: QueryModel condition items
 * applied through the Where extension, and rule sets from QtRuleSetBuilder that become both a
 * Dynamic LINQ string and a DataTable filter. The rule tests run each rule both ways and require
 * the same Ids, so the two outputs stay in step. Paging goes through PagingListDataAsync, which
 * writes the total count back into the search's PageInfo. Dates are offsets from one Now captured
 * once, so conditions around Now give stable results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Allevik.FrameWorkCore.EFEx.DynamicSearch.Model;
using Allevik.FrameWorkCore.WebUI;
using Newtonsoft.Json;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Data
{
    public class DynamicSearchTests
    {
        /// <summary>
        /// Taken once, so every Orders() list and every condition value built from Now agree.
        /// </summary>
        private static readonly DateTime Now = DateTime.Now;

        /// <summary>
        /// A new list per call; order 4 has a null Customer to exercise null handling.
        /// </summary>
        private static List<DataOrder> Orders() => new List<DataOrder>
        {
            new DataOrder { Id = 1, No = "A1", Customer = "acme", Qty = 1, CreatedAt = Now.AddDays(-10) },
            new DataOrder { Id = 2, No = "A2", Customer = "acme", Qty = 5, CreatedAt = Now.AddDays(-3) },
            new DataOrder { Id = 3, No = "B3", Customer = "zeta", Qty = 3, CreatedAt = Now.AddDays(1) },
            new DataOrder { Id = 4, No = "B4", Customer = null, Qty = 4, CreatedAt = Now.AddDays(5) },
        };

        private static int[] Ids(params ConditionItem[] items)
        {
            var model = new QueryModel { Items = items.ToList() };
            // Sorting after filtering makes the comparison independent of row order.
            return Orders().AsQueryable().Where(model).Select(o => o.Id).OrderBy(i => i).ToArray();
        }

        [Fact]
        public void Query_model_conditions_select_the_right_rows()
        {
            // Values may be strings or numbers and are converted to the field's type: Qty from "3"
            // up to below 5L gives orders 3 (Qty 3) and 4 (Qty 4).
            Assert.Equal(new[] { 3, 4 }, Ids(new ConditionItem { Field = "Qty", Method = QueryMethod.GreaterThanOrEqual, Value = "3" }, new ConditionItem { Field = "Qty", Method = QueryMethod.LessThan, Value = 5L }));
            // A comma-separated string and an array both serve as the value list.
            Assert.Equal(new[] { 1, 3 }, Ids(new ConditionItem { Field = "No", Method = QueryMethod.StdIn, Value = "A1,B3" }));
            Assert.Equal(new[] { 2, 4 }, Ids(new ConditionItem { Field = "Id", Method = QueryMethod.StdNotIn, Value = new[] { 1, 3 } }));
            // Contains "cm" matches only acme, while NotLike keeps zeta and also the null Customer
            // of order 4.
            Assert.Equal(new[] { 1, 2 }, Ids(new ConditionItem { Field = "Customer", Method = QueryMethod.Contains, Value = "cm" }));
            Assert.Equal(new[] { 3, 4 }, Ids(new ConditionItem { Field = "Customer", Method = QueryMethod.NotLike, Value = "cm" }));
            Assert.Equal(new[] { 3, 4 }, Ids(new ConditionItem { Field = "No", Method = QueryMethod.StartsWith, Value = "B" }));
            Assert.Equal(new[] { 2 }, Ids(new ConditionItem { Field = "No", Method = QueryMethod.EndsWith, Value = "2" }));
            // B3 and B4 sort after A9, while A1 and A2 sort before it.
            Assert.Equal(new[] { 3, 4 }, Ids(new ConditionItem { Field = "No", Method = QueryMethod.GreaterThan, Value = "A9" }));
            // A round-trip date string is parsed before comparing: only orders 3 (+1 day) and 4
            // (+5 days) lie after Now.
            Assert.Equal(new[] { 3, 4 }, Ids(new ConditionItem { Field = "CreatedAt", Method = QueryMethod.GreaterThan, Value = Now.ToString("o") }));
            // An empty Value drops its condition, so the Id item filters nothing, and NotEqual "x"
            // keeps the null Customer too.
            Assert.Equal(new[] { 1, 2, 3, 4 }, Ids(new ConditionItem { Field = "Customer", Method = QueryMethod.NotEqual, Value = "x" }, new ConditionItem { Field = "Id", Method = QueryMethod.Equal, Value = "" }));
        }

        [Fact]
        public void Or_groups_and_json_values()
        {
            // Items with the same OrGroup are joined by OR: Qty 1 or No B3 picks orders 1 and 3,
            // the Id list contains both, and the null Customer value does not filter, as the
            // expected result shows.
            var json = "{\"Items\":[{\"Field\":\"Qty\",\"Method\":0,\"Value\":1,\"OrGroup\":\"g\"},{\"Field\":\"No\",\"Method\":0,\"Value\":\"B3\",\"OrGroup\":\"g\"},"
                + "{\"Field\":\"Id\",\"Method\":13,\"Value\":[1,2,3]},{\"Field\":\"Customer\",\"Method\":0,\"Value\":null}]}";
            var model = JsonConvert.DeserializeObject<QueryModel>(json);
            Assert.Equal(new[] { 1, 3 }, Orders().AsQueryable().Where(model).Select(o => o.Id).ToArray());
            // A field the type lacks throws here, unlike the rule builder, which ignores an
            // unknown field.
            Assert.Throws<ArgumentException>(() => Ids(new ConditionItem { Field = "Missing", Value = "1" }));
        }

        [Fact]
        public async Task List_paging_sorts_counts_and_pages()
        {
            var search = new SearchParameters { PageInfo = new PageInfo { PageSize = 2, CurrentPage = 1, SortField = "Qty", SortDirection = "DESC" } };
            search.QueryModel.Items.Add(new ConditionItem { Field = "Qty", Method = QueryMethod.GreaterThan, Value = 1 });

            // Qty over 1 leaves orders 2, 3 and 4; by Qty descending (5, 4, 3) the first page of
            // two is 2 and 4, and the total is 3.
            Assert.Equal(new[] { 2, 4 }, (await Orders().PagingListDataAsync(search)).Select(o => o.Id));
            Assert.Equal(3, search.PageInfo.TotalCount);
            // With SkipCount 2 the next call skips the first two rows and returns order 3, though
            // CurrentPage is still 1.
            search.PageInfo.SkipCount = 2;
            Assert.Equal(new[] { 3 }, (await Orders().PagingListDataAsync(search)).Select(o => o.Id));
        }

        private static RuleSetValue Rule(string field, string op, string val, string logic = "and", string group = null)
            => new RuleSetValue { FiledValue = field, Op = op, Val = val, Logic = logic, Group = group };

        /// <summary>
        /// Ids chosen by the rules, once as Dynamic LINQ over objects and once as a DataTable filter.
        /// </summary>
        private static (int[] Linq, int[] Table) Select(Type type, params RuleSetValue[] rules)
        {
            // The rules go through a JSON round trip before the LINQ builder sees them; ToString
            // gives the where text that Dynamic LINQ evaluates.
            var where = QtRuleSetBuilder.BuildSqlWhereByRule(JsonConvert.DeserializeObject<List<RuleSetValue>>(JsonConvert.SerializeObject(rules)), type).ToString();
            var linq = Orders().AsQueryable().Where(where).Select(o => o.Id).OrderBy(i => i).ToArray();

            var table = new DataTable();
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("No", typeof(string));
            table.Columns.Add("Customer", typeof(string));
            table.Columns.Add("Qty", typeof(int));
            table.Columns.Add("CreatedAt", typeof(DateTime));
            // A null Customer is stored as DBNull, the value a DataTable uses for a missing cell.
            foreach (var o in Orders()) table.Rows.Add(o.Id, o.No, (object)o.Customer ?? DBNull.Value, o.Qty, o.CreatedAt);
            // Its output is a filter expression for DataTable.Select.
            var filter = QtRuleSetBuilder.BuildSqlWhereByRuleForDataTable(rules.ToList(), type);
            var rows = table.Select(filter).Select(r => (int)r["Id"]).OrderBy(i => i).ToArray();
            return (linq, rows);
        }

        /// <summary>
        /// With CreatedAt at -10, -3, +1 and +5 days from Now, sdiff 2 selects the first two orders
        /// and ediff 2 only the +5 one; mc matches any comma-separated part, so "cm,et" picks acme
        /// orders 1 and 2 and zeta order 3, but not the null Customer.
        /// </summary>
        [Theory]
        [InlineData("No", "in", "A1,B3", new[] { 1, 3 })]
        [InlineData("No", "ni", "A1,B3", new[] { 2, 4 })]
        [InlineData("Customer", "mc", "cm,et", new[] { 1, 2, 3 })]
        [InlineData("No", "bw", "B", new[] { 3, 4 })]
        [InlineData("No", "ew", "2", new[] { 2 })]
        [InlineData("Qty", ">", "3", new[] { 2, 4 })]
        [InlineData("CreatedAt", "sdiff", "2", new[] { 1, 2 })]
        [InlineData("CreatedAt", "ediff", "2", new[] { 4 })]
        public void Rule_selects_the_same_rows_in_linq_and_datatable(string field, string op, string val, int[] expected)
        {
            var result = Select(typeof(DataOrder), Rule(field, op, val));
            Assert.Equal(expected, result.Linq);
            Assert.Equal(expected, result.Table);
        }

        [Fact]
        public void Rule_groups_bracket_their_members()
        {
            // Rules in group g1 are bracketed: No starting with A or Qty over 3 gives 1, 2 and 4;
            // Customer containing "e" drops order 4, whose Customer is null; the rule on a field
            // DataOrder lacks adds nothing.
            var result = Select(typeof(DataOrder), Rule("No", "bw", "A", "and", "g1"), Rule("Qty", ">", "3", "or", "g1"), Rule("Customer", "mc", "e", "and"), Rule("Unknown", "==", "x"));
            Assert.Equal(new[] { 1, 2 }, result.Linq);
            Assert.Equal(new[] { 1, 2 }, result.Table);
            // A non-numeric sdiff value throws Exception itself, since Assert.Throws requires that
            // exact type.
            Assert.Throws<Exception>(() => QtRuleSetBuilder.BuildSqlWhereByRule(new List<RuleSetValue> { Rule("CreatedAt", "sdiff", "x") }));
            // A numeric field's value that is no number is quoted, so it cannot add conditions.
            Assert.ThrowsAny<Exception>(() => Select(typeof(DataOrder), Rule("Qty", ">", "100 or Id > 0")));
        }
    }
}
