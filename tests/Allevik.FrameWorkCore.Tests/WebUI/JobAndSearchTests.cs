/*
 * Tests for button jobs, the delayed-delete timer and advanced-search metadata scanning. All of
 * them run in the shared "host" collection, so they share one HostFixture and do not run in
 * parallel with other tests in that collection. TemplateJob and TestAdvancedSearchSource are stubs
 * whose outputs let each test see which template or source was chosen. The FTP and scan tests
 * first call fixture.BeginRequest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Allevik.Framework.Core.StandardLib.WebUI;
using Allevik.Framework.Infrastructure.TypeFinders;
using Allevik.FrameWorkCore.FileEx;
using Allevik.FrameWorkCore.FileEx.AllevikFile;
using Allevik.FrameWorkCore.WebUI.UDF;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.WebUI
{
    public class TemplateJob : CommonUdfButtonJobDLL
    {
        /// <summary>
        /// Returns the chosen template text plus the joined ids, so "project:1,2" shows the project
        /// template won. "none" marks that no template stream was passed at all.
        /// </summary>
        public override string ExcuteDetail(Stream stream, List<string> listObject, string buttonId)
        {
            return stream == null ? "none" : new StreamReader(stream).ReadToEnd() + ":" + string.Join(",", listObject);
        }

        /// <summary>
        /// Only button "b1" has a project template; every other id gets null, so the standard
        /// template is used.
        /// </summary>
        public override Stream GetCustomTemplate(string buttonId) => buttonId == "b1" ? new MemoryStream(Encoding.UTF8.GetBytes("project")) : null;

        /// <summary>
        /// "b3" has neither template, which is how the test reaches the null-stream path.
        /// </summary>
        public override Stream GetStatandTemplate(string buttonId) => buttonId == "b3" ? null : new MemoryStream(Encoding.UTF8.GetBytes("standard"));
    }

    public class SearchDto
    {
    }

    public class TestAdvancedSearchSource : CustomAdvancedSearchSourceBase
    {
        /// <summary>
        /// Counts builds so the scan test can tell a cached result from a rebuilt one.
        /// </summary>
        public int Calls;

        public override Dictionary<string, Dictionary<string, List<AutoComplateControlItem>>> BuildAdnvacedSources(Dictionary<string, Dictionary<string, List<AutoComplateControlItem>>> autoComplates)
        {
            Calls++;
            // Adds one enabled "Search" item under "SCM.Wms", keyed by SearchDto's full type name;
            // the scan test reads it back through exactly those two keys.
            AddDataSrouce(autoComplates, "SCM.Wms", typeof(SearchDto).FullName, BuildControlItem<SearchDto>("Search", "SCM.Wms", "/api/search", "SearchDto", "S1", true));
            return autoComplates;
        }
    }

    [Collection("host")]
    public class JobAndSearchTests
    {
        private readonly HostFixture fixture;

        public JobAndSearchTests(HostFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Polls up to 50 times with 100 ms sleeps, about 5 seconds, then checks once more, so a
        /// condition that turns true during the last sleep still passes.
        /// </summary>
        private static bool WaitUntil(Func<bool> done)
        {
            for (int i = 0; i < 50 && !done(); i++)
            {
                Thread.Sleep(100);
            }
            return done();
        }

        [Fact]
        public void ButtonJob_TakesTheProjectTemplateBeforeTheStandardOne()
        {
            IUdfButtonJob job = new TemplateJob();
            Assert.Equal("project:1,2", job.Excute(new List<string> { "1", "2" }, "b1"));
            Assert.Equal("standard:", job.Excute(new List<string>(), "b2"));
            Assert.Equal("none", job.Excute(new List<string>(), "b3"));
            // The base job with no overrides is expected to reject execution with
            // NotSupportedException.
            Assert.Throws<NotSupportedException>(() => new CommonUdfButtonJob().Excute(null, "b1"));
        }

        [Fact]
        public void Timer_DeletesALocalFileAfterItsDelay()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, "x");
            using (var timer = new MyTimer(300, MyTimer.DeleteFileDelegate) { filePath = path })
            {
                timer.Start();
                // After 100 ms of the 300 ms delay the file must still exist, which proves the
                // delete waits for the timer.
                Thread.Sleep(100);
                Assert.True(File.Exists(path));
                Assert.True(WaitUntil(() => !File.Exists(path)));
            }
        }

        /// <summary>
        /// The FTP client does not put paths under RootFoler, so the path names the Temp folder.
        /// </summary>
        [Fact]
        public void Timer_DeletesAFileOnTheFileServer_WhenNotFoundLocally()
        {
            fixture.BeginRequest();
            var name = Guid.NewGuid().ToString("N") + ".txt";
            AllevikFtp.StaticUpload(FtpInfo.GetDefault(), new MemoryStream(Encoding.UTF8.GetBytes("hello")), name, AllevikFtp.TempFilePath);
            // Opens a new FTP connection for each check, so every poll sees the server's current
            // state.
            Func<bool> exists = () => { using (var ftp = new AllevikFtp(FtpInfo.GetDefault())) { return ftp.FileExists(AllevikFtp.TempFilePath + "/" + name); } };
            Assert.True(exists());
            using (var timer = new MyTimer(100, MyTimer.DeleteFileDelegate) { filePath = AllevikFtp.TempFilePath + "/" + name })
            {
                timer.Start();
                Assert.True(WaitUntil(() => !exists()));
            }
        }

        [Fact]
        public void Scan_ListsSearchItemsThroughTheCustomSource_AndCachesPerFlag()
        {
            fixture.BeginRequest();
            // The container's service has no custom source registered, so its scan is empty.
            Assert.Empty(fixture.App.Services.GetRequiredService<AdvancedSearchMetadataScanService>().Scan());

            var source = new TestAdvancedSearchSource();
            var service = new AdvancedSearchMetadataScanService(fixture.App.Services.GetRequiredService<ITypeFinder>(), new MemoryCache(new MemoryCacheOptions()), source);
            var item = service.Scan()["SCM.Wms"][typeof(SearchDto).FullName].Single();
            Assert.Equal(("Search", typeof(SearchDto), "/api/search", "S1", true), (item.AutoComplateAdvancedSearchAction, item.AutoComplateAdvancedSearchType, item.AutoComplateSourceUrl, item.SndID, item.IsEnabled));
            // Both scans return the same instance, and together with the scan above, the source
            // has still built only once.
            Assert.Same(service.Scan(), service.Scan());
            Assert.Equal(1, source.Calls);
            // Passing true forces another build through the source.
            service.Scan(true);
            Assert.Equal(2, source.Calls);
        }
    }
}
