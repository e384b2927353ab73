/*
 * Holds one holiday as a start and an end date, under DataContract names that match the
 * properties.
 */
using System;
using System.Runtime.Serialization;

namespace Multi_Segment_Gateway_Commmands
{
    [Serializable]
    [DataContract(Name = "Holiday")]
    public class Holiday
    {
        [DataMember(Name = "StartDate")]
        public DateTime StartDate { get; set; }

        [DataMember(Name = "EndDate")]
        public DateTime EndDate { get; set; }
    }
}
