/*
 * Checks that the gateway command DTOs hand every value on to the message classes that parse their
 * JSON. Fill and Value give each DataMember of a DTO a distinct non-default value, recursing into
 * List<> items. AssertKept serializes the DTO, parses that JSON with a message class's static
 * JsonDeserialization, writes it back with JsonSerialization, and compares each top-level member
 * of the result with the DTO member of the same name. Members reads both texts through the
 * JSON-to-XML reader, so each comparison is made on the same XML text form. Further facts check a
 * DTO round trip, non-ASCII text and empty controller lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using EVVETIA.Wireless.BLayer.WirelessTools;
using Multi_Segment_Gateway_Commmands;
using Multi_Segment_Gateway_Commmands.Legacy;
using Xunit;

namespace Tests.Commands
{
    // The DTO's JSON is turned into the message class (X.JsonDeserialization) as 002 and 006 do; every data
    // member the message then writes must carry the DTO's value.
    public class CommandJsonTests
    {
        // Gives every data member a value that is not its default (nested list items too).
        private static object Fill(object o, int seed)
        {
            // Only public instance members marked DataMember get a value; any other member keeps
            // its default.
            foreach (MemberInfo m in o.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance).Where(m => m.IsDefined(typeof(DataMemberAttribute))))
            {
                PropertyInfo p = m as PropertyInfo;
                FieldInfo f = m as FieldInfo;
                // Get-only properties are skipped, because SetValue would have no setter to call.
                if (p != null && p.GetSetMethod() == null) continue;
                Type t = p != null ? p.PropertyType : f.FieldType;
                // Pre-increment gives each member its own seed: Fill(o, 0) gives the first member
                // seed 1 ("v1" for a string) and the second seed 2 ("v2"), so a message member
                // taken from the wrong DTO member shows up as a mismatch.
                object v = Value(t, ++seed);
                if (p != null) p.SetValue(o, v); else f.SetValue(o, v);
            }
            return o;
        }

        private static object Value(Type t, int seed)
        {
            if (t == typeof(string)) return "v" + seed;
            if (t == typeof(bool)) return true;
            // seed % 60 keeps the seconds in 0..59; seed 61 gives 07:08:01.
            if (t == typeof(DateTime)) return new DateTime(2024, 5, 6, 7, 8, seed % 60);
            if (t == typeof(byte[])) return new byte[] { 1, 2, (byte)seed };
            // Last with a predicate throws when the enum has no non-zero value, so such an enum
            // member stops the test here.
            if (t.IsEnum) return Enum.GetValues(t).Cast<object>().Last(e => Convert.ToInt64(e) != 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(t);
                // The single list item is filled from seed * 10, so a list at seed 3 gets item
                // members with seeds 31, 32 and so on.
                list.Add(Fill(Activator.CreateInstance(t.GetGenericArguments()[0]), seed * 10));
                return list;
            }
            // 1 + seed % 100 stays in 1..100, never zero and small enough for a byte; seed 205
            // gives 6.
            if (t.IsPrimitive) return Convert.ChangeType(1 + seed % 100, t);
            // Any other type, such as a nested class that is not a List<>, gets null and so
            // carries no value to check.
            return null;
        }

        private static Dictionary<string, string> Members(string json)
        {
            // The JSON reader maps the object to a root element with one child per member; Max
            // quotas keep large documents from being refused.
            XElement root = XElement.Load(JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(json), XmlDictionaryReaderQuotas.Max));
            // e.ToString() is the whole element with its type attribute and nested items, so a
            // changed type or a changed list item fails the comparison just as a changed value
            // does.
            return root.Elements().ToDictionary(e => e.Name.LocalName, e => e.ToString());
        }

        private static void AssertKept(string dtoJson, Type messageClass)
        {
            // The null target calls JsonDeserialization as a static method, which must take the
            // DTO's JSON string as its only argument.
            object msg = messageClass.GetMethod("JsonDeserialization").Invoke(null, new object[] { dtoJson });
            string msgJson = (string)messageClass.GetMethod("JsonSerialization").Invoke(msg, null);
            Dictionary<string, string> dto = Members(dtoJson);
            // Only members the message writes are checked; DTO members that the message has no
            // place for are ignored.
            foreach (KeyValuePair<string, string> member in Members(msgJson).Where(m => m.Key != "ResetToken"))   // the gateway control makes its own
            {
                Assert.True(dto.ContainsKey(member.Key), messageClass.Name + "." + member.Key + " has no member in the DTO");
                // The check is on text, so 1 and true, or two date formats for the same moment,
                // count as different.
                Assert.True(dto[member.Key] == member.Value, messageClass.Name + "." + member.Key + ": " + dto[member.Key] + " became " + member.Value);
            }
        }

        [Fact]
        public void Command_KeepsEveryFieldOfTheMultiSegmentMessages()
        {
            Type[] classes = { typeof(uDHSP_ChannelScanReport), typeof(uDHSP_DeviceStatus), typeof(uDHSP_GatewayEventLog), typeof(uDHSP_GatewayFirmwareStoreStatus),
                typeof(uDHSP_GatewayRequest), typeof(uDHSP_GatewayRouterStatus), typeof(uDHSP_GatewayRouterIdentification), typeof(uDHSP_OTAFileTransferStatus),
                typeof(uDHSP_TransactionStatus), typeof(uDHSP_ZigbeeNetworkTopology), typeof(uDHSP_LockIdentification), typeof(uDHSP_LockStatus),
                typeof(uDHSP_DeviceSecureFirmwareUpdateInformation), typeof(uDHSP_GatewayControl),
                typeof(uDHSP_ZigBeeNetworkControl), typeof(uDHSP_LockControl), typeof(uDHSP_LockRequest) };
            Command cmd = (Command)Fill(new Command(), 0);
            // This is set after Fill because Fill would put an arbitrary small number here.
            cmd.ControllerType = (byte)eWirelessTechnology.PRIVITIX_WIRELESS_TECHNOLOGY;   // what a ZigBeeNodeID other than 0 gives
            foreach (Type c in classes)
                AssertKept(cmd.Serialize(), c);

            // The DTO must also read back from its own JSON into an object that serializes to the
            // very same text.
            Command back = Command.Deserialize(cmd.Serialize());
            Assert.Equal(cmd.Serialize(), back.Serialize());
        }

        [Fact]
        public void LegacyCommandAndLegacyCommands_KeepEveryFieldOfTheLegacyMessages()
        {
            LegacyCommand cmd = (LegacyCommand)Fill(new LegacyCommand(), 0);
            cmd.DeviceID = cmd.LockID;   // one field in XDHSP_LockRFState
            // The serialized text must hold the literal with no space after the colon.
            Assert.Contains("\"IsLegacy\":true", cmd.Serialize());
            foreach (Type c in new[] { typeof(XDHSP_GatewayRouterIdentification), typeof(XDHSP_GatewayRouterStatus), typeof(XDHSP_LockEvent), typeof(XDHSP_LockAudit),
                typeof(XDHSP_LockIdentification), typeof(XDHSP_LockRFState), typeof(XDHSP_LockStatus), typeof(XDHSP_LockUpdateProgress),
                typeof(XDHSP_MiscellaneousRequest), typeof(XDHSP_TransactionResponse), typeof(XDHSP_ZACRequest), typeof(XDHSP_ZigbeeNetworkTopology) })
                AssertKept(cmd.Serialize(), c);

            LegacyMessage[] commands = { new LegacyLockInformation(), new LegacyZigBeeNetworkControl(), new LegacyZigbeeMiscControl(), new LegacyStatusRequest(), new LegacyFirmwareUpgrade(), new LegacyLockControl() };
            Type[] classes = { typeof(XDHSP_LockConfig), typeof(XDHSP_ZigBeeNetworkControl), typeof(XDHSP_ZigbeeMiscControl), typeof(XDHSP_StatusRequest), typeof(XDHSP_FirmwareUpgrade), typeof(XDHSP_LockControl) };
            // commands[i] is checked against classes[i], so both arrays must keep the same length
            // and order.
            for (int i = 0; i < commands.Length; i++)
                AssertKept(((LegacyMessage)Fill(commands[i], 0)).Serialize(), classes[i]);
        }

        [Fact]
        public void NonAsciiTextSurvivesTheMessageJson()
        {
            var lockControl = new uDHSP_LockControl(eMultiSegmentMessageClass.Lock_Control, eWirelessTechnology.EPlex) { OperatorName = "Zoë" };
            // The 'ë' must come back unchanged after the message class writes and reads its own
            // JSON.
            Assert.Equal("Zoë", uDHSP_LockControl.JsonDeserialization(lockControl.JsonSerialization()).OperatorName);
        }

        [Fact]
        public void GatewayStatusAndIdentification_ReadBackFromTheirJson()
        {
            var status = new uDHSP_GatewayRouterStatus(eMultiSegmentMessageClass.Gateway_Status, eWirelessTechnology.EPlex) { ControllerType = 2 };
            uDHSP_GatewayRouterStatus statusBack = uDHSP_GatewayRouterStatus.JsonDeserialization(status.JsonSerialization());
            Assert.Equal(2, statusBack.ControllerType);
            // With no controllers added, the list read back is empty rather than null, for both
            // message classes.
            Assert.Empty(statusBack.GetControllerList());
            var identification = new uDHSP_GatewayRouterIdentification(eMultiSegmentMessageClass.Gateway_Identification, eWirelessTechnology.EPlex);
            Assert.Empty(uDHSP_GatewayRouterIdentification.JsonDeserialization(identification.JsonSerialization()).GetControllerList());
        }
    }
}
