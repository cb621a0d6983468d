/*
 * Maps the order-history, store and activity entities onto either a SQL Server or a SQLite
 * database, with the choice made by DataManager.UsingSqlServer whenever a context is configured.
 * All mapped entities are registered as keyless, so the context can read them but cannot track or
 * save changes to them.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.VisualBasic;

namespace HelpTools
{
    public  class EasyDataDbContext : DbContext
    {
        /// <summary>
        /// With no options passed in, the provider and connection come entirely from OnConfiguring.
        /// </summary>
        public EasyDataDbContext()
        {
        }

        public EasyDataDbContext(DbContextOptions dbContextOptions) : base(dbContextOptions)
        {

        }

        /// <summary>
        /// HasNoKey makes each entity read-only for this context: queries work, but SaveChanges
        /// cannot insert, update or delete these rows.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<BaseActivity>().HasNoKey();
            modelBuilder.Entity<SysStoreInfo>().HasNoKey();
            modelBuilder.Entity<HisOrderInfo>().HasNoKey();
            modelBuilder.Entity<HisOrderZhuoTai>().HasNoKey();
            modelBuilder.Entity<HisOrderZhuoTaiDish>().HasNoKey();
            modelBuilder.Entity<HisOrderTuiCaiDish>().HasNoKey();
            modelBuilder.Entity<HisOrderZengSongDish>().HasNoKey();
            modelBuilder.Entity<HisOrderJieSuan>().HasNoKey();
            
            modelBuilder.Entity<HisOrderZheKou>().HasNoKey();
            base.OnModelCreating(modelBuilder);
        }
        /// <summary>
        /// This runs for every context instance, so the provider follows the current value of
        /// DataManager.UsingSqlServer at construction time.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder options)
        {
            if (DataManager.UsingSqlServer)
            {
                options.UseSqlServer(MSSqlHelper.GetConnection());
            }
            else
            {
                options.UseSqlite(SqlLiteHelper.GetConnection());
                
            }
        }
        /// <summary>
        /// DbContext fills these DbSet properties itself when it is constructed, so they are
        /// non-null in practice despite the nullable type.
        /// </summary>
        public DbSet<BaseActivity>? BaseActivity { get; set; }
        public DbSet<SysStoreInfo>? SysStoreInfo { get; set; }
        public DbSet<HisOrderInfo>? HisOrderInfo { get; set; }
        public DbSet<HisOrderZhuoTai>? HisOrderZhuoTai { get; set; }
        public DbSet<HisOrderZhuoTaiDish>? HisOrderZhuoTaiDish { get; set; }
        public DbSet<HisOrderTuiCaiDish>? HisOrderTuiCaiDish { get; set; }
        public DbSet<HisOrderZengSongDish>? HisOrderZengSongDish { get; set; }
        public DbSet<HisOrderJieSuan>? HisOrderJieSuan { get; set; }
        public DbSet<HisOrderZheKou>? HisOrderZheKou { get; set; }

    }
}
