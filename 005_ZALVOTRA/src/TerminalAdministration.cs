/*
 * The properties call, when there is one, runs before the admin function, and its failure keeps
 * flxAdministration from running. Both calls share one error variable, so the error stored in
 * cParam.error and sent back is the one from the last call that ran. The reply is Success only
 * when the admin result is SUCCESS and the error is 0.
 */
using System;
using System.Text;
using PointTerminal;

namespace ZALVOTRA
{
    partial class Terminal
    {
        /// <summary>
        /// Runs the admin function prepared in cParam.admin_func through the driver and fills the
        /// ServiceResponse from the result. The inputs the callers prepare in cParam (admin_params,
        /// admin_ip_addr, stan, file_id, file_type, psam_sub) go to the driver first, comma-separated,
        /// through flxTerminalProperties.
        /// </summary>
        public void RunAdministration(ServiceResponse ser)
        {
            uint error = 0;
            string props = null;
            // ADMIN_PROPS_SET is the default; only the IP settings use another command.
            FLX_PROPSCOMMAND command = FLX_PROPSCOMMAND.ADMIN_PROPS_SET;
            // Admin functions not listed leave props null and go straight to flxAdministration.
            switch (cParam.admin_func)
            {
                case FLX_ADMIN_FUNCTION.ADMIN_SET_BATCH_NUMBERS:
                    props = cParam.admin_params;
                    break;
                case FLX_ADMIN_FUNCTION.ADMIN_SETIP_SETTINGS:
                    props = cParam.admin_params;
                    command = FLX_PROPSCOMMAND.ADMIN_PROPS_SETIP_SETTINGS;
                    break;
                case FLX_ADMIN_FUNCTION.ADMIN_EVENTLOG_SEND:
                    props = cParam.admin_ip_addr;
                    break;
                case FLX_ADMIN_FUNCTION.ADMIN_EXCLUDE_DATASTORE_RECORD_WITH_STAN:
                    // For stan 12, file_id 3, file_type 1 and psam_sub 0 this gives "12,3,1,0".
                    props = cParam.stan + "," + cParam.file_id + "," + cParam.file_type + "," + cParam.psam_sub;
                    break;
                case FLX_ADMIN_FUNCTION.ADMIN_GETADVICERECON:
                    props = cParam.file_id.ToString();
                    break;
            }
            // The result starts as SUCCESS, so only a failing properties call can keep
            // flxAdministration from running.
            cParam.admin_result = RETURN_VALUES.SUCCESS;
            if (props != null)
            {
                Logger.DoLog("flxTerminalProperties(" + command + ", " + props + ")", PosID);
                // ASCII encoding turns any non-ASCII character into '?'.
                byte[] bytes = Encoding.ASCII.GetBytes(props);
                TerminalPropertiesData data = new TerminalPropertiesData();
                unsafe
                {
                    // At most the first 999 bytes go into the fixed buffer of
                    // TerminalPropertiesData.
                    for (int i = 0; i < bytes.Length && i < 999; i++)
                        data.data[i] = bytes[i];
                }
                flxTerminalProperties(command, ref data, (uint)bytes.Length, ref error);
                if (error != 0)
                    cParam.admin_result = RETURN_VALUES.FAILURE;
            }
            if (cParam.admin_result == RETURN_VALUES.SUCCESS)
                cParam.admin_result = flxAdministration(cParam.admin_func, ref error);
            cParam.error = error;
            Logger.DoLog("flxAdministration(" + cParam.admin_func + ") result=" + cParam.admin_result + " error=" + error, PosID);

            // The error is sent as upper-case hex without padding: 255 becomes "FF", and 0 becomes
            // "0".
            ser.Asw1Asw2 = error == 0 ? "0" : error.ToString("X");
            if (cParam.admin_result == RETURN_VALUES.SUCCESS && error == 0)
            {
                ser.OverallResult = EnumeratedValues.Success;
                ser.SubCode = 0;
                ser.SubCodeMessage = "";
                if (cParam.admin_func == FLX_ADMIN_FUNCTION.ADMIN_ENDOFDAYLOG)
                    ser.HostTimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            }
            else
            {
                ser.OverallResult = EnumeratedValues.Failure;
                // SubCode carries the numeric RETURN_VALUES result, and SubCodeMessage names the
                // function, the result and the decimal error.
                ser.SubCode = (uint)cParam.admin_result;
                ser.SubCodeMessage = "Administration " + cParam.admin_func + ": " + cParam.admin_result + " (error " + error + ")";
            }
        }
    }
}
