namespace EVVETIA.GEN.Server.Tools
{
    /// <summary>
    /// Audit manager held by GenericClassBase and CMarshalByRefObjectBase; they only construct it.
    /// </summary>
    public class CAuditManager
    {
        public CAuditManager()
        {
        }
    }
}
