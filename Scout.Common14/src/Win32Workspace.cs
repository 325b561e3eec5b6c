namespace Scout.Common14
{
    /// <summary>
    /// The local side of a workspace; the job context holds one, and no job fills it yet.
    /// </summary>
    public class Win32Workspace
    {
    }
}
