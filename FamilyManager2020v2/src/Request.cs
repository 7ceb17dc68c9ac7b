using System.Threading;

namespace FamilyManager2020v2
{
/// <summary>
/// What the pane asks the handler to do. None, the zero value, means nothing is pending.
/// </summary>
public enum RequestId
{
  None = 0,
  Select = 1
}

// https://thebuildingcoder.typepad.com/blog/2014/09/planar-face-annotations-and-k-nearest-neighbour-excercise.html#8.4
public class Request
{
  /// <summary>
  /// Kept as an int so that Interlocked can swap it atomically.
  /// </summary>
  private int m_request = (int)RequestId.None;

  public RequestId Take()
  {
    // Returns the pending request and resets it to None, so each request is taken at most once.
    return (RequestId)Interlocked.Exchange(
      ref m_request, (int)RequestId.None );
  }
  public void Make( RequestId request )
  {
    // Overwrites any request not yet taken.
    Interlocked.Exchange( ref m_request, (int)request );
  }
}
}
