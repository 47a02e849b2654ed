namespace pelvatec.App_Code
{
    /// <summary>
    /// The key and IV manager that AppSettings creates with its other per-instance state. Nothing
    /// in the client calls a member of it.
    /// </summary>
    public sealed class MCrypt
    {
    }
}
