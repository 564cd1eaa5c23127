/*
 * An exception that carries a ServiceExceptionCode alongside its message and can wrap an inner
 * exception; the code is fixed at construction and exposed read-only.
 */
using System;

namespace Garvovex.JaldaRex.Repo
{
  public class ServiceException : Exception
  {
    private readonly ServiceExceptionCode _exceptionCode;

    public ServiceException(string message, ServiceExceptionCode exceptionCode)
      : base(message)
    {
      _exceptionCode = exceptionCode;
    }

    public ServiceException(string message, ServiceExceptionCode exceptionCode, Exception innerException)
      : base(message, innerException)
    {
      _exceptionCode = exceptionCode;
    }

    public ServiceExceptionCode ExceptionCode
    {
      get { return _exceptionCode; }
    }
  }
}
