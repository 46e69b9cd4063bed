/*
 * Runs a line-based request loop in which each input line is Base64 text holding a table path, a
 * class name, a static method name and arguments, separated by '~'. The table is opened in VFP,
 * then the named public static method of a dataRequestModule class is found by reflection and
 * called with the remaining fields. Handlers write their own replies to standard output.
 */
using System;
using vfpcmds;
using System.Text;
using dataRequestModule;
using WebLogic;
using System.Reflection;

namespace dataRequestModule
{
    public class ApiVfp
    {
        /// <summary>
        /// One instance serves every class deriving from ApiVfp, so the work areas and record
        /// pointers one handler leaves are what the next handler sees.
        /// </summary>
        protected static vfpcmdsClass Vfp = new vfpcmdsClass();
        public delegate string processRequest();

        public static void initApi(string[] args)
        {
            string line;
            Console.SetIn(new System.IO.StreamReader(Console.OpenStandardInput(8192)));
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Vfp.doVFPCmd("set deleted on");
            Vfp.doVFPCmd("set exclusive off");
            Vfp.doVFPCmd("set exact on");
            do
            {
                if (args.Length == 0)
                    line = Console.ReadLine();
                else
                    line = args[0];
                try
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        line = encode.b64decode(line);
                        string[] param, classfname;
                        // Example: "p~Drivers~getDriver~D7" opens table p, and Split yields
                        // classfname [p, Drivers, getDriver] and param [D7], so the call is
                        // Drivers.getDriver(param). With fewer than three fields the indexing
                        // throws, and the catch reports it.
                        string[] body = line.Split('~');
                        Vfp.doVFPCmd("use (" + Utils.vfpQuote(body[0]) + ") SHARED AGAIN IN 0");
                        Utils.Split(body, 3, out classfname, out param);

                        Type classType = Type.GetType("dataRequestModule." + classfname[1]);
                        MethodInfo method = classType.GetMethod(body[2], BindingFlags.Static | BindingFlags.Public);
                        method.Invoke(null, new object[] { param });
                    }
                }
                catch (Exception ex)
                {
                    // The error line is plain text, not Base64. Exceptions thrown inside a handler
                    // arrive wrapped by Invoke, so the printed message is the wrapper's.
                    Console.WriteLine("Error Message :" + ex.Message + "in " + line);
                }
                if (args.Length != 0)
                    break;
            } while (line != null);

            Console.ReadLine();
        }
        static void Main(string[] args)
        {
            initApi(args);
        }

        public static void Execute(string func)
        {
            Console.WriteLine(func);
        }
    }
}
