/*
 * Lists attribute type codes and the category codes that stand in for a byte width when no fixed
 * width applies. ZigbeeAttribute.GetAttributeLength converts a type code into a width or one of
 * these categories.
 */
using System;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// Codes are hex type identifiers, not sizes. Types of the same width differ by steps of 8, for
    /// example 0x08, 0x10 and 0x18 for the one-byte types.
    /// </summary>
    public enum eAttributeTypes:int
    {
        ZCL_NO_DATA_ATTRIBUTE_TYPE = 0,

        // Ztack ZCL attribute types - PS: Donot use in CAN/Network layer
        // Single Byte attributes
        ZCL_DATA8_ATTRIBUTE_TYPE = 0x08,
        ZCL_BOOLEAN_ATTRIBUTE_TYPE = 0x10,
        ZCL_BITMAP8_ATTRIBUTE_TYPE = 0x18,
        ZCL_INT8U_ATTRIBUTE_TYPE = 0x20,
        ZCL_INT8S_ATTRIBUTE_TYPE = 0x28,
        ZCL_ENUM8_ATTRIBUTE_TYPE = 0x30,

        // Double Byte attributes
        ZCL_DATA16_ATTRIBUTE_TYPE = 0x09,
        ZCL_BITMAP16_ATTRIBUTE_TYPE = 0x19,
        ZCL_INT16U_ATTRIBUTE_TYPE = 0x21,
        ZCL_INT16S_ATTRIBUTE_TYPE = 0x29,
        ZCL_ENUM16_ATTRIBUTE_TYPE = 0x31,

        // Triple Byte attributes
        ZCL_DATA24_ATTRIBUTE_TYPE = 0x0A,
        /// <summary>
        /// GetAttributeLength has no case for the three-byte types, so they fall through to -4.
        /// </summary>
        ZCL_BITMAP24_ATTRIBUTE_TYPE = 0x1A,
        ZCL_INT24U_ATTRIBUTE_TYPE = 0x22,
        ZCL_INT24S_ATTRIBUTE_TYPE = 0x2A,

        // Four Byte attributes
        ZCL_DATA32_ATTRIBUTE_TYPE = 0x0B,
        ZCL_BITMAP32_ATTRIBUTE_TYPE = 0x1B,
        ZCL_INT32U_ATTRIBUTE_TYPE = 0x23,
        ZCL_INT32S_ATTRIBUTE_TYPE = 0x2B,

        // Single(4 byte) or Double (8-byte) floating point attributes
        ZCL_FLOAT_SEMI_ATTRIBUTE_TYPE = 0x38,
        /// <summary>
        /// The floating-point types also fall through to -4 in GetAttributeLength.
        /// </summary>
        ZCL_FLOAT_SINGLE_ATTRIBUTE_TYPE = 0x39,
        ZCL_FLOAT_DOUBLE_ATTRIBUTE_TYPE = 0x3A,

        // Variable length Data type attributes
        ZCL_OCTET_STRING_ATTRIBUTE_TYPE = 0x41,
        /// <summary>
        /// GetAttributeLength returns -1 for this type and for the octet string.
        /// </summary>
        ZCL_CHAR_STRING_ATTRIBUTE_TYPE = 0x42,    
        ZCL_LONG_OCTET_STRING_ATTRIBUTE_TYPE = 0x43,
        ZCL_LONG_CHAR_STRING_ATTRIBUTE_TYPE = 0x44,    
        ZCL_STRUCTURE_ATTRIBUTE_TYPE = 0x4C,

        // Time based Attributes
        ZCL_TIME_OF_DAY_ATTRIBUTE_TYPE = 0xE0,
        ZCL_DATE_ATTRIBUTE_TYPE = 0xE1,

        // Identifier Attributes
        ZCL_CLUSTER_ID_ATTRIBUTE_TYPE = 0xE8,
        ZCL_ATTRIBUTE_ID_ATTRIBUTE_TYPE = 0xE9,
        ZCL_BACNET_OID_ATTRIBUTE_TYPE = 0xEA,

        // Other Attributes
        ZCL_IEEE_ADDRESS_ATTRIBUTE_TYPE = 0xF0,        
        /// <summary>
        /// This custom type is the only one GetAttributeLength maps to -2.
        /// </summary>
        EPLEX_CUSTOM_BLOB_ATTRIBUTE_TYPE = 0xfe,
        ZCL_UNKNOWN_ATTRIBUTE_TYPE = 0xff,
    }

    /// <summary>
    /// These are the non-positive results of GetAttributeLength. Zero means no data, and each
    /// negative value names a size category instead of a byte count.
    /// </summary>
    public enum eAttributeDataCategories
    {
        ZCL_NO_DATA_ATTRIBUTE = 0, 
        ZCL_CHAR_or_OCTET_STRING_ATTRIBUTE = -1,
        EPLEX_CUSTOM_BLOB_ATTRIBUTE = -2,
        /// <summary>
        /// A single value of -3 covers long strings and structures, so callers can't tell those
        /// apart from the length alone.
        /// </summary>
        ZCL_LONG_CHAR_or_LONG_OCTET_STRING_or_STRUCTURE_ATTRIBUTE = -3,
        /// <summary>
        /// The value -4 is what GetAttributeLength returns from its default branch.
        /// </summary>
        TYPE_NOT_HANDLED = -4,
    }
}
