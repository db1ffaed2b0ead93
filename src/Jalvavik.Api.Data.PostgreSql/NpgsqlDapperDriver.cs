/*
 * Provides a PostgreSQL unit-of-work driver that shares one connection and at most one open
 * transaction across calls. BeginTransaction opens the connection and the transaction lazily, and
 * CommitTransaction or RollbackTransaction ends the transaction and closes the connection.
 */
using System.Data;
using Npgsql;
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Data.Provider;


namespace Jalvavik.Api.Data.PostgreSql;

internal class NpgsqlDapperDriver : IUnitOfWorkDriver<IDbTransaction>
{
    private readonly NpgsqlConnection _connection;
    private NpgsqlTransaction? _transaction;
    /// <summary>
    /// Set once a transaction has been started and never cleared, so it tells apart "never began"
    /// from "already ended".
    /// </summary>
    private bool _transactionCreated = false;

    public NpgsqlDapperDriver(string connectionString)
    {
        _connection = new NpgsqlConnection(connectionString);
    }

    public UnitOfWorkDriverType DriverType => UnitOfWorkDriverType.Dapper;

    public IDbTransaction BeginTransaction(string key, bool readOnly)
    {
        // Later calls return the existing transaction, so readOnly only takes effect on the call
        // that creates it.
        if (_transaction is null)
        {
            if (_connection.State == ConnectionState.Closed)
            {
                _connection.Open();
            }
            _transaction = _connection.BeginTransaction();
            if (readOnly)
            {
                using (var cmd = _connection.CreateCommand())
                {
                    cmd.Transaction = _transaction;
                    cmd.CommandText = "SET TRANSACTION READ ONLY;";
                    cmd.ExecuteNonQuery();
                }
            }
            _transactionCreated = true;
        }
        return _transaction;
    }

    public void CommitTransaction(string key)
    {
        // Ending when no transaction was ever begun just closes the connection; ending again after
        // one was begun and ended throws.
        if (_transaction is null && _transactionCreated)
        {
            throw new ApiFatalException("Trying to commit a closed transaction!");
        }
        if (_transaction is not null)
        {
            _transaction.Commit();
            _transaction = null;
        }
        _connection.Close();
    }

    public void RollbackTransaction(string key)
    {
        if (_transaction is null && _transactionCreated)
        {
            throw new ApiFatalException("Trying to rollback a closed transaction!");
        }
        if (_transaction is not null)
        {
            _transaction.Rollback();
            _transaction = null;
        }
        _connection.Close();
    }
}
