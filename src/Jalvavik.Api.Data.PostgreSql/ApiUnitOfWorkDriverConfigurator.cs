/*
 * Provides an extension method that passes a new NpgsqlDapperDriver, built from the given
 * connection string, to UseDriver on IDbTransaction unit-of-work options.
 */
using Npgsql;
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Data;
using System.Data;
using Jalvavik.Api.Data.PostgreSql;

namespace Jalvavik.Api.Data.MySql.Dependency
{
    public static class ApiUnitOfWorkDriverConfigurator
    {
        public static void UseNpgsqlDriver(this ApiUnitOfWorkOptions<IDbTransaction> options, string connectionString)
        {
            options.UseDriver(new NpgsqlDapperDriver(connectionString));
        }
    }
}
