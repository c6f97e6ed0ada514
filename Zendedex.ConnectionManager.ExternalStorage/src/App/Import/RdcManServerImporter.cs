/*
 * Reads an RDCMan XML document into ConnectionEntry rows and hands them out one at a time. Load
 * deserializes the document, fills each group's and server's missing logon credentials, remote
 * desktop and local resource settings from its parent group, and maps every server through
 * AutoMapper with the whole document passed under the item key "RDCMan". Servers inside groups are
 * collected depth first and mapped after the top-level servers. TryRead walks the rows built by
 * the most recent Load, so Load must run before it.
 */
using AutoMapper;
using MvvmCross.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Zendedex.ConnectionManager.ExternalStorage.Models.RdcMan;

namespace App.Import
{
    internal sealed class RdcManServerImporter : ITextRecordReader<ConnectionEntry>
    {
        private readonly IMapper _autoMappingFactory;
        private IMvxLog _logger;
        /// <summary>
        /// Rows built by Load; each call replaces the list and the enumerator that TryRead advances
        /// over it.
        /// </summary>
        private List<ConnectionEntry> _rows;
        private IEnumerator<ConnectionEntry> _rowEnumerator;

        /// <summary>
        /// Servers found inside groups, already carrying their inherited settings, waiting to be
        /// mapped after the top-level servers.
        /// </summary>
        private List<Server> _serversList;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logProvider"></param>
        /// <param name="autoMapperFactory"></param>
        public RdcManServerImporter(IMvxLogProvider logProvider, IMapper autoMapperFactory)
        {
            _autoMappingFactory = autoMapperFactory;
            _logger = logProvider.GetLogFor<RdcManServerImporter>();
        }
 
        /// <summary>
        /// Creates XmlSerializer and uses it to deserialize RdcMan source into ConnectionEntry list rows.
        /// </summary>
        /// <param name="streamReader">A reader.</param>
        public void Load(TextReader streamReader)
        {
            RDCMan rdcManData;

            _rows = new List<ConnectionEntry>();

            var serializer = new XmlSerializer(typeof(RDCMan));

            _serversList = new List<Server>();

            var root = new Group();

            // With DTDs prohibited and no resolver, a document containing a DOCTYPE makes
            // deserialization fail, and no external resource is fetched.
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var xmlReader = XmlReader.Create(streamReader, readerSettings))
            {
                rdcManData = (RDCMan)serializer.Deserialize(xmlReader);
            }

            // Top-level servers are mapped first, so they come out before any server that sits
            // inside a group.
            // A file without top-level servers (or groups) reads no list for them.
            foreach (var server in rdcManData?.File?.Servers ?? new List<Server>())
            {
                var mergedServer = ProcessServer(server, root, rdcManData);
                // The deserialized document goes into the mapping items, so the mapping can read
                // data beyond the single server.
                Action<IMappingOperationOptions> postMap = options => options.Items["RDCMan"] = rdcManData;
                var row = _autoMappingFactory.Map<ConnectionEntry>(mergedServer, postMap);
                _rows.Add(row);
            }

            ProcessGroups(rdcManData?.File?.Groups ?? new List<Group>(), root, rdcManData);

            foreach (var server in _serversList)
            {
                var post2Map = new Action<IMappingOperationOptions>(options =>
                    options.Items["RDCMan"] = rdcManData);
                var row = _autoMappingFactory.Map<ConnectionEntry>(server, post2Map);
                _rows.Add(row);
            }

            // The enumerator is taken only once the list is complete, because adding rows
            // afterwards would invalidate it.
            _rowEnumerator = _rows.GetEnumerator();
        }

        /// <summary>
        /// Each group fills its null settings from its parent before its servers and subgroups are
        /// processed, so a value set on any ancestor flows down until some level sets its own.
        /// Example: group A has credentials X, its subgroup B has none, and server S in B has none:
        /// B takes X from A, then S takes X from B.
        /// </summary>
        private void ProcessGroups(List<Group> childGroup, Group parentGroup, RDCMan rdcMan)
        {
            foreach (var group in childGroup)
            {
                if (group.LogonCredentials == null)
                {
                    group.LogonCredentials = parentGroup.LogonCredentials;
                }

                if (group.RemoteDesktop == null)
                {
                    group.RemoteDesktop = parentGroup.RemoteDesktop;
                }

                if (group.LocalResources == null)
                {
                    group.LocalResources = parentGroup.LocalResources;
                }

                //Make copy of servers list in group
                var servers = group.Servers?.ToList() ?? new List<Server>();
                foreach (var server in servers)
                {
                    _serversList.Add(ProcessServer(server, group, rdcMan));
                }

                if (group?.Groups?.Count > 0)
                {
                    ProcessGroups(group.Groups, group, rdcMan);
                }
            }
        }

        /// <summary>
        /// Modifies the given server in place and returns that same instance.
        /// </summary>
        private Server ProcessServer(Server childServer, Group parentGroup, RDCMan rdcMan)
        {
             
            if (childServer.LogonCredentials == null)
            {
                childServer.LogonCredentials = parentGroup.LogonCredentials;
            }
            else if (string.IsNullOrWhiteSpace(childServer.LogonCredentials.UserName))
            {
                //this is a joint - e.g. from a profile.
                if (!string.IsNullOrWhiteSpace(childServer.LogonCredentials?.ProfileName?.Text))
                {
                    // Takes the first profile whose name text matches exactly, case included; when
                    // none matches, UserName and Password both become null.
                    var credentialsProfile = rdcMan.File?.CredentialsProfiles?.CredentialsProfile?
                        .Where(x => x.ProfileName?.Text == childServer.LogonCredentials.ProfileName?.Text)
                        .FirstOrDefault();
                    childServer.LogonCredentials.UserName = credentialsProfile?.UserName;
                    childServer.LogonCredentials.Password = credentialsProfile?.Password;
                }
                
            }

            if (childServer.RemoteDesktop == null)
            {
                childServer.RemoteDesktop = parentGroup.RemoteDesktop;
            }

            if (childServer.LocalResources == null)
            {
                childServer.LocalResources = parentGroup.LocalResources;
            }


            return childServer;

        }

        /// <summary>
        /// Returns true with the next row, or false with null once the rows run out. Later calls
        /// keep returning false. Example: with two rows, the calls return true, true, then false.
        /// </summary>
        public bool TryRead(out ConnectionEntry rowInputFromFile)
        {
            bool recordsFound = true;
            if(_rowEnumerator.MoveNext())
            {
                rowInputFromFile = _rowEnumerator.Current;
            }
            else
            {
                rowInputFromFile = default(ConnectionEntry);
                recordsFound = false;
            }
            return recordsFound;
        }
    }
}
