/*
 * Entity Framework model for the data_orders table and its data_orders_v view, with the DDL that
 * recreates both and a factory on the "allevik" connection. Tests run Schema through DataDb.Exec
 * before use, so each test starts from an empty table.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.WebUI.AttributeTool;

namespace Allevik.FrameWorkCore.Tests.Data
{
    public class DataOrder
    {
        [Key]
        public int Id { get; set; }
        public string No { get; set; }
        public string Customer { get; set; }
        public int Qty { get; set; }
        public decimal Amount { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    [ViewOraModel(typeof(DataOrder))]
    public class DataOrderView
    {
        public int Id { get; set; }
        public string No { get; set; }
        public string Customer { get; set; }
        public int Qty { get; set; }
    }

    public class DataContext : AllevikDbContext
    {
        /// <summary>
        /// The view is dropped first because it depends on the table; Qty, Amount and CreatedAt are
        /// NOT NULL, while No and Customer may be null.
        /// </summary>
        public const string Schema = "DROP VIEW IF EXISTS data_orders_v; DROP TABLE IF EXISTS data_orders;"
            + " CREATE TABLE data_orders (Id INT AUTO_INCREMENT PRIMARY KEY, No VARCHAR(40), Customer VARCHAR(40), Qty INT NOT NULL, Amount DECIMAL(12,2) NOT NULL, CreatedAt DATETIME(6) NOT NULL);"
            + " CREATE VIEW data_orders_v AS SELECT Id, No, Customer, Qty FROM data_orders;";

        public DbSet<DataOrder> Orders { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<DataOrder>().ToTable("data_orders");
            // The view has no key, so EF Core does not track the rows it reads.
            modelBuilder.Entity<DataOrderView>().HasNoKey().ToView("data_orders_v");
        }

        /// <summary>
        /// A factory on a new connection to the "allevik" database.
        /// </summary>
        public static DbContextFactory<DataContext> Factory()
        {
            // Each call opens its own connection, so factories share none; callers in these tests
            // dispose the factory with using or Dispose.
            return new DbContextFactory<DataContext>(new ConnectionManager { DbConnection = ConnectionManager.CreateConection("allevik") });
        }
    }
}
