using System;

namespace Multi_Segment_Gateway_Commmands
{
    /// <summary>Lock model; chooses the model code of the IDENTITY file and the ML20-only settings.</summary>
    [Serializable]
    public enum LockTypes
    {
        ML100 = 0,
        MLMax,
        PremiumLock,
        Touchscreen,
        Cypress,
        ML20,
        ML15
    }

    [Serializable]
    public enum UserTypes
    {
        Master = 0,
        Manager,
        User,
        Guest
    }

    /// <summary>The door's function; chooses the function code of the IDENTITY file.</summary>
    [Serializable]
    public enum FunctionTypes
    {
        RegularAccess = 0,
        Lockdown,
        RestrictAccess,
        AudioMessages,
        ReaderOnly
    }

    /// <summary>Present-3 (P3) mode of an ML20 lock.</summary>
    [Serializable]
    public enum Present3Modes
    {
        Disabled = 0,
        ElecBuzzerAudio,
        AudioOnly
    }

    [Serializable]
    public enum PassageModes
    {
        None = 0,
        Manual,
        Unlock
    }

    [Serializable]
    public enum ScheduleModes
    {
        None = 0,
        Deadbolt,
        Latchbolt,
        Both
    }
}
