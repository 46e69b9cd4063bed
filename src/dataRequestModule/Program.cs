/*
 * Reads tilde-separated commands from the first argument or from standard input lines, opens the
 * named Visual FoxPro table through the shared vfpcmdsClass instance, and either writes every
 * driver row as a JSON array or overwrites one driver's fields from JSON. The shared instance
 * keeps the open table, index order and record pointer between calls, so editDriver depends on
 * Main having opened the table and set the session options first. Every value placed into a
 * command string goes through vfpString.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Script.Serialization;
using vfpcmds;
namespace dataRequestModule
{
    class Program
    {
        public static vfpcmdsClass Vfp = new vfpcmdsClass();   // Create instance of VFPCMDS add-in    
       public static void editDriver(string drv_id,string data)
        {
            // SEEK searches the active index, so the order is set first; a null or empty id then
            // changes nothing.
            Vfp.doVFPCmd("set order to DRV_ID"); 
            if(drv_id!=null && drv_id != "")
            {
                Vfp.doVFPCmd("SEEK(" + vfpString(drv_id) + ")");
                // found() tells whether SEEK landed on a matching record; if not, the data is
                // never parsed or written.
                if (Convert.ToBoolean(Vfp.VFPEval("found()")))
                {
                    // Each element of the JSON array is written over the same found record, so
                    // with several elements the last one's values remain.
                    List<Driver> parsedJSON = parseJSON<Driver>(data);  //parse the updated Data
                    //update the driver on the local system
                    parsedJSON.ForEach((Driver item) =>
                    {
                       updateDriverObject(item); 
                    });
                }
            }
        }
        //build a VFP string literal that keeps single quotes as data
        static string vfpString(string value)
        {
            if (value == null) return "''";
            // For example, O'Neil becomes 'O'+CHR(39)+'Neil', so the quote never ends the literal
            // early.
            return "'" + value.Replace("'", "'+CHR(39)+'") + "'";
        }
        public static void updateDriverObject(Driver data)
        {
            // REPLACE acts on the current record, which editDriver placed with SEEK; a null
            // property becomes an empty literal and clears its field.
            Vfp.doVFPCmd("REPLACE Fname WITH " + vfpString(data.firstName));
            Vfp.doVFPCmd("REPLACE Lname WITH " + vfpString(data.lName));
            Vfp.doVFPCmd("REPLACE City WITH " + vfpString(data.city));
            Vfp.doVFPCmd("REPLACE Addr WITH " + vfpString(data.address));
            Vfp.doVFPCmd("REPLACE Prov WITH " + vfpString(data.prov));
            Vfp.doVFPCmd("REPLACE PostCode WITH " + vfpString(data.postCode));
            Vfp.doVFPCmd("REPLACE Home_term WITH " + vfpString(data.homeTerminal));
            Vfp.doVFPCmd("REPLACE SIN WITH " + vfpString(data.SIN));
        }
        public static string getDrivers(ref vfpcmdsClass Vfp)
        {
            List<Driver> list = new List<Driver>();
            Driver driver ;
            // Rows are read from the work area aliased driver, from the top until eof.
            Vfp.doVFPCmd("select driver");
            Vfp.doVFPCmd("goto top");
            while (!Convert.ToBoolean(Vfp.VFPEval("eof('driver')")))
            {                                                                                                                                                 
                driver  = new Driver()
                {
                    driverId = Convert.ToString(Vfp.VFPEval("alltrim(driver.drv_id)")),
                    firstName = Convert.ToString(Vfp.VFPEval("alltrim(driver.Fname)")),
                    lName= Convert.ToString(Vfp.VFPEval("alltrim(driver.Lname)")),
                    city= Convert.ToString(Vfp.VFPEval("alltrim(driver.City)")),
                    address= Convert.ToString(Vfp.VFPEval("alltrim(driver.Addr)")),
                    prov= Convert.ToString(Vfp.VFPEval("alltrim(driver.Prov)")),
                    postCode= Convert.ToString(Vfp.VFPEval("alltrim(driver.PostCode)")),
                    homeTerminal= Convert.ToString(Vfp.VFPEval("alltrim(driver.Home_term)")) ,
                    SIN= Convert.ToString(Vfp.VFPEval("alltrim(driver.sin)")),
                    Phone = Convert.ToString(Vfp.VFPEval("driver.Phone1")),
                    dob = Convert.ToString(Vfp.VFPEval("DTOC(driver.birthdate)")),
                    language= Convert.ToString(Vfp.VFPEval("driver.Language")),
                    terminal= Convert.ToString(Vfp.VFPEval("alltrim(driver.Terminal)")),
                    Ftime= Convert.ToString(Vfp.VFPEval("alltrim(driver.FTime)"))
                };
                // alltrim turns an all-blank id into an empty string, so such rows are left out of
                // the JSON.
                if (driver.driverId != "") list.Add(driver);
                Vfp.doVFPCmd("skip 1 in driver");   
            }
            return getJSON(list);
            
        }
        static string getJSON(List<Driver> list)
        {
            JavaScriptSerializer parser = new JavaScriptSerializer();
            // An empty list serializes as [].
            return parser.Serialize(list);
        }
        public static List<T> parseJSON<T>(string json)
        {
            JavaScriptSerializer parser = new JavaScriptSerializer();

            return parser.Deserialize<List<T>>(json);
        }
        public static List<string> GetProperties(object pObject)
        {
            // Returns the public property names of the object's runtime type; null gives an empty
            // list.
            List<string> retValArray = new List<string>();
            if (pObject != null)
            {
                //Use reflection to get properties of the object
                PropertyInfo[] propertyInfo = pObject.GetType().GetProperties();

                //Iterate through the collection of properties
                foreach (PropertyInfo info in propertyInfo)
                {
                    //Add to the return value array
                    retValArray.Add(info.Name);
                }
            }
            return retValArray;
        }
        static void Main(string[] args)
        {         
            // UTF-8 output keeps non-ASCII names intact in the printed JSON.
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            // With deleted on, deleted records are skipped by SEEK and by the scan in getDrivers;
            // exclusive off opens tables shared.
            Vfp.doVFPCmd("set deleted on");
            Vfp.doVFPCmd("set exclusive off");
            // SEEK then finds a driver ID only whole, never as the start of a longer one.
            Vfp.doVFPCmd("set exact on");
            string commands;
            //loop until input ends
            do {
                //read command line
                // -- do while there is still command lines
                if (args.Length == 0)
                {
                    // ReadLine returns null when input ends, and the while condition then stops
                    // the loop.
                    commands = Console.ReadLine();
                }
                else
                {
                    commands = args[0];
                }
                try  //report any error and go on
                {
                if (!string.IsNullOrEmpty(commands))
                  {
                     // Expected form is table~command, with id~json added for editDrivers; too few
                     // parts throw IndexOutOfRangeException, which the catch prints.
                     string[] command = commands.Split('~');
                     Vfp.doVFPCmd("use (" + vfpString(command[0]) + ")");
                        
                     // Any other command name only opens the table.
                     if (command[1] == "getDrivers")
                     {
                       Console.WriteLine(getDrivers(ref Vfp));
                     }
                     else if (command[1] == "editDrivers")
                     {
                        editDriver(command[2],command[3]);
                     }
                  }
                } catch(Exception e)
                {
                    // After the message the loop goes on to the next input line.
                    Console.WriteLine("Error Message :"+e.Message);
                }
                if (args.Length != 0 )
                {
                    // With an argument, only that single command runs.
                    break;
                }
            } while (commands!=null) ;
            // Waits for one more line before the program exits.
            Console.ReadLine();

        }


    }
}
