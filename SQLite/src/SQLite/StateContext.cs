using Microsoft.EntityFrameworkCore;
using Models;

namespace SQLite
{
    /// <summary>
    /// Saved application state, kept in its own file at BrivaroStatePath.
    /// </summary>
    public class StateContext : DbContext
    {
        public DbSet<StateStorage> StateStorage { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite("Data Source=" + Framework.Constants.BrivaroStatePath);
        }
    }
}
