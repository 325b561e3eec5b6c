/*
 * Contracts for a file pipe: a source raises OnFile with digest data, a destination handles a key
 * with origin and file, and endpoints start and stop.
 */
using System;
using System.IO;

namespace Scout.Common14.Pipe
{
  public enum State
  {
    Stopped,
    Running
  }

  public interface ISource
  {
    event Func<Endpoint.FileDigestData, Endpoint.FileDigestResult> OnFile;
  }

  public interface IDestination
  {
    Endpoint.FileDigestResult OnFile(string key, FileInfo origin, FileInfo file);
  }

  public interface IEndpoint
  {
    void Start();
    void Stop();
  }
}
