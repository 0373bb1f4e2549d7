/*
 * Checks, against real databases, the conventions the context base classes bring: default string
 * and enum column lengths, enums stored as names, a generated Serial that saves ignore, a
 * row-version concurrency check, no-tracking queries, configurations picked up from the test
 * assembly, snake-case naming and migrations. The hook tests show that TunedShop and PlainShop, by
 * overriding, change those defaults.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter.Tests;

public class ConventionTests
{
    [Fact]
    public void XDbContext_applies_its_conventions_in_the_model_and_the_database()
    {
        using var db = TestDb.Fresh<Shop>();
        var item = db.Model.FindEntityType(typeof(Item))!;
        Assert.Equal(256, item.FindProperty(nameof(Item.Name))!.GetMaxLength());
        Assert.Equal(10, item.FindProperty(nameof(Item.Code))!.GetMaxLength());
        Assert.Equal(128, item.FindProperty(nameof(Item.Size))!.GetMaxLength());

        var a = new Item { Name = "a", Size = Size.Large };
        var tag = new Tag { Label = "t" };
        db.AddRange(a, tag);
        db.SaveChanges();
        Assert.NotEqual(0, a.Serial);
        Assert.NotEqual(0, tag.Serial);
        // The enum is stored as its name, and SqlQuery of a scalar needs the result column to be
        // called Value.
        Assert.Equal("Large", db.Database.SqlQuery<string>($"SELECT \"Size\" AS \"Value\" FROM \"Items\"").Single());

        int serial = a.Serial;
        // Serial's after-save behaviour is Ignore, so this new value is not written: the second
        // context still reads the old serial beside the new name.
        a.Serial = serial + 100;
        a.Name = "b";
        db.SaveChanges();
        using var other = TestDb.Open<Shop>();
        var stale = other.Items.Single();
        // The read left nothing tracked, so queries on this context run without tracking.
        Assert.Empty(other.ChangeTracker.Entries());
        Assert.Equal(("b", serial), (stale.Name, stale.Serial));

        a.Name = "c";
        db.SaveChanges();
        // stale still carries the row version from before "c" was saved, so updating it fails the
        // concurrency check.
        stale.Name = "d";
        other.Update(stale);
        Assert.Throws<DbUpdateConcurrencyException>(() => other.SaveChanges());
    }

    [Fact]
    public void Overriding_the_convention_hooks_changes_the_model()
    {
        using var tuned = TestDb.Open<TunedShop>();
        var item = tuned.Model.FindEntityType(typeof(Item))!;
        Assert.Equal(100, item.FindProperty(nameof(Item.Name))!.GetMaxLength());
        Assert.Equal(20, item.FindProperty(nameof(Item.Size))!.GetMaxLength());
        Assert.Equal(QueryTrackingBehavior.TrackAll, tuned.ChangeTracker.QueryTrackingBehavior);

        using var plain = TestDb.Open<PlainShop>();
        item = plain.Model.FindEntityType(typeof(Item))!;
        // PlainShop keeps none of these defaults: Serial is not generated and Size has no
        // converter.
        Assert.Equal(ValueGenerated.Never, item.FindProperty(nameof(Item.Serial))!.ValueGenerated);
        Assert.Null(item.FindProperty(nameof(Item.Size))!.GetValueConverter());
    }

    [Fact]
    public void Both_base_contexts_apply_the_configurations_of_the_derived_contexts_assembly()
    {
        Microsoft.EntityFrameworkCore.DbContext[] contexts = [TestDb.Open<Shop>(), TestDb.Open<Store>()];
        foreach (var db in contexts)
        {
            // The length of 50 on Shelf.Note comes from configuration in the test assembly, and
            // both base contexts pick it up.
            using (db)
                Assert.Equal(50, db.Model.FindEntityType(typeof(Shelf))?.FindProperty(nameof(Shelf.Note))!.GetMaxLength());
        }
    }

    [Fact]
    public void Snake_case_contexts_name_tables_and_columns_in_snake_case()
    {
        Microsoft.EntityFrameworkCore.DbContext[] contexts = [TestDb.Fresh<SnakeShop>(), TestDb.Fresh<SnakeStore>()];
        foreach (var db in contexts)
        {
            // The interpolated table name becomes a parameter, and finding the column deleted_at
            // on table items shows the snake-case naming.
            using (db)
                Assert.Contains("deleted_at", db.Database.SqlQuery<string>(
                    $"SELECT column_name AS \"Value\" FROM information_schema.columns WHERE table_name = {"items"}").ToList());
        }
    }

    [Fact]
    public void The_adapter_DbContext_applies_its_conventions_and_pending_migrations()
    {
        using var db = TestDb.Open<Store>();
        db.Database.EnsureDeleted();
        // After the drop, ApplySchemaChanges builds the database from the migrations and is
        // expected to leave none pending.
        db.ApplySchemaChanges();
        Assert.Empty(db.Database.GetPendingMigrations());

        var item = db.Model.FindEntityType(typeof(Item))!;
        Assert.Equal(256, item.FindProperty(nameof(Item.Name))!.GetMaxLength());
        Assert.Equal(10, item.FindProperty(nameof(Item.Code))!.GetMaxLength());
        Assert.True(item.FindProperty(nameof(Item.RowVersion))!.IsConcurrencyToken);
        Assert.Equal(PropertySaveBehavior.Ignore, item.FindProperty(nameof(Item.Serial))!.GetAfterSaveBehavior());

        var a = new Item { Name = "a" };
        db.Add(a);
        db.SaveChanges();
        Assert.NotEqual(0, a.Serial);
        Assert.Equal(QueryTrackingBehavior.NoTracking, db.ChangeTracker.QueryTrackingBehavior);
    }
}
