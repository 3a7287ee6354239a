using System.Linq.Expressions;
using System.Reflection;

namespace RalraTra.Common.Paging;

/// <summary>
/// Sorting, searching and paging of queries by the model property names that a client knows.
/// </summary>
public static class QueryableExtensions
{
    /// <summary>
    /// Order query by the entity property that has the name of the model property [orderBy].
    /// </summary>
    /// <typeparam name="EntityType">Entity type of the query.</typeparam>
    /// <typeparam name="ModelType">Model type whose property is named, ignoring case.</typeparam>
    /// <param name="query">Query to order.</param>
    /// <param name="orderBy">Name of the model property; null, empty or unknown leaves the query as it is.</param>
    /// <param name="ascending">Whether to order ascending.</param>
    /// <returns>Ordered query.</returns>
    public static IQueryable<EntityType> OrderIt<EntityType, ModelType>(this IQueryable<EntityType> query, string? orderBy, bool ascending)
    {
        var property = EntityProperty<EntityType, ModelType>(orderBy);
        if (property is null)
        {
            return query;
        }

        var parameter = Expression.Parameter(typeof(EntityType), "x");
        var keySelector = Expression.Lambda(Expression.Property(parameter, property), parameter);
        var orderCall = Expression.Call(
            typeof(Queryable),
            ascending ? nameof(Queryable.OrderBy) : nameof(Queryable.OrderByDescending),
            new[] { typeof(EntityType), property.PropertyType },
            query.Expression,
            Expression.Quote(keySelector));
        return query.Provider.CreateQuery<EntityType>(orderCall);
    }

    /// <summary>
    /// Keep the entities of which any string property named in [searchable] contains [searchQuery].
    /// </summary>
    /// <typeparam name="EntityType">Entity type of the query.</typeparam>
    /// <typeparam name="ModelType">Model type whose properties are named, ignoring case.</typeparam>
    /// <param name="query">Query to filter.</param>
    /// <param name="searchQuery">Text to look for; null or empty leaves the query as it is.</param>
    /// <param name="searchable">Names of the model properties to search in.</param>
    /// <returns>Filtered query.</returns>
    public static IQueryable<EntityType> SearchIt<EntityType, ModelType>(this IQueryable<EntityType> query, string? searchQuery, IEnumerable<string>? searchable)
    {
        if (string.IsNullOrEmpty(searchQuery) || searchable is null)
        {
            return query;
        }

        var parameter = Expression.Parameter(typeof(EntityType), "x");
        var contains = typeof(string).GetMethod(nameof(string.Contains), new[] { typeof(string) })!;
        Expression? anyMatch = null;
        foreach (var property in searchable.Select(EntityProperty<EntityType, ModelType>))
        {
            if (property?.PropertyType != typeof(string))
            {
                continue;
            }

            var match = Expression.Call(Expression.Property(parameter, property), contains, Expression.Constant(searchQuery));
            anyMatch = anyMatch is null ? match : Expression.OrElse(anyMatch, match);
        }

        return anyMatch is null ? query : query.Where(Expression.Lambda<Func<EntityType, bool>>(anyMatch, parameter));
    }

    /// <summary>
    /// Get page [page] of the query, mapped by [map].
    /// </summary>
    /// <typeparam name="EntityType">Entity type of the query.</typeparam>
    /// <typeparam name="ModelType">Type the items are mapped to.</typeparam>
    /// <param name="query">Query to page.</param>
    /// <param name="map">Maps the entities of the page.</param>
    /// <param name="page">Page number, from 1.</param>
    /// <param name="pageSize">Number of items a page.</param>
    /// <returns>Paged result with the totals of the query.</returns>
    public static PagedResult<ModelType> PagedIt<EntityType, ModelType>(this IQueryable<EntityType> query, Func<IEnumerable<EntityType>, IEnumerable<ModelType>> map, int page, int pageSize)
    {
        var offset = (page - 1) * pageSize;
        var items = map(query.Skip(offset).Take(pageSize).ToList()).ToList();
        return new PagedResult<ModelType>
        {
            Items = items,
            Limit = pageSize,
            Offset = offset,
            ItemsCount = items.Count,
            TotalItemsCount = query.Count()
        };
    }

    /// <summary>
    /// Find the entity property that has the name of the model property named [modelPropertyName], ignoring case.
    /// </summary>
    private static PropertyInfo? EntityProperty<EntityType, ModelType>(string? modelPropertyName)
    {
        if (string.IsNullOrEmpty(modelPropertyName))
        {
            return null;
        }

        var modelProperty = typeof(ModelType).GetProperty(modelPropertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        return modelProperty is null ? null : typeof(EntityType).GetProperty(modelProperty.Name);
    }
}
