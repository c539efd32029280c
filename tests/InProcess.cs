using System;
using System.IO;
using System.Security.Principal;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;

namespace WebServer.Tests
{
    /// <summary>Runs the program's classes in this process, in a temp copy of the program folder as the working directory.</summary>
    public class InProcess : IDisposable
    {
        public readonly string Dir = ProgramFolder.Copy();
        private readonly string previous = Environment.CurrentDirectory;

        public InProcess()
        {
            Environment.CurrentDirectory = Dir;
            File.WriteAllText(Path.Combine(Dir, "conf", "config.ini"), "[Config]\ndocPath=" + Dir + "\nDefault=Deploy\n");
            File.WriteAllText(Path.Combine(Dir, "conf", "Users.xml"), File.ReadAllText(Path.Combine(Dir, "conf", "Users.xml"))
                .Replace("</Users>", "<User><Name>user</Name><Password>x</Password><Group>1</Group></User></Users>"));
        }

        public static object Helper(string name, object param)
        {
            return PluginManager<ITagHelper>.GetInstance(name).Process(param);
        }

        public static IPrincipal Principal(string name)
        {
            return new GenericPrincipal(new GenericIdentity(name), null);
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
            Directory.Delete(Dir, true);
        }
    }
}
