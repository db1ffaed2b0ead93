/*
 * Message-only exception; the driver throws it when an ended transaction is ended again.
 */
namespace Jalvavik.Api.Core.Exceptions;

public class ApiFatalException : System.Exception
{
    public ApiFatalException(string message) : base(message)
    {
    }
}
