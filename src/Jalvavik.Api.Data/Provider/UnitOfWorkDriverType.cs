/*
 * Kinds of unit-of-work driver; Dapper is the only member.
 */
namespace Jalvavik.Api.Data.Provider;

public enum UnitOfWorkDriverType
{
    Dapper
}
