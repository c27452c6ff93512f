/*
 * Holds the current StateContext model for EF Core's migration tooling, which compares the live
 * model against it when the next migration is scaffolded. It matches the target model of Init.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SQLite;

namespace SQLite.Migrations.State
{
    [DbContext(typeof(StateContext))]
    class StateContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.0.2-rtm-10011");

            modelBuilder.Entity("Models.StateStorage", b =>
                {
                    // key stays the primary key and value stays required, mirroring the
                    // StateStorage columns.
                    b.Property<string>("key")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("value")
                        .IsRequired();

                    b.HasKey("key");

                    b.ToTable("StateStorage");
                });
        }
    }
}
