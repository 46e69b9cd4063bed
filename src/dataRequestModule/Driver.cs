using System;
using System.Collections.Generic;
using System.Linq;

namespace dataRequestModule
{
    class Driver : ApiVfp
    {

        public string driverId;
        public string firstName;
        public string lName;
        public string city;
        public string address;
        public string prov;
        public string postCode;
        public string homeTerminal;
        public string SIN;
        public string Phone;
        public string dob;
        public string language;
        public string terminal;
        public string Ftime;
        public string Drvtype;
        public string Hrs_pct;
        static System.Globalization.CultureInfo enUS = new
                        System.Globalization.CultureInfo("en-US");
        

        /// <summary>
        /// Initialize the driver class, and get ready for any command that follows.
        /// </summary>
        public static void initDriver()
        {
            if (!Convert.ToBoolean(Vfp.VFPEval("used('driver')")))
            {
                Vfp.doVFPCmd("use driver shared again in 0");
            }
            Vfp.doVFPCmd("select driver");
            Vfp.doVFPCmd("set order to DRV_ID");
        }
        /// <summary>
        /// returns a list of driver objects.
        /// </summary>
        /// <param name="param"> will contain the following [serverPath, noParam]  </param>
        public static void getDrivers(string[] param)
        {
            List<Driver> drivers = new List<Driver>();
            Vfp.doVFPCmd("select driver");
            Vfp.doVFPCmd("goto top");
            while (!Convert.ToBoolean(Vfp.VFPEval("eof('driver')")))
            {
                Driver driverTemp = new Driver
                {
                    driverId = Convert.ToString(Vfp.VFPEval("alltrim(driver.drv_id)")),
                    firstName = Convert.ToString(Vfp.VFPEval("alltrim(driver.Fname)")),
                    lName = Convert.ToString(Vfp.VFPEval("alltrim(driver.Lname)")),
                    city = Convert.ToString(Vfp.VFPEval("alltrim(driver.City)")), 
                    address = Convert.ToString(Vfp.VFPEval("alltrim(driver.Addr)")),
                    prov = Convert.ToString(Vfp.VFPEval("alltrim(driver.Prov)")),
                    postCode = Convert.ToString(Vfp.VFPEval("alltrim(driver.PostCode)")),
                    homeTerminal = Convert.ToString(Vfp.VFPEval("alltrim(driver.Home_term)")),
                    SIN = Convert.ToString(Vfp.VFPEval("alltrim(driver.sin)")),
                    Phone = Convert.ToString(Vfp.VFPEval("driver.Phone1")),
                    dob = Convert.ToString(Vfp.VFPEval("DTOC(driver.birthdate)")),
                    language = Convert.ToString(Vfp.VFPEval("driver.Language")),
                    terminal = Convert.ToString(Vfp.VFPEval("alltrim(driver.Terminal)")),
                    Ftime = Convert.ToString(Vfp.VFPEval("alltrim(driver.FTime)")),
                    Drvtype = Convert.ToString(Vfp.VFPEval("alltrim(driver.Drvtype)")),
                    Hrs_pct = Convert.ToString(Vfp.VFPEval("driver.Hrs_pct")),
                };
                // Records with an empty driver id are skipped, but the cursor still advances past
                // them.
                if (driverTemp.driverId != "") drivers.Add(driverTemp);
                Vfp.doVFPCmd("skip 1 in driver");
            }

            

            // Output is the command name, a tilde, then JSON, which the reader splits on.
            Console.WriteLine("getDrivers~" + Utils.getJSON(drivers));       
        }
        /// <summary>
        /// Allows to edit specific values of a driver, given its driver id.
        /// </summary>
        /// <param name="param">Contains [driverID, driverObject]</param>
        public static void editDriver(string[] param)
        {
            string driverID = param[0];
            string obj = param[1];

            Vfp.doVFPCmd("select driver");
            Vfp.doVFPCmd("set order to DRV_ID");
            if (driverID != null && driverID != "")
            {

                // SEEK uses the DRV_ID order set just above, and a match leaves the record pointer
                // on that driver for the REPLACE calls that follow.
                Vfp.doVFPCmd("SEEK(" + vfpQuote(driverID) + ")");
                if (Convert.ToBoolean(Vfp.VFPEval("found()")))
                {
                    List<Driver> drivers = Utils.parseJSON<Driver>(obj);
                    // Every parsed object is written onto the single sought record, so with
                    // several objects the last one wins.
                    drivers.ForEach(item => { updateDriverObject(item); });
                }
            }
        }

        /// <summary>
        /// This writes to the current record of the selected table, so the caller must have
        /// positioned it first. Phone, birthdate and Hrs_pct are not written.
        /// </summary>
        public static void updateDriverObject(Driver data)
        {
            Vfp.doVFPCmd("REPLACE Fname WITH " + vfpQuote(data.firstName));
            Vfp.doVFPCmd("REPLACE Lname WITH " + vfpQuote(data.lName));
            Vfp.doVFPCmd("REPLACE City WITH " + vfpQuote(data.city));
            Vfp.doVFPCmd("REPLACE Addr WITH " + vfpQuote(data.address));
            Vfp.doVFPCmd("REPLACE Prov WITH " + vfpQuote(data.prov));
            Vfp.doVFPCmd("REPLACE PostCode WITH " + vfpQuote(data.postCode));
            Vfp.doVFPCmd("REPLACE Home_term WITH " + vfpQuote(data.homeTerminal));
            Vfp.doVFPCmd("REPLACE SIN WITH " + vfpQuote(data.SIN));
            Vfp.doVFPCmd("REPLACE Terminal WITH " + vfpQuote(data.terminal));
            Vfp.doVFPCmd("REPLACE  FTime WITH " + vfpQuote(data.Ftime));
            Vfp.doVFPCmd("REPLACE  Drvtype WITH " + vfpQuote(data.Drvtype));
            // Language goes through vfpLiteral, so a numeric or logical value is stored unquoted.
            Vfp.doVFPCmd("REPLACE Language WITH " + vfpLiteral(data.language));
        }
        /// <summary>
        /// Get all the possible missing logs for a given driver id in a date period of one employment. Only selects dates where logs are missing, not dates where they do not need to be filled
        /// </summary>
        /// <param name="param"></param>
        public static void getMissingLogs(string[] param)
        {
            Vfp.doVFPCmd("set order to DRV_ID");

            String driverID = param[0];

            List<string> dates = new List<string>{ };
            seek(driverID);


            // These dates are read from whichever driver record is current, even when seek fails,
            // and for an empty id no seek is made at all.
            DateTime date_emp = Utils.getDate(Convert.ToString(Vfp.VFPEval("DTOC(driver.date_emp)")));
            DateTime date_term = Utils.getDate(Convert.ToString(Vfp.VFPEval("DTOC(driver.date_term)")));
            DateTime st_date = Utils.getDate(Convert.ToString(Vfp.VFPEval("DTOC(driver.st_date)")));

          

            // An empty or future termination date is treated as yesterday, so today is never
            // counted as missing.
            if (Utils.isDateTimeNull(date_term) || date_term > DateTime.Today)
            {
                   date_term = DateTime.Today.AddDays(-1);
            }


            if (!Utils.isDateTimeNull(st_date)) {
                // An earlier st_date ends the period sooner.
                if (st_date < date_term) date_term = st_date;
                }

            if (Utils.isDateTimeNull(date_emp)||date_emp > DateTime.Today || date_emp < date_term.AddDays(-183))
            {
                // With no usable employment date, or one further back, the window starts 183 days
                // before the end date. For example, an end of yesterday gives a start six months back.
                date_emp = date_term.AddDays(-183);
            }
          

            // The key pads drv_id to 10 characters and appends DTOS(LOGDATE), so a BETWEEN on one
            // string bounds both the driver and the date range. Results are ordered by driver and
            // date, which the day loop relies on.
            string cmd = "SELECT drv_id, logdate from c:\\tdsm_w\\dbf\\explogs.dbf WHERE padl(ALLTRIM(drv_id), 10)+DTOS(LOGDATE) BETWEEN padl(ALLTRIM(" + vfpQuote(driverID) + "), 10)+dtos(ctod('" + date_emp.ToShortDateString() + "')).and. padl(ALLTRIM(" + vfpQuote(driverID) + "), 10) + dtos(date()).AND. !DELETED() ORDER BY 1,2 into CURSOR driverLogs ";
            Vfp.doVFPCmd(cmd);
            Vfp.doVFPCmd("SELECT driverLogs");

           
            // The scan covers date_emp and the 183 days after it, and no day after date_term.
            // The cursor is walked in step with the days, so it only advances past the records
            // whose date matches the day being checked.
            for (int i = 0; i <= 183 && date_emp.AddDays(i) <= date_term; i++)
            {
              
                DateTime dateOfLog = date_emp.AddDays(i);

                string driverLogDate = "";

                DateTime dateInExpLogs;

                //catch whether this is the last record, the eof() fails
                try
                {
                  // Once driverLogs is past its last record, reading logdate throws, which is
                  // handled below.
                  driverLogDate = Convert.ToString(Vfp.VFPEval("driverLogs.logdate"));
                }
                catch (Exception)
                {
                    // A date 999 days before the start can never equal a day in the scan window,
                    // so every remaining day is reported as missing.
                    driverLogDate = date_emp.AddDays(-999).ToString();
                }
                dateInExpLogs = Utils.getDate(driverLogDate);
              
                if (dateOfLog != dateInExpLogs)
                {
                    dates.Add(dateOfLog.ToShortDateString());
                }
                else
                {
                    while (!Convert.ToBoolean(Vfp.VFPEval("eof('driverLogs')")) && Utils.getDate(Convert.ToString(Vfp.VFPEval("driverLogs.logdate"))) == dateOfLog)
                    {
                        Vfp.doVFPCmd("skip 1 in driverLogs");
                    }
                }
            }

          

            Console.WriteLine("getMissingLogs~" + Utils.getJSON(dates));

        }
        public static bool seek(String drv_id)
        {
            bool found = false;
            if (drv_id != null && drv_id != "")
            {
                // An empty or null id skips the seek and returns false without moving the pointer.
                Vfp.doVFPCmd("SEEK(" + vfpQuote(drv_id) + ")");
                found = Convert.ToBoolean(Vfp.VFPEval("found()"));
            }

            return found;
        }

        /// <summary>
        /// Builds a FoxPro string expression for a value, keeping embedded quotes as text.
        /// </summary>
        private static string vfpQuote(string value)
        {
            // Each embedded single quote closes the literal, appends CHR(39) and reopens it, so
            // "O'Neil" becomes 'O'+CHR(39)+'Neil' and the value can never end the string early.
            // Null is written as an empty string.
            return "'" + (value ?? "").Replace("'", "'+CHR(39)+'") + "'";
        }

        /// <summary>
        /// Builds a FoxPro literal for a value given as a number, a logical or a string.
        /// </summary>
        private static string vfpLiteral(string value)
        {
            string v = (value ?? "").Trim();
            decimal number;
            // Only a sign and a decimal point are accepted, with invariant culture, so "1,5" or
            // "1e3" fall through and are quoted as text rather than emitted as numbers.
            if (decimal.TryParse(v, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint,
                System.Globalization.CultureInfo.InvariantCulture, out number))
            {
                return number.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            string upper = v.ToUpperInvariant();
            // FoxPro logical literals pass through unquoted, uppercased, so ".t." becomes ".T.".
            if (upper == ".T." || upper == ".F." || upper == ".Y." || upper == ".N.") return upper;
            // A value already wrapped in matching quotes has them stripped and is requoted through
            // vfpQuote, so its inner quotes still go through CHR(39).
            if (v.Length >= 2 && (v[0] == '\'' || v[0] == '"') && v[v.Length - 1] == v[0])
            {
                return vfpQuote(v.Substring(1, v.Length - 2));
            }
            // Any other input is quoted from the untrimmed value, so surrounding spaces are kept.
            return vfpQuote(value);
        }
    }
}
