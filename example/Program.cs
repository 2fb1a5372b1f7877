// The example host's start: MapViewHost.exe <database.sqlite|script.sql> [--wd]
using System;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;

namespace MapViewHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // The first argument not starting with "--" names the database or SQL script; without
            // one, the sample script is used.
            var database = args.FirstOrDefault(a => !a.StartsWith("--")) ?? "example/sample.sql";
            // The --wd switch, anywhere in the arguments, picks the water distribution model.
            var model = args.Contains("--wd") ? MUModelOption.WaterDistribution : MUModelOption.CSharp;
            var shell = new Shell();
            // Start waits for the Load event, which Application.Run raises before the window first
            // appears.
            shell.Load += (s, e) => shell.Start(database, model);
            Application.Run(shell);
        }
    }
}
