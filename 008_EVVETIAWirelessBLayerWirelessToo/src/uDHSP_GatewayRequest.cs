using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
	[DataContract(Name = "uDHSP_GatewayRequest")]
  [Serializable]
	public class uDHSP_GatewayRequest : uDHSP
	{
		public enum eGatewayRequestAttributes
		{
			ESGIP_ROUTE_INFO_REQUEST_TYPE = 0x1200,
		}

		[Serializable]
		public class ControllerRequestInfo
		{
			public byte m_RequestType;
		}
		
    private List<ControllerRequestInfo> m_ControllerList;

		protected override Array ClassAttributeEnumType()
		{
			eGatewayRequestAttributes eAtt = eGatewayRequestAttributes.ESGIP_ROUTE_INFO_REQUEST_TYPE;
			return Enum.GetValues(eAtt.GetType());

		}

		private byte m_RequestType;

    [DataMember(Name = "GatewayRequest")]
		public byte RequestType
		{
			get { return m_RequestType; }
			set { m_RequestType = value; }
		}

      
    /// <summary>
    /// Constructor.
    /// </summary>
    public uDHSP_GatewayRequest(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech)
      : base(eMessageID, eWTech)
    {
      Init(eWTech);
    }

    protected override void Init(eWirelessTechnology eWTech)
    {
      base.Init(eWTech);
    }

    /// <summary>
    /// This method is used to generically add items to the internal data structures of this class
    /// instead of specifying each time the explicit DATA class.
    /// </summary>
    /// <param name="ri">request info to add</param>
    /// <returns></returns>
    public bool AddToList(ControllerRequestInfo ri)
    {
      bool bRetVal = true;
      try
      {
        if (ri == null)
        {
          bRetVal = false;
        }
        else
        {
          RequestType = ri.m_RequestType;
          if (m_ControllerList == null)
            m_ControllerList = new List<ControllerRequestInfo>();
          if (!ExistInList())
          {
            m_ControllerList.Add(ri);
          }
          else
            bRetVal = false;
        }

      }
      catch (Exception E)
      {
        bRetVal = false;
        throw new Exception("uDHSP_GatewayRequest - Public Add failed:", E);
      }

      return bRetVal;
    }


    /// <summary>
    /// Converted the object into a serialized JSON representation.
    /// </summary>
    /// <returns> JSON serialized string</returns>
    public string JsonSerialization()
    {
      string jsonMessage = string.Empty;
      try
      {
        using (MemoryStream stream = new MemoryStream())
        {
          DataContractJsonSerializer ser = new DataContractJsonSerializer(this.GetType());
          ser.WriteObject(stream, this);
          jsonMessage = System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }
      }
      catch (Exception E)
      {
        throw new Exception("uDHSP_GatewayRequest:JsonSerialization failed: ", E);
      }
      return jsonMessage;
    }

    /// <summary>
    /// Deserializes the JSON data string into an object instance.
    /// </summary>
    /// <param name="jsonString">JSON data string</param>
    /// <returns>uDHSP_GatewayRequest object</returns>
    public static uDHSP_GatewayRequest JsonDeserialization(string jsonString)
    {
      uDHSP_GatewayRequest uDHSPMessage = null;
      try
      {
        // Convert data string to data object
        byte[] byteArray = new byte[Encoding.UTF8.GetByteCount(jsonString)];
        System.Text.Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, byteArray, 0);
        using (MemoryStream ms = new MemoryStream(byteArray))
        {
          DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(uDHSP_GatewayRequest));
          uDHSPMessage = (uDHSP_GatewayRequest)ser.ReadObject(ms);
        }
      }
      catch (Exception E)
      {
        throw new Exception("uDHSP_GatewayRequest:JsonDeserialization failed: ", E);
      }

      return uDHSPMessage;
    }


		private static bool IsEqualController(ControllerRequestInfo obj)
		{
			bool equal = false;

			return equal;
		}

		private bool ExistInList()
		{
			if (m_ControllerList.Find(IsEqualController) != null)
				return true;
			return false;
		}
		
    /// <summary>
    /// Depending on the Message type these is the number of elements contained in the Message
    /// </summary>
    /// <returns></returns>
    protected override int GetMessageItemCT()
    {
			if (m_ControllerList != null)
				return m_ControllerList.Count;
			return 1;
    }

    /// <summary>
    /// Maps an incoming attribute value into the class
    /// structure (data + config)
    /// </summary>
    /// <param name="ID">attribute ID</param>
    /// <param name="oData">attribute payload</param>
    /// <param name="iIndex">item index</param>
    /// <returns>True success, false in error</returns>
    protected override bool MapFromAttributs(ushort ID, object oData, ushort iIndex)
    {
      bool bRetVal = true;
      try
			{
				if (ID == 0xF000)
				{
					byte[] bTemp = (byte[])oData;
					object temp = TransactionID;
					DeSerialize(ref bTemp, Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref temp);
					TransactionID = Convert.ToUInt32(temp);
					bRetVal = true;
				}
				else
				{
					if (ID == (ushort)eGatewayRequestAttributes.ESGIP_ROUTE_INFO_REQUEST_TYPE)
					{
						string theHexString = (string)HexEncoder.ToString((byte[])oData);
						RequestType = Convert.ToByte(theHexString, 16);
					}
				}
      }
      catch (Exception E)
      {
        bRetVal = false;
        throw new Exception("uDHSP_GatewayRequest:MapFromattribute failed: ", E);
      }

      return bRetVal;
    }


    /// <summary>
    /// Maps the class structure (data + config) into an outgoing
    /// attribute value
    /// </summary>
    /// <param name="ID">attribute ID</param>
    /// <param name="oData">attribute value</param>
    /// <param name="AType">attribute type</param>
    /// <param name="iIndex">item index</param>
    /// <returns>True success, false in error</returns>
		protected override bool MapToAttributs(ushort ID, ref object oData, ref eAttributeTypes AType, ushort iIndex)
    {
      bool bRetVal = true;
      try
			{
				if (m_ControllerList != null && m_ControllerList.Count > iIndex)
				{
					ControllerRequestInfo cri = m_ControllerList[iIndex];
					if (cri != null)
					{
						RequestType = cri.m_RequestType;
					}
					else
						bRetVal = false;
				}

				if (ID != (ushort)eGatewayRequestAttributes.ESGIP_ROUTE_INFO_REQUEST_TYPE)
					bRetVal = false;
				else
				{
					oData = RequestType;
					AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
				}
      }
      catch (Exception E)
      {
        bRetVal = false;
        throw new Exception("uDHSP_GatewayRequest:MapToAttributs failed: ", E);
      }
      return bRetVal;
		}
	}
}
