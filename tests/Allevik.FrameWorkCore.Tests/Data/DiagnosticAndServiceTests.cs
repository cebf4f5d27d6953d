/*
 * Tests of framework services in the shared host collection. A failing EF command must be logged
 * with the connection's database, server and user and with its SQL; AutoMapperTool must map with
 * the profiles it registers; SubSystemService must report audit only for a session that holds the
 * Audit app; TypeUtil must strip Nullable. The constructor starts a request with no login, and
 * tests that log in start another request with the new ssid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Allevik.Framework;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Data
{
    /// <summary>
    /// Tests in one xUnit collection do not run in parallel with each other.
    /// </summary>
    [Collection("host")]
    public class DiagnosticAndServiceTests
    {
        private readonly HostFixture fixture;

        public DiagnosticAndServiceTests(HostFixture fixture)
        {
            this.fixture = fixture;
            fixture.BeginRequest();
        }

        [Fact]
        public void Failing_ef_command_is_logged_with_the_connection_summary()
        {
            var s = DataDb.Settings;
            using (var log = new LogCapture())
            using (var factory = DataContext.Factory())
            {
                var context = factory.GetDBContext();
                // The missing table makes the server reject the command, so its failure is logged.
                Assert.ThrowsAny<Exception>(() => context.Database.ExecuteSqlRaw("SELECT * FROM data_no_such_table_diag"));

                // Expected text is built from the same connection string settings, e.g.
                // [Database]:name,[DataSource]:host,[UserID]:user.
                Assert.Contains($"[Database]:{s.Database},[DataSource]:{s.Server},[UserID]:{s.UserID}", log.Text);
                // The SQL follows a newline, so it is checked at the start of a line.
                Assert.Contains("\nSELECT * FROM data_no_such_table_diag", log.Text);
            }
        }

        public class Source { public string Name { get; set; } public int Qty { get; set; } }
        public class Target { public string Name { get; set; } public int Qty { get; set; } }
        public class SourceProfile : Profile { public SourceProfile() { CreateMap<Source, Target>(); } }

        [Fact]
        public void AutoMapperTool_maps_with_the_registered_profiles()
        {
            // The global mapper is saved so the finally block can put it back after RegAllProfiles
            // has changed it.
            var mapper = AllevikContexts.Context.Mapper;
            try
            {
                new AutoMapperTool().RegAllProfiles(new List<Profile> { new SourceProfile() });
                Assert.Equal("a", AutoMapperTool.Map<Source, Target>(new Source { Name = "a", Qty = 2 }).Name);
                var target = new Target();
                // The two-argument overload maps into the given instance and returns that same
                // object.
                Assert.Same(target, AutoMapperTool.Map(new Source { Qty = 3 }, target));
                Assert.Equal(3, target.Qty);
            }
            finally
            {
                AllevikContexts.Context.Mapper = mapper;
            }
        }

        private bool AuditEnabled(params string[] sysIds)
        {
            var user = new DTO_LOGIN_USER_INFO { UserInfoId = "1", UserID = "audit", TTID = "T1" };
            // Each sys id becomes one app in the user's list; audit is expected only when one of
            // them is Audit.
            user.ListApps.AddRange(sysIds.Select(id => new DTO_EX_SYS_INFO { SysID = id }));
            // Starting a request with the stored ssid makes this user the request's login.
            var context = fixture.BeginRequest(DataDb.Login(user));
            return context.ServiceProvider.GetRequiredService<SubSystemService>().IsAuditSubSystemEnabled();
        }

        [Fact]
        public void Audit_subsystem_only_for_users_with_the_audit_app()
        {
            Assert.True(AuditEnabled("WMS", "Audit"));
            Assert.False(AuditEnabled("WMS"));
            // A request with no login also reports audit as off.
            Assert.False(fixture.BeginRequest().ServiceProvider.GetRequiredService<SubSystemService>().IsAuditSubSystemEnabled());
        }

        [Fact]
        public void TypeUtil_unwraps_nullable_types_only()
        {
            Assert.Equal(typeof(int), TypeUtil.GetUnNullableType(typeof(int?)));
            // A type that is not Nullable<T> comes back unchanged.
            Assert.Equal(typeof(string), TypeUtil.GetUnNullableType(typeof(string)));
        }
    }
}
