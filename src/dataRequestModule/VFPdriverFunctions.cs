/*
 * Builds JSON text by hand from the VFP driver and explogs tables: a driver list in one of two
 * shapes, and the days in a recent window for which a driver has no log. Tables are opened from a
 * caller-given folder path through this class's own vfpcmdsClass instance. seekRecord opens,
 * orders and seeks a table for vfpMissingLogs.
 */
using System;
using System.Linq;
using vfpcmds;

namespace dataRequestModule
{
    class VFPdriverFunctions
    {
        /// <summary>
        /// A separate instance from ApiVfp.Vfp, held in this class's own static field.
        /// </summary>
        public static vfpcmdsClass Vfp = new vfpcmdsClass();

        public static string vfpDriverList(string dbfpath, string listType, string order)
        {
            string query = "[";
            if (!Convert.ToBoolean(Vfp.VFPEval("used('driver')"))) Vfp.doVFPCmd("use " + dbfpath + "driver shared again in 0");
            Vfp.doVFPCmd("select driver");
            // "none" leaves the order alone. Otherwise the order is changed only when it differs,
            // and a name that SET ORDER rejects clears the order instead.
            if (order != "none") if (!Convert.ToBoolean(Vfp.VFPEval("order() == " + Utils.vfpQuote(order)))) try { Vfp.doVFPCmd("set order to " + order); } catch (Exception) { Vfp.doVFPCmd("set order to "); }
            Vfp.doVFPCmd("goto top");
            // Checked first because the do-while body runs before its own EOF test.
            if (!Convert.ToBoolean(Vfp.VFPEval("eof('driver')")))
            {
                int count = 0;
                do
                {
                    // Deleted rows are skipped here explicitly. count tallies every non-deleted
                    // row whatever listType is, but an unmatched listType appends no object.
                    if (!Convert.ToBoolean(Vfp.VFPEval("deleted()")))
                    {
                        if (query.Length > 1) query = query + ",";
                        count = count + 1;
                        switch (listType)
                        {
                            case "test":
                                query = query + loadDriverTestData();
                                break;
                            case "driverViewList":
                                query = query + loadDriverViewList();
                                break;
                        }
                    }
                    Vfp.doVFPCmd("skip 1 in driver");
                } while (!Convert.ToBoolean(Vfp.VFPEval("eof('driver')")));
                if (count > 0)
                    query = query + ",{\"Record Count\": \"" + count.ToString() + "\"}";
            }
            if (query.Length > 0)
                query = query + "]";
            return query;
        }

        //this method is for test data only
        private static string loadDriverTestData()
        {
            // Fields come from the current driver record, while suite, geo and Group are fixed
            // literals. dob is year-month-day without zero padding, so month 3, day 7 gives
            // "-3-7".
            string json = "{" +
                    "\"name\": \"" + Vfp.VFPEval("alltrim(driver.lname)") + ", "+Vfp.VFPEval("alltrim(driver.fname)") +"\"," +
                    "\"username\": \"" + Vfp.VFPEval("alltrim(driver.drv_id)") + "\"," +
                    "\"avatar\":\" \"," +
                    "\"email\": \"" + Vfp.VFPEval("alltrim(driver.email)") + "\"," +
                    "\"dob\": \"" + Vfp.VFPEval("alltrim(STR(year(driver.birthdate)))+'-'+alltrim(STR(MONTH(driver.birthdate)))+'-'+alltrim(STR(DAY(driver.birthdate)))") + "T00:00:00.0Z\"," +
                    "\"phone\": \"" + Vfp.VFPEval("driver.phone1") + "\"," +
                    "\"address\": {" +
                    "        \"street\": \"" + Vfp.VFPEval("alltrim(driver.addr)") + "\"," +
                    "        \"suite\": \"Suite 758\"," +
                    "        \"city\": \"" + Vfp.VFPEval("alltrim(driver.city)") + "\"," +
                    "        \"zipcode\": \"" + Vfp.VFPEval("alltrim(driver.postcode)") + "\"," +
                    "        \"geo\": {" +
                    "            \"lat\": \"-56.4486\"," +
                    "            \"lng\": \"88.3522\"" +
                    "        }" +
                    " }," +
                    "    \"Group\": \"2\"}" + Environment.NewLine;
            return json;
        }

        private static string loadDriverViewList()
        {
            string json = "{" +
                    "\"name\": \"" + Vfp.VFPEval("alltrim(driver.lname)") + ", "+Vfp.VFPEval("alltrim(driver.fname)") +"\"," +
                    "\"username\": \""+Vfp.VFPEval("alltrim(driver.drv_id)") + "\"," +
                    "\"avatar\":\" \"," +
                    "\"terminal_id\": \""+Vfp.VFPEval("alltrim(driver.terminal)")+"\"," +
                    "\"group_id\": \"" + Vfp.VFPEval("alltrim(driver.type)")+ "\"" +
                    "}" + Environment.NewLine;
            return json;
        }

        /// <summary>
        /// The window starts at the later of 183 days ago and the employment date. It ends at the
        /// earliest of today, date_term and st_date. A date that fails to convert is replaced by a
        /// future one, so it never limits the end.
        /// </summary>
        public static string vfpMissingLogs(string dbfpath, string drv_id)
        {
            string query = "";
           
            DateTime driverEmpDate = DateTime.Today.AddDays(-183);
            DateTime missingDate = DateTime.Today.AddDays(-183);
            DateTime currentDate = DateTime.Today;

            //other dates
            DateTime dateEmp, dateTerm, stDate;
            string empDate="";
            string missingdates = "";
            // Closes any open driver table and reopens it from dbfpath, so the table comes from
            // this folder with a fresh pointer and order.
            if (Convert.ToBoolean(Vfp.VFPEval("used('driver')"))) { Vfp.doVFPCmd("select driver"); Vfp.doVFPCmd("use"); }
            if (!Convert.ToBoolean(Vfp.VFPEval("used('driver')"))) Vfp.doVFPCmd("use " + dbfpath +"driver shared again in 0");
            seekRecord(dbfpath, "driver", "DRV_ID", Utils.vfpQuote(drv_id));

            try
            {
                empDate = Convert.ToString(Vfp.VFPEval("DTOC(driver.date_emp)"));
            }catch(Exception)
            {
                empDate = driverEmpDate.ToString();
            }
            // A blank or unparseable employment date becomes MinValue, so it never moves the
            // start.
            dateEmp = Utils.getDate(empDate);

            if (dateEmp > driverEmpDate)
                driverEmpDate = dateEmp;

            try
            {
                dateTerm = Convert.ToDateTime(Vfp.VFPEval("driver.date_term"));
            }catch (Exception)
            {
                dateTerm = DateTime.Today.AddDays(2);
            }

            try
            {
                stDate = Convert.ToDateTime(Vfp.VFPEval("driver.st_date"));
            }catch(Exception)
            {
                stDate = DateTime.Today.AddDays(1);
            }

            currentDate = new DateTime(Math.Min(stDate.Ticks, Math.Min(dateTerm.Ticks, currentDate.Ticks)));

            Vfp.doVFPCmd("SELECT driver");
            // The {^yyyy-mm-dd} strict date literal is built with the invariant culture, so it
            // doesn't depend on VFP's SET DATE format.
            string log = "SELECT drv_id, logdate from " + dbfpath +"explogs" +
                " WHERE padl(ALLTRIM(drv_id), 10)+DTOS(LOGDATE) " +
                "BETWEEN padl(ALLTRIM(" + Utils.vfpQuote(drv_id) + "), 10)+dtos({^" + driverEmpDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + "}).and. padl(ALLTRIM(" + Utils.vfpQuote(drv_id) + "), 10)" +
                " + dtos(date()).AND. !DELETED() ORDER BY 1,2 into CURSOR driverLogs";
            Vfp.doVFPCmd(log);
            Vfp.doVFPCmd("SELECT driverLogs");

            // The same day-by-day walk as Drivers.getMissingLogs, but capped at 183 days.
            // Convert.ToDateTime throws out of the method if the field text can't be parsed.
            for (int index = 0; index < 183 && driverEmpDate.AddDays(index) <= currentDate; index++)
            {
                missingDate = driverEmpDate.AddDays(index);
                string vfpDateString="";
                DateTime logDate;
                try
                {
                    vfpDateString = Convert.ToString(Vfp.VFPEval("driverLogs.logdate"));
                }
                catch (Exception)
                {
                    vfpDateString = driverEmpDate.AddDays(-999).ToString();
                }
                logDate = Convert.ToDateTime(vfpDateString);
                if (missingDate != logDate)
                {
                    if (missingdates.Length > 0)
                        missingdates = missingdates + " ,";
                    missingdates = missingdates + missingDate.ToShortDateString();
                }
                else
                {
                    while (!Convert.ToBoolean(Vfp.VFPEval("eof('driverLogs')")) && Convert.ToDateTime(Vfp.VFPEval("driverLogs.logdate")) == missingDate)
                    {
                        Vfp.doVFPCmd("skip 1 in driverLogs");
                    }
                }
            }

            // count is the number of comma-separated entries, so "d1 ,d2" gives 2. No missing days
            // gives count 0 and an empty string.
            query = "[{" +
                "\"count\": \"" + Convert.ToString(missingdates.Length > 0 ? missingdates.Split(',').Length : 0) + "\"," +
                "\"missingLogs\": \"" + missingdates+"\"" +
                "}]";
            return query;
        }

        /// <summary>
        /// seekString must already be a VFP expression, such as an id quoted by vfpQuote. The table
        /// is opened from dbfpath only when no work area holds it, and it is left selected.
        /// </summary>
        static private bool seekRecord(string dbfpath, string table, string order, string seekString)
        {
            //will return true when record is found
            if (!Convert.ToBoolean(Vfp.VFPEval("used(" + Utils.vfpQuote(table) + ")")))
                Vfp.doVFPCmd("use " + dbfpath + table + " shared again in 0");
            Vfp.doVFPCmd("select " + table);
            if (!Convert.ToBoolean(Vfp.VFPEval("order() == " + Utils.vfpQuote(order)))) Vfp.doVFPCmd("set order to " + order);
            Vfp.doVFPCmd("seek " + seekString);

            return Convert.ToBoolean(Vfp.VFPEval("found()"));
        }
    }
}
