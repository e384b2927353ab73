/*
 * Orders PQueueObject items so that a lower iPriority sorts first. Among equal priorities, a
 * larger nCount sorts first. A null item compares equal to anything.
 */
using System;
using System.Collections;

namespace EVVETIA.GEN.Tools
{
	/// <summary>
	/// Summary description for PriorityComparer.
	/// </summary>
    [Serializable]
    public class PriorityComparer : IComparer
    {
        
        int IComparer.Compare(Object x, Object y)
        {
            //http://www.microsoft.com/belux/nl/msdn/magazine/columns/cutting_edge/default.mspx?pull=/library/en-us/dncuttingedge/html/cuttingedge06162003.asp
            
            PQueueObject x_obj = (PQueueObject)x;
            PQueueObject y_obj = (PQueueObject)y;

            if (object.Equals(x_obj, null) || object.Equals(y_obj, null))
                return 0;
            if (x_obj.iPriority< y_obj.iPriority)//a smaller numerical priority indicates a greater priority.
                return (-1);	//-1 indicates lesser!!!
            else
                if (x_obj.iPriority == y_obj.iPriority)
            {
                // Example: (priority 1, count 5) against (1, 3) returns -1. Against (1, 7) it
                // falls through to the final return 1.
                if (x_obj.nCount == y_obj.nCount)
                    return 0;
                if (x_obj.nCount > y_obj.nCount)
					return (-1);
            }

            else
                if (x_obj.iPriority > y_obj.iPriority)
                return (1);
				
			return (1);
        }

    }
}
