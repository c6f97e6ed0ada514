using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using MvvmCross;
using MvvmCross.Logging.LogProviders;
using MvvmCross.ViewModels;
using Xunit;
using App.Import;

namespace Zendedex.ConnectionManager.Tests.Core
{
    /// <summary>
    /// The branding a start option leaves for the program's next start, and an RDCMan file whose
    /// servers all sit in nested groups.
    /// </summary>
    [Collection("LocalStorage")]
    public sealed class LaunchOptionsAndImportTests : IDisposable
    {
        private readonly CoreHost _host = new CoreHost();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// The images land where the WPF program's App.ApplySharedSettings reads them at its start
        /// (&lt;shared&gt;\Assets\logo.png and logo_collapsed.png); that reader is WPF and doesn't run here.
        /// </summary>
        [Fact]
        public async Task TheLogoOptionsLeaveTheImagesWhereTheProgramReadsThem()
        {
            await _host.CreateStorageAsync();
            var logo = Path.Combine(_host.Folder, "brand.png");
            var collapsed = Path.Combine(_host.Folder, "brand-small.png");
            File.WriteAllBytes(logo, new byte[] { 1, 2, 3 });
            File.WriteAllBytes(collapsed, new byte[] { 4, 5 });

            await Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync(new[] { "--logo", logo, "--logocollapsed", collapsed });

            var assets = Path.Combine(_host.AppSettings.AppSharedDataFolder, "Assets");
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(assets, "logo.png")));
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Path.Combine(assets, "logo_collapsed.png")));
        }

        /// <summary>
        /// A file without top-level servers, whose group holds only a subgroup, is read through, and a
        /// file without servers reads nothing (its lists are absent). The import itself stops where the
        /// program's mapper is built (hidden strings), so the reader is driven with the server mapping
        /// alone, as ExternalStorageTests does.
        /// </summary>
        [Fact]
        public void AnRdcManFileWithOnlyNestedGroupsIsRead()
        {
            const string rdg = @"<?xml version=""1.0"" encoding=""utf-8""?>
<RDCMan programVersion=""2.7"" schemaVersion=""3"">
  <file>
    <properties><name>lab</name></properties>
    <group>
      <properties><name>site</name></properties>
      <group>
        <properties><name>web</name></properties>
        <server><properties><name>web1</name></properties></server>
        <server><properties><name>web2</name></properties></server>
      </group>
    </group>
  </file>
</RDCMan>";
            var mapper = new MapperConfiguration(cfg => cfg.AddProfile<ServerMappingProfile>()).CreateMapper();
            var reader = new RdcManServerImporter(new Log4NetLogProvider(), mapper);
            using (var text = new StringReader(rdg))
                reader.Load(text);

            var names = new List<string>();
            while (reader.TryRead(out var entry))
                names.Add(entry.Name);
            using (var text = new StringReader("<RDCMan programVersion=\"2.7\" />"))
                reader.Load(text);

            Assert.Equal(new[] { "web1", "web2" }, names);
            Assert.False(reader.TryRead(out _));
        }
    }
}
