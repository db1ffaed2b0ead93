/*
 * Demonstrates the Npgsql unit-of-work driver against POSTGRES_CONNECTION: it stores the arguments
 * in a committed transaction, rolls back a second insert, and reads back in a read-only
 * transaction that refuses a write. It then shows that ending an already-ended key throws
 * ApiFatalException.
 */
using System;
using System.Data;
using System.Linq;
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Data;
using Jalvavik.Api.Data.PostgreSql.Dependency;
using Npgsql;

var options = new ApiUnitOfWorkOptions<IDbTransaction>();
options.UseNpgsqlDriver(Environment.GetEnvironmentVariable("POSTGRES_CONNECTION")!);
var driver = options.Driver!;
Console.WriteLine($"driver: {driver.DriverType}");

const string insert = "INSERT INTO example_items VALUES (@item)";
var write = driver.BeginTransaction("store", false);
Command(write, "CREATE TABLE IF NOT EXISTS example_items (name text)").ExecuteNonQuery();
// Each argument is inserted as one row, so with two arguments stored is 2.
var stored = args.Sum(item => Command(write, insert, item).ExecuteNonQuery());
driver.CommitTransaction("store");
Console.WriteLine($"inserted {stored} rows, committed");

var discarded = Command(driver.BeginTransaction("discard", false), insert, "discarded").ExecuteNonQuery();
driver.RollbackTransaction("discard");
Console.WriteLine($"inserted {discarded} row, rolled back");

var read = driver.BeginTransaction("read", true);
Console.WriteLine($"read back: {Command(read, "SELECT string_agg(name, ', ') FROM example_items").ExecuteScalar()}");
try
{
    Command(read, insert, "refused").ExecuteNonQuery();
}
catch (PostgresException e)
{
    Console.WriteLine($"write refused: {e.SqlState} {e.MessageText}");
}
// Ending the "read" key here is what makes the commit below throw.
driver.RollbackTransaction("read");

try
{
    driver.CommitTransaction("read");
}
catch (ApiFatalException e)
{
    Console.WriteLine($"{nameof(ApiFatalException)}: {e.Message}");
}

// Binds the command to the transaction's own connection and always adds the item parameter, even
// for SQL that ignores it.
NpgsqlCommand Command(IDbTransaction transaction, string sql, string item = "") =>
    new(sql, (NpgsqlConnection)transaction.Connection!, (NpgsqlTransaction)transaction) { Parameters = { new("item", item) } };
