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
