namespace pelvatec.App_Code
{
    /// <summary>
    /// The protocols the client connects over with OpenVPN.
    /// </summary>
    public enum ProtocolEnum
    {
        UDP,
        TCP
    }
}
