using System.Linq;
using Xunit;

namespace Tests
{
    public class Jobs : RunsTheProgram
    {
        [Fact]
        public void ListDrivers()
        {
            string[] answers = Run(Line("driver.dbf~Drivers~getDrivers"), new string[0]);

            Assert.Equal(new[] { "Drivers~getDrivers~[{\"driverId\":\"D001\",\"firstName\":\"John\",\"lName\":\"Smith\"},"
                + "{\"driverId\":\"D002\",\"firstName\":\"Marie\",\"lName\":\"Tremblay\"}]" }, answers.Select(Decode));
        }
    }
}
