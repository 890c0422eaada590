/*
 * Reads the raw SMBIOS table that Windows keeps in the registry and copies BIOS and system
 * identification strings into two shared static objects. SMBiosRead loads the bytes, parses the
 * type 0 structure at offset 8, then parses the structure right after it as type 1. Each reader
 * returns the offset of the next structure, or -1 on any exception, and the type byte is not
 * checked. Read Type0 and Type1 only after SMBiosRead returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using BIOSUpdate;

namespace RalriVo
{
    public static class SMBiosReader
    {
        public static SMBIOS_Type_0 Type0 = new SMBIOS_Type_0();
        public static SMBIOS_Type_1 Type1 = new SMBIOS_Type_1();

        public static bool SMBiosRead()
        {
            #region Variable
            // A missing key makes OpenSubKey return null, so the next call throws; nothing here
            // catches it, so the exception reaches the caller.
            RegistryKey r1 = Registry.LocalMachine.OpenSubKey("SYSTEM");
            RegistryKey r2 = r1.OpenSubKey("CurrentControlSet");
            RegistryKey r3 = r2.OpenSubKey("services");
            RegistryKey r4 = r3.OpenSubKey("mssmbios");
            RegistryKey r5 = r4.OpenSubKey("Data");
            byte[] data =(byte[])r5.GetValue("SMBiosData");
            r5.Close(); r4.Close(); r3.Close(); r2.Close(); r1.Close();

            int TypeStartIndex = 0;
            // Skips the 8 bytes that come before the first structure in the stored data.
            int iFirstTypeStart = 8;
            #endregion

            if (TypeStartIndex != -1)
                TypeStartIndex = Type_0_Read(data, iFirstTypeStart);

            // A -1 from the type 0 reader skips the type 1 read.
            if (TypeStartIndex != -1)
                TypeStartIndex = Type_1_Read(data, TypeStartIndex);
            
            if (TypeStartIndex == -1)
                return false;
                
            return true;
        }

        /// <summary>
        /// Byte 1 of the structure gives the length of its formatted part, which is copied as
        /// bHeader. The string set after it runs up to the first pair of zero bytes, and the method
        /// returns the offset just past that pair. Example: a structure at 8 with length 0x18 has
        /// strings from 32; if the pair sits at 60 and 61, it returns 62.
        /// </summary>
        private static int Type_0_Read(byte[] bData, int iTypeStart)
        {
            try
            {
                byte[] bHeader;
                byte[] bContent;
                List<String > szTempList = new List<string>();
                List<Byte> TempData =new  List<Byte>() ;

                int dwHeaderSize = Convert.ToInt32(bData[iTypeStart+1]);
                bHeader = new byte[dwHeaderSize];
                Array.Copy(bData, iTypeStart, bHeader, 0, dwHeaderSize);

                int iContent_End;

                // If no double zero exists, reading the byte after the last one goes out of range,
                // and the catch returns -1.
                for (iContent_End = iTypeStart+dwHeaderSize ; iContent_End < bData.Length; iContent_End++)
                {
                    if (bData[iContent_End] == 0 && bData[iContent_End+1] == 0) 
                    {
                        break;
                    }
                } 

                // The content stops before the terminating pair; a structure with no strings has
                // the pair right at the header end, so the content is empty.
                bContent = new byte[iContent_End - (iTypeStart + dwHeaderSize)];
                Array.Copy(bData, iTypeStart+dwHeaderSize, bContent, 0, iContent_End - (iTypeStart + dwHeaderSize));


                // Each zero byte closes a string, so the strings are collected in order and string
                // number n is index n-1.
                foreach (byte b in bContent)
                {
                    if (b != 0)
                        TempData.Add(b);
                    else
                    {
                        szTempList.Add(Encoding.Default.GetString(TempData.ToArray()));
                        TempData.Clear();
                    }
                }

                // Adds the last string, which has no zero after it inside bContent.
                szTempList.Add(Encoding.Default.GetString(TempData.ToArray()));

                // Each field of the header holds the number of its string, 0 for none.
                Func<int, String> GetString = iOffset => bHeader[iOffset] == 0 ? "" : szTempList[bHeader[iOffset] - 1];
                // Offsets 4, 5 and 8 hold string numbers; for example, a byte 2 at offset 5
                // selects szTempList[1].
                Type0.BIOSVendor = GetString(4);
                Type0.BIOSVersion = GetString(5);
                Type0.BIOSReleaseDate = GetString(8);

                return iContent_End + 2;
            }
            catch (Exception ex)
            {
                // Any exception, including a string number beyond the list, gives -1.
                return -1;
            }
        }

        /// <summary>
        /// Parses exactly as Type_0_Read does, then fills Type1 from its own offsets.
        /// </summary>
        private static int Type_1_Read(byte[] bData, int iTypeStart)
        {
            try
            {
                byte[] bHeader;
                byte[] bContent;
                List<String> szTempList = new List<string>();
                List<Byte> TempData = new List<Byte>();

                int dwHeaderSize = Convert.ToInt32(bData[iTypeStart + 1]);
                bHeader = new byte[dwHeaderSize];
                Array.Copy(bData, iTypeStart, bHeader, 0, dwHeaderSize);

                int iContent_End;

                for (iContent_End = iTypeStart + dwHeaderSize; iContent_End < bData.Length; iContent_End++)
                {
                    if (bData[iContent_End] == 0 && bData[iContent_End + 1] == 0)
                    {
                        break;
                    }
                }

                bContent = new byte[iContent_End - (iTypeStart + dwHeaderSize)];
                Array.Copy(bData, iTypeStart + dwHeaderSize, bContent, 0, iContent_End - (iTypeStart + dwHeaderSize));
                
                foreach (byte b in bContent)
                {
                    if (b != 0)
                        TempData.Add(b);
                    else
                    {
                        szTempList.Add(Encoding.Default.GetString(TempData.ToArray()));
                        TempData.Clear();
                    }
                }

                szTempList.Add(Encoding.Default.GetString(TempData.ToArray()));

                // Each field of the header holds the number of its string, 0 for none.
                Func<int, String> GetString = iOffset => bHeader[iOffset] == 0 ? "" : szTempList[bHeader[iOffset] - 1];
                Type1.Manufacturer = GetString(4);
                Type1.ProductName = GetString(5);
                Type1.Version = GetString(6);
                Type1.SerialNumber = GetString(7);
                // Offsets 0x19 and 0x1A exist only when the header is at least 27 bytes long. A
                // shorter header throws here, so the method returns -1 while the four fields set
                // above keep their values.
                Type1.SKUNumber = GetString(0x19);
                Type1.Family = GetString(0x1A);

                return iContent_End + 2;
            }
            catch (Exception ex)
            {
                return -1;
            }
        }
    }
}
