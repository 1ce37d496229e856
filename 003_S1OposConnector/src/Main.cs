/*
 * Turns '#'-separated text commands into calls on OPOS devices through Microsoft POS for .NET, and
 * answers with a small JSON string. S1OposCall reads the device class, service object name and
 * command word, then runs either the scale read or the drawer open. On first use, each device is
 * found through one shared PosExplorer, then opened, claimed and enabled, and kept in a DataPos
 * static field. Later calls reuse that cached device instead of looking it up again.
 */
using Microsoft.PointOfService;
using System;
using System.Text;

namespace S1OposConnector
{
    public class Main
    {


        /// <summary>
        /// Created lazily by InitPosCheck, which both Do methods call before FindDevice or
        /// CreateInstance touch it.
        /// </summary>
        public static PosExplorer explorer;

        public static class DataPos
        {
            public static CashDrawer claimedCashDrawer;     
            public static Scale claimedposScale;
            public static PosPrinter claimedPrinter;
            public static Scanner claimedScanner;
        }






        /// <summary>
        /// For "Scale#ScaleSO#readweight", fields 0 and 1 choose the device and field 2 the action.
        /// An unknown command word still returns true, with a success:false body. Any thrown
        /// exception gives false plus an error body, including the one from indexing a string with
        /// fewer than three fields.
        /// </summary>
        public static bool S1OposCall(int cmd, string inputString, out StringBuilder outResponse)
        {
            bool result = false;            
            string  response;
            string strWeight = null;


            string[] commandParameters = inputString.Split('#');


            try
            {

                if (commandParameters[2] == "readweight")
                {                   
                    result = DoReadWeight(commandParameters, out strWeight);                                                    
                }
                else
                if (commandParameters[2] == "opendrawer")
                {
                    result = DoOpenDrawer(commandParameters);
                }

               

                if (result)
                {                    
                    if (commandParameters[2] == "readweight")
                    {                        
                        // The weight goes in as a quoted string, not a JSON number.
                        response = "{\"success\":true,\"weight\":\"" + strWeight + "\"}";
                        
                    }
                    else
                    {
                        response = "{\"success\":true}";
                    }                                      
                }
                else
                {
                    response = "{\"success\":false}";
                }


                outResponse = new StringBuilder(response);
                return true;
            }
            catch (Exception _Exception)
            {
                // Exceptions from lookup, claiming, reading or a short command string all end up
                // here, and their message fills the error field.
                response = "{\"success\":false,\"error\":\"" + _Exception.Message + "\"}";


                outResponse = new StringBuilder(response);
                return false;
            }
        }


        static void InitPosCheck()
        {
            if (explorer == null)
                explorer = new PosExplorer();
        }


        /// <summary>
        /// Both Type and ServiceObjectName must match the arguments exactly, with case-sensitive
        /// Equals. The first match wins, and no match throws instead of returning null.
        /// </summary>
        private static DeviceInfo FindDevice(string ADeviceClass, string ADeviceName)
        {
            DeviceInfo result = null;
            DeviceCollection devices = explorer.GetDevices(ADeviceClass);

            if (devices.Count > 0)
            {
                for (int i = 0; i < devices.Count; i++)
                    if (devices[i].Type.Equals(ADeviceClass) && devices[i].ServiceObjectName.Equals(ADeviceName))
                    {
                        result = devices[i];
                        break;
                    }
            }

            if (result == null) throw new ArgumentException("Device not found!");

            return result;
        }


        private static CashDrawer ClaimDrawerDevice(DeviceInfo ADeviceInfo)
        {
            CashDrawer result = null;
            if (ADeviceInfo != null)
            {
                result = (CashDrawer)explorer.CreateInstance(ADeviceInfo);
                result.Open();
                // Waits up to 5000 ms for exclusive access; failure closes this instance, throws
                // and leaves the static field unset, so the next call retries.
                try
                {
                    result.Claim(5000);
                    result.DeviceEnabled = true;
                }
                catch
                {
                    result.Close();
                    throw;
                }
                return result;
            }
            else
                return result;
        }

        private static Scale ClaimScaleDevice(DeviceInfo ADeviceInfo)
        {
            Scale result = null;
            if (ADeviceInfo != null)
            {             
                result = (Scale)explorer.CreateInstance(ADeviceInfo);
                // If the new instance already reports Claimed, it is returned without being opened
                // or claimed here. The claim waits up to 1000 ms, and a failure closes the
                // instance and rethrows.
                if (!result.Claimed)
                {
                    result.Open();
                    try
                    {
                        result.Claim(1000);
                        result.DeviceEnabled = true;
                    }
                    catch
                    {
                        result.Close();
                        throw;
                    }
                    return result;
                }
            }
            return result;
        }




        /// <summary>
        /// The scale is set up only while nothing is cached. If no scale is cached and the array is
        /// null, the dereference at the read throws, and S1OposCall turns that into an error reply.
        /// </summary>
        public static bool DoReadWeight(string[] inputstring, out string weight)
        {
            if (DataPos.claimedposScale == null && inputstring !=null)
            {
                InitPosCheck();
                DeviceInfo objectDeviceInfo;
                objectDeviceInfo = FindDevice(inputstring[0], inputstring[1]);
                DataPos.claimedposScale = ClaimScaleDevice(objectDeviceInfo);
            }
            

            // Waits up to 2000 ms for a stable weight. ToString formats it with the current
            // culture, so the decimal separator can differ between machines.
            weight = DataPos.claimedposScale.ReadWeight(2000).ToString();

            return true;
        }

        /// <summary>
        /// Uses the same cache-on-first-use pattern as DoReadWeight. The result is true or an
        /// exception, never false.
        /// </summary>
        public static bool DoOpenDrawer(string[] inputstring)
        {
            if (DataPos.claimedCashDrawer == null && inputstring != null)
            {
                InitPosCheck();
                DeviceInfo objectDeviceInfo;
                objectDeviceInfo = FindDevice(inputstring[0], inputstring[1]);
                DataPos.claimedCashDrawer = ClaimDrawerDevice(objectDeviceInfo);
            }

            DataPos.claimedCashDrawer.OpenDrawer();    
            return true;
        }

    }
}
