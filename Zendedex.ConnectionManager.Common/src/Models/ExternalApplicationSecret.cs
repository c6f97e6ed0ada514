/*
 * A secret of type ExternalApplication, fixed by its constructor, that describes launching a
 * process. It holds credentials, process names and arguments for the default platform and Mac,
 * launch options, window and process recording settings, and the SSH proxy and tunnel fields that
 * the SshProxySecret contract needs. Every property is a plain get/set with no validation, so
 * ports, hosts and names are not checked here.
 */
using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.Common.Models
{
    public class ExternalApplicationSecret  : Secret, SshProxySecret
    {
        public ExternalApplicationSecret() : base(SecretType.ExternalApplication)
        {
            
        }
    
        public string UserName { get; set; }

        public string Password { get; set; }

        public string ProcessName { get; set; }

        public string ProcessArguments { get; set; }

        public string MacProcessName { get; set; }

        public string MacProcessArguments { get; set; }
        public string Domain { get; set; }   
        
        public bool LaunchAsUser { get; set; }
        
        public string FileToRun { get; set; }
        
        public bool LoadUserProfile { get; set; }
        
        public bool UseShellExecute { get; set; }
        
        public object MacFileToRun { get; set; }
        
        public bool RecordMultipleWindows { get; set; }
        
        public string AdditionalProcessesToRecord { get; set; }
        public bool UseSshProxy { get; set; }
        public string SshProxyHost { get; set; }
        public int SshProxyPort { get; set; }
        public string SshProxyUserName { get; set; }
        public string SshProxyPassword { get; set; }
        public string SshPublicKeyFingerPrint { get; set; }
        public string TunnelRemoteHost { get; set; }
        public int TunnelRemotePort { get; set; }

    }
}
