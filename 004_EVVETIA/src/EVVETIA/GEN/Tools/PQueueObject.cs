using System;

namespace EVVETIA.GEN.Tools
{
    /// <summary>
    /// An item of a priority queue: PriorityComparer puts the smaller iPriority first and, within one
    /// priority, the greater nCount first.
    /// </summary>
    [Serializable]
    public class PQueueObject
    {
        public int iPriority;
        public int nCount;
    }
}
