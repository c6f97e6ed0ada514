/*
 * Parses the command line during construction and exposes the values as properties. The
 * constructor declares the options, attaches a handler that copies the bound values into the
 * properties, and invokes the command synchronously, so the properties are filled once the
 * constructor returns. Anything the parser writes goes to a console whose writers discard the
 * text.
 */
using System.CommandLine;
using System.CommandLine.Invocation;
using System.CommandLine.IO;
using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.Core.Utils
{
    public sealed class CommandLineArguments
    {
        public CommandLineArguments(string[] args)
        {
            //set up commandline options
            var rootCommand = new RootCommand
            {
                new Option("--locked"),
                new Option("--lspath") {Argument = new Argument<string>()},
                new Option("--ssurl") {Argument = new Argument<string>()},
                new Option("--ssauth") {Argument = new Argument<SecretServerAuthType?>()},
                new Option("--ssname") {Argument = new Argument<string>()},
                new Option("--disablelocalvault"),
                new Option("--logo") {Argument = new Argument<string>()},
                new Option("--logocollapsed") {Argument = new Argument<string>()}
            };

            // The handler receives a ParsedOptions filled by matching each option to the property
            // of the same name, ignoring case and the leading dashes.
            rootCommand.Handler = CommandHandler.Create<ParsedOptions>(options =>
            {
                // Options without an argument bind as true when given and false otherwise.
                IsAppInLockedMode = options.locked;
                SecretServerUrl = options.ssUrl;
                SecretServerName = options.ssName;
                SecretServerAuthType = options.ssAuth;
                ChangeLocalStoragePath = options.lspath;
                DisableLocalVault = options.disablelocalvault;
                Logo = options.logo;
                LogoCollapsed = options.logocollapsed;
            });

            // Passing TConsole keeps help and error text off the real console.
            var result = rootCommand.Invoke(args, new TConsole());
        }
        
        public bool IsAppInLockedMode { get; set; }
        public string SecretServerUrl { get; set; }
        public string SecretServerName { get; set; }
        /// <summary>
        /// Null when --ssauth is not given.
        /// </summary>
        public SecretServerAuthType? SecretServerAuthType { get; set; }
        public string ChangeLocalStoragePath { get; set; }

        public bool DisableLocalVault { get; set; }
        public string Logo { get; set; }

        public string LogoCollapsed { get; set; }

        /// <summary>
        /// Reports no redirection and returns a new discarding writer on each access.
        /// </summary>
        public class TConsole : IConsole
        {
            public IStandardStreamWriter Out => new TStandardStreamWriter();public bool IsOutputRedirected => false;
            public IStandardStreamWriter Error => new TStandardStreamWriter();
            public bool IsErrorRedirected => false;
            public bool IsInputRedirected => false;
        }

        /// <summary>
        /// Property names must stay aligned with the option names above, or that value stays at its
        /// default.
        /// </summary>
        internal class ParsedOptions
        {
            public bool locked { get; set; }
            public string ssUrl { get; set; }
            public string ssName { get; set; }
            public SecretServerAuthType? ssAuth { get; set; }
            public string lspath { get; set; }
            public bool disablelocalvault { get; set; }
            public string logo { get; set; }
            public string logocollapsed { get; set; }
        }

        public class TStandardStreamWriter : IStandardStreamWriter
        {
            /// <summary>
            /// Drops every string written.
            /// </summary>
            public void Write(string value)
            {
            }
        }
    }
}
