// Stand-in for the remote secrets server: the console start. It seeds one user, a few folders,
// templates and secrets, listens on 127.0.0.1 and runs until Enter is pressed.
using System;
using System.Collections.Generic;

namespace SecretServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = 5080;
            for (var i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port" && !int.TryParse(args[i + 1], out port))
                {
                    Console.Error.WriteLine("usage: SecretServerStandIn.exe [--port N]");
                    return 2;
                }
            }

            using (var server = new SecretServerStandIn(port))
            {
                Seed(server);
                server.Start();
                Console.WriteLine($"Secrets-server stand-in on {server.Url}/ (user admin, password admin). Press Enter to stop.");
                Console.ReadLine();
            }
            return 0;
        }

        private static void Seed(SecretServerStandIn server)
        {
            server.Users.Add(new StandInUser { Id = 1, UserName = "admin", Password = "admin", DisplayName = "Administrator", Email = "admin@example.test" });
            server.Templates.Add(new StandInTemplate { Id = 6001, Name = "Windows Account" });
            server.Templates.Add(new StandInTemplate { Id = 6002, Name = "Unix Account (SSH)" });
            server.Folders.Add(new StandInFolder { Id = 1, Name = "Servers" });
            server.Folders.Add(new StandInFolder { Id = 2, Name = "Linux", ParentId = 1 });
            server.Secrets.Add(new StandInSecret
            {
                Id = 11, Name = "web01", FolderId = 1, TemplateId = 6001,
                Fields = new List<StandInField>
                {
                    new StandInField { Name = "Machine", Slug = "machine", Value = "web01.example.test" },
                    new StandInField { Name = "Username", Slug = "username", Value = "administrator" },
                    new StandInField { Name = "Password", Slug = "password", Value = "secret", IsPassword = true }
                },
                Launchers = new List<StandInLauncher> { new StandInLauncher { Id = 2, Name = "Remote Desktop", Application = "Microsoft-RDP", TypeId = 2 } }
            });
            server.Secrets.Add(new StandInSecret
            {
                Id = 12, Name = "db01", FolderId = 2, TemplateId = 6002, CheckOutEnabled = true,
                Fields = new List<StandInField>
                {
                    new StandInField { Name = "Host", Slug = "host", Value = "db01.example.test" },
                    new StandInField { Name = "Password", Slug = "password", Value = "secret", IsPassword = true }
                },
                Launchers = new List<StandInLauncher> { new StandInLauncher { Id = 3, Name = "PuTTY", Application = "PuTTY", TypeId = 3 } }
            });
        }
    }
}
