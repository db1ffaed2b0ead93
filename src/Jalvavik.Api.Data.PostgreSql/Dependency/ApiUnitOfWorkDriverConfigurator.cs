/*
 * Extension that registers a PostgreSQL Dapper driver, built from a connection string, on
 * unit-of-work options.
 */
namespace Jalvavik.Api.Data.PostgreSql.Dependency;

public static class ApiUnitOfWorkDriverConfigurator
{
    public static void UseNpgsqlDriver(this ApiUnitOfWorkOptions<System.Data.IDbTransaction> options, string connectionString)
    {
        options.UseDriver(new NpgsqlDapperDriver(connectionString));
    }
}
