/*
 * Checks the byte image that LockProgramming.Create builds from lock settings. Lock builds
 * settings with two schedules, one holiday, a master credential, ten users with PINs (four of them
 * with cards) and one card-only user. Records splits the image into length-prefixed records and
 * checks each record's trailing XOR byte. Height walks one user tree stored across the user
 * records and checks both the key order and the balance written in each node. The last fact checks
 * that too many schedules are refused.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Multi_Segment_Gateway_Commmands;
using Multi_SegmentRESTLibrary;
using Xunit;

namespace Tests.Commands
{
    public class LockProgrammingTests
    {
        private static Credential User(long id, string pin, string hex = "")
        {
            return new Credential { ID = id, UserType = UserTypes.User, PIN = pin, HEX = hex, ValidFrom = new DateTime(2024, 1, 1), ValidTo = new DateTime(2030, 1, 1) };
        }

        private static LockSettings Lock()
        {
            LockSettings s = new LockSettings { LockType = LockTypes.ML20, DoorGroupName = "Group", DoorName = "Door 1", DoorNumber = 12, DeviceID = 7, PinLength = 7, UnlockTime = 5, DoorHeldOpenTime = 30, Key = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray() };
            s.Schedules.Add(new Schedule { Number = 1 });
            s.Schedules.Add(new Schedule { Number = 5, Monday = true, StartTotalMinutes = 480, EndTotalMinutes = 1020, ScheduleMode = ScheduleModes.Both });
            s.Holidays.Add(new Holiday { StartDate = new DateTime(2025, 12, 24), EndDate = new DateTime(2025, 12, 26) });
            s.Credentials.Add(new Credential { ID = 1, UserType = UserTypes.Master, PIN = "1234567", HEX = "0x0A0B" });
            string[] pins = { "5000", "1000", "7000", "3000", "9000", "2000", "8000", "4000", "6000", "1500" };
            for (int i = 0; i < pins.Length; i++)
                s.Credentials.Add(User(10 + i, pins[i], i % 3 == 0 ? "0x" + (0xA10 + (i * 37) % 11).ToString("X") : null));
            s.Credentials.Add(User(30, "", "0x1F"));   // card-only user: no PIN, left out of the user list
            return s;
        }

        private static List<byte[]> Records(byte[] image)
        {
            List<byte[]> records = new List<byte[]>();
            // Byte i is a length n, and the record runs n + 1 bytes including that length byte, so
            // the loop steps by n + 1; a length byte of 0x05 gives a 6-byte record.
            for (int i = 0; i < image.Length; i += image[i] + 1)
            {
                byte[] r = image.Skip(i).Take(image[i] + 1).ToArray();
                // A truncated last record yields fewer bytes from Take and fails here.
                Assert.Equal(image[i] + 1, r.Length);
                byte lrc = 0;
                // The XOR covers every byte of the record except the last one, the length byte
                // included.
                for (int j = 0; j < r.Length - 1; j++) lrc ^= r[j];
                Assert.True(lrc == r[r.Length - 1], "LRC of record at offset " + i);
                records.Add(r);
            }
            return records;
        }

        // Walks the tree given by child index pairs at [left] and [left+2]; checks key order and the written balance.
        private static int Height(Dictionary<int, byte[]> users, int index, int left, Func<byte[], string> key, int balanceShift, List<string> inOrder)
        {
            // 0xFFFF marks a missing child; an empty subtree has height 0 and a leaf has height 1.
            if (index == 0xFFFF) return 0;
            byte[] r = users[index];
            // Child indexes are big-endian: the left one at [left] and [left + 1], the right one
            // at [left + 2] and [left + 3].
            int l = Height(users, r[left] * 256 + r[left + 1], left, key, balanceShift, inOrder);
            // The key is added between the two subtrees, so an ordered search tree gives a sorted
            // list.
            inOrder.Add(key(r));
            int rt = Height(users, r[left + 2] * 256 + r[left + 3], left, key, balanceShift, inOrder);
            int nibble = (r[42] >> balanceShift) & 0x0F;
            // A node with only a left child has rt - l = 0 - 1 = -1, written as nibble 0x0F; 0 and
            // 1 are written as they are.
            int written = nibble == 0x0F ? -1 : nibble;
            Assert.Equal(rt - l, written);
            // Every node's two subtree heights may differ by one at most.
            Assert.InRange(rt - l, -1, 1);
            return Math.Max(l, rt) + 1;
        }

        [Fact]
        public void Create_WritesCheckedRecordsAndBalancedUserTrees()
        {
            LockSettings settings = Lock();
            List<byte[]> records = Records(LockProgramming.Create(settings));

            // Byte 1 is the record type; a 0x30 record names its section in ASCII at bytes 2..9.
            int userList = records.FindIndex(r => r[1] == 0x30 && System.Text.Encoding.ASCII.GetString(r, 2, 8) == "USERLIST");
            // The user records start two records after the USERLIST header and run while the type
            // stays 0x34; the first is the root record, and the others are keyed by the big-endian
            // index at bytes 3 and 4.
            List<byte[]> userFile = records.Skip(userList + 2).TakeWhile(r => r[1] == 0x34).ToList();
            byte[] root = userFile[0];
            Dictionary<int, byte[]> users = userFile.Skip(1).ToDictionary(r => r[3] * 256 + r[4]);
            // Ten records, one for each user with a PIN; the card-only user adds none.
            Assert.Equal(10, users.Count);

            List<string> pins = new List<string>();
            // The PIN tree starts at root bytes 38-39, keys on bytes 6..9 and keeps its balance in
            // the low nibble of byte 42.
            Height(users, root[38] * 256 + root[39], 38, r => BitConverter.ToString(r, 6, 4), 0, pins);
            Assert.Equal(10, pins.Count);
            // The keys are strings of equal length, so ordinal order is their byte order.
            Assert.Equal(pins.OrderBy(p => p, StringComparer.Ordinal), pins);
            // Index 1 holds the first user of Lock(), PIN 5000, so indexes follow the input order
            // while the tree gives the sorted order.
            Assert.Equal("00-00-50-00", BitConverter.ToString(users[1], 6, 4));

            List<string> cards = new List<string>();
            // The card tree starts at root bytes 34-35, keys on the 11 bytes at 10..20 and keeps
            // its balance in the high nibble of byte 42.
            Height(users, root[34] * 256 + root[35], 34, r => BitConverter.ToString(r, 10, 11), 4, cards);
            // Four cards, from i = 0, 3, 6 and 9; the card-only user is not in this tree.
            Assert.Equal(4, cards.Count);
            // a short card number is padded to 22 hex digits like the master's
            Assert.Equal("A1-00-00-00-00-00-00-00-00-00-00", BitConverter.ToString(users[1], 10, 11));

            // one real schedule and the "always" one at record 15, one holiday
            int sch = records.FindIndex(r => r[1] == 0x30 && System.Text.Encoding.ASCII.GetString(r, 2, 8) == "SCHEDULE");
            List<byte[]> schedules = records.Skip(sch + 2).TakeWhile(r => r[1] == 0x34).ToList();
            Assert.Equal(16, schedules.Count);
            // Bytes 8..11 hold schedule 5's start and end big-endian: 480 minutes as 0x01E0 and
            // 1020 as 0x03FC.
            Assert.Equal(new byte[] { 0x02, 0x01, 0xE0, 0x03, 0xFC, 0x03 }, schedules[0].Skip(6).Take(6).ToArray());
            Assert.Equal(0x0F, schedules[15][4]);
        }

        [Fact]
        public void Create_RefusesMoreThanFifteenSchedulesBesideAlways()
        {
            LockSettings settings = Lock();
            // Fifteen more schedules, numbered 102 to 116, are added to the two that Lock()
            // already has; ThrowsAny accepts an exception of any type.
            for (int n = 2; n <= 16; n++) settings.Schedules.Add(new Schedule { Number = 100 + n });
            Assert.ThrowsAny<Exception>(() => LockProgramming.Create(settings));
        }
    }
}
