/*
 * Builds Entity Framework Core queries and writes for one entity type over a single injected
 * context. Each read starts from the context's set for EntityType and adds, in order, no-tracking,
 * the caller's include callback, an IsDeleted filter when the type implements ISoftDeletable, the
 * caller's filter, sorting and paging. It then runs the query, and the generic overloads cast or
 * AutoMap each result. Create, update, soft delete and delete begin their own transaction only
 * when the context has none, save after each item, and commit or roll back just that owned
 * transaction. TransactionAsync always begins a new transaction and hands the same context to the
 * caller's action. Private reflection helpers detect the entity interfaces and read or write
 * properties by name.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Storage;
using RalraTra.Common.Paging;
using RalraTra.EntityFramework.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using RalraTra.Primitives.Types;
using RalraTra.Primitives.Types.Interfaces;
using RalraTra.Primitives.Types.Models;
using RalraTra.EntityFramework.Repository.V2.Interfaces;

namespace RalraTra.EntityFramework.Repository.V2.Implementation
{
    /// <summary>
    /// Base implementation of an asynchronous repository
    /// </summary>
    public abstract class RepositoryAsync<EntityType, DbContextType> : IRepositoryAsync<EntityType, DbContextType>
        where EntityType : class
        where DbContextType : DbContext
    {
        /// <summary>
        /// DB Context
        /// </summary>
        private readonly DbContextType _db;

        /// <summary>
        /// Mapper
        /// </summary>
        private readonly IMapper _mapper;

        /// <summary>
        ///  ctor
        /// </summary>
        public RepositoryAsync(DbContextType db, IMapper mapper)
        {
            // Every method works on this one context, so its change tracker and its current
            // transaction are shared by all calls made through the instance.
            _db = db;
            _mapper = mapper;
        }

        #region READ
        /// <summary>
        /// Gets a generic set of items from the repository
        /// </summary>
        public virtual async Task<List<object>> GetAsync(
            Func<IQueryable<EntityType>,
            IIncludableQueryable<EntityType, object>> include = null,
            Expression<Func<EntityType, bool>> where = null,
            Func<EntityType, object> select = null,
            Expression<Func<EntityType, object>> orderBy = null,
            OrderDirection orderDirection = OrderDirection.Ascending,
            bool trackable = false,
            bool getSoftDeleted = false)
        {
            // Builds the query in a fixed order (tracking scope, includes, filters, sorting,
            // projection), so an include callback always sees the unfiltered set.
            try
            {
                // get queryable
                IQueryable<EntityType> queryable = _db.Set<EntityType>().AsQueryable();

                // apply required tracking scope
                if (!trackable) queryable = queryable.AsNoTracking();

                // apply required include paths
                if (include is not null) queryable = include(queryable);

                // apply requred where clause
                if (ImplementsSoftDeletable())
                {
                    // For soft-deletable types the IsDeleted filter is always applied.
                    // getSoftDeleted picks one side: false returns only live rows and true returns
                    // only deleted rows, never both together.
                    if (where is null)
                    {
                        // The interface cast lets the lambda compile for any EntityType. This
                        // branch runs only after ImplementsSoftDeletable confirmed that the type
                        // implements ISoftDeletable.
                        queryable = queryable.AsQueryable().Where(x => ((ISoftDeletable)x).IsDeleted == getSoftDeleted);
                    }
                    else
                    {
                        queryable = queryable.AsQueryable().Where(x => ((ISoftDeletable)x).IsDeleted == getSoftDeleted).Where(where);
                    }
                }
                else
                {
                    // Types that are not soft-deletable ignore getSoftDeleted completely; only the
                    // caller's filter, if any, is applied.
                    if (where is not null) queryable = queryable.AsQueryable().Where(where);
                }
                  
                // apply required sorting
                if (orderBy is not null)
                {
                    // The two checks are independent, so an OrderDirection value other than
                    // Ascending or Descending leaves the query unsorted.
                    if (orderDirection == OrderDirection.Ascending)
                        queryable = queryable.AsQueryable().OrderBy(orderBy);

                    if (orderDirection == OrderDirection.Descending)
                        queryable = queryable.AsQueryable().OrderByDescending(orderBy);
                }

                // apply required object selection and converstion
                var itemsQuery = select is not null ? queryable.Select(select) : queryable;
                // select is a Func rather than an Expression, so Select binds to LINQ to Objects.
                // The filtered and sorted entities are fetched first and the projection runs in
                // memory. ToList runs synchronously, and Task.FromResult only wraps the finished
                // list.
                var itemsList = await Task.FromResult(itemsQuery.ToList());

                // The list holds entities when no select is given, otherwise whatever objects
                // select produced.
                return itemsList;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets a generic set of items from the repository
        /// </summary>
        public virtual async Task<List<TResult>> GetAsync<TResult>(
            Func<IQueryable<EntityType>,
            IIncludableQueryable<EntityType, object>> include = null,
            Expression<Func<EntityType, bool>> where = null,
            Func<EntityType, object> select = null,
            Expression<Func<EntityType, object>> orderBy = null,
            OrderDirection orderDirection = OrderDirection.Ascending,
            bool trackable = false,
            bool getSoftDeleted = false)
        {
            try
            {
                // Forwards every argument unchanged to the object-returning overload, so
                // filtering, soft-delete handling and sorting behave exactly as there.
                var projectedRes = await this.GetAsync(include, where, select, orderBy, orderDirection, trackable, getSoftDeleted);
                var results = new List<TResult>();
                // An empty source yields an empty list, never null.
                if (projectedRes is not null && projectedRes?.Count > 0)
                {
                    foreach (var item in projectedRes)
                    {
                        // Items that already are TResult, such as entities when TResult is
                        // EntityType, are cast directly. Any other item goes through AutoMapper,
                        // which needs a map from the item's runtime type to TResult.
                        results.Add(item is TResult result ? result : _mapper.Map<TResult>(item));
                    }
                }
                return results;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets a paginated set of items from the repository
        /// </summary>
        public virtual async Task<PagedResult<object>> PagedAsync(
            Func<IQueryable<EntityType>,
            IIncludableQueryable<EntityType, object>> include = null,
            Expression<Func<EntityType, bool>> where = null,
            Func<EntityType, object> select = null,
            PagingOptions pagingOptions = null,
            Expression<Func<EntityType, object>> orderBy = null,
            OrderDirection orderDirection = OrderDirection.Ascending,
            bool trackable = false,
            bool getSoftDeleted = false)
        {
            try
            {
                // creates IQueryable
                IQueryable<EntityType> queryable = _db.Set<EntityType>();
                // The total is taken before sorting and paging are added, so it counts matching
                // rows across all pages, not just the returned page.
                int totalItemsCount = 0;

                // apply required tracking scope
                if (!trackable) queryable = queryable.AsNoTracking();

                // apply required include paths
                if (include is not null) queryable = include(queryable);

                // apply requred where clause
                if (ImplementsSoftDeletable())
                {
                    // apply where clause
                    if (where is null)
                    {
                        queryable = queryable.AsQueryable().Where(x => ((ISoftDeletable)x).IsDeleted == getSoftDeleted);
                        // CountAsync runs as its own database query against the same IsDeleted
                        // filter, before Skip and Take exist on the query.
                        totalItemsCount = await queryable.AsQueryable().Where(x => ((ISoftDeletable)x).IsDeleted == getSoftDeleted).CountAsync();
                    }
                    else
                    {
                        queryable = queryable.AsQueryable().Where(x => ((ISoftDeletable)x).IsDeleted == getSoftDeleted).Where(where);
                        // The count uses the same IsDeleted condition and caller filter as the
                        // item query, so TotalItemsCount matches the rows that could be paged.
                        totalItemsCount = await queryable.AsQueryable().Where(x => ((ISoftDeletable)x).IsDeleted == getSoftDeleted).Where(where).CountAsync();
                    }
                }
                else
                {
                    if (where is not null)
                    {
                        queryable = queryable.AsQueryable().Where(where);
                        // Non-soft-deletable types count only rows matching the caller's filter;
                        // getSoftDeleted has no effect here.
                        totalItemsCount = await queryable.AsQueryable().Where(where).CountAsync();
                    }
                    else
                    {
                        // With no filter at all the total is the count of the whole set.
                        totalItemsCount = await queryable.AsQueryable().CountAsync();
                    };
                }

                // apply required sorting
                if (orderBy is not null)
                {
                    if (orderDirection == OrderDirection.Ascending)
                        queryable = queryable.AsQueryable().OrderBy(orderBy);

                    if (orderDirection == OrderDirection.Descending)
                        queryable = queryable.AsQueryable().OrderByDescending(orderBy);
                }

                // apply required paging
                if (pagingOptions is not null)
                {
                    // Example: Offset 20 and Limit 10 skip 20 rows and take 10, returning rows 21
                    // to 30. A null Offset becomes 0 and a null Limit becomes int.MaxValue, which
                    // returns every remaining row. Without orderBy, paging runs on an unordered
                    // query, so page contents depend on the database's row order.
                    queryable = queryable.AsQueryable()
                        .Skip(pagingOptions.Offset ?? 0)
                        .Take(pagingOptions.Limit ?? int.MaxValue);
                }

                // apply required object selection and converstion
                var itemsQuery = select is not null ? queryable.Select(select) : queryable.AsQueryable();
                // Skip and Take are already in the database query, so only the page's rows are
                // fetched. A Func select then projects them in memory, and ToList runs
                // synchronously.
                var itemsList = itemsQuery.ToList();
                
                // Example: with 45 matching rows, Offset 40 and Limit 10 give ItemsCount 5 and
                // TotalItemsCount 45. When pagingOptions exists but Limit or Offset is null,
                // GetValueOrDefault reports 0; when pagingOptions itself is null, both stay null.
                var pageInfo = new PagedResult<object>
                {
                    Items = itemsList,
                    Limit = pagingOptions?.Limit.GetValueOrDefault(),
                    Offset = pagingOptions?.Offset.GetValueOrDefault(),
                    ItemsCount = itemsList.Count,
                    TotalItemsCount = totalItemsCount,
                };

                // return paginated items
                return pageInfo;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets a paginated set of items from the repository
        /// </summary>
        public virtual async Task<PagedResult<TResult>> PagedAsync<TResult>(
            Func<IQueryable<EntityType>,
            IIncludableQueryable<EntityType, object>> include = null,
            Expression<Func<EntityType, bool>> where = null,
            Func<EntityType, object> select = null,
            PagingOptions pagingOptions = null,
            Expression<Func<EntityType, object>> orderBy = null,
            OrderDirection orderDirection = OrderDirection.Ascending,
            bool trackable = false,
            bool getSoftDeleted = false)
        {
            try
            {
                // Forwards every argument to the object-returning overload, so the count, paging
                // and projection all happen there.
                var projectedRes = await PagedAsync(include, where, select, pagingOptions, orderBy, orderDirection, trackable, getSoftDeleted);
                // Items is a deferred Select, so casting or mapping happens each time the sequence
                // is enumerated, not here. Unlike the object overload, Limit and Offset are copied
                // as nullable values, so a missing Limit stays null instead of becoming 0.
                // ItemsCount counts the unmapped list.
                return new PagedResult<TResult>
                {
                    Items = projectedRes.Items?.Select(item => item is TResult result ? result : _mapper.Map<TResult>(item)),
                    Limit = pagingOptions is not null ? pagingOptions.Limit : null,
                    Offset = pagingOptions is not null ? pagingOptions.Offset : null,
                    ItemsCount = projectedRes.Items?.Count(),
                    TotalItemsCount = projectedRes.TotalItemsCount,
                };
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Gets a single or null item from the repository filtered and optionally included
        /// </summary>
        public virtual async Task<EntityType> GetSingleOrDefaultAsync(
            Expression<Func<EntityType, bool>> where = null,
            Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>> include = null,
            bool trackable = false
            )
        {
            // Always excludes soft-deleted rows, since there is no getSoftDeleted parameter. The
            // query ends in FirstOrDefaultAsync, so several matches return the first one instead
            // of throwing. No ordering is applied, so which row comes first is left to the
            // database.
            try
            {
                //  get queryable
                var queryable = _db.Set<EntityType>().AsQueryable();

                // apply scope
                if (!trackable) queryable = queryable.AsNoTracking();

                // apply an including
                if (include is not null) queryable = include(queryable);

                // apply the required filters
                if (ImplementsSoftDeletable())
                {
                    // A null filter on a soft-deletable type returns the first live row of the
                    // set.
                    if (where is null)
                        queryable = queryable.AsQueryable()
                            .Where(x => ((ISoftDeletable)x).IsDeleted == false);
                    else
                        queryable = queryable.AsQueryable()
                            .Where(x => ((ISoftDeletable)x).IsDeleted == false).Where(where);
                }
                else
                {
                    // Non-soft-deletable types with no filter return the first row of the whole
                    // set, or null when the set is empty.
                    if (where is not null)
                        queryable = queryable.AsQueryable()
                            .Where(where);
                }

                //  return single or default object
                return await queryable.AsQueryable().FirstOrDefaultAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets a single or null item from the repository filtered and optionally included
        /// </summary>
        public virtual async Task<EntityType> GetFirstOrDefaultAsync(
            Expression<Func<EntityType, bool>> where = null,
            Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>> include = null,
            bool trackable = false
            )
        {
            // Same pipeline as GetSingleOrDefaultAsync: tracking, includes, live rows only for
            // soft-deletable types, the caller's filter, then the first unordered match or null.
            try
            {
                //  get queryable
                var queryable = _db.Set<EntityType>().AsQueryable();

                // apply scope
                if (!trackable) queryable = queryable.AsNoTracking();

                // apply an including
                if (include is not null) queryable = include(queryable);

                // apply the required filters
                if (ImplementsSoftDeletable())
                {
                    // Soft-deleted rows are excluded whether or not a filter is given.
                    if (where is null)
                    {
                        queryable = queryable.AsQueryable()
                            .Where(x => ((ISoftDeletable)x).IsDeleted == false);
                    }
                    else
                    {
                        queryable = queryable.AsQueryable()
                            .Where(x => ((ISoftDeletable)x).IsDeleted == false).Where(where);
                    }
                }
                else
                {
                    // Without ISoftDeletable the caller's filter is the only condition; a null
                    // filter returns the first row of the set.
                    if (where is not null)
                        queryable = queryable.AsQueryable()
                            .Where(where);
                }

                //  return single or default object
                return await queryable.AsQueryable().FirstOrDefaultAsync()!;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region CREATE
        /// <summary>
        /// Add a new entity to the repository
        /// </summary>
        public virtual async Task CreateAsync(params EntityType[] items)
        {
            try
            {
                // A transaction is begun only when the context has none. Inside TransactionAsync
                // the call therefore joins the outer transaction and leaves commit and rollback to
                // its owner. When no transaction was begun here, the variable is null and the
                // using disposes nothing.
                using var transaction = _db.Database.CurrentTransaction is null ? await _db.Database.BeginTransactionAsync() : null;

                try
                {
                    foreach (var item in items)
                    {
                        // Setting State on the entry marks only this entity as Added; entities
                        // reachable through its navigations are not changed by this line.
                        _db.Entry(item).State = EntityState.Added;
                        // Saving after each item sends one round trip per entity. If the third
                        // item fails, the first two are already written and are undone only by the
                        // rollback below or by the outer transaction's owner.
                        await _db.SaveChangesAsync();
                    }
                    
                    // Only an owned transaction is committed here; under an outer transaction the
                    // saved rows stay pending until that transaction ends.
                    if (transaction != null) await transaction.CommitAsync();
                }
                catch (Exception)
                {
                    // Rolls back only an owned transaction, then rethrows the original exception
                    // to the caller.
                    if (transaction != null) await transaction.RollbackAsync();
                    throw;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region UPDATE
        /// <summary>
        /// Updates existing entities in the repository
        /// </summary>
        public virtual async Task UpdateAsync(params EntityType[] items)
        {
            try
            {
                // Same ownership rule as CreateAsync: begin only when no transaction is current,
                // otherwise join the outer one.
                using var transaction = _db.Database.CurrentTransaction is null ? await _db.Database.BeginTransactionAsync() : null;

                try
                {
                    foreach (var item in items)
                    {
                        // The Id is read by reflection and formatted into a string, so int, long,
                        // double, char and string keys are passed the same way. A null Id becomes
                        // an empty string through interpolation.
                        if (ImplementsEntity(item))
                            _db.DetachLocalObject(item, $"{GetPropertyValueIfExists(item, nameof(IEntity<string>.Id))}");

                        // Setting State to Modified marks every property as modified, so all
                        // columns are written from the item's values, including ones the caller
                        // left at their defaults.
                        _db.Entry(item).State = EntityState.Modified;

                        // Each update is saved on its own; a failure stops the loop and later
                        // items are not attempted.
                        await _db.SaveChangesAsync();
                    }

                    // Commits only a transaction begun by this method.
                    if (transaction != null) await transaction.CommitAsync();
                }
                catch (Exception)
                {
                    // Rolls back only an owned transaction before rethrowing.
                    if (transaction != null) await transaction.RollbackAsync();
                    throw;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region TRANSACTION
        /// <summary>
        /// Unlike the other write methods, this always begins a new transaction. Calling it while
        /// the context already has one makes BeginTransactionAsync throw. Repository calls inside
        /// the action share this context, see it as the current transaction and so leave commit to
        /// this method. A null action commits an empty transaction.
        /// </summary>
        public virtual async Task TransactionAsync(Func<DbContextType, Task> action = null)
        {
            using (var transaction = await _db.Database.BeginTransactionAsync())
            {
                try
                {
                    // The action receives this repository's own context, so its writes belong to
                    // this transaction.
                    if (action != null) await action(_db);
                    await transaction.CommitAsync();
                    // ClearChanges is called only after a successful commit; on failure the
                    // rollback runs and it is skipped.
                    _db.ClearChanges();
                }
                catch (Exception)
                {
                    // Rolls back everything the action saved, then rethrows.
                    await transaction.RollbackAsync();
                    throw;
                }
            }
        }

        #endregion

        #region SOFT-DELETE
        /// <summary>
        /// Marks an entity as not active/available in the repository
        /// </summary>
        public virtual async Task SoftDeleteAsync(
            string? id = null,
            Expression<Func<EntityType, bool>>? where = null,
            params EntityType[] items)
        {
            // The transaction is begun outside the try, so a failure to begin it propagates
            // directly without a rollback attempt.
            using var transaction = _db.Database.CurrentTransaction is null ? await _db.Database.BeginTransactionAsync() : null;

            try
            {
                // The set is used with tracking, so entities loaded through it below are tracked
                // by the context.
                var query = _db.Set<EntityType>();

                // Modes in order of precedence: a non-empty items array wins over id and where,
                // then id wins over where. When none is given nothing is changed, but an owned
                // transaction is still committed.
                if (items is not null && items.Length > 0)
                {
                    // marks the items as delete in the context
                    foreach (var item in items)
                    {
                        // set IsDeleted Field to true
                        if (item is ISoftDeletable)
                            SetPropertyValueIfExists(item, nameof(ISoftDeletable.IsDeleted), true);
                        // set state to modified
                        _db.Entry(item).State = EntityState.Modified;
                        // An item that does not implement ISoftDeletable is still marked Modified
                        // and saved, so its columns are rewritten with no flag changed.
                        await _db.SaveChangesAsync();
                    }
                }
                else if (!string.IsNullOrEmpty(id) || where is not null)
                {
                    // A non-empty id becomes a filter on the non-generic IEntity Id compared as a
                    // string; otherwise the caller's filter is used.
                    Expression<Func<EntityType, bool>>? whereExpression = !string.IsNullOrEmpty(id)
                        ? x => ((IEntity)x).Id == id
                        : where ?? (x => true);

                    if (whereExpression is not null)
                    {
                        // marks the items as delete in the context
                        var itemsToDelete = await query.Where(whereExpression).ToListAsync();
                        // Matching rows are loaded and tracked, then each is flagged and saved on
                        // its own. Rows that are already soft-deleted also match and are saved
                        // again.
                        foreach (var item in itemsToDelete)
                        {
                            if (item is ISoftDeletable)
                                SetPropertyValueIfExists(item, nameof(ISoftDeletable.IsDeleted), true);

                            _db.Entry(item).State = EntityState.Modified;
                                // One save per row: a filter matching 50 rows makes 50 round trips
                                // inside the one transaction.
                                await _db.SaveChangesAsync();
                        }
                    }
                }
                // Commits an owned transaction even when no row matched.
                if (transaction != null) await transaction.CommitAsync();
            }
            catch (Exception)
            {
                // Rolls back only an owned transaction, then rethrows.
                if (transaction != null) await transaction.RollbackAsync();
                throw;
            }
        }

        /// <summary>
        /// Marks an entity as not active/available in the repository
        /// </summary>
        public virtual async Task SoftDeleteAsync(string itemId)
            => await SoftDeleteAsync(id: itemId);

        /// <summary>
        /// Marks entities as not active/available in the repository
        /// </summary>
        public virtual async Task SoftDeleteAsync(params EntityType[] itemsToDelete)
            => await SoftDeleteAsync(items: itemsToDelete);

        /// <summary>
        /// Marks entities as not active/available in the repository
        /// </summary>
        public virtual async Task SoftDeleteAsync(
            Expression<Func<EntityType, bool>> deleteCondition)
            => await SoftDeleteAsync(where: deleteCondition);
        #endregion

        #region DELETE
        /// <summary>
        /// Removes an entity from the repository
        /// </summary>
        public virtual async Task DeleteAsync(
            string? id = null,
            Expression<Func<EntityType, bool>>? where = null,
            params EntityType[] items)
        {
            // Same structure as soft delete, but entities are removed by setting their state to
            // Deleted.
            try
            {
                // The set is used with tracking, so rows loaded by the filter below are tracked by
                // the context.
                var query = _db.Set<EntityType>();

                // Begins a transaction only when none is current, so calls inside TransactionAsync
                // join the outer one.
                using var transaction = _db.Database.CurrentTransaction is null ? await _db.Database.BeginTransactionAsync() : null;

                try
                {
                    // A non-empty items array takes precedence; id and where are then ignored.
                    if (items is not null && items.Length > 0)
                    {
                        // marks the items as delete in the context
                        foreach (var item in items)
                        {
                            // The key is read by reflection and passed as a string, with a null Id
                            // formatted as an empty string.
                            if (ImplementsEntity(item))
                                _db.DetachLocalObject(item, $"{GetPropertyValueIfExists(item, nameof(IEntity<string>.Id))}");

                            // Marks only this entity as Deleted; the save below issues its delete.
                            _db.Entry(item).State = EntityState.Deleted;

                            // Each delete is saved on its own, so a failure leaves earlier deletes
                            // to the rollback or to the outer transaction's owner.
                            await _db.SaveChangesAsync();
                        }
                    }
                    else if (!string.IsNullOrEmpty(id) || where is not null)
                    {
                        // A non-empty id wins over the caller's filter, in the same order as in
                        // soft delete.
                        Expression<Func<EntityType, bool>>? whereExpression = null;
                        if (!string.IsNullOrEmpty(id))
                            whereExpression = x => ((IEntity)x).Id == id;
                        else if (where is not null)
                            whereExpression = where;

                        // When the call passes only id or where, the params array is empty, not
                        // null, so this branch still runs.
                        if (whereExpression is not null && items is not null)
                        {
                            // marks the items as delete in the context
                            var itemsToDelete = await query.Where(whereExpression).ToListAsync();
                            // Every matching row is loaded and tracked before any is deleted; each
                            // one is then detached by key, marked Deleted and saved separately.
                            foreach (var item in itemsToDelete)
                            {
                                if (ImplementsEntity(item))
                                    _db.DetachLocalObject(item, $"{GetPropertyValueIfExists(item, nameof(IEntity<string>.Id))}");

                                _db.Entry(item).State = EntityState.Deleted;

                                await _db.SaveChangesAsync();
                            }
                        }
                    }
                    // Commits an owned transaction even when nothing matched.
                    if (transaction != null) await transaction.CommitAsync();
                }
                catch (Exception)
                {
                    // Rolls back only an owned transaction, then rethrows the original exception.
                    if (transaction != null) await transaction.RollbackAsync();
                    throw;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Removes an entity from the repository
        /// </summary>
        public virtual async Task DeleteAsync(string itemId)
            => await DeleteAsync(id: itemId);

        /// <summary>
        /// Removes entities from the repository
        /// </summary>
        public virtual async Task DeleteAsync(params EntityType[] itemsToDelete)
            => await DeleteAsync(items: itemsToDelete);

        /// <summary>
        /// Removes entities from the repository
        /// </summary>
        public virtual async Task DeleteAsync(
            Expression<Func<EntityType, bool>> deleteCondition)
            => await DeleteAsync(where: deleteCondition);
        #endregion

        #region OTHERS
        /// <summary>
        /// Gets a queryable object representing the <see cref="EntityType"/> collection
        /// </summary>
        public virtual IQueryable<EntityType> GetQueryable(
            Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>> include = null,
            bool trackable = false)
        {
            // Returns an unexecuted query with only the tracking scope and includes applied. No
            // soft-delete filter is added, so deleted rows are included unless the caller filters
            // them.
            try
            {
                //  get queryable
                IQueryable<EntityType> queryable = _db.Set<EntityType>().AsQueryable();

                // apply scope
                if (!trackable) queryable = queryable.AsNoTracking();

                // apply an including
                if (include is not null) queryable = include(queryable);

                // Nothing runs against the database until the caller enumerates or executes the
                // returned query.
                return queryable;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets a single element of a collection
        /// </summary>
        public virtual async Task<EntityType> GetByIdAsync(string? id)
        {
            // No AsNoTracking is applied here, so a found entity is tracked by the context.
            try
            {
                //  get queryable
                var queryable = _db.Set<EntityType>().AsQueryable();
                // Stays null when the type implements neither entity interface, which makes the
                // method return null without querying.
                Expression<Func<EntityType, bool>>? whereExpression = default!;

                // creates filter
                if (ImplementsSoftDeletable() && ImplementsEntity())
                {
                    whereExpression = x => ((IEntity)x).Id == id && ((ISoftDeletable)x).IsDeleted == false;
                }
                else if (ImplementsEntity())
                {
                    whereExpression = x => ((IEntity)x).Id == id;
                }

                // apply the required filter
                EntityType itemEntity = default!;
                // Skips the database entirely when no filter could be built.
                if (whereExpression is not null)
                {
                    // Takes the first match, so a duplicate Id returns one row rather than
                    // throwing.
                    itemEntity = await queryable.AsQueryable().FirstOrDefaultAsync(whereExpression);
                }

                //  return single or default object
                return itemEntity;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the total number of elements in the repository
        /// </summary>
        public virtual async Task<long> GetCountAsync(
            Expression<Func<EntityType, bool>> where = null)
        {
            // No tracking is needed because only a count is returned.
            try
            {
                //  get queryable
                var queryable = _db.Set<EntityType>().AsNoTracking().AsQueryable();

                // apply filter
                if (ImplementsSoftDeletable()) queryable = queryable.Where(x => ((ISoftDeletable)x).IsDeleted == false);
                // The caller's filter is ANDed with the IsDeleted filter, so soft-deleted rows
                // never count. The int from CountAsync is widened to long.
                if (where is not null) queryable = queryable.Where(where);

                // return count
                return await queryable.CountAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region PRIVATE-SET
        /// <summary>
        /// Determines whether the generic class implements the interface ISoftDeletable
        /// </summary>
        private bool ImplementsSoftDeletable()
            => typeof(ISoftDeletable).IsAssignableFrom(typeof(EntityType));

        /// <summary>
        /// Determines whether the generic class implements the interface IEntity
        /// </summary>
        private bool ImplementsEntity()
            => typeof(IEntity).IsAssignableFrom(typeof(EntityType))
            || typeof(IEntity<int>).IsAssignableFrom(typeof(EntityType))
            || typeof(IEntity<long>).IsAssignableFrom(typeof(EntityType))
            || typeof(IEntity<double>).IsAssignableFrom(typeof(EntityType))
            || typeof(IEntity<char>).IsAssignableFrom(typeof(EntityType))
            || typeof(IEntity<string>).IsAssignableFrom(typeof(EntityType));

        /// <summary>
        /// Determines whether the generic object item implements the interface IEntity
        /// </summary>
        private bool ImplementsEntity(EntityType item)
            => item is IEntity
            || item is IEntity<int>
            || item is IEntity<long>
            || item is IEntity<double>
            || item is IEntity<char>
            || item is IEntity<string>;

        /// <summary>
        /// Sets the value of a generic object property
        /// </summary>
        private void SetPropertyValueIfExists<T>(T m, string propertyName, object value)
        {
            // The lookup uses the compile-time type T, which is EntityType at every call, and
            // finds public instance properties only. When no property has that name, nothing is
            // set.
            if (typeof(T).GetProperty(propertyName) != null)
            {
                // Writes the value by reflection; the value must be assignable to the property's
                // type.
                typeof(T).GetProperty(propertyName)?.SetValue(m, value);
            }
        }

        /// <summary>
        /// Gets the value of a generic object property
        /// </summary>
        private object GetPropertyValueIfExists<T>(T m, string propertyName)
        {
            // Returns null when no public instance property has that name; callers then pass an
            // empty key string.
            return typeof(T).GetProperty(propertyName)?.GetValue(m);
        }
        #endregion
    }
}
