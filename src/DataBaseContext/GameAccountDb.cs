/*
 * Maps account rows (TbaCCount) to a SQLite database through Entity Framework Core. InsertOnSubmit
 * only stages a row with DbSet.Add, and nothing is written until SubmitChanges calls SaveChanges.
 */
using Microsoft.EntityFrameworkCore;
using System;

namespace DataBaseContext
{
    public class TbaCCount
    {
        public int ID { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public DateTime CreateDateTime { get; set; }
        public DateTime LastLoginDateTime { get; set; }
        public int LoginCount { get; set; }
        public int ServerID { get; set; }
    }

    public class GameAccountDb : DbContext
    {
        /// <summary>
        /// Options are built per instance from the raw connection string. Start and the tests each
        /// open one with using and dispose it.
        /// </summary>
        public GameAccountDb(string connection)
            : base(new DbContextOptionsBuilder<GameAccountDb>().UseSqlite(connection).Options)
        {
        }

        public DbSet<TbaCCount> TbaCCount { get; set; }

        public void SubmitChanges()
        {
            SaveChanges();
        }
    }

    public static class TableExtensions
    {
        public static void InsertOnSubmit<T>(this DbSet<T> table, T entity) where T : class
        {
            table.Add(entity);
        }
    }
}
