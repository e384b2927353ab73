/*
 * Groups numeric key error codes into five categories: canceled, expired, no access, other and
 * wrong room. Every enum has NO_ERROR as 0. Apart from 0, no code appears in more than one enum,
 * so a nonzero code is defined in at most one category.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// Canceled-key codes: 149, 150 and 212.
    /// </summary>
    public enum eKeyErrorsCanceled:int
    {
        NO_ERROR = 0,
        KEY_CANCELED_LEVEL = 149,
        KEY_CANCELED_KEY = 150,
        KEY_CANCELED_ID = 212,
    }

    /// <summary>
    /// Expiry codes run in sequence from 139 to 141.
    /// </summary>
    public enum eKeyErrorsExpired:int
    {
        NO_ERROR = 0,
        KEY_EXPIRY_WRONG_DATE = 139,
        KEY_EXPIRY_WRONG_TIME = 140,
        KEY_EXPIRED = 141,
    }

    /// <summary>
    /// The no-access codes are scattered from 105 to 207. The member names are ordinal and are not
    /// the codes themselves.
    /// </summary>
    public enum eKeyErrorsNoAccess:int
    {
        NO_ERROR = 0,
        ACCESS_DENIED1 = 105,
        ACCESS_DENIED2 = 112,
        ACCESS_DENIED3 = 113,
        ACCESS_DENIED4 = 118,
        ACCESS_DENIED5 = 119,
        ACCESS_DENIED6 = 121,
        ACCESS_DENIED7 = 130,
        ACCESS_DENIED8 = 131,
        ACCESS_DENIED9 = 133,
        ACCESS_DENIED10 = 134,
        ACCESS_DENIED11 = 135,
        ACCESS_DENIED12 = 136,
        ACCESS_DENIED13 = 137,
        ACCESS_DENIED14 = 138,
        ACCESS_DENIED17 = 151,
        ACCESS_DENIED18 = 152,
        ACCESS_DENIED19 = 153,
        ACCESS_DENIED20 = 154,
        ACCESS_DENIED21 = 155,
        ACCESS_DENIED22 = 156,
        ACCESS_DENIED23 = 157,
        ACCESS_DENIED24 = 158,
        ACCESS_DENIED25 = 161,
        ACCESS_DENIED26 = 162,
        ACCESS_DENIED27 = 165,
        ACCESS_DENIED28 = 166,
        ACCESS_DENIED29 = 167,
        ACCESS_DENIED30 = 168,
        ACCESS_DENIED31 = 169,
        ACCESS_DENIED32 = 200,
        ACCESS_DENIED33 = 201,
        ACCESS_DENIED34 = 202,
        ACCESS_DENIED35 = 203,
        ACCESS_DENIED36 = 204,
        ACCESS_DENIED37 = 205,
        ACCESS_DENIED38 = 206,
        ACCESS_DENIED39 = 207,
    }

    /// <summary>
    /// These codes cover 116, 170–174, 186 and 216–221.
    /// </summary>
    public enum eKeyErrorsOthers:int
    {
        NO_ERROR = 0,
        WRONG_ROOM_PROPERTY_ID = 116,
        KEYERROR_OTHERS1 = 170,
        KEYERROR_OTHERS2 = 171,
        KEYERROR_OTHERS3 = 172,
        KEYERROR_OTHERS4 = 173,
        KEYERROR_OTHERS5 = 174,
        KEYERROR_KEY_VALID_NON_OPENINIG = 186,
        KEYERROR_OTHERS7 = 216,
        KEYERROR_OTHERS8 = 217,
        KEYERROR_OTHERS9 = 218,
        KEYERROR_OTHERS10 = 219,
        KEYERROR_OTHERS11 = 220,
        KEYERROR_OTHERS12 = 221,
    }

    /// <summary>
    /// WRONG_ROOM (123) is the only error code in this category.
    /// </summary>
    public enum eKeyErrorsWrongRoom:int
    {
        NO_ERROR = 0,
        WRONG_ROOM = 123,
    }        
}
