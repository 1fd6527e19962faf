using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Text.RegularExpressions;
using ShiftWork;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShiftWork.Tests
{
    /// <summary>
    /// Gives each test a fresh working folder as the program finds it on a first start: Setup.ini
    /// copied, Database.sdf made from Database.sql, the current directory set there, then Env.load()
    /// as the main window calls it.
    /// </summary>
    public abstract class ProgramFolder : IDisposable
    {
        private readonly string previous = Directory.GetCurrentDirectory();
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "shiftwork-" + Guid.NewGuid().ToString("N"));

        protected ProgramFolder()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Folder);
            File.Copy(Path.Combine(bin, "Setup.ini"), Path.Combine(Folder, "Setup.ini"));
            using (var con = new SqlCeConnection("Data Source=" + Path.Combine(Folder, "Database.sdf")))
            {
                con.Open();
                string script = File.ReadAllText(Path.Combine(bin, "Database.sql"));
                foreach (string statement in Regex.Split(script, @"^GO\s*$", RegexOptions.Multiline))
                {
                    if (statement.Trim() == "") continue;
                    var cmd = con.CreateCommand();
                    cmd.CommandText = statement;
                    cmd.ExecuteNonQuery();
                }
            }
            Directory.SetCurrentDirectory(Folder);
            Env.load();
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(Folder, true);
        }
    }
}
