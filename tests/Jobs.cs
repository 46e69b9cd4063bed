/*
 * Runs dataRequestModule.exe through RunsTheProgram with requests shaped
 * table~class~method~arguments and checks what it prints: Drivers and Login answers are
 * base64-encoded and name their class and a method, Driver answers are plain text starting with
 * the method. WebLogicEncode calls the encode helpers directly.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WebLogic;
using Xunit;

namespace Tests
{
    public class Jobs : RunsTheProgram
    {
        [Fact]
        public void ListDrivers()
        {
            // With no input lines the request goes as the command-line argument, encoded like a
            // line, and yields one answer.
            string[] answers = Run(Line("driver.dbf~Drivers~getDrivers"), new string[0]);

            Assert.Equal(new[] { "Drivers~getDrivers~[{\"driverId\":\"D001\",\"firstName\":\"John\",\"lName\":\"Smith\"},"
                + "{\"driverId\":\"D002\",\"firstName\":\"Marie\",\"lName\":\"Tremblay\"}]" }, answers.Select(Decode));
        }

        [Fact]
        public void ListDriversOlderClass()
        {
            string answer = Send("driver.dbf~Driver~getDrivers").Single();

            List<Dictionary<string, object>> drivers = Records(answer);
            Assert.StartsWith("getDrivers~[", answer);
            Assert.Equal(new[] { "D001", "D002" }, drivers.Select(d => d["driverId"]));
            // Values arrive as JSON strings: the date as MM/dd/yyyy, Hrs_pct with two decimals.
            Assert.Equal(new object[] { "Toronto", "(416) 555-0101", "05/14/1980", "1", "100.00" },
                new[] { "city", "Phone", "dob", "language", "Hrs_pct" }.Select(f => drivers[0][f]));
        }

        [Fact]
        public void OneDriverWithItsMissingLogs()
        {
            // One run, three requests: a known driver, an unknown id and an empty id, the last two
            // answering empty lists.
            string[] answers = Send("driver.dbf~Drivers~getDriver~D002", "driver.dbf~Drivers~getDriver~D999", "driver.dbf~Drivers~getDriver~");

            Dictionary<string, object> driver = Records(Decode(answers[0])).Single();
            Assert.Equal(new object[] { "Marie", "Tremblay", "11/02/1975", "03/01/2019", "Luc Tremblay" },
                new[] { "firstName", "lName", "dob", "Date_emp", "Emg_cntc" }.Select(f => driver[f]));
            // The serializer gives a JSON array inside a record as an ArrayList.
            Assert.Equal(new[] { "03/05/2019" }, ((ArrayList)driver["missingLogs"]).Cast<string>());
            Assert.Equal(new[] { "Drivers~getDriver~[]", "Drivers~getDriver~[]" }, answers.Skip(1).Select(Decode));
        }

        [Fact]
        public void EditDriverOlderClass()
        {
            // Single shows that neither Driver editDriver request prints a line; only getDrivers
            // answers.
            string answer = Send(@"driver.dbf~Driver~editDriver~D001~[{""firstName"":""Jean"",""lName"":""D'Arc"",""city"":""Quebec"","
                + @"""address"":""1 Grande Allee"",""prov"":""QC"",""postCode"":""G1R2J5"",""homeTerminal"":""QUE"",""SIN"":""046-454-286"","
                + @"""terminal"":""QUE"",""Ftime"":""N"",""Drvtype"":""CT"",""language"":""2"",""Phone"":""000"",""dob"":""01/01/1990""}]",
                "driver.dbf~Driver~editDriver~D00~[{\"lName\":\"Other\",\"language\":\"1\"}]",
                "driver.dbf~Driver~getDrivers").Single();

            Dictionary<string, object> driver = Records(answer)[0];
            // Phone and dob keep their old values despite the edit, and the D00 edit, a prefix of
            // D001, leaves D001's lName and language as the first edit set them.
            Assert.Equal(new object[] { "D'Arc", "Quebec", "QUE", "N", "CT", "2", "(416) 555-0101", "05/14/1980" },
                new[] { "lName", "city", "terminal", "Ftime", "Drvtype", "language", "Phone", "dob" }.Select(f => driver[f]));
        }

        [Fact]
        public void MissingLogs()
        {
            Assert.Equal(new[] { "getMissingLogs~[\"" + string.Join("\",\"", D001MissingLogs) + "\"]" },
                Send("driver.dbf~Driver~getMissingLogs~D001"));
        }

        [Fact]
        public void LogIn()
        {
            // Right pair, wrong password, 7 in place of 42, unknown user and empty password, each
            // with the run's folder last.
            string[] answers = Send("Tdpw.dbf~Login~checkCredential~42-admin~secret~" + Dir, "Tdpw.dbf~Login~checkCredential~42-admin~wrong~" + Dir,
                "Tdpw.dbf~Login~checkCredential~7-admin~secret~" + Dir, "Tdpw.dbf~Login~checkCredential~42-nobody~secret~" + Dir,
                "Tdpw.dbf~Login~checkCredential~42-admin~~" + Dir);

            Assert.Equal(new[] { "2-ACCESS GRANTED", "0-ACCESS DENIED", "0-ACCESS DENIED", "0-USERNAME NOT FOUND", "0-ACCESS DENIED" },
                answers.Select(a => Decode(a).Replace("Login~login~", "")));
        }

        [Fact]
        public void LineThatIsNotValid()
        {
            // Lines go as given: one not base64, one naming an unknown class, then one that must
            // still be answered.
            string[] answers = Run("", new[] { "not base64!", Line("driver.dbf~Nope~getDrivers"), Line("driver.dbf~Drivers~getDrivers") });

            Assert.Equal(3, answers.Length);
            Assert.StartsWith("Error Message :", answers[0]);
            Assert.EndsWith("in not base64!", answers[0]);
            Assert.StartsWith("Error Message :", answers[1]);
            Assert.EndsWith("in driver.dbf~Nope~getDrivers", answers[1]);
            Assert.StartsWith("Drivers~getDrivers~[", Decode(answers[2]));
        }
    }

    public class WebLogicEncode
    {
        [Fact]
        public void RoundTrips()
        {
            string text = "Drivers' logs: 9 missing";

            // Decryption must succeed with a key differing only in its last character, and give
            // null for text never encrypted.
            Assert.Equal(text, encode.Decrypt(encode.Encrypt(text, "siteKey1-a"), "siteKey1-b"));
            Assert.Equal(text, encode.b64decode(encode.b64encode(text)));
            Assert.Null(encode.Decrypt(text, "siteKey1"));
        }
    }
}
