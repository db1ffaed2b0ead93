using Npgsql;
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Data.Provider;
using System.Data;

namespace Jalvavik.Api.Data.MySql
{
    internal class NpgsqlDapperDriver : IUnitOfWorkDriver<IDbTransaction>
    {
        private readonly NpgsqlConnection _connection;
        private NpgsqlTransaction? _transaction;
        public NpgsqlDapperDriver(string connectionString)
        {
            _connection = new NpgsqlConnection(connectionString);
        }
        public UnitOfWorkDriverType DriverType => UnitOfWorkDriverType.Dapper;
        public IDbTransaction BeginTransaction()
        {
            if (_transaction == null)
            {
                if (_connection.State == ConnectionState.Closed)
                {
                    _connection.Open();
                }
                _transaction = _connection.BeginTransaction();
            }
            return _transaction;
        }

        public void CommitTransaction()
        {
            if (_transaction == null)
            {
                throw new ApiFatalException("Trying to commit a closed transaction!");
            }
            _transaction.Commit();
            _transaction = null;
        }

        public void RollbackTransaction()
        {
            if (_transaction == null)
            {
                throw new ApiFatalException("Trying to rollback a closed transaction!");
            }
            _transaction.Rollback();
            _transaction = null;
        }
    }
}
