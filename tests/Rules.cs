/*
 * Checks rules of the running program's Drivers class: which fields editDriver writes, that an
 * earlier getDriver does not narrow a later driver list, which days count as missing logs, and
 * that a run prints nothing after its last answer.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests
{
    public class Rules : RunsTheProgram
    {
        [Fact]
        public void EditDriverWritesTheContactAndTheFieldsAfterIt()
        {
            string[] answers = Send(@"driver.dbf~Drivers~editDriver~D002~[{""firstName"":""Anne"",""lName"":""O'Neil"",""city"":""Laval"","
                + @"""address"":""3 Rue Principale"",""prov"":""QC"",""postCode"":""H7N1A1"",""homeTerminal"":""MTL"",""SIN"":""130-692-544"","
                + @"""terminal"":""MTL"",""dob"":""11/02/1975"",""Date_emp"":""01/01/2018"",""Email"":""anne@example.com"","
                + @"""Emg_cntc"":""Paul O'Neil"",""Ftime"":""Y"",""Drvtype"":""LH""}]", "driver.dbf~Drivers~getDriver~D002");

            // The edit's confirmation comes first; the getDriver after it in the same run shows
            // what was written.
            Assert.Equal("Drivers~editDriver~Drivers Information Updated", Decode(answers[0]));
            Dictionary<string, object> driver = Records(Decode(answers[1])).Single();
            Assert.Equal(new object[] { "O'Neil", "Laval", "Paul O'Neil", "Y", "LH" },
                new[] { "lName", "city", "Emg_cntc", "Ftime", "Drvtype" }.Select(f => driver[f]));
            // The missing logs are those of the 183 days before the end date, not of the 183 after hiring.
            List<string> missingLogs = ((ArrayList)driver["missingLogs"]).Cast<string>().ToList();
            // Only the count and the two end dates are checked.
            Assert.Equal(new object[] { 175, "09/08/2018", "03/05/2019" }, new object[] { missingLogs.Count, missingLogs[0], missingLogs.Last() });
        }

        [Fact]
        public void GetDriversAfterGetDriverListsEveryLiveDriver()
        {
            string[] answers = Send("driver.dbf~Drivers~getDriver~D002", "driver.dbf~Driver~getDrivers",
                "driver.dbf~Drivers~getDriver~D002", "driver.dbf~Drivers~getDrivers");

            // Each class, asked after a getDriver for D002, must still list both drivers; the
            // Driver answer is plain text.
            Assert.Equal(new[] { "D001", "D002" }, Records(answers[1]).Select(d => d["driverId"]));
            Assert.Equal(new[] { "D001", "D002" }, Records(Decode(answers[3])).Select(d => d["driverId"]));
        }

        [Fact]
        public void MissingLogsAreTheDaysWithNoLogFromDateEmpToDateTerm()
        {
            Dictionary<string, object> driver = Records(Decode(Send("driver.dbf~Drivers~getDriver~D001")[0])).Single();

            // These must match the dates the Driver class's getMissingLogs gives in Jobs.
            Assert.Equal(D001MissingLogs, ((ArrayList)driver["missingLogs"]).Cast<string>());
        }

        [Fact]
        public void ASessionEndsWithItsLastAnswer()
        {
            // Assert.Single fails if any further line is printed after the answer.
            Assert.StartsWith("Drivers~getDrivers~", Decode(Assert.Single(Send("driver.dbf~Drivers~getDrivers"))));
        }
    }
}
