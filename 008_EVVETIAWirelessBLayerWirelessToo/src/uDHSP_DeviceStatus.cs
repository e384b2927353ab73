using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
  [DataContract(Name = "uDHSP_DeviceStatus")]
  [Serializable]
  public class uDHSP_DeviceStatus : uDHSP
  {
    public enum eDeviceStatusAttributes
    {
      ESGIP_DEVICE_STATUS_NODE_ID = 0x1500,
      ESGIP_DEVICE_STATUS_ONLINE = 0x1501
    }

    private bool m_Online;

    [DataMember(Name = "Online")]
    public bool Online
    {
      get { return m_Online; }
      set { m_Online = value; }
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public uDHSP_DeviceStatus(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech)
      : base(eMessageID, eWTech)
    {
      Init(eWTech);
    }

    protected override void Init(eWirelessTechnology eWTech)
    {
      base.Init(eWTech);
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
        throw new Exception("uDHSP_DeviceStatus:JsonSerialization failed: ", E);
      }
      return jsonMessage;
    }

    /// <summary>
    /// Deserializes the JSON data string into an object instance.
    /// </summary>
    /// <param name="jsonString">JSON data string</param>
    /// <returns>uDHSP_DeviceStatus object</returns>
    public static uDHSP_DeviceStatus JsonDeserialization(string jsonString)
    {
      uDHSP_DeviceStatus uDHSPMessage = null;
      try
      {
        // Convert data string to data object
        byte[] byteArray = new byte[System.Text.Encoding.UTF8.GetByteCount(jsonString)];
        System.Text.Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, byteArray, 0);
        using (MemoryStream ms = new MemoryStream(byteArray))
        {
          DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(uDHSP_DeviceStatus));
          uDHSPMessage = (uDHSP_DeviceStatus)ser.ReadObject(ms);
        }
      }
      catch (Exception E)
      {
        throw new Exception("uDHSP_DeviceStatus:JsonDeserialization failed: ", E);
      }

      return uDHSPMessage;
    }

    protected override Array ClassAttributeEnumType()
    {
      eDeviceStatusAttributes eAtt = eDeviceStatusAttributes.ESGIP_DEVICE_STATUS_NODE_ID;
      return Enum.GetValues(eAtt.GetType());

    }

    /// <summary>
    /// Depending on the Message type these is the number of elements contained in the Message
    /// </summary>
    /// <returns></returns>
    protected override int GetMessageItemCT()
    {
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
        }
        else
        {
          eDeviceStatusAttributes eID = (eDeviceStatusAttributes)ID;
          switch (eID)
          {
            case eDeviceStatusAttributes.ESGIP_DEVICE_STATUS_NODE_ID:
              {
                byte[] bTemp = (byte[])oData;
                object temp = NodeID;
                DeSerialize(ref bTemp, Marshal.SizeOf(NodeID), NodeID.GetType(), ref temp);
                NodeID = Convert.ToUInt16(temp);
                break;
              }

            case eDeviceStatusAttributes.ESGIP_DEVICE_STATUS_ONLINE:
              {
                byte[] bTemp = (byte[])oData;
                Online = Convert.ToBoolean(bTemp[0]); 
                break;
              }
            default:
              bRetVal = false;
              break;
          }
        }
      }
      catch (Exception E)
      {
        bRetVal = false;
        throw new Exception("uDHSP_DeviceStatus:MapFromAttributs failed: ", E);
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
        eDeviceStatusAttributes eID = (eDeviceStatusAttributes)ID;
        switch (eID)
        {
          case eDeviceStatusAttributes.ESGIP_DEVICE_STATUS_NODE_ID:
            {
              oData = NodeID;
              AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
              break;
            }

          case eDeviceStatusAttributes.ESGIP_DEVICE_STATUS_ONLINE:
            {
              oData = Online;
              AType = eAttributeTypes.ZCL_BOOLEAN_ATTRIBUTE_TYPE;
              break;
            }
          default:
            bRetVal = false;
            break;
        }

      }
      catch (Exception E)
      {
        bRetVal = false;
        throw new Exception("uDHSP_DeviceStatus:MapToAttributs failed: ", E);
      }
      return bRetVal;
    }
	}
}
