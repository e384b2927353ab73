/*
 * Lists the supported languages with fixed codes, None being zero.
 */
namespace EVVETIA.GEN.Tools
{
    public enum eSymelorLanguages
    {
        None   = 0,

        English = 1,

        French = 2,

        Chinese = 3,

        Spanish = 4,

        Czech = 5 ,

        German = 6
    }
}
