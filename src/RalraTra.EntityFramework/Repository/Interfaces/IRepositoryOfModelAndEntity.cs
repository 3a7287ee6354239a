using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace RalraTra.EntityFramework.Repository.Interfaces;

/// <summary>
/// Define methods to be expose by repository of entity [EntityType].
/// </summary>
/// <typeparam name="EntityType">Entity model class type to work repository with..</typeparam>
/// <typeparam name="ModelType">Model class type to convert [EntityType] used to retrive data.</typeparam>
/// <typeparam name="DbContextType">Entity's DBContext type.</typeparam>
public interface IRepositoryAsync<EntityType, ModelType, DbContextType>
{
	#region - GET ALL operation -

	/// <summary>
	/// Get list of all EntityType.
	/// </summary>
	/// <param name="include">Eager loading properties to include.</param>
	/// <param name="where">Filtering condition to apply on query.</param>
	/// <param name="select">Custom selector.</param>
	/// <param name="sortOptions">Sorting options for mapping of source and target property by name. This is required to support from client that works on JSON.</param>
	/// <param name="trackable">Track result as entity or not track as entity.</param>
	/// <param name="getSoftDeleted">Whether soft deleted entity has to be requested.</param>
	/// <returns>List of EntityType.</returns>
	Task<List<ModelType>> GetAsync(
		Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>>? include = null,
		System.Linq.Expressions.Expression<Func<EntityType, bool>>? where = null,
		Func<EntityType, ModelType>? select = null,
		RalraTra.Common.Paging.SortOptions<EntityType, ModelType>? sortOptions = null,
		bool trackable = false,
		bool getSoftDeleted = false
	);

	/// <summary>
	/// Get list of all EntityType projecting not to [ModelType] but to custom model.
	/// </summary>
	/// <param name="include">Eager loading properties to include.</param>
	/// <param name="where">Filtering condition to apply on query.</param>
	/// <param name="select">Custom selector.</param>
	/// <param name="sortOptions">Sorting options for mapping of source and target property by name. This is required to support from client that works on JSON.</param>
	/// <param name="trackable">Track result as entity or not track as entity.</param>
	/// <param name="getSoftDeleted">Whether soft deleted entity has to be requested.</param>
	/// <returns>List of EntityType as async Task.</returns>
	Task<List<TResult>> GetAsync<TResult>(
		Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>>? include = null,
		System.Linq.Expressions.Expression<Func<EntityType, bool>>? where = null,
		Func<EntityType, TResult>? select = null,
		RalraTra.Common.Paging.SortOptions<EntityType, ModelType>? sortOptions = null,
		bool trackable = false,
		bool getSoftDeleted = false
	);

	#endregion

	#region - GET OPTIONS operations -

	/// <summary>
	/// Get paged results of EntityType with support to include eager loading properties, select conditions and paging options.
	/// </summary>
	/// <param name="include">Eager loading properties to include.</param>
	/// <param name="where">Filtering condition to apply on query.</param>
	/// <param name="select">Custom selector.</param>
	/// <param name="pagingOptions">Paging quick options (RowStart, pageSize).</param>
	/// <param name="searchOptions">Search options, uses reflection to evaluate incoming request and perform adjustment on search.</param>
	/// <param name="sortOptions">Sorting options for mapping of source and target property by name. This is required to support from client that works on JSON.</param>
	/// <param name="trackable">Track result as entity or not track as entity.</param>
	/// <param name="getSoftDeleted">Whether soft deleted entity has to be requested.</param>
	/// <returns>Paged list of EntityType</returns>
	Task<RalraTra.Common.Paging.PagedResult<ModelType>> PagedAsync(
		Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>>? include = null,
		System.Linq.Expressions.Expression<Func<EntityType, bool>>? where = null,
		Func<EntityType, ModelType>? select = null,
		RalraTra.Common.Paging.PagingOptions? pagingOptions = null,
		RalraTra.Common.Paging.SearchOptions<EntityType, ModelType>? searchOptions = null,
		RalraTra.Common.Paging.SortOptions<EntityType, ModelType>? sortOptions = null,
		bool trackable = false,
		bool getSoftDeleted = false
	);

	#endregion

	#region - GET SINGLE/FIRST operations -

	/// <summary>
	/// Get single/first record of EntityType with provided inputs to [GET] operation, default = null.
	/// </summary>
	/// <param name="where">Filtering condition to apply on query.</param>
	/// <param name="include">Eager loading properties to include.</param>
	/// <param name="trackable">Track result as entity or not track as entity.</param>
	/// <returns>Single record of EntityType.</returns>
	Task<ModelType?> GetSingleOrDefaultAsync(
		System.Linq.Expressions.Expression<Func<EntityType, bool>>? where = null,
		Func<IQueryable<EntityType>, IIncludableQueryable<EntityType, object>>? include = null,
		bool trackable = false
	);

	/// <summary>
	/// Get Single/first record of default condition.
	/// </summary>
	/// <param name="where">Filtering condition to apply on query.</param>
	/// <param name="include">Eager loading properties to include.</param>
	/// <param name="trackable">Track result as entity or not track as entity.</param>
	/// <returns>Single record of EntityType.</returns>
	Task<ModelType?> GetFirstOrDefaultAsync(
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
	/// <returns>Single records identified by id of [EntityType], as async task.</returns>
	Task<ModelType?> GetByIdAsync(string id);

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
	/// Create/ Add one/many/all items of type [EntityType] and returns [ModelType].
	/// </summary>
	/// <param name="items">Items to be created of EntityType type.</param>
	/// <returns>Async Task.</returns>
	/// <exception cref="ArgumentException">Exception if items are null/empty.</exception>
	Task<List<ModelType>> CreateAsync(params EntityType[] items);

	/// <summary>
	/// Create/ add one/many/all items of type [EntityType] returns single item of [ModelType].
	/// </summary>
	/// <param name="item">Item to be created of EntityType type.</param>
	/// <returns>Async Task.</returns>
	/// <exception cref="ArgumentException">ArgumentException if item is null.</exception>
	Task<ModelType> CreateAsync(EntityType item);

	#endregion

	#region - UPDATE operations -

	/// <summary>
	/// Update one/many/all records of type [EntityType].
	/// </summary>
	/// <param name="items">Items to update of EntityType type.</param>
	/// <returns>Async task.</returns>
	/// <exception cref="ArgumentException">Exception if items are null/empty.</exception>
	Task<List<ModelType>> UpdateAsync(params EntityType[] items);

	/// <summary>
	/// Update one/many/all records of type [EntityType].
	/// </summary>
	/// <param name="item">Single item to update of EntityType type.</param>
	/// <returns>ModelType as async Task.</returns>
	/// <exception cref="ArgumentException">ArgumentException if item is null.</exception>
	Task<ModelType> UpdateAsync(EntityType item);

	#endregion

	#region - Transaction operations -

	/// <summary>
	/// Externalize transaction to repository by implementation.
	/// </summary>
	/// <param name="action">Implementation of method that accepts DbContextTye type as parameter.</param>
	Task TransactionAsync(Func<DbContextType, Task>? action = null);

	#endregion

	#region - DELETE/REMOVE operations -

	// DeleteAsync methods

	/// <summary>
	/// Delete record of EntityType, identified by provided key [id], [where] condition or items of EntityType provided.    
	/// </summary>
	/// <param name="id">Optional, Primary key value of record to be deleted.</param>
	/// <param name="where">Optional, condition to identify record to be delted.</param>
	///<param name="items">Optional, parameters to identity record to be delted.</param>
	/// <returns>Async Task</returns>
	Task<List<ModelType>> DeleteAsync(string? id = null, System.Linq.Expressions.Expression<Func<EntityType, bool>>? where = null, params EntityType[] items);

	/// <summary>
	/// Delete single record of EntityType, identified by provided key [id].    
	/// </summary>
	/// <param name="itemId">Primary key value of record to be deleted.</param>
	/// <returns>Async Task</returns>
	Task<ModelType> DeleteAsync(string itemId);

	/// <summary>
	/// Delete records of EntityType, identified by provided condition [where]
	/// </summary>        
	/// <param name="deleteCondition">Condition to identify record to be delted. </param>
	/// <returns>Async Task</returns>
	Task<List<ModelType>> DeleteAsync(System.Linq.Expressions.Expression<Func<EntityType, bool>> deleteCondition);

	/// <summary>
	/// Delete record of EntityType, identified by item[s] [itemsToDelete].    
	/// </summary>        
	/// <param name="itemsToDelte">Single/multiple items to be deleted of EntityType type.</param>
	/// <returns>Async Task</returns>
	Task<List<ModelType>> DeleteAsync(params EntityType[] itemsToDelte);

	#endregion

	#region PurgeAsync methods

	/// <summary>
	/// Soft delete record of EntityType, identified by provided key [id], [where] condition or items of EntityType provided.    
	/// </summary>
	/// <param name="id">Optional, Primary key value of record to be soft delted.</param>
	/// <param name="where">Optional, condition to identify record to be soft delted.</param>
	/// <param name="items">Optional, parameters to identity record to be soft delted.</param>
	/// <returns>Async Task</returns>
	Task<bool> PurgeAsync(string? id = null, System.Linq.Expressions.Expression<Func<EntityType, bool>>? where = null, params EntityType[] items);

	/// <summary>
	/// Soft delete single record of EntityType, identified by provided key [id].    
	/// </summary>
	/// <param name="itemId">Primary key value of record to be soft delted.</param>
	/// <returns>Async Task</returns>
	Task<bool> PurgeAsync(string itemId);

	/// <summary>
	/// Soft delete record of EntityType, identified by item[s] [itemsToDelete].    
	/// </summary>        
	/// <param name="itemsToDelte">Single/multiple items to be deleted of EntityType type.</param>
	/// <returns>Async Task</returns>
	Task<bool> PurgeAsync(params EntityType[] itemsToDelte);

	/// <summary>
	/// Soft delete records of EntityType, identified by provided condition [where]
	/// </summary>        
	/// <param name="deleteCondition">Condition to identify record to be soft delted. </param>
	/// <returns>Async Task</returns>
	Task<bool> PurgeAsync(System.Linq.Expressions.Expression<Func<EntityType, bool>> deleteCondition);

	#endregion
}
