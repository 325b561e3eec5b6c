/*
 * Exposes an optional fiscal date for an object, which may be null.
 */
using System;

namespace Scout.Common14.MaitreD
{
  public interface IFiscalDate
  {
    DateTime? ObjectFiscalDate { get; }
  }
}
