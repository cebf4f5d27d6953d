/*
 * Exercises CrudRepository over the recreated data_orders table. Inserts stay pending until
 * SaveChanges, queries merge pending additions, updates work for tracked and untracked entities,
 * and paging combines QueryModel items, a JSON rule set, sorting and totals. Also covered are
 * sum-only and count-only page requests, a keyless view, Dapper SQL inside an EF transaction, and
 * raw commands that roll back past a row limit. Each test gets its own factory and repository;
 * Dispose releases the factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Allevik.FrameWorkCore.ExceptionEx;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Data
{
    [Collection("host")]
    public class RepositoryTests : IDisposable
    {
        private readonly DbContextFactory<DataContext> factory;
        private readonly CrudRepository<DataOrder> repo;

        public RepositoryTests(HostFixture fixture)
        {
            fixture.BeginRequest();
            // Runs before the factory is made, so every test starts with an empty table.
            DataDb.Exec(DataContext.Schema);
            factory = DataContext.Factory();
            repo = new CrudRepository<DataOrder>(factory);
        }

        public void Dispose() => factory.Dispose();

        private async Task Seed()
        {
            var at = new DateTime(2024, 5, 1);
            // Four acme orders and one zeta; the acme amounts add up to 1.10 + 2.20 + 3.30 + 4.45
            // = 11.05.
            await repo.BatchInsertAsync(new[]
            {
                new DataOrder { No = "A1", Customer = "acme", Qty = 1, Amount = 1.10m, CreatedAt = at },
                new DataOrder { No = "A2", Customer = "acme", Qty = 5, Amount = 2.20m, CreatedAt = at.AddDays(1) },
                new DataOrder { No = "A3", Customer = "acme", Qty = 3, Amount = 3.30m, CreatedAt = at.AddDays(2) },
                new DataOrder { No = "B1", Customer = "acme", Qty = 4, Amount = 4.45m, CreatedAt = at.AddDays(3) },
                new DataOrder { No = "A4", Customer = "zeta", Qty = 9, Amount = 9.00m, CreatedAt = at.AddDays(4) },
            });
            // Writes the staged rows so later queries and raw SQL see them.
            repo.DbContext.SaveChanges();
        }

        [Fact]
        public async Task Add_find_update_delete()
        {
            var order = new DataOrder { No = "N1", Customer = "c", Qty = 2, Amount = 1m, CreatedAt = DateTime.Today };
            await repo.InsertAsync(order);
            // InsertAsync only stages the row; a separate connection still counts zero.
            Assert.Equal(0, Convert.ToInt32(DataDb.Scalar("SELECT COUNT(*) FROM data_orders")));
            // Pending additions join a query's result only where they match its filter.
            Assert.Single(await repo.GetByQueryAsync(x => x.No == "N1", false));
            Assert.Empty(await repo.GetByQueryAsync(x => x.No == "N9", false));
            repo.DbContext.SaveChanges();

            // SaveChanges filled in the auto-increment Id that this lookup uses.
            var found = await repo.GetByIDAsync(order.Id);
            Assert.Equal("N1", found.No);
            found.Qty = 7;
            repo.Update(found);
            repo.DbContext.SaveChanges();
            Assert.Equal(7, Convert.ToInt32(DataDb.Scalar("SELECT Qty FROM data_orders WHERE No = 'N1'")));
            using (var other = DataContext.Factory())
            {
                // An entity that no context tracks is attached, so its update is saved.
                var detached = new CrudRepository<DataOrder>(other);
                detached.Update(new DataOrder { Id = order.Id, No = "N1", Customer = "c", Qty = 8, Amount = 1m, CreatedAt = DateTime.Today });
                detached.DbContext.SaveChanges();
            }
            Assert.Equal(8, Convert.ToInt32(DataDb.Scalar("SELECT Qty FROM data_orders WHERE No = 'N1'")));
            // Only values present in the column match, so one of the two No values returns a row.
            Assert.Single(await repo.GetByIDsAsync(x => x.No, new List<string> { "N1", "N9" }));

            // Delete takes the key values as an object array; after saving, the lookup finds
            // nothing.
            await repo.DeleteAsync(new object[] { order.Id });
            repo.DbContext.SaveChanges();
            Assert.Null(await repo.GetByIDAsync(order.Id));
        }

        [Fact]
        public async Task Paging_by_search_parameters_with_rule_set_sort_and_total()
        {
            await Seed();
            var search = new SearchParameters
            {
                PageInfo = new PageInfo { PageSize = 2, CurrentPage = 1, SortField = "Qty", SortDirection = "desc" },
                RuleSet = "[{\"FiledValue\":\"No\",\"Op\":\"bw\",\"Val\":\"A\"}]",
            };
            search.QueryModel.Items.Add(new ConditionItem { Field = "Customer", Method = QueryMethod.Equal, Value = "acme" });

            // Customer acme and No starting with A leave A1 (Qty 1), A2 (5) and A3 (3); by Qty
            // descending the first page of two is A2, A3 and the total is 3, while B1 fails the
            // rule and A4 the customer.
            var page = (await repo.GetByPageAsync(search)).ToList();

            Assert.Equal(3, search.PageInfo.TotalCount);
            Assert.Equal(new[] { "A2", "A3" }, page.Select(o => o.No));

            // Page 2 holds the remaining A1.
            search.PageInfo.CurrentPage = 2;
            Assert.Equal(new[] { "A1" }, (await repo.GetByPageAsync(search)).Select(o => o.No));
        }

        [Fact]
        public async Task Sum_column_fills_the_page_info_and_returns_no_rows()
        {
            await Seed();
            var search = new SearchParameters { SumTotalColumn = "Amount" };
            search.QueryModel.Items.Add(new ConditionItem { Field = "Customer", Method = QueryMethod.Equal, Value = "acme" });

            // With a sum column the call returns no rows and stores the column's total over the
            // filtered rows: 11.05 for acme.
            Assert.Empty(await repo.GetByPageAsync(search));
            Assert.Equal(11.05m, search.PageInfo.SumSingleColumnData);
        }

        [Fact]
        public async Task Count_only_request_on_a_view_counts_its_table()
        {
            await Seed();
            var search = new SearchParameters { PageInfo = new PageInfo { PageSize = 1 } };
            search.QueryModel.Items.Add(new ConditionItem { Field = "Customer", Method = QueryMethod.Equal, Value = "acme" });

            var views = new CrudRepository<DataOrderView>(factory);
            // A keyless view has no pending changes to merge.
            Assert.Equal(4, (await views.GetByQueryAsync(x => x.Qty > 2, false)).Count);
            // With PageSize 1 the call only counts: no rows come back, and the total is the three
            // acme orders with Qty over 2.
            Assert.Empty(await views.GetByPageAsync(search, "Qty>2"));
            Assert.Equal(3, search.PageInfo.TotalCount);

            search.PageInfo.PageSize = 2;
            // A larger page size returns rows again, two of the three.
            Assert.Equal(2, (await views.GetByPageAsync(search, "Qty>2")).Count());
        }

        [Fact]
        public async Task Dapper_sql_takes_parameters_and_joins_the_transaction()
        {
            await Seed();
            // Properties of the anonymous object fill the @ parameters; four acme rows match.
            Assert.Equal(4, (await repo.SqlQueryAsync("SELECT * FROM data_orders WHERE Customer = @c", new { c = "acme" })).Count);
            using (var tran = repo.DbContext.Database.BeginTransaction())
            {
                // The update joins the EF transaction, so the rollback undoes it and A4 keeps Qty
                // 9.
                await repo.SqlExecuteAsync("UPDATE data_orders SET Qty = 0 WHERE Customer = @c", new { c = "zeta" });
                tran.Rollback();
            }
            Assert.Equal(9, (await repo.SqlQueryAsync("SELECT * FROM data_orders WHERE No = @no", new { no = "A4" })).Single().Qty);
        }

        [Fact]
        public void ExecuteSqlCommand_rolls_back_past_its_row_limit()
        {
            // The sequence table yields 10001 rows, and a limit of 20000 lets them all through.
            Assert.Equal(10001, repo.ExecuteSqlCommandControlAffectRows(
                "INSERT INTO data_orders (No, Customer, Qty, Amount, CreatedAt) SELECT CONCAT('S', seq), 'bulk', 1, 1, NOW() FROM seq_1_to_10001", 20000));

            // Without an explicit limit, updating the 10001 bulk rows throws BusinessException,
            // and the checks below show nothing changed.
            Assert.Throws<BusinessException>(() => repo.ExecuteSqlCommand("UPDATE data_orders SET Qty = 2 WHERE Customer = {0}", "bulk"));
            // The second statement touches every row, so the whole batch is undone, including the
            // first update on S1.
            Assert.Throws<BusinessException>(() => repo.ExecuteSqlCommand(new[] { "UPDATE data_orders SET Qty = 4 WHERE No = 'S1'", "UPDATE data_orders SET Qty = 3" }));

            // No row has a Qty other than 1, so both rejected calls were rolled back.
            Assert.Equal(0, Convert.ToInt32(DataDb.Scalar("SELECT COUNT(*) FROM data_orders WHERE Qty <> 1")));
            Assert.Equal(10001, Convert.ToInt32(DataDb.Scalar("SELECT COUNT(*) FROM data_orders")));
            // A one-row update stays under the limit and returns its affected count.
            Assert.Equal(1, repo.ExecuteSqlCommand("UPDATE data_orders SET Qty = 5 WHERE No = {0}", "S2"));
        }
    }
}
