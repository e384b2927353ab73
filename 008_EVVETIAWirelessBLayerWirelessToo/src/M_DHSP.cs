/*
 * Holds the operator ID and name shared by DHSP gateway message wrappers, and routes message
 * access, deserialization and JSON output to the runtime subtype. The subtype is checked as
 * M_uDHSP first, then M_XDHSP. An instance of any other type gets null, false or an empty string.
 */
using System;


namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// Handles DHSP only Gateway messages
    /// </summary>
    [Serializable]
    public class M_DHSP
    {
        #region Protected Members
        protected uint m_uiOperatorID;
        protected string m_sOperatorName = string.Empty;
        #endregion


        #region Public Members
        public uint OperatorID
        {
            get { return m_uiOperatorID; }
            set { m_uiOperatorID = value; }
        }

        public string OperatorName
        {
            get { return m_sOperatorName; }
            set { m_sOperatorName = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Casts to the matched subtype so that the GetMessage visible on that subtype is the one
        /// called.
        /// </summary>
        public DHSP GetMessage()
        {
            if (this is M_uDHSP)
                return ((M_uDHSP)this).GetMessage();

            if (this is M_XDHSP)
                return ((M_XDHSP)this).GetMessage();

            return null;
        }

        public Type GetMessageType()
        {
            // The type reported is the type of whichever message the subtype returns.
            DHSP dhsp = GetMessage();
            return dhsp.GetType();
        }

        public virtual bool DeSerialize(byte[] RecvBuf, bool bUseEncryption, eWirelessTechnology eWTech)
        {
            // The encryption flag is not passed on for M_uDHSP.
            if (this is M_uDHSP)
                return ((M_uDHSP)this).DeSerialize(RecvBuf, eWTech);

            // For XDHSP, the wireless technology is invariant
            if (this is M_XDHSP)
                return ((M_XDHSP)this).DeSerialize(RecvBuf, bUseEncryption, eWirelessTechnology.EPlex);

            // Reached only when the instance is neither subtype, so nothing is parsed.
            return false;
        }

        public virtual string SerializeToJson()
        {
            if (this is M_uDHSP)
                return ((M_uDHSP)this).SerializeToJson();

            if (this is M_XDHSP)
                return ((M_XDHSP)this).SerializeToJson();

            return string.Empty;
        }
        #endregion

    }
}
