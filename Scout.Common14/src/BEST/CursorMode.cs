/*
 * Two ways for a cursor to advance: recordId or dateSeconds.
 */
namespace Scout.Common14.BEST
{
  public enum CursorMode
  {
    recordId,
    dateSeconds
  }
}
