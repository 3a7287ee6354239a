/*
 * Tests ClearChanges on the seeded database: a pending edit, a removal and an addition are all
 * detached, leaving only untouched entries.
 */
using Microsoft.EntityFrameworkCore;
using RalraTra.EntityFramework.Extensions;

namespace RalraTra.EntityFramework.Tests;

/// <summary>
/// DbContextExtensions; DetachLocal and DetachLocalObject are tested through the repositories' updates.
/// </summary>
public class DbContextExtensionsTests : DatabaseTest
{
    [Fact]
    public void ClearChanges_detaches_added_modified_and_deleted_entries_only()
    {
        var items = Db.Items.OrderBy(x => x.Id).ToList();
        items[0].Name = "changed";
        Db.Items.Remove(items[1]);
        Db.Items.Add(NewItem("d"));

        Db.ClearChanges();

        // Item c alone stays tracked and unchanged, and a save writing zero rows shows that none
        // of the three changes survived.
        Assert.Equal(EntityState.Unchanged, Assert.Single(Db.ChangeTracker.Entries()).State);
        Assert.Equal(0, Db.SaveChanges());
    }
}
