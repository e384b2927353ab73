namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    using System;
    using System.Runtime.InteropServices;

    [Serializable]
    public class XDHSP_MessageDeliveryStatus : XDHSP
    {
        /// <summary>
        /// eDHSP_MessageDeliveryStatus attributes
        /// </summary>
        public enum eMessageDeliveryStatus
        {
            /// <summary>
            /// eDHSP_GWY MAC
            /// </summary>
            ESGIP_GWYMAC = 0x2801,
            /// <summary>
            /// eDHSP_MessageDeliveryStatus:Delivery Status
            /// </summary>
            ESGIP_MSGDELIVSTATUS = 0x2802,
            /// <summary>
            /// eDHSP_MessageDeliveryStatus:Trans ID
            /// </summary>
            ESGIP_MSGTRANSID = 0x2803,
            /// <summary>
            /// No attribute.
            /// </summary>
            ESGIP_GWYCONNNONE = 0x2000
        }

        public enum eDeliveryStatus
        {
            DELIVEREDTOHUB,
            HUB_OFFLINE,
            MSG_EXPIRED,
            MSG_ACKFAILED = 4, // This can be interpreted as to mean we listen but Hub could not ack
            UNDEFINED = 99,
        }

        private eDeliveryStatus m_eDeliveryStatus = eDeliveryStatus.UNDEFINED;
        private byte[] m_GWYMAC = new byte[6];

        public eDeliveryStatus DeliveryStatus
        {
            get { return m_eDeliveryStatus; }
            set { m_eDeliveryStatus = value; }
        }

        public byte[] GWYMAC
        {
            get { return m_GWYMAC; }
            set { m_GWYMAC = value; }
        }

        public XDHSP_MessageDeliveryStatus(eLegacyMessageClass eMessageID)
                : base(eMessageID)
        {
            Init(eWirelessTechnology.EPlex);
        }

        /// <summary>
        /// Common Instantiated Members
        /// </summary>
        /// <param name="eWTech">Wireless Technology</param>
        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
        }


        protected override System.Array ClassAttributeEnumType() 
        { 
            eMessageDeliveryStatus T = eMessageDeliveryStatus.ESGIP_GWYCONNNONE;
            return Enum.GetValues(T.GetType());
        }


        /// <summary>
        /// Return 1, because this child class of XDHSP overrides MapFromAttributs
        /// </summary>
        /// <returns> 1 </returns>
        protected override int GetMessageItemCT()
        {
            return 1; // Always return at least 1, because this child class of XDHSP overrides MapFromAttributs 
        }

        /// <summary>
        ///     Set Values 0f 0xff0a Attribute
        /// </summary>
        /// <param name="ID">Attribute ID</param>
        /// <param name="oData">Data stored as a byte string.</param>
        /// <param name="iIndex">Index in the datagram to start at, the serialized attributes are not always at the beggining of the datagram</param>
        /// <returns>True On Success</returns>
        protected override bool MapFromAttributs(ushort ID, object oData, ushort iIndex)
        {
            bool bRetVal = true;

            try
            {
                eMessageDeliveryStatus eAttribute = (eMessageDeliveryStatus)ID;
                switch (eAttribute)
                {
                    case eMessageDeliveryStatus.ESGIP_MSGDELIVSTATUS:
                        byte[] output = (byte[])oData;
                        byte target = 0;
                        object targetType = target;

                        DeSerialize(ref output, 1, target.GetType(), ref targetType);
                        target = Convert.ToByte(targetType);

                        DeliveryStatus = (eDeliveryStatus)target;
                        break;

                    case eMessageDeliveryStatus.ESGIP_GWYMAC:
                        GWYMAC = new byte[6];
                        GWYMAC = (byte[])oData;
                        break;

                    case eMessageDeliveryStatus.ESGIP_MSGTRANSID:
                        output = (byte[])oData;
                        targetType = TransactionID;

                        DeSerialize(ref output, Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref targetType);
                        TransactionID = Convert.ToUInt32(targetType);
                        break;

                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                bRetVal = false;
                throw new Exception("eDHSP_GatewayConnectionStatus:MapFromAttributs failed: ", e);
            }
            return bRetVal;
        }

        /// <summary>
        /// Map Device Status Report to Attriubte
        /// </summary>
        /// <param name="ID">Attribute ID</param>
        /// <param name="oData">Data</param>
        /// <param name="AType">Attribute Type</param>
        /// <param name="iIndex">index</param>
        /// <returns>True OnSuccess</returns>
        protected override bool MapToAttributs(ushort ID, ref object oData, ref eAttributeTypes AType, ushort iIndex)
        {
            bool bRetVal = true;
            try
            {
                eMessageDeliveryStatus eAttribute = (eMessageDeliveryStatus)ID;

                switch (eAttribute)
                {
                    case eMessageDeliveryStatus.ESGIP_GWYMAC:
                        oData = m_GWYMAC;
                        AType = eAttributeTypes.ZCL_OCTET_STRING_ATTRIBUTE_TYPE;
                        break;

                    case eMessageDeliveryStatus.ESGIP_MSGDELIVSTATUS:
                        AType = eAttributeTypes.ZCL_BITMAP8_ATTRIBUTE_TYPE;
                        byte tempbyt = (byte)DeliveryStatus;
                        oData = tempbyt;
                        break;

                    case eMessageDeliveryStatus.ESGIP_MSGTRANSID:
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        uint uiTranID = TransactionID;
                        oData = uiTranID;
                        break;

                    default:
                        bRetVal = false;
                        break;
                }
            }
            catch (Exception e)
            {
                bRetVal = false;
                throw new Exception("eDHSP_MessageDeliveryStatus:MapToAttributs failed: ", e);
            }
            return bRetVal;
        }
    }
}
