/*
 * Checks framework helpers one at a time, each with plain inputs: type and reflection lookups,
 * time zones, cookie parsing, temp files, JSON converters, the address tree, column sums, business
 * log lines, and the handing of user context to a worker thread. The small nested types serve only
 * as inputs for those checks. The constructor starts a request scope before each test. The thread
 * test clears the caller's user, token and session ID before asserting, so a failed assertion does
 * not leave them set for later tests in the collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Allevik.Applications.Cryptography;
using Allevik.Framework;
using Allevik.Framework.Core.StandardLib.FileEx;
using Allevik.Framework.Core.StandardLib.JsonEx;
using Allevik.Framework.Core.StandardLib.Reflection;
using Allevik.Framework.Core.StandardLib.Utility;
using Allevik.Framework.WebApp.Interface;
using Allevik.FrameWorkCore.BaseClass;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.EmailEx;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Reflection;
using Allevik.FrameWorkCore.UserSession;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Core
{
    [Collection("host")]
    public class HelperTests
    {
        public HelperTests(HostFixture fixture)
        {
            fixture.BeginRequest();
        }

        public enum Level { First = 1, Second = 2 }

        public class Row
        {
            public decimal Amount { get; set; }
            public int Qty { get; set; }
            public int? Maybe { get; set; }
            public short Small { get; set; }
        }

        [Fact]
        public void TypeHelper_finds_types_and_classifies_them()
        {
            // An assembly-qualified name whose assembly does not exist still resolves by its type
            // name. An empty name throws ArgumentNullException.
            Assert.Equal(typeof(ResultCode), TypeHelper.GetType("Allevik.FrameWorkCore.BaseClass.ResultCode, NoSuchAssembly"));
            Assert.Throws<ArgumentNullException>(() => TypeHelper.GetType(""));
            // Gives the full type name and the assembly name joined by a comma with no space; an
            // unknown name is returned as given.
            Assert.Equal("System.Int32,System.Private.CoreLib", TypeHelper.GetTypeString<int>());
            Assert.Equal("No.Such.Type", TypeHelper.GetTypeString("No.Such.Type"));
            Assert.Contains(typeof(ApiResult), TypeHelper.GetQutanumApplicationExportedTypes(t => t.Namespace == "Allevik.FrameWorkCore.BaseClass"));

            // Open generic targets are accepted: List<int> matches IEnumerable<> and int? matches
            // Nullable<>.
            Assert.True(TypeHelper.IsAssignableFrom(typeof(List<int>), typeof(IEnumerable<>)));
            Assert.True(TypeHelper.IsAssignableFrom(typeof(int?), typeof(Nullable<>)));
            Assert.False(TypeHelper.IsAssignableFrom(typeof(Stream), typeof(IDisposable)));

            // Nullable types are classified by their underlying type, so long? counts as INTEGER.
            // char counts as STRING, dictionaries and IDictionary<,> as KEYVALUE, and lists and
            // IList<> as ARRAY.
            Assert.Equal(AllevikOpenApiTypeCode.INTEGER, TypeHelper.GetAllevikOpenApiTypeCode(typeof(long?)));
            Assert.Equal(AllevikOpenApiTypeCode.ENUM, TypeHelper.GetAllevikOpenApiTypeCode(typeof(Level)));
            Assert.Equal(AllevikOpenApiTypeCode.NUMBER, TypeHelper.GetAllevikOpenApiTypeCode(typeof(decimal)));
            Assert.Equal(AllevikOpenApiTypeCode.DATETIME, TypeHelper.GetAllevikOpenApiTypeCode(typeof(DateTime)));
            Assert.Equal(AllevikOpenApiTypeCode.STRING, TypeHelper.GetAllevikOpenApiTypeCode(typeof(char)));
            Assert.Equal(AllevikOpenApiTypeCode.KEYVALUE, TypeHelper.GetAllevikOpenApiTypeCode(typeof(Dictionary<string, int>)));
            Assert.Equal(AllevikOpenApiTypeCode.ARRAY, TypeHelper.GetAllevikOpenApiTypeCode(typeof(List<Row>)));
            Assert.Equal(AllevikOpenApiTypeCode.KEYVALUE, TypeHelper.GetAllevikOpenApiTypeCode(typeof(IDictionary<string, int>)));
            Assert.Equal(AllevikOpenApiTypeCode.ARRAY, TypeHelper.GetAllevikOpenApiTypeCode(typeof(IList<Row>)));
            // A plain class with properties is OBJECT, while object itself and a delegate such as
            // Action fall to UNKNOW.
            Assert.Equal(AllevikOpenApiTypeCode.OBJECT, TypeHelper.GetAllevikOpenApiTypeCode(typeof(Row)));
            Assert.Equal(AllevikOpenApiTypeCode.UNKNOW, TypeHelper.GetAllevikOpenApiTypeCode(typeof(object)));
            Assert.Equal(AllevikOpenApiTypeCode.UNKNOW, TypeHelper.GetAllevikOpenApiTypeCode(typeof(Action)));
        }

        [Fact]
        public void ReflectionHelper_finds_public_and_internal_implementers()
        {
            // The scan returns implementing classes but not the interface itself, and includes
            // non-public classes, as the CryptographyServiceRegister check shows.
            var core = ReflectionHelper.GetAssignableFrom<IAllevikCoreServiceRegister>().ToList();
            Assert.Contains(typeof(EmailServiceRegister), core);
            Assert.DoesNotContain(typeof(IAllevikCoreServiceRegister), core);
            Assert.Contains(ReflectionHelper.GetAssignableFrom<IAllevikAdvancedServcieRegister>(), t => t.Name == "CryptographyServiceRegister" && !t.IsPublic);
            Assert.Contains(typeof(AesService), ReflectionHelper.GetAssignableFrom(typeof(ICryptogramService)));
        }

        [Fact]
        public void TimeZoneHelper_resolves_aliases_and_falls_back_to_local()
        {
            // The lookup ignores case. Blank or unknown ids fall back to the local zone instead of
            // throwing. A Windows-style id also resolves, with an 8-hour base offset.
            Assert.Equal("Asia/Shanghai", TimeZoneHelper.FindSystemTimeZoneByAnyId("asia/shanghai").Id);
            Assert.Equal(TimeZoneInfo.Local, TimeZoneHelper.FindSystemTimeZoneByAnyId(" "));
            Assert.Equal(TimeZoneInfo.Local, TimeZoneHelper.FindSystemTimeZoneByAnyId("No/Such_Zone"));
            Assert.Equal(TimeSpan.FromHours(8), TimeZoneHelper.FindSystemTimeZoneByAnyId("China Standard Time").BaseUtcOffset);
        }

        [Fact]
        public void CookieHelper_splits_pairs_like_a_query_string()
        {
            // Pairs are split on & and each pair on its first = only, so a=1=2 keeps 1=2 as the
            // value. A part with no = is stored under the null key.
            var cookies = CookieHelper.ParseCookieValues("a=1=2&b");
            Assert.Equal("1=2", cookies["a"]);
            Assert.Equal("b", cookies[null]);
            // When written back, the null key becomes an empty name, so b turns into =b.
            Assert.Equal("a=1=2&=b", cookies.ToCookieString());
            Assert.Equal("plain", CookieHelper.ParseCookieValues("plain")[null]);
            // A trailing & leaves an empty part under the null key.
            Assert.Equal("", CookieHelper.ParseCookieValues("x=1&")[null]);
            // Keys match without regard to case. Repeated keys are joined with a comma, and the
            // first spelling of the key is kept.
            Assert.Equal("Id=1,2", CookieHelper.ParseCookieValues("Id=1&id=2").ToString());
            Assert.Empty(CookieHelper.ParseCookieValues(null));
        }

        [Fact]
        public void FileHelper_makes_temp_paths_and_delete_on_close_streams()
        {
            // The directory is created but the file is not.
            string path = FileHelper.GetRandomFullFilePath_xlsx();
            Assert.EndsWith(".xlsx", path);
            Assert.True(Directory.Exists(Path.GetDirectoryName(path)));
            Assert.False(File.Exists(path));
            File.WriteAllText(path, "x");
            // The file is removed when the stream is disposed. Opening a missing path afterwards
            // throws FileNotFoundException instead of creating the file.
            using (var stream = FileHelper.NewFileStream_DeleteOnClose(path))
            {
                Assert.Equal(1, stream.Length);
            }
            Assert.False(File.Exists(path));
            Assert.Throws<FileNotFoundException>(() => FileHelper.NewFileStream_DeleteOnClose(path));
        }

        public class Numbers
        {
            public int A { get; set; }
            public int B { get; set; }
            public long C { get; set; }
            public decimal D { get; set; }
        }

        /// <summary>
        /// Only X carries DataMember, so the default Newtonsoft contract resolver writes X alone.
        /// </summary>
        [DataContract]
        public class Contract
        {
            [DataMember]
            public int X { get; set; }

            public int Y { get; set; }
        }

        [Fact]
        public void Json_converters_and_resolver()
        {
            var date = new DateTime(2024, 1, 2, 3, 4, 5, 678);
            // Writes the date to the second, dropping the 678 ms, and reads the same pattern back.
            // A JSON null reads into DateTime? as null.
            Assert.Equal("\"2024-01-02 03:04:05\"", JsonConvert.SerializeObject(date, new DateTimeJsonConvert()));
            Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), JsonConvert.DeserializeObject<DateTime>("\"2024-01-02 03:04:05\"", new DateTimeJsonConvert()));
            Assert.Null(JsonConvert.DeserializeObject<DateTime?>("null", new DateTimeJsonConvert()));

            // An empty string, non-numeric text and null all become 0, and numeric strings are
            // parsed, so "12" becomes 12L. The decimal field is covered by the same converter.
            var numbers = JsonConvert.DeserializeObject<Numbers>("{\"A\":\"\",\"B\":\"abc\",\"C\":\"12\",\"D\":null}", new IntJsonConvert());
            Assert.Equal((0, 0, 12L, 0m), (numbers.A, numbers.B, numbers.C, numbers.D));

            // Enums are written as their underlying number, including byte-based ones, and read
            // from either the name or the number.
            Assert.Equal("2", JsonConvert.SerializeObject(Level.Second, new IntEnumConverter()));
            // JsonTokenType is a byte enum.
            Assert.Equal("7", JsonConvert.SerializeObject(System.Text.Json.JsonTokenType.String, new IntEnumConverter()));
            Assert.Equal(Level.Second, JsonConvert.DeserializeObject<Level>("\"Second\"", new IntEnumConverter()));
            Assert.Equal(Level.First, JsonConvert.DeserializeObject<Level>("1", new IntEnumConverter()));

            var contract = new Contract { X = 1, Y = 2 };
            Assert.Equal("{\"X\":1}", JsonConvert.SerializeObject(contract));
            // IgnoreDataContractResolver makes Y appear too, ignoring the DataContract opt-in.
            Assert.Equal("{\"X\":1,\"Y\":2}", JsonConvert.SerializeObject(contract, new JsonSerializerSettings { ContractResolver = new IgnoreDataContractResolver() }));
        }

        [Fact]
        public void AddressBuilder_groups_by_initial_and_versions_the_tree()
        {
            // Text is grouped by its first character into A-G, H-K, L-S or T-Z, and Latin letters
            // use the same groups. A digit comes back as itself, and null gives an empty string.
            Assert.Equal("A-G", AddressBuilder.GetCharSpellCode("北京"));
            Assert.Equal("H-K", AddressBuilder.GetCharSpellCode("海"));
            Assert.Equal("L-S", AddressBuilder.GetCharSpellCode("上海"));
            Assert.Equal("T-Z", AddressBuilder.GetCharSpellCode("天津"));
            Assert.Equal("A-G", AddressBuilder.GetCharSpellCode("重庆"));
            Assert.Equal("H-K", AddressBuilder.GetCharSpellCode("k"));
            Assert.Equal("1", AddressBuilder.GetCharSpellCode("1"));
            Assert.Equal("", AddressBuilder.GetCharSpellCode(null));

            var rows = new List<AddressBar>
            {
                new AddressBar { ProvinceID = "北京", CityID = "北京市", CountyID = "东城区" },
                new AddressBar { ProvinceID = "北京" },
                new AddressBar { ProvinceID = "上海", CityID = "上海市" },
            };
            // The result carries a level count, a reset flag and a version. The tree is grouped
            // first by initial code, then by province, city and county.
            var tree = JObject.FromObject(AddressBuilder.GetAddress(rows));
            Assert.Equal(3, (int)tree["levelNum"]);
            Assert.True((bool)tree["isreset"]);
            var beijing = tree["reslut"].Single(c => (string)c["Code"] == "A-G")["Item"].Single();
            // The province-only row adds no city.
            Assert.Equal(new[] { "北京市" }, beijing["Item"].Select(c => (string)c["CityID"]));
            Assert.Equal("东城区", (string)beijing["Item"][0]["Item"][0]["CountyCode"]);

            // Passing back the version just returned gives isreset false and a null tree.
            var same = JObject.FromObject(AddressBuilder.GetAddress(rows, (string)tree["version"]));
            Assert.False((bool)same["isreset"]);
            Assert.Equal(JTokenType.Null, same["reslut"].Type);
        }

        [Fact]
        public void AggregationCalculator_sums_a_column_by_name()
        {
            // Sums the named column with its own type: decimal 1.5 + 2.25 = 3.75, int 2 + 3 = 5.
            // For int?, only present values count, so 4 and null give 4.
            var rows = new[] { new Row { Amount = 1.5m, Qty = 2, Maybe = 4 }, new Row { Amount = 2.25m, Qty = 3 } }.AsQueryable();
            Assert.Equal(3.75m, rows.InvokeSum("Amount"));
            Assert.Equal(5, rows.InvokeSum("Qty"));
            Assert.Equal((int?)4, rows.InvokeSum("Maybe"));
            // An unknown name throws ArgumentException. A short column throws
            // InvalidOperationException, since Queryable.Sum has no short overload.
            Assert.Throws<ArgumentException>(() => rows.InvokeSum("Nope"));
            Assert.Throws<InvalidOperationException>(() => rows.InvokeSum("Small"));
        }

        [Fact]
        public void LogBusiness_writes_its_line_and_sql_values()
        {
            // The extra ticks show how the two formats differ. ToString keeps four fraction digits
            // and every field as given. ToSqlValues keeps six digits, drops single quotes from the
            // text, uses a different field order, and does not include the level in its output.
            var log = new LogBusiness { CreatedDate = new DateTime(2000, 1, 2, 3, 4, 5).AddTicks(1234567), Ttid = "T", TransactionId = "tx", UserId = "O'Neil", AppNamespace = "ns", GroupTitle = "g", Content = "it's" };
            Assert.Equal("2000-01-02 03:04:05.1234|T|tx|O'Neil|ns|g|it's", log.ToString());
            Assert.Equal("('tx','its','g','ONeil','T','2000-01-02 03:04:05.123456','ns')", log.ToSqlValues("INFO"));
            // Unset fields become empty strings and the default DateTime, and a null level is
            // accepted.
            Assert.Equal("('','','','','','0001-01-01 00:00:00.000000','')", new LogBusiness().ToSqlValues(null));
        }

        [Fact]
        public void TaskContext_carries_the_callers_context_to_a_worker()
        {
            var user = new DTO_LOGIN_USER_INFO { UserID = "worker-user", TTID = "T7" };
            UserContext.SetLogicalLoginUser(user, null);
            UserContext.SetUserLanguages("en-us");
            UserContext.SetToken("tok");
            UserContext.SetTaskSessionID("ss-1");
            LogEx.SetTransactionId("tx-task");
            // Constructed on the calling thread after every value is set, so it captures them
            // there.
            var context = new TaskContext();

            (string before, string user, string lang, string token, string ssid, string tx) seen = default;
            // A thread started with the flow suppressed begins with an empty context.
            var worker = new Thread(() =>
            {
                // Read before SetTaskContext to show that the worker started without the caller's
                // user.
                string before = UserContext.GetLoginUser()?.UserID;
                context.SetTaskContext();
                seen = (before, UserContext.GetLoginUser()?.UserID, UserContext.GetUserLanguages(), UserContext.GetToken(), UserContext.GetUserSessionID(), LogEx.GetTransactionId());
            });
            using (ExecutionContext.SuppressFlow())
            {
                worker.Start();
            }
            worker.Join();
            // Cleared before asserting, so a failed assertion cannot leave this user, token or
            // session ID set.
            UserContext.SetLogicalLoginUser(null, null);
            UserContext.SetToken(null);
            UserContext.SetTaskSessionID(null);
            Assert.Equal((null, "worker-user", "en-us", "tok", "ss-1", "tx-task"), seen);
        }
    }
}
