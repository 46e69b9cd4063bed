/*
 * Checks a login against the Tdpw user table and the carrier's company id. Replies
 * "Login~login~<user type>-<status>" with ACCESS GRANTED, ACCESS DENIED or USERNAME NOT FOUND.
 */
using System;
using vfpcmds;
namespace dataRequestModule
{
    class Login : ApiVfp
    {
        public static void checkCredential(string[] param)
        {
            Vfp.doVFPCmd("select Tdpw");
            int UserType = 0;
            String login = "ACCESS DENIED";

            // param[0] is "companyid-username", param[1] the password and param[2] the folder
            // holding CarrierInfo.dbf, and Tdpw must already be open. A param[0] without '-'
            // throws at the indexing.
            if (!Utils.isNullOrEmpty(param[0]) && !Utils.isNullOrEmpty(param[1]) && !Utils.isNullOrEmpty(param[2]))
            {
                string username = param[0].Split('-')[1];
                string companyid = param[0].Split('-')[0];
                String password = param[1];
                Vfp.doVFPCmd("LOCATE FOR ALlTrim(Userid) == (" + Utils.vfpQuote(username.Trim()) + ")");
                if (Convert.ToBoolean(Vfp.VFPEval("found()")))
                {
                    if (password == Convert.ToString(Vfp.VFPEval("alltrim(Tdpw.Passwrd)")))
                    {
                        Vfp.doVFPCmd("use (" + Utils.vfpQuote(param[2] + "\\CarrierInfo.dbf") + ") SHARED AGAIN IN 0");
                        // A company id that differs from the current CarrierInfo record keeps the
                        // status "ACCESS DENIED" with user type 0, so the reply is "0-ACCESS
                        // DENIED".
                        if (companyid == Convert.ToString(Vfp.VFPEval("Carrierinfo.Company_id")))
                        {
                            login = "ACCESS GRANTED";
                            UserType = Convert.ToInt16(Vfp.VFPEval("Tdpw.UseType"));
                        }
                    }
                    else
                    {
                        login = "ACCESS DENIED";
                    }
                }
                else
                {
                    login = "USERNAME NOT FOUND";
                }

            }
            Utils.encodeSend("Login~login~" + UserType + "-" + login);
        }
    }
}
