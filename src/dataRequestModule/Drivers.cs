/*
 * Serves driver requests from the shared VFP session: reading one driver with its missing log
 * days, listing all drivers, and updating a driver record from JSON. Handlers select the driver
 * table, plus the DRV_ID order when they look up by id, and reply through Utils.encodeSend with
 * one '~'-separated line of class, method and payload. getMissingLogs re-seeks the driver and
 * leaves its driverLogs cursor selected, so work-area state shifts across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using vfpcmds;
using System.Globalization;
using System.Web.Script.Serialization;
namespace dataRequestModule
{
    class Drivers : ApiVfp
    {
        static CultureInfo enUS = new CultureInfo("en-US");

        public class DriverCard
        {
            public string driverId;
            public string firstName;
            public string lName;
        }
        /// <summary>
        /// Serialized into getDriver's reply and deserialized from editDriver's input, so renaming
        /// a field changes the JSON keys on both paths.
        /// </summary>
        public class DriverInfo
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
            public string Date_emp;
            public string Email;
            public string Emg_cntc;
            public List<String> missingLogs;
        }

        /// <summary>
        /// Opens the driver table only when no work area holds it yet, then leaves it selected in
        /// DRV_ID order.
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

        public static void getDriver(string[] param)
        {
            List<DriverInfo> driverList = new List<DriverInfo>();
            Vfp.doVFPCmd("select driver");
            Vfp.doVFPCmd("set order to DRV_ID");

            String driver_id = param[0];

            if (driver_id != null && driver_id != "")
            {
                Vfp.doVFPCmd("SEEK(" + Utils.vfpQuote(driver_id) + ")");
                // Each field is a separate VFPEval on the found record. Dates come back as text
                // through DTOC in VFP's current date format, and Phone, Language and Hrs_pct are
                // converted without trimming.
                if (Convert.ToBoolean(Vfp.VFPEval("found()")) == true)
                {
                    DriverInfo driverItem = new DriverInfo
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
                        Date_emp = Convert.ToString(Vfp.VFPEval("DTOC(driver.Date_emp)")),
                        language = Convert.ToString(Vfp.VFPEval("driver.Language")),
                        terminal = Convert.ToString(Vfp.VFPEval("alltrim(driver.Terminal)")),
                        Ftime = Convert.ToString(Vfp.VFPEval("alltrim(driver.FTime)")),
                        Drvtype = Convert.ToString(Vfp.VFPEval("alltrim(driver.Drvtype)")),
                        Hrs_pct = Convert.ToString(Vfp.VFPEval("driver.Hrs_pct")),
                        Email = Convert.ToString(Vfp.VFPEval("alltrim(driver.Email)")),
                        Emg_cntc = Convert.ToString(Vfp.VFPEval("alltrim(driver.Cntc_per)")),
                    };

                    // Has to come after the fields are read, because getMissingLogs re-seeks the
                    // driver and then selects its own cursor.
                    driverItem.missingLogs = getMissingLogs(driver_id);

                    if (driverItem.driverId != "")
                        driverList.Add(driverItem);
                }

            }

            Vfp.doVFPCmd("goto top");
            // A blank or unknown id yields "Drivers~getDriver~[]", and a found driver yields a
            // one-element array.
            Utils.encodeSend("Drivers~getDriver~" + Utils.getJSON(driverList));
        }
        public static void getDrivers(string[] param)
        {
            List<DriverCard> driverList = new List<DriverCard>();
            Vfp.doVFPCmd("select driver");
            Vfp.doVFPCmd("goto top");
            // SET DELETED ON from start-up hides deleted rows, and rows with a blank id are
            // dropped. Records come in whatever index order the driver table last had.
            while (!Convert.ToBoolean(Vfp.VFPEval("eof('driver')")))
            {
                DriverCard driverItem = new DriverCard()
                {
                    driverId = Convert.ToString(Vfp.VFPEval("alltrim(driver.drv_id)")),
                    firstName = Convert.ToString(Vfp.VFPEval("alltrim(driver.Fname)")),
                    lName = Convert.ToString(Vfp.VFPEval("alltrim(driver.Lname)")),
                };

                if (driverItem.driverId != "")
                    driverList.Add(driverItem);

                Vfp.doVFPCmd("skip 1 in driver");
            }
            Utils.encodeSend("Drivers~getDrivers~" + Utils.getJSON(driverList));

        }

        public static void editDriver(string[] param)
        {
            try
            {
                string driver_id = param[0];
                string queryUpdate = param[1];
                Vfp.doVFPCmd("select driver");
                Vfp.doVFPCmd("set order to DRV_ID");
                if (driver_id != null && driver_id != "")
                {
                    Vfp.doVFPCmd("SEEK(" + Utils.vfpQuote(driver_id) + ")");
                    if (Convert.ToBoolean(Vfp.VFPEval("found()")) == true)
                    {
                        // queryUpdate must be a JSON array of DriverInfo objects. Every element is
                        // written to the same found record, so with several elements the last one
                        // wins.
                        List<DriverInfo> updateData = Utils.parseJSON<DriverInfo>(queryUpdate);
                        updateData.ForEach((item) =>
                        {
                            updateDriverObject(item);
                        });
                        // No reply is sent when the id is blank or not found. Exceptions are
                        // printed as plain text instead of being Base64-encoded.
                        Utils.encodeSend("Drivers~editDriver~Drivers Information Updated");
                    }
                }

            }
            catch (Exception ex)
            { Console.WriteLine(ex.Message + "hello");}
        }

        /// <summary>
        /// Writes into the current record of the selected work area, so the caller must have
        /// selected the driver table and positioned it on the driver. vfpQuote turns a null field
        /// into '', which blanks that column. driverId, Phone, language and Hrs_pct are not
        /// written.
        /// </summary>
        public static void updateDriverObject(DriverInfo data)
        {
            Vfp.doVFPCmd("REPLACE Fname WITH " + Utils.vfpQuote(data.firstName));
            Vfp.doVFPCmd("REPLACE Lname WITH " + Utils.vfpQuote(data.lName));
            Vfp.doVFPCmd("REPLACE City WITH " + Utils.vfpQuote(data.city));
            Vfp.doVFPCmd("REPLACE Addr WITH " + Utils.vfpQuote(data.address));
            Vfp.doVFPCmd("REPLACE Prov WITH " + Utils.vfpQuote(data.prov));
            Vfp.doVFPCmd("REPLACE PostCode WITH " + Utils.vfpQuote(data.postCode));
            Vfp.doVFPCmd("REPLACE Home_term WITH " + Utils.vfpQuote(data.homeTerminal));
            Vfp.doVFPCmd("REPLACE SIN WITH " + Utils.vfpQuote(data.SIN));
            Vfp.doVFPCmd("REPLACE Terminal WITH " + Utils.vfpQuote(data.terminal));
            // CTOD parses by VFP's SET DATE format, matching the DTOC text getDriver sends. Text
            // in another format yields an empty date.
            Vfp.doVFPCmd("REPLACE BirthDate WITH CTOD(" + Utils.vfpQuote(data.dob) + ")");

            Vfp.doVFPCmd("REPLACE Date_emp WITH CTOD(" + Utils.vfpQuote(data.Date_emp) + ")");
            Vfp.doVFPCmd("REPLACE Email WITH " + Utils.vfpQuote(data.Email));
            Vfp.doVFPCmd("REPLACE Cntc_per WITH " + Utils.vfpQuote(data.Emg_cntc));

            Vfp.doVFPCmd("REPLACE Ftime WITH " + Utils.vfpQuote(data.Ftime));
            Vfp.doVFPCmd("REPLACE Drvtype WITH " + Utils.vfpQuote(data.Drvtype));
        }

        /// <summary>
        /// Returns, as short-date text, each day in a window for which explogs has no row for the
        /// driver. The window ends yesterday, or earlier at the termination date or the seasonal
        /// st_date, whichever is earliest. It starts at the employment date, or 183 days before the
        /// end when that date is blank, in the future or older. Blank dates read as
        /// DateTime.MinValue.
        /// </summary>
        public static List<string> getMissingLogs(string drv_id)
        {
            Vfp.doVFPCmd("set order to DRV_ID");
            List<string> missingLogs = new List<string>() { };
            seek(drv_id);
            DateTime driverEmpDate = Utils.getDate(Convert.ToString(Vfp.VFPEval("DTOC(driver.date_emp)")));
            DateTime driverTermDate = Utils.getDate(Convert.ToString(Vfp.VFPEval("DTOC(driver.date_term)")));
            DateTime driverSeasonalDate = Utils.getDate(Convert.ToString(Vfp.VFPEval("DTOC(driver.st_date)")));

            if (Utils.isDateTimeNull(driverTermDate) || driverTermDate > DateTime.Today)
            {
                driverTermDate = DateTime.Today.AddDays(-1);
            }

            if (!Utils.isDateTimeNull(driverSeasonalDate))
            {
                if (driverSeasonalDate < driverTermDate)
                    driverTermDate = driverSeasonalDate;
            }

            if (Utils.isDateTimeNull(driverEmpDate) || driverEmpDate > DateTime.Today || driverEmpDate < driverTermDate.AddDays(-183))
            {
                driverEmpDate = driverTermDate.AddDays(-183);
            }

            // Loads the driver's log rows from the window start through today into the driverLogs
            // cursor, sorted by id and then date. The start passes through ToShortDateString and
            // CTOD, so the .NET short date format must match VFP's SET DATE.
            string log = "SELECT drv_id, logdate from c:\\tdsm_w\\dbf\\explogs.dbf WHERE padl(ALLTRIM(drv_id), 10)+DTOS(LOGDATE) " +
                "BETWEEN padl(ALLTRIM(" + Utils.vfpQuote(drv_id) + "), 10)+dtos(ctod('" + driverEmpDate.ToShortDateString() + "')).and. padl(ALLTRIM(" + Utils.vfpQuote(drv_id) + "), 10) + dtos(date()).AND. !DELETED() ORDER BY 1,2 into CURSOR driverLogs ";
            Vfp.doVFPCmd(log);
            Vfp.doVFPCmd("SELECT driverLogs");

            // Walks the days in step with the sorted cursor: a day that differs from the current
            // row is missing, and a match skips every row for that day. Example: with the window
            // running from T-5 to T-1 and logs on T-5 and T-3, the missing days are T-4, T-2 and
            // T-1. At most 184 days are checked.
            for (int index = 0; index <= 183 && driverEmpDate.AddDays(index) <= driverTermDate; index++)
            {
                DateTime expectedDate = driverEmpDate.AddDays(index);
                String vfpDateString = "";
                try
                {
                    vfpDateString = Convert.ToString(Vfp.VFPEval("driverLogs.logdate"));
                }
                catch (Exception)
                {
                    // If the field can't be read, this falls back to a date 999 days before the
                    // window start, which never equals an expected day, so the day counts as
                    // missing.
                    vfpDateString = driverEmpDate.AddDays(-999).ToString();
                }
                DateTime logDate = Utils.getDate(vfpDateString);
                if (expectedDate != logDate)
                {
                    missingLogs.Add(expectedDate.ToShortDateString());
                }
                else
                {
                    while (!Convert.ToBoolean(Vfp.VFPEval("eof('driverLogs')")) && Utils.getDate(Convert.ToString(Vfp.VFPEval("driverLogs.logdate"))) == expectedDate)
                    {
                        Vfp.doVFPCmd("skip 1 in driverLogs");
                    }
                }
            }

            return missingLogs;
        }

        /// <summary>
        /// Seeks in the active index of the current work area. A null or empty id returns false
        /// without moving the pointer.
        /// </summary>
        public static bool seek(string drv_id)
        {
            bool exists = false;
            if (drv_id != null && drv_id != "")
            {
                Vfp.doVFPCmd("SEEK(" + Utils.vfpQuote(drv_id) + ")");
                exists = Convert.ToBoolean(Vfp.VFPEval("found()"));
            }

            return exists;
        }
    }
}
