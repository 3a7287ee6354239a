using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Storage;
using RalraTra.Common.Paging;
using RalraTra.EntityFramework.Extensions;
using RalraTra.EntityFramework.Repository.Interfaces;
using RalraTra.Primitives.Types.Interfaces;
using System.Linq.Expressions;

namespace RalraTra.EntityFramework.Repository.Implementation
{
    /// <summary>
    /// Represents a repository for accessing and manipulating data.
    /// </summary>
    /// <typeparam name="EntityType">The type of the entity.</typeparam>
    /// <typeparam name="ModelType">The type of the model.</typeparam>
    /// <typeparam name="DbContextType">The type of the db context.</typeparam>
    public abstract class RepositoryAsync<EntityType, ModelType, DbContextType>
        : IRepositoryAsync<EntityType, ModelType, DbContextType>
        where EntityType : class
        where ModelType : class
        where DbContextType : DbContext
    {
        /// <summary>
        /// EntityType is only constrained to class. Soft delete, audit dates and Id handling switch
        /// on at run time through the IsSoftDeletable, IsAuditable and IsIEntity checks below. This
        /// lets one class serve entities with or without those interfaces.
        /// </summary>
        private readonly DbContextType _db;
        private readonly IMapper _mapper;

        protected RepositoryAsync(
            DbContextType db,
            IMapper mapper
        )
        {
            _db = db;
            // If no mapper is given, the MapTo helpers that use the null-conditional call return
            // null, while direct _mapper.Map calls throw.
            _mapper = mapper;
        }

        /// <summary>
        /// Retrieves a list of models from the database asynchronously.
        /// </summary>
        /// <param name="include">The optional include function to specify the related entities to include.</param>
        /// <param name="where">The optional filter expression to apply to the entities.</param>
        /// <param name="select">The optional select function to map the entities to models.</param>
        /// <param name="sortOptions">The optional sort options to specify the sorting criteria.</param>
        /// <param name="trackable">Indicates whether the entities should be tracked by the change tracker.</param>
        /// <param name="getSoftDeleted">Indicates whether soft deleted entities should be included in the query.</param>
        /// <returns>A task that represents the asynchronous operation and returns a list of models.</returns>
        public virtual async Task<List<ModelType>> GetAsync(
            Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>> include = null,
            Expression<Func<EntityType, bool>> where = null,
            Func<EntityType, ModelType> select = null,
            SortOptions<EntityType, ModelType> sortOptions = null,
            bool trackable = false,
            bool getSoftDeleted = false
        )
        {
            // A null where becomes x => true, which leaves the set unfiltered. The query runs
            // synchronously through ToList, and Task.FromResult only wraps the finished list, so
            // the calling thread waits on the database.
            IQueryable<EntityType> query = FilterSoftDeleted(GetQueryable(include, trackable), getSoftDeleted)
                .Where(where ?? (x => true))
                .OrderIt<EntityType, ModelType>(sortOptions?.OrderBy, sortOptions?.Ascending ?? true);
            // select is a Func and runs in memory on every loaded entity. Without it, AutoMapper
            // maps the loaded list to ModelType.
            return await Task.FromResult(select != null ? query.Select(select).ToList() : MapToList(query));
        }

        /// <summary>
        /// Retrieves a list of TResult from the database asynchronously.
        /// </summary>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <param name="include">The optional include function to specify the related entities to include.</param>
        /// <param name="where">The optional filter expression to apply to the entities.</param>
        /// <param name="select">The optional select function to map the entities to the result type.</param>
        /// <param name="sortOptions">The optional sort options to specify the sorting criteria.</param>
        /// <param name="trackable">Indicates whether the entities should be tracked by the change tracker.</param>
        /// <param name="getSoftDeleted">Indicates whether soft deleted entities should be included in the query.</param>
        /// <returns>A list of TResult.</returns>
        public virtual async Task<List<TResult>> GetAsync<TResult>(
            Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>> include = null,
            Expression<Func<EntityType, bool>> where = null,
            Func<EntityType, TResult> select = null,
            SortOptions<EntityType, ModelType> sortOptions = null,
            bool trackable = false,
            bool getSoftDeleted = false
        )
        {
            // Without select, AutoMapper maps each entity to TResult in memory after the rows are
            // loaded. Sorting still goes by ModelType property names, not TResult ones.
            return await Task.FromResult(
                FilterSoftDeleted(GetQueryable(include, trackable), getSoftDeleted)
                    .Where(where ?? (x => true))
                    .OrderIt<EntityType, ModelType>(sortOptions?.OrderBy, sortOptions?.Ascending ?? true)
                    .Select(select ?? (x => _mapper.Map<TResult>(x)))
                    .ToList()
            );
        }

        /// <summary>
        /// Retrieves a paged list of models from the database asynchronously.
        /// </summary>
        /// <param name="include">The optional include function to specify the related entities to include.</param>
        /// <param name="where">The optional filter expression to apply to the entities.</param>
        /// <param name="select">The optional select function to map the entities to models.</param>
        /// <param name="pagingOptions">The optional pagination options for the result.</param>
        /// <param name="searchOptions">The optional search options to specify the searchable properties and search query.</param>
        /// <param name="sortOptions">The optional sort options to specify the sorting criteria.</param>
        /// <param name="trackable">Indicates whether the entities should be tracked by the change tracker.</param>
        /// <param name="getSoftDeleted">Indicates whether soft deleted entities should be included in the query.</param>
        /// <returns>A task that represents the asynchronous operation and returns a paged result of models.</returns>
        public virtual async Task<PagedResult<ModelType>> PagedAsync(
            Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>> include = null,
            Expression<Func<EntityType, bool>> where = null,
            Func<EntityType, ModelType> select = null,
            PagingOptions pagingOptions = null,
            SearchOptions<EntityType, ModelType> searchOptions = null,
            SortOptions<EntityType, ModelType> sortOptions = null,
            bool trackable = false,
            bool getSoftDeleted = false
        )
        {

            // The steps run in this order: soft-delete filter, where, text search, sort, then
            // paging. Search and sort therefore apply to the whole filtered set before a page is
            // cut. Page defaults to 1 and PageSize to 50. Offset and Limit in pagingOptions are
            // not read here.
            return await Task.FromResult(
                FilterSoftDeleted(GetQueryable(include, trackable), getSoftDeleted)
                    .Where(where ?? (x => true))
                    .SearchIt<EntityType, ModelType>(searchOptions?.SearchQuery, searchOptions?.Searchable)
                    .OrderIt<EntityType, ModelType>(sortOptions?.OrderBy, sortOptions?.Ascending ?? true)
                    .PagedIt(items => select != null ? items.Select(select).ToList() : MapToList(items), pagingOptions?.Page ?? 1, pagingOptions?.PageSize ?? 50)
            );
        }

        /// <summary>
        /// A single filtered object in the database
        /// </summary>
        /// <param name="where"></param>
        /// <param name="trackable"></param>
        /// <param name="include"></param>
        /// <returns></returns>
        public virtual async Task<ModelType> GetSingleOrDefaultAsync(
            Expression<Func<EntityType, bool>> where = null,
            Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>> include = null,
            bool trackable = false
        )
        {
            EntityType item = null;
            ModelType result = null;
            IQueryable<EntityType> query = _db.Set<EntityType>().AsQueryable();
            if (!trackable)
            {
                // AsNoTracking is set before include, and this order does not change the result.
                query = query.AsNoTracking();
            }

            if (include != null)
            {
                query = include(query);
            }

            if (IsSoftDeletable)
            {
                // EntityType is not known to implement ISoftDeletable at compile time, so the
                // IsDeleted == false test is built by hand with a Convert to the interface. It is
                // added only when the type implements ISoftDeletable.
                ParameterExpression entity = Expression.Parameter(typeof(EntityType), "x");
                query = query.Where(
                        Expression.Lambda<Func<EntityType, bool>>(
                            Expression.Equal(
                                Expression.Property(
                                    Expression.Convert(entity, typeof(ISoftDeletable)),
                                    typeof(ISoftDeletable)
                                        .GetMethod("get_IsDeleted")
                                ),
                                Expression.Constant(false, typeof(bool))
                            ),
                        entity
                    )
                )
                .AsQueryable();
            }

            if (where != null)
            {
                query = query.Where(where).AsQueryable();
            }

            // SingleOrDefaultAsync throws InvalidOperationException when more than one row
            // matches. With no where, any set holding two or more live rows throws.
            item = await query.SingleOrDefaultAsync();
            if (item != null)
            {
                // Returns null when nothing matched.
                result = _mapper.Map<ModelType>(item);
            }

            return result;
        }

        /// <summary>
        /// A single filtered object in the database
        /// </summary>
        /// <param name="where"></param>
        /// <param name="trackable"></param>
        /// <param name="include"></param>
        /// <returns></returns>
        public virtual async Task<ModelType> GetFirstOrDefaultAsync(
            Expression<Func<EntityType, bool>> where = null,
            Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>> include = null,
            bool trackable = false
        )
        {
            EntityType item = null;
            ModelType result = null;
            IQueryable<EntityType> query = _db.Set<EntityType>().AsQueryable();
            if (!trackable)
            {
                query = query.AsNoTracking();
            }

            if (include != null)
            {
                query = include(query);
            }

            if (IsSoftDeletable)
            {
                ParameterExpression entity = Expression.Parameter(typeof(EntityType), "x");
                query = query.Where(
                        Expression.Lambda<Func<EntityType, bool>>(
                            Expression.Equal(
                                Expression.Property(
                                    Expression.Convert(entity, typeof(ISoftDeletable)),
                                    typeof(ISoftDeletable)
                                        .GetMethod("get_IsDeleted")
                                ),
                                Expression.Constant(false, typeof(bool))
                            ),
                        entity
                    )
                )
                .AsQueryable();
            }

            if (where != null)
            {
                query = query.Where(where).AsQueryable();
            }

            // Several matches are allowed here, and the first one is returned.
            item = await query.FirstOrDefaultAsync();
            if (item != null)
            {
                result = _mapper.Map<ModelType>(item);
            }

            return result;
        }


        /// <summary>
        /// A queryable to customize queries
        /// </summary>
        /// <returns></returns>
        public virtual IQueryable<EntityType> GetQueryable(
            Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>> include = null,
            bool trackable = false
        )
        {
            try
            {
                // This does not leave out soft-deleted rows, so callers must filter on IsDeleted
                // themselves.
                IQueryable<EntityType> query = _db.Set<EntityType>().AsQueryable();
                if (!trackable)
                {
                    query = query.AsNoTracking();
                }

                if (include != null)
                {
                    query = include(query);
                }

                return query;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A single object in the database
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual async Task<ModelType> GetByIdAsync(string id)
        {
            EntityType item = null;
            ModelType result = null;
            try
            {
                IQueryable<EntityType> query = _db.Set<EntityType>().AsQueryable();
                // filterBy stays null when EntityType has no Id interface. The method then returns
                // null without querying.
                Expression<Func<EntityType, bool>> filterBy = null;
                // BEGIN setting default where clause if IEntity / ISoftDeletable etc
                if (IsSoftDeletable && IsIEntity)
                {
                    // The casts to IEntity and ISoftDeletable are needed because EntityType
                    // carries no interface constraint.
                    filterBy = x => ((IEntity)x).Id == id && ((ISoftDeletable)x).IsDeleted == false;
                }
                else if (IsIEntity)
                {
                    filterBy = x => ((IEntity)x).Id == id;
                }

                if (filterBy != null)
                {
                    // This query is tracked, so the loaded entity stays in the context after the
                    // call.
                    item = await query.FirstOrDefaultAsync(filterBy);
                }
                // End setting default where clause if IEntity / ISoftDeletable etc

                if (item != null)
                {
                    result = _mapper.Map<ModelType>(item);
                }

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Count of object in the database
        /// </summary>
        /// <param name="where"></param>
        /// <returns></returns>
        public virtual async Task<long> GetCountAsync(Expression<Func<EntityType, bool>> where = null)
        {
            try
            {
                // Passing false means soft-deleted rows are never counted here.
                IQueryable<EntityType> query = FilterSoftDeleted(_db.Set<EntityType>().AsNoTracking().AsQueryable(), false);
                if (where != null)
                {
                    query = query.Where(where).AsQueryable();
                }

                return await query.CountAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Create new item/s in the database
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        /// <exception cref="DbUpdateException"></exception>
        /// <exception cref="Exception"></exception>
        public virtual async Task<List<ModelType>> CreateAsync(params EntityType[] items)
        {
            ModelType model = null;
            List<ModelType> result = new List<ModelType>();
            using IDbContextTransaction transaction = _db.Database.CurrentTransaction is null ? await _db.Database.BeginTransactionAsync() : null;

            try
            {
                foreach (EntityType item in items)
                {
                    if (IsAuditable)
                    {
                        // CreatedDate is set to the current UTC time on every item before saving,
                        // overwriting any value the caller set.
                        SetPropertyValueIfExists(item, nameof(IAuditable.CreatedDate), TimeProvider.System.GetUtcNow().UtcDateTime);
                    }
                    _db.Entry(item).State = EntityState.Added;
                    // Each item is saved before it is mapped, so keys the database generates are
                    // already on the entity when the model is made. A failure rolls back earlier
                    // items only when this method opened the transaction.
                    await _db.SaveChangesAsync();

                    model = _mapper.Map<ModelType>(item);
                    // A null mapping is skipped, so the returned list can be shorter than items.
                    if (model != null)
                    {
                        result.Add(model);
                    }
                }

                // When joined to an outer transaction, nothing is committed here, and the owner
                // decides.
                if (transaction != null) await transaction.CommitAsync();

                return result;
            }
            catch (Exception)
            {
                if (transaction != null) await transaction.RollbackAsync();
                throw;
            }
        }

        /// <summary>
        /// First throws InvalidOperationException when the mapper returned null for the item and
        /// left the list empty.
        /// </summary>
        public virtual async Task<ModelType> CreateAsync(EntityType item) =>
            (await CreateAsync(new[] { item })).First();

        /// <summary>
        /// Update object in the database
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public virtual async Task<List<ModelType>> UpdateAsync(params EntityType[] items)
        {
            ModelType model = null;
            List<ModelType> result = new List<ModelType>();
            using IDbContextTransaction transaction = _db.Database.CurrentTransaction is null ? await _db.Database.BeginTransactionAsync() : null;

            try
            {
                foreach (EntityType item in items)
                {
                    if (ImplementsEntity(item))
                    {
                        // The Id is read by reflection and formatted as a string, whatever its key
                        // type.
                        _db.DetachLocalObject(item, $"{GetPropertyValueIfExists(item, nameof(IEntity.Id))}");
                    }

                    if (IsAuditable)
                    {
                        // Only UpdatedDate is set here. Since Modified writes every column,
                        // CreatedDate takes whatever the passed object holds.
                        SetPropertyValueIfExists(item, nameof(IAuditable.UpdatedDate), TimeProvider.System.GetUtcNow().UtcDateTime);
                    }

                    _db.Entry(item).State = EntityState.Modified;
                    await _db.SaveChangesAsync();
                    model = _mapper.Map<ModelType>(item);
                    if (model != null)
                    {
                        result.Add(model);
                    }
                }

                if (transaction != null) await transaction.CommitAsync();

                return result;
            }
            catch (Exception)
            {
                if (transaction != null) await transaction.RollbackAsync();
                throw;
            }
        }

        public virtual async Task<ModelType> UpdateAsync(EntityType item) =>
            (await UpdateAsync(new[] { item })).First();

        /// <summary>
        /// Transaction for Bulk CRUD operation
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public virtual async Task TransactionAsync(Func<DbContextType, Task> action = null)
        {
            using IDbContextTransaction transaction = await _db.Database.BeginTransactionAsync();
            try
            {

                if (action != null)
                {
                    // The action gets this same context, so its saves run inside this transaction.
                    // A new transaction is always opened, and EF Core throws if one is already
                    // running.
                    await action(_db);
                }

                await transaction.CommitAsync();
                // ClearChanges runs only after a commit. On failure the rollback runs and
                // ClearChanges is skipped.
                _db.ClearChanges();
            }
            catch (Exception)
            {
                await transaction.RollbackAsync();
                throw;
            }
        }

        /// <summary>
        /// Delete object in the database
        /// </summary>
        /// <param name="items"></param>
        /// <param name="id">string</param>
        /// <param name="where">lambda expression</param>
        /// <returns></returns>
        ///  When item id value of entity type is passed to method
        ///  !! ONLY the entity is deleted, NOT the referrer !!
        /// <exception cref="Exception"></exception>
        public virtual async Task<List<ModelType>> DeleteAsync(
            string id = null,
             Expression<Func<EntityType, bool>> where = null,
            params EntityType[] items
        )
        {
            ModelType model = null;
            List<ModelType> result = new List<ModelType>();
            using IDbContextTransaction transaction = _db.Database.CurrentTransaction is null ? await _db.Database.BeginTransactionAsync() : null;

            try
            {
                DbSet<EntityType> dbSet = _db.Set<EntityType>();

                // items wins over id, and id wins over where. With none given, nothing changes and
                // an empty list is returned.
                if (items is not null && items.Length > 0)
                {
                    foreach (EntityType item in items)
                    {
                        if (IsSoftDeletable)
                        {
                            // Soft-deletable types keep the row and are saved as Modified with
                            // IsDeleted set. Other types have the row removed.
                            SetPropertyValueIfExists(item, nameof(ISoftDeletable.IsDeleted), true);
                        }

                        _db.Entry(item).State = IsSoftDeletable ? EntityState.Modified : EntityState.Deleted;
                        await _db.SaveChangesAsync();

                        model = _mapper.Map<ModelType>(item);
                        if (model != null)
                        {
                            result.Add(model);
                        }
                    }
                }
                else
                {
                    Expression<Func<EntityType, bool>> filterBy = null;
                    if (!string.IsNullOrEmpty(id))
                    {
                        // The id path requires EntityType to implement the non-generic IEntity,
                        // since the filter casts to it.
                        filterBy = x => ((IEntity)x).Id == id;
                    }
                    else if (where != null)
                    {
                        filterBy = where;
                    }

                    if (filterBy != null)
                    {
                        // The set is queried without the IsDeleted filter, so rows already
                        // soft-deleted match again and appear in the result.
                        List<EntityType> querySet = await dbSet.Where(filterBy).ToListAsync();
                        foreach (EntityType item in querySet)
                        {
                            if (IsSoftDeletable)
                            {
                                SetPropertyValueIfExists(item, nameof(ISoftDeletable.IsDeleted), true);
                            }
                            _db.Entry(item).State = IsSoftDeletable ? EntityState.Modified : EntityState.Deleted;
                            await _db.SaveChangesAsync();
                            model = _mapper.Map<ModelType>(item);
                            if (model != null)
                            {
                                result.Add(model);
                            }
                        }
                    }
                }

                if (transaction != null) await transaction.CommitAsync();

                return result;
            }
            catch (Exception)
            {
                if (transaction != null) await transaction.RollbackAsync();
                throw;
            }
        }

        /// <summary>
        /// Delete object in the database
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        ///  When item id value of entity type is passed to method
        ///  !! ONLY the entity is deleted, NOT the referrer !!
        ///  created this method to allow addressing method thru delegate
        public virtual async Task<ModelType> DeleteAsync(string itemId) =>
            (await DeleteAsync(itemId, null))
                .FirstOrDefault();

        /// <summary>
        /// Delete object in the database
        /// </summary>
        /// <param name="itemsToDelete"></param>
        /// <returns></returns>
        ///  When item/s are passed to method
        ///  !! ONLY the items are deleted, NOT the referrers !!
        ///  created this method to allow addressing method thru delegate
        public virtual async Task<List<ModelType>> DeleteAsync(params EntityType[] itemsToDelete) =>
            await DeleteAsync(null, null, itemsToDelete);

        /// <summary>
        /// Deletes object in the database base on specified condition
        /// </summary>
        /// <param name="deleteCondition"></param>
        /// <returns></returns>
        ///  When condition is passed to method
        ///  !! ONLY the items within the condition are deleted, NOT the referrers !!
        ///  created this method to allow addressing method thru delegate
        /// <exception cref="Exception"></exception>
        public virtual async Task<List<ModelType>> DeleteAsync(Expression<Func<EntityType, bool>> deleteCondition) =>
            await DeleteAsync(null, deleteCondition);

        /// <summary>
        /// Purge object in the database
        /// </summary>
        /// <param name="items"></param>
        /// <param name="id">string</param>
        /// <param name="where">lambda expression</param>
        /// <exception cref="Exception"></exception>
        public async Task<bool> PurgeAsync(
            string id = null,
             Expression<Func<EntityType, bool>> where = null,
            params EntityType[] items
        )
        {
            using IDbContextTransaction transaction = _db.Database.CurrentTransaction is null ? await _db.Database.BeginTransactionAsync() : null;

            try
            {
                DbSet<EntityType> dbSet = _db.Set<EntityType>();

                // Purge always removes rows, whether or not the type is soft deletable.
                if (items is not null && items.Length > 0)
                {
                    foreach (EntityType item in items)
                    {
                        // begin detach local scoped item prior to update / delete
                        if (IsIEntity)
                        {
                            // IsIEntity checks the type here, while the query branch below checks
                            // each instance with ImplementsEntity.
                            _db.DetachLocalObject(item, $"{GetPropertyValueIfExists(item, nameof(IEntity.Id))}");
                        }
                        // end detach local scoped item prior to update / delete

                        _db.Entry(item).State = EntityState.Deleted;
                        await _db.SaveChangesAsync();
                    }
                }
                else
                {
                    Expression<Func<EntityType, bool>> filterBy = null;
                    if (!string.IsNullOrEmpty(id))
                    {
                        filterBy = x => ((IEntity)x).Id == id;
                    }
                    else if (where != null)
                    {
                        filterBy = where;
                    }

                    // items must also be non-null. The single-argument overloads pass an empty
                    // params array, which meets this. An explicit null items skips the delete and
                    // still returns true.
                    if (filterBy != null && items != null)
                    {
                        List<EntityType> querySet = await dbSet.Where(filterBy).ToListAsync();
                        foreach (EntityType item in querySet)
                        {
                            // begin detach local scoped item prior to update / delete
                            if (ImplementsEntity(item))
                            {
                                _db.DetachLocalObject(item, $"{GetPropertyValueIfExists(item, nameof(IEntity.Id))}");
                            }
                            // end detach local scoped item prior to update / delete

                            _db.Entry(item).State = EntityState.Deleted;
                            await _db.SaveChangesAsync();
                        }
                    }
                }
                if (transaction != null) await transaction.CommitAsync();

                // true is returned whenever nothing threw, even if no row matched.
                return true;
            }
            catch (Exception)
            {
                if (transaction != null) await transaction.RollbackAsync();
                throw;
            }
        }

        /// <summary>
        /// Purge object in the database
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        ///  Purge method is used to seek obliteration of items
        ///  Depending on the nature of the database/object, this is used to ensure the items never get
        ///  resurrected or recalled in whatever form, shape or fashion ;]
        ///  created this method to allow addressing method thru delegate ;]
        public virtual async Task<bool> PurgeAsync(string itemId) =>
            await PurgeAsync(itemId, null);

        /// <summary>
        /// Purge object in the database
        /// </summary>
        /// <param name="itemsToDelete"></param>
        /// <returns></returns>
        ///  Purge method is used to seek obliteration of items
        ///  Depending on the nature of the database/object, this is used to ensure the items never get
        ///  resurrected or recalled in whatever form, shape or fashion ;]
        ///  created this method to allow addressing method thru delegate ;]
        public virtual async Task<bool> PurgeAsync(params EntityType[] itemsToDelete) =>
            await PurgeAsync(null, null, itemsToDelete);

        /// <summary>
        /// Purge object in the database
        /// </summary>
        /// <param name="deleteCondition"></param>
        /// <returns></returns>
        ///  When condition is passed to method
        ///  created this method to allow addressing method thru delegate
        /// <exception cref="Exception"></exception>
        ///  Purge method is used to seek obliteration of items
        ///  Depending on the nature of the database/object, this is used to ensure the items never get
        ///  resurrected or recalled in whatever form, shape or fashion ;]
        ///  created this method to allow addressing method thru delegate ;]
        public virtual async Task<bool> PurgeAsync(Expression<Func<EntityType, bool>> deleteCondition) =>
            await PurgeAsync(null, deleteCondition);

        /// <summary>
        /// Leaves soft deleted entities out of the query, unless they are asked for.
        /// </summary>
        private static IQueryable<EntityType> FilterSoftDeleted(IQueryable<EntityType> query, bool getSoftDeleted) =>
            IsSoftDeletable && !getSoftDeleted ? query.Where(x => !((ISoftDeletable)x).IsDeleted) : query;

        /// <summary>
        /// Determines whether the current entity type is soft deletable.
        /// </summary>
        private static bool IsSoftDeletable
        {
            get
            {
                // Checked against the type, so every instance gets the same answer.
                return typeof(ISoftDeletable).IsAssignableFrom(typeof(EntityType));
            }
        }

        /// <summary>
        /// Determines whether the current entity type is auditable.
        /// </summary>
        private static bool IsAuditable
        {
            get
            {
                return typeof(IAuditable).IsAssignableFrom(typeof(EntityType));
            }
        }

        /// <summary>
        /// Determines whether the current entity type is an <see cref="IEntity"/>, <see cref="IEntity{TKey}"/> etc.
        /// Is the current entity type implements IEntity.
        /// </summary>
        private static bool IsIEntity
        {
            get
            {
                // Covers the non-generic IEntity and IEntity with int, long, double, char or
                // string keys. Other key types count as having no Id.
                return (
                    typeof(IEntity).IsAssignableFrom(typeof(EntityType))
                    || typeof(IEntity<int>).IsAssignableFrom(typeof(EntityType))
                    || typeof(IEntity<long>).IsAssignableFrom(typeof(EntityType))
                    || typeof(IEntity<double>).IsAssignableFrom(typeof(EntityType))
                    || typeof(IEntity<char>).IsAssignableFrom(typeof(EntityType))
                    || typeof(IEntity<string>).IsAssignableFrom(typeof(EntityType))
                );
            }
        }

        /// <summary>
        /// Determines whether a given item implements IEntity.
        /// </summary>
        private static bool ImplementsEntity(EntityType item)
        {
            // Same list as IsIEntity, but tested on the instance, so a subtype that adds one of
            // these interfaces is caught here.
            return (
                item is IEntity
                || item is IEntity<int>
                || item is IEntity<long>
                || item is IEntity<double>
                || item is IEntity<char>
                || item is IEntity<string>
            );
        }

        private static void SetPropertyValueIfExists<T>(T m, string propertyName, object value)
        {
            // The lookup uses typeof(T), the compile-time type, so a property declared only on a
            // subclass is not found and nothing is set. SetValue throws ArgumentException when the
            // value does not fit the property type.
            if (typeof(T).GetProperty(propertyName) is not null)
            {
                typeof(T).GetProperty(propertyName)?.SetValue(m, value);
            }
        }

        private static object GetPropertyValueIfExists<T>(T m, string propertyName)
        {
            // Returns null when the property is missing or holds null.
            return typeof(T).GetProperty(propertyName)?.GetValue(m);
        }

        /// <summary>
        /// The null-conditional call returns null instead of throwing when no mapper was given.
        /// </summary>
        protected internal IEnumerable<ModelType> MapToIEnumerable(IEnumerable<EntityType> model) =>
            _mapper?.Map<IEnumerable<ModelType>>(model);

        protected internal IEnumerable<object> MapToIEnumerable(IEnumerable<object> model) =>
            _mapper?.Map<IEnumerable<object>>(model);

        protected internal List<ModelType> MapToList(IEnumerable<EntityType> model) =>
            _mapper?.Map<List<ModelType>>(model);

        protected internal List<object> MapToList(IEnumerable<object> model) =>
            _mapper?.Map<List<object>>(model);

        protected internal ModelType MapToModel(EntityType model) =>
            _mapper.Map<ModelType>(model);

        protected internal object MapToModel(object model) =>
            _mapper?.Map<object>(model);
    }
}
