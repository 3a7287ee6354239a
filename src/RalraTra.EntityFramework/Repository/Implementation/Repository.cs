/*
 * A generic Entity Framework Core repository for entities that carry an Id and an IsDeleted flag,
 * built on one DbContext held from construction. Read methods start from the context's set, apply
 * an optional include callback, drop soft-deleted rows (unless a flag asks for them), optionally
 * turn off tracking, and then run the query; the paged reads also count rows and apply Skip/Take.
 * Create, update, soft delete and delete call SaveChanges once per item inside a transaction. They
 * open and commit that transaction only when the context has none active; otherwise they join the
 * caller's transaction and leave the commit to the caller. Transaction and TransactionAsync always
 * open a new transaction around a caller action and then call the context's ClearChanges
 * extension.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using RalraTra.EntityFramework.Extensions;
using RalraTra.EntityFramework.Repository.V2.Interfaces;
using RalraTra.Primitives.Types.Interfaces;
using RalraTra.Common.Paging;

namespace RalraTra.EntityFramework.Repository.Implementation;

/// <summary>
/// The constraints give every method access to Id and IsDeleted. The code compares Id with a string
/// argument, so the entity's Id has to be a string. The class is abstract, so a subclass fixes the
/// concrete entity and context types.
/// </summary>
public abstract class Repository<EntityType, DbContextType> : IRepository<EntityType, DbContextType>
    where EntityType : class, IEntity, ISoftDeletable
    where DbContextType : DbContext
{
    /// <summary>
    /// Every method on this instance reads from and writes to this one context, so the repository
    /// can only be used where that context can be used. Nothing here disposes it.
    /// </summary>
    private readonly DbContextType _db;

    public Repository(DbContextType db)
    {
        _db = db;
    }

    #region  ----  READ operations  ---------- 

    /// <summary>
    /// Builds the query in a fixed order: include, soft-delete filter, caller predicate, then
    /// no-tracking. The include step comes first because the callback takes and returns the query.
    /// Because select is a Func and not an expression tree, Select binds to the in-memory LINQ
    /// overload. Full rows are read from the database and projected on the client.
    /// </summary>
    public virtual IList<EntityType> Get(
        Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>>? include = default,
        Expression<Func<EntityType, bool>>? where = default,
        Func<EntityType, EntityType>? select = default,
        bool trackable = false,
        bool getSoftDeleted = false)
    {
        try
        {
            IQueryable<EntityType> query = _db.Set<EntityType>();

            if (include != null)
            {
                // The callback receives the bare set and must return an includable query, for
                // example q => q.Include(e => e.Children). Its result replaces the query, so every
                // later filter applies on top of it.
                query = include(query);
            }

            if (where == null)
            {
                // With no predicate, getSoftDeleted alone decides whether rows flagged IsDeleted
                // are returned.
                query = getSoftDeleted ? query : query.Where(x => !x.IsDeleted);
            }
            else
            {
                // When soft-deleted rows are excluded, the IsDeleted test and the caller's
                // predicate are chained. EF Core combines them with AND in one WHERE clause, so
                // the order of the two Where calls does not change the result.
                query = getSoftDeleted ? query.Where(where).AsQueryable() : query.Where(x => !x.IsDeleted).AsQueryable().Where(where);
            }


            if (!trackable)
            {
                // Untracked results are not watched by the context. Changes made to them are saved
                // only through Update, which attaches them again as Modified.
                query = query.AsNoTracking();
            }

            return select != null ? query.Select(select).ToList() : query.ToList();
        }
        catch (Exception)
        {
            throw;
        }
    }


    /// <summary>
    /// Async counterpart of Get with the same step order. ToListAsync runs the query before the
    /// optional projection, so select always works on materialized entities.
    /// </summary>
    public virtual async Task<IList<EntityType>> GetAsync(
        Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>>? include = default,
        Expression<Func<EntityType, bool>>? where = default,
        Func<EntityType, EntityType>? select = default,
        bool trackable = false,
        bool getSoftDeleted = false)
    {
        try
        {
            IQueryable<EntityType> dbQuery = _db.Set<EntityType>();

            if (include != null)
            {
                dbQuery = include(dbQuery);
            }

            if (where == null)
            {
                dbQuery = getSoftDeleted ? dbQuery.AsQueryable() : dbQuery.Where(x => !x.IsDeleted).AsQueryable();
            }
            else
            {
                dbQuery = getSoftDeleted ? dbQuery.Where(where).AsQueryable() : dbQuery.Where(x => !x.IsDeleted).AsQueryable().Where(where).AsQueryable();
            }

            if (!trackable)
            {
                dbQuery = dbQuery.AsNoTracking();
            }


            // The projection runs after the await. With 3 matching rows and a select that returns
            // a trimmed copy, the database returns 3 full rows and the list holds 3 projected
            // objects.
            return select != null ? (await dbQuery.ToListAsync()).Select(select).ToList() : await dbQuery.ToListAsync();
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Returns one page and the total number of rows the page was cut from. The total is first
    /// taken over the whole set (soft-deleted rows excluded unless requested), then retaken on the
    /// filtered query when a predicate is given. Example: 50 live rows, a predicate matching 12,
    /// Offset 10 and Limit 5 gives TotalItemsCount 12, Items holding the last 2 matches, ItemsCount
    /// 2, Limit 5 and Offset 10.
    /// </summary>
    public PagedResult<EntityType> Paged(
        Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>>? include = default,
        Expression<Func<EntityType, bool>>? where = default,
        Func<EntityType, EntityType>? select = default,
        PagingOptions? pagingOptions = default,
        bool trackable = false,
        bool getSoftDeleted = false)
    {
        try
        {
            IQueryable<EntityType> dbQuery = _db.Set<EntityType>();
            // This count runs on the bare set before include, so includes never change the total.
            var totalCount = getSoftDeleted ? _db.Set<EntityType>().Count() : _db.Set<EntityType>().Where(x => !x.IsDeleted).Count();

            if (include != null)
            {
                dbQuery = include(dbQuery);
            }

            if (where == null)
            {
                dbQuery = getSoftDeleted ? dbQuery.AsQueryable() : dbQuery.Where(x => !x.IsDeleted).AsQueryable();
            }
            else
            {
                dbQuery = getSoftDeleted ? dbQuery.Where(where).AsQueryable() : dbQuery.Where(x => !x.IsDeleted).AsQueryable().Where(where).AsQueryable();
                // Recounts on the already filtered query, so with a predicate the total reflects
                // only matching rows.
                totalCount = dbQuery.Where(where).Count();
            }

            if (pagingOptions != null)
            {
                // A missing Offset skips 0 rows and a missing Limit takes int.MaxValue rows.
                // Options with Offset 20 and no Limit return every row after the first 20.
                dbQuery = dbQuery.Skip(pagingOptions.Offset.GetValueOrDefault()).Take(pagingOptions.Limit.GetValueOrDefault(int.MaxValue));
            }

            if (!trackable)
            {
                dbQuery = dbQuery.AsNoTracking();
            }


            // Paging happens in the database; the projection, when given, runs on the fetched page
            // in memory.
            var result = select != null ? dbQuery.ToList().Select(select).ToList() : dbQuery.ToList();


            // Limit and Offset echo the options, with 0 standing in for a missing value. A result
            // with Limit 0 therefore means no limit was set, not an empty page size. ItemsCount is
            // the size of this page; TotalItemsCount is the count from above.
            return new()
            {
                Items = result,
                Limit = pagingOptions?.Limit ?? 0,
                Offset = pagingOptions?.Offset ?? 0,
                ItemsCount = result.Count,
                TotalItemsCount = totalCount
            };
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Async counterpart of Paged. It follows the same order, counts, Skip/Take defaults and result
    /// shape, and awaits each database call in turn on the shared context.
    /// </summary>
    public async Task<PagedResult<EntityType>> PagedAsync(
       Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>>? include = default,
        Expression<Func<EntityType, bool>>? where = default,
        Func<EntityType, EntityType>? select = default,
        PagingOptions? pagingOptions = default,
        bool trackable = false,
        bool getSoftDeleted = false)
    {
        try
        {
            IQueryable<EntityType> dbQuery = _db.Set<EntityType>();
            // Awaited before the main query runs, so the count and the page are two separate round
            // trips.
            var totalCount = getSoftDeleted ? await _db.Set<EntityType>().CountAsync() : await _db.Set<EntityType>().Where(x => !x.IsDeleted).CountAsync();

            if (include != null)
            {
                dbQuery = include(dbQuery);
            }

            if (where == null)
            {
                dbQuery = getSoftDeleted ? dbQuery.AsQueryable() : dbQuery.Where(x => !x.IsDeleted).AsQueryable();
            }
            else
            {
                dbQuery = getSoftDeleted ? dbQuery.Where(where).AsQueryable() : dbQuery.Where(x => !x.IsDeleted).AsQueryable().Where(where).AsQueryable();
                // Recount on the filtered query, as in Paged.
                totalCount = await dbQuery.Where(where).CountAsync();
            }

            if (pagingOptions != null)
            {
                dbQuery = dbQuery.Skip(pagingOptions.Offset.GetValueOrDefault()).Take(pagingOptions.Limit.GetValueOrDefault(int.MaxValue));
            }

            if (!trackable)
            {
                dbQuery = dbQuery.AsNoTracking();
            }
            // Materializes the page and then applies the optional projection in memory.
            var result = select != null ? (await dbQuery.ToListAsync()).Select(select).ToList() : await dbQuery.ToListAsync();

            return new()
            {
                Items = result,
                Limit = pagingOptions?.Limit ?? 0,
                Offset = pagingOptions?.Offset ?? 0,
                ItemsCount = result.Count,
                TotalItemsCount = totalCount
            };
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Returns the first live row that matches the predicate (or any live row when no predicate is
    /// given), or null when none matches. It uses FirstOrDefault, so several matches do not throw;
    /// the first one the database returns is used. Soft-deleted rows are always excluded and there
    /// is no flag to include them.
    /// </summary>
    public virtual EntityType? GetSingleOrDefault(
        Expression<Func<EntityType, bool>>? where = default,
        Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>>? include = default,
        bool trackable = false)
    {
        try
        {
            IQueryable<EntityType> dbQuery = _db.Set<EntityType>().AsQueryable();

            if (include != null)
            {
                dbQuery = include(dbQuery);
            }

            // This filter runs after include, so it restricts only the root entities, not the
            // included navigation rows.
            dbQuery = dbQuery.Where(x => !x.IsDeleted);

            if (!trackable)
            {
                dbQuery = dbQuery.AsNoTracking();
            }

            // The predicate passed to FirstOrDefault is combined with the IsDeleted filter in the
            // same SQL query.
            return where != null ? dbQuery.FirstOrDefault(where) : dbQuery.FirstOrDefault();
        }
        catch (Exception ex)
        {
            throw ex;
        }

    }

    /// <summary>
    /// Async form of GetSingleOrDefault. The declared return type is not nullable, but
    /// FirstOrDefaultAsync yields null when no live row matches, so callers must check for null.
    /// </summary>
    public virtual async Task<EntityType> GetSingleOrDefaultAsync(
        Expression<Func<EntityType, bool>>? where = default,
        Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>>? include = default,
        bool trackable = false)
    {
        try
        {
            IQueryable<EntityType> dbQuery = _db.Set<EntityType>().AsQueryable();

            if (include != null)
            {
                dbQuery = include(dbQuery);
            }

            dbQuery = dbQuery.Where(x => !x.IsDeleted);

            if (!trackable)
            {
                dbQuery = dbQuery.AsNoTracking();
            }

            return where != null ? await dbQuery.FirstOrDefaultAsync(where) : await dbQuery.FirstOrDefaultAsync();
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Same query shape as GetSingleOrDefault: include, live rows only, optional no-tracking, then
    /// the first match or null.
    /// </summary>
    public virtual EntityType? GetFirstOrDefault(
        Expression<Func<EntityType, bool>>? where = default,
        Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>>? include = default,
        bool trackable = false)
    {
        try
        {
            IQueryable<EntityType> dbQuery = _db.Set<EntityType>();

            if (include != null)
            {
                dbQuery = include(dbQuery);
            }

            dbQuery = dbQuery.Where(x => !x.IsDeleted);

            if (!trackable)
            {
                dbQuery = dbQuery.AsNoTracking();
            }

            return where != null ? dbQuery.FirstOrDefault(where) : dbQuery.FirstOrDefault();
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Applies the predicate before the IsDeleted filter. Both are ANDed in SQL, so the rows
    /// returned are the same as with the opposite order. Returns null when nothing matches, despite
    /// the non-nullable return type.
    /// </summary>
    public virtual async Task<EntityType> GetFirstOrDefaultAsync(
        Expression<Func<EntityType, bool>>? where = default,
        Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>>? include = default,
        bool trackable = false)
    {
        try
        {
            IQueryable<EntityType> dbQuery = _db.Set<EntityType>();

            if (include != null)
            {
                dbQuery = include(dbQuery);
            }

            if (where != null)
            {
                dbQuery = dbQuery.Where(where);
            }

            dbQuery = dbQuery.Where(x => !x.IsDeleted);

            if (!trackable)
            {
                dbQuery = dbQuery.AsNoTracking();
            }

            return await dbQuery.FirstOrDefaultAsync();

        }
        catch (Exception ex)
        {
            throw ex;
        }
    }


    /// <summary>
    /// Returns a query that has not run yet, already limited to live rows and optionally untracked.
    /// The caller can add Where, OrderBy or paging. It runs only when enumerated, and must be
    /// enumerated while the shared context is still usable.
    /// </summary>
    public virtual IQueryable<EntityType> GetQueryable(
        Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>>? include = default, bool trackable = false)
    {
        try
        {
            IQueryable<EntityType> dbQuery = _db.Set<EntityType>().AsQueryable();

            if (include != null)
            {
                dbQuery = include(dbQuery);
            }

            dbQuery = dbQuery.Where(x => x.IsDeleted == false);

            if (!trackable)
            {
                dbQuery = dbQuery.AsNoTracking();
            }

            return dbQuery;
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Looks up one live row by Id without tracking. It returns null when the Id is absent or the
    /// row is soft-deleted; the null-forgiving operator only silences the nullable warning.
    /// </summary>
    public virtual EntityType GetById(string id)
    {
        try
        {
            IQueryable<EntityType> dbQuery = _db.Set<EntityType>();
            return dbQuery.Where(x => !x.IsDeleted).AsNoTracking().Where(x => x.Id == id).FirstOrDefault()!;
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Async form of GetById. It puts both conditions in one predicate, which yields the same SQL
    /// filter as chaining them.
    /// </summary>
    public virtual async Task<EntityType> GetByIdAsync(string id)
    {
        try
        {
            IQueryable<EntityType> dbQuery = _db.Set<EntityType>().AsQueryable();
            dbQuery = dbQuery.Where(x => !x.IsDeleted && x.Id == id).AsNoTracking();
            return (await dbQuery.FirstOrDefaultAsync())!;
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Counts live rows, optionally narrowed by the predicate. Count returns an int, which is
    /// widened to the long return type.
    /// </summary>
    public virtual long GetCount(Expression<Func<EntityType, bool>>? where = default)
    {
        try
        {
            IQueryable<EntityType> dbQuery = _db.Set<EntityType>().Where(x => !x.IsDeleted);

            if (where != null)
            {
                dbQuery = dbQuery.Where(where);
            }

            return dbQuery.Count();
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Async form of GetCount with the same live-row rule.
    /// </summary>
    public virtual async Task<long> GetCountAsync(Expression<Func<EntityType, bool>>? where = default)
    {
        try
        {
            IQueryable<EntityType> dbQuery = _db.Set<EntityType>().Where(x => !x.IsDeleted);

            if (where != null)
            {
                dbQuery = dbQuery.Where(where);
            }

            return await dbQuery.CountAsync();
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }
    #endregion

    #region  ----  CREATE operations  ---------- 

    /// <summary>
    /// Inserts each item with its own SaveChanges call, so rows are written in array order. When
    /// this method opened the transaction, a failure on the third item rolls back the first two.
    /// When a caller's transaction is active, commit stays null and the rollback is left to the
    /// caller. An empty array opens and commits an empty transaction.
    /// </summary>
    public virtual void Create(params EntityType[] items)
    {
        // The using declaration accepts null, so disposal only happens for a transaction this
        // method created. Disposing that transaction after a commit is harmless.
        using var commit = _db.Database.CurrentTransaction is null ? _db.Database.BeginTransaction() : null;
        try
        {
            foreach (var item in items)
            {
                // Setting the state to Added attaches the item if it is not tracked yet and queues
                // an INSERT.
                _db.Entry(item).State = EntityState.Added;
                _db.SaveChanges();
            }

            commit?.Commit();
        }
        catch (Exception ex)
        {
            // Only a transaction opened here is rolled back; a joined outer transaction is left
            // untouched.
            commit?.Rollback();
            throw ex;
        }

    }

    /// <summary>
    /// Async form of Create with the same transaction ownership and per-item saves.
    /// </summary>
    public virtual async Task CreateAsync(params EntityType[] items)
    {
        using var commit = _db.Database.CurrentTransaction is null ? await _db.Database.BeginTransactionAsync() : null;
        try
        {
            foreach (var item in items)
            {
                _db.Entry(item).State = EntityState.Added;
                await _db.SaveChangesAsync();
            }

            if (commit != null) await commit.CommitAsync();
        }
        catch (Exception ex)
        {
            if (commit != null) await commit.RollbackAsync();
            throw ex;
        }

    }
    #endregion

    #region  ----  UPDATE operations  ---------- 

    /// <summary>
    /// Writes each item as a full-row UPDATE. Setting Modified marks every property as changed, so
    /// every column is sent, including ones the caller did not touch. Each item is saved separately
    /// inside this method's transaction or the caller's.
    /// </summary>
    public virtual void Update(params EntityType[] items)
    {
        using var commit = _db.Database.CurrentTransaction is null ? _db.Database.BeginTransaction() : null;
        try
        {
            foreach (var item in items)
            {
                // Runs before the state change. In EF Core, attaching this instance as Modified
                // fails when a different instance with the same key is already tracked, so this
                // call has to come first.
                _db.DetachLocal(item, item.Id);
                _db.Entry(item).State = EntityState.Modified;
                _db.SaveChanges();
            }

            commit?.Commit();
        }
        catch (Exception ex)
        {
            commit?.Rollback();
            throw ex;
        }

    }

    /// <summary>
    /// Async form of Update with the same detach, mark and save steps for each item.
    /// </summary>
    public virtual async Task UpdateAsync(params EntityType[] items)
    {
        using var commit = _db.Database.CurrentTransaction is null ? await _db.Database.BeginTransactionAsync() : null;
        try
        {
            foreach (var item in items)
            {
                _db.DetachLocal(item, item.Id);
                _db.Entry(item).State = EntityState.Modified;
                await _db.SaveChangesAsync();
            }

            if (commit != null) await commit.CommitAsync();
        }
        catch (Exception ex)
        {
            if (commit != null) await commit.RollbackAsync();
            throw ex;
        }

    }
    #endregion

    #region  ----  DELETE operations  ---------- 

    /// <summary>
    /// Always begins a new transaction, so it cannot be called while the context already has one
    /// open. Commit happens only when an action is given. With a null action the transaction is
    /// disposed uncommitted. ClearChanges runs only after the try body completes without an
    /// exception.
    /// </summary>
    public virtual void Transaction(Action? action = null)
    {
        using var commit = _db.Database.BeginTransaction();
        try
        {
            if (action != null)
            {
                action();
                commit.Commit();
            }
            // Runs after the commit, so state queued by the action is cleared only once its work
            // is stored.
            _db.ClearChanges();
        }
        catch (Exception ex)
        {
            commit.Rollback();
            throw ex;
        }

    }

    /// <summary>
    /// Passes the shared context to the action. Unlike Transaction, it commits even when the action
    /// is null, and then calls ClearChanges.
    /// </summary>
    public virtual async Task TransactionAsync(Func<DbContextType, Task>? action = null)
    {
        using var commit = await _db.Database.BeginTransactionAsync();
        try
        {
            if (action != null)
            {
                await action(_db);
            }
            await commit.CommitAsync();
            _db.ClearChanges();
        }
        catch (Exception ex)
        {
            await commit.RollbackAsync();
            throw ex;
        }

    }

    /// <summary>
    /// Marks rows as deleted by setting IsDeleted and saving them as Modified. Inputs are checked
    /// in order: items first, then id, then where. Given both an id and a predicate, only the id is
    /// used. Given none of the three, no row changes, but a transaction this method opened is still
    /// committed.
    /// </summary>
    public virtual void SoftDelete(string? id = default, Expression<Func<EntityType, bool>>? where = default, params EntityType[] items)
    {
        using var commit = _db.Database.CurrentTransaction is null ? _db.Database.BeginTransaction() : null;
        try
        {
            var query = _db.Set<EntityType>();

            if (items != null && items.Any())
            {
                foreach (var item in items)
                {
                    // The item is written as a full-row UPDATE, so any other values changed on
                    // this instance are saved together with the flag.
                    item.IsDeleted = true;
                    _db.Entry(item).State = EntityState.Modified;
                    _db.SaveChanges();
                }
            }
            else if (!string.IsNullOrEmpty(id) || where != null)
            {
                // Filtreleme ifadesi oluşturuluyor
                Expression<Func<EntityType, bool>>? filter = null;

                // Eğer 'id' null değilse, filtre olarak 'Id' kullanılıyor
                if (!string.IsNullOrEmpty(id))
                {
                    // Builds the expression x => x.Id == id by hand so it can go through the same
                    // Where path as a caller predicate. The property is found by the name "Id" on
                    // EntityType. Expression.Equal needs that property to be a string to match the
                    // string constant.
                    var parameter = Expression.Parameter(typeof(EntityType), "x");
                    filter = Expression.Lambda<Func<EntityType, bool>>(
                        Expression.Equal(
                            Expression.Property(parameter, nameof(IEntity<string>.Id)),
                            Expression.Constant(id)
                        ),
                        parameter
                    );
                }
                else if (where != null)
                {
                    filter = where; // 'where' ifadesi varsa filtre olarak kullanılıyor
                }

                if (filter != null)
                {
                    // The matched rows are loaded tracked. This query does not filter on
                    // IsDeleted, so rows already flagged are matched and saved again.
                    var itemsToDelete = query.Where(filter).ToList();
                    foreach (var itemToBeDelete in itemsToDelete)
                    {
                        itemToBeDelete.IsDeleted = true;
                        _db.Entry(itemToBeDelete).State = EntityState.Modified;
                        // One SaveChanges per row. Deleting 3 matched rows sends 3 separate UPDATE
                        // round trips within the transaction.
                        _db.SaveChanges();
                    }
                }
            }

            commit?.Commit(); // İşlemler tamamlandığında commit
        }
        catch (Exception ex)
        {
            commit?.Rollback();
            throw ex;
        }
    }

    /// <summary>
    /// Async form of SoftDelete with the same precedence of items, id and where, and the same
    /// transaction ownership.
    /// </summary>
    public virtual async Task SoftDeleteAsync(string? id = default, Expression<Func<EntityType, bool>>? where = default, params EntityType[] items)
    {
        using var commit = _db.Database.CurrentTransaction is null ? await _db.Database.BeginTransactionAsync() : null;
        try
        {
            var query = _db.Set<EntityType>();

            if (items != null && items.Any())
            {
                foreach (var item in items)
                {
                    item.IsDeleted = true;
                    _db.Entry(item).State = EntityState.Modified;
                    await _db.SaveChangesAsync();
                }
            }
            else if (!string.IsNullOrEmpty(id) || where != null)
            {
                // Filtreleme ifadesi oluşturuluyor
                Expression<Func<EntityType, bool>>? filter = null;

                // Eğer 'id' null değilse, filtre olarak 'Id' kullanılıyor
                if (!string.IsNullOrEmpty(id))
                {
                    var parameter = Expression.Parameter(typeof(EntityType), "x");
                    filter = Expression.Lambda<Func<EntityType, bool>>(
                        Expression.Equal(
                            Expression.Property(parameter, nameof(IEntity<string>.Id)),
                            Expression.Constant(id)
                        ),
                        parameter
                    );
                }
                else if (where != null)
                {
                    filter = where; // 'where' ifadesi varsa filtre olarak kullanılıyor
                }

                if (filter != null)
                {
                    var itemsToDelete = await query.Where(filter).ToListAsync();
                    foreach (var itemToBeDelete in itemsToDelete)
                    {
                        itemToBeDelete.IsDeleted = true;
                        _db.Entry(itemToBeDelete).State = EntityState.Modified;
                        await _db.SaveChangesAsync();
                    }
                }
            }

            if (commit != null) await commit.CommitAsync(); // İşlemler tamamlandığında commit
        }
        catch (Exception)
        {
            if (commit != null) await commit.RollbackAsync();
            throw;
        }
    }

    /// <summary>
    /// The named argument id binds only to the full overload, because this overload's parameter is
    /// named itemId. That keeps the call from resolving back to this method.
    /// </summary>
    public virtual void SoftDelete(string itemId) => SoftDelete(id: itemId);

    public virtual async Task SoftDeleteAsync(string itemId) => await SoftDeleteAsync(id: itemId);

    /// <summary>
    /// The named argument items selects the full overload with id and where left null, so the item
    /// branch runs.
    /// </summary>
    public virtual void SoftDelete(params EntityType[] itemsToDelete) => SoftDelete(items: itemsToDelete);

    public virtual async Task SoftDeleteAsync(params EntityType[] itemsToDelete) => await SoftDeleteAsync(items: itemsToDelete);

    /// <summary>
    /// Passing the condition as where leaves id empty, so the predicate branch of the full overload
    /// runs.
    /// </summary>
    public virtual void SoftDelete(Expression<Func<EntityType, bool>> deleteCondition) => SoftDelete(where: deleteCondition);

    public virtual async Task SoftDeleteAsync(Expression<Func<EntityType, bool>> deleteCondition) => await SoftDeleteAsync(where: deleteCondition);

    /// <summary>
    /// Hard delete with the same precedence as SoftDelete (items, then id, then where). The rows
    /// are actually removed with DELETE statements. Matching ignores IsDeleted, so rows already
    /// soft-deleted are removed too. Each row is saved separately inside this method's transaction
    /// or the caller's.
    /// </summary>
    public virtual void Delete(string? id = default, Expression<Func<EntityType, bool>>? where = default, params EntityType[] items)
    {
        using var commit = _db.Database.CurrentTransaction is null ? _db.Database.BeginTransaction() : null;
        try
        {
            var query = _db.Set<EntityType>();

            if (items != null && items.Any())
            {
                foreach (var item in items)
                {
                    // Runs before the entry is marked Deleted, for the same key-conflict reason as
                    // in Update.
                    _db.DetachLocal(item, item.Id);
                    _db.Entry(item).State = EntityState.Deleted;
                    _db.SaveChanges();
                }
            }
            else if (!string.IsNullOrEmpty(id) || where != null)
            {
                // Filtreleme ifadesi oluşturuluyor
                Expression<Func<EntityType, bool>>? filter = null;

                // Eğer 'id' null değilse, filtre olarak 'Id' kullanılıyor
                if (!string.IsNullOrEmpty(id))
                {
                    // Same hand-built x => x.Id == id filter as in SoftDelete, with the same need
                    // for a string Id property.
                    var parameter = Expression.Parameter(typeof(EntityType), "x");
                    filter = Expression.Lambda<Func<EntityType, bool>>(
                        Expression.Equal(
                            Expression.Property(parameter, nameof(IEntity<string>.Id)),
                            Expression.Constant(id)
                        ),
                        parameter
                    );
                }
                else if (where != null)
                {
                    filter = where; // 'where' ifadesi varsa filtre olarak kullanılıyor
                }

                if (filter != null)
                {
                    // Matching rows are loaded first and then deleted one by one, so a predicate
                    // matching 100 rows costs one SELECT and 100 DELETE round trips.
                    var itemsToDelete = query.Where(filter).ToList();
                    foreach (var item in itemsToDelete)
                    {
                        _db.DetachLocal(item, item.Id);
                        _db.Entry(item).State = EntityState.Deleted;
                        _db.SaveChanges();
                    }
                }
            }

            commit?.Commit(); // İşlemler tamamlandığında commit
        }
        catch (Exception)
        {
            commit?.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Async form of Delete with the same precedence, per-row saves and transaction ownership.
    /// </summary>
    public virtual async Task DeleteAsync(string? id = default, Expression<Func<EntityType, bool>>? where = default, params EntityType[] items)
    {
        using var commit = _db.Database.CurrentTransaction is null ? await _db.Database.BeginTransactionAsync() : null;
        try
        {
            var query = _db.Set<EntityType>();

            if (items != null && items.Any())
            {
                foreach (var item in items)
                {
                    _db.DetachLocal(item, item.Id);
                    _db.Entry(item).State = EntityState.Deleted;
                    await _db.SaveChangesAsync();
                }
            }
            else if (!string.IsNullOrEmpty(id) || where != null)
            {
                // Filtreleme ifadesi oluşturuluyor
                Expression<Func<EntityType, bool>>? filter = null;

                // Eğer 'id' null değilse, filtre olarak 'Id' kullanılıyor
                if (!string.IsNullOrEmpty(id))
                {
                    var parameter = Expression.Parameter(typeof(EntityType), "x");
                    filter = Expression.Lambda<Func<EntityType, bool>>(
                        Expression.Equal(
                            Expression.Property(parameter, nameof(IEntity<string>.Id)),
                            Expression.Constant(id)
                        ),
                        parameter
                    );
                }
                else if (where != null)
                {
                    filter = where; // 'where' ifadesi varsa filtre olarak kullanılıyor
                }

                if (filter != null)
                {
                    var itemsToDelete = await query.Where(filter).ToListAsync();
                    foreach (var item in itemsToDelete)
                    {
                        _db.DetachLocal(item, item.Id);
                        _db.Entry(item).State = EntityState.Deleted;
                        await _db.SaveChangesAsync();
                    }
                }
            }

            if (commit != null) await commit.CommitAsync(); // İşlemler tamamlandığında commit
        }
        catch (Exception)
        {
            if (commit != null) await commit.RollbackAsync();
            throw;
        }
    }

    /// <summary>
    /// The named argument id routes to the full overload, whose parameter carries that name.
    /// </summary>
    public virtual void Delete(string itemId) => Delete(id: itemId);

    public virtual async Task DeleteAsync(string itemId) => await DeleteAsync(id: itemId);

    /// <summary>
    /// The named argument items routes to the full overload, so the given instances are deleted
    /// directly.
    /// </summary>
    public virtual void Delete(params EntityType[] itemsToDelete) => Delete(items: itemsToDelete);

    public virtual async Task DeleteAsync(params EntityType[] itemsToDelete) => await DeleteAsync(items: itemsToDelete);

    /// <summary>
    /// The condition is passed as where, so the full overload loads the matches and deletes them.
    /// </summary>
    public virtual void Delete(Expression<Func<EntityType, bool>> deleteCondition) => Delete(where: deleteCondition);

    public virtual async Task DeleteAsync(Expression<Func<EntityType, bool>> deleteCondition) => await DeleteAsync(where: deleteCondition);

    #endregion

}
