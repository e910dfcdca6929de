// The libraries' example: runs one generation through Generator.Execute and prints the path of its zip.
// Usage: example <dotNetMethod> [argument ...], each argument holding ';'-separated values, e.g.
//        example CreditCardNumbers setSize.small "creditCardType.Visa;creditCardType.Maestro"
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using syrevik.database;
using syrevik.generator;
using syrevik.types;
using syrevik.utils;

namespace syrevik.example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Dictionary<string, string> connectionStrings = Utils.GetSectionInAnyConfigFile("connectionStrings", AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            Db db = new Db(Utils.GetConnectionStringDecyphered(connectionStrings[Utils.GetConnectionStringKeyForBuild()]));
            Generator generator = new Generator(db, Types.AccountType.Standard);

            FileInfo zip = (FileInfo)generator.Execute(args[0], args.Skip(1).ToList());
            Console.WriteLine(zip.FullName.Replace('\\', Path.DirectorySeparatorChar));
        }
    }
}
