/*
 * Holds the unit-of-work driver; UseDriver replaces any earlier one, and Driver stays null until
 * set.
 */
using Jalvavik.Api.Data.Provider;

namespace Jalvavik.Api.Data;

public class ApiUnitOfWorkOptions<TTransaction>
{
    public IUnitOfWorkDriver<TTransaction>? Driver { get; private set; }

    public void UseDriver(IUnitOfWorkDriver<TTransaction> driver)
    {
        Driver = driver;
    }
}
