using Microsoft.EntityFrameworkCore;
using RalraTra.Primitives.Types.Interfaces;
using System;
using System.Linq;


namespace RalraTra.EntityFramework.Extensions;

/// <summary>
/// Entity framework context extensions.
/// </summary>
public static class DbContextExtensions
{
    /// <summary>
    /// Detach enrty from local context.
    /// </summary>
    /// <typeparam name="T">Entity item type.</typeparam>
    /// <param name="context">DB Context.</param>
    /// <param name="t">Entity item.</param>
    /// <param name="entryId">Entity key value.</param>
    public static void DetachLocal<T>(this DbContext context, T t, string entryId)
        where T : class, IEntity
    {
        // Searches only entities already tracked in memory, so no database query is issued.
        var localEntry = context.Set<T>()
                                .Local
                                .FirstOrDefault(entry =>
                                    entry.Id.Equals(entryId));

        if (localEntry != null)
        {
            // Detaching lets another instance with the same key be attached later without a
            // tracking conflict.
            context.Entry(localEntry).State = EntityState.Detached;
        }
    }

    /// <summary>
    /// Detach enrty from local context.
    /// </summary>
    /// <typeparam name="T">Entity item type.</typeparam>
    /// <param name="context">DB Context.</param>
    /// <param name="t">Entity item.</param>
    /// <param name="entryId">Entity key value.</param>
    public static void DetachLocalObject<T>(this DbContext context, T t, string entryId)
        where T : class
    {
        Func<T, bool>? condition = null;
        // The check runs on the instance, so a null t leaves condition null and nothing is
        // detached.
        if (ImplementsEntity(t))
        {
            condition = x => ((IEntity)x).Id.Equals(entryId);
        }

        if (condition != null)
        {
            var localEntry = context.Set<T>()
                                .Local
                                .FirstOrDefault(condition);

            if (localEntry != null)
            {
                context.Entry(localEntry).State = EntityState.Detached;
            }
        }
    }

    /// <summary>
    /// Clear tracked changes.
    /// </summary>
    /// <param name="ctx">Database context.</param>
    public static void ClearChanges(this DbContext ctx)
    {
        // ToList snapshots the entries first, because detaching while enumerating Entries() would
        // change the tracker mid-enumeration. Unchanged entries stay tracked.
        var entries = ctx.ChangeTracker.Entries()
            .Where(e => e.State == EntityState.Modified || e.State == EntityState.Added || e.State == EntityState.Deleted)
            .ToList();
        foreach (var entry in entries)
        {
            // Detaching drops pending inserts, updates and deletes from the next save, but edited
            // objects keep their in-memory values.
            entry.State = EntityState.Detached;
        }
    }

    #region - Helper methods -

    /// <summary>
    /// Ensures provided type implements IEntity interface.
    /// </summary>
    /// <typeparam name="T">Entity item type.</typeparam>
    /// <param name="item">Entity item.</param>
    /// <returns>True if item implements IEntity or false if not.</returns>
    private static bool ImplementsEntity<T>(T item)
    {
        // Returns false for null, since every pattern test fails on null.
        return item is IEntity ||
            item is IEntity<int> ||
            item is IEntity<long> ||
            item is IEntity<double> ||
            item is IEntity<decimal> ||
            item is IEntity<short> ||
            item is IEntity<char> ||
            item is IEntity<Guid> ||
            item is IEntity<string>;
    }
    #endregion
}
