using Microsoft.EntityFrameworkCore.Query;
using RalraTra.Primitives.Types.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace RalraTra.EntityFramework.Repository.V2.Interfaces;

/// <summary>
/// Define async methods to be expose by repository of entity [EntityType].
/// </summary>
/// <typeparam name="EntityType">Entity model class type.</typeparam>
/// <typeparam name="DbContextType">Entity's DBContext type.</typeparam>
public interface IRepositoryAsync<EntityType, DbContextType>
{
    #region - GET ALL operation -

    /// <summary>
    /// Get list of all EntityType projected by selector.
    /// </summary>
    /// <param name="include">Eager loading properties to include.</param>
    /// <param name="where">Filtering condition to apply on query.</param>
    /// <param name="select">Custom selector.</param>
    /// <param name="orderBy">Ordering key selector.</param>
    /// <param name="orderDirection">Ordering direction.</param>
    /// <param name="trackable">Track result as entity or not track as entity.</param>
    /// <param name="getSoftDeleted">Whether soft deleted entity has to be requested.</param>
    /// <returns>List of projected items as async Task.</returns>
    Task<List<object>> GetAsync(
        Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>>? include = null,
        System.Linq.Expressions.Expression<Func<EntityType, bool>>? where = null,
        Func<EntityType, object>? select = null,
        System.Linq.Expressions.Expression<Func<EntityType, object>>? orderBy = null,
        OrderDirection orderDirection = OrderDirection.Ascending,
        bool trackable = false,
        bool getSoftDeleted = false
    );

    /// <summary>
    /// Get list of all EntityType as items of TResult.
    /// </summary>
    /// <param name="include">Eager loading properties to include.</param>
    /// <param name="where">Filtering condition to apply on query.</param>
    /// <param name="select">Custom selector.</param>
    /// <param name="orderBy">Ordering key selector.</param>
    /// <param name="orderDirection">Ordering direction.</param>
    /// <param name="trackable">Track result as entity or not track as entity.</param>
    /// <param name="getSoftDeleted">Whether soft deleted entity has to be requested.</param>
    /// <returns>List of TResult as async Task.</returns>
    Task<List<TResult>> GetAsync<TResult>(
        Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>>? include = null,
        System.Linq.Expressions.Expression<Func<EntityType, bool>>? where = null,
        Func<EntityType, object>? select = null,
        System.Linq.Expressions.Expression<Func<EntityType, object>>? orderBy = null,
        OrderDirection orderDirection = OrderDirection.Ascending,
        bool trackable = false,
        bool getSoftDeleted = false
    );

    #endregion

    #region - GET OPTIONS operations -

    /// <summary>
    /// Get paged results of EntityType with support to include eager loading properties, select conditions, ordering and paging options.
    /// </summary>
    /// <param name="include">Eager loading properties to include.</param>
    /// <param name="where">Filtering condition to apply on query.</param>
    /// <param name="select">Custom selector.</param>
    /// <param name="pagingOptions">Paging quick options (RowStart, pageSize).</param>
    /// <param name="orderBy">Ordering key selector.</param>
    /// <param name="orderDirection">Ordering direction.</param>
    /// <param name="trackable">Track result as entity or not track as entity.</param>
    /// <param name="getSoftDeleted">Whether soft deleted entity has to be requested.</param>
    /// <returns>Paged list of projected items as async task.</returns>
    Task<RalraTra.Common.Paging.PagedResult<object>> PagedAsync(
        Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>>? include = null,
        System.Linq.Expressions.Expression<Func<EntityType, bool>>? where = null,
        Func<EntityType, object>? select = null,
        RalraTra.Common.Paging.PagingOptions? pagingOptions = null,
        System.Linq.Expressions.Expression<Func<EntityType, object>>? orderBy = null,
        OrderDirection orderDirection = OrderDirection.Ascending,
        bool trackable = false,
        bool getSoftDeleted = false
    );

    /// <summary>
    /// Get paged results of EntityType as items of TResult.
    /// </summary>
    /// <param name="include">Eager loading properties to include.</param>
    /// <param name="where">Filtering condition to apply on query.</param>
    /// <param name="select">Custom selector.</param>
    /// <param name="pagingOptions">Paging quick options (RowStart, pageSize).</param>
    /// <param name="orderBy">Ordering key selector.</param>
    /// <param name="orderDirection">Ordering direction.</param>
    /// <param name="trackable">Track result as entity or not track as entity.</param>
    /// <param name="getSoftDeleted">Whether soft deleted entity has to be requested.</param>
    /// <returns>Paged list of TResult as async task.</returns>
    Task<RalraTra.Common.Paging.PagedResult<TResult>> PagedAsync<TResult>(
        Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>>? include = null,
        System.Linq.Expressions.Expression<Func<EntityType, bool>>? where = null,
        Func<EntityType, object>? select = null,
        RalraTra.Common.Paging.PagingOptions? pagingOptions = null,
        System.Linq.Expressions.Expression<Func<EntityType, object>>? orderBy = null,
        OrderDirection orderDirection = OrderDirection.Ascending,
        bool trackable = false,
        bool getSoftDeleted = false
    );

    #endregion

    #region - GET SINGLE/FIRST operations -

    /// <summary>
    /// Get single record of EntityType matching the condition, default = null.
    /// </summary>
    /// <param name="where">Filtering condition to apply on query.</param>
    /// <param name="include">Eager loading properties to include.</param>
    /// <param name="trackable">Track result as entity or not track as entity.</param>
    /// <returns>Single record of EntityType as async Task.</returns>
    Task<EntityType?> GetSingleOrDefaultAsync(
        System.Linq.Expressions.Expression<Func<EntityType, bool>>? where = null,
        Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>>? include = null,
        bool trackable = false
    );

    /// <summary>
    /// Get first record of EntityType matching the condition, default = null.
    /// </summary>
    /// <param name="where">Filtering condition to apply on query.</param>
    /// <param name="include">Eager loading properties to include.</param>
    /// <param name="trackable">Track result as entity or not track as entity.</param>
    /// <returns>First record of EntityType as async Task.</returns>
    Task<EntityType?> GetFirstOrDefaultAsync(
        System.Linq.Expressions.Expression<Func<EntityType, bool>>? where = null,
        Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>>? include = null,
        bool trackable = false
    );

    #endregion

    #region - QUERYABLE operations -

    /// <summary>
    /// Get set of EntityType.
    /// </summary>
    /// <param name="include">Eager loading properties to include.</param>
    /// <param name="trackable">Track result as entity or not track as entity.</param>
    /// <returns>Queryable base entity.</returns>
    IQueryable<EntityType> GetQueryable(
        Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>>? include = null,
        bool trackable = false
    );

    #endregion

    #region - GET BY ID methods -

    /// <summary>
    /// Get record identified by primary key [ID].
    /// </summary>
    /// <param name="id">Primary key value as string.</param>
    /// <returns>Single record identified by id of [EntityType], as async task.</returns>
    Task<EntityType?> GetByIdAsync(string id);

    #endregion

    #region COUNT method -

    /// <summary>
    /// Get count of [EntityType], with argument as [?Where] condition to filter items to be counted, as async task
    /// </summary>
    /// <param name="where">Filtering condition</param>
    /// <returns>Count of EntityType.</returns>
    Task<long> GetCountAsync(System.Linq.Expressions.Expression<Func<EntityType, bool>>? where = null);

    #endregion

    #region - CREATE/ADD operations -

    /// <summary>
    /// Create/ Add one/many/all items of type [EntityType].
    /// </summary>
    /// <param name="items">Items to be created of EntityType type.</param>
    /// <returns>Async Task.</returns>
    Task CreateAsync(params EntityType[] items);

    #endregion

    #region - UPDATE operations -

    /// <summary>
    /// Update one/many/all records of type [EntityType].
    /// </summary>
    /// <param name="items">Items to update of EntityType type.</param>
    /// <returns>Async task.</returns>
    Task UpdateAsync(params EntityType[] items);

    #endregion

    #region - Transaction operations -

    /// <summary>
    /// Externalize transaction to repository by implementation.
    /// </summary>
    /// <param name="action">Implementation of method that accepts DbContextType type as parameter.</param>
    Task TransactionAsync(Func<DbContextType, Task>? action = null);

    #endregion

    #region SoftDeleteAsync methods

    /// <summary>
    /// Soft delete record of EntityType, identified by provided key [id], [where] condition or items of EntityType provided.
    /// </summary>
    /// <param name="id">Optional, Primary key value of record to be soft deleted.</param>
    /// <param name="where">Optional, condition to identify record to be soft deleted.</param>
    /// <param name="items">Optional, items to be soft deleted.</param>
    /// <returns>Async Task</returns>
    Task SoftDeleteAsync(string? id = null, System.Linq.Expressions.Expression<Func<EntityType, bool>>? where = null, params EntityType[] items);

    /// <summary>
    /// Soft delete single record of EntityType, identified by provided key [id].
    /// </summary>
    /// <param name="itemId">Primary key value of record to be soft deleted.</param>
    /// <returns>Async Task</returns>
    Task SoftDeleteAsync(string itemId);

    /// <summary>
    /// Soft delete records of EntityType, identified by provided condition [where]
    /// </summary>
    /// <param name="deleteCondition">Condition to identify records to be soft deleted.</param>
    /// <returns>Async Task</returns>
    Task SoftDeleteAsync(System.Linq.Expressions.Expression<Func<EntityType, bool>> deleteCondition);

    /// <summary>
    /// Soft delete record of EntityType, identified by item[s] [itemsToDelete].
    /// </summary>
    /// <param name="itemsToDelte">Single/multiple items to be soft deleted of EntityType type.</param>
    /// <returns>Async Task</returns>
    Task SoftDeleteAsync(params EntityType[] itemsToDelte);

    #endregion

    #region DeleteAsync methods

    /// <summary>
    /// Delete record of EntityType, identified by provided key [id], [where] condition or items of EntityType provided.
    /// </summary>
    /// <param name="id">Optional, Primary key value of record to be deleted.</param>
    /// <param name="where">Optional, condition to identify record to be deleted.</param>
    /// <param name="items">Optional, items to be deleted.</param>
    /// <returns>Async Task</returns>
    Task DeleteAsync(string? id = null, System.Linq.Expressions.Expression<Func<EntityType, bool>>? where = null, params EntityType[] items);

    /// <summary>
    /// Delete single record of EntityType, identified by provided key [id].
    /// </summary>
    /// <param name="itemId">Primary key value of record to be deleted.</param>
    /// <returns>Async Task</returns>
    Task DeleteAsync(string itemId);

    /// <summary>
    /// Delete record of EntityType, identified by item[s] [itemsToDelete].
    /// </summary>
    /// <param name="itemsToDelte">Single/multiple items to be deleted of EntityType type.</param>
    /// <returns>Async Task</returns>
    Task DeleteAsync(params EntityType[] itemsToDelte);

    /// <summary>
    /// Delete records of EntityType, identified by provided condition [where]
    /// </summary>
    /// <param name="deleteCondition">Condition to identify records to be deleted.</param>
    /// <returns>Async Task</returns>
    Task DeleteAsync(System.Linq.Expressions.Expression<Func<EntityType, bool>> deleteCondition);

    #endregion
}
