/*
 * Contract for drivers that open, commit and roll back transactions identified by string keys.
 */
namespace Jalvavik.Api.Data.Provider;

public interface IUnitOfWorkDriver<TTransaction>
{
    UnitOfWorkDriverType DriverType { get; }

    TTransaction BeginTransaction(string key, bool readOnly);

    void CommitTransaction(string key);

    void RollbackTransaction(string key);
}
