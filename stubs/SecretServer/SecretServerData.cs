// Stand-in for the remote secrets server (its maker's own server, which can't be had): the users,
// folders, templates and secrets it keeps in memory, seeded by whoever starts it.
using System.Collections.Generic;

namespace SecretServerStandIn
{
    public class StandInUser
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
    }

    public class StandInFolder
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>-1 for a root folder.</summary>
        public int ParentId { get; set; } = -1;
    }

    public class StandInTemplate
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class StandInField
    {
        public string Name { get; set; }
        public string Slug { get; set; }
        public string Value { get; set; }
        public bool IsPassword { get; set; }
        public bool IsNotes { get; set; }
        public bool IsFile { get; set; }
        /// <summary>A list field: its values are served by the field lookup.</summary>
        public List<string> ListValues { get; set; }
    }

    public class StandInLauncher
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Application { get; set; }
        public bool IsRecorded { get; set; }
        /// <summary>The launcher type id the launch reports (1 generic, 2 RDP, 3 SSH).</summary>
        public int TypeId { get; set; } = 1;
        /// <summary>The program a generic (external application) launcher starts.</summary>
        public string ProcessName { get; set; }
    }

    /// <summary>
    /// One launch of a secret: the ids the launch gave, the keys its arguments and images are
    /// encrypted with, and what the session service received.
    /// </summary>
    public class StandInLaunch
    {
        public System.Guid Guid { get; set; }
        public System.Guid SessionGuid { get; set; }
        public string SessionKey { get; set; }
        public int SecretId { get; set; }
        public int LauncherId { get; set; }
        public bool Record { get; set; }
        public string ArgumentsJson { get; set; }
        public byte[] Key { get; set; }
        public byte[] Iv { get; set; }
        public byte[] ImageKey { get; set; }
        public byte[] ImageIv { get; set; }
        public int StatusUpdates { get; set; }
        public List<byte[]> Screenshots { get; } = new List<byte[]>();
        public List<byte[]> Segments { get; } = new List<byte[]>();
        /// <summary>How much of each segment changed since the one before, as the client reported it.</summary>
        public List<int> ImageDifferentials { get; } = new List<int>();
        public bool RecordingComplete { get; set; }
        /// <summary>The session ended: by the client (EndSession), or by whoever seeds the stand-in (a terminated session).</summary>
        public bool Ended { get; set; }
        /// <summary>A warning the session's status carries, with StatusMessage as its text (set by whoever seeds the stand-in).</summary>
        public bool Warning { get; set; }
        public string StatusMessage { get; set; }
    }

    public class StandInSecret
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int FolderId { get; set; } = -1;
        public int TemplateId { get; set; }
        public List<StandInField> Fields { get; set; } = new List<StandInField>();
        public List<StandInLauncher> Launchers { get; set; } = new List<StandInLauncher>();
        /// <summary>The secret must be checked out before it is viewed; one user at a time.</summary>
        public bool CheckOutEnabled { get; set; }
        public int? CheckedOutByUserId { get; set; }
        /// <summary>Viewing asks for a comment.</summary>
        public bool RequiresComment { get; set; }
    }

    public class StandInAccessRequest
    {
        public int Id { get; set; }
        public int SecretId { get; set; }
        public int UserId { get; set; }
        public string Comment { get; set; }
        public string Status { get; set; }
        public System.DateTime RequestDate { get; set; }
    }
}
