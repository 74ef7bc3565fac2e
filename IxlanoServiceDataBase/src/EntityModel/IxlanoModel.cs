namespace Ixlano.Service.DataBase.EntityModel
{
    using Microsoft.EntityFrameworkCore;

    /// <summary>
    /// The database context on a SQLite file. A new file gets its tables when the context is made.
    /// </summary>
    public class IxlanoModel : DbContext
    {
        private string connectionString;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="IxlanoModel"/> class.
        /// </summary>
        /// <param name="ConnectionString">The SQLite connection string (Data Source=FILE).</param>
        public IxlanoModel(string ConnectionString)
        {
            this.connectionString = ConnectionString;
            this.Database.EnsureCreated();
        }

        #endregion

        public virtual DbSet<CONVERTER_DOC> CONVERTER_DOC { get; set; }
        public virtual DbSet<DOCINFO> DOCINFO { get; set; }
        public virtual DbSet<DOCPAGE> DOCPAGE { get; set; }
        public virtual DbSet<SERVICE_PROPERTIES> SERVICE_PROPERTIES { get; set; }
        public virtual DbSet<PROPERTIES> PROPERTIES { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseLazyLoadingProxies().UseSqlite(this.connectionString);
        }
    }
}
