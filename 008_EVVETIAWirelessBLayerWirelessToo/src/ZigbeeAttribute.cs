/*
 * Maps an attribute type code to its fixed byte width, or to a negative category code when the
 * width isn't fixed or the type isn't handled. The negative codes match the values of
 * eAttributeDataCategories.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    public static class ZigbeeAttribute
    {
        /// <summary>
        /// Returns 1, 2 or 4 for fixed-size types. Example: ZCL_INT16U_ATTRIBUTE_TYPE (0x21) gives
        /// 2. It returns 0 for the no-data type and a negative category for everything else.
        /// </summary>
        public static int GetAttributeLength(eAttributeTypes AttributeType)
        {
            int length = 0;

            switch (AttributeType)
            {
                case eAttributeTypes.ZCL_NO_DATA_ATTRIBUTE_TYPE:
                    length = 0;
                    break;
                case eAttributeTypes.ZCL_DATA8_ATTRIBUTE_TYPE:
                case eAttributeTypes.ZCL_BOOLEAN_ATTRIBUTE_TYPE:
                case eAttributeTypes.ZCL_BITMAP8_ATTRIBUTE_TYPE:
                case eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE:
                case eAttributeTypes.ZCL_INT8S_ATTRIBUTE_TYPE:
                case eAttributeTypes.ZCL_ENUM8_ATTRIBUTE_TYPE:
                    length = 1;
                    break;
                case eAttributeTypes.ZCL_DATA16_ATTRIBUTE_TYPE:
                case eAttributeTypes.ZCL_ENUM16_ATTRIBUTE_TYPE:
                case eAttributeTypes.ZCL_BITMAP16_ATTRIBUTE_TYPE:
                case eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE:
                case eAttributeTypes.ZCL_INT16S_ATTRIBUTE_TYPE:
                case eAttributeTypes.ZCL_CLUSTER_ID_ATTRIBUTE_TYPE:
                case eAttributeTypes.ZCL_ATTRIBUTE_ID_ATTRIBUTE_TYPE:
                    length = 2;
                    break;
                case eAttributeTypes.ZCL_BITMAP32_ATTRIBUTE_TYPE:
                case eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE:
                case eAttributeTypes.ZCL_INT32S_ATTRIBUTE_TYPE:
                    length = 4;
                    break;
                case eAttributeTypes.ZCL_OCTET_STRING_ATTRIBUTE_TYPE:
                case eAttributeTypes.ZCL_CHAR_STRING_ATTRIBUTE_TYPE:
                    // The value -1 equals
                    // eAttributeDataCategories.ZCL_CHAR_or_OCTET_STRING_ATTRIBUTE and marks a
                    // variable-length string whose size isn't known from the type alone.
                    length = -1;
                    break;
                case eAttributeTypes.ZCL_LONG_OCTET_STRING_ATTRIBUTE_TYPE:
                case eAttributeTypes.ZCL_LONG_CHAR_STRING_ATTRIBUTE_TYPE:
                    // The value -3 is shared with the structure type below, matching the single
                    // combined category in eAttributeDataCategories.
                    length = -3;
                    break;
                case eAttributeTypes.EPLEX_CUSTOM_BLOB_ATTRIBUTE_TYPE:
                    // The value -2 is the custom blob category.
                    length = -2;
                    break;
                case eAttributeTypes.ZCL_STRUCTURE_ATTRIBUTE_TYPE:
                    length = -3;
                    break;
                // This case gives the same 4 as the other four-byte types.
                case eAttributeTypes.ZCL_DATA32_ATTRIBUTE_TYPE:
                    length = 4;
                    break;
                // Any unlisted type gets -4 (TYPE_NOT_HANDLED). This includes the 24-bit,
                // floating-point, time, date, IEEE address and unknown types.
                default:
                    length = -4;
                    break;

            }

            return length;
        }
    }
}
