/*
 * A data-contract record of one weekly lock schedule, written to and read from JSON under the
 * member names given in each DataMember attribute. It holds only data and runs no checks of its
 * own: the day flags, minute bounds and both modes are stored exactly as they are set, so a start
 * after the end or minutes past a day are kept as given.
 */
using System;
using System.Runtime.Serialization;

namespace Multi_Segment_Gateway_Commmands
{
    /// <summary>A weekly time window of a lock. Number 1 is the "always" schedule.</summary>
    [Serializable]
    [DataContract(Name = "Schedule")]
    public class Schedule
    {
        [DataMember(Name = "Number")]
        public int Number { get; set; }

        /// <summary>
        /// The seven day flags are independent booleans, so any mix of days, or none at all, can be
        /// set.
        /// </summary>
        [DataMember(Name = "Sunday")]
        public bool Sunday { get; set; }

        [DataMember(Name = "Monday")]
        public bool Monday { get; set; }

        [DataMember(Name = "Tuesday")]
        public bool Tuesday { get; set; }

        [DataMember(Name = "Wednesday")]
        public bool Wednesday { get; set; }

        [DataMember(Name = "Thursday")]
        public bool Thursday { get; set; }

        [DataMember(Name = "Friday")]
        public bool Friday { get; set; }

        [DataMember(Name = "Saturday")]
        public bool Saturday { get; set; }

        /// <summary>Start, in minutes after midnight.</summary>
        [DataMember(Name = "StartTotalMinutes")]
        public int StartTotalMinutes { get; set; }

        /// <summary>End, in minutes after midnight.</summary>
        [DataMember(Name = "EndTotalMinutes")]
        public int EndTotalMinutes { get; set; }

        [DataMember(Name = "PassageMode")]
        public PassageModes PassageMode { get; set; }

        [DataMember(Name = "ScheduleMode")]
        public ScheduleModes ScheduleMode { get; set; }
    }
}
