/*
 * Entity Framework database-first context that opens the connection string named
 * ERespondentNModelContainer in the application config and exposes one DbSet per mapped table. The
 * model comes from the metadata in that connection string, not from code, so OnModelCreating must
 * never run.
 */
namespace ERespondentN.Data
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public class ERespondentNModelContainer : DbContext
    {
        /// <summary>
        /// The "name=" form makes EF look up only the config entry with this name, so that entry
        /// must exist.
        /// </summary>
        public ERespondentNModelContainer()
            : base("name=ERespondentNModelContainer")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // EF calls this only when it would build the model by Code First conventions, which
            // happens when the connection string lacks model metadata.
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<DirEnt> DirEnt { get; set; }
        public virtual DbSet<DirProduct> DirProduct { get; set; }
        public virtual DbSet<DirUnit> DirUnit { get; set; }
        public virtual DbSet<Report> Report { get; set; }
        public virtual DbSet<ReportVersion> ReportVersion { get; set; }
        public virtual DbSet<Ticket> Ticket { get; set; }
        public virtual DbSet<Sections> Sections { get; set; }
        public virtual DbSet<DatabaseInfo> DatabaseInfo { get; set; }
    }
}
