/*
 * Reads the raw SMBIOS table that Windows keeps in the registry and copies the BIOS and system
 * strings into the static Type0 and Type1 objects. SMBiosRead hands the first structure to
 * Type_0_Read and the next one, at the offset that call returns, to Type_1_Read; neither checks
 * the type byte. Both readers split a structure into its formatted area and the NUL-separated
 * strings after it. They report failure as -1, so SMBiosRead can return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace BIOSUpdate {
    public class SMBIOS_Type_0 {
        public String BIOSVendor;
        public String BIOSVersion;
        public String BIOSReleaseDate;
    }
    public class SMBIOS_Type_1 {
        public String Manufacturer;
        public String ProductName;
        public String Version;
        public String SerialNumber;
        public String UUID;
        public String SKUNumber;
        public String Family;
    }
    public static class SMBiosReader {
        public static SMBIOS_Type_0 Type0 = new SMBIOS_Type_0();
        public static SMBIOS_Type_1 Type1 = new SMBIOS_Type_1();

        public static bool SMBiosRead() {
            // A missing key on this path throws instead of returning false.
            using RegistryKey hk = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\mssmbios\Data");
            byte[] Data = (byte[])hk.GetValue("SMBiosData");
            // The first structure is read from offset 8, leaving the first 8 bytes of the value
            // unparsed.
            int iType_0_Start = 0,
                iType_1_Start = 8;
            // Type0 and Type1 are created where they are declared, so the readers fill them in
            // place.
            if (iType_0_Start != -1 )
                iType_0_Start = Type_0_Read(Data, iType_1_Start);
            // Type_1_Read runs only if Type_0_Read returned the start of the next structure. A -1
            // from either makes the whole read false, though fields set before the failure stay
            // set.
            if (iType_0_Start != -1 )
                iType_0_Start = Type_1_Read(Data, iType_0_Start);
            if (iType_0_Start == -1) return false;
            else return true;
        }

        private static int Type_0_Read(byte[] bData, int iTypeStart) {
            try {
                int               Length;
                Byte[]            fixed_data,string_data;
                // The byte after the type holds the length of the formatted area, header included,
                // so the strings start right after it.
                Length            = Convert.ToInt32(bData[iTypeStart+1]);
                fixed_data        = new Byte[Length];
                Array.Copy(bData, iTypeStart, fixed_data, 0, Length);

                // Scans for the two NULs that end the string area. For a structure at 8 with
                // length 24 followed by A\0B\0\0, the scan stops at 35, the strings are bytes 32
                // to 34, and the method returns 37, the start of the next structure. A structure
                // with no strings is followed directly by 00 00, so its string area is empty.
                int i = iTypeStart + Length;
                while (i < bData.Length) { 
                    if(bData[i] == 0x00 && bData[i+1] == 0x00) {                       
                        break;
                    }
                    i ++;
                }
                string_data = new Byte[i - (iTypeStart + Length)];
                Array.Copy(bData, iTypeStart + Length, string_data, 0, i - (iTypeStart + Length));

                List<String> strs = new List<String>();
                List<Byte> strBytes = new List<byte>();
                foreach (byte b in string_data) {
                    if (b != 0x00) {
                        strBytes.Add(b);
                        continue;
                    }
                    // Each NUL ends one string, so strs[n] is string number n+1 in file order.
                    strs.Add(Encoding.Default.GetString(strBytes.ToArray()));
                    strBytes.Clear();
                }
                strs.Add(Encoding.Default.GetString(strBytes.ToArray()));
                // Each field of the formatted area holds the number of its string, 0 for none.
                Func<int, String> Str = iOffset => fixed_data[iOffset] == 0 ? "" : strs[fixed_data[iOffset] - 1];
                Type0.BIOSVendor = Str(4);
                Type0.BIOSVersion = Str(5);
                Type0.BIOSReleaseDate = Str(8);
                return i + 2;
            } catch (Exception) {
                return -1;
            }
        }

        private static int Type_1_Read(byte[] bData, int iTypeStart) {
            try {
                int Length;
                Byte[] fixed_data, string_data;
                Length = Convert.ToInt32(bData[iTypeStart + 1]);
                fixed_data = new Byte[Length];
                Array.Copy(bData, iTypeStart, fixed_data, 0, Length);

                int i = iTypeStart + Length;
                while (i < bData.Length) {
                    if (bData[i] == 0x00 && bData[i + 1] == 0x00) {
                        break;
                    }
                    i++;
                }
                string_data = new Byte[i - (iTypeStart + Length)];
                Array.Copy(bData, iTypeStart + Length, string_data, 0, i - (iTypeStart + Length));

                List<String> strs = new List<String>();
                List<Byte> strBytes = new List<byte>();
                foreach (byte b in string_data) {
                    if (b != 0x00) {
                        strBytes.Add(b);
                        continue;
                    }
                    strs.Add(Encoding.Default.GetString(strBytes.ToArray()));
                    strBytes.Clear();
                }
                strs.Add(Encoding.Default.GetString(strBytes.ToArray()));

                // Each field of the formatted area holds the number of its string, 0 for none;
                // UUID is never filled.
                Func<int, String> Str = iOffset => fixed_data[iOffset] == 0 ? "" : strs[fixed_data[iOffset] - 1];
                Type1.Manufacturer = Str(4);
                Type1.ProductName = Str(5);
                Type1.Version = Str(6);
                Type1.SerialNumber = Str(7);
                // SKU and family sit at 0x19 and 0x1A, so a structure with a shorter formatted
                // area throws here and the read returns -1.
                Type1.SKUNumber = Str(0x19);
                Type1.Family = Str(0x1A);
                return i + 2;
            } catch (Exception) {
                return -1;
            }
        }
    }
}
