/*
 * Holds the outcome of an asynchronous secure-connection attempt: either the established SslStream
 * or the exception that ended the attempt. Each constructor sets only one field, so the other
 * property returns null.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;

namespace lorraNo
{
  public class SecureConnectionResults
  {
    private SslStream secureStream;
    private Exception asyncException;

    internal SecureConnectionResults( SslStream sslStream)
    {
      this.secureStream = sslStream;
    }

    internal SecureConnectionResults(Exception exception)
    {
      this.asyncException = exception;
    }

    public Exception AsyncException
    {
      get
      {
        return this.asyncException;
      }
    }

    public SslStream SecureStream
    {
      get
      {
        return this.secureStream;
      }
    }
  }
}
