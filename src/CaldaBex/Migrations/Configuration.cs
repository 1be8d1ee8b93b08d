/*
 * Entity Framework migrations setup for DbMainContainer, with automatic migrations turned off and
 * an empty Seed.
 */
namespace CaldaBex.Migrations {
    using CaldaBex.Data;
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    internal sealed class Configuration : DbMigrationsConfiguration<DbMainContainer> {

        public Configuration() {
            AutomaticMigrationsEnabled = false;
        }

        protected override void Seed(DbMainContainer context) {
        }
    }
}
