/*
 * Entity Framework context for the application's database, exposing one DbSet per entity type,
 * fifteen in all. The connection string is looked up by the name DbMainContainer in the
 * configuration file, and the model is expected to come from the mapping metadata it names rather
 * than from these classes, which is why OnModelCreating throws.
 */
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.ComponentModel.DataAnnotations;

namespace CaldaBex.Data {
    public class DbMainContainer : DbContext {
        private DbSet<TbFilter> _TbFilter;
        private DbSet<TbHtmlBlock> _TbHtmlBlock;
        private DbSet<TbLevel> _TbLevel;
        private DbSet<TbPage> _TbPage;
        private DbSet<TbRel> _TbRel;
        private DbSet<TbSetting> _TbSetting;
        private DbSet<TbSys> _TbSys;
        private DbSet<TbTag> _TbTag;
        private DbSet<TbUser> _TbUser;
        private DbSet<TbFav> _TbFav;
        private DbSet<TbReview> _TbReview;
        private DbSet<TbTopic> _TbTopic;
        private DbSet<TbBuyRecord> _TbBuyRecord;
        private DbSet<TbRemind> _TbRemind;
        private DbSet<TbClass> _TbClass;

        /// <summary>
        /// The name= form requires a matching connection string entry; without one, construction
        /// fails instead of falling back to a convention-based database.
        /// </summary>
        public DbMainContainer()
            : base("name=DbMainContainer") {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder) {
            // Throwing UnintentionalCodeFirstException stops Entity Framework from building a
            // model from these classes by convention; it is only reached when the context runs
            // without database-first mapping metadata.
            throw new UnintentionalCodeFirstException();
        }

        /// <summary>
        /// Each set is a virtual property with a public setter over a private field; DbContext
        /// assigns such sets when the context is created, and being virtual lets a subclass
        /// override them.
        /// </summary>
        public virtual DbSet<TbFilter> TbFilter {
            get { return _TbFilter; }
            set { _TbFilter = value; }
        }
        public virtual DbSet<TbHtmlBlock> TbHtmlBlock {
            get { return _TbHtmlBlock; }
            set { _TbHtmlBlock = value; }
        }
        public virtual DbSet<TbLevel> TbLevel {
            get { return _TbLevel; }
            set { _TbLevel = value; }
        }
        public virtual DbSet<TbPage> TbPage {
            get { return _TbPage; }
            set { _TbPage = value; }
        }
        public virtual DbSet<TbRel> TbRel {
            get { return _TbRel; }
            set { _TbRel = value; }
        }
        public virtual DbSet<TbSetting> TbSetting {
            get { return _TbSetting; }
            set { _TbSetting = value; }
        }
        public virtual DbSet<TbSys> TbSys {
            get { return _TbSys; }
            set { _TbSys = value; }
        }
        public virtual DbSet<TbTag> TbTag {
            get { return _TbTag; }
            set { _TbTag = value; }
        }
        public virtual DbSet<TbUser> TbUser {
            get { return _TbUser; }
            set { _TbUser = value; }
        }
        public virtual DbSet<TbFav> TbFav {
            get { return _TbFav; }
            set { _TbFav = value; }
        }
        public virtual DbSet<TbReview> TbReview {
            get { return _TbReview; }
            set { _TbReview = value; }
        }
        public virtual DbSet<TbTopic> TbTopic {
            get { return _TbTopic; }
            set { _TbTopic = value; }
        }
        public virtual DbSet<TbBuyRecord> TbBuyRecord {
            get { return _TbBuyRecord; }
            set { _TbBuyRecord = value; }
        }
        public virtual DbSet<TbRemind> TbRemind {
            get { return _TbRemind; }
            set { _TbRemind = value; }
        }
        public virtual DbSet<TbClass> TbClass {
            get { return _TbClass; }
            set { _TbClass = value; }
        }
    }
}
