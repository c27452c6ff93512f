using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SQLite;

namespace SQLite.Migrations.Wallet
{
    [DbContext(typeof(WalletContext))]
    [Migration("20180429224925_Init")]
    partial class Init
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "2.0.2-rtm-10011");

            modelBuilder.Entity("Models.WalletData", b =>
                {
                    b.Property<string>("address")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("PK");

                    b.HasKey("address");

                    b.ToTable("Wallets");
                });
#pragma warning restore 612, 618
        }
    }
}
