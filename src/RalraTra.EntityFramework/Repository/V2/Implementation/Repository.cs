/*
 * Provides a generic Entity Framework Core data-access base for entities that carry an Id and an
 * IsDeleted flag, with every method working through one injected DbContext. Read methods build a
 * query from the entity set, optionally apply the caller's include chain, hide soft-deleted rows
 * unless told otherwise, apply the caller's filter and turn off change tracking unless trackable
 * is set. Write methods mark entities Added, Modified or Deleted and save. They open their own
 * transaction only when the context has none, so calls made inside an outer transaction join it
 * and leave committing to it. Most operations come as a synchronous and an async pair with
 * matching logic. The one-argument SoftDelete and Delete overloads forward to the general
 * versions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using RalraTra.EntityFramework.Repository.V2.Interfaces;
using System.Linq.Expressions;
using RalraTra.EntityFramework.Extensions;
using RalraTra.Common.Paging;
using RalraTra.Primitives.Types.Interfaces;

// DEPRECATED - Use RespositoryAsync instead
namespace RalraTra.EntityFramework.Repository.V2.Implementation;

/// <summary>
/// Abstract base: derived repositories supply the concrete entity and context types, and every
/// public member is virtual, so a subclass can override single operations.
/// </summary>
[Obsolete("Please use IRepositoryAsync<EntityType, ModelType, DbContextType> instead,  this might be removed in future.")]
public abstract class Repository<EntityType, DbContextType> : IRepository<EntityType, DbContextType>
  where EntityType : class, IEntity, ISoftDeletable
  where DbContextType : DbContext
{
  /// <summary>
  /// Every query and save goes through this one context. It comes from the constructor and is never
  /// disposed here, so its lifetime belongs to whoever created it.
  /// </summary>
  private readonly DbContextType _db;

  public Repository(DbContextType db)
  {
    _db = db;
  }

  public virtual IList<EntityType> Get(
    Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>> include = null,
    Expression<Func<EntityType, bool>> where = null,
    Func<EntityType, EntityType> select = null,
    bool trackable = false,
    bool getSoftDeleted = false)
  {
    try
    {
      IQueryable<EntityType> query = _db.Set<EntityType>();
      if (include != null) query = include(query);
      // When getSoftDeleted is false, rows with IsDeleted set are dropped before the caller's
      // filter. When it is true, the filter alone decides, so deleted and live rows both come
      // back.
      if (where == null)
      {
        query = !getSoftDeleted ? query.AsQueryable().Where(x => !x.IsDeleted) : query.AsQueryable();
      }
      else
      {
        query = !getSoftDeleted
          ? query.AsQueryable().Where(x => !x.IsDeleted).Where(where).AsQueryable()
          : query.AsQueryable().Where(where);
      }

      // AsNoTracking is the default, so returned entities are not attached to the context. Pass
      // trackable true when the results will be changed and saved through this same context.
      if (!trackable) query = query.AsNoTracking();

      // select is a Func, not an Expression, so Select binds to Enumerable.Select. ToList first
      // runs the SQL, then the projection runs in memory on each loaded entity.
      return select != null ? query.Select(select).ToList() : query.ToList();
    }
    catch (Exception)
    {
      throw;
    }
  }

  public virtual async Task<IList<EntityType>> GetAsync(
    Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>> include = null,
    Expression<Func<EntityType, bool>> where = null,
    Func<EntityType, EntityType> select = null,
    bool trackable = false,
    bool getSoftDeleted = false)
  {
    try
    {
      IQueryable<EntityType> query = _db.Set<EntityType>().AsQueryable();
      if (include != null) query = include(query);
      if (where == null)
      {
        query = !getSoftDeleted ? query.AsQueryable().Where(x => !x.IsDeleted).AsQueryable() : query.AsQueryable();
      }
      else
      {
        query = !getSoftDeleted
          ? query.AsQueryable().Where(x => !x.IsDeleted).Where(where).AsQueryable()
          : query.AsQueryable().Where(where);
      }

      if (!trackable) query = query.AsNoTracking();

      // As in Get, the projection runs on the loaded list after the SQL query has finished.
      return select != null ? (await query.ToListAsync()).Select(select).ToList() : await query.ToListAsync();
    }
    catch (Exception)
    {
      throw;
    }
  }

  public virtual PagedResult<EntityType> Paged(
    Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>> include = null,
    Expression<Func<EntityType, bool>> where = null,
    Func<EntityType, EntityType> select = null,
    PagingOptions pagingOptions = null,
    bool trackable = false,
    bool getSoftDeleted = false)
  {
    try
    {
      List<EntityType> items;
      IQueryable<EntityType> query = _db.Set<EntityType>();
      // The starting total counts the whole set, minus soft-deleted rows unless getSoftDeleted is
      // set. It is taken before any include or filter and stays the total only when no where is
      // given.
      int itemCount = getSoftDeleted ? query.Count() : query.Where(x => !x.IsDeleted).Count();
      if (include != null) query = include(query);
      if (where == null)
      {
        query = !getSoftDeleted ? query.AsQueryable().Where(x => !x.IsDeleted).AsQueryable() : query.AsQueryable();
      }
      else
      {
        query = !getSoftDeleted
          ? query.AsQueryable().Where(x => !x.IsDeleted).AsQueryable().Where(where)
          : query.AsQueryable().Where(where);
        // With a filter, the total is recounted over the filtered query. The filter is already
        // part of query, so applying it again leaves the count unchanged. Counting before Skip and
        // Take keeps it the full match count: 95 matches with Offset 20 and Limit 10 give
        // TotalItemsCount 95 and ItemsCount 10.
        itemCount = query.Where(where).Count();
      }
      // A missing Offset skips 0 and a missing Limit becomes Take(int.MaxValue), so there is no
      // cap. With no pagingOptions at all, the whole filtered set is returned.
      if (pagingOptions != null) query = query.Skip(pagingOptions.Offset ?? default).Take(pagingOptions.Limit ?? int.MaxValue);
      if (!trackable) query = query.AsNoTracking();
      // The projection runs in memory after the page is loaded.
      items = select != null ? query.ToList().Select(select).ToList() : query.ToList();
      // Limit and Offset echo the options. They are null when pagingOptions is null and 0 when
      // that option itself is null. ItemsCount is the size of this page only.
      return new PagedResult<EntityType>
      {
        Items = items,
        Limit = pagingOptions?.Limit.GetValueOrDefault(),
        Offset = pagingOptions?.Offset.GetValueOrDefault(),
        ItemsCount = items.Count,
        TotalItemsCount = itemCount
      };
    }
    catch (Exception)
    {
      throw;
    }
  }

  public virtual async Task<PagedResult<EntityType>> PagedAsync(
    Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>> include = null,
    Expression<Func<EntityType, bool>> where = null,
    Func<EntityType, EntityType> select = null,
    PagingOptions pagingOptions = null,
    bool trackable = false,
    bool getSoftDeleted = false)
  {
    try
    {
      List<EntityType> items;
      IQueryable<EntityType> query = _db.Set<EntityType>();
      // Same counting scheme as Paged: an unfiltered total first, replaced by a filtered count
      // when where is given, all before paging.
      int itemCount = getSoftDeleted ? await query.CountAsync() : await query.Where(x => !x.IsDeleted).CountAsync();
      if (include != null) query = include(query);
      if (where == null)
      {
        query = !getSoftDeleted ? query.AsQueryable().Where(x => !x.IsDeleted).AsQueryable() : query.AsQueryable();
      }
      else
      {
        query = !getSoftDeleted
          ? query.AsQueryable().Where(x => !x.IsDeleted).AsQueryable().Where(where)
          : query.AsQueryable().Where(where);
        itemCount = await query.Where(where).CountAsync();
      }
      if (pagingOptions != null) query = query.Skip(pagingOptions.Offset ?? default).Take(pagingOptions.Limit ?? int.MaxValue);
      if (!trackable) query = query.AsNoTracking();
      items = select != null ? (await query.ToListAsync()).Select(select).ToList() : await query.ToListAsync();
      return new PagedResult<EntityType>
      {
        Items = items,
        Limit = pagingOptions?.Limit.GetValueOrDefault(),
        Offset = pagingOptions?.Offset.GetValueOrDefault(),
        ItemsCount = items.Count,
        TotalItemsCount = itemCount
      };
    }
    catch (Exception)
    {
      throw;
    }
  }

  public virtual EntityType GetSingleOrDefault(
    Expression<Func<EntityType, bool>> where = null,
    Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>> include = null,
    bool trackable = false)
  {
    try
    {
      IQueryable<EntityType> query = _db.Set<EntityType>().AsQueryable();
      if (include != null) query = include(query);
      // Only non-deleted rows are considered here; unlike Get there is no switch to include
      // soft-deleted ones.
      query = query.Where(x => !x.IsDeleted);

      if (!trackable) query = query.AsNoTracking();

      // This takes the first match and does not check whether more than one row matches.
      EntityType item = where != null ? query.FirstOrDefault(where) : query.FirstOrDefault();
      // No match yields a fresh instance from the parameterless constructor instead of null, so a
      // null test cannot detect absence. Activator.CreateInstance throws if EntityType has no
      // public parameterless constructor.
      if (item == null) item = Activator.CreateInstance<EntityType>();
      return item;
    }
    catch (Exception)
    {
      throw;
    }
  }

  public virtual async Task<EntityType> GetSingleOrDefaultAsync(
    Expression<Func<EntityType, bool>> where = null,
    Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>> include = null,
    bool trackable = false)
  {
    try
    {
      IQueryable<EntityType> query = _db.Set<EntityType>().AsQueryable();
      if (include != null) query = include(query);
      query = query.Where(x => !x.IsDeleted);

      if (where != null) query = query.Where(where);

      if (!trackable) query = query.AsNoTracking();

      // where was already folded into query above, so a plain FirstOrDefaultAsync is enough.
      EntityType item = await query.FirstOrDefaultAsync();

      if (item == null) item = Activator.CreateInstance<EntityType>();
      return item;
    }
    catch (Exception)
    {
      throw;
    }
  }

  public virtual EntityType GetFirstOrDefault(
    Expression<Func<EntityType, bool>> where = null,
    Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>> include = null,
    bool trackable = false)
  {
    try
    {
      IQueryable<EntityType> query = _db.Set<EntityType>();
      if (include != null) query = include(query);
      query = query.Where(x => !x.IsDeleted);

      if (!trackable) query = query.AsNoTracking();

      // Returns null when nothing matches, unlike GetSingleOrDefault, which returns a new empty
      // entity.
      return where != null ? query.FirstOrDefault(where) : query.FirstOrDefault();
    }
    catch (Exception)
    {
      throw;
    }
  }

  public virtual async Task<EntityType> GetFirstOrDefaultAsync(
    Expression<Func<EntityType, bool>> where = null,
    Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>> include = null,
    bool trackable = false)
  {
    try
    {
      IQueryable<EntityType> query = _db.Set<EntityType>().AsQueryable();
      if (include != null) query = include(query);
      if (where != null) query = query.Where(where);

      // The soft-delete filter is added after the caller's filter here. Both are combined with
      // AND, so the order does not change the result.
      query = query.Where(x => !x.IsDeleted);

      if (!trackable) query = query.AsNoTracking();

      return await query.FirstOrDefaultAsync();
    }
    catch (Exception)
    {
      throw;
    }
  }

  public virtual IQueryable<EntityType> GetQueryable(
    Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>> include = null,
    bool trackable = false)
  {
    try
    {
      IQueryable<EntityType> query = _db.Set<EntityType>().AsQueryable();
      if (include != null) query = include(query);

      query = query.Where(x => x.IsDeleted == false);

      if (!trackable) query = query.AsNoTracking();

      // The query is returned unexecuted. Callers can add further operators, and it runs when
      // enumerated, which needs the context to still be alive.
      return query;
    }
    catch (Exception)
    {
      throw;
    }
  }

  public virtual EntityType GetById(string id)
  {
    try
    {
      var items = _db.Set<EntityType>();
      // hasId takes a dynamic, so it is a compiled delegate rather than an expression tree.
      // FirstOrDefault with it runs as LINQ to Objects, enumerating untracked non-deleted rows and
      // comparing Id at run time until one matches.
      bool hasId(dynamic x) => x.Id == id;
      return items.AsNoTracking().Where(x => !x.IsDeleted).FirstOrDefault(hasId);
    }
    catch (Exception)
    {
      throw;
    }
  }

  public virtual async Task<EntityType> GetByIdAsync(string id)
  {
    try
    {
      // Here the whole condition is an expression, so both the Id match and the soft-delete check
      // go to the database. No AsNoTracking is applied, so the result is tracked.
      return await _db.Set<EntityType>().AsQueryable().FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted);
    }
    catch (Exception)
    {
      throw;
    }
  }

  public virtual long GetCount(Expression<Func<EntityType, bool>> where = null)
  {
    try
    {
      // Soft-deleted rows are never counted. The optional filter narrows the count further, and
      // counting runs in the database.
      var items = _db.Set<EntityType>().Where(x => !x.IsDeleted);
      if (where != null)
      {
        items = items.AsQueryable().Where(where);
      }
      return items.Count();
    }
    catch (Exception)
    {
      throw;
    }
  }

  public virtual async Task<long> GetCountAsync(Expression<Func<EntityType, bool>> where = null)
  {
    try
    {
      var items = _db.Set<EntityType>().Where(x => !x.IsDeleted);
      if (where != null) items = items.AsQueryable().Where(where);
      return await items.CountAsync();
    }
    catch (Exception)
    {
      throw;
    }
  }

  public virtual void Create(params EntityType[] items)
  {
    // A transaction starts only when the context has none. Otherwise tran is null, the work joins
    // the caller's transaction, and commit or rollback is left to that caller. Applying using to a
    // null value is allowed and disposes nothing.
    using var tran = _db.Database.CurrentTransaction is null ? _db.Database.BeginTransaction() : null;

    try
    {
      foreach (var item in items)
      {
        _db.Entry(item).State = EntityState.Added;
        // SaveChanges runs once per item. When this method owns the transaction, a failure on the
        // third item also rolls back the first two.
        _db.SaveChanges();
      }

      tran?.Commit();
    }
    catch (Exception)
    {
      // Rollback runs only for a transaction opened here; the exception is rethrown either way.
      tran?.Rollback();
      throw;
    }
  }

  public virtual async Task CreateAsync(params EntityType[] items)
  {
    using var tran = _db.Database.CurrentTransaction is null ? await _db.Database.BeginTransactionAsync() : null;

    try
    {
      foreach (var item in items)
      {
        _db.Entry(item).State = EntityState.Added;
        await _db.SaveChangesAsync();
      }

      if (tran != null) await tran.CommitAsync();
    }
    catch (Exception)
    {
      if (tran != null) await tran.RollbackAsync();
      throw;
    }
  }

  public virtual void Update(params EntityType[] items)
  {
    using var tran = _db.Database.CurrentTransaction is null ? _db.Database.BeginTransaction() : null;

    try
    {
      foreach (var item in items)
      {
        // DetachLocal receives each item and its Id before the item is set to Modified. Setting
        // the state to Modified attaches the passed instance and marks all its properties changed,
        // so every column is written, not only edited ones.
        _db.DetachLocal(item, item.Id);
        _db.Entry(item).State = EntityState.Modified;
        _db.SaveChanges();
      }

      tran?.Commit();
    }
    catch (Exception)
    {
      tran?.Rollback();
      throw;
    }
  }

  public async virtual Task UpdateAsync(params EntityType[] items)
  {
    using var tran = _db.Database.CurrentTransaction is null ? await _db.Database.BeginTransactionAsync() : null;
    try
    {
      foreach (var item in items)
      {
        _db.DetachLocal(item, item.Id);
        _db.Entry(item).State = EntityState.Modified;
        await _db.SaveChangesAsync();
      }

      if (tran != null) await tran.CommitAsync();
    }
    catch (Exception)
    {
      if (tran != null) await tran.RollbackAsync();
      throw;
    }
  }

  public virtual void Transaction(Action action = null)
  {
    // This always begins a new transaction, unlike the write methods, which reuse an existing one.
    // Their calls inside action see CurrentTransaction set and leave committing to this method.
    using var tran = _db.Database.BeginTransaction();
    try
    {
      if (action != null)
      {
        action();
        // Commit happens only when an action was supplied. With no action, the transaction is
        // disposed without committing.
        tran.Commit();
      }
      // ClearChanges runs only after the action and commit succeed; it is skipped when they throw.
      _db.ClearChanges();
    }
    catch (Exception)
    {
      tran.Rollback();
      throw;
    }
  }

  public async virtual Task TransactionAsync(Func<DbContextType, Task> action = null)
  {
    using var commit = await _db.Database.BeginTransactionAsync();
    try
    {
      // The action receives the shared context, so work done through it or through this
      // repository's write methods joins this transaction. Unlike Transaction, commit runs even
      // when action is null.
      if (action != null) await action(_db);
      await commit.CommitAsync();
      _db.ClearChanges();
    }
    catch (Exception)
    {
      await commit.RollbackAsync();
      throw;
    }
  }

  public virtual void SoftDelete(string id = null, Expression<Func<EntityType, bool>> where = null, params EntityType[] items)
  {
    using var tran = _db.Database.CurrentTransaction is null ? _db.Database.BeginTransaction() : null;
    try
    {
      var query = _db.Set<EntityType>();
      // Precedence: explicit items first, then id, then where. If none is given, nothing changes
      // and the transaction still commits.
      if (items != null && items.Any())
      {
        foreach (var item in items)
        {
          // Passed items are saved with state Modified, so all their columns are written as they
          // stand in the instance, not just IsDeleted.
          item.IsDeleted = true;
          _db.Entry(item).State = EntityState.Modified;
          _db.SaveChanges();
        }
      }
      else if (!string.IsNullOrEmpty(id) || where != null)
      {
        Expression<Func<EntityType, bool>> searchExpression = null;
        if (!string.IsNullOrEmpty(id))
        {
          var parameter = Expression.Parameter(typeof(EntityType), "x");
          // Builds x => x.Id == id as an expression tree so the lookup runs in the database. The
          // Id property is found by name on EntityType, and id wins over where when both are
          // given.
          searchExpression = Expression.Lambda<Func<EntityType, bool>>(Expression.Equal(Expression.Property(parameter, nameof(IEntity<string>.Id)), Expression.Constant(id)), parameter);
        }
        else searchExpression = where;
        if (searchExpression != null)
        {
          // The lookup has no IsDeleted filter, so rows that are already soft-deleted match and
          // are saved again.
          var entities = query.Where(searchExpression).ToList();
          foreach (var item in entities)
          {
            item.IsDeleted = true;
            _db.Entry(item).State = EntityState.Modified;
            _db.SaveChanges();
          }
        }
      }
      tran?.Commit();
    }
    catch (Exception)
    {
      tran?.Rollback();
      throw;
    }
  }

  public virtual async Task SoftDeleteAsync(string id = null, Expression<Func<EntityType, bool>> where = null, params EntityType[] items)
  {
    using var tran = _db.Database.CurrentTransaction is null ? await _db.Database.BeginTransactionAsync() : null;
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
        Expression<Func<EntityType, bool>> searchExpression = null;
        if (!string.IsNullOrEmpty(id))
        {
          var parameter = Expression.Parameter(typeof(EntityType), "x");
          // Same id-to-expression step as in SoftDelete; id overrides where.
          searchExpression = Expression.Lambda<Func<EntityType, bool>>(Expression.Equal(Expression.Property(parameter, nameof(IEntity<string>.Id)), Expression.Constant(id)), parameter);
        }
        else searchExpression = where;
        if (searchExpression != null)
        {
          var entities = await query.Where(searchExpression).ToListAsync();
          foreach (var item in entities)
          {
            item.IsDeleted = true;
            _db.Entry(item).State = EntityState.Modified;
            await _db.SaveChangesAsync();
          }
        }
      }
      if (tran != null) await tran.CommitAsync();
    }
    catch (Exception)
    {
      if (tran != null) await tran.RollbackAsync();
      throw;
    }
  }

  /// <summary>
  /// Each convenience overload forwards its one argument by name to the general SoftDelete or
  /// SoftDeleteAsync, leaving the other parameters at their null defaults.
  /// </summary>
  public virtual void SoftDelete(string itemId)
  {
    SoftDelete(id: itemId);
  }

  public async virtual Task SoftDeleteAsync(string itemId)
  {
    await SoftDeleteAsync(id: itemId);
  }

  public virtual void SoftDelete(params EntityType[] itemsToDelete)
  {
    SoftDelete(items: itemsToDelete);
  }

  public async virtual Task SoftDeleteAsync(params EntityType[] itemsToDelete)
  {
    await SoftDeleteAsync(items: itemsToDelete);
  }

  public virtual void SoftDelete(Expression<Func<EntityType, bool>> deleteCondition)
  {
    SoftDelete(where: deleteCondition);
  }

  public async virtual Task SoftDeleteAsync(Expression<Func<EntityType, bool>> deleteCondition)
  {
    await SoftDeleteAsync(where: deleteCondition);
  }

  public virtual void Delete(string id = null, Expression<Func<EntityType, bool>> where = null, params EntityType[] items)
  {
    using var tran = _db.Database.CurrentTransaction is null ? _db.Database.BeginTransaction() : null;
    try
    {
      var query = _db.Set<EntityType>();
      // Unlike SoftDelete, every entry is marked first and then saved with a single SaveChanges,
      // so all the removals go out in one save.
      if (items != null && items.Length > 0)
      {
        foreach (var item in items)
        {
          _db.DetachLocal(item, item.Id);
          _db.Entry(item).State = EntityState.Deleted;
        }
        _db.SaveChanges();
      }
      else
      {
        // With neither where nor id, the x => false fallback matches no rows, so nothing is
        // deleted. A non-empty id replaces any where given alongside it.
        var searchExpression = where ?? (x => false);
        List<EntityType> itemsToDelete = null;
        if (!string.IsNullOrEmpty(id))
        {
          var parameter = Expression.Parameter(typeof(EntityType), "x");
          searchExpression = Expression.Lambda<Func<EntityType, bool>>(Expression.Equal(Expression.Property(parameter, nameof(IEntity<string>.Id)), Expression.Constant(id)), parameter);
        }

        // Matched rows are loaded and set to Deleted, so they are removed physically. Rows already
        // soft-deleted are included, since no IsDeleted filter is applied.
        itemsToDelete = query.Where(searchExpression).ToList();

        if (itemsToDelete.Count > 0)
        {
          foreach (var item in itemsToDelete)
          {
            _db.DetachLocal(item, item.Id);
            _db.Entry(item).State = EntityState.Deleted;
          }

          _db.SaveChanges();
        }
      }

      tran?.Commit();
    }
    catch (Exception)
    {
      tran?.Rollback();
      throw;
    }
  }

  public virtual async Task DeleteAsync(string id = null, Expression<Func<EntityType, bool>> where = null, params EntityType[] items)
  {
    using var tran = _db.Database.CurrentTransaction is null ? await _db.Database.BeginTransactionAsync() : null;

    try
    {
      var query = _db.Set<EntityType>();
      // The branch order is reversed from Delete, but the precedence is the same: a non-empty
      // items array wins over id and where.
      if (items.Length == 0)
      {
        var searchExpression = where ?? (x => false);
        List<EntityType> itemsToDelete = null;
        if (!string.IsNullOrEmpty(id))
        {
          var parameter = Expression.Parameter(typeof(EntityType), "x");
          searchExpression = Expression.Lambda<Func<EntityType, bool>>(Expression.Equal(Expression.Property(parameter, nameof(IEntity<string>.Id)), Expression.Constant(id)), parameter);
        }

        itemsToDelete = await query.Where(searchExpression).ToListAsync();

        if (itemsToDelete.Count > 0)
        {
          foreach (var item in itemsToDelete)
          {
            _db.DetachLocal(item, item.Id);
            _db.Entry(item).State = EntityState.Deleted;
          }
          await _db.SaveChangesAsync();
        }
      }
      else
      {
        foreach (var item in items)
        {
          _db.DetachLocal(item, item.Id);
          _db.Entry(item).State = EntityState.Deleted;
        }
        await _db.SaveChangesAsync();
      }
      if (tran != null) await tran.CommitAsync();
    }
    catch (Exception)
    {
      if (tran != null) await tran.RollbackAsync();
      throw;
    }
  }

  /// <summary>
  /// These overloads forward one argument by name to the general Delete or DeleteAsync; the
  /// remaining parameters stay at their defaults.
  /// </summary>
  public virtual void Delete(string itemId)
  {
    Delete(id: itemId);
  }

  public virtual async Task DeleteAsync(string itemId)
  {
    await DeleteAsync(id: itemId);
  }

  public virtual void Delete(params EntityType[] itemsToDelete)
  {
    Delete(items: itemsToDelete);
  }

  public virtual async Task DeleteAsync(params EntityType[] itemsToDelete)
  {
    await DeleteAsync(items: itemsToDelete);
  }

  public virtual void Delete(Expression<Func<EntityType, bool>> deleteCondition)
  {
    Delete(where: deleteCondition);
  }

  public virtual async Task DeleteAsync(Expression<Func<EntityType, bool>> deleteCondition)
  {
    await DeleteAsync(where: deleteCondition);
  }
}
