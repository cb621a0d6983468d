/*
 * Opens a card reader through CVRSDK, reads one card's text fields and photo, and returns them as
 * a serialized HandleResult string. CVR_InitComm probes codes 1001 to 1016 and then 1 to 4, and
 * keeps the last return codes in the static iRetUSB and iRetCOM fields, which ReadCVRCard checks
 * again after calling it. ReadCVRCard runs in a fixed order: open, authenticate, read content,
 * copy each field into its own byte buffer, decode the buffers into a dictionary, then close the
 * connection in its finally block.
 */
using System;

namespace Com.Dalvedex.Windows.Card
{
    public class CVRCardManager
    {
        /// <summary>
        /// Holds the last value CVRSDK.CVR_InitComm returned during the 1001 to 1016 probe, where 1
        /// means the device opened.
        /// </summary>
        public static int iRetUSB = 0;
        /// <summary>
        /// Holds the last value returned during the 1 to 4 probe; it is only assigned when the
        /// first probe never returned 1.
        /// </summary>
        public static int iRetCOM = 0;
        /// <summary>
        /// Returns true as soon as any probe returns 1, and false otherwise. Any exception is
        /// logged and also reported as false.
        /// </summary>
        public static bool CVR_InitComm()
        {
            try
            {
                int i = 1001;
                for (; i <= 1016; i++)
                {
                    iRetUSB = CVRSDK.CVR_InitComm(i);
                    if (iRetUSB == 1)
                    {
                        break;
                    }
                }
                if (iRetUSB != 1)
                {
                    i = 1;
                    for (; i <= 4; i++)
                    {
                        iRetCOM = CVRSDK.CVR_InitComm(i);
                        if (iRetCOM == 1)
                        {
                            break;
                        }
                    }
                }
                if ((iRetCOM == 1 || iRetUSB == 1))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                Com.Dalvedex.Common.Log.WriteLog("CVRCardManager CVR_InitComm:\r\n" + ex.ToString());
                return false;
            }
        }

        public static string ReadCVRCard()
        {
            Com.Dalvedex.Common.HandleResult Result = new Com.Dalvedex.Common.HandleResult();
            // When no device opens, only the message is serialized, and CVR_CloseComm is not
            // called.
            if (!CVR_InitComm())
            {
                Result.Message = "未找到读取设备";
                return Com.Dalvedex.Common.JsonTool.Serialize(Result);
            }
            System.Collections.Generic.Dictionary<string, string> resultDict = new System.Collections.Generic.Dictionary<string, string>();
            try
            {
                if ((iRetCOM == 1 || iRetUSB == 1))
                {
                    CVRSDK.CVR_Authenticate();
                    int result = CVRSDK.CVR_Read_Content(4);
                    // Fields are only collected when CVR_Read_Content returns 1.
                    if (1 == result)
                    {
                        // Each getter below writes into its buffer starting at element 0 and takes
                        // a length by reference, so the buffer size caps how much it can return.
                        byte[] bmp = new byte[38862];
                        int bmp_nlen = 38862;
                        CVRSDK.GetBMPData(ref bmp[0], ref bmp_nlen);

                        byte[] by = new byte[30];
                        int name_nlen = 30;
                        CVRSDK.GetPeopleName(ref by[0], ref name_nlen);
                        byte[] idbyte = new byte[36];
                        int id_nlen = 36;
                        CVRSDK.GetPeopleIDCode(ref idbyte[0], ref id_nlen);
                        byte[] nation = new byte[30];
                        int nation_nlen = 3;
                        CVRSDK.GetPeopleNation(ref nation[0], ref nation_nlen);
                        byte[] validtermOfStart = new byte[30];
                        int validtermOfStart_len = 16;
                        CVRSDK.GetStartDate(ref validtermOfStart[0], ref validtermOfStart_len);
                        byte[] birthday = new byte[30];
                        int birthday_len = 16;
                        CVRSDK.GetPeopleBirthday(ref birthday[0], ref birthday_len);
                        byte[] address = new byte[70];
                        int address_len = 70;
                        CVRSDK.GetPeopleAddress(ref address[0], ref address_len);
                        byte[] validtermOfEnd = new byte[30];
                        int validtermOfEnd_len = 16;
                        CVRSDK.GetEndDate(ref validtermOfEnd[0], ref validtermOfEnd_len);
                        byte[] signdate = new byte[70];
                        int signdate_len = 70;
                        CVRSDK.GetDepartment(ref signdate[0], ref signdate_len);
                        byte[] people = new byte[30];
                        int people_len = 3;
                        CVRSDK.GetPeopleSex(ref people[0], ref people_len);
                        byte[] samid = new byte[70];
                        CVRSDK.CVR_GetSAMID(ref samid[0]);

                        // Each buffer is decoded as UTF-16 little-endian, so the 30-byte name
                        // buffer yields at most 15 characters. Padding nulls are then removed and
                        // whitespace trimmed.
                        resultDict.Add("name", System.Text.Encoding.Unicode.GetString(by).Replace("\0", "").Trim());
                        resultDict.Add("number", System.Text.Encoding.Unicode.GetString(idbyte).Replace("\0", "").Trim());
                        resultDict.Add("people", System.Text.Encoding.Unicode.GetString(nation).Replace("\0", "").Trim());
                        resultDict.Add("validtermOfStart", System.Text.Encoding.Unicode.GetString(validtermOfStart).Replace("\0", "").Trim());
                        resultDict.Add("birthday", System.Text.Encoding.Unicode.GetString(birthday).Replace("\0", "").Trim());
                        resultDict.Add("address", System.Text.Encoding.Unicode.GetString(address).Replace("\0", "").Trim());
                        resultDict.Add("validtermOfEnd", System.Text.Encoding.Unicode.GetString(validtermOfEnd).Replace("\0", "").Trim());
                        resultDict.Add("signdate", System.Text.Encoding.Unicode.GetString(signdate).Replace("\0", "").Trim());
                        resultDict.Add("sex", System.Text.Encoding.Unicode.GetString(people).Replace("\0", "").Trim());
                        // The whole photo buffer is Base64 encoded, so its 38862 bytes always
                        // become a 51816-character string.
                        resultDict.Add("bmp", Convert.ToBase64String(bmp));
                        // ResultCode is set to 0 only on this success path.
                        Result.ResultCode = 0;
                        Result.Data = resultDict;
                    }
                    else
                    {
                        Result.Message = "未读取到身份证信息";
                    }
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                // Runs whether the read succeeded, failed or threw, so the opened connection is
                // released on each call.
                CVRSDK.CVR_CloseComm();
            }
            return Com.Dalvedex.Common.JsonTool.Serialize(Result);
        }
    }
}
