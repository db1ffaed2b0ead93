/*
 * Integration tests for the Npgsql driver against POSTGRES_CONNECTION. Each test instance keys its
 * transaction and tags its rows with a fresh Guid, so tests share no open transaction and count no
 * one else's rows. Run reuses whatever transaction is open under that key, and the tests rely on
 * this to check commit, rollback, read-only refusal and the rules for ending keys.
 */
using System;
using System.Data;
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Data.PostgreSql.Dependency;
using Jalvavik.Api.Data.Provider;
using Npgsql;
using Xunit;

namespace Jalvavik.Api.Data.PostgreSql.Tests;

public class NpgsqlDapperDriverTests
{
    private readonly IUnitOfWorkDriver<IDbTransaction> _driver = NewDriver();
    private readonly string _name = Guid.NewGuid().ToString();

    /// <summary>
    /// Creating the table commits, so every test starts with no transaction open under its key.
    /// </summary>
    public NpgsqlDapperDriverTests()
    {
        Run("CREATE TABLE IF NOT EXISTS items (name text)");
        _driver.CommitTransaction(_name);
    }

    private static IUnitOfWorkDriver<IDbTransaction> NewDriver()
    {
        var options = new ApiUnitOfWorkOptions<IDbTransaction>();
        options.UseNpgsqlDriver(Environment.GetEnvironmentVariable("POSTGRES_CONNECTION")!);
        return options.Driver!;
    }

    // Runs sql in the driver's open transaction, or in a new one; {0} stands for this test's row.
    private object? Run(string sql, bool readOnly = false)
    {
        using var command = _driver.BeginTransaction(_name, readOnly).Connection!.CreateCommand();
        // {0} becomes the quoted Guid, e.g. name = '<guid>', matching only this test's rows.
        command.CommandText = string.Format(sql, $"'{_name}'");
        return command.ExecuteScalar();
    }

    [Fact]
    public void CommitKeepsTheRowsAndBeginReturnsTheOpenTransaction()
    {
        Assert.Same(_driver.BeginTransaction(_name, false), _driver.BeginTransaction(_name, false));
        Run("INSERT INTO items VALUES ({0})");
        _driver.CommitTransaction(_name);
        Assert.Equal(1L, Run("SELECT count(*) FROM items WHERE name = {0}"));
    }

    [Fact]
    public void RollbackDropsTheRows()
    {
        Run("INSERT INTO items VALUES ({0})");
        _driver.RollbackTransaction(_name);
        Assert.Equal(0L, Run("SELECT count(*) FROM items WHERE name = {0}"));
    }

    [Fact]
    public void ReadOnlyTransactionReadsButPostgreSqlRefusesWrites()
    {
        Assert.Equal(0L, Run("SELECT count(*) FROM items WHERE name = {0}", true));
        // No readOnly flag is passed, but Begin returns the read-only transaction still open from
        // the line above, so the insert is refused.
        var refusal = Assert.Throws<PostgresException>(() => Run("INSERT INTO items VALUES ({0})"));
        Assert.Equal("25006", refusal.SqlState);
    }

    [Fact]
    public void EndingAnEndedTransactionThrowsButEndingNoneBegunDoesNot()
    {
        var driver = NewDriver();
        driver.CommitTransaction("none");
        driver.RollbackTransaction("none");
        driver.BeginTransaction("ended", false);
        driver.CommitTransaction("ended");
        // Only keys that were begun and then ended throw; the never-begun "none" key was ignored
        // above.
        Assert.Throws<ApiFatalException>(() => driver.CommitTransaction("ended"));
        Assert.Throws<ApiFatalException>(() => driver.RollbackTransaction("ended"));
    }
}
